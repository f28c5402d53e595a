// Stand-in of the host's source types: what a calendar plug-in registers to load, list and add its timelines.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;

namespace Finkit.ManicTime.Plugins
{
    public class SourceType(string name, Func<string> getDisplayName, int order)
    {
        public string Name { get; } = name;
        public int Order { get; } = order;
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public Func<string> GetDescription { get; private set; }

        public string GetDisplayName() => getDisplayName();

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel);
    }

    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public ConcurrentDictionary<string, SourceType> SourceTypes { get; } = new();
        public ConcurrentDictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public ConcurrentDictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public ConcurrentDictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new();

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;
        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;
        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;
        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel) =>
            AddTimelineViewModelFactories[sourceTypeName] = createViewModel;
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
    {
        public Activity[] Activities { get; } = activities;
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Finkit.ManicTime.Shared.ManicTimeGrammar
{
    public enum DefaultNodeBehavior
    {
        Include
    }
}

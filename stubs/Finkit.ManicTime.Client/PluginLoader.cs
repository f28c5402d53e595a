// Stand-in of the host's plug-in loading: per plug-in assembly a context and a service collection with the
// host's services (settings, logging, translator, the timeline and source type registries), the assembly's
// configurators run on it, its [Plugin] classes created, and each registered document retriever and status
// provider created on its own, a failure logged and skipped. Then what the host calls: the documents, the
// statuses and a timeline's day view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginLoader(GlobalAppSettings appSettings)
    {
        private readonly List<(int CallOrder, IDocumentRetreiver Retreiver)> _documentRetreivers = new();

        public TimelineTypeRegistry TimelineTypes { get; } = new();
        public SourceTypeRegistry SourceTypes { get; } = new();
        public TimelinesMessageClient TimelinesMessageClient { get; } = new();
        public List<object> Plugins { get; } = new();
        public List<IApplicationStatusProvider> ApplicationStatusProviders { get; } = new();
        public IEnumerable<IDocumentRetreiver> DocumentRetreivers => _documentRetreivers.OrderBy(r => r.CallOrder).Select(r => r.Retreiver);

        public IServiceProvider Load(Assembly assembly)
        {
            var name = assembly.GetName().Name!;
            var services = new ServiceCollection();
            services.AddSingleton(appSettings);
            services.AddLogging();
            services.AddSingleton<ITranslator, Translator>();
            services.AddSingleton<ITimelineTypeRegistry>(TimelineTypes);
            services.AddSingleton<ITimelineFactory>(TimelineTypes);
            services.AddSingleton<ITimelineEntityFactory>(TimelineTypes);
            services.AddSingleton<ISourceTypeRegistry>(SourceTypes);
            services.AddSingleton(TimelinesMessageClient);
            services.AddSingleton<IPE, PE>();
            services.AddSingleton(new PluginContext(name, Path.GetDirectoryName(assembly.Location)!,
                Path.Combine(appSettings.GetSnapshot().DataDir(), "Plugins", name)));

            var types = LoadableTypes(assembly);
            var configurators = types.Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract);
            var contextProvider = services.BuildServiceProvider();
            foreach (var type in configurators.ToArray())
                ((IServiceConfigurator)ActivatorUtilities.CreateInstance(contextProvider, type)).ConfigureServices(services);

            var provider = services.BuildServiceProvider();
            foreach (var type in types.Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
                Try(type, () => Plugins.Add(CreatePlugin(provider, type)));

            foreach (var descriptor in services.Where(d => d.ServiceType == typeof(IDocumentRetreiver)))
                Try(descriptor.ImplementationType ?? descriptor.ImplementationInstance?.GetType(), () =>
                {
                    var retreiver = (IDocumentRetreiver)Create(provider, descriptor);
                    _documentRetreivers.Add((retreiver.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0, retreiver));
                });
            foreach (var descriptor in services.Where(d => d.ServiceType == typeof(IApplicationStatusProvider)))
                Try(descriptor.ImplementationType, () => ApplicationStatusProviders.Add((IApplicationStatusProvider)Create(provider, descriptor)));
            return provider;
        }

        // A timeline's day through the day view loader registered for its source type, as the host's day view loads it.
        public async Task<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)> LoadDay(string sourceTypeName, Timeline timeline,
            DateTime fromLocalTime, DateTime toLocalTime)
        {
            if (!SourceTypes.DayViewLoaders.TryGetValue(sourceTypeName, out var dayViewLoader))
                throw new InvalidOperationException($"no day view loader is registered for {sourceTypeName}");
            var completed = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult>, Exception)>();
            dayViewLoader.BeginLoad(new() { [timeline] = null! }, fromLocalTime, toLocalTime, (results, error) => completed.TrySetResult((results, error)));
            return await completed.Task.WaitAsync(TimeSpan.FromMinutes(1));
        }

        // The first document that a retriever finds, in their call order, with the retriever that found it.
        public (DocumentInfo Document, IDocumentRetreiver Retreiver)? GetDocument(ApplicationInfo application)
        {
            foreach (var retreiver in DocumentRetreivers)
            {
                DocumentInfo? document = null;
                Try(retreiver.GetType(), () => document = retreiver.GetDocument(application));
                if (document != null)
                    return (document, retreiver);
            }
            return null;
        }

        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            foreach (var provider in ApplicationStatusProviders)
            {
                ApplicationStatus? status = null;
                Try(provider.GetType(), () => status = provider.GetApplicationStatus(process, windowHandle));
                if (status != null)
                    return status;
            }
            return null;
        }

        // Types whose base can't be loaded here (WPF views) are left out.
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray()!;
            }
        }

        private static object Create(IServiceProvider provider, ServiceDescriptor descriptor) =>
            descriptor.ImplementationInstance
            ?? descriptor.ImplementationFactory?.Invoke(provider)
            ?? ActivatorUtilities.CreateInstance(provider, descriptor.ImplementationType!);

        private static object CreatePlugin(IServiceProvider provider, Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(provider, p.ParameterType)).ToArray());
        }

        private static object Resolve(IServiceProvider provider, Type type) =>
            type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Func<>)
                ? typeof(PluginLoader).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static)!
                    .MakeGenericMethod(type.GetGenericArguments()).Invoke(null, [provider])!
                : ActivatorUtilities.GetServiceOrCreateInstance(provider, type);

        private static Func<T> Factory<T>(IServiceProvider provider) => () => (T)Resolve(provider, typeof(T));

        private static void Try(Type? type, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError($"{type?.FullName}: {ex.GetBaseException().Message}");
            }
        }
    }
}

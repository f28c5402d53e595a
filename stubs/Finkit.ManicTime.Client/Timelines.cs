// Stand-in of the host's timeline side: timelines and their types, the registries that the plug-ins fill,
// the factories that create timelines and their entities, and the entities (activities, groups, folders).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType(string spec, string typeName, Func<string> getDisplayName)
    {
        public string Spec { get; } = spec;
        public string TypeName { get; } = typeName;
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances)
        {
            AllowMultipleInstances = allowMultipleInstances;
            return this;
        }

        public string GetDefaultDisplayName() => getDisplayName();
    }

    public class Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
    {
        public TimelineType TimelineType { get; } = timelineType;
        public string TypeName { get; } = typeName;
        public string GenericTypeName { get; } = genericTypeName;
        public string DisplayName { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public object Timestamp { get; set; }
        public ConcurrentDictionary<string, object> Properties { get; } = new();

        public string GetDefaultDisplayName() => getDefaultDisplayName(this);

        // Properties read from storage are JSON until a typed value is asked for.
        protected T GetPropertyValueOrDefault<T>(string key) =>
            Properties.TryGetValue(key, out var value)
                ? value is JsonElement json ? json.Deserialize<T>() : value is T typed ? typed : default
                : default;
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory(string typeName, Func<Timeline> createTimeline);
        void RegisterTimelineEntityFactory(string typeName, Func<object> createEntity);
    }

    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string genericTypeName);
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : new();
    }

    // The host's registry of timeline types, which also creates timelines and their entities.
    public class TimelineTypeRegistry : ITimelineTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        private readonly ConcurrentDictionary<string, Func<Timeline>> _timelineFactories = new();
        private readonly ConcurrentDictionary<string, Func<object>> _entityFactories = new();

        public ConcurrentDictionary<string, TimelineType> TimelineTypes { get; } = new();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterTimelineFactory(string typeName, Func<Timeline> createTimeline) => _timelineFactories[typeName] = createTimeline;

        public void RegisterTimelineEntityFactory(string typeName, Func<object> createEntity) => _entityFactories[typeName] = createEntity;

        public Timeline Create(string typeName, string genericTypeName) =>
            _timelineFactories.TryGetValue(typeName, out var create)
                ? create()
                : throw new KeyNotFoundException($"No timeline factory is registered for {typeName}.");

        public T Create<T>(Timeline timeline) where T : new() =>
            _entityFactories.TryGetValue(timeline.TypeName, out var create) && create() is T entity ? entity : new T();
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string GroupId { get; set; } = Guid.NewGuid().ToString("N");
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }

        public Group WithId(string groupId)
        {
            GroupId = groupId;
            return this;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string TooltipDescription { get; set; }
        public string DetailsDescription { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool IsActive { get; set; } = true;
        public Group Group { get; set; }
        public string[] Tags { get; set; } = [];

        public Activity WithTags(params string[] tags)
        {
            Tags = tags;
            return this;
        }

        public Activity WithStartTime(DateTimeOffset startTime)
        {
            StartTime = startTime;
            return this;
        }

        public Activity WithEndTime(DateTimeOffset endTime)
        {
            EndTime = endTime;
            return this;
        }

        public Activity WithGroup(Group group)
        {
            Group = group;
            return this;
        }

        public Activity WithTitle(string title)
        {
            DisplayName = title;
            return this;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

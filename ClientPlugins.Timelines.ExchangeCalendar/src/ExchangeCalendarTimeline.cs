/*
 * Defines a timeline whose settings live in the base class's Properties dictionary under string
 * keys. These settings are the colour, Office 365 tokens, the token cache and the chosen
 * calendars. Each getter returns the type's default when its key is absent.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Concurrent;

#nullable enable

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public const string DeltaTokenKey = "DeltaToken";
        public const string DeltaTokenLinkKey = "DeltaTokenLink";

        public int Color
        {
            // The key here is a literal rather than nameof, so renaming the property leaves the
            // stored key unchanged.
            get => GetPropertyValueOrDefault<int>("Color");
            set => Properties["Color"] = value;
        }

        public string? AccessToken
        {
            get => GetPropertyValueOrDefault<string>(nameof(AccessToken));
            set => Properties[nameof(AccessToken)] = value;
        }

        /// <summary>
        /// Stored as int[], while Office365Authentication keeps its cache as byte[], so copying
        /// between them needs a conversion.
        /// </summary>
        public int[]? SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>(nameof(SerializedTokenCache));
            set => Properties[nameof(SerializedTokenCache)] = value;
        }

        /// <summary>
        /// Expiry is kept as a string, so callers must parse it before comparing times.
        /// </summary>
        public string? ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>(nameof(ValidUntilUtc));
            set => Properties[nameof(ValidUntilUtc)] = value;
        }

        public string? SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>(nameof(SerializedTokenCacheFormat));
            set => Properties[nameof(SerializedTokenCacheFormat)] = value;
        }

        public string? ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>(nameof(ExchangeCalendarId));
            set => Properties[nameof(ExchangeCalendarId)] = value;
        }
        
        public string[]? SelectedCalendars
        {
            get => GetPropertyValueOrDefault<string[]>(nameof(SelectedCalendars));
            set => Properties[nameof(SelectedCalendars)] = value;
        }
        
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName) : base(
            timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}

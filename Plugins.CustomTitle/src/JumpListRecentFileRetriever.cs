using JumpList;
using JumpList.Automatic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle
{
    public class JumpListRecentFileRetriever
    {
        private readonly TimeSpan _howOld;

        private readonly TimeSpan _softCacheTime;
        private readonly string[] _excludedTypes = [".luckytemplate", ".metadata"];

        private readonly Dictionary<string, AutomaticDestinationWithTimestamp>
            _cachedDestinations = new Dictionary<string, AutomaticDestinationWithTimestamp>();

        private readonly LruCache<int, string> _documentsCache = new LruCache<int, string>(
                capacity: 8,
                timeToLive: TimeSpan.FromHours(1)
            );

        private readonly object _lock = new();

        private bool _isEncodingProviderRegistered;
        private bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => _isEnabled = value;
        }

        public void SetIsEnabled(bool enabled)
        {
            IsEnabled = enabled;
            if (enabled)
            {
                EnsureEncodingRegistered();
            }
        }

        public JumpListRecentFileRetriever()
        {

            _howOld = TimeSpan.FromDays(7);
            _softCacheTime = TimeSpan.FromHours(7);
        }

        private (string? TrackingName, string? DocumentPath, DateTimeOffset? lastModified) GetNewerDocument(
            string searchString)
        {
            RefreshCache();
            return GetNewerDocument(searchString, _cachedDestinations.Values.ToArray());
        }

        private (string? TrackingName, string? DocumentPath, DateTimeOffset?) GetNewerDocument(
            AutomaticDestinationWithTimestamp currentIdentified,
            string searchString)
        {
            RefreshCache(currentIdentified);
            var result = GetNewerDocument(searchString, currentIdentified);
            return result.IsNull() is false ? result : GetNewerDocument(searchString);
        }

        // The full path of the newest recent file named by the title: from the jump list that served the process
        // before, else from all of them. A path last used longer ago than the soft cache time may be an older file
        // of the same name, so it isn't final. A missing path is final; the caller counts its retries.
        public (string? Path, bool IsFinal) GetRecentFilePathDocument(string title, int processId)
        {
            try
            {
                var appCache = GetAppCache(processId);
                var (trackingName, documentPath, lastModified) = appCache is null
                    ? GetNewerDocument(title)
                    : GetNewerDocument(appCache, title);
                if (documentPath is null)
                {
                    return (null, true);
                }

                _documentsCache.Set(processId, trackingName!);
                return (documentPath, lastModified > DateTimeOffset.Now.Subtract(_softCacheTime));
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return (null, true);
            }
        }

        private AutomaticDestinationWithTimestamp? GetAppCache(int processId)
        {
            var path = _documentsCache.GetValueOrDefault(processId);
            if (path is null)
            {
                return null;
            }
            return _cachedDestinations.GetValueOrDefault(path);
        }

        private (string? TrackingName, string? DocumentPath, DateTimeOffset? lastModified) GetNewerDocument(
            string searchString,
            params AutomaticDestinationWithTimestamp[] automaticDestinations)
        {
            var document = automaticDestinations
                .SelectMany(x => x.AutomaticDestination.DestListEntries.Select(y => new
                {
                    Entry = y,
                    AppId = x.AutomaticDestination.AppId.AppId,
                }))
                .Where(x => x.Entry.Path.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                .Select(x =>
                {
                    try
                    {
                        return new
                        {
                            FilePath = x.Entry.Path,
                            FileName = Path.GetFileName(x.Entry.Path),
                            LastModified = x.Entry.LastModified,
                            TrackingName = x.AppId,
                        };
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                })
                .Where(x => x is not null)
                .OrderByDescending(x => x!.LastModified)
                .ToArray()
                .FirstOrDefault(x => IsDirectChildOf(x!.FileName, searchString));

            return document switch
            {
                null => default(ValueTuple<string?, string?, DateTimeOffset?>),
                _ => (document.TrackingName, document.FilePath, document.LastModified),
            };
        }


        private void RefreshCache(AutomaticDestinationWithTimestamp? onlyDestination = null)
        {

            var files = GetFiles(onlyDestination?.AutomaticDestination.SourceFile);

            for (var i = 0; i < files.Length; i++)
            {
                var entry = files[i];
                var cached = _cachedDestinations.GetValueOrDefault(entry.FileName);
                if (cached != null)
                {
                    if (entry.LastWriteTime <= cached.Timestamp)
                    {
                        continue;
                    }
                }

                var destination = JumpList.JumpList.LoadAutoJumplist(entry.FilePath);
                _cachedDestinations[entry.FileName] = new AutomaticDestinationWithTimestamp(destination, entry.LastWriteTime);
            }

            var staleAppIds = _cachedDestinations.Values.Where(IsTooOld).Select(x => x.AutomaticDestination.AppId.AppId).ToArray();
            for (var i = 0; i < staleAppIds.Length; i++)
            {
                var appId = staleAppIds[i];
                _cachedDestinations.Remove(appId);
            }
        }
        internal class RecentFileEntry(
            string filePath,
            string fileName,
            DateTime lastWriteTime)
        {
            public string FilePath => filePath;
            public string FileName => fileName;
            public DateTime LastWriteTime => lastWriteTime;

            public static RecentFileEntry Create(
                string filePath,
                DateTime lastwritetime)
            {
                var name = Path.GetFileNameWithoutExtension(filePath);

                return new RecentFileEntry(filePath, name, lastwritetime);
            }
        }
        private RecentFileEntry[] GetFiles(string? onlyFilePath)
        {
            if (onlyFilePath is not null)
            {
                FileInfo file = new FileInfo(onlyFilePath);
                var entry = RecentFileEntry.Create(onlyFilePath, file.LastWriteTime);

                return
                [
                    entry,
                ];
            }
            var fileInfos = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Recent\AutomaticDestinations")).GetFiles("*.automaticDestinations-ms")
                .Select(x => RecentFileEntry.Create(x.FullName, x.LastWriteTime));
            return fileInfos
                .Where(IsValidExtension)
                .ToArray();
        }

        internal static bool IsDirectChildOf(
            string? fileName,
            string searchString)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            if (!fileName.StartsWith(searchString, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var remainder = fileName.Substring(searchString.Length);
            if (remainder.StartsWith("-"))
            {
                //validate there's only 1 "-" in remainder
                return remainder.LastIndexOf('-') == remainder.IndexOf('-');
            }
            return remainder == string.Empty;
        }

        private bool IsTooOld(AutomaticDestinationWithTimestamp destination)
        {
            return destination.Timestamp < DateTime.Today.Subtract(_howOld);
        }

        private bool IsValidExtension(RecentFileEntry fileSystemInfo)
        {

            if (fileSystemInfo.LastWriteTime <= DateTime.Today.Subtract(_howOld))
            {
                return false;
            }

            return _excludedTypes.Contains(Path.GetExtension(fileSystemInfo.FileName)) is false;
        }
        private void EnsureEncodingRegistered()
        {
            lock (_lock)
            {
                if (_isEncodingProviderRegistered)
                {
                    return;
                }
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                _isEncodingProviderRegistered = true;
            }
        }
    }


}

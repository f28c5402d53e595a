using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.CustomTitle;

public class RecentFileCache
{
    public int _retryCount = 0;
    private WindowDocumentCache? _cache;
    public void Cache(ApplicationInfo applicationInfo, DocumentInfo documentInfo)
    {
        _cache = new WindowDocumentCache(applicationInfo, documentInfo, DocumentCacheOption.StrictIdentity);
    }

    public DocumentInfo? GetOrClearFromCache(ApplicationInfo applicationInfo)
    {
        if (_cache is null)
        {
            return null;
        }
        if (_cache.MatchesApplication(applicationInfo))
        {
            return _cache.Document;
        }
        _cache = null;
        _retryCount = 0;
        return null;
    }

    public bool CheckJumpListFileRetryExceeded(bool incrementCounter = true)
    {
        if (incrementCounter)
        {
            _cache = null;
            _retryCount++;
        }
        return _retryCount > 7;
    }
    internal class WindowDocumentCache : DocumentCache
    {
        public IntPtr WindowHandle { get; set; }

        public WindowDocumentCache(ApplicationInfo applicationInfo, DocumentInfo documentInfo, DocumentCacheOption option) : base(applicationInfo, documentInfo, option)
        {
            WindowHandle = applicationInfo.WindowHandle;
        }

        public bool MatchesApplication(ApplicationInfo applicationInfo)
        {
            return IsUpToDate() && applicationInfo.WindowHandle.Equals(WindowHandle) && IsMatch(applicationInfo);
        }
    }
}

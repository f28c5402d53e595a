using System;
using ManicTime.Client.Tracker.Win;
using System.Text;
using UIAComWrapper;
internal static class UrlHelper
{
    public static bool IsBraveProcess(string? name)
    {
        return string.Equals(name, "brave", StringComparison.OrdinalIgnoreCase);
    }

    public static Uri? ParseUrl(string? url)
    {
        if (url == null)
        {
            return null;
        }

        Uri? uri;
        try
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out uri)
                && !string.IsNullOrEmpty(uri.Host))
            {
                return uri;
            }

            if (!url.Contains(".")
                && !url.Contains(" ")
                && !url.Contains("/"))
            {
                return uri;
            }

            if (Uri.TryCreate("https://" + url, UriKind.Absolute, out uri))
            {
                return uri;
            }
        }
        catch
        {
            return null;
        }
        return uri;
    }

    #region Help methods

    public static string? GetWindowTitle(IntPtr hWnd)
    {
        var title = new StringBuilder(WindowsFunctions.GetWindowTextLength(hWnd) + 1);

        if (WindowsFunctions.GetWindowText(hWnd, title, title.Capacity) == 0)
            return null;

        return title.ToString();
    }

    #endregion
}

using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win;
using Microsoft.Extensions.Logging;
using System;
using System.Text;
using System.Text.RegularExpressions;
using UIAComWrapper;
using static ManicTime.Client.Tracker.Win.WindowsFunctions;

namespace ManicTime.Client.Plugins.Brave
{
    [ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.EndTransition)]
    public class BraveApplicationStatusProvider : IApplicationStatusProvider
    {
        private readonly BraveUserProfileAutomation _userProfileAutomation;
        private readonly ILogger<BraveApplicationStatusProvider> _logger;

        public BraveApplicationStatusProvider(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<BraveApplicationStatusProvider>();

            _userProfileAutomation = new BraveUserProfileAutomation(loggerFactory);
        }

        private bool IsInPrivateMode(IntPtr window)
        {
            var aeRoot = AutomationElement.FromHandle(window);

            if (aeRoot != null && !string.IsNullOrEmpty(aeRoot.Current.Name))
            {
                try
                {
                    return IsPrivateByTitle(window, aeRoot.Current.Name);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Could not determine is window private");
                }
            }
            return false;
        }

        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            if (UrlHelper.IsBraveProcess(process.ProcessName)
                && !(process.ProductMajorPart >= 105))
            {
                if (IsInPrivateMode(windowHandle))
                {
                    return ApplicationStatus.Alternate;
                }
                return ApplicationStatus.Normal;
            }
            return null;
        }

        private bool IsPrivateByTitle(nint windowHandle, string windowTitle)
        {
            string? name = GetWindowText(windowHandle);
            if (!windowTitle.StartsWith(name!, StringComparison.OrdinalIgnoreCase))
            {
                return windowTitle.EndsWith("- Private", StringComparison.OrdinalIgnoreCase);
            }

            var match = Regex.Match(windowTitle.Substring(name!.Length).Trim(), "^- ([a-zA-Z0-9\\-_.\"\\s]+) - Brave");

            if (match.Success)
            {
                return CheckUserProfilePage(windowHandle, match.Groups[1].ToString().Trim().TrimStart('"').TrimEnd('"'));
            }
            return false;
        }

        private bool CheckUserProfilePage(nint windowHandle, string user)
        {
            var profileButtonFound = _userProfileAutomation.TestRules(windowHandle, user);
            if (!profileButtonFound)
                return true;
            var profile = _userProfileAutomation.GetUserProfile(windowHandle, user);
            if (profile is null)
            {
                return true;
            }
            return false;

        }

        private static string? GetWindowText(IntPtr hWnd)
        {
            var title = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            if (WindowsFunctions.GetWindowText(hWnd, title, title.Capacity) == 0)
                return null;
            return title.ToString();
        }
    }
}

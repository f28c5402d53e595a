using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;

namespace Plugins.Brave
{
    // The versions that BraveApplicationStatusProvider leaves out: a private window is told by its title alone.
    [ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.EndTransition)]
    public class Brave70ApplicationStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            if (!UrlHelper.IsBraveProcess(process.ProcessName) || !(process.ProductMajorPart >= 105))
                return null;

            return UrlHelper.GetWindowTitle(windowHandle)?.EndsWith("- Private", StringComparison.OrdinalIgnoreCase) == true
                ? ApplicationStatus.Alternate
                : ApplicationStatus.Normal;
        }
    }
}

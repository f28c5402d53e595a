using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Timelines;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Plugins.Tests;

// Loads one part as the host does, with a data dir of its own; disposing it stops the part and deletes the dir.
public sealed class TestHost : IDisposable
{
    public string DataDir { get; } = Directory.CreateTempSubdirectory("plugins-tests").FullName;
    public GlobalAppSettings AppSettings { get; }
    public PluginLoader Loader { get; }
    public IServiceProvider Services { get; }

    // prepare lays files in the data dir before the part is loaded.
    public TestHost(Assembly assembly, Action<string>? prepare = null)
    {
        prepare?.Invoke(DataDir);
        AppSettings = new GlobalAppSettings(DataDir);
        Loader = new PluginLoader(AppSettings);
        Services = Loader.Load(assembly);
    }

    public void Dispose()
    {
        foreach (var plugin in Loader.Plugins.OfType<IDisposable>())
            plugin.Dispose();
        ((IDisposable)Services).Dispose();
        Directory.Delete(DataDir, true);
    }

    // The timeline's day as the day view loads it, and the error; the results hold the timeline.
    public async Task<(DayViewLoadResult? Result, Exception? Error)> LoadDay(Timeline timeline, DateTime from, DateTime to)
    {
        var (results, error) = await Loader.LoadDay(timeline.TypeName, timeline, from, to);
        return (Assert.Single(results, r => r.Key == timeline).Value, error);
    }

    public DocumentInfo? GetDocument(string processName, string title, int majorVersion = 1, nint handle = 1, int processId = 1) =>
        Loader.GetDocument(new ApplicationInfo
        {
            ProcessName = processName,
            WindowTitle = title,
            ProductMajorPart = majorVersion,
            WindowHandle = handle,
            ProcessId = processId
        })?.Document;
}

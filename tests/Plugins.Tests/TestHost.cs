using System;
using System.IO;
using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Tests;

// Loads one part as the host does, with a data dir of its own.
public class TestHost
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

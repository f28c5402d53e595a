// The example plays the host's part: it loads the parts through the host stand-in's plug-in loading and runs
// what a session file lists (settings, a data dir, windows, running application objects, calendar timelines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using AutoCAD;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win;
using UIAComWrapper;

string[] pluginAssemblies = ["Plugins.AutoCAD", "Plugins.BluebeamRevu", "Plugins.Brave", "Plugins.CustomTitle",
    "ClientPlugins.Timelines.OutlookCalendar"];

var sessionPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "session", "session.json"));
var sessionDir = Path.GetDirectoryName(sessionPath)!;
var session = JsonSerializer.Deserialize<Session>(File.ReadAllText(sessionPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;

// The data dir holds what the host and Windows would keep in the user's folders.
var dataDir = Path.Combine(sessionDir, session.DataDir);
Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dataDir, "local"));
Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dataDir, "roaming"));
foreach (var (target, source) in session.Files)
{
    var targetPath = Path.Combine(dataDir, target);
    Directory.CreateDirectory(Path.GetDirectoryName(targetPath)!);
    File.Copy(Path.Combine(sessionDir, source), targetPath, true);
    File.SetLastWriteTime(targetPath, DateTime.Now);
}

var appSettings = new GlobalAppSettings(dataDir);
foreach (var (key, value) in session.Settings)
    appSettings.Set(key, value.ValueKind switch
    {
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Number => value.GetInt32(),
        _ => value.GetString()
    });

foreach (var application in session.ApplicationObjects)
    MarshalEx.Register(application.ProgId, new AcadApplication(application.ActiveDocument));

var loader = new PluginLoader(appSettings);
foreach (var name in pluginAssemblies)
{
    try
    {
        loader.Load(Assembly.Load(name));
    }
    catch (Exception ex)
    {
        Console.WriteLine($"plug-in {name} failed: {ex.Message}");
    }
}

foreach (var window in session.Windows)
{
    WindowsFunctions.SetWindowText((nint)window.Handle, window.Title);
    if (window.UiAutomation != null)
        AutomationElement.Register((nint)window.Handle, window.UiAutomation.ToElement());
    Console.WriteLine($"window {window.Handle} {window.ProcessName} {window.MajorVersion}: \"{window.Title}\"");
    var found = loader.GetDocument(new ApplicationInfo
    {
        WindowHandle = (nint)window.Handle,
        WindowTitle = window.Title,
        ProcessName = window.ProcessName,
        ProcessId = window.ProcessId,
        ProductMajorPart = window.MajorVersion
    });
    Console.WriteLine(found is var (document, retreiver)
        ? $"  document: {document.DocumentName} (group: {document.DocumentGroupName}, type: {document.DocumentType}) by {retreiver.GetType().Name}"
        : "  document: none");
    var status = loader.GetApplicationStatus(new ActiveProcess { ProcessName = window.ProcessName, ProductMajorPart = window.MajorVersion }, (nint)window.Handle);
    Console.WriteLine($"  status: {status?.ToString() ?? "none"}");
}

// Each calendar timeline: the activities that its day view loader and its activity fetcher give for its date.
foreach (var entry in session.Timelines)
{
    Console.WriteLine($"timeline {entry.Type} on {entry.Date:yyyy-MM-dd}");
    try
    {
        var timeline = loader.TimelineTypes.Create(entry.Type, entry.Type);
        foreach (var (key, value) in entry.Properties)
            timeline.Properties[key] = value;
        var date = entry.Date.DayNumber;
        var dayStartShift = appSettings.GetSnapshot().GetDayStartShift();

        var completed = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)>();
        loader.SourceTypes.DayViewLoaders[entry.Type].BeginLoad(new() { [timeline] = null! },
            date.AsStartDateTime(dayStartShift), date.AsEndDateTime(dayStartShift), (results, error) => completed.TrySetResult((results, error)));
        var loaded = completed.Task.WaitAsync(TimeSpan.FromMinutes(1)).Result;
        PrintActivities("day view", () => loaded.Error == null ? loaded.Results[timeline].Activities : throw loaded.Error);
        PrintActivities("fetcher", () => loader.SourceTypes.ActivityFetchers[entry.Type]
            .Enumerate(timeline, date, date, "", DefaultNodeBehavior.Include).ToArray());
    }
    catch (Exception ex)
    {
        Console.WriteLine($"  failed: {ex.GetBaseException().GetType().Name}: {ex.GetBaseException().Message}");
    }
}

static void PrintActivities(string source, Func<Activity[]> getActivities)
{
    try
    {
        var activities = getActivities();
        Console.WriteLine($"  {source}: {activities.Length} activities");
        foreach (var activity in activities)
            Console.WriteLine($"    {activity.StartTime:HH:mm}-{activity.EndTime:HH:mm} {activity.DisplayName.ReplaceLineEndings(" | ")} [{activity.Group?.DisplayName}]");
    }
    catch (Exception ex)
    {
        Console.WriteLine($"  {source} failed: {ex.GetBaseException().GetType().Name}: {ex.GetBaseException().Message}");
    }
}

record Session(
    string DataDir,
    Dictionary<string, JsonElement> Settings,
    Dictionary<string, string> Files,
    ApplicationObject[] ApplicationObjects,
    Window[] Windows,
    TimelineEntry[] Timelines);

record TimelineEntry(string Type, DateOnly Date, Dictionary<string, JsonElement> Properties);

record ApplicationObject(string ProgId, string ActiveDocument);

record Window(long Handle, string ProcessName, int ProcessId, int MajorVersion, string Title, Node? UiAutomation);

record Node(string Type, string? Name, string? Value, string? DefaultAction, Node[]? Children)
{
    public AutomationElement ToElement() => new(ControlType.Parse(Type), Name ?? "", Value, true, "", DefaultAction ?? "",
        (Children ?? []).Select(child => child.ToElement()).ToArray());
}

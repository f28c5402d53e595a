// The example plays the host's part: it loads the parts through the host stand-in's plug-in loading and runs
// what a session file lists (settings, a data dir, windows, running application objects, calendar timelines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using AutoCAD;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using ManicTime.Client.Tracker.Win;
using ManicTime.Office365Calendar;
using Microsoft.Extensions.DependencyInjection;
using UIAComWrapper;

string[] pluginAssemblies = ["Plugins.AutoCAD", "Plugins.BluebeamRevu", "Plugins.Brave", "Plugins.CustomTitle",
    "ClientPlugins.Timelines.ExchangeCalendar", "ClientPlugins.Timelines.GoogleCalendar", "ClientPlugins.Timelines.OutlookCalendar"];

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

// The calendar web APIs' stand-in serves the session's calendar data.
using var calendarServer = new CalendarServer.CalendarServer(session.CalendarData);
appSettings.Set(DataAccessApi.ApiRootSettingKey, calendarServer.GraphRoot);

var loader = new PluginLoader(appSettings);
var pluginServices = new Dictionary<string, IServiceProvider>();
foreach (var name in pluginAssemblies)
{
    try
    {
        pluginServices[name] = loader.Load(Assembly.Load(name));
    }
    catch (Exception ex)
    {
        Console.WriteLine($"plug-in {name} failed: {ex.Message}");
    }
}
if (pluginServices.TryGetValue("ClientPlugins.Timelines.GoogleCalendar", out var googleServices))
    googleServices.GetRequiredService<GoogleCalendarService>().ApiRoot = calendarServer.GoogleRoot;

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
        // The token that a sign-in saved in the timeline, restored as the wizard restores it.
        if (timeline is ExchangeCalendarTimeline exchangeTimeline)
            pluginServices["ClientPlugins.Timelines.ExchangeCalendar"].GetRequiredService<Office365Credentials>()
                .SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
        // The token that a Google sign-in saved in the content dir's store (issued now, an hour to live).
        if (timeline is GoogleCalendarTimeline googleTimeline)
            new FileDataStore(googleServices!.GetRequiredService<PluginContext>().ContentDir, true)
                .StoreAsync(googleTimeline.TimelineKey, new TokenResponse { AccessToken = entry.SignInToken, ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow })
                .Wait();
        var date = entry.Date.DayNumber;
        var dayStartShift = appSettings.GetSnapshot().GetDayStartShift();

        PrintActivities("day view", () =>
        {
            var (results, error) = loader.LoadDay(entry.Type, timeline, date.AsStartDateTime(dayStartShift), date.AsEndDateTime(dayStartShift)).Result;
            return error == null ? results[timeline].Activities : throw error;
        });
        PrintActivities("fetcher", () => loader.SourceTypes.ActivityFetchers.TryGetValue(entry.Type, out var fetcher)
            ? fetcher.Enumerate(timeline, date, date, "", DefaultNodeBehavior.Include).ToArray()
            : throw new InvalidOperationException($"no activity fetcher is registered for {entry.Type}"));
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
            Console.WriteLine($"    {activity.StartTime:HH:mm}-{activity.EndTime:HH:mm} {activity.DisplayName.ReplaceLineEndings(" | ")}{(string.IsNullOrEmpty(activity.Group?.DisplayName) ? "" : $" [{activity.Group.DisplayName}]")}");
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
    TimelineEntry[] Timelines,
    JsonNode CalendarData);

record TimelineEntry(string Type, DateOnly Date, Dictionary<string, JsonElement> Properties, string? SignInToken);

record ApplicationObject(string ProgId, string ActiveDocument);

record Window(long Handle, string ProcessName, int ProcessId, int MajorVersion, string Title, Node? UiAutomation);

record Node(string Type, string? Name, string? Value, string? DefaultAction, Node[]? Children)
{
    public AutomationElement ToElement() => new(ControlType.Parse(Type), Name ?? "", Value, true, "", DefaultAction ?? "",
        (Children ?? []).Select(child => child.ToElement()).ToArray());
}

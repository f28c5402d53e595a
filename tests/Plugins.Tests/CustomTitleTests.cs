using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Plugins.CustomTitle;
using Xunit;

namespace Plugins.Tests;

public sealed class CustomTitleTests : IDisposable
{
    private const string IsEnabledKey = "Plugins.CustomTitle.JumpListIsEnabled";
    private const string OldRules = "CustomTitleRules\\__AppDefaultRules.json";
    private static readonly string ContentDir = Path.Combine("Plugins", "Plugins.CustomTitle");
    private static readonly string LocalRules = Path.Combine(ContentDir, "CustomTitleRules.local.txt");
    private readonly string jumpLists;
    private readonly string rules;
    private readonly string config;
    private readonly string localDir;
    private readonly string commonDir;
    private readonly List<IDisposable> started = new();

    public CustomTitleTests()
    {
        rules = Directory.CreateTempSubdirectory("custom-title").FullName;
        localDir = Directory.CreateDirectory(Path.Combine(rules, "local")).FullName;
        commonDir = Directory.CreateDirectory(Path.Combine(rules, "common")).FullName;
        config = Directory.CreateTempSubdirectory("config").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        jumpLists = Path.Combine(config, "Microsoft\\Windows\\Recent\\AutomaticDestinations");
    }

    public void Dispose()
    {
        started.ForEach(s => s.Dispose());
        Directory.Delete(rules, true);
        Directory.Delete(config, true);
    }

    private T Started<T>(T disposable) where T : IDisposable
    {
        started.Add(disposable);
        return disposable;
    }

    private TestHost Load(Action<string>? prepare = null) => Started(new TestHost(typeof(CustomTitlePlugin).Assembly, prepare));

    private CustomTitleRetreiver Retreiver(string localRules, string? commonRules = null)
    {
        File.WriteAllText(Path.Combine(localDir, "CustomTitleRules.local.txt"), localRules);
        if (commonRules != null)
            File.WriteAllText(Path.Combine(commonDir, "CustomTitleRules.txt"), commonRules);
        return Started(new CustomTitleRetreiver(commonDir, localDir, new JumpListRecentFileRetriever()));
    }

    private static (string? Group, string? Name) Document(CustomTitleRetreiver retreiver, string process, string title, int processId = 1)
    {
        var document = retreiver.GetDocument(new() { ProcessName = process, WindowTitle = title, WindowHandle = processId, ProcessId = processId });
        return (document?.DocumentGroupName, document?.DocumentName);
    }

    [Fact]
    public void StartWritesTheRulesFileOnlyWhenItIsMissing()
    {
        Assert.True(File.Exists(Path.Combine(Load().DataDir, LocalRules)));

        const string changedRules = "notepad\t^(.+) - Notepad$";
        var second = Load(dataDir =>
        {
            Directory.CreateDirectory(Path.Combine(dataDir, ContentDir));
            File.WriteAllText(Path.Combine(dataDir, LocalRules), changedRules);
        });
        Assert.Equal(changedRules, File.ReadAllText(Path.Combine(second.DataDir, LocalRules)));
    }

    [Fact]
    public void StartDeletesAnOldDefaultRulesFileAndMovesAChangedOne()
    {
        var defaultRules = File.ReadAllText(Path.Combine(Load().DataDir, LocalRules));

        var unchanged = Load(dataDir => File.WriteAllText(Path.Combine(dataDir, OldRules), defaultRules));
        Assert.False(File.Exists(Path.Combine(unchanged.DataDir, OldRules)));
        Assert.Equal(defaultRules, File.ReadAllText(Path.Combine(unchanged.DataDir, LocalRules)));

        var changed = Load(dataDir => File.WriteAllText(Path.Combine(dataDir, OldRules), "notepad\t^(.+) - Notepad$"));
        Assert.False(File.Exists(Path.Combine(changed.DataDir, OldRules)));
        Assert.Equal("Report.txt", changed.GetDocument("notepad", "Report.txt - Notepad")!.DocumentName);
    }

    [Fact]
    public void SettingSwitchesTheJumpListRetreiver()
    {
        var host = Load();
        var jumpList = host.Services.GetRequiredService<JumpListRecentFileRetriever>();
        Assert.False(jumpList.IsEnabled);

        host.AppSettings.Set(IsEnabledKey, true);
        Assert.True(jumpList.IsEnabled);
        host.AppSettings.Set(IsEnabledKey, false);
        Assert.False(jumpList.IsEnabled);
    }

    [Fact]
    public void TitlePatternNamesTheDocumentByItsFirstNonEmptyGroup()
    {
        var retreiver = Retreiver("#app\t^(.+)$\napp\t^(?:\\[(.*)\\] )?(.+) - App$");

        Assert.Equal(("Notes.txt", "Notes.txt"), Document(retreiver, "APP", "Notes.txt - App"));
        Assert.Equal(("Draft", "Draft"), Document(retreiver, "app", "[Draft] Notes.txt - App", 2));
        Assert.Equal((null, null), Document(retreiver, "#app", "Notes.txt - App", 3));
    }

    [Fact]
    public void ReplacementsNameTheGroupAndTheDocument()
    {
        var retreiver = Retreiver("app\t^(.+) - (.+) - App$\t^(.+) - (.+) - App$\tProject $2\t$2/$1");

        Assert.Equal(("Project Alpha", "Alpha/Notes.txt"), Document(retreiver, "app", "Notes.txt - Alpha - App"));
    }

    [Fact]
    public void LocalAndCommonRulesAreBothReadAndAChangedFileIsReadAgain()
    {
        var retreiver = Retreiver("app\t^(.+) - App$", "tool\t^(.+) - Tool$");
        Assert.Equal("a.txt", Document(retreiver, "app", "a.txt - App").Name);
        Assert.Equal("b.txt", Document(retreiver, "tool", "b.txt - Tool", 2).Name);

        File.WriteAllText(Path.Combine(localDir, "CustomTitleRules.local.txt"), "app\t^App - (.+)$");
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (Document(retreiver, "app", "App - c.txt").Name == null && DateTime.UtcNow < deadline)
            Thread.Sleep(50);
        Assert.Equal("c.txt", Document(retreiver, "app", "App - c.txt").Name);
    }

    [Fact]
    public void JumpListGivesTheNewestMatchingFullPath()
    {
        var host = Load();
        host.AppSettings.Set(IsEnabledKey, true);
        File.WriteAllText(Path.Combine(host.DataDir, LocalRules), "notepad\t^(.+) - Notepad$");
        var now = DateTimeOffset.Now;
        JumpListFile.Write(jumpLists, "9b9cdc69c1c24e2b", ("/docs/old/Report.txt", now.AddHours(-2)), ("/docs/new/Report.txt", now.AddHours(-1)));

        var document = host.GetDocument("notepad", "Report.txt - Notepad")!;

        Assert.Equal("/docs/new/Report.txt", document.DocumentName);
        Assert.Equal("Report.txt", document.DocumentGroupName);
    }

    [Fact]
    public void JumpListKeepsToDirectChildrenAndRecentFiles()
    {
        var retriever = new JumpListRecentFileRetriever();
        var now = DateTimeOffset.Now;
        JumpListFile.Write(jumpLists, "a1", ("/docs/Report.txt", now.AddHours(-3)), ("/docs/Report.txt.bak", now),
            ("/docs/Report.txt-a-b", now), ("/docs/Report.txt-copy", now.AddHours(-8)));
        Assert.Equal(("/docs/Report.txt-copy", false), retriever.GetRecentFilePathDocument("Report.txt-copy", 1));
        Assert.Equal(("/docs/Report.txt", true), retriever.GetRecentFilePathDocument("Report.txt", 1));

        var stale = JumpListFile.Write(jumpLists, "b2", ("/docs/Plan.txt", now));
        File.SetLastWriteTime(stale, DateTime.Now.AddDays(-8));
        Assert.Equal((null, true), retriever.GetRecentFilePathDocument("Plan.txt", 2));
    }
}

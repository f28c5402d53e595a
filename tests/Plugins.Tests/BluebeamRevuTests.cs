using System;
using System.IO;
using System.Text;
using Plugins.BluebeamRevu;
using Xunit;

namespace Plugins.Tests;

public sealed class BluebeamRevuTests : IDisposable
{
    private readonly TestHost host = new(typeof(BluebeamRevuRetriever).Assembly);

    public void Dispose() => host.Dispose();

    public BluebeamRevuTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(host.DataDir, "local"));
    }

    // Writes the set index that Revu keeps for its major version: (directory, file name, last write) per set.
    private void WriteSetIndex(params (string Directory, string FileName, DateTime LastWrite)[] sets)
    {
        var dir = Path.Combine(host.DataDir, "local", "Bluebeam Software\\Bluebeam Revu\\21");
        Directory.CreateDirectory(dir);
        using var writer = new BinaryWriter(File.Create(Path.Combine(dir, "setindex")), Encoding.UTF8);
        writer.Write(1u);
        writer.Write(0L);
        writer.Write((uint)sets.Length);
        foreach (var set in sets)
        {
            writer.Write(0L);
            writer.Write(true);
            writer.Write(set.Directory);
            writer.Write(set.FileName);
            writer.Write(set.LastWrite.Ticks);
            writer.Write(1);
            writer.Write(Path.GetFileNameWithoutExtension(set.FileName));
            writer.Write("author ");
        }
    }

    private string? SetPath(string title, string processName = "Revu") =>
        host.GetDocument(processName, title, 21)?.DocumentName;

    [Fact]
    public void NamesTheOpenSet()
    {
        WriteSetIndex(("/work/Sets", "Tower.bfx", new DateTime(2026, 1, 1)), ("/work/Sets", "Annex.bfx", new DateTime(2026, 1, 2)));

        var document = host.GetDocument("Revu", "Tower* - Revu 21", 21)!;

        Assert.Equal("/work/Sets/Tower.bfx", document.DocumentName);
        Assert.Equal("Tower.bfx", document.DocumentGroupName);
    }

    [Fact]
    public void OlderTitleLayoutIsTriedWhenTheNewerDoesNotMatch()
    {
        WriteSetIndex(("/work/Sets", "Tower.bfx", new DateTime(2026, 1, 1)));

        Assert.Equal("/work/Sets/Tower.bfx", SetPath("Bluebeam Revu x64 - Tower"));
    }

    [Fact]
    public void SetListedTwiceGivesTheNewestWrite()
    {
        WriteSetIndex(("/work/Old", "Tower.bfx", new DateTime(2025, 1, 1)),
            ("/work/New", "Tower.bfx", new DateTime(2026, 1, 1)),
            ("/work/Older", "Tower.bfx", new DateTime(2024, 1, 1)));

        Assert.Equal("/work/New/Tower.bfx", SetPath("Tower - Revu 21"));
    }

    [Fact]
    public void NoSetWithoutIndexForAnUnknownSetOrAnotherProcess()
    {
        Assert.Null(SetPath("Tower - Revu 21"));

        WriteSetIndex(("/work/Sets", "Tower.bfx", new DateTime(2026, 1, 1)));
        Assert.Null(SetPath("Annex - Revu 21"));
        Assert.Null(SetPath("Tower - Revu 21", "notepad"));
        Assert.Equal("/work/Sets/Tower.bfx", SetPath("Tower - Revu 21"));
    }
}

using System;
using System.Runtime.InteropServices;
using AutoCAD;
using Finkit.ManicTime.Common.Win32.COM;
using Plugins.AutoCAD;
using Xunit;

namespace Plugins.Tests;

public sealed class AutoCADTests : IDisposable
{
    private const string ProgId = "AutoCAD.Application";
    private const string Title = "Autodesk AutoCAD 2024 - [Plan.dwg]";
    private readonly TestHost host = new(typeof(AutoCADRetriever).Assembly);

    public void Dispose() => host.Dispose();

    // The CAD program answering RPC_E_SERVERCALL_RETRYLATER for its first calls.
    public class BusyApplication(int busyCalls, string fullName)
    {
        private int calls;

        public AcadDocument ActiveDocument => ++calls <= busyCalls
            ? throw new COMException("Call was rejected by callee.", unchecked((int)0x8001010A))
            : new AcadDocument(fullName);
    }

    [Fact]
    public void NamesTheActiveDrawing()
    {
        MarshalEx.Register(ProgId, new AcadApplication("/work/Tower/Plan.dwg"));

        var document = host.GetDocument("acad", Title)!;

        Assert.Equal("/work/Tower/Plan.dwg", document.DocumentName);
        Assert.Equal("Plan.dwg", document.DocumentGroupName);
    }

    [Fact]
    public void BusyProgramIsAskedAgainThenYieldsTheLastDocumentOfTheTitle()
    {
        MarshalEx.Register(ProgId, new BusyApplication(2, "/work/Tower/Plan.dwg"));
        Assert.Equal("/work/Tower/Plan.dwg", host.GetDocument("acad", Title)!.DocumentName);

        MarshalEx.Register(ProgId, new BusyApplication(int.MaxValue, "/work/Tower/Other.dwg"));
        Assert.Equal("/work/Tower/Plan.dwg", host.GetDocument("acad", Title)!.DocumentName);
        Assert.Null(host.GetDocument("acad", "Autodesk AutoCAD 2024 - [Other.dwg]"));
    }

    [Fact]
    public void NoDocumentWithoutARunningProgramOrForAnotherProcess()
    {
        MarshalEx.Register(ProgId, null);
        Assert.Null(host.GetDocument("acad", Title));

        MarshalEx.Register(ProgId, new AcadApplication("/work/Tower/Plan.dwg"));
        Assert.Null(host.GetDocument("notepad", Title));
    }
}

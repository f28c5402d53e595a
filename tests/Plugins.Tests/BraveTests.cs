using System;
using ManicTime.Client.Plugins.Brave;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win;
using UIAComWrapper;
using Xunit;

namespace Plugins.Tests;

public sealed class BraveTests : IDisposable
{
    private const nint Window = 300;
    private readonly TestHost host = new(typeof(BraveApplicationStatusProvider).Assembly);

    public void Dispose() => host.Dispose();

    private static AutomationElement Node(ControlType type, params AutomationElement[] children) => new(type, children: children);

    private static AutomationElement AddressBar(string address) =>
        Node(ControlType.Group, new AutomationElement(ControlType.Edit, value: address));

    // Root > Pane > Pane > Pane > Pane > (the fourth pane's children)
    private static AutomationElement Window88(string name, params AutomationElement[] fourthPaneChildren) =>
        new(ControlType.Pane, name, children: Node(ControlType.Pane, Node(ControlType.Pane, Node(ControlType.Pane, Node(ControlType.Pane, fourthPaneChildren)))));

    private static AutomationElement Window116(string address) =>
        Window88("", Node(ControlType.ToolBar, Node(ControlType.Pane, AddressBar(address))));

    private string? Url(AutomationElement root, int version, string process = "brave")
    {
        AutomationElement.Register(Window, root);
        return host.GetDocument(process, "title", version, Window)?.DocumentName;
    }

    private ApplicationStatus? Status(AutomationElement root, string windowText, int version, string process = "brave")
    {
        AutomationElement.Register(Window, root);
        WindowsFunctions.SetWindowText(Window, windowText);
        return host.Loader.GetApplicationStatus(new ActiveProcess { ProcessName = process, ProductMajorPart = version }, Window);
    }

    [Fact]
    public void ReadsTheAddressBarOfAn88WindowWithHttpsAdded()
    {
        Assert.Equal("https://example.com/docs", Url(Window88("", AddressBar("example.com/docs")), 100));
    }

    [Theory]
    [InlineData(120)]
    [InlineData(141)]
    public void ReadsTheAddressBarOfNewerWindowsThroughThe116Path(int version)
    {
        Assert.Equal("https://github.com/", Url(Window116("https://github.com/"), version));
    }

    [Fact]
    public void NoAddressWhereThePathBreaksOrForAnotherProcess()
    {
        Assert.Null(Url(Window116("https://github.com/"), 100));
        Assert.Null(Url(Window88("", AddressBar("example.com")), 100, "chrome"));
    }

    [Fact]
    public void TitleEndingInPrivateIsAlternate()
    {
        Assert.Equal(ApplicationStatus.Alternate, Status(Window88("Docs - Private"), "Docs - Brave", 100));
        Assert.Equal(ApplicationStatus.Alternate, Status(Window88(""), "Docs - Private", 120));
        Assert.Equal(ApplicationStatus.Normal, Status(Window88(""), "Docs - Brave", 120));
        Assert.Null(Status(Window88(""), "Docs - Private", 120, "chrome"));
    }

    [Fact]
    public void ProfileWindowIsNormalWhenItsProfileButtonIsFound()
    {
        var profileButton = new AutomationElement(ControlType.Button, "Work", defaultAction: "Press");
        Assert.Equal(ApplicationStatus.Normal, Status(Window88("Docs - Work - Brave", profileButton), "Docs", 100));
        Assert.Equal(ApplicationStatus.Alternate, Status(Window88("Docs - Work - Brave"), "Docs", 100));
    }
}

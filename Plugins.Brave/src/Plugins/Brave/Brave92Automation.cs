using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.Brave;

public class Brave92Automation : IAutomationDocumentRetreiver
{
  private readonly ILogger<Brave92Automation> _logger;
  private readonly AutomationPath _path;

  public Brave92Automation(ILoggerFactory loggerFactory)
  {
    this._logger = loggerFactory.CreateLogger<Brave92Automation>();
    AutomationNodeRule[] rules = new AutomationNodeRule[EmbeddedDataReader.GetInt(14)];
    rules[EmbeddedDataReader.GetInt(1)] = new AutomationNodeRule(ControlType.Pane, null);
    rules[EmbeddedDataReader.GetInt(3)] = new AutomationNodeRule(ControlType.Pane, null);
    rules[EmbeddedDataReader.GetInt(4)] = new AutomationNodeRule(ControlType.Pane, null);
    rules[EmbeddedDataReader.GetInt(5)] = new AutomationNodeRule(ControlType.Pane, null);
    rules[EmbeddedDataReader.GetInt(6)] = new AutomationNodeRule(ControlType.ToolBar, null);
    rules[EmbeddedDataReader.GetInt(7)] = new AutomationNodeRule(ControlType.Group, null);
    rules[EmbeddedDataReader.GetInt(2)] = new AutomationNodeRule(ControlType.Edit, null);
    this._path = new AutomationPath(rules, this._logger, EmbeddedDataReader.GetInt(3) != 0);
  }

  public bool TestRules(nint windowHandle)
  {
    this._logger.LogDebug(StringResources.GetString(6775));
    return this._path.TestPath(windowHandle);
  }

  public DocumentInfo GetDocumentFromProcess(nint windowHandle)
  {
    System.Uri uri = UrlHelper.ParseUrl(this._path.GetTextValue(windowHandle));
    return uri != null ? new DocumentInfo()
    {
      DocumentGroupName = uri.Host,
      DocumentName = uri.ToString(),
      DocumentType = StringResources.GetString(7071)
    } : null;
  }
}

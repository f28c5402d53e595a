namespace Plugins.BluebeamRevu;

public partial class BluebeamRevuRetriever
{
    // Newer title layout: "<set> - Revu 21" (a * after the set marks unsaved changes).
    private const string RegexFormat = @"^(.+?) - Revu(?: \d+)?$";

    // Older title layout: "Bluebeam Revu x64 - <set>".
    private const string RegexFormatOlder = @"^Bluebeam Revu(?: x64)? - (.+)$";
}

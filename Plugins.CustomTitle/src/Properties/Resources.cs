namespace Plugins.CustomTitle.Properties
{
    internal static class Resources
    {
        // The settings key of the switch that looks documents' full paths up in the jump lists.
        internal const string IsEnabledSettingKey = "Plugins.CustomTitle.JumpListIsEnabled";
    }
}

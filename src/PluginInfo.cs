/*
 * Constants that supply the BepInEx plugin attribute, the Harmony instance id and the startup log
 * text.
 */
namespace CustomEndlessOddsCompat
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "com.craft.customendlessoddscompat";
        public const string PLUGIN_NAME = "Custom Endless & Odds And Ends Compatibility";
        public const string PLUGIN_VERSION = "1.0.1";
    }
}

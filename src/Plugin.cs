/*
 * Registers with BepInEx as a hard dependent of two other plugins. On Awake it stores itself and
 * its logger in static properties and applies every Harmony patch in this assembly.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace CustomEndlessOddsCompat
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    [BepInDependency("com.cesech.customendless", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.severon.oddsandends", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public static Plugin Instance { get; private set; } = null!;
        public static ManualLogSource Log { get; private set; } = null!;

        private void Awake()
        {
            Instance = this;
            // Log is set before PatchAll because every patch writes through Plugin.Log.
            Log = Logger;

            var harmony = new Harmony(PluginInfo.PLUGIN_GUID);
            harmony.PatchAll();

            Log.LogInfo($"{PluginInfo.PLUGIN_NAME} v{PluginInfo.PLUGIN_VERSION} initialized successfully. Custom Endless & Odds And Ends are now synchronized!");
        }
    }
}

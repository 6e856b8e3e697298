// Stand-in for the Custom Endless mod (GUID com.cesech.customendless): only the members that the
// plugin and the start use. Its menu keeps the settings in memory and draws nothing.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum SettingType
{
    Counter
}

public class MenuSettingsManager
{
    public class Setting
    {
        public string menuTag;
        public string title;
        public string id;
        public SettingType type;
        public string category;
        // What the player has set in the menu, as text.
        public string state;
    }

    // By id: registering an id again replaces that setting.
    public Dictionary<string, Setting> Settings { get; } = new Dictionary<string, Setting>();

    public void Register(string menuTag, string title, string id, SettingType type, string initialState, string category)
    {
        Settings[id] = new Setting { menuTag = menuTag, title = title, id = id, type = type, category = category, state = initialState };
    }

    public int GetCountState(string id, int fallback)
    {
        return Settings.TryGetValue(id, out var setting) && int.TryParse(setting.state, out int count) ? count : fallback;
    }
}

public class EndlessSettings : MonoBehaviour
{
    public string menuTag = "";

    private MenuSettingsManager menuSettingsManager = EndlessConfiguration.CustomUIManager;

    // The moment the mod builds its menu. Not inlined, so that a patch on it always runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RegisterAllSettings()
    {
    }

    public Dictionary<string, string> startingPerkTitles
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => CL_AssetManager.GetFullCombinedAssetDatabase().perkAssets.ToDictionary(p => p.id, p => p.title);
    }
}

public static class EndlessConfiguration
{
    public static MenuSettingsManager CustomUIManager { get; } = new MenuSettingsManager();

    // Null until the endless mode is chosen.
    public static M_Gamemode EndlessMode;

    // The moment a run starts. Not inlined, so that a patch on it always runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void GiveStartingItems()
    {
    }
}

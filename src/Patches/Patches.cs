/*
 * Adds nine item and reagent counters to the endless-mode settings menu and turns their values
 * into inventory items when a run starts. The menu patch registers each setting id, and the
 * starting-items patch reads the same ids back to learn how many copies of each prefab to grant.
 * It also adds one marked note when an amalgamator or pestle is granted. A patch on
 * CL_Initializer.Awake swaps in a copy of the endless mode's gamemode settings list with an
 * EnemyWaves entry appended if absent. A prefix replaces the startingPerkTitles getter with a map
 * built from the combined asset database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Severon.OddsAndEnds;
using OddsAndEndsTrue;

namespace CustomEndlessOddsCompat.Patches
{
    /// <summary>
    /// Patch EndlessSettings's registration method to inject Odds and Ends starting items/reagents
    /// and register them inside Custom Endless's active settings dictionary.
    /// </summary>
    [HarmonyPatch(typeof(EndlessSettings), "RegisterAllSettings")]
    public static class EndlessSettingsMenuPatch
    {
        /// <summary>
        /// Runs after RegisterAllSettings returns and reads the manager from the instance's
        /// menuSettingsManager field by name through Traverse.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(EndlessSettings __instance)
        {
            var menuSettingsManager = Traverse.Create(__instance).Field("menuSettingsManager").GetValue<MenuSettingsManager>();
            // A null manager, whatever the cause, ends the patch with a warning before anything is
            // registered.
            if (menuSettingsManager == null)
            {
                Plugin.Log.LogWarning("[SettingsMenuPatch] MenuSettingsManager not found on EndlessSettings.");
                return;
            }

            // Every Register call below uses this tag, which ties the new counters to this
            // instance's menu.
            string menuTag = __instance.menuTag;

            // Register Odds and Ends Starting Items under "STARTING ITEMS" category
            menuSettingsManager.Register(menuTag, "Awakened Amalgamator", "item_amalgamator", SettingType.Counter, initialState: "0", category: "STARTING ITEMS");
            // Each id here must match an entry in EndlessStartingItemsPatch.ItemMappings, because
            // that patch reads counts back by these exact strings; a counter left at its initial
            // "0" grants nothing.
            menuSettingsManager.Register(menuTag, "Pestle", "item_pestle", SettingType.Counter, initialState: "0", category: "STARTING ITEMS");
            menuSettingsManager.Register(menuTag, "Demalgamator", "item_demalgamator", SettingType.Counter, initialState: "0", category: "STARTING ITEMS");
            menuSettingsManager.Register(menuTag, "Stoner Rock", "item_stoner_rock", SettingType.Counter, initialState: "0", category: "STARTING ITEMS");

            // Register Odds and Ends Reagents under "REAGENTS" category
            menuSettingsManager.Register(menuTag, "Time Reagent", "item_reagent_time", SettingType.Counter, initialState: "0", category: "REAGENTS");
            // The reagent ids follow the same rule as the items above: renaming one here without
            // renaming it in ItemMappings leaves that counter with no effect.
            menuSettingsManager.Register(menuTag, "Power Reagent", "item_reagent_power", SettingType.Counter, initialState: "0", category: "REAGENTS");
            menuSettingsManager.Register(menuTag, "Magic Reagent", "item_reagent_magic", SettingType.Counter, initialState: "0", category: "REAGENTS");
            menuSettingsManager.Register(menuTag, "Body Reagent", "item_reagent_body", SettingType.Counter, initialState: "0", category: "REAGENTS");
            menuSettingsManager.Register(menuTag, "Soul Reagent", "item_reagent_soul", SettingType.Counter, initialState: "0", category: "REAGENTS");

            Plugin.Log.LogInfo("[SettingsMenuPatch] Injected Odds and Ends items & reagents into Custom Endless menu.");
        }
    }

    /// <summary>
    /// Hook EndlessConfiguration's GiveStartingItems helper to hand out configured items
    /// at the start of Custom Endless runs, and add a student note when the Amalgamator or Pestle is given.
    /// </summary>
    [HarmonyPatch(typeof(EndlessConfiguration), "GiveStartingItems")]
    public static class EndlessStartingItemsPatch
    {
        /// <summary>
        /// Pairs each menu setting id with the prefab name looked up through CL_AssetManager; the
        /// array order is the order in which items are granted.
        /// </summary>
        private static readonly (string settingId, string prefabName)[] ItemMappings = new (string, string)[]
        {
            ("item_amalgamator", "Awakened_Amalgamator"),
            ("item_pestle", "Item_Amalgamate_Pestle"),
            ("item_demalgamator", "Item_Demalgamator"),
            ("item_stoner_rock", "Item_Stoner_Rock"),
            ("item_reagent_time", "Item_Time_Reagent"),
            ("item_reagent_power", "Item_Power_Reagent"),
            ("item_reagent_magic", "Item_Magic_Reagent"),
            ("item_reagent_body", "Item_Body_Reagent"),
            ("item_reagent_soul", "Item_Soul_Reagent")
        };

        [HarmonyPostfix]
        public static void Postfix()
        {
            // Every grant goes through Inventory.instance, so without it no setting is read and
            // nothing is given.
            if (Inventory.instance == null) return;

            bool hasAmalgamatorOrPestle = false;

            foreach (var (settingId, prefabName) in ItemMappings)
            {
                // Any count of 0 or below skips the entry, so an unset counter adds no item and no
                // log line.
                int count = EndlessConfiguration.CustomUIManager.GetCountState(settingId, 0);
                if (count > 0)
                {
                    GiveItem(prefabName, count);
                    Plugin.Log.LogInfo($"[StartingItemsPatch] Granted {count}x {prefabName} to player.");

                    // Only a positive count of either of these two ids sets the flag; for example,
                    // pestle 2 and amalgamator 0 still lead to one note.
                    if (settingId == "item_amalgamator" || settingId == "item_pestle")
                    {
                        hasAmalgamatorOrPestle = true;
                    }
                }
            }

            // The note is requested once, after all items have been added, no matter how many
            // amalgamators or pestles were granted.
            if (hasAmalgamatorOrPestle)
            {
                EnsureStudentNote();
            }
        }

        private static void GiveItem(string prefabName, int count)
        {
            // The prefab is looked up again for each copy, so a missing prefab with a count of 3
            // logs three warnings and adds nothing.
            for (int i = 0; i < count; i++)
            {
                var prefab = CL_AssetManager.GetItemObjectPrefab(prefabName, "");
                if (prefab != null && prefab.itemData != null)
                {
                    // Each copy is cloned from the prefab's item data and placed in the inventory
                    // centre one at a time.
                    var clone = prefab.itemData.GetClone(null, false);
                    Inventory.instance.AddItemToInventoryCenter(clone);
                }
                else
                {
                    Plugin.Log.LogWarning($"[StartingItemsPatch] Could not find prefab for '{prefabName}'.");
                }
            }
        }

        private static void EnsureStudentNote()
        {
            // Only bagItems are scanned for an earlier note; without a bag list the method adds
            // nothing.
            if (Inventory.instance == null || Inventory.instance.bagItems == null) return;

            // Skip if a note added earlier is already in the bag
            foreach (var bagItem in Inventory.instance.bagItems)
            {
                // The match is a substring test on each data entry, and it uses the same marker
                // that is added below.
                if (bagItem != null && bagItem.data != null && bagItem.data.Contains("AwakenedStudentNote=1"))
                {
                    return;
                }
            }

            // If the base note prefab or its item data is missing, the method returns without
            // adding a note or logging anything.
            var baseNotePrefab = CL_AssetManager.GetItemObjectPrefab("Item_Note_01", "");
            if (baseNotePrefab != null && baseNotePrefab.itemData != null)
            {
                // The cloned note keeps the base prefab's other fields, but its dataModules list
                // is replaced wholesale by a single random-text module holding the two strings
                // below.
                var clone = baseNotePrefab.itemData.GetClone(null, false);
                
                // Override text data with custom lore note
                clone.dataModules = new List<Item_Data>
                {
                    new Item_Data_Text_Random
                    {
                        strings = new List<string>
                        {
                            "\r\nReagents:\r\nTime\r\nPower\r\nMagic\r\nBody\r\n\r\nSoul?\r\n        ",
                            "\r\nThe Pestle can do more than \r\ndeconstruct items into Reagents\r\n        "
                        }
                    }
                };

                // Add custom data signature to indicate we added this note (prevents duplicates)
                if (clone.data == null) clone.data = new List<string>();
                // Changing this marker without changing the search above would add a new note on
                // every run that grants an amalgamator or pestle.
                clone.data.Add("AwakenedStudentNote=1");

                Inventory.instance.AddItemToInventoryCenter(clone);
            }
        }
    }

    /// <summary>
    /// Injection of EnemyWaves into Custom Endless
    /// </summary>
    [HarmonyPatch(typeof(CL_Initializer), "Awake")]
    public static class GamemodeIntegrationPatch
    {
        /// <summary>
        /// Runs after CL_Initializer.Awake and does nothing while EndlessConfiguration.EndlessMode
        /// is null.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix()
        {
            if (EndlessConfiguration.EndlessMode == null)
                return;

            var mode = EndlessConfiguration.EndlessMode;
            
            // Clone the list to prevent modifying Odds and Ends' original M_Gamemode list in place
            if (mode.gamemodeSettings != null)
            {
                // Each call swaps in a new list. The Exists check below, not this copy, is what
                // stops a second EnemyWaves entry when Awake runs again.
                mode.gamemodeSettings = new List<GamemodeSetting>(mode.gamemodeSettings);
            }
            else
            {
                mode.gamemodeSettings = new List<GamemodeSetting>();
            }
            
            // Add EnemyWaves if it doesn't already exist
            bool alreadyExists = mode.gamemodeSettings.Exists(s => s != null && s.id == "EnemyWaves");
            
            if (!alreadyExists)
            {
                // Create a fresh, safe instance of GamemodeSetting
                var enemyWavesSetting = ScriptableObject.CreateInstance<GamemodeSetting>();
                // This id is the value the Exists check above matches on.
                enemyWavesSetting.id = "EnemyWaves";
                enemyWavesSetting.title = "Enemy Waves";
                enemyWavesSetting.description = "Spawn enemy waves as you climb.";
                enemyWavesSetting.color = Color.red;
                // The list fields are set to empty lists rather than left null.
                enemyWavesSetting.exclusiveSettings = new List<string>();

                // Initialize unlock requirement
                enemyWavesSetting.unlock = ScriptableObject.CreateInstance<ProgressionUnlock>();
                // The unlock is built with no requirements.
                enemyWavesSetting.unlock.unlockRequirements = new List<ProgressionUnlock.UnlockRequirement>();
                enemyWavesSetting.unlock.state = true; // Default to enabled

                // Add to cloned list
                mode.gamemodeSettings.Add(enemyWavesSetting);
                Plugin.Log.LogInfo("[GamemodeIntegration] Injected EnemyWaves setting into Custom Endless.");
            }
        }
    }

    /// <summary>
    /// Null-safe replacement for EndlessSettings.get_startingPerkTitles
    /// </summary>
    [HarmonyPatch(typeof(EndlessSettings), "get_startingPerkTitles")]
    public static class PerkRegistrationSafeguardPatch
    {
        /// <summary>
        /// Returning false skips the original getter, so the dictionary assigned to __result is
        /// what every caller of startingPerkTitles receives.
        /// </summary>
        [HarmonyPrefix]
        public static bool Prefix(ref Dictionary<string, string> __result)
        {
            // A failure here is logged and swallowed, and the map is still built from whatever
            // perks the asset database holds.
            try
            {
                // Ensure student perks are registered before accessing them
                StudentPerks.EnsureRegistered();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[PerkSafeguard] Error ensuring StudentPerks registered: {ex.Message}");
            }

            // A null database and a null perk list both lead to an empty list, so the result is
            // then an empty dictionary rather than null.
            var perkAssets = CL_AssetManager.GetFullCombinedAssetDatabase()?.perkAssets;
            if (perkAssets == null)
            {
                perkAssets = new List<Perk>();
            }

            // The ordinal comparer keeps ids that differ only in case as separate keys.
            var map = new Dictionary<string, string>(StringComparer.Ordinal);
            // Perks without an id are dropped, and the rest are sorted by title before insertion.
            // For a duplicate id, the perk whose title sorts first wins: with titles "B" and "A"
            // for id "x", "A" is kept.
            foreach (var perk in perkAssets
                .Where(p => p != null && !string.IsNullOrEmpty(p.id))
                .OrderBy(p => p.title))
            {
                if (!map.ContainsKey(perk.id))
                {
                    // A null title falls back to the id as the display text.
                    map.Add(perk.id, perk.title ?? perk.id);
                }
            }

            __result = map;
            return false; // Skip the original method
        }
    }
}

/*
 * Checks the plugin's behavior through the methods it patches, calling them as the game and Custom
 * Endless would and then reading the shared static state and the captured log. Every class joins
 * the Plugin collection, so the plugin's Awake has run once before any test, and the tests run one
 * at a time over the same static menu, asset database, inventory and endless mode. Each test
 * therefore sets the statics it reads itself, by loading a database, making a new inventory or
 * re-registering the menu. It calls TakeOutput before the step whose log it checks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;
using static CustomEndlessOddsCompat.Tests.PluginFixture;

namespace CustomEndlessOddsCompat.Tests
{
    [Collection("Plugin")]
    public class PluginStartTests(PluginFixture fixture)
    {
        [Fact]
        public void AwakePatchesEveryMethodUnderThePluginGuidAndLogsTheStartLine()
        {
            var methods = new MethodBase[]
            {
                AccessTools.Method(typeof(EndlessSettings), "RegisterAllSettings"),
                AccessTools.Method(typeof(EndlessConfiguration), "GiveStartingItems"),
                AccessTools.Method(typeof(CL_Initializer), "Awake"),
                AccessTools.PropertyGetter(typeof(EndlessSettings), "startingPerkTitles")
            };
            // GetPatchInfo lists the Harmony ids that own patches on a method; it returns null for
            // a method with no patch at all, so the test fails there too.
            Assert.All(methods, method => Assert.Contains(PluginInfo.PLUGIN_GUID, Harmony.GetPatchInfo(method).Owners));
            // StartOutput holds only what the fixture's single Awake logged, so this line must
            // come from the plugin's start.
            Assert.Contains("v1.0.1 initialized successfully", fixture.StartOutput);
        }
    }

    [Collection("Plugin")]
    public class SettingsMenuTests(PluginFixture fixture)
    {
        [Fact]
        public void RegisterAllSettingsAddsTheNineCountersUnderTheMenuTag()
        {
            // Settings are keyed by id in one static manager, so this registration replaces the
            // same ids from other tests' ENDLESS menu, and the menuTag filter then finds just
            // these nine.
            new EndlessSettings { menuTag = "TEST_MENU" }.RegisterAllSettings();

            var registered = EndlessConfiguration.CustomUIManager.Settings.Values.Where(s => s.menuTag == "TEST_MENU").ToList();
            Assert.Equal(new[] { "item_amalgamator", "item_pestle", "item_demalgamator", "item_stoner_rock" },
                registered.Where(s => s.category == "STARTING ITEMS").Select(s => s.id));
            Assert.Equal(new[] { "item_reagent_time", "item_reagent_power", "item_reagent_magic", "item_reagent_body", "item_reagent_soul" },
                registered.Where(s => s.category == "REAGENTS").Select(s => s.id));
            Assert.Equal(9, registered.Count);
            // Each counter starts as the text "0", which is also why re-registering resets a menu.
            Assert.All(registered, s => Assert.Equal((SettingType.Counter, "0"), (s.type, s.state)));
        }

        [Fact]
        public void MissingManagerLogsAWarningAndRegistersNothing()
        {
            var settings = new EndlessSettings { menuTag = "NO_MANAGER" };
            // Sets the private manager field to null, so RegisterAllSettings runs as if no menu
            // manager could be found.
            Traverse.Create(settings).Field("menuSettingsManager").SetValue(null);
            fixture.TakeOutput();

            settings.RegisterAllSettings();

            Assert.Contains("[SettingsMenuPatch] MenuSettingsManager not found", fixture.TakeOutput());
            Assert.DoesNotContain(EndlessConfiguration.CustomUIManager.Settings.Values, s => s.menuTag == "NO_MANAGER");
        }
    }

    [Collection("Plugin")]
    public class StartingItemsTests(PluginFixture fixture)
    {
        private static readonly string[] AllPrefabs =
        {
            "Awakened_Amalgamator", "Item_Amalgamate_Pestle", "Item_Demalgamator", "Item_Stoner_Rock", "Item_Time_Reagent",
            "Item_Power_Reagent", "Item_Magic_Reagent", "Item_Body_Reagent", "Item_Soul_Reagent", "Item_Note_01"
        };

        // A fresh menu with every counter at 0, then the given ones set as a player would.
        private static void SetCounters(params (string id, int count)[] counters)
        {
            // Re-registering replaces every counter with a new one at "0", so counts from an
            // earlier test do not leak in; an id given here must be one of the nine, or the
            // indexer throws.
            new EndlessSettings { menuTag = "ENDLESS" }.RegisterAllSettings();
            foreach (var (id, count) in counters)
                EndlessConfiguration.CustomUIManager.Settings[id].state = count.ToString();
        }

        private static List<string> BagNames() => Inventory.instance.bagItems.Select(i => i.name).ToList();

        [Fact]
        public void CountersGiveFreshClonesAndOneStudentNote()
        {
            LoadDatabase(AllPrefabs);
            Inventory.instance = new Inventory();
            // With pestle at 2 and time reagent at 1, the bag should get two pestles, one time
            // reagent and then the note: four items in that order.
            SetCounters(("item_pestle", 2), ("item_reagent_time", 1));

            EndlessConfiguration.GiveStartingItems();

            var bag = Inventory.instance.bagItems;
            Assert.Equal(new[] { "Item_Amalgamate_Pestle", "Item_Amalgamate_Pestle", "Item_Time_Reagent", "Item_Note_01" }, BagNames());
            var prefabItem = CL_AssetManager.GetItemObjectPrefab("Item_Amalgamate_Pestle", "").itemData;
            // Each unit is its own clone, so neither the prefab's Item nor the first pestle is
            // reused.
            Assert.NotSame(prefabItem, bag[0]);
            Assert.NotSame(bag[0], bag[1]);
            Assert.Equal(new[] { "AwakenedStudentNote=1" }, bag[3].data);
            var text = Assert.IsType<Item_Data_Text_Random>(Assert.Single(bag[3].dataModules));
            Assert.Contains("Reagents:", text.strings[0]);
            Assert.Contains("The Pestle can do more", text.strings[1]);
        }

        [Fact]
        public void NoteIsAddedOnceAndOnlyForTheAmalgamatorOrPestle()
        {
            LoadDatabase(AllPrefabs);
            Inventory.instance = new Inventory();
            SetCounters(("item_amalgamator", 1), ("item_pestle", 1));
            EndlessConfiguration.GiveStartingItems();
            // A second run start into the same inventory adds every counted item again but no
            // second note.
            EndlessConfiguration.GiveStartingItems();
            Assert.Equal(2, BagNames().Count(n => n == "Awakened_Amalgamator"));
            Assert.Equal(2, BagNames().Count(n => n == "Item_Amalgamate_Pestle"));
            Assert.Single(BagNames(), "Item_Note_01");

            Inventory.instance = new Inventory();
            // Without an amalgamator or pestle counter, no note is given at all.
            SetCounters(("item_reagent_soul", 2));
            EndlessConfiguration.GiveStartingItems();
            Assert.Equal(new[] { "Item_Soul_Reagent", "Item_Soul_Reagent" }, BagNames());
        }

        [Fact]
        public void MissingPrefabOrInventoryGivesNothing()
        {
            LoadDatabase(AllPrefabs.Where(n => n != "Item_Stoner_Rock").ToArray());
            Inventory.instance = new Inventory();
            SetCounters(("item_stoner_rock", 2));
            fixture.TakeOutput();

            EndlessConfiguration.GiveStartingItems();

            string log = fixture.TakeOutput();
            // Split yields one more piece than there are matches, so this expects the warning
            // twice, once per unit of the count of 2.
            Assert.Equal(2, log.Split("[StartingItemsPatch] Could not find prefab for 'Item_Stoner_Rock'").Length - 1);
            Assert.Empty(Inventory.instance.bagItems);

            // A null inventory must give nothing and log no grant; since the call is direct, any
            // exception would also fail the test.
            Inventory.instance = null;
            SetCounters(("item_pestle", 1));
            EndlessConfiguration.GiveStartingItems();
            Assert.DoesNotContain("Granted", fixture.TakeOutput());
        }
    }

    /// <summary>
    /// Takes no fixture but still joins the collection, so the patches are in place and no other
    /// test changes EndlessMode in the meantime.
    /// </summary>
    [Collection("Plugin")]
    public class EnemyWavesTests
    {
        [Fact]
        public void EachAwakeLeavesOneEnemyWavesOnACopiedList()
        {
            var existing = ScriptableObject.CreateInstance<GamemodeSetting>();
            existing.id = "Hazards";
            var original = new List<GamemodeSetting> { existing };
            var mode = ScriptableObject.CreateInstance<M_Gamemode>();
            mode.gamemodeSettings = original;
            EndlessConfiguration.EndlessMode = mode;

            // Two scene starts on the same mode check that EnemyWaves is added once, not once per
            // Awake.
            CallAwake(new CL_Initializer());
            CallAwake(new CL_Initializer());

            // The mode gets a new list, while the original list still holds only the existing
            // setting, which stays first in the new one.
            Assert.NotSame(original, mode.gamemodeSettings);
            Assert.Equal(new[] { existing }, original);
            Assert.Same(existing, mode.gamemodeSettings[0]);
            var waves = Assert.Single(mode.gamemodeSettings, s => s.id == "EnemyWaves");
            Assert.Equal(Color.red, waves.color);
            Assert.True(waves.unlock.state);
            Assert.Empty(waves.unlock.unlockRequirements);
        }

        [Fact]
        public void NoModeIsLeftAloneAndANullListIsCreated()
        {
            // With no mode chosen, Awake must neither throw nor create a mode.
            EndlessConfiguration.EndlessMode = null;
            CallAwake(new CL_Initializer());
            Assert.Null(EndlessConfiguration.EndlessMode);

            // A mode whose list is null ends with a new list holding only EnemyWaves.
            var mode = ScriptableObject.CreateInstance<M_Gamemode>();
            EndlessConfiguration.EndlessMode = mode;
            CallAwake(new CL_Initializer());
            Assert.Equal("EnemyWaves", Assert.Single(mode.gamemodeSettings).id);
        }
    }

    [Collection("Plugin")]
    public class PerkTitleTests(PluginFixture fixture)
    {
        [Fact]
        public void MapHoldsEveryPerkInTitleOrderWithTheFirstTitleForAnId()
        {
            // Two perks share the id dup and one has a null title; the two student perks are
            // expected to be added alongside them.
            LoadDatabase(new string[0], NewPerk("dup", "Zulu"), NewPerk("dup", "Alpha"), NewPerk("blank", null), NewPerk("mid", "Mid"));

            var map = new EndlessSettings().startingPerkTitles;

            // Expected in title order: the null title comes first and shows its id, dup keeps
            // Alpha because it precedes Zulu, and Zulu is dropped; comparing the ToList forms
            // checks order as well as content.
            Assert.Equal(new Dictionary<string, string>
            {
                ["blank"] = "blank",
                ["dup"] = "Alpha",
                ["perk_student_eager"] = "Eager Student",
                ["perk_student_cram"] = "Late Night Study",
                ["mid"] = "Mid"
            }.ToList(), map.ToList());
        }

        [Fact]
        public void NoDatabaseGivesAnEmptyMapAndAWarning()
        {
            // With no database, StudentPerks.EnsureRegistered throws; the getter is expected to
            // log that and return an empty map instead of throwing.
            CL_AssetManager.database = null;
            fixture.TakeOutput();

            Assert.Empty(new EndlessSettings().startingPerkTitles);
            Assert.Contains("[PerkSafeguard] Error ensuring StudentPerks registered", fixture.TakeOutput());
        }
    }
}

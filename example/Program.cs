// The host's part, since neither the game nor BepInEx can run here: load the game's assets, start
// the plugin as BepInEx does, then call each patched method as the game and Custom Endless do.
// Arguments set menu counters: id=count.
using System;
using System.Linq;
using System.Reflection;
using CustomEndlessOddsCompat;
using UnityEngine;

static void CallAwake(object target) =>
    target.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, null);

static Perk NewPerk(string id, string title)
{
    var perk = ScriptableObject.CreateInstance<Perk>();
    perk.id = id;
    perk.title = title;
    return perk;
}

string[] prefabNames =
{
    "Awakened_Amalgamator", "Item_Amalgamate_Pestle", "Item_Demalgamator", "Item_Stoner_Rock", "Item_Time_Reagent",
    "Item_Power_Reagent", "Item_Magic_Reagent", "Item_Body_Reagent", "Item_Soul_Reagent", "Item_Note_01"
};
CL_AssetManager.database = new CombinedAssetDatabase
{
    itemPrefabs = prefabNames.Select(name => new Item_Object { name = name, itemData = new Item { name = name } }).ToList(),
    perkAssets = { NewPerk("perk_climber", "Swift Climber"), NewPerk("perk_grip", "Iron Grip") }
};

// BepInEx creates the plugin, and Unity calls its private Awake.
CallAwake(new Plugin());

var settings = new EndlessSettings { menuTag = "ENDLESS" };
settings.RegisterAllSettings();
var menu = EndlessConfiguration.CustomUIManager;
foreach (var (id, count) in args.Select(arg => arg.Split('=')).Select(parts => (parts[0], parts.ElementAtOrDefault(1))))
{
    if (menu.Settings.TryGetValue(id, out var setting)) setting.state = count;
    else Console.WriteLine($"No setting '{id}'.");
}
foreach (var s in menu.Settings.Values)
    Console.WriteLine($"Setting: {s.menuTag} / {s.category} / {s.title} ({s.id}) = {s.state}");

Inventory.instance = new Inventory();
EndlessConfiguration.GiveStartingItems();
foreach (var item in Inventory.instance.bagItems)
    Console.WriteLine($"Bag: {item.name} [{string.Join(", ", item.data)}]");

EndlessConfiguration.EndlessMode = ScriptableObject.CreateInstance<M_Gamemode>();
CallAwake(new CL_Initializer());
Console.WriteLine("Endless mode settings: " + string.Join(", ", EndlessConfiguration.EndlessMode.gamemodeSettings.Select(s => s.id)));

foreach (var (id, title) in settings.startingPerkTitles)
    Console.WriteLine($"Perk: {id} = {title}");

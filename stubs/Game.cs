// Stand-in for the game's own classes: only the members that the plugin and the start use.
// The asset database is whatever the host loads into CL_AssetManager.database.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    public static Inventory instance;

    public List<Item> bagItems = new List<Item>();

    public void AddItemToInventoryCenter(Item item) => bagItems.Add(item);
}

public class Item
{
    public string name = "";
    public List<string> data = new List<string>();
    public List<Item_Data> dataModules = new List<Item_Data>();

    // A new item with copies of this one's lists; the stand-in does not use what it is handed.
    public Item GetClone(Item_Object owner, bool keepOwner)
    {
        return new Item { name = name, data = data?.ToList(), dataModules = dataModules?.ToList() };
    }
}

public class Item_Data
{
}

public class Item_Data_Text_Random : Item_Data
{
    public List<string> strings = new List<string>();
}

public class Item_Object : MonoBehaviour
{
    public Item itemData;
}

public class Perk : ScriptableObject
{
    public string id;
    public string title;
}

public class CombinedAssetDatabase
{
    public List<Item_Object> itemPrefabs = new List<Item_Object>();
    public List<Perk> perkAssets = new List<Perk>();
}

public static class CL_AssetManager
{
    // Null until the game loads its assets.
    public static CombinedAssetDatabase database;

    public static CombinedAssetDatabase GetFullCombinedAssetDatabase() => database;

    // The stand-in looks a prefab up by name alone.
    public static Item_Object GetItemObjectPrefab(string name, string bundle)
    {
        return database?.itemPrefabs.FirstOrDefault(p => p != null && p.name == name);
    }
}

public class CL_Initializer : MonoBehaviour
{
    // Unity calls it when a scene starts; the stand-in does nothing of its own.
    private void Awake()
    {
    }
}

public class M_Gamemode : ScriptableObject
{
    public List<GamemodeSetting> gamemodeSettings;
}

public class GamemodeSetting : ScriptableObject
{
    public string id;
    public string title;
    public string description;
    public Color color;
    public List<string> exclusiveSettings;
    public ProgressionUnlock unlock;
}

public class ProgressionUnlock : ScriptableObject
{
    public class UnlockRequirement
    {
    }

    public List<UnlockRequirement> unlockRequirements;
    public bool state;
}

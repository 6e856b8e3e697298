using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace CustomEndlessOddsCompat.Tests
{
    // Harmony patches are process-wide, so the plugin starts once for the whole run; every test
    // class joins this collection, whose tests run one at a time.
    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }

    public class PluginFixture
    {
        private readonly StringWriter output = new StringWriter();

        public PluginFixture()
        {
            Console.SetOut(output);
            CallAwake(new Plugin());
            StartOutput = TakeOutput();
        }

        public string StartOutput { get; }

        // What was logged since the last call.
        public string TakeOutput()
        {
            string text = output.ToString();
            output.GetStringBuilder().Clear();
            return text;
        }

        // As Unity does: Awake is private.
        public static void CallAwake(object target) =>
            target.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, null);

        public static void LoadDatabase(string[] prefabNames, params Perk[] perks)
        {
            CL_AssetManager.database = new CombinedAssetDatabase
            {
                itemPrefabs = prefabNames.Select(name => new Item_Object { name = name, itemData = new Item { name = name } }).ToList(),
                perkAssets = perks.ToList()
            };
        }

        public static Perk NewPerk(string id, string title)
        {
            var perk = ScriptableObject.CreateInstance<Perk>();
            perk.id = id;
            perk.title = title;
            return perk;
        }
    }
}

// Stand-in for the Odds and Ends mod (GUID com.severon.oddsandends): its plugin class, which the
// plugin needs loaded first, and its student perks.
using System;
using BepInEx;
using UnityEngine;

namespace Severon.OddsAndEnds
{
    [BepInPlugin("com.severon.oddsandends", "Odds And Ends", "1.0.0")]
    public class OddsAndEndsPlugin : BaseUnityPlugin
    {
    }
}

namespace OddsAndEndsTrue
{
    public static class StudentPerks
    {
        private static readonly (string id, string title)[] Perks =
        {
            ("perk_student_cram", "Late Night Study"),
            ("perk_student_eager", "Eager Student")
        };

        // Adds the student perks to the loaded database, once however often it is called.
        public static void EnsureRegistered()
        {
            var database = CL_AssetManager.GetFullCombinedAssetDatabase()
                ?? throw new InvalidOperationException("No asset database is loaded.");
            foreach (var (id, title) in Perks)
            {
                if (!database.perkAssets.Exists(p => p != null && p.id == id))
                {
                    var perk = ScriptableObject.CreateInstance<Perk>();
                    perk.id = id;
                    perk.title = title;
                    database.perkAssets.Add(perk);
                }
            }
        }
    }
}

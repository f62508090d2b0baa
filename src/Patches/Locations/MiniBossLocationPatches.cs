/*
 * While connected, each mini-boss death drops a location item at the enemy's position.
 */
using HarmonyLib;
using MoonlighterAPMod.Archipelago;
using MoonlighterAPMod.Mod;
using UnityEngine;

namespace MoonlighterAPMod.Patches.Locations
{
    class MiniBossLocationPatches
    {
        [HarmonyPatch(typeof(Enemy))]
        [HarmonyPatch("DropItemsOnDeath")]
        internal static class MinibossDeathPatch
        {
            internal static void Postfix(Enemy __instance)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                if (!__instance.IsMiniBoss) return;
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                // The ID is culture * 100 + 11 + level. For example, culture value 1 at level 0
                // gives 111, which follows the boss ID 110. The log shows level + 1 as the floor
                // number.
                long locationID = (int)culture * 100 + 11 + DungeonManager.Instance.level;
                MoonlighterAPMod.APInfo($"Sending location for miniboss kill {culture} floor {DungeonManager.Instance.level + 1}");
                CustomItemModule.DropLocationItem(locationID, __instance.transform.position);
            }
        }
    }
}

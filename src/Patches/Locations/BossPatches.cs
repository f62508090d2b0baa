/*
 * While connected, ties boss spawning and boss kills to location checks. The IsBossDefeated
 * getter's result is replaced by WorldStateHelper's answer for the current dungeon culture, and
 * the choice is logged. On boss death, the Pirate culture tries to send the goal. Every other
 * culture drops its boss location item at the boss holder and sets the game's bossDefeatedCulture
 * to None.
 */
using HarmonyLib;
using MoonlighterAPMod.Archipelago;
using MoonlighterAPMod.Mod;

namespace MoonlighterAPMod.Patches.Locations
{
    class BossPatches
    {
        // Only give the item when the boss is dead for logic
        [HarmonyPatch(typeof(DungeonBossRoom))]
        [HarmonyPatch("IsBossDefeated", MethodType.Getter)]
        internal static class IsBossDefeatedPatch
        {
            internal static void Postfix(ref bool __result)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                __result = WorldStateHelper.IsBossDefeated(culture);
                if (__result)
                {
                    MoonlighterAPMod.APInfo($"Preventing {culture} boss spawn because location is checked");
                }
                else
                {
                    MoonlighterAPMod.APInfo($"Forcing {culture} boss spawn because location is unchecked");
                }
            }
        }


        [HarmonyPatch(typeof(DungeonBossRoom))]
        [HarmonyPatch("InternalOnBossDeath")]
        internal static class BossDeathPatch
        {
            internal static void Postfix(DungeonBossRoom __instance)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                if (culture == ItemMaster.Culture.Pirate)
                {
                    // Victory (game ending in 2.666...)
                    GoalHelper.TrySendGoal(GoalHelper.GoalType.PirateBoss);
                }
                else
                {
                    // For example, culture value 2 gives location ID 210. The mini-boss IDs in
                    // MiniBossLocationPatches start one above this, at 211.
                    long locationID = (int)culture * 100 + 10;
                    MoonlighterAPMod.APInfo($"Dropping location item for boss kill {culture}");
                    CustomItemModule.DropLocationItem(locationID, __instance.BossHolder.position);
                    GameManager.Instance.bossDefeatedCulture = ItemMaster.Culture.None;
                }
            }
        }
    }
}

/*
 * Ties town board purchases to the number of dungeons the received items unlock. While connected,
 * staff hires are gated by thresholds on WorldStateHelper.UnlockedDungeonCount, and each shop
 * upgrade level needs one more unlocked dungeon than its level number. The game's own availability
 * checks are skipped in that case, and both fall back to the game when disconnected.
 */
using System;
using HarmonyLib;
using MoonlighterAPMod.Archipelago;

namespace MoonlighterAPMod.Patches
{
    internal class TownUnlockPatches
    {
        // Shopkeep
        [HarmonyPatch(typeof(TownBoardStaffPanel))]
        [HarmonyPatch("IsAvailable")]
        internal static class CanBuyShopPersonPatch
        {
            internal static bool Prefix(TownBoardStaffPanel.TownBoardStaffEntry.Type type, ref bool __result)
            {
                if (!ArchipelagoClient.IsClientConnected) return true;
                switch (type)
                {
                    case TownBoardStaffPanel.TownBoardStaffEntry.Type.ShopMan:
                    case TownBoardStaffPanel.TownBoardStaffEntry.Type.ShopWoman:
                    case TownBoardStaffPanel.TownBoardStaffEntry.Type.ShopFox:
                        // Any of the three shop staff becomes available once one dungeon is
                        // unlocked; the blacksmith needs two and GreenMan three.
                        __result = Mod.WorldStateHelper.UnlockedDungeonCount() > 0;
                        break;
                    case TownBoardStaffPanel.TownBoardStaffEntry.Type.BlackSmithWoman:
                        __result = Mod.WorldStateHelper.UnlockedDungeonCount() > 1;
                        break;
                    case TownBoardStaffPanel.TownBoardStaffEntry.Type.GreenMan:
                        __result = Mod.WorldStateHelper.UnlockedDungeonCount() > 2;
                        break;
                    default:
                        // Staff types not listed are never available while connected.
                        __result = false;
                        break;
                }
                return false;
            }
        }
    
        // Expand the town upgrades according to items
        [HarmonyPatch(typeof(TownBoardShopPanel))]
        [HarmonyPatch("IsAvailable")]
        internal static class CanBuyShopUpgradePatch
        {
            internal static bool Prefix(TownBoardShopPanel.TownBoardShopEntry.Type type, int level, ref bool __result)
            {
                if (!ArchipelagoClient.IsClientConnected) return true;
                // Level 0 needs one unlocked dungeon and level 2 needs three; type is ignored, so
                // every upgrade line shares the same threshold for a given level.
                __result = Mod.WorldStateHelper.UnlockedDungeonCount() >= level + 1;
                return false;
            }
        }
    }
}

/*
 * Two hooks that act only while connected. Loading the door whose culture is Unknown reports the
 * fifth-dungeon goal to GoalHelper. Every screen fade during gameplay pulls all pending items from
 * the client, so newly received items take effect at room changes.
 */
using System;
using HarmonyLib;
using System.Reflection.Emit;
using MoonlighterAPMod.Archipelago;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace MoonlighterAPMod.Patches
{
    internal class DungeonLoadPatches
    {
        [HarmonyPatch(typeof(WorldDungeonDoor))]
        [HarmonyPatch("LoadDungeon")]
        internal static class DungeonLoadPatch
        {
            internal static void Prefix(WorldDungeonDoor __instance)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                if (__instance.dungeonType == ItemMaster.Culture.Unknown)
                {
                    // Unknown is the culture DoorOpenPatch treats as the fifth dungeon, so
                    // entering it reports that goal type.
                    GoalHelper.TrySendGoal(GoalHelper.GoalType.FifthDungeon);
                }
            }
        }

        [HarmonyPatch(typeof(GUIManager))]
        [HarmonyPatch("FadeOut")]
        internal static class FadeOutPatch
        {
            internal static void Prefix()
            {
                // The gameplay check comes first, so fades outside gameplay never fetch items.
                if (!ArchipelagoClient.IsInGameplay) return;
                if (!ArchipelagoClient.IsClientConnected) return;
                // Receive all items as the player moves rooms
                // This also gets called when opening and closing chests
                MoonlighterAPMod.client.ReceiveAllItems();
            }
        }
    }
}

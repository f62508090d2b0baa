/*
 * Keeps the mod's own save data in step with the game. While connected, it is saved just before
 * the game serializes a slot and loaded just before the game loads one. Because these are
 * prefixes, the mod's data is ready before the game's code runs.
 */
using System;
using HarmonyLib;
using MoonlighterAPMod.Archipelago;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MoonlighterAPMod.Patches
{
    internal class GameSavePatches
    {
        [HarmonyPatch(typeof(GameManager))]
        [HarmonyPatch("SerializeGameSlot")]
        internal static class GameSavePatch
        {
            internal static void Prefix()
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                SaveManager.Save();
            }
        }

        [HarmonyPatch(typeof(GameManager))]
        [HarmonyPatch("LoadSlot")]
        internal static class GameLoadPatch
        {
            internal static void Prefix()
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                SaveManager.Load();
            }
        }
    }
}

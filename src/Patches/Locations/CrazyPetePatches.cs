/*
 * Maps a culture's three Crazy Pete notes to the locations "<culture> Note 1" through "Note 3". On
 * Start, the note index is set to the first note whose location is not yet held. If all three are
 * held, the index keeps whatever the game set. On Interact, that index modulo 3 picks the location
 * dropped at the note's position. For example, index 4 gives Note 2.
 */
using HarmonyLib;
using MoonlighterAPMod.Mod;
using UnityEngine;

namespace MoonlighterAPMod.Patches.Locations
{
    class CrazyPetePatches
    {
        [HarmonyPatch(typeof(CrazyPeteNotes))]
        [HarmonyPatch("Start")]
        internal static class PeteInitPatch
        {
            internal static void Postfix(CrazyPeteNotes __instance)
            {
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                for (int i = 0; i < 3; i++)
                {
                    string location = $"{culture} Note {i+1}";
                    if (CustomItemModule.HasLocation(location)) continue;
                    __instance.crazyPeteNoteIndex = i;
                    break;
                }
            }
        }

        [HarmonyPatch(typeof(CrazyPeteNotes))]
        [HarmonyPatch("Interact")]
        internal static class NotePatch
        {
            internal static void Prefix(CrazyPeteNotes __instance)
            {
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                int note = (__instance.crazyPeteNoteIndex % 3) + 1;
                string location = $"{culture} Note {note}";
                MoonlighterAPMod.APInfo($"Trying to drop crazy pete location {location}.");
                CustomItemModule.DropLocationItem(location, __instance.transform.position);
            }
        }
    }
}

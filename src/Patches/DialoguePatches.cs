/*
 * Intercepts localization lookups so the mod can show its own text. Terms prefixed with MOON-AP::
 * return the text after the prefix, and terms in the replacement table return the mod's line. Any
 * other term falls through to the game's normal translation.
 */
using System;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using MoonlighterAPMod.Archipelago;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace MoonlighterAPMod.Patches
{
    internal class DialoguePatches
    {
        internal static Dictionary<string, string> dialogueReplacements = new()
        {
            ["TUTORIAL/GREEN_MAN_SCENE_8_6"] = "By the way, the world is looking a little different than you're used to.(n)There's these weird [i]Archipelago[i] items laying around.(n)I have no use for this. Take it."
        };

        [HarmonyPatch(typeof(I2.Loc.LocalizationManager))]
        [HarmonyPatch("GetTranslation")]
        internal static class TranslationOverridePatch
        {
            internal static bool Prefix(ref string __result, string Term)
            {
                // 9 is the length of "MOON-AP::", so "MOON-AP::Hello" yields "Hello".
                if (Term.StartsWith("MOON-AP::")) __result = Term.Substring(9);
                else if (dialogueReplacements.ContainsKey(Term)) __result = dialogueReplacements[Term];
                else return true;
                // Returning false skips the original GetTranslation, so the __result set above is
                // kept.
                return false;
            }
        }
    }
}

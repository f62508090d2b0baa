/*
 * Applies every Harmony patch class in this assembly under one Harmony id and keeps the instance
 * in a static field so it can still be reached later.
 */
using System.Reflection;
using HarmonyLib;

namespace MoonlighterAPMod
{
    internal class PatchLoader
    {
        internal static Harmony harmony;
        
        internal static void LoadPatches()
        {
            MoonlighterAPMod.APInfo("Loading patches for SyroRex.MoonlighterAPMod...");
            harmony = new Harmony("SyroRex.MoonlighterAPMod");
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            MoonlighterAPMod.APInfo("Patches for SyroRex.MoonlighterAPMod loaded!");
        }
    }
}

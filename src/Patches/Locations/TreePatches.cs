/*
 * Drops the "Tree Money" location item when hitting a tree makes it drop something.
 */
using HarmonyLib;
using MoonlighterAPMod.Mod;

namespace MoonlighterAPMod.Patches.Locations
{
    class TreePatches
    {
        [HarmonyPatch(typeof(TreeBehaviour))]
        [HarmonyPatch("OnTriggerEnter2D")]
        internal static class TreeMoneyPatch
        {
            /// <summary>
            /// The prefix stores the private drop counter, and the postfix compares it after the
            /// trigger; any change means a drop happened. This single static slot is shared by all
            /// trees, so each prefix must be followed by its own postfix.
            /// </summary>
            private static float timesTreeHitDroppedBefore;
            internal static void Prefix(TreeBehaviour __instance, float ___timesTreeHitDropped) { timesTreeHitDroppedBefore = ___timesTreeHitDropped; }

            internal static void Postfix(TreeBehaviour __instance, float ___timesTreeHitDropped)
            {
                if (___timesTreeHitDropped == timesTreeHitDroppedBefore) return; // Nothing dropped
                CustomItemModule.DropLocationItem("Tree Money", __instance.transform.position);
            }
        }
    }
}

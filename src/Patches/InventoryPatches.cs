/*
 * Replaces the inventory panel's boss key display while connected. Each of the four key icons
 * fades to full or zero opacity over 0.1 seconds, depending on whether that key item has been
 * received. The original update is skipped so it cannot override these fades.
 */
using HarmonyLib;
using MoonlighterAPMod.Archipelago;
using UnityEngine.UI;

namespace MoonlighterAPMod.Patches
{
    internal class InventoryPatches
    {
        [HarmonyPatch(typeof(HeroInventoryPanel))]
        [HarmonyPatch("UpdateBossKeys")]
        internal static class InventoryKeysPatch
        {
            /// <summary>
            /// DOFade tweens the image's alpha to the target value, so an icon is shown or hidden
            /// without being disabled.
            /// </summary>
            private static void ShowKey(Image image) => DG.Tweening.DOTweenModuleUI.DOFade(image, 1f, 0.1f);
            private static void HideKey(Image image) => DG.Tweening.DOTweenModuleUI.DOFade(image, 0f, 0.1f);

            internal static bool Prefix(HeroInventoryPanel __instance)
            {
                // When disconnected, the game's own key display runs unchanged.
                if (!ArchipelagoClient.IsClientConnected) return true;
                MoonlighterAPMod.APInfo("Modifying boss key display");
                if (ItemHelper.HasItem("Golem Key")) ShowKey(__instance.golemKey);
                else HideKey(__instance.golemKey);
                if (ItemHelper.HasItem("Forest Key")) ShowKey(__instance.forestKey);
                else HideKey(__instance.forestKey);
                if (ItemHelper.HasItem("Desert Key")) ShowKey(__instance.desertKey);
                else HideKey(__instance.desertKey);
                if (ItemHelper.HasItem("Tech Key")) ShowKey(__instance.techKey);
                else HideKey(__instance.techKey);
                return false;
            }
        }
    }
}

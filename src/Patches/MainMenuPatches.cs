/*
 * Adds mod UI to the main menu. Each time the gamepad panel closes, a version label is created or
 * refreshed on the menu's transform. Each time the menu buttons are prepared, the connection
 * window is shown. Both are prefixes, so they run before the game's own menu code.
 */
using HarmonyLib;
using MoonlighterAPMod.Mod;

namespace MoonlighterAPMod.Patches
{
    internal class MainMenuPatches
    {
        [HarmonyPatch(typeof(MainMenuPanel))]
        [HarmonyPatch("CloseGamepadPanel")]
        internal static class ArchipelagoMenuButtonPatch
        {
            private static readonly bool finishLater = true;
            
            internal static void Prefix(MainMenuPanel __instance)
            {
                // This method of patching is made solely for the reason
                // that MainMenuPanel has no other methods that get used upon opening
                // This is used on the Main Menu, not including when loading into the game
                UIManager.Instance.CreateOrUpdateVersionLabel(__instance.transform);
                if (!finishLater)
                {
                    UIManager.Instance.CreateOrUpdateArchipelagoMenuButton(__instance);
                    UIManager.Instance.CreateOptionsPanel();
                }
            }
        }

        [HarmonyPatch(typeof(MainMenuPanel))]
        [HarmonyPatch("PrepareMenuButtons")]
        internal static class ArchipelagoConnectionUIPatch
        {
            internal static void Prefix()
            {
                // Uses the static connectionUI that Awake assigns, so this needs the plugin to
                // have started first.
                MoonlighterAPMod.connectionUI.Show();
            }
        }
    }
}

/*
 * Swaps the starting weapon for the one the randomizer chooses. On a slot reset, the game's
 * initial equipment list is edited for that call only: the first entry is replaced, or removed
 * when no weapon is chosen, and the original list is restored afterwards. When the tutorial's
 * final scene ends, the inventory is cleared, the chosen weapon is equipped, and the mod's
 * collected item list restarts with only that weapon before saving.
 */
using System.Linq;
using HarmonyLib;
using MoonlighterAPMod.Archipelago;
using MoonlighterAPMod.Mod;
using UnityEngine.UI;

namespace MoonlighterAPMod.Patches
{
    internal class StartingInventoryPatches
    {
        [HarmonyPatch(typeof(GameManager))]
        [HarmonyPatch("ResetSlotInfo")]
        internal static class NewGamePatch
        {
            /// <summary>
            /// Copy taken in Prefix; Postfix assigns a fresh copy back, so GameManager never keeps
            /// the edited list.
            /// </summary>
            private static List<string> originalInitialEquippedItems;

            private static void ChangeStartingItems(GameManager __instance)
            {
                string startingWeapon = ItemHelper.GetStartingWeapon();
                if (startingWeapon != null)
                    __instance.initialEquippedItems[0] = startingWeapon;
                else __instance.initialEquippedItems.RemoveAt(0);
            }
            
            internal static void Prefix(GameManager __instance)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                // ToList copies the list, so the edits made in ChangeStartingItems do not reach
                // this saved version.
                originalInitialEquippedItems = __instance.initialEquippedItems.ToList();
                ChangeStartingItems(__instance);
            }

            internal static void Postfix(GameManager __instance)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                __instance.initialEquippedItems = originalInitialEquippedItems.ToList();
            }
        }

        [HarmonyPatch(typeof(TutorialScene3))]
        [HarmonyPatch("EndScene")]
        internal static class TutorialEndPatch
        {
            internal static void Prefix()
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                InventoryItemHandler.ClearInventory();
                string startingWeapon = ItemHelper.GetStartingWeapon();
                InventoryItemHandler.EquipStartingWeapon(startingWeapon);
                // Discards any earlier collected entries, leaving exactly the starting weapon.
                SaveManager.saveData.collectedItems = new List<string>(1){startingWeapon};
                SaveManager.Save();
            }
        }
    }
}

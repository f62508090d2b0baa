/*
 * While connected, replaces the hawker's per-culture decoration tab with location placeholders.
 * The tab stays empty until floor 1 of that culture is reachable. After that, each of the
 * culture's four configured decorations is listed as the ArchipelagoItem for its location. A
 * decoration is skipped if it comes from a boss not yet defeated. An entry can be bought only
 * while its location is unheld. A slot-selection postfix fills the buy panel from the placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HarmonyLib;
using MoonlighterAPMod.Mod;
using static MoonlighterAPMod.Mod.CustomItemModule;
using MoonlighterAPMod.Archipelago;

namespace MoonlighterAPMod.Patches.Locations
{
    class HawkerLocationPatches
    {
        [HarmonyPatch(typeof(HawkerPanel))]
        [HarmonyPatch("ResfrestTabCulture")]
        internal static class LoadHawkerInventoryTabPatch
        {
            internal static bool Prefix(HawkerPanel __instance, int index, string name, ItemMaster.Culture culture, List<string> discoveredDecorative)
            {
                if (!ArchipelagoClient.IsClientConnected) return true;
                if (culture == ItemMaster.Culture.Any) return true; // New Game Plus
                // cIndex is the culture value minus one, so value 3 gives 2. Anything outside 0–3
                // throws below.
                int cIndex = (int)culture - 1;
                // We have culture values 1-7 instead of 0-6???
                List<ItemMaster> items = new List<ItemMaster>();
                List<bool> availableToBuy = new List<bool>();

                if (cIndex < 0 || cIndex > 3) throw new Exception($"Culture index should be 0-3, but is {cIndex} from {culture} Culture.");

                if (!ItemHelper.CanReachFloor(culture, 1))
                {
                    // If we are locked out then just don't display anything...
                    __instance.itemSelector.SetTabInfo(index, name, items, availableToBuy, null, null);
                    return false;
                }

                string[] itemByLocation = MoonlighterAPConstants.HAWKER_ITEMS[cIndex]; // Items obtained from location checks
                // Location IDs are 501–504 for cIndex 0, 505–508 for 1, and up to 513–516 for 3.
                // Adding i selects the decoration within the culture.
                int offset = 501 + cIndex * 4; // The ID offset of incoming items
                for (int i = 0; i < 4; i++)
                {
                    string item = itemByLocation[i];
                    ItemMaster master = CustomItemModule.GetItemByName(item);
                    if (master is not DecorativeItemMaster decorMaster) throw new Exception("What the fuck this should never happen");
                    // A boss decoration stays off the tab until that culture's boss counts as
                    // defeated. Skipping it adds to neither list, so items and availableToBuy stay
                    // the same length.
                    if (decorMaster.isFromBoss && !WorldStateHelper.IsBossDefeated(culture))
                    {
                        continue;
                    }
                    long locationID = offset + i;
                    string locationName = LocationHelper.GetLocationName(locationID);
                    ArchipelagoItem archipelagoItem = CustomItemModule.GetOrCreateItem(locationName);
                    items.Add(archipelagoItem);
                    bool owned = CustomItemModule.HasLocation(locationName);
                    availableToBuy.Add(!owned);
                }
                __instance.itemSelector.SetTabInfo(index, name, items, availableToBuy, null, null);
                return false;
            }
        }

        [HarmonyPatch(typeof(HawkerPanel))]
        [HarmonyPatch("ItemSelector_OnSelectedSlotChange")]
        internal static class UpdateHawkerSidebarPatch
        {
            internal static void Postfix(HawkerPanel __instance, int index, InventorySlotGUI slot)
            {
                // Game items keep the panel as the game filled it. For placeholders, the owned
                // count reads 1 or 0 depending on whether the location is held, and the price
                // shows goldValue with no decimals.
                ItemMaster item = slot.item;
                if (item is not ArchipelagoItem master) return;
                DecorationBuyPanel panel = __instance.buyDetailsPanel;
                panel.textName.text = master.name;
                panel.itemImage.overrideSprite = ItemDatabase.GetSprite(master);
                panel.textOwned.text = CustomItemModule.HasLocation(master.locationName) ? "1" : "0";
                panel.textDescription.text = panel.colorTable.CheckTable(master.description);
                panel.textCost.text = master.goldValue.ToString("0.");
            }
        }
    }
}

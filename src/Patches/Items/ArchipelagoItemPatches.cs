/*
 * Makes sure the "Archipelago Dummy Item" exists and turns pickups of ArchipelagoItem placeholders
 * into location checks. After ItemDatabase.ReadDefaultFile finishes, the dummy item is created and
 * named, and the client scouts all locations. While connected and RequireSale is off, adding an
 * ArchipelagoItem stack to the hero's inventory sends its location instead.
 */
using System;
using HarmonyLib;
using UnityEngine;

using MoonlighterAPMod.Mod;
using MoonlighterAPMod.Archipelago;
using static MoonlighterAPMod.Mod.CustomItemModule;

namespace MoonlighterAPMod.Patches.Items
{
    class ArchipelagoItemPatches
    {

        [HarmonyPatch(typeof(ItemDatabase))]
        [HarmonyPatch("ReadDefaultFile")]
        internal static class ItemCreatePatch
        {
            internal static void Postfix()
            {
                // The tutorial patch fetches this item by the same name through
                // ItemDatabase.GetItemByName, so the two strings must match.
                ArchipelagoItem inst = CustomItemModule.GetOrCreateItem("Archipelago Dummy Item");
                inst.SetName("Archipelago Dummy Item");
                MoonlighterAPMod.client.ScoutAllLocations();
            }
        }

        [HarmonyPatch(typeof(HeroMerchantInventory))]
        [HarmonyPatch("TryAddItem", new Type[] { typeof(ItemStack), typeof(int) })]
        internal static class ItemReceivePatch
        {
            internal static bool Prefix(ref bool __result, ItemStack item)
            {
                // Ignore if no AP connection
                if (!ArchipelagoClient.IsClientConnected) return true;
                if (OptionsHelper.RequireSale) return true;
                ItemMaster master = item.master;
                if (master is not ArchipelagoItem apItem) return true;
                apItem.SendLocation();
                // Setting __result to true makes the caller treat the add as successful, so the
                // stack counts as picked up even though it is destroyed and never stored.
                __result = true;
                UnityEngine.Object.Destroy(item.gameObject);
                return false;
            }
        }
    }
}

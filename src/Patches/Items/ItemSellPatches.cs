/*
 * Sends a location check whenever an ArchipelagoItem goes through one of the HeroStatistics
 * sale-registration methods: a direct sale, a single or list sale through the sales box, or a
 * helper sale. Each prefix casts with as and ignores anything that is not an ArchipelagoItem. The
 * list versions check every entry, so a list holding two placeholders triggers two SendLocation
 * calls. The prefixes return void, so the game's own statistics still run afterwards.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using static MoonlighterAPMod.Mod.CustomItemModule;

namespace MoonlighterAPMod.Patches.Items
{
    class ItemSellPatches
    {
        [HarmonyPatch(typeof(HeroStatistics))]
        [HarmonyPatch("RegisterItemSell")]
        internal static class ItemSellPatch
        {
            internal static void Prefix(ItemMaster master)
            {
                ArchipelagoItem item = master as ArchipelagoItem;
                if (item == null) return;
                item.SendLocation();
            }
        }

        [HarmonyPatch(typeof(HeroStatistics))]
        [HarmonyPatch("RegisterSalesBoxSell", new Type[] { typeof(ItemMaster), typeof(int) })]
        internal static class ItemBoxSellPatch
        {
            internal static void Prefix(ItemMaster master)
            {
                ArchipelagoItem item = master as ArchipelagoItem;
                if (item == null) return;
                item.SendLocation();
            }
        }

        /// <summary>
        /// The type array selects the List overload of RegisterSalesBoxSell. The single-item
        /// overload is patched separately above, so each sales-box path is covered once.
        /// </summary>
        [HarmonyPatch(typeof(HeroStatistics))]
        [HarmonyPatch("RegisterSalesBoxSell", new Type[] { typeof(List<ItemMaster>), typeof(int) })]
        internal static class ItemBoxMassSellPatch
        {
            internal static void Prefix(List<ItemMaster> master)
            {
                foreach (ItemMaster itemMaster in master)
                {
                    ArchipelagoItem item = itemMaster as ArchipelagoItem;
                    if (item == null) continue;
                    item.SendLocation();
                }
            }
        }

        [HarmonyPatch(typeof(HeroStatistics))]
        [HarmonyPatch("RegisterHelperSell")]
        internal static class ItemHelperSellPatch
        {
            internal static void Prefix(List<ItemMaster> master)
            {
                foreach (ItemMaster itemMaster in master)
                {
                    ArchipelagoItem item = itemMaster as ArchipelagoItem;
                    if (item == null) continue;
                    item.SendLocation();
                }
            }
        }


    }
}

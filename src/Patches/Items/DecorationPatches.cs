/*
 * While connected, replaces the decorative panel's item refresh. The panel's list is rebuilt from
 * every DecorativeItemMaster in the database that ItemHelper.HasItem reports by display name. It
 * is then filtered to the place of the current decorative slot, and returning false skips the
 * game's own refresh.
 */
using System.Collections.Generic;
using HarmonyLib;
using System.Reflection.Emit;

using MoonlighterAPMod.Mod;
using MoonlighterAPMod.Archipelago;

namespace MoonlighterAPMod.Patches.Items
{
    class DecorationPatches
    {
        [HarmonyPatch(typeof(DecorativePanel))]
        [HarmonyPatch("RefreshDecorativeItems")]
        internal static class DecorationRefreshPatch
        {
            internal static bool Prefix(DecorativePanel __instance)
            {
                // Ignore if no AP connection
                if (!ArchipelagoClient.IsClientConnected) return true;
                GameSlot gameSlot = GameManager.Instance.currentGameSlot;
                var panel = new Mod.Wrappers.DecorativePanelWrapper(__instance);
                List<ItemMaster> allDecorItems = ItemDatabase.GetItems(newItem => newItem is DecorativeItemMaster && ItemHelper.HasItem(newItem.displayName));
                panel.DecorativeItems.Clear();
                foreach (ItemMaster master in allDecorItems)
                {
                    panel.DecorativeItems.Add(master as DecorativeItemMaster);
                }
                panel.ValidItems = panel.DecorativeItems.FindAll(item => item.place == panel.DecorativeSlot.place);
                // Integer division. For example, 7 valid items over 3 slots gives MaxPage 2.
                panel.MaxPage = panel.ValidItems.Count / __instance.decorativeSlots.Count;
                return false;
            }
        }
    }
}

/*
 * Answers questions about received items by scanning the client's full server list on each call,
 * and hands new items to the game inventory. HasItems is true only if every requested name or id
 * appears at least once, so an empty array gives true. CountItem counts duplicates, which is what
 * progressive floors rely on. ReceiveItem records the item name in the save, and ReceiveAllItems
 * reads that list to avoid granting an item twice.
 */
using Archipelago.MultiClient.Net.Models;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

namespace MoonlighterAPMod.Archipelago;

class ItemHelper
{
    internal static bool HasItem(string itemName)
    {
        return HasItems(new[] { itemName });
    }

    internal static bool HasItem(long itemId)
    {
        return HasItems(new[] { itemId });
    }

    internal static bool HasItems(string[] itemNames)
    {
        var items = MoonlighterAPMod.client.GetAllReceivedItems();
        foreach (var name in itemNames)
        {
            if (items.FirstOrDefault(item => item.ItemName == name) == null)
                return false;
        }

        return true;
    }

    internal static bool HasItems(long[] itemIds)
    {
        var items = MoonlighterAPMod.client.GetAllReceivedItems();
        foreach (var id in itemIds)
        {
            if (items.FirstOrDefault(item => item.ItemId == id) == null)
                return false;
        }

        return true;
    }

    internal static int CountItem(string name)
    {
        var items = MoonlighterAPMod.client.GetAllReceivedItems();
        return items.Where(item => item.ItemName == name).Count();
    }

    internal static int CountItem(long itemId)
    {
        var items = MoonlighterAPMod.client.GetAllReceivedItems();
        return items.Where(item => item.ItemId == itemId).Count();
    }

    /// <summary>
    /// The receiving mod's item. Only called once per new-jank inventory item. Not to be confused with game's `itemId` field.
    /// </summary>
    internal static void ReceiveItem(long itemId, string itemName)
    {
        MoonlighterAPMod.APInfo("Attempting to receive item " + itemName);
        if (!ArchipelagoClient.IsInGameplay)
        {
            ReceiveLater(itemId, itemName);
            return;
        }

        string gameItemName = Mod.InventoryItemHandler.GetGameItemName(itemName);
        // An item is recorded when it has no game item name or when the grant succeeds. A failed
        // grant stays unrecorded, so the next replay tries it again.
        if (gameItemName == null || Mod.InventoryItemHandler.TryReceiveItem(gameItemName, itemName, itemId))
        {
            MoonlighterAPMod.APInfo("Should've received item");
            SaveManager.ReceiveItem(itemName);
        }
    }

    internal static void ReceiveTrap(long itemId, string itemName)
    {
    }
    
    internal static void ReceiveLater(long itemId, string itemName)
    {
    }

    /// <summary>
    /// Takes into account of progressive floors
    /// </summary>
    internal static bool CanReachFloor(ItemMaster.Culture culture, int floorNum)
    {
        if (OptionsHelper.IsProgressiveFloors)
            return CountItem($"Progressive {culture} Floor") >= floorNum;
        return HasItem($"Unlock {culture} Dungeon");
    }

    /// <summary>
    /// Return null if no item is received.
    /// </summary>
    internal static string GetStartingWeapon()
    {
        var items = MoonlighterAPMod.client.GetAllReceivedItems();
        // The first starting weapon in received order is returned.
        var item = items.FirstOrDefault(item => MoonlighterAPConstants.STARTING_WEAPON_NAMES.Contains(item.ItemName));
        return item?.ItemName;
    }

    internal static int GetReceivedItemCount(string itemName)
    {
        // This counts copies recorded in the save, not copies received from the server.
        var receivedItems = SaveManager.saveData.collectedItems;
        return receivedItems.Count(item => item == itemName);
    }
}

/*
 * Turns received Archipelago item names into game effects. GetGameItemName maps an incoming name
 * to a game item name, resolving progressive weapons and armor to a tier from the received count.
 * TryReceiveItem then grants either gold or one copy of the matching non-decorative item to the
 * hero's bag. ClearInventory empties the bag and equipment, and EquipStartingWeapon equips a named
 * weapon.
 */
namespace MoonlighterAPMod.Mod;

using System.Linq;
using System.Text.RegularExpressions;
using global::Archipelago.MultiClient.Net.Models;
using global::MoonlighterAPMod.Archipelago;
using UnityEngine;


class InventoryItemHandler {

  internal static bool TryReceiveItem(string gameItemName, string itemName, long itemId) {
    // Money
    if (ReceiveMoney(gameItemName))
      return true;

    // Other items
    ItemMaster item = GetItem(gameItemName);
    // Decorative items and unknown names return false; otherwise the outcome of TryAddItem is
    // returned.
    if (item != null && item is not DecorativeItemMaster) {
      ItemStack itemStack = ItemStack.Create(item, 1);
      return HeroMerchant.Instance.heroMerchantInventory.TryAddItem(itemStack, 0);
    }

    return false;
  }

  internal static bool ReceiveMoney(string itemName) {
    // Ensure non-empty name
    if (itemName == null) {
      return false;
    }

    // Get some gold
    if (itemName == "Money") {
      return ReceiveMoney(0.1f);
    }

    // Matches e.g. "250 Money" as a flat amount and "12.5% Money" as a fraction of current gold;
    // both ignore case and allow a minus sign.
    Regex absMoneyRegex = new("^(-?\\d+)\\sMoney$", RegexOptions.IgnoreCase);
    Regex percentMoneyRegex = new("^(-?\\d+\\.?\\d*)%\\sMoney$", RegexOptions.IgnoreCase);


    Match absMoneyMatch = absMoneyRegex.Match(itemName);
    if (absMoneyMatch.Success) {
      // A number too large for int makes Parse throw.
      int gold = int.Parse(absMoneyMatch.Groups[1].Value);
      return ReceiveMoney(gold);
    } else {
      Match percentMoneyMatch = percentMoneyRegex.Match(itemName);
      if (percentMoneyMatch.Success) {
        // "12.5% Money" gives 0.125, which is handled by the float overload.
        float percent = float.Parse(percentMoneyMatch.Groups[1].Value) / 100;
        return ReceiveMoney(percent);
      }
    }

    return false;
  }

  internal static bool ReceiveMoney(int amount = 0) {
    HeroMerchant hero = HeroMerchant.Instance;

    hero.addGold(amount);
    return true;
  }

  internal static bool ReceiveMoney(float amount = 0) {
    HeroMerchant hero = HeroMerchant.Instance;

    // The product is truncated toward zero; e.g. 1005 gold at 0.1 gives 100.
    int gold = (int)(hero.GetCurrentGold() * amount);
    hero.addGold(gold);
    return true;
  }

  /// <summary>
  /// Matches on display name and excludes Archipelago items, so a location item is never granted as
  /// a real item.
  /// </summary>
  internal static ItemMaster GetItem(string name) {
    return ItemDatabase
        .GetItems(x => x is not CustomItemModule.ArchipelagoItem
            && x.displayName == name)
        .FirstOrDefault();
  }

  internal static string GetGameItemName(string itemName) {
    // Money
    // This is not much of a router... pretty stupid O_O
    if (itemName.EndsWith("Money")) {
      return itemName;
    }

    // Items
    if (itemName.Contains("Progressive")) {
      // The last word picks weapon or armor. A Progressive name with any other last word falls
      // through to the checks below.
      string lastItemName = itemName.Split(' ').Last();
      switch (lastItemName) {
      case "Sword" or "Spear" or "Gloves" or "Bow":
        return GetProgressiveWeaponItem(itemName);

      case "Bandana" or "Helmet" or "Chestplate" or "Boots":
        return GetProgressiveArmorItem(itemName);
      }
    }

    // Always pass through carbon items
    if (MoonlighterAPConstants.ALL_EQUIPMENT_NAMES.Contains(itemName))
      return itemName;

    // Sure "KMQ", normal return
    var item = GetItem(itemName);
    if (item != null && item is not DecorativeItemMaster)
      return itemName;

    // I dunno
    return null;
  }

  internal static string GetProgressiveWeaponItem(string itemName) {
    // Expects "Progressive Power <weapon>" or "Progressive Elemental <weapon>". Any other second
    // word, or an unknown weapon, throws.
    string[] words = itemName.Split(' ');
    string type = words[1];
    if (type != "Power" && type != "Elemental")
      throw new System.Exception("Received invalid progressive weapon.");

    string weaponName = string.Join(" ", words.Skip(2));
    MoonlighterAPConstants.WeaponType weaponType
        = MoonlighterAPConstants.GetWeaponObject(weaponName)
            ?? throw new System.Exception("Received invalid progressive weapon.");

    int receivedCount = ItemHelper.GetReceivedItemCount(itemName);

    // The received count is capped at 3 so it indexes tiers 0 to 3 of the chosen path; e.g. a
    // count of 5 picks index 3.
    if (receivedCount > 3)
      receivedCount = 3;

    string variant = (type == "Power"
            ? weaponType.powerPath
            : weaponType.elementalPath)[receivedCount];

    return variant + " " + weaponType.name;
  }

  internal static string GetProgressiveArmorItem(string itemName) {
    // Tier suffixes by count: 0 gives the bare name, 1 gives " II", 2 gives " III", and 3 or more
    // gives " IV". For example, "Progressive Foo Helmet" with count 2 yields "Foo Helmet III".
    string[] orderNames = new string[] { "", " II", " III", " IV" };

    string[] words = itemName.Split(' ');
    string itemType = string.Join(" ", words.Skip(1));

    int receivedCount = ItemHelper.GetReceivedItemCount(itemName);

    if (receivedCount > 3)
      receivedCount = 3;

    return itemType + orderNames[receivedCount];
  }

  internal static void ClearInventory() {
    HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;

    // Clear Bag Items
    int i = 0;
    foreach (InventorySlot bagSlot in heroMerchantInventory.slots) {
      i++;
      MoonlighterAPMod.APInfo($"Removing item {i}");

      if (bagSlot.item == null) {
        continue;
      }

      _ = heroMerchantInventory.TryRemoveItem(bagSlot.item);
    }


    // Clear Equipped Items
    ItemStack[] equippedItems = heroMerchantInventory.equippedItems.ToArray();
    foreach (ItemStack equippedItem in equippedItems) {
      MoonlighterAPMod.APInfo($"Removing item {i}");

      if (equippedItem == null) {
        continue;
      }

      // Ignore Dodge Pendant
      if (equippedItem.master is AbilityItemMaster)
        continue;

      _ = heroMerchantInventory.TryRemoveItem(equippedItem);
    }
  }

  internal static void EquipStartingWeapon(string startingWeapon) {
    HeroMerchantInventory heroMerchantInventory = HeroMerchant.Instance.heroMerchantInventory;
    ItemMaster weaponItem = GetItem(startingWeapon);

    // An unknown weapon name leaves the equipment unchanged.
    if (weaponItem == null)
      return;

    ItemStack itemStack = ItemStack.Create(weaponItem, 1);
    heroMerchantInventory.SetEquippedItemByType(itemStack, HeroMerchantInventory.EquipmentSlot.Weapon);
  }
}

/*
 * Creates and tracks items that represent Archipelago locations, adding them to the game's item
 * database through reflection on its private singleton and item collections. CreateItemsFromScout
 * takes scouted location data and finds or creates one item per location. It then sets that item's
 * name, description and flag-based sprite. Lookups by location name search the first collection,
 * then fall back to the game's own name lookup. A location counts as held when it is already
 * checked or when a copy sits with the hero, the shop or the saved shop.
 */
namespace MoonlighterAPMod.Mod;

using System.Collections.Generic;
using System.Reflection;
using global::Archipelago.MultiClient.Net.Enums;
using global::Archipelago.MultiClient.Net.Models;
using global::MoonlighterAPMod.Archipelago;
using UnityEngine;
using static ItemMaster;

public class CustomItemModule {

  /// <summary>
  /// Reflection handles to ItemDatabase's private static instance, its array of item collections
  /// and each collection's item list. All three are resolved once, when the class is first used.
  /// </summary>
  static readonly FieldInfo InstanceField //
      = typeof(ItemDatabase).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
  static readonly FieldInfo ItemCollectionsField //
      = typeof(ItemDatabase).GetField("itemCollections", BindingFlags.NonPublic | BindingFlags.Instance);
  static readonly FieldInfo ItemsField //
      = typeof(ItemDatabase).GetNestedType("ItemCollection", BindingFlags.NonPublic).GetField("items", BindingFlags.Public | BindingFlags.Instance);

  static ArchipelagoItem CreateItem(string locationName = "Unknown Location") {
    return new ArchipelagoItem(locationName);
  }

  /// <summary>
  /// Appends the same new item object to each of the first three collections, so the array must
  /// hold at least three. GetItemByName searches only collection 0.
  /// </summary>
  static ArchipelagoItem AddItemToGame(string locationName) {
    ArchipelagoItem archipelagoItem = CreateItem(locationName);

    // Get prefix item database
    ItemDatabase itemDatabase = (ItemDatabase)InstanceField.GetValue(null);
    System.Array itemCollections = (System.Array)ItemCollectionsField.GetValue(itemDatabase);

    // Get item collection
    for (int i = 0; i < 3; i++) {
      object itemCollection = itemCollections.GetValue(i);
      List<ItemMaster> itemCollectionItems = (List<ItemMaster>)ItemsField.GetValue(itemCollection);

      itemCollectionItems.Add(archipelagoItem);
    }
    return archipelagoItem;
  }

  static ArchipelagoItem CreateItemWithFlags(string locationName, string itemName, string targetName, ItemFlags type) {
    // Reuses an existing item for the location, so repeated scouts update it rather than duplicate
    // it.
    ArchipelagoItem archipelagoItem = GetOrCreateItem(locationName);

    // A null display name becomes empty, replacing the "MOON-AP::" name set at creation.
    archipelagoItem.SetName(itemName ?? "");
    archipelagoItem.SetDescription($"An archipelago item for {targetName}.");
    archipelagoItem.SetType(type);

    return archipelagoItem;
  }

  public static ItemMaster GetItemByName(string name) {
    // Get archipelago item category
    ItemDatabase itemDatabase = (ItemDatabase)InstanceField.GetValue(null);
    System.Array itemCollections = (System.Array)ItemCollectionsField.GetValue(itemDatabase);
    object itemCollection = itemCollections.GetValue(0);
    List<ItemMaster> itemCollectionItems = (List<ItemMaster>)ItemsField.GetValue(itemCollection);

    // Find based on location name
    foreach (ItemMaster item in itemCollectionItems) {
      // Only Archipelago items are matched by location name here; other items are left to the
      // database lookup below.
      if (item is not ArchipelagoItem archipelagoItem)
        continue;

      if (archipelagoItem.locationName == name)
        return archipelagoItem;
    }
    // The fallback result need not be an ArchipelagoItem, so callers test its type.
    return ItemDatabase.GetItemByName(name);
  }

  public static ArchipelagoItem GetOrCreateItem(string locationName) {
    if (GetItemByName(locationName) is ArchipelagoItem item)
      return item;

    // A new item is named "MOON-AP::" plus the location, e.g. "MOON-AP::Chest 1", until
    // CreateItemWithFlags renames it.
    item = AddItemToGame(locationName);
    item.SetName("MOON-AP::" + locationName);
    return item;
  }

  internal static void CreateItemsFromScout(Dictionary<long, ScoutedItemInfo> locationData) {
    foreach (long locationId in locationData.Keys) {
      ScoutedItemInfo itemInfo = locationData[locationId];
      string locationName = LocationHelper.GetLocationName(locationId);

      string itemName = itemInfo.ItemDisplayName;
      string targetName = itemInfo.Player.Name;
      // Keeps one flag in the priority Advancement, NeverExclude, Trap. For example,
      // Advancement|Trap gives Advancement, and no matching flag leaves 0, which SetType treats as
      // None.
      ItemFlags flags = 0;
      if (itemInfo.Flags.HasFlag(ItemFlags.Advancement))
        flags = ItemFlags.Advancement;
      else if (itemInfo.Flags.HasFlag(ItemFlags.NeverExclude))
        flags = ItemFlags.NeverExclude;
      else if (itemInfo.Flags.HasFlag(ItemFlags.Trap))
        flags = ItemFlags.Trap;

      CreateItemWithFlags(locationName, itemName, targetName, flags);
    }
  }

  internal static void DropLocationItem(long locationId, Vector3 position) {
    string locationName = LocationHelper.GetLocationName(locationId);
    // Whether the drop happened is discarded.
    DropLocationItem(locationName, position);
  }

  internal static bool DropLocationItem(string locationName, Vector3 position) {
    ItemMaster itemMaster = GetItemByName(locationName);

    if (itemMaster is not ArchipelagoItem archipelagoItem)
      return false;

    // Nothing drops for a location that is already checked or whose item the player already holds.
    if (HasLocation(archipelagoItem.locationName))
      return false;


    DropItem(itemMaster, position);
    return true;
  }

  internal static void DropItem(ItemMaster item, Vector3 position) {
    ItemStack itemStack = ItemStack.Create(item, 1);
    // insideUnitCircle is two-dimensional, so the scatter of up to 32 units lies in the x-y plane
    // with z unchanged.
    Vector3 randomTargetOffset = Random.insideUnitCircle * 32;
    itemStack.Drop(position + randomTargetOffset, 30, null);
  }

  // Location Checks

  internal static bool HasLocation(long locationId) {
    string locationName = LocationHelper.GetLocationName(locationId);
    return HasLocation(locationName);
  }

  /// <summary>
  /// A checked location returns true at once. Otherwise it counts only if its Archipelago item
  /// exists and GetItemCount finds at least one copy.
  /// </summary>
  internal static bool HasLocation(string locationName) {
    if (LocationHelper.IsChecked(locationName))
      return true;

    ItemMaster itemMaster = GetItemByName(locationName);

    if (itemMaster == null)
      return false;

    if (itemMaster is not ArchipelagoItem)
      return false;

    if (GetItemCount(itemMaster) > 0)
      return true;

    return false;
  }

  internal static int GetItemCount(ItemMaster item) {
    int playerBag = HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(item);
    int equiped = HeroMerchant.Instance.heroMerchantInventory.GetEquippmentItemCount(item);
    int mimic = ShopManager.GetItemCountFromMimicFamiliar(item);


    // Uses the live shop contents while a ShopManager exists, and the saved shop state otherwise.
    // Unity's bool test on Instance is false when it is null or destroyed.
    int shop = ShopManager.Instance
        ? GetShopItemCount(item)
        : GetShopItemCountFromSave(item);

    int potion = 0;

    return playerBag + equiped + mimic + shop + potion;
  }

  internal static int GetShopItemCount(ItemMaster item) {
    ShopManager shopManager = ShopManager.Instance;

    if (item == null)
      return 0;

    int itemCount = 0;
    // Each showcase slot holding the item adds one, whatever its stack size; chest and sales-box
    // counts are added afterwards.
    foreach (var showcase in shopManager.references.shopShowcases) {
      foreach (ShowcaseSlot showcaseSlot in showcase.itemPositions) {
        if (showcaseSlot == null || showcaseSlot.itemStack == null)
          continue;

        if (showcaseSlot.itemStack.master == null)
          continue;


        if (showcaseSlot.itemStack.master == item)
          itemCount++;
      }
    }

    itemCount += ShopManager.Instance.GetChestItemCount(item);

    return itemCount + shopManager.references.salesBox.GetItemCount(item);
  }

  internal static int GetShopItemCountFromSave(ItemMaster item) {
    if (item == null)
      return 0;

    GameSlot gameSlot = GameManager.Instance.currentGameSlot;
    ShopSaveInfo shopSaveInfo = gameSlot.shopSaveInfo;
    int itemCount = 0;

    // Showcases
    foreach (ItemSaveInfo itemSaveInfo in shopSaveInfo.shopShowcases) {
      // Saved items are matched by name, whereas the live count compares item objects.
      if (itemSaveInfo.name == item.name)
        itemCount++;
    }

    // Chests
    for (int i = 0; i < shopSaveInfo.shopChests.Count; i++) {
      itemCount += ShopManager.GetItemCountFromChestSave(item, shopSaveInfo.shopChests[i]);
    }

    // Bed
    itemCount += ShopManager.GetItemCountFromChestSave(item, shopSaveInfo.bedChest);

    // Sales Box
    itemCount += ShopManager.GetItemCountFromChestSave(item, shopSaveInfo.salesBox);

    return itemCount;
  }


  /// <summary>
  /// An ItemMaster that records its location and flag. It never appears in chests and stacks to
  /// one.
  /// </summary>
  public class ArchipelagoItem : ItemMaster {
    public string locationName;
    public ItemFlags type;
    public string customSpriteName = "item-useful";

    public ArchipelagoItem(string locationName) {
      this.locationName = locationName;
      this.name = "Archipelago Item";
      this.nameKey = "MOON-AP::Archipelago Item";
      this.worldSpriteName = "item_golem_blue_print";

      this.description = "An Archipelago item for a different player";
      this.descriptionKey = "MOON-AP::An archipelago item for a different player";

      // Stats
      this.goldValue = 1000;

      this.tier = Tier.TIER0;
      this.culture = Culture.ONYRO;
      this.maxStack = 1;

      // Chest stuff
      this.canAppearInChest = false;
      this.chestWeight = 1f;
      this.minChestStack = 1;
      this.maxChestStack = 1;
      this.fixedChestStack = 1;
    }

    public void SetDescription(string description) {
      this.description = description;
      this.descriptionKey = "MOON-AP::" + description;
    }

    public void SetName(string name) {
      this.name = name;
      this.nameKey = "MOON-AP::" + name;
    }

    public void SetType(ItemFlags type) {
      this.type = type;

      // None selects the filler sprite and Trap selects the trap sprite; any other flag keeps the
      // default useful sprite.
      if (type == ItemFlags.None) {
        this.customSpriteName = "item-filler";
      }

      if (type == ItemFlags.Trap) {
        this.customSpriteName = "item-trap";
      }
    }

    public void SendLocation() {
      LocationHelper.SendLocation(locationName);
    }
  }
}

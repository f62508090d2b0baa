// Stand-in for the game's UI panels: main menu, inventory, town board, decorations, hawker,
// blacksmith (recipes, item selector, upgrade details) and dungeon results.
using UnityEngine.UI;

public class Panel : MonoBehaviour {
  public GameObject Content;

  public void Init() => Content = transform.Find("Content")?.gameObject;

  public void Enable() => gameObject.SetActive(true);

  public void Disable() => gameObject.SetActive(false);
}

public class OptionsPanel : Panel { }

public class MainMenuPanel : Panel {
  public List<GameObject> mainMenuButtons = new();
  public bool buttonsPrepared, gamepadPanelOpen = true;

  [MethodImpl(NoInlining)]
  public void PrepareMenuButtons() => buttonsPrepared = true;

  [MethodImpl(NoInlining)]
  public void CloseGamepadPanel() => gamepadPanelOpen = false;
}

public class HeroInventoryPanel : Panel {
  public Image golemKey, forestKey, desertKey, techKey;

  void Awake() {
    golemKey = GameWorld.Add<Image>(transform, "GolemKey");
    forestKey = GameWorld.Add<Image>(transform, "ForestKey");
    desertKey = GameWorld.Add<Image>(transform, "DesertKey");
    techKey = GameWorld.Add<Image>(transform, "TechKey");
  }

  // The game shows the key of each boss defeated.
  [MethodImpl(NoInlining)]
  public void UpdateBossKeys() {
    Image[] keys = { golemKey, forestKey, desertKey, techKey };
    for (int i = 0; i < 4; i++)
      keys[i].color = new Color(1, 1, 1, GameManager.Instance.currentGameSlot.defeatedBosses.Contains((ItemMaster.Culture)(i + 1)) ? 1 : 0);
  }
}

public class TownBoardStaffPanel : Panel {
  public class TownBoardStaffEntry {
    public enum Type { ShopMan, ShopWoman, ShopFox, BlackSmithWoman, GreenMan, Hawker }
  }

  [MethodImpl(NoInlining)]
  public bool IsAvailable(TownBoardStaffEntry.Type type) => true;
}

public class TownBoardShopPanel : Panel {
  public class TownBoardShopEntry {
    public enum Type { Shop }
  }

  [MethodImpl(NoInlining)]
  public bool IsAvailable(TownBoardShopEntry.Type type, int level) => true;
}

// A decoration spot of the shop.
public class DecorativeSlot {
  public DecorativeItemMaster.Place place;
}

public class InventorySlotGUI : MonoBehaviour {
  public ItemMaster item;
  public Image imageItem;

  void Awake() => imageItem = gameObject.AddComponent<Image>();

  public static List<InventorySlotGUI> Make(Transform parent, int count) =>
    Enumerable.Range(0, count).Select(i => GameWorld.Add<InventorySlotGUI>(parent, "Slot" + i)).ToList();
}

public class DecorativePanel : Panel {
  List<DecorativeItemMaster> _decorativeItems = new(), _validItems = new();
  int _maxPage;
  DecorativeSlot _decorativeSlot;
  public List<InventorySlotGUI> decorativeSlots;
  public List<DecorativeItemMaster> ValidItems => _validItems;
  public int MaxPage => _maxPage;

  void Awake() => decorativeSlots = InventorySlotGUI.Make(transform, 4);

  // Stand-in only: the player opens the panel at a decoration spot.
  public void Open(DecorativeSlot slot) {
    _decorativeSlot = slot;
    RefreshDecorativeItems();
  }

  // The game lists the decorations the player has discovered that fit the spot.
  [MethodImpl(NoInlining)]
  void RefreshDecorativeItems() {
    var found = GameManager.Instance.currentGameSlot.discoveredDecorative;
    _decorativeItems = ItemDatabase.GetItems(m => m is DecorativeItemMaster && found.Contains(m.name)).ConvertAll(m => (DecorativeItemMaster)m);
    _validItems = _decorativeItems.FindAll(d => d.place == _decorativeSlot.place);
    _maxPage = _validItems.Count / decorativeSlots.Count;
  }
}

// The game's item grid: tabs of pages of items; a page is shown in the slots (locked items black).
public class TreeItemSelector : MonoBehaviour {
  class PageInfo {
    public List<ItemMaster> items;
    public List<bool> unlocked, seen;
    public bool isWeaponFamily;
  }

  class TabInfo {
    public string name;
    public List<PageInfo> pages = new();
  }

  List<TabInfo> _tabs = new();
  public List<InventorySlotGUI> slots;
  public int currentTab, currentPage;
  public event Action<int, InventorySlotGUI> OnSelectedSlotChange;

  void Awake() => slots = InventorySlotGUI.Make(transform, 10);

  // Sets tab index to one page of items (none when items is null).
  public void SetTabInfo(int index, string name, List<ItemMaster> items, List<bool> unlocked, List<bool> seen, bool? isWeaponFamily) {
    while (_tabs.Count <= index) _tabs.Add(new TabInfo());
    var tab = _tabs[index] = new TabInfo { name = name };
    if (items != null)
      tab.pages.Add(new PageInfo { items = items, unlocked = unlocked, seen = seen ?? items.ConvertAll(_ => false), isWeaponFamily = isWeaponFamily == true });
  }

  public void SelectTab(int tab) {
    currentTab = tab;
    SelectPage(0);
  }

  [MethodImpl(NoInlining)]
  public void SelectPage(int page) {
    currentPage = page;
    var pages = _tabs[currentTab].pages;
    var shown = page < pages.Count ? pages[page] : null;
    for (int i = 0; i < slots.Count; i++) {
      bool has = shown != null && i < shown.items.Count;
      slots[i].item = has ? shown.items[i] : null;
      slots[i].imageItem.color = has && shown.unlocked[i] ? new Color(1, 1, 1, 1) : new Color(0, 0, 0, 1);
    }
  }

  // Stand-in only: the player moves the cursor onto slot index.
  public void SelectSlot(int index) => OnSelectedSlotChange?.Invoke(index, slots[index]);
}

public class TextColorTable {
  // Colours the terms of the game's table in a text; the stand-in's table is empty.
  public string CheckTable(string text) => text;
}

public class DecorationBuyPanel : MonoBehaviour {
  public Text textName, textOwned, textDescription, textCost;
  public Image itemImage;
  public TextColorTable colorTable = new();

  void Awake() {
    textName = GameWorld.Add<Text>(transform, "Name");
    textOwned = GameWorld.Add<Text>(transform, "Owned");
    textDescription = GameWorld.Add<Text>(transform, "Description");
    textCost = GameWorld.Add<Text>(transform, "Cost");
    itemImage = GameWorld.Add<Image>(transform, "Image");
  }
}

public class HawkerPanel : Panel {
  public TreeItemSelector itemSelector;
  public DecorationBuyPanel buyDetailsPanel;

  void Awake() {
    itemSelector = GameWorld.Add<TreeItemSelector>(transform);
    itemSelector.OnSelectedSlotChange += ItemSelector_OnSelectedSlotChange;
    buyDetailsPanel = GameWorld.Add<DecorationBuyPanel>(transform);
  }

  // Stand-in only: the player opens the hawker's stall (one tab per dungeon).
  public void Open() {
    for (int i = 0; i < 4; i++) {
      var culture = (ItemMaster.Culture)(i + 1);
      ResfrestTabCulture(i, culture.ToString(), culture, GameManager.Instance.currentGameSlot.discoveredDecorative);
    }
    itemSelector.SelectTab(0);
  }

  // The game offers the culture's decorations not yet discovered.
  [MethodImpl(NoInlining)]
  void ResfrestTabCulture(int index, string name, ItemMaster.Culture culture, List<string> discoveredDecorative) {
    var items = ItemDatabase.GetItems(m => m is DecorativeItemMaster && m.culture == culture);
    itemSelector.SetTabInfo(index, name, items, items.ConvertAll(m => !discoveredDecorative.Contains(m.name)), null, null);
  }

  [MethodImpl(NoInlining)]
  void ItemSelector_OnSelectedSlotChange(int index, InventorySlotGUI slot) {
    var item = slot.item;
    if (item == null) return;
    buyDetailsPanel.textName.text = item.displayName;
    buyDetailsPanel.itemImage.overrideSprite = ItemDatabase.GetSprite(item);
    buyDetailsPanel.textOwned.text = GameManager.Instance.currentGameSlot.discoveredDecorative.Contains(item.name) ? "1" : "0";
    buyDetailsPanel.textDescription.text = buyDetailsPanel.colorTable.CheckTable(item.description);
    buyDetailsPanel.textCost.text = item.goldValue.ToString("0.");
  }
}

public class RecipeIngredient {
  ItemMaster _requiredItem;
  public int amount;

  public RecipeIngredient(ItemMaster item, int amount) {
    _requiredItem = item;
    this.amount = amount;
  }

  public ItemMaster GetRequiredItem() => _requiredItem;

  public RecipeIngredient Copy() => (RecipeIngredient)MemberwiseClone();
}

public class Recipe {
  ItemMaster _craftedItem;
  int _totalCost;
  public string craftedItemName, craftedItemNameKey;
  public int labourCostGold;
  public List<RecipeIngredient> ingredients = new();
  public ItemMaster CraftedItem => _craftedItem;
  public int TotalCost => _totalCost;

  public Recipe(string craftedItem, int totalCost, params (string item, int amount)[] needs) {
    _craftedItem = ItemDatabase.GetItemByName(craftedItem);
    craftedItemName = craftedItem;
    craftedItemNameKey = _craftedItem.nameKey;
    _totalCost = labourCostGold = totalCost;
    foreach (var (item, amount) in needs) ingredients.Add(new RecipeIngredient(ItemDatabase.GetItemByName(item), amount));
  }

  public Recipe Copy() {
    var copy = (Recipe)MemberwiseClone();
    copy.ingredients = ingredients.ConvertAll(i => i.Copy());
    return copy;
  }
}

public class BlacksmithPanel : Panel {
  // Tab, page, recipes: the stand-in's six tabs have at most one page.
  List<List<List<Recipe>>> recipesByTab;
  public TreeItemSelector itemSelector;

  void Awake() => itemSelector = GameWorld.Add<TreeItemSelector>(transform);

  // Stand-in only: the player opens the blacksmith.
  public void Open() {
    recipesByTab ??= new() {
      new() { new() { new("Soldier Sword", 1000, ("Golem Core", 2)), new("Knight Sword", 2000, ("Soldier Sword", 1), ("Rich Jelly", 1)) } },
      new(), new(), new(), new(),
      new() { new() { new("Hardened Steel Helmet", 1500, ("Golem Core", 1)) } }
    };
    RefreshRecipesByTab(-1);
  }

  // Fills the selector's tab (all of them for -1); tab 0's page is a weapon family led by its training weapon.
  [MethodImpl(NoInlining)]
  void RefreshRecipesByTab(int tab) {
    for (int t = 0; t < recipesByTab.Count; t++) {
      if (tab != -1 && tab != t) continue;
      var items = recipesByTab[t].FirstOrDefault()?.ConvertAll(r => r.CraftedItem);
      if (t == 0) items?.Insert(0, ItemDatabase.GetItemByName("Training Short Sword"));
      itemSelector.SetTabInfo(t, "Tab " + t, items, items?.ConvertAll(_ => true), null, t == 0);
    }
    itemSelector.SelectTab(0);
  }

  // Stand-in only: crafts recipe index of the tab's page for its total cost (ingredients are kept).
  public bool Craft(int tab, int index) {
    var recipe = recipesByTab[tab][0][index];
    var hero = HeroMerchant.Instance;
    if (hero.gold < recipe.TotalCost) return false;
    hero.gold -= recipe.TotalCost;
    return hero.heroMerchantInventory.TryAddItem(ItemStack.Create(recipe.CraftedItem, 1), 0);
  }
}

public class UpgradeDetailsPanel : Panel {
  public ItemMaster shownItem;
  public StatsModificator shownStats;
  public int shownCost;

  [MethodImpl(NoInlining)]
  public void DetailItem(ItemMaster item, Recipe recipe, float priceMultiplier) {
    StatsModificator stats = (item as EquipmentItemMaster).stats;
    shownItem = item;
    shownStats = stats;
    shownCost = (int)(recipe.TotalCost * priceMultiplier);
  }
}

public class DungeonResultsPanel : Panel {
  bool _fromEmblem = true;

  public void PlayAnimations() { }

  // Closing the results panel of a run (not one left by the emblem) returns to town.
  public void OnBButtonPressed() {
    Disable();
    if (!_fromEmblem) GameManager.Instance.LoadTownScene();
  }
}

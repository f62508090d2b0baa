// Stand-in for the game's hero, inventory, save slot, shop and managers (HeroMerchant,
// HeroMerchantInventory, HeroStatistics, GameManager, GameSlot, ShopManager, GUIManager).
using UnityEngine.SceneManagement;

public class InventorySlot {
  public ItemStack item;
}

public class HeroMerchantInventory {
  public enum EquipmentSlot { Weapon, BOSS1_WEAPON, Ability, SWORD = Weapon }

  // The bag: a fixed number of slots.
  public InventorySlot[] slots = Enumerable.Range(0, 20).Select(_ => new InventorySlot()).ToArray();
  public ItemStack[] equippedItems = new ItemStack[3];

  // Puts the stack into the first empty bag slot from startIndex on.
  [MethodImpl(NoInlining)]
  public bool TryAddItem(ItemStack item, int startIndex) {
    var slot = slots.Skip(startIndex).FirstOrDefault(s => s.item == null);
    if (slot == null) return false;
    slot.item = item;
    Object.DontDestroyOnLoad(item.gameObject);
    return true;
  }

  public bool TryRemoveItem(ItemStack item) {
    foreach (var slot in slots)
      if (slot.item == item) {
        slot.item = null;
        return true;
      }
    int i = Array.IndexOf(equippedItems, item);
    if (i >= 0) equippedItems[i] = null;
    return i >= 0;
  }

  public int GetBagItemCount(ItemMaster item) => slots.Where(s => s.item != null && s.item.master == item).Sum(s => s.item.quantity);

  public int GetEquippmentItemCount(ItemMaster item) => equippedItems.Count(s => s != null && s.master == item);

  public ItemStack GetEquippedItemByType(EquipmentSlot type) => equippedItems[(int)type];

  public void SetEquippedItemByType(ItemStack item, EquipmentSlot type) {
    equippedItems[(int)type] = item;
    if (item) Object.DontDestroyOnLoad(item.gameObject);
  }

  // A death in a dungeon loses the bag.
  public void RemoveAllNotSafeItems() {
    foreach (var slot in slots) slot.item = null;
  }

  public void ResetAffectedSlots() { }
}

public class HeroMerchantStats {
  public float health = 100, maxHealth = 100;
  public void RecoverAllHealth() => health = maxHealth;
}

public class HeroMerchant : MonoBehaviour {
  public static HeroMerchant Instance;
  public HeroMerchantInventory heroMerchantInventory = new();
  public HeroMerchantStats heroMerchantStats = new();
  public int gold = 100;
  // Which death rule ran last: "Town" or "Dungeon".
  public string deathPath;

  void Awake() => Instance = this;

  public void addGold(int amount) => gold += amount;

  public int GetCurrentGold() => gold;

  [MethodImpl(NoInlining)]
  public void DealDamageToPlayer(float damage) {
    heroMerchantStats.health -= damage;
    if (heroMerchantStats.health > 0) return;
    heroMerchantStats.RecoverAllHealth();
    if (GameManager.Instance.IsTownSceneLoaded()) {
      deathPath = "Town";
      return;
    }
    deathPath = "Dungeon";
    heroMerchantInventory.RemoveAllNotSafeItems();
    GameManager.Instance.LoadTownScene();
  }
}

// Records what was sold (in the shop, the sales box, by the helper).
public static class HeroStatistics {
  public static List<ItemMaster> sold = new();

  [MethodImpl(NoInlining)]
  public static void RegisterItemSell(ItemMaster master) => sold.Add(master);

  [MethodImpl(NoInlining)]
  public static void RegisterSalesBoxSell(ItemMaster master, int price) => sold.Add(master);

  [MethodImpl(NoInlining)]
  public static void RegisterSalesBoxSell(List<ItemMaster> master, int price) => sold.AddRange(master);

  [MethodImpl(NoInlining)]
  public static void RegisterHelperSell(List<ItemMaster> master) => sold.AddRange(master);
}

public class ItemSaveInfo {
  public string name;
}

public class ChestSaveInfo {
  public List<ItemSaveInfo> items = new();
}

public class ShopSaveInfo {
  public List<ItemSaveInfo> shopShowcases = new();
  public List<ChestSaveInfo> shopChests = new();
  public ChestSaveInfo bedChest = new(), salesBox = new();
}

public class GameSlot {
  public int playedTutorial;
  public ShopSaveInfo shopSaveInfo = new();
  public List<ItemMaster.Culture> defeatedBosses = new();
  public List<string> discoveredDecorative = new();
}

public class GameManager : MonoBehaviour {
  public static GameManager Instance;
  public GameSlot currentGameSlot = new();
  public List<string> initialEquippedItems = new() { "Broom Spear", "Dodge Pendant" };
  public ItemMaster.Culture bossDefeatedCulture;
  public bool slotSaved;

  void Awake() => Instance = this;

  // A new game: a fresh slot and inventory holding the initial equipment.
  [MethodImpl(NoInlining)]
  public void ResetSlotInfo() {
    currentGameSlot = new GameSlot();
    var inventory = HeroMerchant.Instance.heroMerchantInventory = new HeroMerchantInventory();
    foreach (var name in initialEquippedItems) {
      var master = ItemDatabase.GetItemByName(name);
      if (master != null)
        inventory.SetEquippedItemByType(ItemStack.Create(master, 1), master is AbilityItemMaster
          ? HeroMerchantInventory.EquipmentSlot.Ability : HeroMerchantInventory.EquipmentSlot.Weapon);
    }
  }

  // The stand-in keeps the slot in memory.
  [MethodImpl(NoInlining)]
  public void SerializeGameSlot() => slotSaved = true;

  [MethodImpl(NoInlining)]
  public void LoadSlot() {
    if (!slotSaved) ResetSlotInfo();
  }

  public bool IsTownSceneLoaded() => SceneManager.GetSceneByBuildIndex(SceneUtility.GetBuildIndexByScenePath("Scenes/Town")).isLoaded;

  public void LoadTownScene() => SceneManager.LoadScene("Scenes/Town");

  public void DeleteAllDroppedItems() {
    foreach (var stack in ItemStack.dropped) Object.Destroy(stack.gameObject);
    ItemStack.dropped.Clear();
  }

  public void DestroyAllDestroyableItems() { }
}

public class ShowcaseSlot {
  public ItemStack itemStack;
}

public class Showcase {
  public List<ShowcaseSlot> itemPositions = new();
}

public class SalesBox {
  public List<ItemStack> items = new();
  public int GetItemCount(ItemMaster item) => items.Count(s => s.master == item);
}

public class ShopReferences {
  public List<Showcase> shopShowcases = new();
  public SalesBox salesBox = new();
}

// The shop scene's manager; the stand-in has no shop scene, so Instance stays null.
public class ShopManager : MonoBehaviour {
  public static ShopManager Instance;
  public ShopReferences references = new();

  void Awake() => Instance = this;

  // The stand-in's shop has no chests and no mimic familiar.
  public int GetChestItemCount(ItemMaster item) => 0;

  public static int GetItemCountFromMimicFamiliar(ItemMaster item) => 0;

  public static int GetItemCountFromChestSave(ItemMaster item, ChestSaveInfo chest) => chest.items.Count(i => i.name == item.name);
}

public class GUIManager : MonoBehaviour {
  public static GUIManager Instance;
  public Panel currentPopUp;
  public int fades;

  void Awake() => Instance = this;

  [MethodImpl(NoInlining)]
  public void FadeOut() => fades++;

  public void FadeBoth(Action onFadeOut, Action onFadeIn, float duration) {
    FadeOut();
    onFadeOut?.Invoke();
    onFadeIn?.Invoke();
  }

  public void GoToDungeonLoadingPanel() { }
}

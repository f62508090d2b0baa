// Stand-in for the game's item classes (ItemMaster and kinds, ItemDatabase, ItemStack) and for
// I2 Localization's LocalizationManager.
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Runtime.CompilerServices;
global using UnityEngine;
global using static System.Runtime.CompilerServices.MethodImplOptions;
global using Object = UnityEngine.Object;
using System.IO;

namespace I2.Loc {
  public static class LocalizationManager {
    // The game's texts by term; ItemDatabase.ReadDefaultFile adds the item names.
    public static Dictionary<string, string> Terms = new() {
      ["TUTORIAL/GREEN_MAN_SCENE_8_6"] = "Here, take this. It will serve you better than that broom."
    };

    /// <summary>
    /// An unknown term gives the term itself in this stub, unlike I2 Localization, where
    /// GetTranslation returns null for a term it cannot find; the stub also has a single table of
    /// texts with no current language and takes none of the library's optional arguments.
    /// </summary>
    [MethodImpl(NoInlining)]
    public static string GetTranslation(string Term) => Terms.TryGetValue(Term, out var text) ? text : Term;
  }
}

public class ItemMaster {
  public enum Culture { None, Golem, Forest, Desert, Tech, Unknown, Pirate, Ricene, ONYRO, Any }
  public enum Tier { TIER0 }

  public string name, nameKey, description, descriptionKey, worldSpriteName;
  public int goldValue, maxStack = 1, minChestStack, maxChestStack, fixedChestStack;
  public float chestWeight;
  public bool canAppearInChest;
  public Tier tier;
  public Culture culture;
  public string displayName => I2.Loc.LocalizationManager.GetTranslation(nameKey);
}

public class StatsModificator {
  public float health, strength, armor, speed, intelligence;
}

public class EquipmentItemMaster : ItemMaster {
  public StatsModificator stats = new();
}

public class DecorativeItemMaster : ItemMaster {
  public enum Place { Wall, Table }
  public Place place;
  public bool isFromBoss;
}

public class AbilityItemMaster : ItemMaster { }

public class ItemDatabase {
  class ItemCollection {
    public List<ItemMaster> items = new();
  }

  static ItemDatabase _instance;
  static readonly Dictionary<ItemMaster, Sprite> sprites = new();
  // The game keeps several lookups of its items; each holds every item here, the first is read.
  ItemCollection[] itemCollections = { new(), new(), new() };

  public ItemDatabase() => _instance = this;

  // Reads the embedded GameItems.txt (see its header for the columns).
  [MethodImpl(NoInlining)]
  public static void ReadDefaultFile() {
    foreach (var c in _instance.itemCollections) c.items.Clear();
    using var reader = new StreamReader(typeof(ItemDatabase).Assembly.GetManifestResourceStream("GameItems.txt"));
    for (string line; (line = reader.ReadLine()) != null;) {
      if (line == "" || line[0] == '#') continue;
      string[] f = line.Split(';');
      ItemMaster m = f[0] switch {
        "W" => new EquipmentItemMaster { stats = { strength = int.Parse(f[5]) } },
        "A" => new EquipmentItemMaster { stats = { armor = int.Parse(f[5]) } },
        "B" => new AbilityItemMaster(),
        "D" => new DecorativeItemMaster { place = (DecorativeItemMaster.Place)Enum.Parse(typeof(DecorativeItemMaster.Place), f[5]), isFromBoss = f.Length > 6 },
        _ => new ItemMaster()
      };
      m.name = m.worldSpriteName = f[1];
      m.nameKey = "ITEM/" + f[1];
      m.culture = (ItemMaster.Culture)int.Parse(f[3]);
      m.goldValue = int.Parse(f[4]);
      I2.Loc.LocalizationManager.Terms[m.nameKey] = f[2] == "" ? f[1] : f[2];
      foreach (var c in _instance.itemCollections) c.items.Add(m);
    }
  }

  public static ItemMaster GetItemByName(string name) => _instance.itemCollections[0].items.Find(m => m.name == name);

  public static List<ItemMaster> GetItems(Predicate<ItemMaster> match) => _instance.itemCollections[0].items.FindAll(match);

  // Each item's own sprite, named after its worldSpriteName.
  [MethodImpl(NoInlining)]
  public static Sprite GetSprite(ItemMaster master) {
    if (!sprites.TryGetValue(master, out var sprite)) {
      sprites[master] = sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
      sprite.name = master.worldSpriteName;
    }
    return sprite;
  }
}

public class PickOnWalk {
  public bool CanPick = true;
}

public class ItemStack : MonoBehaviour {
  // Stacks lying in the world (dropped and not yet picked up).
  public static List<ItemStack> dropped = new();
  public ItemMaster master;
  public int quantity;
  public SpriteRenderer itemImage;
  public PickOnWalk pickOnWalk = new();

  void Awake() => itemImage = gameObject.AddComponent<SpriteRenderer>();

  public static ItemStack Create(ItemMaster master, int quantity) {
    var stack = new GameObject(master.name).AddComponent<ItemStack>();
    stack.master = master;
    stack.quantity = quantity;
    return stack;
  }

  public void ShowArt() => itemImage.sprite = ItemDatabase.GetSprite(master);

  public void Drop(Vector3 position, float force, Action onLanded) {
    transform.position = position;
    dropped.Add(this);
    onLanded?.Invoke();
  }

  // Stand-in only: the hero walks over the dropped stack.
  public bool PickUp() {
    if (!pickOnWalk.CanPick || !HeroMerchant.Instance.heroMerchantInventory.TryAddItem(this, 0)) return false;
    dropped.Remove(this);
    return true;
  }
}

// Stand-in for the game's town and dungeon objects: dungeon doors, rooms, bosses, enemies,
// Crazy Pete's notes, trees and the tutorial scenes.
using UnityEngine.SceneManagement;

public class WorldDungeonDoor : MonoBehaviour {
  public ItemMaster.Culture dungeonType;
  public bool locked;

  public void LockDoor() => locked = true;

  public void UnlockDoor() => locked = false;

  // The game's rule: the golem door is open, each other door opens once the previous boss fell.
  [MethodImpl(NoInlining)]
  internal void UpdateByCulturesDefeated() {
    if (dungeonType == ItemMaster.Culture.Golem || GameManager.Instance.currentGameSlot.defeatedBosses.Contains(dungeonType - 1)) UnlockDoor();
    else LockDoor();
  }

  [MethodImpl(NoInlining)]
  public void LoadDungeon() {
    if (locked) return;
    DungeonManager.Instance.culture = dungeonType;
    DungeonManager.Instance.level = 0;
    SceneManager.LoadScene("Scenes/Dungeon");
  }
}

public class TownCinematics : MonoBehaviour {
  public List<WorldDungeonDoor> doors = new();

  void Start() => UpdateDoorsByCultureDefeated();

  public void UpdateDoorsByCultureDefeated() {
    foreach (var door in doors) door.UpdateByCulturesDefeated();
  }
}

public class TravelToDungeonZone : MonoBehaviour {
  public int travels;

  [MethodImpl(NoInlining)]
  public void GoToDungeonEntrance() => travels++;
}

public class DungeonManager : MonoBehaviour {
  public static DungeonManager Instance;
  public ItemMaster.Culture culture;
  public int level;

  void Awake() => Instance = this;
}

public class DungeonDoor : MonoBehaviour {
  public bool isOpen, disabled;

  public void Open() => isOpen = !disabled;

  public void DisableDoor() {
    disabled = true;
    isOpen = false;
  }
}

public class NextLevelDoor : DungeonDoor { }

public class DungeonRoom : MonoBehaviour {
  public DungeonDoor specialDoor;
  public List<DungeonDoor> doors = new();

  public DungeonDoor GetSpecialDoor() => specialDoor;

  // The stand-in's rooms hold no enemies: entering one opens its doors.
  [MethodImpl(NoInlining)]
  public void EnterRoom() => OpenAllDoors();

  [MethodImpl(NoInlining)]
  public void OpenAllDoors() {
    DungeonDoor special = specialDoor;
    foreach (var door in doors)
      if (door != special) door.Open();
    if (specialDoor != null) specialDoor.Open();
  }
}

public class DungeonBossRoom : MonoBehaviour {
  public Transform BossHolder;
  public bool bossSpawned;

  void Awake() => BossHolder = GameWorld.New("BossHolder", transform).transform;

  void Start() => bossSpawned = !IsBossDefeated;

  public bool IsBossDefeated {
    [MethodImpl(NoInlining)]
    get => GameManager.Instance.currentGameSlot.defeatedBosses.Contains(DungeonManager.Instance.culture);
  }

  [MethodImpl(NoInlining)]
  public void InternalOnBossDeath() {
    var culture = DungeonManager.Instance.culture;
    GameManager.Instance.currentGameSlot.defeatedBosses.Add(culture);
    GameManager.Instance.bossDefeatedCulture = culture;
  }
}

public class Enemy : MonoBehaviour {
  public bool IsMiniBoss, dead;

  [MethodImpl(NoInlining)]
  public void DropItemsOnDeath() => dead = true;
}

public class CrazyPeteNotes : MonoBehaviour {
  public int crazyPeteNoteIndex;
  public int shownNote = -1;

  [MethodImpl(NoInlining)]
  void Start() => crazyPeteNoteIndex = 0;

  [MethodImpl(NoInlining)]
  public void Interact() => shownNote = crazyPeteNoteIndex;
}

public class TreeBehaviour : MonoBehaviour {
  float timesTreeHitDropped;
  public int hits;

  // A hit drops 10 gold on the first hit and every third after it.
  [MethodImpl(NoInlining)]
  public void OnTriggerEnter2D(Collider2D collision) {
    if (hits++ % 3 != 0) return;
    timesTreeHitDropped++;
    HeroMerchant.Instance.addGold(10);
  }
}

public class HideTextDialogMessage { }

public class DummyAgent : MonoBehaviour {
  public object lastMessage;

  public void SendAgentMessage(object message) => lastMessage = message;
}

public class DummyMind : MonoBehaviour {
  public DummyAgent Owner;
}

public class TutorialScene2 : MonoBehaviour {
  // The stand-in's scene starts at the old man's gift (step 7).
  int _count = 7;
  DummyMind _greenOldManMind;
  DummyAgent _greenOldManAgent;
  GameObject _willStartAnimationInstance;
  public int Count => _count;

  void Awake() {
    _greenOldManAgent = GameWorld.Add<DummyAgent>(transform, "GreenOldMan");
    _greenOldManMind = _greenOldManAgent.gameObject.AddComponent<DummyMind>();
    _greenOldManMind.Owner = _greenOldManAgent;
    _willStartAnimationInstance = GameWorld.New("WillStartAnimation", transform);
  }

  // The old man's gift: the hero's sword also becomes the first boss weapon.
  [MethodImpl(NoInlining)]
  public void Scene8_9() {
    _count++;
    var inventory = HeroMerchant.Instance.heroMerchantInventory;
    inventory.SetEquippedItemByType(inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.SWORD), HeroMerchantInventory.EquipmentSlot.BOSS1_WEAPON);
    Scene8_10();
  }

  void Scene8_10() => _count++;
}

public class TutorialScene3 : MonoBehaviour {
  public int scene;

  [MethodImpl(NoInlining)]
  public void Scene11_1() => scene = 11;

  [MethodImpl(NoInlining)]
  public void EndScene() {
    scene = 12;
    GameManager.Instance.currentGameSlot.playedTutorial = 4;
  }
}

// Stand-in only (no counterpart in the game): builds the game's world for the host (the example and
// the tests). Build() makes the persistent managers, the hero and the panels (under GUIManager);
// start the plug-ins next; LoadMainMenu() reads the item database (once per Build) and opens the
// main menu as the game does; Play() loads the save slot and the town. The dungeon scene is built
// when a town door loads it (WorldDungeonDoor.LoadDungeon).
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameWorld {
  static GameObject root;
  static bool itemsRead;

  public static void Build() {
    if (root) Object.Destroy(root);
    root = New("@Game", null);
    Object.DontDestroyOnLoad(root);
    itemsRead = false;
    ItemStack.dropped.Clear();
    new ItemDatabase();
    Add<GameManager>(root.transform);
    Add<DungeonManager>(root.transform);
    Add<HeroMerchant>(root.transform);
    var gui = Add<GUIManager>(root.transform).transform;
    foreach (var panel in new[] { typeof(HeroInventoryPanel), typeof(TownBoardStaffPanel), typeof(TownBoardShopPanel), typeof(DecorativePanel),
        typeof(HawkerPanel), typeof(BlacksmithPanel), typeof(UpgradeDetailsPanel), typeof(DungeonResultsPanel) })
      New(panel.Name, gui).AddComponent(panel);
    HostLoop.SceneLoaded -= BuildScene;
    HostLoop.SceneLoaded += BuildScene;
  }

  public static void LoadMainMenu() {
    if (!itemsRead) ItemDatabase.ReadDefaultFile();
    itemsRead = true;
    SceneManager.LoadScene("Scenes/MainMenu");
    var menu = Object.FindObjectOfType<MainMenuPanel>();
    menu.PrepareMenuButtons();
    menu.CloseGamepadPanel();
  }

  public static void Play() {
    GameManager.Instance.LoadSlot();
    SceneManager.LoadScene("Scenes/Town");
  }

  public static GameObject New(string name, Transform parent) {
    var go = new GameObject(name);
    if (parent) go.transform.SetParent(parent, false);
    return go;
  }

  public static T Add<T>(Transform parent, string name = null) where T : Component => New(name ?? typeof(T).Name, parent).AddComponent<T>();

  static void BuildScene(string path) {
    switch (path) {
      case "Scenes/MainMenu":
        var menu = Add<MainMenuPanel>(null);
        var buttons = New("MainMenuButtons", menu.transform).transform;
        for (int i = 0; i < 3; i++) menu.mainMenuButtons.Add(Add<Button>(buttons, "Button" + i).gameObject);
        Add<Text>(menu.transform, "VersionInfoLabel").font = new Font();
        break;
      case "Scenes/Town":
        New("@WorldCanvas", null);
        var town = Add<TownCinematics>(null);
        for (var c = ItemMaster.Culture.Golem; c <= ItemMaster.Culture.Unknown; c++) {
          var door = Add<WorldDungeonDoor>(town.transform, c + "Door");
          door.dungeonType = c;
          town.doors.Add(door);
        }
        foreach (var key in new[] { "Golem", "Forest", "Desert", "Tech" }) New(key + "Lock", town.doors[4].transform);
        Add<TravelToDungeonZone>(null);
        Add<TreeBehaviour>(null, "Tree");
        if (GameManager.Instance.currentGameSlot.playedTutorial < 4) {
          Add<TutorialScene2>(null);
          Add<TutorialScene3>(null);
        }
        break;
      case "Scenes/Dungeon":
        var room = Add<DungeonRoom>(null);
        room.doors.Add(Add<DungeonDoor>(room.transform));
        room.doors.Add(room.specialDoor = Add<NextLevelDoor>(room.transform));
        Add<Enemy>(null, "MiniBoss").IsMiniBoss = true;
        Add<CrazyPeteNotes>(null);
        Add<DungeonBossRoom>(null);
        break;
    }
  }
}

/*
 * Checks how locations, keys and options reshape the game world. Each test connects a room, often
 * adding starting items through Start, and enters play. It then calls game methods directly (boss
 * deaths, sales, travel, door opening) and reads doors, drops and the server's checked list. Drops
 * empties the shared dropped-stack list on each call, and Checked waits for the sent checks and
 * sorts them, so the assertions depend on neither timing nor order.
 */
using MoonlighterAPMod.Mod;
using Newtonsoft.Json.Linq;
using Xunit;
using Object = UnityEngine.Object;
using Staff = TownBoardStaffPanel.TownBoardStaffEntry.Type;

namespace MoonlighterAPMod.Tests;

public class WorldTests
{
    /// <summary>
    /// Looks up the item the mod made for a location name.
    /// </summary>
    static ItemMaster Item(string location) => CustomItemModule.GetItemByName(location);

    /// <summary>
    /// Appends to the seed's start list, so the existing starting items stay.
    /// </summary>
    static Action<JObject> Start(params string[] items) => seed =>
    {
        foreach (string item in items)
            ((JArray)seed["slots"][0]["start"]).Add(item);
    };

    /// <summary>
    /// The tests treat indices 0 to 3 as the Golem, Forest, Desert and Tech doors, and index 4 as
    /// the door with the four locks.
    /// </summary>
    static List<WorldDungeonDoor> Doors => Object.FindObjectOfType<TownCinematics>().doors;

    static void Travel() => Object.FindObjectOfType<TravelToDungeonZone>().GoToDungeonEntrance();

    static void EnterDungeon(int door)
    {
        // Runs one frame after loading, before the test looks up the dungeon's objects.
        Doors[door].LoadDungeon();
        Host.Frame();
    }

    // The stacks dropped since the last call
    static ItemMaster[] Drops()
    {
        // Clearing the static list makes each call return only the stacks dropped since the
        // previous call.
        var masters = ItemStack.dropped.Select(stack => stack.master).ToArray();
        ItemStack.dropped.Clear();
        return masters;
    }

    static long[] Checked(ApServer.Server server, int count)
    {
        // Checks arrive from the client's thread in any order, so this waits for the count and
        // then sorts.
        Host.Until(() => server.Slots["Player1"].Checked.Length >= count);
        return server.Slots["Player1"].Checked.Order().ToArray();
    }

    [Fact]
    public void PickingUpOrSellingAnArchipelagoItemSendsItsLocation()
    {
        using var server = Host.Connected(play: true);
        var gift = ItemStack.Create(Item("Tutorial Gift"), 1);
        // Picking up the gift sends its location and does not put the item in the bag.
        Assert.True(gift.PickUp());
        Assert.Equal(0, HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(gift.master));

        // Covers the sale paths: a single sale, a sales box with one or several items, and a
        // helper sale in which the game item Golem Core adds no check.
        HeroStatistics.RegisterItemSell(Item("Golem Boss"));
        HeroStatistics.RegisterSalesBoxSell(Item("Forest Boss"), 10);
        HeroStatistics.RegisterSalesBoxSell(new List<ItemMaster> { Item("Desert Boss"), Item("Tech Boss") }, 10);
        HeroStatistics.RegisterHelperSell(new List<ItemMaster> { ItemDatabase.GetItemByName("Golem Core"), Item("Golem Note 1") });
        // The sorted ids are 2 for the gift, 110 to 410 for the four bosses and 601 for the first
        // note.
        Assert.Equal(new long[] { 2, 110, 210, 310, 410, 601 }, Checked(server, 6));
    }

    [Fact]
    public void WithRequireSaleAPickedUpItemStaysInTheBagAndCountsAsHeld()
    {
        using var server = Host.Connected(seed => Host.SetOption(seed, "require_sale", 1), play: true);
        EnterDungeon(0);
        var room = Object.FindObjectOfType<DungeonBossRoom>();
        // With require_sale the picked-up boss drop stays in the bag, and holding it counts the
        // boss as defeated, so a second death drops nothing.
        room.InternalOnBossDeath();
        var drop = ItemStack.dropped.Single();
        Assert.True(drop.PickUp());
        Assert.Equal(1, HeroMerchant.Instance.heroMerchantInventory.GetBagItemCount(drop.master));
        Assert.True(room.IsBossDefeated);
        room.InternalOnBossDeath();
        Assert.Empty(Drops());

        // A later sale's check arrives alone: the pick-up sent nothing
        HeroStatistics.RegisterItemSell(Item("Tutorial Gift"));
        Assert.Equal(new long[] { 2 }, Checked(server, 1));
    }

    [Fact]
    public void KillsNotesAndTreesDropTheirLocationsItemOnce()
    {
        using var server = Host.Connected(play: true);
        var tree = Object.FindObjectOfType<TreeBehaviour>();
        // The tree drops its location's item only the first time.
        tree.OnTriggerEnter2D(null);
        Assert.Equal(new[] { Item("Tree Money") }, Drops());
        tree.OnTriggerEnter2D(null); // drops no money
        Assert.Empty(Drops());

        // Checking Golem Note 1 moves the notes' index on to the second note.
        HeroStatistics.RegisterItemSell(Item("Golem Note 1"));
        EnterDungeon(0);
        var room = Object.FindObjectOfType<DungeonBossRoom>();
        // The boss death drops the Golem Boss item and leaves the defeated culture at None.
        room.InternalOnBossDeath();
        var boss = ItemStack.dropped.Single();
        Assert.Equal(new[] { Item("Golem Boss") }, Drops());
        Assert.Equal(ItemMaster.Culture.None, GameManager.Instance.bossDefeatedCulture);

        // The existing enemy drops Golem Miniboss 1; an enemy added through GameWorld.Add with a
        // null argument drops nothing.
        Object.FindObjectOfType<Enemy>().DropItemsOnDeath();
        Assert.Equal(new[] { Item("Golem Miniboss 1") }, Drops());
        GameWorld.Add<Enemy>(null).DropItemsOnDeath();
        Assert.Empty(Drops());

        var notes = Object.FindObjectOfType<CrazyPeteNotes>();
        Assert.Equal(1, notes.crazyPeteNoteIndex);
        // Interacting with the notes drops the next note's item.
        notes.Interact();
        Assert.Equal(new[] { Item("Golem Note 2") }, Drops());

        // A checked location drops nothing
        Assert.True(boss.PickUp());
        // Picking up the boss item checks its location, so a further boss death drops nothing.
        room.InternalOnBossDeath();
        Assert.Empty(Drops());
    }

    [Fact]
    public void TownDoorsFollowTheItemsReceivedBeforeTravelling()
    {
        using var server = Host.Connected(Start("Golem Key", "Forest Key", "Desert Key"), play: true);
        // Marks the tutorial as played, so the door locks depend on the received items.
        GameManager.Instance.currentGameSlot.playedTutorial = 4;
        Travel();
        // Only Golem opens, because a key alone does not open its dungeon. On the fifth door, the
        // lock objects for the received keys are active and Tech's is not.
        Assert.Equal(new[] { false, true, true, true, true }, Doors.Select(door => door.locked));
        Assert.Equal(new[] { true, true, true, false }, new[] { "Golem", "Forest", "Desert", "Tech" }
            .Select(key => Doors[4].transform.Find(key + "Lock").gameObject.activeSelf));

        foreach (string item in new[] { "Unlock Forest Dungeon", "Tech Key" })
            server.Send("Player1", item);
        // Items arrive asynchronously, so travel repeats until the fifth door opens; by then
        // Forest is open too.
        Host.Until(() =>
        {
            Travel();
            return !Doors[4].locked;
        });
        Assert.Equal(new[] { false, false, true, true, false }, Doors.Select(door => door.locked));
    }

    [Fact]
    public void RequireBossesKeepsTheFifthDoorShutUntilTheFourBossesAreChecked()
    {
        using var server = Host.Connected(seed =>
        {
            Host.SetOption(seed, "require_bosses", 1);
            Start("Golem Key", "Forest Key", "Desert Key", "Tech Key")(seed);
        }, play: true);
        // With require_bosses and all four keys, three checked bosses keep the fifth door shut;
        // selling the fourth opens it.
        HeroStatistics.RegisterSalesBoxSell(new List<ItemMaster> { Item("Golem Boss"), Item("Forest Boss"), Item("Desert Boss") }, 10);
        Travel();
        Assert.True(Doors[4].locked);
        HeroStatistics.RegisterItemSell(Item("Tech Boss"));
        Travel();
        Assert.False(Doors[4].locked);
    }

    [Fact]
    public void ProgressiveFloorsCountFloorsAndTheTutorialKeepsTheGolemDoorOpen()
    {
        using var server = Host.Connected(seed =>
        {
            Host.SetOption(seed, "progressive_floors", 1);
            Start("Progressive Forest Floor")(seed);
        }, play: true);
        // Before the tutorial counter is set to 4, the Golem door is open regardless of floors.
        Travel();
        Assert.False(Doors[0].locked);
        GameManager.Instance.currentGameSlot.playedTutorial = 4;
        Travel();
        // "Unlock Golem Dungeon" (a starting item) does not count with progressive floors
        Assert.Equal(new[] { true, false, true }, Doors.Take(3).Select(door => door.locked));

        EnterDungeon(1);
        var room = Object.FindObjectOfType<DungeonRoom>();
        room.OpenAllDoors();
        // With one floor item, the room's first door opens and its second stays shut. The special
        // door opens only after the second floor item, so OpenAllDoors is retried each frame until
        // it arrives.
        Assert.Equal(new[] { true, false }, room.doors.Select(door => door.isOpen));
        server.Send("Player1", "Progressive Forest Floor");
        Host.Until(() =>
        {
            room.OpenAllDoors();
            return room.specialDoor.isOpen;
        });
    }

    [Fact]
    public void TheBossRoomFollowsTheBossLocation()
    {
        using var server = Host.Connected(play: true);
        // The game's own defeated list includes Golem, yet the boss still spawns; checking the
        // Golem Boss location then makes the room count as defeated.
        GameManager.Instance.currentGameSlot.defeatedBosses.Add(ItemMaster.Culture.Golem);
        EnterDungeon(0);
        var room = Object.FindObjectOfType<DungeonBossRoom>();
        Assert.True(room.bossSpawned);
        HeroStatistics.RegisterItemSell(Item("Golem Boss"));
        Assert.True(room.IsBossDefeated);
    }

    [Fact]
    public void TownBoardFollowsTheUnlockedDungeonCount()
    {
        using var server = Host.Connected();
        // With only Golem unlocked, the first staff member and the first shop upgrade are
        // available.
        var staff = GUIManager.Instance.GetComponentInChildren<TownBoardStaffPanel>();
        var shop = GUIManager.Instance.GetComponentInChildren<TownBoardShopPanel>();
        var upgrade = TownBoardShopPanel.TownBoardShopEntry.Type.Shop;
        Assert.True(staff.IsAvailable(Staff.ShopFox));
        Assert.False(staff.IsAvailable(Staff.BlackSmithWoman));
        Assert.True(shop.IsAvailable(upgrade, 0));
        Assert.False(shop.IsAvailable(upgrade, 1));

        // A second unlocked dungeon makes the blacksmith and upgrade 1 available, but not the
        // green man, the hawker or upgrade 2.
        server.Send("Player1", "Unlock Forest Dungeon");
        Host.Until(() => staff.IsAvailable(Staff.BlackSmithWoman));
        Assert.False(staff.IsAvailable(Staff.GreenMan));
        Assert.False(staff.IsAvailable(Staff.Hawker));
        Assert.True(shop.IsAvailable(upgrade, 1));
        Assert.False(shop.IsAvailable(upgrade, 2));
    }

    [Fact]
    public void InventoryShowsTheKeysReceived()
    {
        using var server = Host.Connected(Start("Golem Key", "Desert Key"));
        // A defeated Forest boss without a Forest key leaves that key faded, so alpha follows the
        // received keys only.
        GameManager.Instance.currentGameSlot.defeatedBosses.Add(ItemMaster.Culture.Forest);
        var panel = GUIManager.Instance.GetComponentInChildren<HeroInventoryPanel>();
        panel.UpdateBossKeys();
        Assert.Equal(new[] { 1f, 0f, 1f, 0f }, new[] { panel.golemKey, panel.forestKey, panel.desertKey, panel.techKey }.Select(key => key.color.a));
    }

    [Fact]
    public void AFatalHitInTownTakesTheDungeonsDeathPath()
    {
        using var server = Host.Connected(play: true);
        // A fatal hit in town takes the dungeon's death path.
        HeroMerchant.Instance.DealDamageToPlayer(1000);
        Assert.Equal("Dungeon", HeroMerchant.Instance.deathPath);
    }

    [Fact]
    public void DisconnectedPlayKeepsTheGamesRules()
    {
        // Connected with nothing received, then disconnected: the stale session must not rule
        using var server = Host.Connected(seed => seed["slots"][0]["start"] = new JArray());
        MoonlighterAPMod.connectionUI.Show();
        UnityEngine.HostLoop.Click("Disconnect");
        Host.Until(() => Host.Window.Contains("Disconnected."));
        // After the disconnect the game's own rules return. With Golem defeated, the Golem and
        // Forest doors open, the hawker and shop level 3 are available, and the Golem key shows.
        GameWorld.Play();
        Host.Frame();
        GameManager.Instance.currentGameSlot.defeatedBosses.Add(ItemMaster.Culture.Golem);
        Travel();
        Assert.Equal(new[] { false, false, true, true, true }, Doors.Select(door => door.locked));
        Assert.True(GUIManager.Instance.GetComponentInChildren<TownBoardStaffPanel>().IsAvailable(Staff.Hawker));
        Assert.True(GUIManager.Instance.GetComponentInChildren<TownBoardShopPanel>().IsAvailable(TownBoardShopPanel.TownBoardShopEntry.Type.Shop, 3));
        var panel = GUIManager.Instance.GetComponentInChildren<HeroInventoryPanel>();
        panel.UpdateBossKeys();
        Assert.Equal(new[] { 1f, 0f }, new[] { panel.golemKey.color.a, panel.forestKey.color.a });

        // In the dungeon the special door opens and the defeated boss does not spawn. Its death
        // drops nothing but marks Golem defeated, as the game does.
        EnterDungeon(0);
        var room = Object.FindObjectOfType<DungeonRoom>();
        room.OpenAllDoors();
        Assert.True(room.specialDoor.isOpen);
        var bossRoom = Object.FindObjectOfType<DungeonBossRoom>();
        Assert.False(bossRoom.bossSpawned);
        bossRoom.InternalOnBossDeath();
        Assert.Empty(Drops());
        Assert.Equal(ItemMaster.Culture.Golem, GameManager.Instance.bossDefeatedCulture);
    }
}

/*
 * Drives the plug-in like a player to check how received Archipelago items reach the game. Each
 * test gets a fresh world and server room from Host and connects. It then asserts on three views
 * of the same data: the mod's list of received item names in SaveManager, the hero's bag, and the
 * save file named after seed and slot. Later tests cover the tutorial gift, starting weapons,
 * translations and item sprites.
 */
using ApServer;
using MoonlighterAPMod.Archipelago;
using MoonlighterAPMod.Mod;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Slot = HeroMerchantInventory.EquipmentSlot;

namespace MoonlighterAPMod.Tests;

public class ItemTests
{
    /// <summary>
    /// The mod's received item names in arrival order; tests wait on its Count growing to know that
    /// an item was recorded.
    /// </summary>
    static List<string> Collected => SaveManager.saveData.collectedItems;

    static HeroMerchantInventory Inventory => HeroMerchant.Instance.heroMerchantInventory;

    static string[] Bag => Inventory.slots.Where(slot => slot.item).Select(slot => slot.item.master.displayName).ToArray();

    /// <summary>
    /// One file per seed and slot under the Personal folder. Host points HOME at a temporary
    /// folder, and Serve gives every room a new seed name, so each test writes a file of its own.
    /// </summary>
    static string SaveFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Quarenix Mods", "MoonlighterAPMod",
        $"{MoonlighterAPMod.client.Seed}_{MoonlighterAPMod.client.Slot}.sav");

    // The server hands the item over; waits until the mod has recorded it
    static void Receive(Server server, params string[] items)
    {
        foreach (string item in items)
        {
            // Waiting for Count to pass its old value before the next send keeps the recorded
            // order equal to the order of the items given.
            int count = Collected.Count;
            server.Send("Player1", item);
            Host.Until(() => Collected.Count > count);
        }
    }

    [Fact]
    public void ItemsReachTheGameOnAFadeAndWhenTheServerSendsThem()
    {
        // Connecting at the main menu and then playing leaves the bag empty, because the starting
        // items wait for a fade.
        using var server = Host.Connected();
        GameWorld.Play();
        Assert.Empty(Bag);

        GUIManager.Instance.FadeOut();
        // The fade hands over both starting items, yet only Training Bow becomes a bag item; the
        // dungeon unlock is only listed.
        Assert.Equal(new[] { "Training Bow", "Unlock Golem Dungeon" }, Collected);
        Assert.Equal(new[] { "Training Bow" }, Bag);

        // Sets gold to exactly 1000, whatever the slot had, so the money sums below are fixed.
        HeroMerchant.Instance.addGold(1000 - HeroMerchant.Instance.GetCurrentGold());
        Receive(server, "Money", "100 Money", "5% Money", "Hunter Bow", "Golem Core", "Progressive Power Short Sword", "Progressive Power Short Sword",
            "Progressive Iron Helmet", "Progressive Iron Helmet", "Golem Key", "Progressive Forest Floor", "Golem Wall Fountain");
        // 1000 + 100 for "Money" (a tenth) = 1100, then + 100 for "100 Money" = 1200, then + 60
        // for "5% Money" (5% of 1200) = 1260.
        Assert.Equal(1260, HeroMerchant.Instance.GetCurrentGold());
        // Each progressive item becomes the next tier by how many were received: swords become
        // Soldier then Knight, helmets Iron Helmet then Iron Helmet II. Money, keys, floors and
        // decorations add nothing to the bag.
        Assert.Equal(new[] { "Training Bow", "Hunter Bow", "Golem Core", "Soldier Short Sword", "Knight Short Sword", "Iron Helmet", "Iron Helmet II" }, Bag);
        // Items without a bag form are still recorded by name in the list.
        Assert.Equal(new[] { "Golem Key", "Progressive Forest Floor", "Golem Wall Fountain" }, Collected.TakeLast(3));
    }

    [Fact]
    public void AReconnectHandsOverOnlyWhatIsNotInTheModsList()
    {
        using var server = Host.Connected(play: true);
        Host.Until(() => Collected.Count == 2);
        Receive(server, "Progressive Power Short Sword");
        // Saves the slot, so the three-item list is on disk before the disconnect.
        GameManager.Instance.SerializeGameSlot();

        MoonlighterAPMod.connectionUI.Show();
        HostLoop.Click("Disconnect");
        Host.Until(() => server.Lines.Contains("Player1 disconnected"));
        // A second sword is sent while disconnected. On reconnect only the item not yet in the
        // mod's list is handed over, so the list reaches four and the bag holds one Soldier and
        // one Knight sword.
        server.Send("Player1", "Progressive Power Short Sword");
        Host.Connect(server.Port);
        Host.Until(() => Collected.Count == 4);
        GUIManager.Instance.FadeOut();
        Assert.Equal(new[] { "Training Bow", "Soldier Short Sword", "Knight Short Sword" }, Bag);
    }

    [Fact]
    public void TheModsListIsSavedAndLoadedWithTheGameSlotPerRoom()
    {
        using (var server = Host.Connected(play: true))
        {
            Host.Until(() => Collected.Count == 2);
            GameManager.Instance.SerializeGameSlot();
            // The file stores the received names under "collectedItems".
            Assert.Equal(new[] { "Training Bow", "Unlock Golem Dungeon" }, JObject.Parse(File.ReadAllText(SaveFile))["collectedItems"].ToObject<string[]>());

            Receive(server, "Golem Key");
            // Golem Key arrived after the save, so loading the slot restores the saved two-item
            // list without it.
            GameManager.Instance.LoadSlot();
            Assert.Equal(new[] { "Training Bow", "Unlock Golem Dungeon" }, Collected);
        }

        // A new room has a new seed name and therefore a different save file, so its list starts
        // empty.
        using var other = Host.Connected();
        GameWorld.Play();
        Assert.Empty(Collected);
    }

    [Fact]
    public void TheTutorialGiftIsAnArchipelagoItemAndBothTutorialItemsSendTheirLocations()
    {
        using var server = Host.Connected(play: true);
        var scene = Object.FindObjectOfType<TutorialScene2>();
        var sword = Inventory.GetEquippedItemByType(Slot.SWORD);
        // At step 7 the scene places an object named Archipelago Dummy Item on the world canvas at
        // the old man's position, and it waits there.
        scene.Scene8_9();

        var gift = GameObject.Find("Archipelago Dummy Item");
        Assert.Equal(GameObject.Find("GreenOldMan").transform.position, gift.transform.position);
        Assert.Equal("@WorldCanvas", gift.transform.parent.name);
        Assert.Equal(7, scene.Count);
        // Step 9 comes once the dummy is gone. The formerly equipped sword is then in the
        // BOSS1_WEAPON slot, and location 2 is checked.
        Host.Until(() => scene.Count == 9);
        Assert.Null(GameObject.Find("Archipelago Dummy Item"));
        Assert.Same(sword, Inventory.GetEquippedItemByType(Slot.BOSS1_WEAPON));
        Host.Until(() => server.Slots["Player1"].Checked.Contains(2));

        // The next tutorial scene checks location 3, and the old man's dialogue term shows the
        // mod's replacement text.
        Object.FindObjectOfType<TutorialScene3>().Scene11_1();
        Host.Until(() => server.Slots["Player1"].Checked.Contains(3));
        Assert.StartsWith("By the way, the world is looking a little different", I2.Loc.LocalizationManager.GetTranslation("TUTORIAL/GREEN_MAN_SCENE_8_6"));
    }

    [Fact]
    public void TheGamesOwnGiftSceneRunsAtOtherStepsAndDisconnected()
    {
        using (Host.Connected(play: true))
        {
            var scene = Object.FindObjectOfType<TutorialScene2>();
            // Sets the private step counter to 6 by reflection, so Scene8_9 runs at a step other
            // than the gift's; it then only advances to 8.
            typeof(TutorialScene2).GetField("_count", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(scene, 6);
            scene.Scene8_9();
            Assert.Equal(8, scene.Count);
        }

        // Serve without Connect leaves the plug-in disconnected, so the game's own scene runs
        // straight to 9 without a dummy item.
        using var server = Host.Serve();
        GameWorld.Play();
        var game = Object.FindObjectOfType<TutorialScene2>();
        game.Scene8_9();
        Assert.Equal(9, game.Count);
        Assert.Null(GameObject.Find("Archipelago Dummy Item"));
    }

    [Fact]
    public void TheSlotsStartingWeaponReplacesTheFirstInitialItemAndIsAllThatIsLeftAfterTheTutorial()
    {
        using var server = Host.Connected(play: true);
        Host.Until(() => Collected.Count == 2);
        Assert.Equal("Broom Spear", Inventory.GetEquippedItemByType(Slot.Weapon).master.name);

        // Ending the tutorial empties the bag and equips Training Bow and Dodge Pendant. It leaves
        // only Training Bow in the list and in the save file.
        Object.FindObjectOfType<TutorialScene3>().EndScene();
        Assert.Empty(Bag);
        Assert.Equal("Training Bow", Inventory.GetEquippedItemByType(Slot.Weapon).master.name);
        Assert.Equal("Dodge Pendant", Inventory.GetEquippedItemByType(Slot.Ability).master.name);
        Assert.Equal(new[] { "Training Bow" }, Collected);
        Assert.Contains("\"Training Bow\"", File.ReadAllText(SaveFile));

        // The reset equips Training Bow again, while the game's initial list still keeps Broom
        // Spear first.
        GameManager.Instance.ResetSlotInfo();
        Assert.Equal("Training Bow", Inventory.GetEquippedItemByType(Slot.Weapon).master.name);
        Assert.Equal(new[] { "Broom Spear", "Dodge Pendant" }, GameManager.Instance.initialEquippedItems);
    }

    [Fact]
    public void ANewGameWithoutAStartingWeaponLeavesTheFirstInitialItemOut()
    {
        using var server = Host.Connected(seed => seed["slots"][0]["start"] = new JArray("Unlock Golem Dungeon"));
        // With no weapon in the start list, the reset leaves the weapon slot empty but still
        // equips the second initial item.
        GameManager.Instance.ResetSlotInfo();
        Assert.Null(Inventory.GetEquippedItemByType(Slot.Weapon));
        Assert.Equal("Dodge Pendant", Inventory.GetEquippedItemByType(Slot.Ability).master.name);
        Assert.Equal(new[] { "Broom Spear", "Dodge Pendant" }, GameManager.Instance.initialEquippedItems);
    }

    [Fact]
    public void ModTermsShowTheirTextAndOtherTermsTheGames()
    {
        // Terms with the MOON-AP:: prefix return their own text; other terms go through the game's
        // table.
        Assert.Equal("Hello", I2.Loc.LocalizationManager.GetTranslation("MOON-AP::Hello"));
        Assert.Equal("Steel Helmet", I2.Loc.LocalizationManager.GetTranslation("ITEM/Hardened Steel Helmet"));
    }

    [Fact]
    public void ArchipelagoItemsShowTheirClassSpriteAndGameItemsTheirOwn()
    {
        using var server = Host.Connected();
        // Each location's item class picks a 32×32 sprite (useful, filler or trap), while game
        // items keep their own sprite.
        foreach (var (location, sprite) in new[] { ("Golem Boss", "item-useful"), ("Golem Miniboss 2", "item-filler"), ("Golem Hawker 2", "item-trap") })
        {
            var art = ItemDatabase.GetSprite(CustomItemModule.GetItemByName(location));
            Assert.Equal((sprite, 32, 32), (art.name, art.texture.width, art.texture.height));
        }
        Assert.Equal("Golem Core", ItemDatabase.GetSprite(ItemDatabase.GetItemByName("Golem Core")).name);
    }
}

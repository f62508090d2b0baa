using Archipelago.MultiClient.Net;
using Archipelago.MultiClient.Net.BounceFeatures.DeathLink;
using Archipelago.MultiClient.Net.Enums;
using MoonlighterAPMod.Archipelago;
using MoonlighterAPMod.Mod;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MoonlighterAPMod.Mod.CustomItemModule;

namespace MoonlighterAPMod.Tests;

public class ConnectTests
{
    [Fact]
    public void MainMenuShowsTheVersionLabelAndTheWindow()
    {
        // The window is hidden before Host.Serve runs, yet the last assertion expects its title to
        // be drawn again after one frame.
        MoonlighterAPMod.connectionUI.Hide();
        Host.Serve().Dispose();
        var label = GameObject.Find("APVersionLabel").GetComponent<Text>();
        Assert.Equal("AP Mod v0.1.0", label.text);
        // Both labels must hold the same Font object, compared by reference, not just an equal
        // font.
        Assert.Same(GameObject.Find("VersionInfoLabel").GetComponent<Text>().font, label.font);
        // Window holds only what the last frame drew, so a frame has to run before the title can
        // be read.
        Host.Frame();
        Assert.StartsWith("Archipelago Connection [F1 to show/hide]", Host.Window);
    }

    [Fact]
    public void WindowConnectsSavesTheValuesAndDisconnects()
    {
        using var server = Host.Serve();
        // After one F1 press the frame draws no window, and after a second press it is back with
        // field 0 under the Host label, so F1 toggles it.
        HostLoop.PressKey(KeyCode.F1);
        Host.Frame();
        Assert.Equal("", Host.Window);
        HostLoop.PressKey(KeyCode.F1);
        Host.Frame();
        Assert.Contains("Host\n[0] ", Host.Window);

        Assert.Contains("Connected to slot 1 for team 0!", Host.Connect(server.Port, password: "secret"));
        // Field 3 is the password, masked with one asterisk per letter, so "secret" shows as six.
        // Once connected, a Disconnect button takes the place of Connect.
        Assert.Contains("[3] ******\n<Disconnect>", Host.Window);
        var saved = JObject.Parse(File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Quarenix Mods", "MoonlighterAPMod", "ConnectionInfo.sav")));
        // All four values are read back as strings, so the port is compared in its text form.
        Assert.Equal(new[] { "localhost", server.Port.ToString(), "Player1", "secret" }, new[] { "host", "port", "slot", "password" }.Select(key => (string)saved[key]));

        HostLoop.Click("Disconnect");
        // The status line is drawn right after the Connect button that replaces Disconnect.
        Host.Until(() => Host.Window.EndsWith("<Connect>\nDisconnected."));
    }

    [Fact]
    public void WindowShowsWhyAConnectionFailed()
    {
        // The seed sets a server password, so "wrong" gives InvalidPassword, and "Nobody", which
        // is no slot, gives InvalidSlot even with the right password.
        using var server = Host.Serve(seed => seed["password"] = "secret");
        Host.Connect(server.Port, password: "wrong", expected: "Connection failed: InvalidPassword");
        Host.Connect(server.Port, slot: "Nobody", password: "secret", expected: "Connection failed: InvalidSlot");
        MoonlighterAPMod.connectionUI.Show();
        // Field 1 holds the port, and the non-numeric text "port" ends in a timed-out connection.
        // The field still shows what was typed.
        HostLoop.Type(1, "port");
        HostLoop.Click("Connect");
        Host.Until(() => Host.Window.Contains("Connection failed: Connection timed out.") && Host.Window.Contains("[1] port"));
        Assert.False(ArchipelagoClient.IsClientConnected);
    }

    [Fact]
    public void JoiningScoutsEveryLocationIntoTheItemDatabase()
    {
        using var server = Host.Connected();
        // Each case is a location, the item scouted there, the player it belongs to and the sprite
        // name for its kind (useful, filler or trap). The Golem Boss item belongs to Player1
        // itself, yet it is still stored as an ArchipelagoItem.
        var cases = new[] { ("Tutorial Chest", "Bronze Sword", "Player2", "item-useful"), ("Golem Miniboss 2", "Apple", "Player2", "item-filler"),
            ("Golem Hawker 2", "Slime Trap", "Player2", "item-trap"), ("Golem Boss", "Forest Key", "Player1", "item-useful") };
        foreach (var (location, item, player, sprite) in cases)
        {
            var archipelagoItem = Assert.IsType<ArchipelagoItem>(GetItemByName(location));
            Assert.Equal(item, archipelagoItem.name);
            Assert.Equal($"An archipelago item for {player}.", archipelagoItem.description);
            Assert.Equal(sprite, archipelagoItem.customSpriteName);
            Assert.Contains(archipelagoItem, ItemDatabase.GetItems(master => master is ArchipelagoItem));
        }

        // Received at the main menu: handed over only once in play
        GameWorld.Play();
        Assert.DoesNotContain("Training Bow", SaveManager.saveData.collectedItems);
        // The item waiting since the main menu lands in collectedItems at this fade-out.
        GUIManager.Instance.FadeOut();
        Assert.Contains("Training Bow", SaveManager.saveData.collectedItems);
    }

    [Fact]
    public void GoalIsReportedOnlyForTheSlotsGoal()
    {
        // Each goal gets its own server. The other goal's event runs first and must not report the
        // goal, then the goal's own event must report it.
        foreach (var goal in new[] { GoalHelper.GoalType.FifthDungeon, GoalHelper.GoalType.PirateBoss })
        {
            using var server = Host.Connected(seed => Host.SetOption(seed, "goal", (int)goal), play: true);
            // The fifth dungeon's door is the one whose culture is Unknown.
            var fifthDoor = UnityEngine.Object.FindObjectOfType<TownCinematics>().doors.Single(door => door.dungeonType == ItemMaster.Culture.Unknown);
            Action killPirateBoss = () =>
            {
                DungeonManager.Instance.culture = ItemMaster.Culture.Pirate;
                // The culture is set first because InternalOnBossDeath records DungeonManager's
                // current culture as defeated, here Pirate.
                new GameObject("Pirate boss").AddComponent<DungeonBossRoom>().InternalOnBossDeath();
            };
            (goal == GoalHelper.GoalType.FifthDungeon ? killPirateBoss : fifthDoor.LoadDungeon)();
            // A fixed wait is used because the check is that nothing arrives, which a wait-until
            // condition cannot express.
            Thread.Sleep(300);
            Assert.False(server.Slots["Player1"].Goal);
            (goal == GoalHelper.GoalType.FifthDungeon ? fifthDoor.LoadDungeon : killPirateBoss)();
            Host.Until(() => server.Slots["Player1"].Goal);
        }
    }

    [Fact]
    public async Task DeathLinkFollowsTheOption()
    {
        using (var server = Host.Connected(seed => Host.SetOption(seed, "death_link", 0)))
            Host.Until(() => server.Slots["Player1"].Tags.Single().Length == 0);

        using (var server = Host.Connected())
        {
            Host.Until(() => server.Slots["Player1"].Tags.Single().Contains("DeathLink"));
            // A second session logs in as Player2 with the DeathLink tag, so its death is sent to
            // the mod's slot.
            var other = ArchipelagoSessionFactory.CreateSession("localhost", server.Port);
            await other.ConnectAsync();
            await other.LoginAsync("Tiny Quest", "Player2", ItemsHandlingFlags.AllItems, tags: new[] { "DeathLink" });
            other.CreateDeathLinkService().SendDeathLink(new DeathLink("Player2", "fell"));
            // The death is expected to show only as this warning in the log.
            Host.Until(() => Host.Log.Contains("[Warning:MoonlighterAPMod] Death Link received, but Death Link is disabled."));
        }
    }
}

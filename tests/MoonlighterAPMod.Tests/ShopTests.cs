/*
 * Checks how the shop panels show Archipelago locations in place of game items. Tests use Serve,
 * set the slot's checked locations or options, enter play and connect. They then open a panel and
 * read its selector slots through Shown and Colors: a red channel of 0 marks an entry the test
 * expects dark, and 1 a lit one. Some steps use reflection to reach private recipe data or to
 * force a refresh.
 */
using System.Reflection;
using MoonlighterAPMod.Archipelago;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static MoonlighterAPMod.Mod.CustomItemModule;
using Object = UnityEngine.Object;

namespace MoonlighterAPMod.Tests;

public class ShopTests
{
    // What each slot of a page shows: an Archipelago item's location, a game item's name
    static string[] Shown(TreeItemSelector selector, int count) =>
        selector.slots.Take(count).Select(slot => (slot.item as ArchipelagoItem)?.locationName ?? slot.item?.name).ToArray();

    /// <summary>
    /// Reads one channel of each shown slot's icon tint, so tests can compare dark (0) and lit (1)
    /// entries or a faded alpha.
    /// </summary>
    static float[] Colors(TreeItemSelector selector, int count, Func<Color, float> channel) =>
        selector.slots.Take(count).Select(slot => channel(slot.imageItem.color)).ToArray();

    [Fact]
    public void DecorationsPanelListsTheReceivedDecorationsOfTheSlotsPlace()
    {
        using var server = Host.Serve(seed =>
        {
            // Adds Golem Table Books to the game's item table with id 1017, so the start list can
            // name it.
            seed["games"]["Moonlighter"]["items"]["Golem Table Books"] = new JArray(1017, 0);
            seed["slots"][0]["start"] = new JArray("Golem Wall Fountain", "Golem Table Books");
        });
        GameWorld.Play();
        // While disconnected, the panel lists the four discovered wall decorations across two
        // pages (MaxPage 1).
        GameManager.Instance.currentGameSlot.discoveredDecorative.AddRange(new[] { "GolemWallCloth", "ForestWallFlowerpot", "DesertWallCloth", "TeslaWallCoils" });
        var panel = Object.FindObjectOfType<DecorativePanel>();
        var wall = new DecorativeSlot { place = DecorativeItemMaster.Place.Wall };
        panel.Open(wall);
        Assert.Equal(4, panel.ValidItems.Count);
        Assert.Equal(1, panel.MaxPage);

        // Once connected, only received decorations count: the fountain stays, while Golem Table
        // Books and the discovered ones drop out, leaving one page.
        Host.Connect(server.Port);
        panel.Open(wall);
        Assert.Equal(new[] { "GolemWallFountain" }, panel.ValidItems.Select(item => item.name));
        Assert.Equal(0, panel.MaxPage);
    }

    [Fact]
    public void BlacksmithRecipesBecomeCraftItemsUnlockedByReach()
    {
        using var server = Host.Serve();
        // Marks location 803 as checked on the server before the client connects.
        server.Slots["Player1"].Checked = new long[] { 803 };
        GameWorld.Play();
        Host.Connect(server.Port);
        var panel = Object.FindObjectOfType<BlacksmithPanel>();
        var selector = panel.itemSelector;
        panel.Open();
        Assert.Equal(new[] { "Training Short Sword", "Craft Soldier Short Sword", "Craft Knight Short Sword" }, Shown(selector, 3));
        // The family's first item stays locked; then golem (reached), forest (not)
        Assert.Equal(new[] { 0f, 1f, 0f }, Colors(selector, 3, color => color.r));
        // Without the require_sale option, the craft item's value is 1000.
        Assert.Equal(1000, GetItemByName("Craft Soldier Short Sword").goldValue);

        var recipes = (List<List<List<Recipe>>>)typeof(BlacksmithPanel).GetField("recipesByTab", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
        // The second recipe's ingredients are reduced to a single Rich Jelly.
        Assert.Equal(new[] { "Rich Jelly" }, recipes[0][0][1].ingredients.Select(ingredient => ingredient.GetRequiredItem().name));
        var details = Object.FindObjectOfType<UpgradeDetailsPanel>();
        // The details panel shows the Archipelago item with no strength bonus.
        details.DetailItem(recipes[0][0][0].CraftedItem, recipes[0][0][0], 1f);
        Assert.Equal("Craft Soldier Short Sword", ((ArchipelagoItem)details.shownItem).locationName);
        Assert.Equal(0, details.shownStats.strength);
        var hero = HeroMerchant.Instance;
        // Crafting from 600 gold leaves 100, so the craft cost 500.
        hero.gold = 600;
        Assert.True(panel.Craft(0, 0));
        Assert.Equal(100, hero.gold);

        selector.SelectTab(5);
        Assert.Equal(new[] { "Craft Steel Helmet" }, Shown(selector, 1));
        // The helmet tab's craft location is drawn with alpha 0.2.
        Assert.Equal(0.2f, selector.slots[0].imageItem.color.a);

        server.Send("Player1", "Unlock Forest Dungeon");
        Host.Until(() => SaveManager.saveData.collectedItems.Contains("Unlock Forest Dungeon"));
        // Once the forest unlock is recorded, the private refresh is invoked by reflection, and
        // the third entry then lights up.
        typeof(BlacksmithPanel).GetMethod("RefreshRecipesByTab", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { 0 });
        Assert.Equal(new[] { 0f, 1f, 1f }, Colors(selector, 3, color => color.r));
    }

    [Fact]
    public void RequireSaleSetsTheHalvedCostAsTheCraftItemsValue()
    {
        using var server = Host.Connected(seed => Host.SetOption(seed, "require_sale", 1), play: true);
        Object.FindObjectOfType<BlacksmithPanel>().Open();
        // With require_sale the same craft item is worth 500, half of the 1000 seen without it.
        Assert.Equal(500, GetItemByName("Craft Soldier Short Sword").goldValue);
    }

    [Fact]
    public void HawkerOffersTheDungeonsHawkerLocationsUntilOwned()
    {
        using var server = Host.Serve();
        // Location 501 is checked before connecting, and the first hawker slot is then dark.
        server.Slots["Player1"].Checked = new long[] { 501 };
        GameWorld.Play();
        Host.Connect(server.Port);
        var hawker = Object.FindObjectOfType<HawkerPanel>();
        hawker.Open();
        Assert.Equal(new[] { "Golem Hawker 1", "Golem Hawker 2", "Golem Hawker 3" }, Shown(hawker.itemSelector, 3));
        Assert.Equal(new[] { 0f, 1f, 1f }, Colors(hawker.itemSelector, 3, color => color.r));

        var side = hawker.buyDetailsPanel;
        hawker.itemSelector.SelectSlot(0);
        // For the checked slot, the side panel shows the location's item, the Archipelago
        // description, cost 1000 and owned 1; the unchecked trap shows owned 0.
        Assert.Equal(new[] { "Golem Wall Fountain", "An archipelago item for Player1.", "1000", "1" },
            new[] { side.textName.text, side.textDescription.text, side.textCost.text, side.textOwned.text });
        hawker.itemSelector.SelectSlot(1);
        Assert.Equal(new[] { "Slime Trap", "0" }, new[] { side.textName.text, side.textOwned.text });
    }

    [Fact]
    public void HawkerHidesTheBossDecorationBeforeTheBossAndLockedDungeons()
    {
        using var server = Host.Connected(play: true);
        var hawker = Object.FindObjectOfType<HawkerPanel>();
        hawker.Open();
        // The fourth slot is empty before the Golem boss location is checked, and the next
        // dungeon's tab is empty while that dungeon is locked.
        Assert.Null(hawker.itemSelector.slots[3].item);
        hawker.itemSelector.SelectTab(1);
        Assert.All(hawker.itemSelector.slots, slot => Assert.Null(slot.item));

        // Selling the boss item checks its location, after which the fourth slot shows Golem
        // Hawker 4.
        HeroStatistics.RegisterItemSell(GetItemByName("Golem Boss"));
        hawker.Open();
        Assert.Equal("Golem Hawker 4", Shown(hawker.itemSelector, 4)[3]);
    }
}

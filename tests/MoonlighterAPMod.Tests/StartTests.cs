/*
 * Covers plug-in start-up and small rules that need no player actions. StartTests checks the
 * patches and UI created when Host loads the plug-in, plus two helper types. RuleTests calls
 * InventoryItemHandler, LocationScoutCache and SaveManager directly, setting up only the save data
 * or server room each rule reads.
 */
using System.ArrayExtensions;
using System.Reflection;
using HarmonyLib;
using MoonlighterAPMod.Archipelago;
using MoonlighterAPMod.Mod;
using UnityEngine;
using Xunit;

namespace MoonlighterAPMod.Tests;

public class StartTests
{
    [Fact]
    public void AwakeAppliesEveryPatchAndCreatesTheUi()
    {
        string log = Host.Log;
        // Counts the classes that carry HarmonyPatch; the test expects exactly as many patched
        // methods.
        int patchClasses = typeof(MoonlighterAPMod).Assembly.GetTypes().Count(type => type.GetCustomAttributes<HarmonyPatch>().Any());
        Assert.Equal(patchClasses, PatchLoader.harmony.GetPatchedMethods().Count());
        // These lines come from the console output that Host captured while the plug-in loaded.
        Assert.Contains("[Info:MoonlighterAPMod] Loading patches for SyroRex.MoonlighterAPMod...", log);
        Assert.Contains("[Info:MoonlighterAPMod] Patches for SyroRex.MoonlighterAPMod loaded!", log);
        Assert.True(UIManager.Instance);

        GameWorld.Play();
        // The connection window exists once play starts.
        Assert.True(MoonlighterAPMod.connectionUI);
    }

    [Fact]
    public void ForEachVisitsEveryElementOfAnyRank()
    {
        var visited = new List<string>();
        new int[2, 3].ForEach((array, index) => visited.Add(string.Join(",", index)));
        // The first index changes fastest, so a 2×3 array is visited as 0,0 1,0 0,1 1,1 0,2 1,2.
        Assert.Equal(new[] { "0,0", "1,0", "0,1", "1,1", "0,2", "1,2" }, visited);

        // A zero-length dimension produces no calls, so the count stays at 6.
        new int[0, 3].ForEach((array, index) => visited.Add("empty"));
        Assert.Equal(6, visited.Count);
    }

    [Fact]
    public void ReferenceEqualityComparerMatchesByIdentity()
    {
        // Two strings with equal text but separate objects, so only identity tells them apart.
        string first = new('x', 3), second = new('x', 3);
        var comparer = new System.ReferenceEqualityComparer();
        Assert.False(comparer.Equals(first, second));
        Assert.True(comparer.Equals(first, first));
    }
}

/// <summary>
/// Rules of item naming, money, scouting and saving, checked by direct calls.
/// </summary>
public class RuleTests
{
    [Fact]
    public void ProgressiveItemsFollowTheCountReceivedUpToTheFourthTier()
    {
        // A fresh save means nothing has been received, so each progressive name starts at its
        // first tier.
        SaveManager.saveData = new();
        var received = SaveManager.saveData.collectedItems;
        Assert.Equal("Soldier Short Sword", InventoryItemHandler.GetGameItemName("Progressive Power Short Sword"));
        Assert.Equal("Rusty Short Sword", InventoryItemHandler.GetGameItemName("Progressive Elemental Short Sword"));
        Assert.Equal("Iron Helmet", InventoryItemHandler.GetGameItemName("Progressive Iron Helmet"));
        received.Add("Progressive Power Short Sword");
        received.Add("Progressive Iron Helmet");
        Assert.Equal("Knight Short Sword", InventoryItemHandler.GetGameItemName("Progressive Power Short Sword"));
        Assert.Equal("Iron Helmet II", InventoryItemHandler.GetGameItemName("Progressive Iron Helmet"));
        // After six of each, the names stop at the fourth tier: King Short Sword and Iron Helmet
        // IV.
        for (int i = 0; i < 5; i++)
        {
            received.Add("Progressive Power Short Sword");
            received.Add("Progressive Iron Helmet");
        }
        Assert.Equal("King Short Sword", InventoryItemHandler.GetGameItemName("Progressive Power Short Sword"));
        Assert.Equal("Iron Helmet IV", InventoryItemHandler.GetGameItemName("Progressive Iron Helmet"));
    }

    [Fact]
    public void MoneyPaysATenthAnAmountOrAPercentOfTheGold()
    {
        // Builds a fresh world and closes the room at once, leaving the plug-in disconnected for
        // the money calls.
        Host.Serve().Dispose();
        var hero = HeroMerchant.Instance;
        // With gold at 1000, Money adds a tenth (100) to reach 1100, 100 Money adds 100 to reach
        // 1200, and 5% Money adds 60 to reach 1260.
        hero.addGold(1000 - hero.GetCurrentGold());
        foreach (string money in new[] { "Money", "100 Money", "5% Money" })
            Assert.Equal(money, InventoryItemHandler.GetGameItemName(money));

        Assert.True(InventoryItemHandler.ReceiveMoney("Money"));
        Assert.Equal(1100, hero.GetCurrentGold());
        Assert.True(InventoryItemHandler.ReceiveMoney("100 Money"));
        Assert.Equal(1200, hero.GetCurrentGold());
        Assert.True(InventoryItemHandler.ReceiveMoney("5% Money"));
        Assert.Equal(1260, hero.GetCurrentGold());
        // A name that is not money returns false.
        Assert.False(InventoryItemHandler.ReceiveMoney("Golem Core"));
    }

    [Fact]
    public void ScoutCacheAnswersOnlyWhollyCachedRequestsOfTheConnectedRoom()
    {
        // A first room is connected and then closed, so the cache first holds another room's
        // entries.
        using (Host.Connected()) { }
        using var other = Host.Connected(seed => seed["slots"][0]["locations"]["Tutorial Gift"] = new Newtonsoft.Json.Linq.JArray("Player1", "Golem Core"));
        Assert.Equal("Golem Core", CustomItemModule.GetItemByName("Tutorial Gift").name);
        // Both ids are cached for the current room, while a request that includes one uncached id
        // gets null.
        Assert.NotNull(LocationScoutCache.Get(new[] { 2L, 3L }));
        Assert.Null(LocationScoutCache.Get(new[] { 2L, 4242L }));
    }

    [Fact]
    public void LoadKeepsTheDefaultsWithoutAFile()
    {
        var defaults = new SaveManager.SaveData { collectedItems = { "Golem Key" } };
        // With no file at the path, Load returns the same defaults object unchanged.
        Assert.Same(defaults, SaveManager.Load(defaults, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sav")));
        Assert.Equal(new[] { "Golem Key" }, defaults.collectedItems);
    }
}

/*
 * Wraps one Archipelago session to expose slot info, send and scout location checks, and turn
 * items received from the server into game items. Connect awaits the connector and continues only
 * if the socket came up. It then reloads the save when a game is already running, subscribes to
 * new-item events, starts scouting and replays every received item. The static properties go
 * through the shared instance in MoonlighterAPMod.client, so that field must be set before they
 * are read. Item delivery checks the server's full received list against names stored in the save,
 * so a restart does not grant items a second time.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Archipelago.MultiClient.Net.BounceFeatures.DeathLink;
using Archipelago.MultiClient.Net.Enums;
using Archipelago.MultiClient.Net.Helpers;
using Archipelago.MultiClient.Net.Models;
using UnityEngine.SceneManagement;

namespace MoonlighterAPMod.Archipelago;

class ArchipelagoClient
{
    #region Archipelago Data Package
    /// <summary>
    /// Both helpers are read from the connector's current session on each access, so they follow
    /// whichever session the last Connect created.
    /// </summary>
    ILocationCheckHelper Locations => _connector.Session.Locations;

    IReceivedItemsHelper Items => _connector.Session.Items;
    #endregion

    #region Archipelago RoomInfo
    internal int Slot => _connector.Session.ConnectionInfo.Slot;
    internal string Seed => _connector.Session.RoomState.Seed;
    internal string Game => _connector.Session.ConnectionInfo.Game;

    #endregion

    internal static string PlayerName => MoonlighterAPMod.client._connector.Session.Players.ActivePlayer.Name;
    internal static bool IsClientConnected => MoonlighterAPMod.client._connector.IsConnected;
    internal static bool IsInGameplay => CheckGameplayActive();
    internal static Dictionary<string, object> SlotData => MoonlighterAPMod.client._connector.SlotData;

    /// <summary>
    /// Gameplay counts as active whenever the main menu scene, looked up by its build path, is not
    /// loaded.
    /// </summary>
    static bool CheckGameplayActive()
    {
        int idx = SceneUtility.GetBuildIndexByScenePath("Scenes/MainMenu");
        return !SceneManager.GetSceneByBuildIndex(idx).isLoaded;
    }


    private readonly ArchipelagoConnector _connector = new();

    internal async Task Connect(string hostname, int port, string slotName, string password = "")
    {
        await _connector.Connect(hostname, port, slotName, password);

        if (IsClientConnected)
        {
            if (IsInGameplay)
            {
                // The save must be loaded before ReceiveAllItems runs, because that method reads
                // the collectedItems list from the save to skip items already granted.
                SaveManager.Load();
            }
            // The handler is attached before the first replay, so items that arrive after login
            // are also delivered through ReceiveAllItems.
            Items.ItemReceived += OnItemReceived;
            ScoutAllLocations(); // Scout all
            ReceiveAllItems();
        }
    }

    internal async Task Disconnect()
    {
        await _connector.Disconnect();
    }

    internal void SetDeathLink(bool deathLink)
    {
        if (!IsClientConnected)
            return;
        _connector.SetDeathLink(deathLink);
    }

    internal async Task SendLocation(string locationName)
    {
        await SendLocations(new[] { locationName });
    }

    internal async Task SendLocations(string[] locationNames)
    {
        // Names are turned into ids through the session's data package, and the id overload then
        // does the connection check and logging in one place.
        var locationIds = locationNames
            .Select(name => Locations.GetLocationIdFromName("Moonlighter", name))
            .ToArray();
        await SendLocations(locationIds);
    }

    internal async Task SendLocation(long locationId)
    {
        await SendLocations(new[] { locationId });
    }

    internal async Task SendLocations(long[] locationIds)
    {
        if (!IsClientConnected)
            return;

        MoonlighterAPMod.APInfo($"Sending locations: {string.Join(", ", locationIds)}");
        await Locations.CompleteLocationChecksAsync(locationIds);
    }

    internal async Task ScoutAllLocations()
    {
        await ScoutLocations(Locations.AllLocations.ToArray());
    }

    internal async Task ScoutLocations(long[] locationIds)
    {
        if (!IsClientConnected)
            return;

        // Check cache
        var locationData = LocationScoutCache.Get(locationIds);

        // Scout if not cached
        if (locationData == null)
        {
            locationData = await _connector.Session.Locations
                .ScoutLocationsAsync(HintCreationPolicy.None, locationIds);

            LocationScoutCache.Set(locationData);
        }

        // Scouted data goes to LocationHelper whether it came from the cache or from the server.
        LocationHelper.HandleScoutedLocations(locationData);
    }

    internal bool IsLocationChecked(long locationId)
    {
        if (!IsClientConnected)
            return false;

        return Locations.AllLocationsChecked.Contains(locationId);
    }

    #region Item Received Logic

    /// <summary>
    /// The helper argument is ignored because every call rebuilds the whole received list from the
    /// session.
    /// </summary>
    void OnItemReceived(ReceivedItemsHelper helper)
    {
        ReceiveAllItems();
    }

    // One at a time: the item event comes on the client's thread
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public void ReceiveAllItems()
    {
        // Each saved name removes only the first matching remote entry. For example, remote [A, A,
        // B] and saved [A] leave [A, B], so a second copy of A is still granted.
        var remote = GetAllReceivedItems().ToList();

        // Check and remove received items to avoid duplicate
        var receivedItems = SaveManager.saveData.collectedItems;
        foreach (var item in receivedItems)
        {
            MoonlighterAPMod.APMessage($"Already received {item}. Don't receive again");
            int index = remote.FindIndex(x => x.ItemName == item);
            if (index != -1)
            {
                remote.RemoveAt(index);
            }
        }

        while (remote.Count > 0)
        {
            var itemInfo = remote[0];
            remote.RemoveAt(0);

            // Items are handled in received order. The Trap flag chooses ReceiveTrap, and
            // everything else goes to ReceiveItem.
            if (itemInfo.Flags.HasFlag(ItemFlags.Trap))
                ItemHelper.ReceiveTrap(itemInfo.ItemId, itemInfo.ItemName);
            else
                ItemHelper.ReceiveItem(itemInfo.ItemId, itemInfo.ItemName);
        }
    }

    #endregion

    internal ReadOnlyCollection<ItemInfo> GetAllReceivedItems()
    {
        return Items.AllItemsReceived;
    }

    /// <summary>
    /// Nothing is checked here. GoalHelper.TrySendGoal confirms the connection and the chosen goal
    /// before it calls this.
    /// </summary>
    internal void Goal()
    {
        _connector.Session.SetGoalAchieved();
    }

    #region Convenience

    internal string GetLocationName(long locationId) => Locations.GetLocationNameFromId(locationId);
    internal long GetLocationId(string locationName) =>
        Locations.GetLocationIdFromName(Game, locationName);

    #endregion
}

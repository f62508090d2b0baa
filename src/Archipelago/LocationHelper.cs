/*
 * Passes the mod's location lookups, checks and check counts to the shared Archipelago client, and
 * hands scout results to the custom item module so it can build the items placed at those
 * locations.
 */
using System.Linq;
using Archipelago.MultiClient.Net.Models;

namespace MoonlighterAPMod.Archipelago;

class LocationHelper
{
    internal static void HandleScoutedLocations(Dictionary<long, ScoutedItemInfo> locationData)
    {
        Mod.CustomItemModule.CreateItemsFromScout(locationData);
    }

    internal static string GetLocationName(long locationId) => MoonlighterAPMod.client.GetLocationName(locationId);

    internal static void SendLocation(string locationName) => MoonlighterAPMod.client.SendLocation(locationName);

    internal static void SendLocation(long locationId) => MoonlighterAPMod.client.SendLocation(locationId);

    /// <summary>
    /// False while not connected, since patches may ask before any connection.
    /// </summary>
    internal static bool IsChecked(string locationName)
    {
        if (!ArchipelagoClient.IsClientConnected)
            return false;
        return MoonlighterAPMod.client.IsLocationChecked(MoonlighterAPMod.client.GetLocationId(locationName));
    }

    /// <summary>
    /// Counts how many of the given ids the client reports as checked; unlike IsChecked, this does
    /// not test the connection first.
    /// </summary>
    internal static int CountChecked(long[] locationIds) => locationIds.Count(MoonlighterAPMod.client.IsLocationChecked);
}

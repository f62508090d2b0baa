using System.Linq;
using Archipelago.MultiClient.Net.Models;

namespace MoonlighterAPMod.Archipelago;

/// <summary>
/// Scouted locations per room seed, so a reconnect to the same room need not scout again.
/// </summary>
class LocationScoutCache
{
    static readonly Dictionary<string, Dictionary<long, ScoutedItemInfo>> cache = new();

    /// <summary>
    /// Null unless every one of the ids is cached for the connected room's seed.
    /// </summary>
    internal static Dictionary<long, ScoutedItemInfo> Get(long[] locationIds)
    {
        if (!cache.TryGetValue(MoonlighterAPMod.client.Seed, out var seedCache))
            return null;
        if (!locationIds.All(seedCache.ContainsKey))
            return null;
        return locationIds.ToDictionary(id => id, id => seedCache[id]);
    }

    internal static void Set(Dictionary<long, ScoutedItemInfo> locationData)
    {
        string seed = MoonlighterAPMod.client.Seed;
        if (!cache.TryGetValue(seed, out var seedCache))
            cache[seed] = seedCache = new Dictionary<long, ScoutedItemInfo>();
        foreach (var pair in locationData)
            seedCache[pair.Key] = pair.Value;
    }
}

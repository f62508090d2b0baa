/*
 * Answers world-state questions from Archipelago data: whether a culture's boss location is
 * recorded, and how many of the four dungeons can reach floor 1.
 */
using MoonlighterAPMod.Archipelago;

namespace MoonlighterAPMod.Mod;

class WorldStateHelper
{
    // Boss defeat prerequisites
    internal static bool IsBossDefeated(ItemMaster.Culture culture)
    {
        // A culture with enum value 3 maps to location id 3 * 100 + 10 = 310.
        long id = (int)culture * 100 + 10;
        return CustomItemModule.HasLocation(id);
    }

    internal static int UnlockedDungeonCount()
    {
        ItemMaster.Culture[] cultures = { ItemMaster.Culture.Golem, ItemMaster.Culture.Forest, ItemMaster.Culture.Desert, ItemMaster.Culture.Tech };
        int count = 0;
        foreach (var culture in cultures)
        {
            if (ItemHelper.CanReachFloor(culture, 1)) count++;
        }

        return count;
    }
}

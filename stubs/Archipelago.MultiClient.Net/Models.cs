// Stands in for Archipelago.MultiClient.Net's enums and its item and player models.
using System;

namespace Archipelago.MultiClient.Net.Enums
{
    [Flags]
    public enum ItemFlags { None = 0, Advancement = 1, NeverExclude = 2, Trap = 4 }

    public enum ItemsHandlingFlags { AllItems = 7 }

    public enum HintCreationPolicy { None = 0 }
}

namespace Archipelago.MultiClient.Net.Models
{
    using Archipelago.MultiClient.Net.Enums;

    public class PlayerInfo
    {
        public int Team { get; internal set; }
        public int Slot { get; internal set; }
        public string Name { get; internal set; }
        public string Game { get; internal set; }
    }

    public class ItemInfo
    {
        public long ItemId { get; internal set; }
        // The name in the game of the slot that receives the item
        public string ItemName { get; internal set; }
        public ItemFlags Flags { get; internal set; }
        public long LocationId { get; internal set; }
        // The finder for received items, the owner for scouted ones (the packet's "player")
        public PlayerInfo Player { get; internal set; }
    }

    public class ScoutedItemInfo : ItemInfo
    {
        public string ItemDisplayName => ItemName;
    }
}

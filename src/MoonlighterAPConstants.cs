/*
 * Holds fixed name tables that the randomizer logic matches against: the possible starting
 * weapons, the tier prefixes of each weapon family, every equipment name, and hawker decoration
 * ids grouped per dungeon. Weapon families are WeaponType records, and GetWeaponObject looks one
 * up by its family name. The arrays are static readonly references, but their elements can still
 * be changed.
 */
using System.Linq;
using Archipelago.MultiClient.Net.Enums;

namespace MoonlighterAPMod
{
    internal class MoonlighterAPConstants
    {
        /// <summary>
        /// Six choices, the broom spear plus the training item of each of the five families; every
        /// entry also appears in ALL_EQUIPMENT_NAMES.
        /// </summary>
        internal static readonly string[] STARTING_WEAPON_NAMES = new[] { "Broom Spear", "Training Short Sword", "Training Big Sword", "Training Spear", "Training Gloves", "Training Bow" };
        /// <summary>
        /// A tier prefix, a space and the family name give a full item name in ALL_EQUIPMENT_NAMES,
        /// e.g. "Soldier" + " " + "Short Sword" gives "Soldier Short Sword"; the equipment list
        /// alternates power and elemental tiers in this same order.
        /// </summary>
        internal static readonly WeaponType SHORT_SWORD = new WeaponType() { 
            name = "Short Sword",
            powerPath = new [] { "Soldier", "Knight", "Commander", "King" },
            elementalPath = new [] { "Rusty", "Venom", "Reborn", "Vampire" }
        };
        internal static readonly WeaponType BIG_SWORD = new WeaponType() { 
            name = "Big Sword",
            powerPath = new [] { "Buster", "Wild", "Vulcan", "Fusion" },
            elementalPath = new [] { "Rock", "Toxic", "Blaze", "Storm" }
        };
        internal static readonly WeaponType SPEAR = new WeaponType() { 
            name = "Spear",
            powerPath = new [] { "Warrior", "Wood's", "Monkey", "Fighter" },
            elementalPath = new [] { "Golem Drill", "Venom Sting", "Hell", "Lightning Rod" }
        };
        internal static readonly WeaponType GLOVES = new WeaponType() { 
            name = "Gloves",
            powerPath = new [] { "Fighter", "Forest Spirit", "Captain", "Star Platinum" },
            elementalPath = new [] { "Rough", "Venom Twins", "Flame", "Thunder" }
        };
        internal static readonly WeaponType BOW = new WeaponType() { 
            name = "Bow",
            powerPath = new [] { "Hunter", "Natural", "Soldier", "Exeter" },
            elementalPath = new [] { "Catapult", "Poison", "Flamethrower", "Lightning" }
        };
        /// <summary>
        /// Search order for GetWeaponObject; names are unique per family even though tier prefixes
        /// such as "Fighter" repeat across families.
        /// </summary>
        internal static readonly WeaponType[] WEAPON_TYPES = { SHORT_SWORD, BIG_SWORD, SPEAR, GLOVES, BOW };
        
        /// <summary>
        /// Matches the family name exactly, e.g. "Big Sword" and not "Training Big Sword"; returns
        /// null when no family matches.
        /// </summary>
        internal static WeaponType GetWeaponObject(string name)
        {
            return WEAPON_TYPES.FirstOrDefault(obj => obj.name == name);
        }
        
        /// <summary>
        /// Record for one weapon family; each path holds four tier prefixes that are combined with
        /// name.
        /// </summary>
        internal class WeaponType
        {
            internal string name;
            internal string[] powerPath;
            internal string[] elementalPath;
        }

        /// <summary>
        /// Every equipment item name: weapons by family first, then helmets, chestplates and boots;
        /// comparisons against these strings are exact and case-sensitive.
        /// </summary>
        internal static readonly string[] ALL_EQUIPMENT_NAMES =
        {
            "Training Short Sword", "Soldier Short Sword", "Rusty Short Sword", "Knight Short Sword", "Venom Short Sword", "Commander Short Sword", "Reborn Short Sword", "King Short Sword", "Vampire Short Sword",
            "Training Big Sword", "Buster Big Sword", "Rock Big Sword", "Wild Big Sword", "Toxic Big Sword", "Vulcan Big Sword", "Blaze Big Sword", "Fusion Big Sword", "Storm Big Sword",       
            "Broom Spear", "Training Spear", "Warrior Spear", "Golem Drill Spear", "Wood's Spear", "Venom Sting Spear", "Monkey Spear", "Hell Spear", "Fighter Spear", "Lightning Rod Spear",
            "Training Gloves", "Fighter Gloves", "Rough Gloves", "Forest Spirit Gloves", "Venom Twins Gloves", "Captain Gloves", "Flame Gloves", "Star Platinum Gloves", "Thunder Gloves",
            "Training Bow", "Hunter Bow", "Catapult Bow", "Natural Bow", "Poison Bow", "Soldier Bow", "Flamethrower Bow", "Exeter Bow", "Lightning Bow",
            "Fabric Bandana", "Fabric Bandana II", "Fabric Bandana III", "Fabric Bandana IV", "Iron Helmet", "Iron Helmet II", "Iron Helmet III", "Iron Helmet IV", "Steel Helmet", "Steel Helmet II", "Steel Helmet III", "Steel Helmet IV",
            "Fabric Chestplate", "Fabric Chestplate II", "Fabric Chestplate III", "Fabric Chestplate IV", "Iron Chestplate", "Iron Chestplate II", "Iron Chestplate III", "Iron Chestplate IV", "Steel Chesplate", "Steel Chesplate II", "Steel Chesplate III", "Steel Chesplate IV",
            "Fabric Boots", "Fabric Boots II", "Fabric Boots III", "Fabric Boots IV", "Iron Boots", "Iron Boots II", "Iron Boots III", "Iron Boots IV", "Steel Boots", "Steel Boots II", "Steel Boots III", "Steel Boots IV"
        };

        /// <summary>
        /// Empty, so any lookup against it never finds a match.
        /// </summary>
        internal static readonly string[] TRAP_NAMES = { };
        /// <summary>
        /// Location ids stored as longs, the same type used for the location ids checked in the
        /// door patches.
        /// </summary>
        internal static readonly long[] TUTORIAL_LOCATIONS = { 2, 3 };

        /// <summary>
        /// One row of four decoration ids per dungeon, two wall and two table pieces; rows are
        /// looked up by position, so reordering them changes which dungeon gets which decorations.
        /// </summary>
        internal static readonly string[][] HAWKER_ITEMS = {
            new[]{ "GolemWallFountain", "GolemWallCloth", "GolemTableBooks", "GolemTableCrystal" },
            new[]{ "ForestWallFlowerpot", "ForestWallPinkFlowerpot", "ForestTableFruitVessel", "ForestTableBossFlower" },
            new[]{ "DesertWallCloth", "DesertWallLavaFountain", "DesertTableLavaSand", "DesertTableBossSnakeHead"},
            new[]{ "TeslaWallShelve", "TeslaWallCoils", "TeslaTableLightBulb", "TeslaTableBossBall" },
        };
    }
}

/*
 * Typed read-only views over the non-public nested TabInfo and PageInfo types of TreeItemSelector,
 * built with reflection. The types and fields are looked up once in static initializers, and each
 * getter reads the live field from the wrapped object. The returned lists are the game's own
 * objects, so changing them changes the selector. If a type or field name is not found, the static
 * initializer throws on first use.
 */
using System.Collections;
using System.Reflection;
using MoonlighterAPMod.Archipelago;

namespace MoonlighterAPMod.Mod.Wrappers;

class BlacksmithWrappers
{
    internal sealed class TabInfoWrapper
    {
        internal TabInfoWrapper(object instance) => _instance = instance;
        internal IList Pages
        {
            // Pages are returned as a non-generic IList because their element type is the
            // non-public PageInfo. Each element can be passed to PageInfoWrapper.
            get => (IList)_pagesField.GetValue(_instance);
        }
        private readonly object _instance;

        /// <summary>
        /// NonPublic is needed because TabInfo is a private nested type.
        /// </summary>
        static readonly Type _type = typeof(TreeItemSelector).GetNestedType("TabInfo", BindingFlags.NonPublic);
        static readonly FieldInfo _pagesField = _type.GetField("pages", BindingFlags.Instance | BindingFlags.Public);
    }

    internal sealed class PageInfoWrapper
    {
        internal PageInfoWrapper(object instance) => _instance = instance;

        internal List<ItemMaster> Items
        {
            get => (List<ItemMaster>)_itemsField.GetValue(_instance);
        }
        internal List<bool> Unlocked
        {
            get => (List<bool>)_unlockedField.GetValue(_instance);
        }
        internal List<bool> Seen
        {
            get => (List<bool>)_seenField.GetValue(_instance);
        }
        /// <summary>
        /// The value comes back boxed and is unboxed, so the field must really be a bool.
        /// </summary>
        internal bool IsWeaponFamily
        {
            get => (bool)_isWeaponFamilyField.GetValue(_instance);
        }

        private readonly object _instance;

        static readonly Type _type = typeof(TreeItemSelector).GetNestedType("PageInfo", BindingFlags.NonPublic);
        static readonly FieldInfo _itemsField = _type.GetField("items", BindingFlags.Instance | BindingFlags.Public);
        static readonly FieldInfo _unlockedField = _type.GetField("unlocked", BindingFlags.Instance | BindingFlags.Public);
        static readonly FieldInfo _seenField = _type.GetField("seen", BindingFlags.Instance | BindingFlags.Public);
        static readonly FieldInfo _isWeaponFamilyField = _type.GetField("isWeaponFamily", BindingFlags.Instance | BindingFlags.Public);
    }
}

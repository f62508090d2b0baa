/*
 * A Harmony prefix on ItemDatabase.GetSprite that returns a loaded custom sprite for Archipelago
 * items. Returning false skips the game's method; other items take the normal path.
 */
namespace MoonlighterAPMod.Patches.Items;
using HarmonyLib;
using UnityEngine;
using global::MoonlighterAPMod.Archipelago;
using global::MoonlighterAPMod.Mod;

class SpritePatches {

  [HarmonyPatch(typeof(ItemDatabase))]
  [HarmonyPatch("GetSprite")]
  static class SpriteReplacePatch {
    static bool Prefix(ref Sprite __result, ItemMaster master) {
      // Abort if not custom item
      if (master is not CustomItemModule.ArchipelagoItem customItem)
        return true;

      __result = SpriteLoader.GetSprite(customItem.customSpriteName);
      return false;
    }
  }
}

/*
 * Builds item sprites on demand from PNG resources embedded in the mod's assembly and caches each
 * one by its resource name, so later requests reuse it.
 */
namespace MoonlighterAPMod.Mod;

using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Sprites of the Archipelago item classes, made once each from the embedded PNGs.
/// </summary>
class SpriteLoader {
  static readonly Dictionary<string, Sprite> sprites = new();

  internal static Sprite GetSprite(string name) {
    if (sprites.TryGetValue(name, out Sprite sprite))
      return sprite;

    using Stream stream = typeof(SpriteLoader).Assembly.GetManifestResourceStream(name + ".png");
    using MemoryStream data = new();
    stream.CopyTo(data);

    // Unity's LoadImage resizes the texture to the PNG's own size, so this 2x2 size is only a
    // placeholder.
    Texture2D texture = new(2, 2);
    ImageConversion.LoadImage(texture, data.ToArray());
    sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    sprite.name = name;
    sprites[name] = sprite;
    return sprite;
  }
}

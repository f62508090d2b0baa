// Plain stand-in for the Unity engine's values and small assets: vectors, rect, colour, random,
// font, texture, sprite, PNG size reading, yield instructions and enums.
using System;
using System.Linq;

namespace UnityEngine {
  public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) {
      this.x = x;
      this.y = y;
    }
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
  }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y) : this(x, y, 0) { }
    public Vector3(float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y);
  }

  public struct Rect {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) {
      this.x = x;
      this.y = y;
      this.width = width;
      this.height = height;
    }
  }

  public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }
  }

  public static class Random {
    static readonly System.Random rng = new();
    public static Vector2 insideUnitCircle {
      get {
        double angle = rng.NextDouble() * 2 * Math.PI, radius = Math.Sqrt(rng.NextDouble());
        return new((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
      }
    }
  }

  public class Font : Object { }

  public class Texture2D : Object {
    public int width { get; internal set; }
    public int height { get; internal set; }
    public Texture2D(int width, int height) {
      this.width = width;
      this.height = height;
    }
  }

  public class Sprite : Object {
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    /// <summary>
    /// The pivot is ignored here. Unity stores it on the sprite.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
  }

  public static class ImageConversion {
    static readonly byte[] png = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }; // signature, IHDR chunk head

    // Takes the size from a PNG's IHDR header (no pixels are decoded); false when it is not a PNG.
    public static bool LoadImage(this Texture2D tex, byte[] data) {
      // This stub accepts only PNG data. Unity's LoadImage also decodes JPG and loads the pixels.
      if (data.Length < 24 || !data.Take(16).SequenceEqual(png)) return false;
      tex.width = BigEndian(data, 16);
      tex.height = BigEndian(data, 20);
      return true;
    }

    static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
  }

  public class WaitForSecondsRealtime {
    /// <summary>
    /// The time is ignored here, so a yield of this waits one frame. In Unity it waits that many
    /// real-time seconds.
    /// </summary>
    public WaitForSecondsRealtime(float time) { }
  }

  public class AsyncOperation { }

  public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

  public enum KeyCode { None = 0, F1 = 282 }
}

// Stand-in for the Unity player's own loop, driven by the host (HostLoop: run a frame, press a key,
// type into or click the IMGUI window, read it as text), and for Input, Cursor and IMGUI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public static class HostLoop {
    public static event Action<string> SceneLoaded;

    // The window drawn in the last frame: title, then one line per control; "" when none was drawn.
    public static string Window { get; private set; } = "";

    static int frame, fields;
    static readonly List<(int due, Action run)> later = new();
    internal static readonly List<string> lines = new();
    // what the host gave, and what the current frame sees
    static HashSet<KeyCode> nextKeys = new(), keys = new();
    static HashSet<string> nextClicks = new(), clicks = new();
    static Dictionary<int, string> nextTyped = new(), typed = new();

    public static void PressKey(KeyCode key) => nextKeys.Add(key);
    public static void Type(int field, string text) => nextTyped[field] = text;
    public static void Click(string label) => nextClicks.Add(label);

    public static void Frame() {
      frame++;
      (keys, nextKeys) = (nextKeys, keys);
      (clicks, nextClicks) = (nextClicks, clicks);
      (typed, nextTyped) = (nextTyped, typed);
      lines.Clear();
      fields = 0;

      var all = GameObject.Live().SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();
      foreach (var b in all)
        if (!b.started && Live(b)) {
          b.started = true;
          if (b.Call("Start") is IEnumerator routine) b.StartCoroutine(routine);
        }
      foreach (var b in all) if (Live(b)) b.Call("Update");
      foreach (var b in all) if (Live(b)) b.Call("OnGUI");
      Window = string.Join("\n", lines);

      (int due, Action run)[] now;
      lock (later) {
        now = later.Where(l => l.due <= frame).ToArray();
        later.RemoveAll(l => l.due <= frame);
      }
      foreach (var l in now) {
        try {
          l.run();
        } catch (Exception e) {
          Console.Error.WriteLine(e);
        }
      }
      keys.Clear();
      clicks.Clear();
      typed.Clear();
    }

    static bool Live(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

    // Runs at the end of the next frame (due tweens, coroutine steps).
    internal static void Later(Action run) {
      lock (later) later.Add((frame + 1, run));
    }

    // One coroutine step now, the next one a frame later; any yielded value counts as one frame.
    internal static void Step(MonoBehaviour owner, IEnumerator routine) {
      if (owner && owner.gameObject.activeInHierarchy && routine.MoveNext()) Later(() => Step(owner, routine));
    }

    internal static void OnSceneLoaded(string path) => SceneLoaded?.Invoke(path);

    internal static bool KeyDown(KeyCode key) => keys.Contains(key);

    internal static bool Clicked(string label) {
      lines.Add($"<{label}>");
      return clicks.Contains(label);
    }

    internal static string Field(string value, char? mask) {
      int n = fields++;
      if (typed.TryGetValue(n, out var text)) value = text;
      lines.Add($"[{n}] {(mask is char m ? new string(m, value.Length) : value)}");
      return value;
    }
  }

  public static class Input {
    public static bool GetKeyDown(KeyCode key) => HostLoop.KeyDown(key);
  }

  public static class Cursor {
    public static bool visible { get; set; } = true;
  }

  public static class GUI {
    public delegate void WindowFunction(int id);
    public static void DragWindow() { }
  }

  public static class GUILayout {
    public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text) {
      HostLoop.lines.Add(text);
      func(id);
      return screenRect;
    }
    public static void Label(string text) => HostLoop.lines.Add(text);
    public static string TextField(string text) => HostLoop.Field(text, null);
    public static string PasswordField(string password, char maskChar) => HostLoop.Field(password, maskChar);
    public static bool Button(string text) => HostLoop.Clicked(text);
    public static void Space(float pixels) { }
  }
}

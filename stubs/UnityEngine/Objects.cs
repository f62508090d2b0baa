// Plain stand-in for the Unity engine's object model: objects, game objects, components,
// transforms, behaviours (with coroutines) and the few built-in components the callers use.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class Object {
    internal bool destroyed;
    public virtual string name { get; set; }

    // false for null or destroyed, as in Unity
    public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
    public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => base.Equals(other);
    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Destruction happens at once here. Unity destroys the object only after the current Update
    /// loop, and it refuses to destroy a Transform with an error, where this stub ignores it
    /// silently.
    /// </summary>
    public static void Destroy(Object obj) {
      if (obj is GameObject g) g.Kill();
      else if (obj is Component c && !(c is Transform)) {
        c.destroyed = true;
        c.gameObject.components.Remove(c);
      }
    }

    /// <summary>
    /// This stub marks any GameObject, even a child. Unity keeps only root GameObjects, or
    /// components on them, across loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) =>
      (target as GameObject ?? ((Component)target).gameObject).scene = -1;

    public static T FindObjectOfType<T>() where T : Object =>
      GameObject.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

    // A copy of the whole GameObject (children and components); a component gives its copy's counterpart.
    public static T Instantiate<T>(T original, Transform parent = null) where T : Object {
      var woken = new List<MonoBehaviour>();
      var go = original as GameObject ?? ((Component)(Object)original).gameObject;
      var copy = Copy(go, parent, woken);
      copy.name += "(Clone)";
      // This stub calls Awake on every copied behaviour. Unity calls Awake only for those on
      // active GameObjects, and delays it for the rest until they are activated.
      foreach (var m in woken) m.Call("Awake");
      return original is GameObject ? (T)(Object)copy : (T)(Object)copy.components[go.components.IndexOf((Component)(Object)original)];
    }

    static GameObject Copy(GameObject o, Transform parent, List<MonoBehaviour> woken) {
      var g = new GameObject(o.name);
      g.SetActive(o.activeSelf);
      g.transform.SetParent(parent, false);
      g.transform.localPosition = o.transform.localPosition;
      g.transform.localScale = o.transform.localScale;
      foreach (var c in o.components.Skip(1)) {
        // MemberwiseClone makes a shallow copy, so references to other objects in the hierarchy
        // still point at the original. Unity remaps those references to the clone's objects.
        var k = (Component)c.MemberwiseClone();
        k.gameObject = g;
        g.components.Add(k);
        if (k is MonoBehaviour m) {
          m.started = false;
          woken.Add(m);
        }
      }
      foreach (var t in o.transform.children.ToArray())
        Copy(t.gameObject, g.transform, woken);
      return g;
    }
  }

  public sealed class GameObject : Object {
    static readonly List<GameObject> all = new();
    internal readonly List<Component> components = new(); // [0] is the transform
    internal int scene = SceneManagement.SceneManager.active; // -1: kept across scene loads

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);

    public GameObject(string name = "New Game Object") {
      this.name = name;
      components.Add(transform = new Transform { gameObject = this });
      lock (all) all.Add(this);
    }

    internal static GameObject[] Live() {
      lock (all) return all.ToArray();
    }

    internal void Kill() {
      destroyed = true;
      foreach (var c in components) c.destroyed = true;
      foreach (var t in transform.children.ToArray()) t.gameObject.Kill();
      transform.parent?.children.Remove(transform);
      lock (all) all.Remove(this);
    }

    public static GameObject Find(string name) => Live().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

    /// <summary>
    /// Only the flag changes here. Unity also calls OnEnable, OnDisable and any pending Awake.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType) {
      var c = (Component)Activator.CreateInstance(componentType, true);
      c.gameObject = this;
      components.Add(c);
      (c as MonoBehaviour)?.Call("Awake");
      return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive = false) {
      if (!includeInactive && !activeInHierarchy) return default;
      var found = GetComponent<T>();
      foreach (var t in transform.children)
        if (found == null) found = t.gameObject.GetComponentInChildren<T>(includeInactive);
      return found;
    }

    /// <summary>
    /// This stub also returns components on inactive GameObjects. By default Unity searches only
    /// active ones.
    /// </summary>
    public Component GetComponentInParent(Type type) {
      for (var t = transform; !(t is null); t = t.parent) {
        var c = t.gameObject.components.FirstOrDefault(type.IsInstanceOfType);
        if (!(c is null)) return c;
      }
      return null;
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
  }

  public class Behaviour : Component {
    public bool enabled { get; set; } = true;
  }

  public class MonoBehaviour : Behaviour {
    static readonly ConcurrentDictionary<(Type, string), MethodInfo> messages = new();
    internal bool started;

    public Coroutine StartCoroutine(IEnumerator routine) {
      HostLoop.Step(this, routine);
      return new Coroutine();
    }

    // Runs a message method (Awake, Start, Update, OnGUI) declared on the type or a base; errors are logged, as Unity does.
    internal object Call(string message) {
      var m = messages.GetOrAdd((GetType(), message), k => {
        for (var t = k.Item1; t != typeof(MonoBehaviour); t = t.BaseType) {
          var f = t.GetMethod(k.Item2, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
          if (f != null) return f;
        }
        return null;
      });
      try {
        return m?.Invoke(this, null);
      } catch (TargetInvocationException e) {
        Console.Error.WriteLine(e.InnerException);
        return null;
      }
    }
  }

  public sealed class Coroutine { }

  // Position only (no rotation); the world position adds the parents' local positions.
  public class Transform : Component {
    internal readonly List<Transform> children = new();
    Transform _parent;

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 position {
      // This stub ignores the parent's scale as well. Unity applies both the parent's scale and
      // its rotation.
      get => _parent is null ? localPosition : _parent.position + localPosition;
      set => localPosition = _parent is null ? value : value - _parent.position;
    }
    public Transform parent { get => _parent; set => SetParent(value); }

    public void SetParent(Transform parent, bool worldPositionStays = true) {
      var p = position;
      _parent?.children.Remove(this);
      _parent = parent;
      parent?.children.Add(this);
      if (worldPositionStays) position = p;
    }

    /// <summary>
    /// This stub matches only a direct child's name. Unity also accepts paths such as "a/b".
    /// </summary>
    public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
  }

  public class RectTransform : Transform { }

  public class Collider2D : Behaviour { }

  public class SpriteRenderer : Component {
    public string sortingLayerName;
    public Sprite sprite;
  }
}

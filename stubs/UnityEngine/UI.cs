// Plain stand-in for UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems and TMPro: the
// events, UI components, selection and TextMesh Pro input field that the plug-in touches.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events {
  public delegate void UnityAction();

  public abstract class UnityEventBase {
    readonly PersistentCallGroup m_PersistentCalls = new();
    public int GetPersistentEventCount() => m_PersistentCalls.calls.Count;
  }

  // The calls set up in the editor; none are, here.
  class PersistentCallGroup {
    internal readonly List<UnityAction> calls = new();
    public void RemoveListener(int index) => calls.RemoveAt(index);
  }

  public class UnityEvent : UnityEventBase {
    readonly List<UnityAction> listeners = new();
    public void AddListener(UnityAction call) => listeners.Add(call);
    public void RemoveAllListeners() => listeners.Clear();
    public void Invoke() {
      foreach (var call in listeners.ToArray()) call();
    }
  }
}

namespace UnityEngine.UI {
  public struct Navigation {
    public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
    public Mode mode;
    public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
  }

  public class Selectable : MonoBehaviour {
    public Navigation navigation { get; set; }
    public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
  }

  public class Button : Selectable {
    public UnityEvent onClick { get; set; } = new();
  }

  public class Text : MonoBehaviour {
    public string text;
    public Font font;
    public int fontSize;
    public TextAnchor alignment;
  }

  public class Image : MonoBehaviour {
    public Color color = new(1, 1, 1);
    public Sprite sprite, overrideSprite;
  }
}

namespace UnityEngine.EventSystems {
  public class EventSystem {
    /// <summary>
    /// This stub always gives its one instance. In Unity, current is null when no EventSystem is
    /// enabled.
    /// </summary>
    public static EventSystem current { get; } = new();
    public GameObject currentSelectedGameObject { get; private set; }
    public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
  }
}

namespace TMPro {
  public class TMP_InputField : Selectable {
    public string text = "";
    public int caretPosition;
    public bool isFocused { get; private set; }
    public void ActivateInputField() => isFocused = true;
    public void DeactivateInputField(bool clearSelection = false) => isFocused = false;
  }

  public static class TMP_DefaultControls {
    public struct Resources { }

    /// <summary>
    /// This stub creates only the bare input field component. The real TMP_DefaultControls also
    /// builds the Image, text area, placeholder and text children.
    /// </summary>
    public static GameObject CreateInputField(Resources resources) {
      var input = new GameObject("InputField (TMP)");
      input.AddComponent<TMP_InputField>();
      return input;
    }
  }
}

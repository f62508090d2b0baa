/*
 * Builds a panel of four text inputs for server, port, slot and password. Each input is a root
 * object carrying a Button, with a stock TextMeshPro input field as its child. Start places the
 * inputs 60 units apart, from y 90 down to -90. It then links them into a vertical navigation
 * chain and selects the server field first.
 */
namespace MoonlighterAPMod.Mod;
using System.Collections.Generic;
using global::MoonlighterAPMod.Archipelago;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class ArchipelagoOptionsPanel : Panel {

  InputFieldEntry serverInput;
  InputFieldEntry portInput;
  InputFieldEntry slotInput;
  InputFieldEntry passwordInput;

  Button connectButton;
  Button disconnectButton;
  Text resultMessage;

  void Start() {
    Init();

    serverInput = CreateInputField("Server", new Vector3(0, 90));
    portInput = CreateInputField("Port", new Vector3(0, 30));
    slotInput = CreateInputField("Slot", new Vector3(0, -30));
    passwordInput = CreateInputField("Password", new Vector3(0, -90));

    SetupNavigation(
        new() {
            serverInput.gameObject, //
            portInput.gameObject, //
            slotInput.gameObject, //
            passwordInput.gameObject, //
        });

    serverInput.gameObject.GetComponent<Selectable>().Select();
  }

  InputFieldEntry CreateInputField(string name, Vector3 position) {
    // Create root element
    GameObject root = new(name);

    // Parents the root under the Content's "Canvas" child without keeping its world position, so
    // the given position is local to that canvas.
    Transform canvas = Content.transform.Find("Canvas");
    root.transform.SetParent(canvas, false);
    root.transform.localPosition = position;
    root.AddComponent<RectTransform>();

    // Add need components
    Button button = root.AddComponent<Button>();
    InputFieldEntry entry = root.AddComponent<InputFieldEntry>();

    // Add stock TMP input
    GameObject inputField = TMP_DefaultControls.CreateInputField(new TMP_DefaultControls.Resources());
    inputField.name = "InputField";
    inputField.transform.SetParent(root.transform, false);
    inputField.transform.localPosition = Vector3.zero;
    inputField.transform.localScale = Vector3.one;

    // Setup input entry
    entry.button = button;
    entry.inputField = inputField.GetComponent<TMP_InputField>();

    return entry;
  }

  /// <summary>
  /// Each entry must carry a Button. Entries are chained up and down only, with no wrap, so the
  /// first has no up target and the last has no down target.
  /// </summary>
  internal void SetupNavigation(List<GameObject> entries) {
    // Set nav properties of entries
    for (int i = 0; i < entries.Count; i++) {
      Button button = entries[i].GetComponent<Button>();

      Navigation nav = button.navigation;
      // Disable for multi-directional nav
      nav.mode = Navigation.Mode.Explicit;

      nav.selectOnRight = null;
      nav.selectOnLeft = null;
      nav.selectOnUp = null;
      nav.selectOnDown = null;

      // Setup nav
      if (i > 0) {
        Button prevEntry = entries[i - 1].GetComponent<Button>();
        nav.selectOnUp = prevEntry;
      }
      if (i < entries.Count - 1) {
        Button nextEntry = entries[i + 1].GetComponent<Button>();
        nav.selectOnDown = nextEntry;
      }

      // Navigation is a struct, so the edited copy must be assigned back or the changes are lost.
      button.navigation = nav;
    }
  }
}

/*
 * Shows a small version label near the lower left. Setting Font reapplies every text setting,
 * because the first pass in Awake runs with no font set.
 */
namespace MoonlighterAPMod.Mod;

using UnityEngine;
using UnityEngine.UI;

class ArchipelagoVersionLabel : MonoBehaviour {
  internal Text text;

  Font font;
  internal Font Font {
    get { return font; }
    set {
      font = value;
      UpdateText();
    }
  }

  void Awake() {
    transform.localPosition = new(-265, -115, 0);

    text = gameObject.AddComponent<Text>();
    UpdateText();
  }

  internal void UpdateText() {
    text.text = "AP Mod v0.1.0";
    text.fontSize = 12;
    text.font = font;
    text.alignment = TextAnchor.LowerLeft;
  }
}

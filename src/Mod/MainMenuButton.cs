/*
 * Turns an existing menu button into a new entry whose clicks raise OnClick. On Start it drops the
 * button's old listeners. If the button is not yet linked, it splices itself into the vertical
 * navigation chain below the Selectable given to SetPrevious, which must be called before Start.
 * It then moves itself and every button below it down 60 units.
 */
namespace MoonlighterAPMod.Mod;

using TMPro;
using UnityEngine;
using UnityEngine.UI;



class MainMenuButton : MonoBehaviour {

  Selectable previous;
  Selectable next;

  Button button;

  internal event System.Action OnClick;

  void Start() {

    button = gameObject.GetComponent<Button>();
    button.onClick.RemoveAllListeners();
    UIManager.ClearPersistentEvents(button.onClick);
    button.onClick.AddListener(OnSelect);


    if (next == null) {
      InsertNavigation();
      UpdatePositions();
    }
  }

  void OnSelect() {
    OnClick();
  }

  /// <summary>
  /// The previous item's old down neighbour becomes this button's down target, and both neighbours
  /// are pointed at this button. Each edited Navigation copy is assigned back because Navigation is
  /// a struct.
  /// </summary>
  void InsertNavigation() {

    // Set next navigation
    next = previous.navigation.selectOnDown;

    // Update connect button navigation
    Navigation connectNav = new() {
      mode = Navigation.Mode.Explicit,
      selectOnUp = previous,
      selectOnDown = next,

      selectOnLeft = null,
      selectOnRight = null,
    };
    button.navigation = connectNav;

    // Update previous navigation
    var previousNav = previous.navigation;
    previousNav.selectOnDown = button;
    previous.navigation = previousNav;

    // Update next navigation
    var nextNav = next.navigation;
    nextNav.selectOnUp = button;
    next.navigation = nextNav;
  }

  void UpdatePositions() {
    // Update all registed buttons below to new positions
    Selectable nextEntry = button;
    // Walks the down links from this button, stopping at a null link or when the chain loops back
    // to it.
    do {
      MoonlighterAPMod.APInfo($"Moving {nextEntry.transform.name} down..");
      nextEntry.transform.position += new Vector3(0, -60, 0);
      nextEntry = nextEntry.navigation.selectOnDown;
    } while (nextEntry != null && !nextEntry.Equals(button));
  }

  internal void SetPrevious(Selectable previous) {
    this.previous = previous;
  }

  internal void SetName(string name) {
    this.gameObject.name = name;

    Text text = gameObject.GetComponent<Text>();

    if (text == null)
      return;

    text.text = name;
  }
}

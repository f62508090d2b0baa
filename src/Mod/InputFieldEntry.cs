namespace MoonlighterAPMod.Mod;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

class InputFieldEntry : MonoBehaviour {
  internal Button button;
  internal TMP_InputField inputField;

  void Awake() {
    if (button == null)
      button = GetComponent<Button>();

    if (inputField == null)
      inputField = GetComponentInChildren<TMP_InputField>(true);
  }

  internal void EnterInput() {
    // Ensure that we have input field to work with
    if (inputField == null)
      return;

    // Select input field gameobject
    EventSystem.current.SetSelectedGameObject(inputField.gameObject);

    // Set input field states
    inputField.ActivateInputField();
    inputField.caretPosition = inputField.text.Length;
  }

  internal void ExitInput() {
    // Ensure that we have input field to work with
    if (inputField == null)
      return;

    // Deactivate input and select button gameobject
    inputField.DeactivateInputField();
    EventSystem.current.SetSelectedGameObject(button.gameObject);
  }
}

/*
 * Draws an IMGUI window, toggled with F1, for editing the Archipelago host, port, slot and
 * password and for connecting or disconnecting. The four properties read and write a
 * ConnectionInfo singleton that loads on first use, so edits go straight into the persisted
 * object. That object is written to disk only when OnSuccess reports a connection. OnError and
 * OnSuccess set the status text shown at the bottom of the window.
 */
using System;
using MoonlighterAPMod.Archipelago;
using MoonlighterAPMod.Patches;
using Newtonsoft.Json;
using UnityEngine;
using static UnityEngine.GUILayout;

namespace MoonlighterAPMod.Mod {
  class ConnectionUI : MonoBehaviour {
    public string Host {
      get => ConnectionInfo.Instance.host;
      set => ConnectionInfo.Instance.host = value;
    }
    public string Port {
      get => ConnectionInfo.Instance.port;
      set => ConnectionInfo.Instance.port = value;
    }
    public string Slot {
      get => ConnectionInfo.Instance.slot;
      set => ConnectionInfo.Instance.slot = value;
    }
    public string Password {
      get => ConnectionInfo.Instance.password;
      set => ConnectionInfo.Instance.password = value;
    }

    Rect windowRect = new(20, 20, 400, 400);
    string statusMessage = "";

    internal bool showWindow = false;

    void Update() {
      if (Input.GetKeyDown(KeyCode.F1)) {
        if (showWindow)
          Hide();
        else
          Show();
      }
    }

    void OnGUI() {
      if (!showWindow)
        return;

      // Window returns the rect as moved by dragging, so it is stored back for the next frame.
      windowRect = GUILayout.Window(
          0,
          windowRect,
          DrawWindow,
          "Archipelago Connection [F1 to show/hide]");
    }

    internal void Show() {
      showWindow = true;
      Cursor.visible = true;
    }

    internal void Hide() {
      showWindow = false;
      Cursor.visible = false;
    }

    void DrawWindow(int id) {
      Label("Host");
      Host = TextField(Host);

      Label("Port");
      Port = TextField(Port);

      Label("Slot Name");
      Slot = TextField(Slot);

      Label("Password (optional)");
      Password = PasswordField(Password, '*');

      Space(10);

      // Only one of Connect or Disconnect is offered, chosen by the client's current connection
      // state.
      if (!ArchipelagoClient.IsClientConnected) {
        if (Button("Connect"))
          Connect();
      } else {
        if (Button("Disconnect"))
          Disconnect();
      }

      Space(10);

      Label(statusMessage);

      GUI.DragWindow();
    }

    void Connect() {
      // A port that fails to parse leaves port at 0, which is passed on unchanged.
      _ = int.TryParse(Port, out int port);
      MoonlighterAPMod.client.Connect(Host, port, Slot, Password);
    }

    void Disconnect() {
      MoonlighterAPMod.client.Disconnect();
      statusMessage = "Disconnected.";
    }

    internal void OnError(string errorMsg) {
      statusMessage = errorMsg;
    }
    internal void OnSuccess(string successMsg = "") {
      ConnectionInfo.Save();
      statusMessage = string.IsNullOrEmpty(successMsg) ? "Connected." : successMsg;
    }


    /// <summary>
    /// Holds connection settings serialized as JSON to ConnectionInfo.sav, in a folder under the
    /// user's personal directory. The field values are the defaults for a new instance.
    /// </summary>
    class ConnectionInfo {
      static readonly string root = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      static readonly string dir = System.IO.Path.Combine(root, "Quarenix Mods", "MoonlighterAPMod");
      static readonly string FilePath = System.IO.Path.Combine(dir, "ConnectionInfo.sav");

      static ConnectionInfo _instance;
      internal static ConnectionInfo Instance {
        get {
          // Loads from disk only on first access; later reads share the same object.
          _instance ??= Load();
          return _instance;
        }
      }

      [JsonProperty]
      internal string host = "localhost";

      [JsonProperty]
      internal string port = "38281";

      [JsonProperty]
      internal string slot = "Player1";

      [JsonProperty]
      internal string password = "";

      internal static ConnectionInfo Load() {
        ConnectionInfo info = SaveManager.Load(new ConnectionInfo(), FilePath);
        return info;
      }

      internal static void Save() {
        SaveManager.Save(Instance, FilePath);
      }
    }
  }
}

/*
 * Plugin entry point. On Awake it creates the multiworld client, takes the logger, applies every
 * Harmony patch in the assembly, and spawns the UI manager and a connection UI object that is kept
 * across scene loads. Its static fields are the shared access points that other code uses for the
 * client, logging and the connection UI, so they are valid only after Awake has run.
 */
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using MoonlighterAPMod.Mod;

namespace MoonlighterAPMod
{
    [BepInPlugin("SyroRex.MoonlighterAPMod", "MoonlighterAPMod", "0.1.0")]
    internal class MoonlighterAPMod : BaseUnityPlugin
    {
        internal static ManualLogSource Logger = null;
        internal static Archipelago.ArchipelagoClient client = null;
        internal static ConnectionUI connectionUI = null;

        internal static void APMessage(object obj) => Logger.LogMessage(obj);
        internal static void APInfo(object obj) => Logger.LogInfo(obj);
        internal static void APError(object obj) => Logger.LogError(obj);
        internal static void APWarning(object obj) => Logger.LogWarning(obj);

        private void Awake()
        {
            client = new Archipelago.ArchipelagoClient();
            // Must be set before LoadPatches, which logs through APInfo and would otherwise hit a
            // null Logger.
            Logger = base.Logger;
            PatchLoader.LoadPatches();
            // The UIManager class sets up instances of the Singleton classes
            GameObject ui = new GameObject("AP-UIManager");
            ui.AddComponent<UIManager>();
            // Load the connection interface
            GameObject connection = new GameObject("AP-ConnectionUI");
            connectionUI = connection.AddComponent<ConnectionUI>();
            // Only the connection object is marked to survive scene changes.
            GameObject.DontDestroyOnLoad(connection);
        }

        /// <summary>
        /// Leaves the dungeon through the results panel: it plays the panel's animations, clears
        /// the private _fromEmblem flag by reflection, then simulates the B button so the panel
        /// runs its own exit path.
        /// </summary>
        internal static void ExitDungeon()
        {
            var dungeonResultsPanel = GUIManager.Instance.GetComponentInChildren<DungeonResultsPanel>();
            dungeonResultsPanel.PlayAnimations();
            typeof(DungeonResultsPanel).GetField("_fromEmblem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(dungeonResultsPanel, false);
            dungeonResultsPanel.OnBButtonPressed();
        }
    }
}

/*
 * Makes dungeon access depend on received items while connected. Just before the player travels to
 * the dungeon entrance, the town's door states are refreshed. The door update is replaced so each
 * of the four dungeon doors opens only when ItemHelper reports that floor 1 is reachable. The
 * fifth door needs all four keys and, when the bosses option is on, the four listed locations
 * checked. Inside a dungeon, the next-floor door is hidden from OpenAllDoors when that floor is
 * out of reach, and disconnected play always uses the game's own logic.
 */
using System;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;
using MoonlighterAPMod.Archipelago;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace MoonlighterAPMod.Patches
{
    internal class DungeonDoorPatches
    {
        [HarmonyPatch(typeof(TravelToDungeonZone))]
        [HarmonyPatch("GoToDungeonEntrance", new Type[] { } )]
        internal static class TriggerDoorCheckPatch
        {
            static void Prefix()
            {
                // Refreshes every door's state right before the entrance is used, so items
                // received since the last refresh take effect.
                UnityEngine.Object.FindObjectOfType<TownCinematics>().UpdateDoorsByCultureDefeated();
            }
        }

        [HarmonyPatch(typeof(WorldDungeonDoor))]
        [HarmonyPatch("UpdateByCulturesDefeated")]
        internal static class DoorOpenPatch
        {
            /// <summary>
            /// Maps a bool onto the game's own unlock or lock call.
            /// </summary>
            private static void SetState(WorldDungeonDoor __instance, bool state)
            {
                if (state)
                {
                    __instance.UnlockDoor();
                    return;
                }
                __instance.LockDoor();
            }
            
            private static void SetUnknownDungeonState(WorldDungeonDoor __instance)
            {
                MoonlighterAPMod.APInfo("Placing keys in 5th dungeon door");
                // Each lock object is shown only once its key has been received; the
                // null-conditional skips any lock not present in the scene.
                GameObject.Find("GolemLock")?.SetActive(ItemHelper.HasItem("Golem Key"));
                GameObject.Find("ForestLock")?.SetActive(ItemHelper.HasItem("Forest Key"));
                GameObject.Find("DesertLock")?.SetActive(ItemHelper.HasItem("Desert Key"));
                GameObject.Find("TechLock")?.SetActive(ItemHelper.HasItem("Tech Key"));
                bool unlock = ItemHelper.HasItems(new [] { "Golem Key", "Forest Key", "Desert Key", "Tech Key" });
                // With the option on, all four of the listed locations must be checked in addition
                // to owning the four keys.
                if (OptionsHelper.RequireBosses) unlock = unlock && LocationHelper.CountChecked(new [] { 110L, 210L, 310L, 410L }) == 4;
                SetState(__instance, unlock);
            }
            
            internal static bool Prefix(WorldDungeonDoor __instance)
            {
                // When disconnected, the original runs unchanged.
                if (!ArchipelagoClient.IsClientConnected) return true;
                MoonlighterAPMod.APInfo($"Setting door state for {__instance.dungeonType}");
                switch (__instance.dungeonType)
                {
                    case ItemMaster.Culture.Unknown:
                        SetUnknownDungeonState(__instance);
                        break;
                    case ItemMaster.Culture.Golem:
                        // First playtrough: either all doors closed by default till we finish tutorial, or only door is golems
                        // which means we need to show it for now and track which key we got elsewhere
                        if (GameManager.Instance.currentGameSlot.playedTutorial < 4)
                        {
                            // While playedTutorial is below 4 the golem door is forced open,
                            // whatever items have been received.
                            SetState(__instance, true);
                            break;
                        }
                        
                        // After that point, the golem door follows the same floor-1 rule as the
                        // other three dungeons.
                        SetState(__instance, ItemHelper.CanReachFloor(__instance.dungeonType, 1));
                        break;
                    case ItemMaster.Culture.Forest:
                    case ItemMaster.Culture.Desert:
                    case ItemMaster.Culture.Tech:
                        SetState(__instance, ItemHelper.CanReachFloor(__instance.dungeonType, 1));
                        break;
                }
                // UpdateByCulturesDefeated is private so skip original function if needed
                return false;
            }
        }

        // The only case left is 5th dungeon exit
        [HarmonyPatch(typeof(DungeonRoom))]
        [HarmonyPatch("EnterRoom")]
        internal static class RemoveNextLevelDoorPatch
        {
            // Prefix because we do not want to close NextLevelDoor if we had it created prior
            internal static void Prefix(DungeonRoom __instance)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                bool tutorialState = true;
                if (tutorialState) return;
                int floor = DungeonManager.Instance.level + 2;
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                if (ItemHelper.CanReachFloor(culture, floor)) return;
                __instance.GetSpecialDoor()?.DisableDoor();
            }
        }
        
        [HarmonyPatch(typeof(DungeonRoom))]
        [HarmonyPatch("OpenAllDoors")]
        internal static class OpenAllDoorsTranspiler
        {
            /// <summary>
            /// The first load of the specialDoor field is kept; every later one is replaced by a
            /// static call to GetDoorHook. The call takes the room reference already on the stack
            /// and pushes one door or null, so the stack shape is unchanged.
            /// </summary>
            static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {

                int nextLevelDoorCalls = 0;
                foreach (CodeInstruction instr in instructions)
                {
                    if (instr.opcode == OpCodes.Ldfld && instr.operand is System.Reflection.FieldInfo field && field.Name == "specialDoor")
                    {
                        // Example: with three specialDoor loads, the first stays a field read and
                        // the second and third become GetDoorHook calls.
                        if (nextLevelDoorCalls == 0)
                        {
                            nextLevelDoorCalls++;
                            yield return instr;
                            continue;
                        }
                        var newOperation = AccessTools.Method(typeof(OpenAllDoorsTranspiler), nameof(GetDoorHook));
                        yield return new CodeInstruction(OpCodes.Call, newOperation);
                    }
                    else
                    {
                        yield return instr;
                    }
                }
            }

            /// <summary>
            /// Returns null instead of a NextLevelDoor when the next floor is out of reach, so
            /// OpenAllDoors sees no special door; other door types, and any door while
            /// disconnected, are returned unchanged.
            /// </summary>
            internal static DungeonDoor GetDoorHook(DungeonRoom room)
            {
                var door = room.GetSpecialDoor();
                if (door is not NextLevelDoor) return door;
                if (!ArchipelagoClient.IsClientConnected) return door;
                // Level plus 2 gives the floor checked: level 0 asks about floor 2, and the town
                // doors ask about floor 1.
                int floor = DungeonManager.Instance.level + 2;
                ItemMaster.Culture culture = DungeonManager.Instance.culture;
                bool unlock = ItemHelper.CanReachFloor(culture, floor);
                return unlock ? door : null;
            }
        }
    }
}

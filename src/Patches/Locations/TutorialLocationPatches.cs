/*
 * Turns two tutorial rewards into location checks. While connected, the Scene8_9 step is taken
 * over when _count is 7. The dialog is hidden, and the dummy item appears at the old man and moves
 * toward the animation object. When the move completes, the equipped sword is also placed in
 * BOSS1_WEAPON, tutorial location 0 is sent, the item is destroyed, _count is advanced and
 * Scene8_10 is invoked. Scene11_1 of TutorialScene3 sends location 1 before running normally.
 */
using System;
using System.Reflection;
using HarmonyLib;
using System.Reflection.Emit;
using DG.Tweening;
using UnityEngine;
using MoonlighterAPMod.Archipelago;

namespace MoonlighterAPMod.Patches.Locations
{
    class TutorialLocationPatches
    {
        
        /// <summary>
        /// These private TutorialScene2 members are resolved once by reflection and shared by the
        /// patch and its tween callback.
        /// </summary>
        private static readonly FieldInfo countField = typeof(TutorialScene2).GetField("_count",
            BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo oldManMindField = typeof(TutorialScene2).GetField("_greenOldManMind",
            BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo oldManAgentField = typeof(TutorialScene2).GetField("_greenOldManAgent",
                BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo animationInstanceField = typeof(TutorialScene2).GetField("_willStartAnimationInstance",
                BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo nextSceneMethod = typeof(TutorialScene2).GetMethod("Scene8_10",
            BindingFlags.Instance | BindingFlags.NonPublic);
        private static void SendTutorialLocation(int id)
        {
            LocationHelper.SendLocation(MoonlighterAPConstants.TUTORIAL_LOCATIONS[id]);
        }
        [HarmonyPatch(typeof(TutorialScene2))]
        [HarmonyPatch("Scene8_9")]
        internal static class FirstTutorialItemPatch
        {
            internal static bool Prefix(TutorialScene2 __instance)
            {
                if (!ArchipelagoClient.IsClientConnected) return true;

                int count = (int)countField.GetValue(__instance);
                // Only step 7 is replaced; any other count runs the game's own method.
                if (count != 7) return true;

                DummyMind oldManMind = (DummyMind)oldManMindField.GetValue(__instance);
                DummyAgent oldManAgent = (DummyAgent)oldManAgentField.GetValue(__instance);
                GameObject animationInstance = (GameObject)animationInstanceField.GetValue(__instance);
                ItemStack apDummyItem = ItemStack.Create(ItemDatabase.GetItemByName("Archipelago Dummy Item"), 1);
                HeroMerchantInventory inventory = HeroMerchant.Instance.heroMerchantInventory;
                oldManMind.Owner.SendAgentMessage(new HideTextDialogMessage());
                apDummyItem.transform.parent = GameObject.Find("@WorldCanvas").transform;
                apDummyItem.itemImage.sortingLayerName = "Effects";
                // Turning off pick-on-walk keeps the player from collecting the item while it
                // animates.
                apDummyItem.pickOnWalk.CanPick = false;
                apDummyItem.ShowArt();
                apDummyItem.transform.position = oldManAgent.transform.position;

                // The tween waits 1 second, then moves over 4 seconds to a point 8 units along
                // each axis from the animation object. With SetUpdate(false) it follows scaled
                // game time.
                apDummyItem.transform.DOMove(animationInstance.transform.position + Vector3.one * 8f, 4f).SetUpdate(false).SetDelay(1.0f).OnComplete(delegate
                    {
                        inventory.SetEquippedItemByType(inventory.GetEquippedItemByType(HeroMerchantInventory.EquipmentSlot.SWORD), HeroMerchantInventory.EquipmentSlot.BOSS1_WEAPON);
                        SendTutorialLocation(0);
                        UnityEngine.Object.Destroy(apDummyItem.gameObject);
                        // The count is advanced and the next step invoked inside the callback, so
                        // the tutorial waits for the tween. Returning false keeps the game's step
                        // from also running.
                        countField.SetValue(__instance, count + 1);
                        nextSceneMethod.Invoke(__instance, null);
                    }
                );
                return false;
            }
        }

        [HarmonyPatch(typeof(TutorialScene3))]
        [HarmonyPatch("Scene11_1")]
        internal static class SecondTutorialItemPatch
        {
            internal static void Prefix() => SendTutorialLocation(1);
        }
    }
}

/*
 * Rewrites blacksmith crafting so that recipes and the item tree point at "Craft <name>"
 * placeholder items. After RefreshRecipesByTab, RefreshTab reads the panel's private recipe lists
 * through reflection and rewrites them with UpdateRecipes. It then walks each page of the chosen
 * tab to swap items, set unlock flags from floor access and process seen flags. On blacksmith page
 * changes, slots whose location is already held are faded. A transpiler routes the upgrade panel's
 * stats read through a hook that tolerates null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HarmonyLib;
using MoonlighterAPMod.Mod;
using System.Reflection;
using static MoonlighterAPMod.Mod.Wrappers.BlacksmithWrappers;
using MoonlighterAPMod.Archipelago;
using static MoonlighterAPMod.Mod.CustomItemModule;
using System.Reflection.Emit;
using System.Collections;

namespace MoonlighterAPMod.Patches.Locations
{
    class BlacksmithLocationPatches
    {
        
        [HarmonyPatch(typeof(BlacksmithPanel))]
        [HarmonyPatch("RefreshRecipesByTab")]
        internal static class RefreshRecipesPatch
        {
            /// <summary>
            /// The panel's private three-level recipe list. RefreshTab reads it by reflection, and
            /// UpdateRecipes replaces entries inside it in place.
            /// </summary>
            private static readonly FieldInfo recipesField = typeof(BlacksmithPanel).GetField("recipesByTab",
                    BindingFlags.Instance | BindingFlags.NonPublic);
            /// <summary>
            /// The selector's private tab list. Each entry is wrapped in TabInfoWrapper to reach
            /// its pages.
            /// </summary>
            private static readonly FieldInfo tabsField = typeof(TreeItemSelector).GetField("_tabs",
                    BindingFlags.Instance | BindingFlags.NonPublic);

            /// <summary>
            /// Recipes are rewritten before the selector's pages, so both hold the same
            /// placeholders. UpdateRecipes walks every recipe on each call, but a second pass
            /// changes nothing. By then the recipe has no equipment ingredient and already carries
            /// a "Craft " name, so no copy is made and it is kept.
            /// </summary>
            internal static void RefreshTab(BlacksmithPanel __instance, int tabIndex)
            {
                List<List<List<Recipe>>> recipeList = (List<List<List<Recipe>>>)recipesField.GetValue(__instance);
                UpdateRecipes(recipeList);
                TreeItemSelector itemSelector = __instance.itemSelector;
                IList tabs = (IList)tabsField.GetValue(itemSelector);
                //Code to update each tab individually
                TabInfoWrapper currTab = new TabInfoWrapper(tabs[tabIndex]);
                foreach (var page in currTab.Pages)
                {
                    PageInfoWrapper wrapper = new PageInfoWrapper(page);
                    List<ItemMaster> items = wrapper.Items;
                    UpdateItems(items);
                    List<bool> unlocked = wrapper.Unlocked;
                    UpdateItemsUnlocked(unlocked, wrapper.IsWeaponFamily);
                    List<bool> seen = wrapper.Seen;
                    UpdateItemsSeen(seen, items);
                }
                // Selection returns to the first tab after every refresh, so the all-tabs loop
                // selects it six times.
                itemSelector.SelectTab(0);
            }


            /// <summary>
            /// For example, "Hardened Steel Sword" becomes "Steel Sword" and then "Steel Short
            /// Sword". "Hardened Steel Big Sword" only becomes "Steel Big Sword", because of the
            /// Big Sword check. Callers look the result up with a "Craft " prefix.
            /// </summary>
            internal static string TranslateItemName(string originalName)
            {
                // We only use hardened steel for blacksmith recipes & as ingredients
                // Sword = Short Sword
                // Tesla = Vampire
                string item = originalName.Replace("Hardened Steel", "Steel");
                if (item.Contains("Sword") && !item.Contains("Big Sword")) item = item.Replace("Sword", "Short Sword");
                item = item.Replace("Tesla", "Vampire");
                return item;

            }

            /// <summary>
            /// Swaps each displayed game item for its "Craft " counterpart at the same index, so
            /// positions and the parallel unlocked and seen lists stay aligned.
            /// </summary>
            internal static void UpdateItems(List<ItemMaster> items)
            {
                // Update the list of items to be displayed
                for (int i = 0; i < items.Count; i++)
                {

                    ItemMaster master = items[i];
                    // Placeholders are not translated or looked up again.
                    if (master is ArchipelagoItem)
                    {
                        continue;
                    }
                    string item = TranslateItemName(master.name);
                    ItemMaster craftItem = CustomItemModule.GetItemByName("Craft " + item);
                    // When no "Craft " item exists for the translated name, the game item stays in
                    // its slot.
                    if (craftItem != null)
                    {
                        items[i] = craftItem;
                    }

                }
            }

            /// <summary>
            /// Unlock state depends only on floor access, and the culture comes from position.
            /// Without a weapon family, index 5 gives culture value 5 % 4 + 1 = 2. With one, index
            /// 5 maps to itemIndex 4 and culture value 1. Index 0 is set from Ricene floor 1 before
            /// the loop skips it.
            /// </summary>
            internal static void UpdateItemsUnlocked(List<bool> unlocked, bool isWeaponFamily)
            {
                // Parse the list of items and determine if the player has the floor to unlock them
                int startFloor = isWeaponFamily ? 2 : 1;
                startFloor = 1;
                if (isWeaponFamily) unlocked[0] = ItemHelper.CanReachFloor(ItemMaster.Culture.Ricene, 1);
                for (int i = 0; i < unlocked.Count; i++)
                {
                    // Index 0 is some empty item which will always be considered locked
                    if (i == 0 && isWeaponFamily) continue;
                    int itemIndex = isWeaponFamily ? i - 1 : i;
                    ItemMaster.Culture culture = (ItemMaster.Culture)(itemIndex % 4 + 1);
                    unlocked[i] = ItemHelper.CanReachFloor(culture, startFloor);
                }
            }

            internal static void UpdateItemsSeen(List<bool> seen, List<ItemMaster> items)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] is not ArchipelagoItem master)
                    {
                        // Don't need to seen check items in our list,
                        // because they cannot be unseen.
                        continue;
                    }
                }
            }

            /// <summary>
            /// Points a recipe at its "Craft " placeholder by replacing its name, name key and
            /// private _craftedItem. The halved total then goes one of two ways. For example, 600
            /// becomes 300. Without RequireSale, 300 becomes both the recipe's total and its labour
            /// cost. With RequireSale, 300 is stored as the placeholder's goldValue and the
            /// recipe's own cost fields are left unchanged.
            /// </summary>
            internal static void UpdateRecipe(Recipe recipe)
            {
                FieldInfo itemField = typeof(Recipe).GetField("_craftedItem", BindingFlags.Instance | BindingFlags.NonPublic);
                FieldInfo goldField = typeof(Recipe).GetField("_totalCost", BindingFlags.Instance | BindingFlags.NonPublic);
                string item = TranslateItemName(recipe.craftedItemName);
                // A "Craft " item must exist for the translated name, because its nameKey is read
                // next.
                ItemMaster craftItem = CustomItemModule.GetItemByName("Craft " + item);
                recipe.craftedItemName = "Craft " + item;
                recipe.craftedItemNameKey = craftItem.nameKey;
                int cost = (int)goldField.GetValue(recipe);
                cost /= 2; // Vanilla cost is 200%, so /2 to get 100%
                // Adjust cost based on sale option
                // By default, the player can buy crafted items without
                // needing to sell them first. Choose 100% as cost.
                // Otherwise all crafted items will be free...
                if (!OptionsHelper.RequireSale)
                {
                    goldField.SetValue(recipe, cost);
                    recipe.labourCostGold = cost;
                }
                else // We must charge for every item sold to avoid abuse
                {
                    MoonlighterAPMod.APInfo(cost);
                    craftItem.goldValue = cost;
                }
                // Set item
                itemField.SetValue(recipe, craftItem);
            }

            /// <summary>
            /// Copies the recipe, then repoints each ingredient's private _requiredItem to the item
            /// that InventoryItemHandler returns for that ingredient's display name.
            /// </summary>
            internal static Recipe CopyRecipe(Recipe recipe)
            {
                FieldInfo ingredientField = typeof(RecipeIngredient).GetField("_requiredItem", BindingFlags.Instance | BindingFlags.NonPublic);
                Recipe newRecipe = recipe.Copy();
                foreach (RecipeIngredient ingredient in newRecipe.ingredients)
                {
                    ItemMaster replacementItem = InventoryItemHandler.GetItem(ingredient.GetRequiredItem().displayName);
                    ingredientField.SetValue(ingredient, replacementItem);
                }
                return newRecipe;
            }

            /// <summary>
            /// Each recipe gets one of three treatments. An equipment ingredient causes a copy
            /// without it. A name not yet starting with "Craft " causes a copy to be pointed at its
            /// placeholder. Both can apply to the same copy, and only a copied recipe replaces the
            /// stored one.
            /// </summary>
            internal static void UpdateRecipes(List<List<List<Recipe>>> recipes)
            {
                // Update the actual stored recipe info
                foreach (List<List<Recipe>> pageList in recipes)
                {
                    foreach (List<Recipe> recipesList in pageList)
                    {
                        for (int i = 0; i < recipesList.Count; i++)
                        {
                            Recipe recipe = recipesList[i];
                            Recipe armorCost = null;
                            // Removing equipment ingredients leaves only the remaining ingredients
                            // as the crafting cost.
                            if (recipe.ingredients.Exists(x => x.GetRequiredItem() is EquipmentItemMaster))
                            {
                                armorCost = CopyRecipe(recipe);
                                armorCost.ingredients.RemoveAll(x => x.GetRequiredItem() is EquipmentItemMaster);
                            }
                            // Sword recipes are at the end of the page with empty crafted item, so we can't check for that
                            // Instead we check if the name is a sword
                            if (!recipe.craftedItemName.StartsWith("Craft "))
                            {
                                // The copy from the equipment step is reused when there is one, so
                                // both changes land on the same recipe.
                                if (armorCost == null) armorCost = CopyRecipe(recipe);
                                UpdateRecipe(armorCost);
                            }
                            // A recipe that needed neither change keeps its original object.
                            if (armorCost == null) continue;
                            recipesList[i] = armorCost;
                        }
                    }
                }
            }

            /// <summary>
            /// Nothing changes while disconnected. A tab of -1 refreshes indices 0 through 5, so
            /// the selector must have at least six tabs. Any other value refreshes only that tab.
            /// </summary>
            public static void Postfix(BlacksmithPanel __instance, int tab)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                if (tab != -1)
                {
                    RefreshTab(__instance, tab);
                    return;
                }
                for (int i = 0; i <= 5; i++)
                {
                    RefreshTab(__instance, i);
                }
            }
        }

        [HarmonyPatch(typeof(TreeItemSelector))]
        [HarmonyPatch("SelectPage")]
        internal static class PageChangePatch
        {
            /// <summary>
            /// Runs on every TreeItemSelector page change, but acts only when the selector sits
            /// under a BlacksmithPanel. Placeholder slots whose location is held are drawn white at
            /// alpha 0.2, and unheld ones at full alpha.
            /// </summary>
            internal static void Postfix(TreeItemSelector __instance)
            {
                if (!ArchipelagoClient.IsClientConnected) return;
                Component component = __instance.gameObject.GetComponentInParent(typeof(BlacksmithPanel));
                if (component == null) return;
                foreach (InventorySlotGUI slot in __instance.slots)
                {
                    // Slots whose image has a zero red channel keep the colour the game gave them.
                    if (slot.imageItem.color.r == 0f) continue;
                    ItemMaster itemMaster = slot.item;
                    if (itemMaster is not ArchipelagoItem item) continue;
                    float alpha = 1f;
                    if (CustomItemModule.HasLocation(item.locationName)) alpha = .2f;
                    slot.imageItem.color = new Color(1, 1, 1, alpha);
                }
            }

        }
        [HarmonyPatch(typeof(UpgradeDetailsPanel))]
        [HarmonyPatch("DetailItem", new Type[] { typeof(ItemMaster), typeof(Recipe), typeof(float) })]
        internal static class DetailItemTranspiler
        {
            // Every ldfld of a field named stats becomes a static call to GetStatsHook. The object
            // reference already on the stack becomes the hook's argument, so the stack stays
            // balanced. A null item then yields zero stats instead of failing the field load.
            static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                foreach (CodeInstruction instr in instructions)
                {
                    if (instr.opcode == OpCodes.Ldfld && (instr.operand as FieldInfo)?.Name == "stats")
                    {
                        // Replace the reference to EquipmentItemMaster.stats with our own returned struct
                        MethodInfo newOperation = AccessTools.Method(typeof(DetailItemTranspiler), "GetStatsHook");
                        // This wouldn't go through if EquipmentItemMaster was a struct
                        // Code will compile with the struct as an argument by dup'ing it...
                        // Luckily it's a class which leaves it alone ¯\_(ツ)_/¯
                        yield return new CodeInstruction(OpCodes.Call, newOperation);
                    }
                    else
                    {
                        yield return instr; // Vanilla match
                    }
                }
            }

            // For null, returns a StatsModificator with health, strength, armor, speed and
            // intelligence at 0. Otherwise it returns the item's own stats.
            internal static StatsModificator GetStatsHook(EquipmentItemMaster item)
            {
                if (item == null)
                {
                    StatsModificator empty = new StatsModificator()
                    {
                        health = 0,
                        strength = 0,
                        armor = 0,
                        speed = 0,
                        intelligence = 0
                    };
                    return empty;
                }

                else return item.stats;
            }
        }
    }
}

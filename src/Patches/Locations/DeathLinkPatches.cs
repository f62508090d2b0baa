/*
 * Makes the IsTownSceneLoaded check inside HeroMerchant.DealDamageToPlayer always see false. The
 * transpiler replaces the game manager call with a static call to the local method. The
 * GameManager instance already on the stack becomes that method's argument, so the stack stays
 * balanced. The replacement logs a message on every call and ignores the instance.
 */
using System.Collections.Generic;
using HarmonyLib;
using System.Reflection.Emit;
using System.Reflection;
using UnityEngine;

namespace MoonlighterAPMod.Patches.Locations
{
    class DeathLinkPatches
    {
        // Here be some dragons. Because all the existing dungeon logic is actually part of the player damage function.
        [HarmonyPatch(typeof(HeroMerchant))]
        [HarmonyPatch("DealDamageToPlayer")]
        internal static class DamageFunctionTranspiler
        {
            static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
            {
                foreach (CodeInstruction instr in instructions)
                {
                    // Matching is by method name only, so every callvirt to a method named
                    // IsTownSceneLoaded in this body is replaced.
                    if (instr.opcode == OpCodes.Callvirt && (instr.operand as MethodInfo)?.Name == "IsTownSceneLoaded")
                    {
                        // Overwrite return value on game manager call
                        MethodInfo newOperation = AccessTools.Method(typeof(DamageFunctionTranspiler), "IsTownSceneLoaded");
                        yield return new CodeInstruction(OpCodes.Call, newOperation);
                    }
                    else
                    {
                        yield return instr; // Vanilla match
                    }
                }
            }

            internal static bool IsTownSceneLoaded(GameManager gameManager)
            {
                MoonlighterAPMod.APMessage("Overriding IsTownSceneLoaded in damage function");
                return false;
            }
        }
    }
}

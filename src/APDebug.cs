/*
 * Numbered trace messages: StartDebug resets a shared counter, and each Debug call logs the next
 * number, starting at 1.
 */
using MoonlighterAPMod.Archipelago;
using UnityEngine;

namespace MoonlighterAPMod
{
    internal class APDebug
    {
        private static int counter;
        internal static void StartDebug()
        {
            counter = 0;
        }

        internal static void Debug()
        {
            MoonlighterAPMod.APInfo($"Debug message: {++counter}");
        }
    }
}

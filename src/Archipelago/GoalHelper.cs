/*
 * The server is told the goal is done only while connected and only when the achieved goal type
 * equals the goal chosen in the options. Any other goal event is ignored.
 */
using static MoonlighterAPMod.Archipelago.GoalHelper.GoalType;

namespace MoonlighterAPMod.Archipelago;

class GoalHelper
{
    internal enum GoalType
    {
        Unknown = -1,
        FifthDungeon,
        PirateBoss,
        Collector
    }

    internal static void TrySendGoal(GoalType type)
    {
        if (!ArchipelagoClient.IsClientConnected) return;
        if (type != OptionsHelper.Goal) return;
        
        MoonlighterAPMod.APInfo($"Achieved player goal {type}");

        MoonlighterAPMod.client.Goal();
    }
}

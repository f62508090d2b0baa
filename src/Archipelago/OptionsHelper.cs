namespace MoonlighterAPMod.Archipelago;

/// <summary>
/// The slot's options from slot_data; an absent option is off, and an absent goal is Unknown.
/// </summary>
class OptionsHelper
{
    internal static bool IsDeathLink => GetOption("death_link") != 0;
    internal static bool IsProgressiveFloors => GetOption("progressive_floors") != 0;
    internal static bool RequireBosses => GetOption("require_bosses") != 0;
    internal static bool RequireSale => GetOption("require_sale") != 0;
    internal static GoalHelper.GoalType Goal => (GoalHelper.GoalType)GetOption("goal", (long)GoalHelper.GoalType.Unknown);

    // Values arrive as JSON numbers or booleans
    static long GetOption(string key, long absent = 0)
    {
        var slotData = ArchipelagoClient.SlotData;
        if (slotData == null || !slotData.TryGetValue(key, out object value) || value == null)
            return absent;
        return Convert.ToInt64(value);
    }
}

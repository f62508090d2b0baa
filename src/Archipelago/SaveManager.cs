using System.IO;
using Newtonsoft.Json;

namespace MoonlighterAPMod.Archipelago;

/// <summary>
/// The mod's own save: the Archipelago items already handed to the game, one file per room seed
/// and slot, beside the connection info.
/// </summary>
class SaveManager
{
    static readonly string root = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    static readonly string dir = Path.Combine(root, "Quarenix Mods", "MoonlighterAPMod");
    static string FilePath => Path.Combine(dir, $"{MoonlighterAPMod.client.Seed}_{MoonlighterAPMod.client.Slot}.sav");

    internal static SaveData saveData = new();

    internal class SaveData
    {
        public List<string> collectedItems = new();
    }

    internal static void ReceiveItem(string itemName)
    {
        saveData.collectedItems.Add(itemName);
    }

    internal static void Save() => Save(saveData, FilePath);

    internal static void Load()
    {
        saveData = Load(new SaveData(), FilePath);
    }

    /// <summary>
    /// Fills defaults from the file when it exists, and returns it.
    /// </summary>
    internal static T Load<T>(T defaults, string path)
    {
        if (File.Exists(path))
            JsonConvert.PopulateObject(File.ReadAllText(path), defaults);
        return defaults;
    }

    internal static void Save<T>(T value, string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, JsonConvert.SerializeObject(value));
    }
}

// The host's part: starts like the game with BepInEx (the game's world, the plug-in, the main menu)
// and runs frames. Console lines are the player's input: a key name (F1), "<n>=<text>" to type into
// text field n, "click <label>", "play" (load the save slot and the town), "quit".
using System.Collections.Concurrent;
using System.Reflection;
using BepInEx.Bootstrap;
using UnityEngine;

GameWorld.Build();
Chainloader.LoadPlugins(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "MoonlighterAPMod.dll")));
GameWorld.LoadMainMenu();

var input = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is string line)
        input.Add(line);
    input.CompleteAdding();
}) { IsBackground = true }.Start();

string shown = null;
while (!input.IsCompleted)
{
    if (input.TryTake(out string line, 50))
    {
        int equals = line.IndexOf('=');
        if (line == "quit")
            break;
        if (line == "play")
            GameWorld.Play();
        else if (line.StartsWith("click "))
            HostLoop.Click(line.Substring(6));
        else if (equals > 0 && int.TryParse(line.Substring(0, equals), out int field))
            HostLoop.Type(field, line.Substring(equals + 1));
        else if (Enum.TryParse(line, out KeyCode key))
            HostLoop.PressKey(key);
        else
            Console.WriteLine("Input: F1 | <n>=<text> | click <label> | play | quit");
    }
    HostLoop.Frame();
    if (HostLoop.Window != shown)
        Console.WriteLine(shown = HostLoop.Window);
}

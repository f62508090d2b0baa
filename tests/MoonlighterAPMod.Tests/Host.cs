using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using ApServer;
using BepInEx.Bootstrap;
using MoonlighterAPMod.Archipelago;
using MoonlighterAPMod.Mod;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MoonlighterAPMod.Tests;

/// <summary>
/// The plug-in started once as BepInEx starts it, the game's world, and a server stand-in per test.
/// </summary>
static class Host
{
    static readonly StringWriter log = new();
    static readonly TextWriter output = TextWriter.Synchronized(log);

    // Keeps ConnectionInfo.sav and the mod's saves out of the real home folder
    [ModuleInitializer]
    internal static void UseTempHome()
    {
        string home = Directory.CreateTempSubdirectory("apmod-home").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
    }

    static Host()
    {
        Console.SetOut(output);
        GameWorld.Build();
        Chainloader.LoadPlugins(typeof(MoonlighterAPMod).Assembly);
        GameWorld.LoadMainMenu();
    }

    internal static string Log
    {
        get { lock (output) return log.ToString(); }
    }

    internal static string Window => HostLoop.Window;

    static JObject seed;

    /// <summary>
    /// A fresh world at the main menu, disconnected, and a server for a room of its own.
    /// </summary>
    internal static Server Serve(Action<JObject> edit = null)
    {
        if (ArchipelagoClient.IsClientConnected)
        {
            MoonlighterAPMod.connectionUI.Show();
            HostLoop.Click("Disconnect");
            Until(() => !ArchipelagoClient.IsClientConnected);
        }
        GameWorld.Build();
        GameWorld.LoadMainMenu();
        seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        seed["seed_name"] = Guid.NewGuid().ToString("N");
        edit?.Invoke(seed);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var server = new Server(seed.ToString(), port);
        server.Start();
        return server;
    }

    internal static void SetOption(JObject seed, string option, int value) => seed["slots"][0]["slot_data"][option] = value;

    /// <summary>
    /// Types into the connection window and clicks Connect, as the player does; waits for the outcome.
    /// </summary>
    internal static string Connect(int port, string slot = "Player1", string password = "", string expected = "Connected to slot")
    {
        MoonlighterAPMod.connectionUI.Show();
        string[] values = { "localhost", port.ToString(), slot, password };
        for (int i = 0; i < values.Length; i++)
            HostLoop.Type(i, values[i]);
        HostLoop.Click("Connect");
        Frame();
        Until(() => Window.Contains(expected) && (expected.StartsWith("Connection failed") || ArchipelagoClient.IsClientConnected && Scouted()));
        return Window;
    }

    internal static Server Connected(Action<JObject> edit = null, bool play = false)
    {
        var server = Serve(edit);
        if (play)
            GameWorld.Play();
        Connect(server.Port);
        return server;
    }

    static bool Scouted()
    {
        try
        {
            return ((JObject)seed["slots"][0]["locations"]).Properties().All(location =>
                CustomItemModule.GetItemByName(location.Name) is CustomItemModule.ArchipelagoItem item && item.description.StartsWith("An archipelago item for"));
        }
        catch (InvalidOperationException) // the plug-in's scout is still adding items on the client's thread
        {
            return false;
        }
    }

    internal static void Frame()
    {
        HostLoop.Frame();
    }

    internal static void Until(Func<bool> condition)
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
                throw new TimeoutException("Condition not met; window:\n" + Window);
            Thread.Sleep(10);
            Frame();
        }
    }
}

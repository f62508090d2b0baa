// Plain stand-in for an Archipelago server: serves one room from a seed over WebSockets on loopback.
// Seed: {"seed_name", "password" (absent or null: none), "games": {<game>: {"items": {<name>: [id, flags]},
// "locations": {<name>: id}}}, "slots": [{"name", "game", "slot_data", "locations": {<location name>:
// [<owner's slot name>, <item name>]}, "start": [<item name>]}]}; slots are numbered from 1, all in team 0.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApServer;

// An item as the protocol sends it (player: the finder, 0 for the server); Name is its name in its owner's game
public record NetItem(long item, long location, int player, int flags, [property: JsonIgnore] string Name);

public class Slot
{
    internal Server Server;
    internal readonly Dictionary<long, (string Name, Slot Owner, string Item)> Places = new();
    public string Name, Game;
    public int Number;
    public JObject SlotData;
    public long[] Checked = [];
    public NetItem[] Received = [];
    public bool Goal;
    public string[][] Tags => Server.clients.Where(c => c.Slot == this).Select(c => c.Tags).ToArray();
}

class Client(WebSocket ws)
{
    public readonly WebSocket Ws = ws;
    public Slot Slot;
    public string[] Tags = [];
}

public class Server : IDisposable
{
    readonly JObject seed, games;
    readonly string password;
    readonly HttpListener listener = new();
    readonly SemaphoreSlim gate = new(1, 1); // one packet or command at a time
    internal Client[] clients = [];

    public Dictionary<string, Slot> Slots { get; } = new();
    public string[] Lines { get; private set; } = [];
    public int Port { get; }

    public Server(string seedJson, int port)
    {
        seed = JObject.Parse(seedJson);
        games = (JObject)seed["games"];
        password = (string)seed["password"];
        Port = port;
        foreach (var s in seed["slots"])
            Slots[(string)s["name"]] = new Slot { Server = this, Number = Slots.Count + 1, Name = (string)s["name"], Game = (string)s["game"], SlotData = (JObject)s["slot_data"] ?? new() };
        foreach (var s in seed["slots"])
        {
            var slot = Slots[(string)s["name"]];
            foreach (var p in ((JObject)s["locations"]).Properties())
                slot.Places[(long)games[slot.Game]["locations"][p.Name]] = (p.Name, Slots[(string)p.Value[0]], (string)p.Value[1]);
            slot.Received = s["start"]?.Select(i => Item(slot, (string)i, -2, 0)).ToArray() ?? [];
        }
        listener.Prefixes.Add($"http://localhost:{port}/");
    }

    public void Start()
    {
        listener.Start();
        Print($"Serving room {seed["seed_name"]} on ws://localhost:{Port}");
        _ = Accept();
    }

    public void Stop()
    {
        listener.Close();
        foreach (var c in clients)
            c.Ws.Abort();
    }

    public void Dispose() => Stop();

    // Hands an item to a slot, as the real server's /send command
    public void Send(string slotName, string itemName) => Task.Run(() => Locked(async () =>
    {
        if (!Slots.TryGetValue(slotName, out var slot) || games[slot.Game]["items"][itemName] == null)
            Print($"No slot {slotName} with an item {itemName}");
        else
        {
            Print($"{slotName} was sent {itemName}");
            await Give(slot, Item(slot, itemName, -1, 0));
        }
    })).Wait();

    NetItem Item(Slot owner, string name, long location, int player)
    {
        var i = games[owner.Game]["items"][name];
        return new NetItem((long)i[0], location, player, (int)i[1], name);
    }

    async Task Give(Slot owner, NetItem item)
    {
        int index = owner.Received.Length;
        owner.Received = [.. owner.Received, item];
        foreach (var c in clients.Where(c => c.Slot == owner))
            await Write(c, new JObject { ["cmd"] = "ReceivedItems", ["index"] = index, ["items"] = new JArray(JObject.FromObject(item)) });
    }

    async Task Accept()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; } // stopped
            _ = Serve(ctx);
        }
    }

    async Task Serve(HttpListenerContext ctx)
    {
        var c = new Client((await ctx.AcceptWebSocketAsync(null)).WebSocket);
        await Locked(() =>
        {
            clients = [.. clients, c];
            // Only seed_name, games and password go out. The real server's RoomInfo also carries
            // the protocol version, tags, permissions, hint cost and more.
            return Write(c, new JObject { ["cmd"] = "RoomInfo", ["seed_name"] = seed["seed_name"], ["games"] = new JArray(games.Properties().Select(g => g.Name)), ["password"] = password != null });
        });
        var buffer = new byte[8192];
        var message = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await c.Ws.ReceiveAsync(new ArraySegment<byte>(buffer), default);
                if (r.MessageType == WebSocketMessageType.Close)
                    break;
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage)
                    continue;
                var packets = JArray.Parse(Encoding.UTF8.GetString(message.ToArray()));
                message.SetLength(0);
                foreach (JObject p in packets)
                    await Locked(() => Handle(c, p));
            }
        }
        catch (Exception) { } // the client is gone or broke the protocol
        await Locked(async () =>
        {
            clients = clients.Where(x => x != c).ToArray();
            if (c.Slot != null)
                Print($"{c.Slot.Name} disconnected");
            try { await c.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default); }
            catch (Exception) { }
        });
    }

    async Task Handle(Client c, JObject p)
    {
        var s = c.Slot;
        // Any other cmd is dropped without an answer, while the real server answers an unknown cmd
        // with an InvalidPacket error.
        switch ((string)p["cmd"])
        {
            case "GetDataPackage":
                await Write(c, new JObject
                {
                    ["cmd"] = "DataPackage",
                    ["data"] = new JObject
                    {
                        ["games"] = new JObject(games.Properties().Select(g => new JProperty(g.Name, new JObject
                        {
                            ["item_name_to_id"] = new JObject(((JObject)g.Value["items"]).Properties().Select(i => new JProperty(i.Name, i.Value[0]))),
                            ["location_name_to_id"] = g.Value["locations"]
                        })))
                    }
                });
                break;
            // The version, uuid and items_handling sent with Connect are neither checked nor used,
            // and ReceivedItems goes out whatever items_handling asks. The real server refuses
            // incompatible versions and sends items only as those flags allow.
            case "Connect":
                string name = (string)p["name"];
                var errors = new List<string>();
                if (password != null && (string)p["password"] != password)
                    errors.Add("InvalidPassword");
                if (!Slots.TryGetValue(name, out s))
                    errors.Add("InvalidSlot");
                else if (s.Game != (string)p["game"])
                    errors.Add("InvalidGame");
                if (errors.Count > 0)
                {
                    Print($"{name} refused: {string.Join(", ", errors)}");
                    await Write(c, new JObject { ["cmd"] = "ConnectionRefused", ["errors"] = new JArray(errors) });
                    break;
                }
                c.Slot = s;
                c.Tags = p["tags"]?.ToObject<string[]>() ?? [];
                Print($"{name} connected ({s.Game}), tags: {string.Join(", ", c.Tags)}");
                await Write(c, new JObject
                {
                    ["cmd"] = "Connected", ["team"] = 0, ["slot"] = s.Number,
                    ["players"] = new JArray(Slots.Values.Select(x => new JObject { ["team"] = 0, ["slot"] = x.Number, ["name"] = x.Name, ["alias"] = x.Name })),
                    ["missing_locations"] = new JArray(s.Places.Keys.Except(s.Checked)),
                    ["checked_locations"] = new JArray(s.Checked),
                    ["slot_data"] = (bool?)p["slot_data"] == false ? null : s.SlotData,
                    ["slot_info"] = new JObject(Slots.Values.Select(x => new JProperty(x.Number.ToString(), new JObject { ["name"] = x.Name, ["game"] = x.Game })))
                });
                await Write(c, new JObject { ["cmd"] = "ReceivedItems", ["index"] = 0, ["items"] = JArray.FromObject(s.Received) });
                break;
            case "LocationChecks" when s != null:
                var found = p["locations"].Values<long>().Distinct().Where(id => s.Places.ContainsKey(id) && !s.Checked.Contains(id)).ToArray();
                foreach (var id in found)
                {
                    s.Checked = [.. s.Checked, id];
                    var (location, owner, item) = s.Places[id];
                    Print($"{s.Name} checked {location}: {item} for {owner.Name}");
                    // No PrintJSON item-send message goes to the room, unlike the real server.
                    await Give(owner, Item(owner, item, id, s.Number));
                }
                if (found.Length > 0)
                    foreach (var x in clients.Where(x => x.Slot == s))
                        await Write(x, new JObject { ["cmd"] = "RoomUpdate", ["checked_locations"] = new JArray(found) });
                break;
            // create_as_hint is ignored, so scouting never creates hints as it can on the real
            // server.
            case "LocationScouts" when s != null:
                var scouted = p["locations"].Values<long>().Where(s.Places.ContainsKey).Select(id =>
                {
                    var (_, owner, item) = s.Places[id];
                    return JObject.FromObject(Item(owner, item, id, owner.Number));
                });
                await Write(c, new JObject { ["cmd"] = "LocationInfo", ["locations"] = new JArray(scouted) });
                break;
            // Only the goal status is kept, and other statuses are dropped; the real server
            // records every client status.
            case "StatusUpdate" when s != null && (int)p["status"] == 30:
                s.Goal = true;
                Print($"{s.Name} reached the goal");
                break;
            case "ConnectUpdate" when s != null:
                c.Tags = p["tags"]?.ToObject<string[]>() ?? [];
                Print($"{s.Name} tags: {string.Join(", ", c.Tags)}");
                break;
            // Receivers are matched on tags alone. The games and slots fields, which the real
            // server also matches on, are ignored.
            case "Bounce" when s != null:
                var tags = p["tags"]?.ToObject<string[]>() ?? [];
                var to = clients.Where(x => x != c && x.Slot != null && x.Tags.Intersect(tags).Any()).ToArray();
                Print($"{s.Name} bounced {string.Join(", ", tags)} to {to.Length} client(s)");
                foreach (var x in to)
                    await Write(x, new JObject { ["cmd"] = "Bounced", ["tags"] = p["tags"], ["data"] = p["data"] });
                break;
        }
    }

    static async Task Write(Client c, JObject packet)
    {
        try { await c.Ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(new JArray(packet).ToString(Formatting.None))), WebSocketMessageType.Text, true, default); }
        catch (Exception) { } // the client is gone
    }

    async Task Locked(Func<Task> action)
    {
        await gate.WaitAsync();
        try { await action(); }
        finally { gate.Release(); }
    }

    void Print(string line)
    {
        lock (listener)
            Lines = [.. Lines, line];
        Console.WriteLine(line);
    }
}

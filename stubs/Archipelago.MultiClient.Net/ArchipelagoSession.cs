// Stands in for Archipelago.MultiClient.Net's session, its factory and login results: a client of
// an Archipelago server speaking the protocol's JSON packets over a WebSocket.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Archipelago.MultiClient.Net.Enums;
using Archipelago.MultiClient.Net.Helpers;
using Archipelago.MultiClient.Net.Models;
using Newtonsoft.Json.Linq;

namespace Archipelago.MultiClient.Net
{
    public static class ArchipelagoSessionFactory
    {
        /// <summary>
        /// The port must be given here, while the library defaults it to 38281.
        /// </summary>
        public static ArchipelagoSession CreateSession(string hostname, int port) => new ArchipelagoSession($"ws://{hostname}:{port}");
    }

    public abstract class LoginResult
    {
        public abstract bool Successful { get; }
    }

    public class LoginSuccessful : LoginResult
    {
        public override bool Successful => true;
        public int Slot { get; internal set; }
        public int Team { get; internal set; }
        public Dictionary<string, object> SlotData { get; internal set; }
    }

    public class LoginFailure : LoginResult
    {
        public override bool Successful => false;
        public string[] Errors { get; internal set; }
    }

    public class ArchipelagoSession
    {
        // game -> item and location names to ids, from the data package
        internal readonly Dictionary<string, (Dictionary<string, long> Items, Dictionary<string, long> Locations)> Games = new();
        readonly ReceivedItemsHelper items = new();
        readonly LocationCheckHelper locations;

        internal ArchipelagoSession(string url)
        {
            Socket = new ArchipelagoSocketHelper(url);
            ConnectionInfo = new ConnectionInfoHelper(Socket);
            Players = new PlayerHelper(ConnectionInfo);
            locations = new LocationCheckHelper(this);
            Socket.PacketReceived += OnPacket;
        }

        public ArchipelagoSocketHelper Socket { get; }
        public ILocationCheckHelper Locations => locations;
        public IReceivedItemsHelper Items => items;
        public ConnectionInfoHelper ConnectionInfo { get; }
        public RoomStateHelper RoomState { get; } = new();
        public PlayerHelper Players { get; }

        /// <summary>
        /// Returns no RoomInfo packet, unlike the library's ConnectAsync; the room's seed and games
        /// land in RoomState instead.
        /// </summary>
        public Task ConnectAsync() => Socket.ConnectAsync();

        public async Task<LoginResult> LoginAsync(string game, string name, ItemsHandlingFlags itemsHandlingFlags, Version version = null,
            string[] tags = null, string uuid = null, string password = null, bool requestSlotData = true)
        {
            try
            {
                await Socket.Request(new JObject { ["cmd"] = "GetDataPackage", ["games"] = new JArray(RoomState.Games) }, "DataPackage");
                version ??= new Version(0, 6, 0);
                ConnectionInfo.Tags = tags ?? new string[0];
                var reply = await Socket.Request(new JObject
                {
                    ["cmd"] = "Connect", ["game"] = game, ["name"] = name, ["password"] = password,
                    ["uuid"] = uuid ?? Guid.NewGuid().ToString(),
                    ["version"] = new JObject { ["major"] = version.Major, ["minor"] = version.Minor, ["build"] = version.Build, ["class"] = "Version" },
                    ["items_handling"] = (int)itemsHandlingFlags, ["tags"] = new JArray(ConnectionInfo.Tags), ["slot_data"] = requestSlotData
                }, "Connected", "ConnectionRefused");
                if ((string)reply["cmd"] == "ConnectionRefused")
                    return new LoginFailure { Errors = reply["errors"]?.ToObject<string[]>() ?? new string[0] };
                return new LoginSuccessful { Slot = (int)reply["slot"], Team = (int)reply["team"], SlotData = reply["slot_data"]?.ToObject<Dictionary<string, object>>() };
            }
            catch (Exception e)
            {
                return new LoginFailure { Errors = new[] { e.Message } };
            }
        }

        public void SetGoalAchieved() => _ = Socket.Send(new JObject { ["cmd"] = "StatusUpdate", ["status"] = 30 });

        // Runs on the receive thread before any waiting request gets the packet
        void OnPacket(JObject p)
        {
            switch ((string)p["cmd"])
            {
                case "RoomInfo":
                    RoomState.Seed = (string)p["seed_name"];
                    RoomState.Games = p["games"]?.ToObject<string[]>() ?? new string[0];
                    break;
                case "DataPackage":
                    foreach (var g in (JObject)p["data"]["games"])
                        Games[g.Key] = (g.Value["item_name_to_id"].ToObject<Dictionary<string, long>>(), g.Value["location_name_to_id"].ToObject<Dictionary<string, long>>());
                    break;
                case "Connected":
                    ConnectionInfo.Slot = (int)p["slot"];
                    ConnectionInfo.Team = (int)p["team"];
                    var info = p["slot_info"];
                    Players.All = p["players"].Select(x => new PlayerInfo
                    {
                        Team = (int)x["team"], Slot = (int)x["slot"], Name = (string)x["name"], Game = (string)info?[(string)x["slot"]]?["game"]
                    }).ToList();
                    ConnectionInfo.Game = Players.ActivePlayer.Game;
                    locations.Reset(p["missing_locations"].ToObject<long[]>(), p["checked_locations"].ToObject<long[]>());
                    break;
                case "RoomUpdate":
                    locations.Add(p["checked_locations"]?.ToObject<long[]>() ?? new long[0]);
                    break;
                case "ReceivedItems":
                    items.Receive((int)p["index"], p["items"].Select(x => Item<ItemInfo>(x, false)).ToList());
                    break;
            }
        }

        // ownersGame: name the item in its owner's game (scouts), else in this slot's game (received items)
        internal T Item<T>(JToken x, bool ownersGame) where T : ItemInfo, new()
        {
            var player = Players.Get((int)x["player"]);
            long id = (long)x["item"];
            return new T
            {
                ItemId = id, ItemName = Name(ownersGame ? player.Game : ConnectionInfo.Game, id, true),
                Flags = (ItemFlags)(int)x["flags"], LocationId = (long)x["location"], Player = player
            };
        }

        internal string Name(string game, long id, bool item) =>
            game != null && Games.TryGetValue(game, out var g) ? (item ? g.Items : g.Locations).FirstOrDefault(n => n.Value == id).Key : null;
    }
}

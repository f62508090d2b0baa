// Stands in for Archipelago.MultiClient.Net's session helpers: the WebSocket, locations, received
// items, connection info, room state and players.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Archipelago.MultiClient.Net.Enums;
using Archipelago.MultiClient.Net.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Archipelago.MultiClient.Net.Helpers
{
    public class ArchipelagoSocketHelper
    {
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        readonly string url;
        readonly SemaphoreSlim sending = new(1, 1);
        readonly List<(string[] Cmds, TaskCompletionSource<JObject> Reply)> waiters = new();
        ClientWebSocket socket;
        Task receiving = Task.CompletedTask;

        // Raised on the receive thread for each packet the server sends
        internal event Action<JObject> PacketReceived;

        internal ArchipelagoSocketHelper(string url) => this.url = url;

        public bool Connected => socket?.State == WebSocketState.Open;

        internal async Task ConnectAsync()
        {
            socket = new ClientWebSocket();
            using (var cts = new CancellationTokenSource(Timeout))
                await socket.ConnectAsync(new Uri(url), cts.Token);
            var roomInfo = Request(null, "RoomInfo");
            receiving = Receive();
            await roomInfo;
        }

        public async Task DisconnectAsync()
        {
            if (Connected)
                await Sending(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
            await Task.WhenAny(receiving, Task.Delay(Timeout));
        }

        internal Task Send(JObject packet) => Sending(() => socket.SendAsync(
            new ArraySegment<byte>(Encoding.UTF8.GetBytes(new JArray(packet).ToString(Formatting.None))), WebSocketMessageType.Text, true, CancellationToken.None));

        // Sends the packet (if any) and waits for the first later packet whose cmd is one of cmds
        internal async Task<JObject> Request(JObject packet, params string[] cmds)
        {
            var waiter = (cmds, new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously));
            lock (waiters) waiters.Add(waiter);
            if (packet != null)
                await Send(packet);
            var reply = waiter.Item2.Task;
            if (await Task.WhenAny(reply, Task.Delay(Timeout)) != reply)
            {
                lock (waiters) waiters.Remove(waiter);
                throw new TimeoutException($"No {string.Join(" or ", cmds)} from {url}");
            }
            return await reply;
        }

        async Task Sending(Func<Task> send)
        {
            await sending.WaitAsync();
            try { await send(); }
            finally { sending.Release(); }
        }

        async Task Receive()
        {
            var buffer = new ArraySegment<byte>(new byte[8192]);
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var r = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Write(buffer.Array, 0, r.Count);
                    if (!r.EndOfMessage)
                        continue;
                    var packets = JArray.Parse(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                    foreach (JObject packet in packets)
                        Dispatch(packet);
                }
                if (socket.State == WebSocketState.CloseReceived)
                    await Sending(() => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
            }
            catch (Exception) { } // the connection is lost: Connected is false
            lock (waiters)
            {
                foreach (var w in waiters)
                    w.Reply.TrySetException(new WebSocketException("The connection to " + url + " closed"));
                waiters.Clear();
            }
        }

        void Dispatch(JObject packet)
        {
            // A failing handler (the caller's event code) must not end the connection
            foreach (Action<JObject> handler in PacketReceived?.GetInvocationList() ?? new Delegate[0])
                try { handler(packet); }
                catch (Exception e) { Console.Error.WriteLine(e); }
            TaskCompletionSource<JObject> reply = null;
            lock (waiters)
            {
                int i = waiters.FindIndex(w => w.Cmds.Contains((string)packet["cmd"]));
                if (i >= 0)
                {
                    reply = waiters[i].Reply;
                    waiters.RemoveAt(i);
                }
            }
            reply?.TrySetResult(packet);
        }
    }

    public interface ILocationCheckHelper
    {
        ReadOnlyCollection<long> AllLocations { get; }
        ReadOnlyCollection<long> AllLocationsChecked { get; }
        long GetLocationIdFromName(string game, string name);
        string GetLocationNameFromId(long id);
        Task CompleteLocationChecksAsync(params long[] ids);
        Task<Dictionary<long, ScoutedItemInfo>> ScoutLocationsAsync(HintCreationPolicy policy, params long[] ids);
    }

    /// <summary>
    /// No event is raised when checks arrive, unlike the library's CheckedLocationsUpdated; checks
    /// from RoomUpdate show up only in AllLocationsChecked.
    /// </summary>
    public class LocationCheckHelper : ILocationCheckHelper
    {
        readonly ArchipelagoSession session;
        readonly List<long> all = new(), done = new();

        internal LocationCheckHelper(ArchipelagoSession session) => this.session = session;

        public ReadOnlyCollection<long> AllLocations { get { lock (done) return all.ToList().AsReadOnly(); } }
        public ReadOnlyCollection<long> AllLocationsChecked { get { lock (done) return done.ToList().AsReadOnly(); } }

        public long GetLocationIdFromName(string game, string name) =>
            game != null && name != null && session.Games.TryGetValue(game, out var g) && g.Locations.TryGetValue(name, out var id) ? id : -1;

        public string GetLocationNameFromId(long id) => session.Name(session.ConnectionInfo.Game, id, false);

        public Task CompleteLocationChecksAsync(params long[] ids)
        {
            Add(ids);
            return session.Socket.Send(new JObject { ["cmd"] = "LocationChecks", ["locations"] = new JArray(ids) });
        }

        public async Task<Dictionary<long, ScoutedItemInfo>> ScoutLocationsAsync(HintCreationPolicy policy, params long[] ids)
        {
            var reply = await session.Socket.Request(new JObject { ["cmd"] = "LocationScouts", ["locations"] = new JArray(ids), ["create_as_hint"] = (int)policy }, "LocationInfo");
            return reply["locations"].ToDictionary(x => (long)x["location"], x => session.Item<ScoutedItemInfo>(x, true));
        }

        internal void Reset(long[] missing, long[] checkedIds)
        {
            lock (done)
            {
                all.Clear();
                all.AddRange(missing.Concat(checkedIds));
                done.Clear();
                done.AddRange(checkedIds);
            }
        }

        internal void Add(long[] ids)
        {
            lock (done) done.AddRange(ids.Distinct().Where(id => all.Contains(id) && !done.Contains(id)).ToList());
        }
    }

    public delegate void ItemReceivedHandler(ReceivedItemsHelper helper);

    public interface IReceivedItemsHelper
    {
        ReadOnlyCollection<ItemInfo> AllItemsReceived { get; }
        event ItemReceivedHandler ItemReceived;
    }

    /// <summary>
    /// There is no queue here: there is no PeekItem or DequeueItem as in the library. ItemReceived
    /// fires once per new item, and handlers must read AllItemsReceived.
    /// </summary>
    public class ReceivedItemsHelper : IReceivedItemsHelper
    {
        readonly List<ItemInfo> items = new();

        internal ReceivedItemsHelper() { }

        public ReadOnlyCollection<ItemInfo> AllItemsReceived { get { lock (items) return items.ToList().AsReadOnly(); } }

        public event ItemReceivedHandler ItemReceived;

        // index: the place of received[0] in the slot's whole list; items already known are skipped
        internal void Receive(int index, List<ItemInfo> received)
        {
            List<ItemInfo> fresh;
            lock (items)
            {
                fresh = received.Skip(items.Count - index).ToList();
                items.AddRange(fresh);
            }
            foreach (var _ in fresh)
                ItemReceived?.Invoke(this);
        }
    }

    public class ConnectionInfoHelper
    {
        readonly ArchipelagoSocketHelper socket;

        internal ConnectionInfoHelper(ArchipelagoSocketHelper socket) => this.socket = socket;

        public int Slot { get; internal set; }
        public int Team { get; internal set; }
        public string Game { get; internal set; }
        public string[] Tags { get; internal set; } = new string[0];

        public void UpdateConnectionOptions(string[] tags)
        {
            Tags = tags;
            _ = socket.Send(new JObject { ["cmd"] = "ConnectUpdate", ["tags"] = new JArray(tags) });
        }
    }

    public class RoomStateHelper
    {
        public string Seed { get; internal set; }
        internal string[] Games = new string[0];
    }

    public class PlayerHelper
    {
        readonly ConnectionInfoHelper connection;
        internal List<PlayerInfo> All = new();

        internal PlayerHelper(ConnectionInfoHelper connection) => this.connection = connection;

        public PlayerInfo ActivePlayer => Get(connection.Slot);

        // Slot 0 (the server) is no player of the room: it gets a PlayerInfo without a name
        internal PlayerInfo Get(int slot) =>
            All.FirstOrDefault(p => p.Slot == slot && p.Team == connection.Team) ?? new PlayerInfo { Team = connection.Team, Slot = slot };
    }
}

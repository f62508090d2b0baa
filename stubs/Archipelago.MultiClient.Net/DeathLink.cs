// Stands in for Archipelago.MultiClient.Net's death link: deaths bounced with the "DeathLink" tag.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Archipelago.MultiClient.Net.BounceFeatures.DeathLink
{
    /// <summary>
    /// Unlike the library's DeathLink, which also carries a Timestamp, this stub keeps only Source
    /// and Cause.
    /// </summary>
    public class DeathLink
    {
        public DeathLink(string sourcePlayer, string cause = null)
        {
            Source = sourcePlayer;
            Cause = cause;
        }

        public string Source { get; }
        public string Cause { get; }
    }

    public static class DeathLinkProvider
    {
        public static DeathLinkService CreateDeathLinkService(this ArchipelagoSession session) => new DeathLinkService(session);
    }

    public class DeathLinkService
    {
        const string Tag = "DeathLink";
        readonly ArchipelagoSession session;

        internal DeathLinkService(ArchipelagoSession session)
        {
            this.session = session;
            session.Socket.PacketReceived += p =>
            {
                if ((string)p["cmd"] == "Bounced" && p["tags"]?.Values<string>().Contains(Tag) == true)
                    OnDeathLinkReceived?.Invoke(new DeathLink((string)p["data"]?["source"], (string)p["data"]?["cause"]));
            };
        }

        public event Action<DeathLink> OnDeathLinkReceived;

        public void EnableDeathLink() => SetTag(true);

        public void DisableDeathLink() => SetTag(false);

        void SetTag(bool on)
        {
            var tags = session.ConnectionInfo.Tags.Where(t => t != Tag);
            session.ConnectionInfo.UpdateConnectionOptions((on ? tags.Concat(new[] { Tag }) : tags).ToArray());
        }

        public void SendDeathLink(DeathLink deathLink) => _ = session.Socket.Send(new JObject
        {
            ["cmd"] = "Bounce", ["tags"] = new JArray(Tag),
            ["data"] = new JObject { ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0, ["source"] = deathLink.Source, ["cause"] = deathLink.Cause }
        });
    }
}

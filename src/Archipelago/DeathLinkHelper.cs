/*
 * A single static death link service exists per session. Start, which runs after a successful
 * login, creates the service, routes incoming deaths to the player kill and applies the death link
 * option. SetDeathLinkState and SendDeathLink use Service, so Start must run first. Stop only
 * clears the reference.
 */
using Archipelago.MultiClient.Net;
using Archipelago.MultiClient.Net.BounceFeatures.DeathLink;

namespace MoonlighterAPMod.Archipelago;

class DeathLinkHelper
{
    // Gets reset per session
    internal static DeathLinkService Service { get; private set; }

    internal static void Start(ArchipelagoSession session)
    {
        Service = session.CreateDeathLinkService();
        Service.OnDeathLinkReceived += OnDeathLinkReceived;
        SetDeathLinkState();
    }

    internal static void SetDeathLinkState()
    {
        if (OptionsHelper.IsDeathLink)
            Service.EnableDeathLink();
        else
            Service.DisableDeathLink();
    }

    internal static void Stop()
    {
        Service = null;
    }

    internal static void OnDeathLinkReceived(DeathLink deathLinkObject)
    {
        Mod.DeathLinkManager.KillPlayer();
    }

    internal static void SendDeathLink(string message = null)
    {
        var deathLink = new DeathLink(ArchipelagoClient.PlayerName, message);
        Service.SendDeathLink(deathLink);
    }
}

using Archipelago.MultiClient.Net;
using Archipelago.MultiClient.Net.BounceFeatures.DeathLink;
using Archipelago.MultiClient.Net.Enums;
using Archipelago.MultiClient.Net.Models;

namespace MoonlighterAPMod.Archipelago;

/// <summary>
/// Meant to be a header-only implementation for connecting to Archipelago
/// </summary>
class ArchipelagoConnector
{
    /// <summary>
    /// Archipelago session. Will persist even after connection is lost.
    /// Check if still connected to the server with
    /// <see cref="IsConnected"/>
    /// </summary>
    internal ArchipelagoSession Session { get; private set; }

    /// <summary>
    /// The server's slot_data
    /// </summary>
    internal Dictionary<string, object> SlotData { get; private set; }

    /// <summary>
    /// Is this currently connected to AP server. Is null-safe;
    /// </summary>
    internal bool IsConnected => Session?.Socket.Connected ?? false;

    /// <summary>
    /// Connect to the Archipelago Server
    /// </summary>
    internal async Task Connect(string hostname, int port, string slotName, string password = "")
    {
        MoonlighterAPMod.APInfo($"Attempting to connect to {hostname}:{port} as {slotName}");
        Session = ArchipelagoSessionFactory.CreateSession(hostname, port);

        try
        {
            await Session.ConnectAsync();
        }
        catch (Exception)
        {
            OnLoginFailure(null); // AP is not connected
            return;
        }

        LoginResult loginResult =
            await Session.LoginAsync("Moonlighter", slotName, ItemsHandlingFlags.AllItems, new System.Version(0, 6, 7),
                password: string.IsNullOrEmpty(password) ? null : password);

        if (!loginResult.Successful)
        {
            OnLoginFailure(loginResult as LoginFailure);
            return;
        }

        OnLoginSuccessful(loginResult as LoginSuccessful);
    }

    internal async Task Disconnect()
    {
        await Session.Socket.DisconnectAsync();
    }

    #region Event Handling

    void OnLoginFailure(LoginFailure failureResult = null)
    {
        string error = failureResult == null
            ? "Connection timed out."
            : string.Join(", ", failureResult.Errors);
        error = $"Connection failed: {error}";
        
        MoonlighterAPMod.APError(error);
        MoonlighterAPMod.connectionUI.OnError(error);

        Session = null;
    }

    void OnLoginSuccessful(LoginSuccessful successResult)
    {
        string message = $"Connected to slot {successResult.Slot} for team {successResult.Team}!";
        MoonlighterAPMod.APInfo(message);
        SlotData = successResult.SlotData;
        MoonlighterAPMod.connectionUI.OnSuccess(message);
        
        DeathLinkHelper.Start(Session);
    }

    #endregion

    internal void SetDeathLink(bool deathLink)
    {
        Session.ConnectionInfo.UpdateConnectionOptions(deathLink ? new string[] { "DeathLink" } : Array.Empty<string>());
    }
}

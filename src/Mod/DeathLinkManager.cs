/*
 * Death Link kills are not carried out; a warning is only logged.
 */
namespace MoonlighterAPMod.Mod;

class DeathLinkManager {
  internal static void KillPlayer() {
    MoonlighterAPMod.APWarning("Death Link received, but Death Link is disabled.");
  }
}

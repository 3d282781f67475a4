/*
 * Disables saving on the world's player profile, then ends the process at once.
 */
using System.Diagnostics;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;


namespace Game.Utils.Extensions
{
  public static class WorldExtension
  {
    public static void KillApp(this World world)
    {
      world.GetPlayerProfile().DisableSave();
      // Nothing after this runs, so saving must be disabled first.
      Process.GetCurrentProcess().Kill();
    }
  }
}

using Game;
using Game.Components.Utils;

namespace UserInterface.Utilities
{
    public static class HUDTrackerUtils
    {
        /// <summary>
        /// The main world's HUD tracker (its audio tracker where the game runs one); null when no
        /// tracker runs in it.
        /// </summary>
        public static HUDTrackerComponent Tracker
        {
            get { return GameDll.World?.GetGlobalComponent<HUDTrackerComponent>(); }
        }
    }
}

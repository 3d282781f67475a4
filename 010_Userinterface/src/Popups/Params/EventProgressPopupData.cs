/*
 * Carries the before-and-after score, XP, XP cap and level for one event, so a progress popup can
 * show what changed.
 */
using Game.Components.Gameplay.MiniGames.Events;

namespace UserInterface.Popups.Params
{
    class EventProgressPopupData
    {
        public EventComponent currentEvent;
        public int oldScore;
        public int newScore;
        public int oldXp;
        public int newXp;
        public int oldMaxXp;
        public int newMaxXp;
        public int oldLevel;
        public int newLevel;
    }
}

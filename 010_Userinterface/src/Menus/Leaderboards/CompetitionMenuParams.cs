/*
 * Plain holder passing an event component and a refresh flag, false by default.
 */
using Game.Components.Gameplay.MiniGames.Events;
namespace UserInterface.Menus.Leaderboards
{
    public class CompetitionMenuParams
    {
        public EventComponent currentEvent;
        public bool forceRefresh = false;
    }
}

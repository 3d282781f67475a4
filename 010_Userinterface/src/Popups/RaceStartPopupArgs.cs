/*
 * Wraps the racing mode rules that PopupRaceStart reads in Show to choose its caption.
 */
using Game.Components.Gameplay.MiniGames.racing;

namespace UserInterface.Popups
{
	public class RaceStartPopupArgs
	{
		public RacingModeRules racingModeRules;

        public RaceStartPopupArgs(RacingModeRules racingModeRules)
        {
			this.racingModeRules = racingModeRules;
		}
	}
}

/*
 * Holds the campaign, chapter, race, racing progression and menu interactions as public fields, so
 * they can be passed along together.
 */
using Game.Data;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils;
using Ixtarex.Engine.UI.Data;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Bridges;

namespace UserInterface.Popups.Race
{
	public class CareerRaceDetailPopupArgs
	{
		public RaceCampaign campaign;
		public RaceChapter chapter;
		public Game.Data.Race race;
		public RacingProgression racingProgress;
		public MenuInteractions interactions;
	}
}

/*
 * Carries the data the car-unlock popup is opened with: the car, the menu interactions, and the
 * arguments for the race career menu and for the trials race selection menu.
 */
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Animation;

using Game.Data.Cars;
using Game.Motion;
using Game.Engine;

using UserInterface.Menus;

namespace UserInterface.Popups.CarUnlock
{
	public class PopupCarUnlockData
	{
		public RaceCareerMenuArgs raceCareerMenuArgs;
		public Menus.Racing.TrialsMenu.TrialsRaceSelectionMenuArg trialsRaceSelectionMenuArg;
		public Car carData;
		public UserInterface.Bridges.MenuInteractions Interactions;
	}
}

/*
 * Groups the racing progression, its config, the current race and campaign, customization
 * arguments and menu interactions as public fields set by the caller, with no defaults or checks.
 */
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using UserInterface.Bridges;
using UserInterface.Menus.CarCenter;

namespace UserInterface.Menus.CareerMenu
{
    public class CareerCarSelectionViewArgs
    {
        public RacingProgression racingProgression;
        public RacingProgression.RacingConfig racingConfig;
        public Race currentRace;
        public RaceCampaign currentCampaign;
        public CustomizationArgs customizationArg;
        public MenuInteractions interactions;
    }
}

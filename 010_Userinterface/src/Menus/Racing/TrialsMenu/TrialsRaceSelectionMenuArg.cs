/*
 * Holds what the trials race selection menu receives: a campaign, a race index (-1 by default) and
 * car info.
 */
using Game.Components.PlayerProfile;
using static Game.Components.PlayerProfile.PlayerProgressionComponent;
using Game.Data;

namespace UserInterface.Menus.Racing.TrialsMenu {
    public class TrialsRaceSelectionMenuArg {
        public RaceCampaign RaceCampaign;
        public int RaceIndex = -1;
        public ICarInfo CarInfo;
    }
}

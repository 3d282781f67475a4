/*
 * Plain data handed to the car upgrade popup, which pairs a car's current stats with its upgraded
 * stats together with the token and menu context; IsEvent defaults to false.
 */
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.TokenTables;
using UserInterface.Bridges;
using UserInterface.Utilities;

namespace UserInterface.Popups.CarUpgrade
{
    public class CarUpgradePopupArgs
    {
        public ITokenTableEntry Token;
        public PlayerProgressionComponent.ICarInfo CarInfo;
        public ICarStats CarStats;
        public ICarStats NewCarStats;
        public int Index;
        public MenuInteractions Interaction;
        public bool IsEvent = false;
    }
}

/*
 * A plain data holder with no logic, grouping a car's ID, progression info, customization
 * arguments and an orbit camera behavior.
 */
using Game.Components.Gameplay;
using Game.Components.PlayerProfile;

namespace UserInterface.Menus.CarCenter
{
    public class CarUpgradeViewArgs
    {
        public string CarID;
        public PlayerProgressionComponent.ICarInfo CarInfo;
        public CustomizationArgs CustomizationArg;
        public OrbitCameraBehavior orbitCamBehavor;
    }
}

/*
 * Bundles a car info reference with a make id that starts as an empty string, not null.
 */
using Game.Components.PlayerProfile;
using System;

namespace UserInterface.Menus.CarCenter
{
    public class ResearchProjectDetailArgs
    {
        public PlayerProgressionComponent.ICarInfo CarInfo;
        public String MakeId = String.Empty;
    }
}

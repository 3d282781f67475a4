/*
 * Two field-only classes carry car upgrade popup data: CarUpArgs holds the input settings, and
 * CarUpClosingArgs holds the result flags, mode and car.
 */
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Engine;
using System;
using Game.Data;
using static UserInterface.Popups.CarUpgrade.CarRankOrTierUpPopup;

namespace UserInterface.Popups.CarUpgrade
{
    public class CarUpClosingArgs
    {
        public bool ConfirmedUpgrade;
        public bool IsUnlock;
        public bool WasClose;
        public bool IsRedirect;
        public CarUpMode Mode;
        public Car CarData;
    }
	
    public class CarUpArgs
    {
        public PlayerProgressionComponent.ICarInfo CarInfo;
        public CarUpMode Mode;
        public bool IsRedirect = false;
        public Bridges.MenuInteractions MenuInteractions;
        public int Index;
    }
}

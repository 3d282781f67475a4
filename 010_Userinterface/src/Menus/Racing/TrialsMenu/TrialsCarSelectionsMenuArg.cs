/*
 * Carries the chosen car class to the trials car selection menu.
 */
using Game.Data.Cars;

namespace UserInterface.Menus.Racing.TrialsMenu
{
    public class TrialsCarSelectionsMenuArg
    {
        public CarClass CarClass;

        public string ClaimableChapterId = string.Empty;
    }
}

/*
 * Holds the level-up popup's data: previous level, new level, and a car make defaulting to null.
 */
namespace UserInterface.Popups
{
    using Game.Data.Cars;

    public class PopupLevelUpArgs
    {
        public int OldLevel;
        public int Level;

        public CarMake CarMake = null;
    }
}

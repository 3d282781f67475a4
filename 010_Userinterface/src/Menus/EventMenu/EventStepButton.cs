/*
 * Declares an empty event step button class with only a parameterless constructor.
 */
using Game.Utils.TokenTables;


namespace UserInterface.Menus.EventMenu
{
    public class EventStepButton
    {
        public EventStepButton()
        {
        }
    }
}

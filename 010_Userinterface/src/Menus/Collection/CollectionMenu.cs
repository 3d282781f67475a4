/*
 * Declares a menu type deriving from MenuBase with only an empty constructor.
 */
using UserInterface.Controls;

namespace UserInterface.Menus.Collection
{
    public class CollectionMenu : MenuBase
    {
        public CollectionMenu()
        {
        }
    }
}


/*
 * Holds a tab choice and a clan flag; both start at their default values.
 */
namespace UserInterface.Menus.Social
{
    public class FriendsMenuArgs
    {
        internal FriendsMenu.Tab selectTab;

        internal bool isForClan = false;

        public FriendsMenuArgs()
        {
        }
    }
}

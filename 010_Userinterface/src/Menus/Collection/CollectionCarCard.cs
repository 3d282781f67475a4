/*
 * Declares an empty sprite subclass with a constructor that does nothing and no members of its
 * own.
 */
using Game.Utils.TokenTables;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components.PlayerProfile;

namespace UserInterface.Menus.Collection
{
    public class CollectionCarCard : Sprite
    {
        public CollectionCarCard()
        {
        }
    }
}

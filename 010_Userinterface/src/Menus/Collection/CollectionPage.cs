/*
 * Declares a Control subclass whose constructor is empty; it adds no fields, methods or behaviour
 * beyond what Control already provides.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.PlayerProfile;

namespace UserInterface.Menus.Collection
{
    public class CollectionPage : Control
    {
        public CollectionPage()
        {
        }
    }
}

/*
 * Abstract menu type that adds no members of its own beyond MenuBase and IFastAccess.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls;
using Ixtarex.Aspects;

namespace UserInterface.Menus.HUD
{
    internal abstract class HUDBase : MenuBase, IFastAccess
    {
        protected HUDBase()
        {
        }
    }
}

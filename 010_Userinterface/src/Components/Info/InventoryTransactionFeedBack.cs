/*
 * An empty Sprite subclass with no fields or behaviour of its own; its constructor adds nothing,
 * so a new instance is a bare Sprite with nothing drawn.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Components.Info
{
    internal class InventoryTransactionFeedBack : Sprite
    {

        public InventoryTransactionFeedBack()
        {
        }
    }
}

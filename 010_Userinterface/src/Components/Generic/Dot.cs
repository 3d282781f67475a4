/*
 * A single page-indicator dot whose layout comes from a UI asset; SetIsOn switches it on or off by
 * showing or hiding the On bitmap.
 */
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Components.Generic
{
    [UIDesigner]
    [UIAsset("Menus/UITemplates/whats_new/dot.ui")]
    public class Dot : ContainerControl
    {
        private BitmapBase On;

        private BitmapBase Off;

        /// <summary>
        /// Only On's visibility changes and Off is left untouched, so turning the dot off just
        /// leaves whatever Off shows.
        /// </summary>
        public void SetIsOn(bool value)
        {
            On.Visible = value;
        }

        /// <summary>
        /// Events binding here
        /// </summary>
        private void InitializeEvents()
        {
        }
    }
}

/*
 * A button that shows an action's image scaled to a fixed width inside an invisible 105 by 150
 * box, with a text label pinned to the box's bottom centre. The constructor builds the children
 * once, and setting Data stores the action and reloads the image through RefreshData and
 * ScaleImage.
 */
using Game.Components.Gameplay.Utils;
using Game.Data;
using Ixtarex.Engine.UI.Controls;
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
using UserInterface.Widgets;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Layout;
using static Game.Components.Gameplay.Utils.InteractableComponent;

namespace UserInterface.Components.Generic
{
    internal class ActionDisplayer : ButtonBase
    {
        /// <summary>
        /// Written only by the Data setter; RefreshData reads data.Image, so calling it before Data
        /// is set throws a NullReferenceException.
        /// </summary>
        private IAction data;

        public Sprite bounds;
        public BitmapBase mc_image;
        public TextASlashB tf_label;

        public IAction Data
        {
            set
            {
                data = value;
                RefreshData();
            }
        }

        public ActionDisplayer()
        {
            ElementsSetup();
        }

        private void ElementsSetup()
        {
            bounds = new Sprite();
            // The filled rectangle is hidden but still gives the box its size, which the label and
            // image use for centring.
            bounds.Graphics.BeginFill(0);
            bounds.Graphics.DrawRect(0, 0, 105, 150);
            bounds.Graphics.EndFill();
            bounds.Visible = false;
            AddChild(bounds);

            mc_image = new BitmapBase();
            AddChild(mc_image);

            tf_label = new TextASlashB(120, 60, 20, "rajdhani_semibold", 50, TextFormatAlign.Center, TextFormatVAlign.Bottom);
            AddChild(tf_label);
            tf_label.X = bounds.X + bounds.Width * 0.5f - tf_label.Width * 0.5f;
            // Centres the label horizontally in the box and aligns its bottom edge with the box's
            // bottom.
            tf_label.Y = bounds.Y + bounds.Height - tf_label.Height;
        }

        public void RefreshData()
        {
            mc_image.Img = data.Image;
            ScaleImage();
        }

        public void ScaleImage()
        {
            mc_image.Width = 105;
            // Setting Width changed ScaleX, and copying it to ScaleY keeps the aspect ratio: a
            // 210-wide image gets ScaleX 0.5, so ScaleY is also 0.5.
            mc_image.ScaleY = mc_image.ScaleX;
            // The image is now exactly as wide as the box, so this centring leaves X at bounds.X.
            mc_image.X = bounds.X + bounds.Width * 0.5f - mc_image.Width * 0.5f;
        }
    }
}

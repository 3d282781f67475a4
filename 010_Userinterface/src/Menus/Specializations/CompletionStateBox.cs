/*
 * Draws a fixed 165 by 85 completion panel: a half-transparent black rectangle, a panel bitmap
 * stretched over it, a large centered progress count near the top and a smaller centered label
 * pinned to the bottom edge. Nothing is built until the box is added to the stage.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using UserInterface.Assets;
using UserInterface.Controls;

namespace UserInterface.Menus.Specializations
{
    class CompletionStateBox : Sprite
    {
        private Sprite bounds;
        private TextBase _progress;
        private TextBase _label;
        private BitmapBase _bg;
        /// <summary>
        /// Building waits for AddedToStage, so every field stays null until the box is on stage.
        /// </summary>
        public CompletionStateBox() => AddedToStage += Init;

        private void Init(object sender, EventArgs e)
        {
            // bounds is both the dim backdrop and the size reference that the bitmap and both text
            // fields copy their width from.
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0x000000);
            bounds.Graphics.DrawRect(0, 0, 165, 85);
            bounds.Graphics.EndFill();
            bounds.Alpha = 0.5f;
            AddChild(bounds);

            _bg = new BitmapBase();
            _bg.Img = common.panel_bg;
            // Stretched to the backdrop's exact size, and drawn above it because it is added after
            // bounds.
            _bg.Width = bounds.Width;
            _bg.Height = bounds.Height;
            AddChild(_bg);

            _progress = new TextBase();
            _progress.Name = "_progress";
            _progress.Width = bounds.Width;
            _progress.FontName = "rajdhani_semibold";
            _progress.TextColor = 0x000000;
            _progress.Align = TextFormatAlign.Center;
            _progress.Text = "0/10";
            _progress.FontSize = 35;
            AddChild(_progress);

            _label = new TextBase();
            _label.Name = "_label";
            _label.Width = bounds.Width;
            _label.TextColor = 0x000000;
            _label.FontName = "rajdhani_semibold";
            _label.Align = TextFormatAlign.Center;
            _label.Text = "COMPLETED";
            _label.FontSize = 20;
            AddChild(_label);

            AlignAssets();

        }

        /// <summary>
        /// Must run after both text fields have their font size set, since the label's TextHeight
        /// depends on it; with bounds at Y 0 and height 85, a label 25 high lands at Y 60, its
        /// bottom on the box's bottom edge.
        /// </summary>
        private void AlignAssets()
        {
            _progress.Y = 5;
            _label.Y = bounds.Y + bounds.Height - _label.TextHeight;
        }
    }
}

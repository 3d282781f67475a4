/*
 * Builds a fixed 250 by 140 hint panel from a stretched, 60% opaque background image with the
 * given description laid over it. The description is white, multiline and centered both ways, and
 * sits inside a 10-pixel margin.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls;

namespace UserInterface.Menus.Social.GooglePlays
{
    class HintBox : Control
    {
        private const float _width = 250;
        private const float _height = 140;

        private TextBase _decription;

        public HintBox(string decription)
        {
            // The panel size comes only from these constants, so the background and text sizes
            // below both follow from them.
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            BitmapBase _background = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.hintbox, false, 50f, 50f);
            _background.Width = AnchorBounds.Width;
            _background.Height = AnchorBounds.Height;
            _background.Alpha = 0.6f;
            AddChild(_background);

            _decription = new TextBase();
            // Subtracting 20 and offsetting X and Y by 10 leaves a 10-pixel margin on every side,
            // so the text box is 230 by 120.
            _decription.Width = _background.Width - 20;
            _decription.Height = _background.Height - 20;
            _decription.FontSize = 30;
            _decription.FontName = "rajdhani_semibold";
            _decription.TextColor = 0xFFFFFF;
            _decription.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _decription.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _decription.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
            _decription.MouseEnabled = false;
            _decription.X = AnchorBounds.X + 10;
            _decription.Y = AnchorBounds.Y + 10;
            _decription.Multiline = true;
            _decription.Text = decription;
            AddChild(_decription);
        }
    }
}

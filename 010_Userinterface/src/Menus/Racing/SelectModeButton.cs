/*
 * Draws a green nine-slice button of the given width and a fixed 250 height, showing a label line
 * above a progress line. The constructor stores the bounds and label before calling Init, because
 * Init sizes and centres every child from AnchorBounds. SetContent afterwards resets the progress
 * text and replaces the label only when a non-empty one is given.
 */
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;

namespace UserInterface.Menus.Racing
{
    public class SelectModeButton : ContainerControl
    {
        private NineSliceSprite _bg;
        private string _label;
        private TextBase _labelText;
        private TextBase _progress;

        public SelectModeButton(float width, string label = "")
        {
            // Must be set before Init, which reads this width and height for the background and
            // both text fields.
            AnchorBounds = new Rectangle(0, 0, width, 250);
            _label = label;
            Init();
        }

        public void SetContent(object whatev, string label = "")
        {
            // Progress is always set to "0/20"; the first argument is not read.
            _progress.Text = "0" + "/" + "20";
            // An empty label keeps the text already shown.
            if (label != "")
            {
                _labelText.Text = label;
            }
        }

        private void Init()
        {
            _bg = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_green, AnchorBounds.Width, AnchorBounds.Height, 0, 26f, 0, 26f);
            AddChild(_bg);

            _labelText = new TextBase();
            _labelText.FontName = "rajdhani_semibold";
            _labelText.TextColor = 0x3A3532;
            _labelText.Align = TextFormatAlign.Center;
            _labelText.Name = "Label";
            _labelText.VAlign = TextFormatVAlign.Center;
            _labelText.FontSize = 65;
            _labelText.Width = AnchorBounds.Width;
            _labelText.Height = 75;
            _labelText.AntiSpillType = AntiSpillType.None;
            _labelText.HtmlText = _label;
            AddChild(_labelText);
            // Centres the label vertically, then lifts it 45: with TextHeight 60, Y = 125 - 30 -
            // 45 = 50.
            _labelText.Y = (AnchorBounds.Height * 0.5f) - (_labelText.TextHeight * 0.5f) - 45;

            _progress = new TextBase();
            _progress.FontName = "rajdhani_semibold";
            _progress.TextColor = 0x3A3532;
            _progress.Name = "_progress";
            _progress.VAlign = TextFormatVAlign.Center;
            _progress.Align = TextFormatAlign.Center;
            _progress.FontSize = 65;
            _progress.Width = AnchorBounds.Width;
            _progress.Height = 75;
            _progress.AntiSpillType = AntiSpillType.None;
            AddChild(_progress);
            // Centred without an offset, so it sits 45 below the label: with TextHeight 60, Y =
            // 125 - 30 = 95.
            _progress.Y = (AnchorBounds.Height * 0.5f) - (_progress.TextHeight * 0.5f);
            _progress.Text = "0/20";
        }
    }
}

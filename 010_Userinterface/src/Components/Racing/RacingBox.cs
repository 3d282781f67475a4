/*
 * Draws a fixed-size nine-slice background with a centred text label on top, for racing HUD boxes.
 * The constructor only stores its sizes, fonts, colour and margin. Init builds the background and
 * label when the control is added to stage. Label and SetTextColor both use the label created
 * there, so they must only be called after the control is on stage. Label text is set as HTML with
 * a stylesheet of two classes. "racingBox" uses the main font, and "racingBox2" uses the second
 * font at fontSize2, so one label can mix both looks.
 */
#region

using UserInterface.Controls;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using EventArgs = System.EventArgs;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;

#endregion

namespace UserInterface.Components.Racing {
    public class RacingBox : ContainerControl {
        private NineSliceSprite _bg;
        private TextBase _racingBoxLabel;
        private float _textMargin = 17.5f;
        private float _width;
        private float _height;
        private string _bg_path;
        private int _fontSize;
        private int _fontSize2;
        private uint _textColor;
        private string _fontName;
        private string _fontName2;
        private TextFormatAlign _align;

        /// <summary>
        /// The backing value starts empty. The setter also pushes it straight into the label's
        /// HtmlText, so tags in the value are parsed.
        /// </summary>
        private string _label = "";

        public string Label {
            get => _label;
            set {
                _label = value;
                _racingBoxLabel.HtmlText = _label;
            }
        }

        /// <summary>
        /// Width and height set the box's anchor bounds. textMargin is the total horizontal space
        /// taken from the label and split evenly between its left and right sides.
        /// </summary>
        public RacingBox(float width, float height, string bg_path, int fontSize, uint textColor,
            string fontName = "rajdhani_semibold", string fontName2 = "rajdhani_semibold", int fontSize2 = 10,
            TextFormatAlign align = TextFormatAlign.Center, float textMargin = 35) {
            _width = width;
            _height = height;
            _bg_path = bg_path;
            _fontSize = fontSize;
            _textColor = textColor;
            _fontSize2 = fontSize2;
            _fontName = fontName;
            _fontName2 = fontName2;
            _align = align;
            _textMargin = textMargin;
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e) {
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            // The path is resolved under the menu PNG folder, and the sprite is sized to the full
            // anchor bounds.
            _bg = new NineSliceSprite("Menus/assets/png/" + _bg_path, AnchorBounds.Width, AnchorBounds.Height, 0, 90,
                0, 40);
            AddChild(_bg);

            var border_stylesheet = new StyleSheet();
            border_stylesheet.SetStyle("racingBox", new TextFormat {FontName = _fontName, Color = _textColor});
            // Only the second style sets a font size. Text in the first style uses the label's own
            // FontSize.
            border_stylesheet.SetStyle("racingBox2",
                new TextFormat {FontName = _fontName2, Color = _textColor, FontSize = _fontSize2});
            _racingBoxLabel = new TextBase();
            _racingBoxLabel.StyleSheet = border_stylesheet;
            _racingBoxLabel.Name = "_racingBoxLabel";

            _racingBoxLabel.FontSize = _fontSize;
            _racingBoxLabel.FontName = _fontName;
            // Width and X together centre the label inside the box. For example, a 300-wide box
            // with margin 35 gives a label 265 wide at X = 17.5.
            _racingBoxLabel.Width = AnchorBounds.Width - _textMargin;
            _racingBoxLabel.Height = AnchorBounds.Height;
            _racingBoxLabel.AntiSpillType = AntiSpillType.None;
            _racingBoxLabel.TextColor = _textColor;
            _racingBoxLabel.Align = _align;
            _racingBoxLabel.Align = TextFormatAlign.Center;
            _racingBoxLabel.VAlign = TextFormatVAlign.Middle;
            _racingBoxLabel.MouseEnabled = false;
            _racingBoxLabel.X = _textMargin / 2;
            AddChild(_racingBoxLabel);
        }

        /// <summary>
        /// This overrides the label's base colour only. Both stylesheet styles keep the colour
        /// given at construction.
        /// </summary>
        public void SetTextColor(uint color) {
            _racingBoxLabel.TextColor = color;
        }
    }
}

/*
 * Shows a race position box: a translucent nine-slice background with a right- and bottom-aligned
 * HTML label giving the localized position title above the current and total position. The
 * constructor only stores the size, and all children are built in Init, which is hooked to
 * AddedToStage. The Label, TotalPos and CurrentPos setters write to _posLabel, so they must not
 * run before the control is on stage. TotalPos and CurrentPos rebuild the whole markup through
 * RefreshText, while Label replaces it with raw HTML, so whichever setter runs last decides the
 * text.
 */
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using System;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Controls;
using Ixtarex.Aspects;

namespace UserInterface.Components.Racing
{
    [FastAccess(SetFast = true, GetFast = true, FieldDefaultScope = FastScope.Level, MethodDefaultScope = FastScope.Level)]
    public class PosBox : Ixtarex.Engine.UI.Controls.ContainerControl
    {
        private NineSliceSprite _bg;
        private TextBase _posLabel;
        private String _label = "";
        private int _totalPos = 0;
        private int _currentPos = 0;
        private float _textMargin = 15;
        private float _width;
        private float _height;
        /// <summary>
        /// Replaces the label's HTML entirely; a later TotalPos or CurrentPos assignment overwrites
        /// it again.
        /// </summary>
        public String Label
        {
            get { return _label; }
            set
            {
                _label = value;
                _posLabel.HtmlText = _label;
            }
        }
        public int TotalPos {
            get { return _totalPos; }
            set
            {
                _totalPos = value;
                RefreshText();
            }
        }
        public int CurrentPos
        {
            get { return _currentPos; }
            set
            {
                _currentPos = value;
                RefreshText();
            }
        }

        public PosBox(float width, float height) : base()
        {
            _width = width;
            _height = height;
            AddedToStage += Init;
        }

        /// <summary>
        /// The class names in this markup must match the styles registered in Init. For example,
        /// CurrentPos 3 and TotalPos 8 give the title line, then 3 in the 50-point style followed
        /// by /8 in the 45-point style.
        /// </summary>
        private void RefreshText()
        {
            _posLabel.HtmlText = "<span class='lap_color'>" + "menu.POSITION".LocString(false) + "</span><br/><span class='current_lap'>" + _currentPos + "</span><span class='max_lap'>/" + _totalPos + "</span> ";
        }

        private void Init(object sender, EventArgs e)
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);
            _bg = new NineSliceSprite("Menus/assets/png/" + speed_control.position_bg, AnchorBounds.Width, AnchorBounds.Height, 0, 90, 0, 40)
            { Alpha = 0.9f };
            AddChild(_bg);

            StyleSheet style = new StyleSheet();
            TextFormat textFormat;

            textFormat = new TextFormat();
            textFormat.FontName = "rajdhani_semibold";
            style.SetStyle("lap_color", textFormat);

            textFormat = new TextFormat();
            textFormat.FontSize = 50;
            style.SetStyle("current_lap", textFormat);

            textFormat = new TextFormat();
            textFormat.FontSize = 45;
            style.SetStyle("max_lap", textFormat);

            _posLabel = new TextBase();
            _posLabel.StyleSheet = style;
            _posLabel.Name = "_lapLabel";
            _posLabel.FontSize = 40;
            _posLabel.FontName = "rajdhani_semibold";
            // The label is shifted right by the margin and narrowed by the same amount, so its
            // right edge meets the box's right edge.
            _posLabel.Width = AnchorBounds.Width - _textMargin;
            _posLabel.Height = AnchorBounds.Height;
            _posLabel.TextColor = 0xEAECF6;
            _posLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
            _posLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            _posLabel.MouseEnabled = false;
            _posLabel.X = _textMargin;

            AddChild(_posLabel);
        }
    }
}

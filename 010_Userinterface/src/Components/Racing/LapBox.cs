/*
 * Shows a lap counter as styled HTML text over a stretchable background panel. The constructor
 * only stores the size, and the background and text field are built when the control is added to
 * the stage. TotalLap and CurrentLap each store their value and rebuild the whole counter from
 * both. Label instead replaces that text with its own HTML until the next lap change.
 */
using System;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;

namespace UserInterface.Components.Racing
{
    public class LapBox : ContainerControl
    {
        private NineSliceSprite _bg;
        private string _label = "";
        private int _totalLap = 0;
        private int _currentLap = 0;
        TextBase _lapLabel;
        private float _textMargin = 35;
        private float _width;
        private float _height;

        public LapBox(float width, float height)
        {
            this._width = width;
            this._height = height;

            // Until this event fires _lapLabel is null, so Label, TotalLap and CurrentLap can be
            // set only after the control is on stage.
            this.AddedToStage += Init;
        }

        private void RefreshText(){
            // With _currentLap 2 and _totalLap 5, this renders the localized laps word followed by
            // 2/5, with each part in its own styled span.
            _lapLabel.HtmlText = "<span class='lap_color'>" + "menu.LAPS".LocString() + "</span> <span class='current_lap'>" + _currentLap + "</span><span class='max_lap'>/" + _totalLap + "</span> ";
        }

        private void Init(object sender, EventArgs e)
        {
            // set anchor bounds
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            //bg
            _bg = new NineSliceSprite("./Menus/assets/png/" + speed_control.bg_info, AnchorBounds.Width, AnchorBounds.Height, 0, 90, 0, 40);
            AddChild(_bg);

            //label

            StyleSheet _styleSheet;
            TextFormat _textStyle;
            _styleSheet = new StyleSheet();
            _textStyle = new TextFormat();
            _textStyle.FontName = "Raleway_SemiBoldItalic";
            // The style names match the span classes written by RefreshText, giving the word, the
            // current lap (size 50) and the total (size 45) separate formats.
            _styleSheet.SetStyle("lap_color", _textStyle);

            _textStyle = new TextFormat();
            _textStyle.FontSize = 50;
            _styleSheet.SetStyle("current_lap", _textStyle);
            
            _textStyle = new TextFormat();
            _textStyle.FontSize = 45;
            _styleSheet.SetStyle("max_lap", _textStyle);

            _lapLabel = new TextBase();
            _lapLabel.StyleSheet = _styleSheet;
            _lapLabel.Name = "_lapLabel";
            
            _lapLabel.FontSize = 40;
            _lapLabel.FontName = "rajdhani_semibold";

            // The text starts 35 units in from the left and is narrowed by the same 35, so its
            // right edge stays at the panel's edge.
            _lapLabel.Width = AnchorBounds.Width - _textMargin;
            _lapLabel.Height = AnchorBounds.Height;

            _lapLabel.TextColor = 0xb8f1ff;
            _lapLabel.Align = TextFormatAlign.LEFT;
            _lapLabel.VAlign = TextFormatVAlign.MIDDLE;

            _lapLabel.MouseEnabled = false;

            _lapLabel.X = _textMargin;

            AddChild(_lapLabel);    
        }

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                _lapLabel.HtmlText = _label;
            }
        }

        public int TotalLap
        {
            get { return _totalLap; }
            set
            {
                _totalLap = value;
                RefreshText();
            }
        }

        public int CurrentLap
        {
            get { return _currentLap; }
            set
            {
                _currentLap = value;
                RefreshText();
            }
        }
    }
}

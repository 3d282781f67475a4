/*
 * A fixed 800 by 186 row that shows a label and a time side by side on a black rectangle. Its
 * children are built only when AddedToStage fires, so EntryName and TimeValue must not be set
 * before that, because their setters write to text fields that don't exist yet. Each setter stores
 * the string, updates the shown text and runs the layout again, so the time always follows the
 * label's measured width.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;

using Color = Ixtarex.Engine.Color32;

namespace UserInterface.Popups.RaceEndPopup
{
    public class RaceEndTimeEntry : ContainerControl
    {
        RectangleSprite _bg;
        TextBase _entryName;
        TextBase _time;

        /// <summary>
        /// Writing these public fields directly changes neither the shown text nor the layout; only
        /// the properties do.
        /// </summary>
        public string _entryNameLabel;
        public string _timeValue;

        public string EntryName
        {
            get{return _entryNameLabel;}
            set{
                _entryNameLabel = value;
                _entryName.Text = value;
                AlignAssets();
                }
        }
         public string TimeValue
        {
            get{return _timeValue;}
            set{
                _timeValue = value;
                _time.Text = value;
                AlignAssets();
                }
        }

        public RaceEndTimeEntry()
        {
            AddedToStage += Init;
        }

        void Init(object sender, System.EventArgs e)
        {
            // Both texts are as wide as these bounds, and the background rectangle covers them.
            AnchorBounds = new Rectangle(0, 0, 800, 186);
            _bg = new RectangleSprite(AnchorBounds, Color.Black, Color.Black);
            AddChild(_bg);
            _entryName = new TextBase();
            _entryName.Name = "_entryName";
            _entryName.FontSize = 75;
            _entryName.Width = AnchorBounds.Width;
            _entryName.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _entryName.TextColor = 0xF3AD15;
            _entryName.Align = default(TextFormatAlign);
            _entryName.MouseEnabled = false;
            AddChild(_entryName);
            // Placeholder label and time stay on screen until the properties are set.
            _entryName.Text = "YOUR TIME :";

            _time = new TextBase();
            _time.Name = "_time";
            _time.FontSize = 65;
            _time.Width = AnchorBounds.Width;
            _time.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _time.TextColor = 0xF3AD15;
            _time.Align = default(TextFormatAlign);
            _time.MouseEnabled = false;
            _time.Text = "1:17:45";
            AddChild(_time);

            AlignAssets();

        }

        /// <summary>
        /// The label is inset 35 and both texts are centred vertically on the background. The time
        /// starts 25 past the label's text width, e.g. a 300-wide label puts the time at X 360.
        /// </summary>
        void AlignAssets()
        {
            _entryName.X = 35;
            _entryName.Y = _bg.Height * .5f - _entryName.TextHeight * .5f;
            _time.X = _entryName.X + _entryName.TextWidth + 25;
            _time.Y = _bg.Height * .5f - _time.TextHeight * .5f;
        }


    }
}

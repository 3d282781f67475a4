/*
 * A fixed-size panel that shows the selected race's number, a requirement message and a bronze cup
 * image, with a START RACE button at the bottom. The constructor stores the size and builds every
 * child once in Init. SetContent then fills the texts and decides whether the button shows. The
 * button and the last race passed in are exposed as read-only properties.
 */
using Game.Data;

using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;

using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;

using UserInterface.Controls;
using UserInterface.Utilities;

using UserInterface.Assets;

using Ixtarex.Aspects;

namespace UserInterface.Menus.Racing.TrialsMenu.Component
{
    public class RaceInfoPanel : ContainerControl
    {
        #region PRIVATE MEMBERS
        TextBase _raceNumber;
        TextBase _raceRequirement;
        BitmapBase _raceImage;
        ContainerControl _trophyContainers;
        Widgets.FancyButton _startRaceButton;
        /// <summary>
        /// Set only by SetContent, so it stays null until the first call.
        /// </summary>
        Race _data;

        /// <summary>
        /// Stored before Init runs, because Init reads them to build AnchorBounds.
        /// </summary>
        float _width;
        float _height;
        #endregion

        #region PUBLIC MEMBERS
        public Widgets.FancyButton StartRaceButton { get => _startRaceButton; }
        public Race Data { get => _data; }
        #endregion

        #region CONSTRUCTOR
        public RaceInfoPanel(float width, float height)
        {
            _width = width;
            _height = height;
            Init();
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// A null reason means the race may be started: the requirement text is cleared and the
        /// button shown. Any other reason is displayed and the button hidden. For example, index 4
        /// with reason null shows "4", an empty line and the button.
        /// </summary>
        public void SetContent(Race data, int index, string reason)
        {
            _data = data;
            _raceNumber.Text = index.ToString();
            _raceRequirement.Text = reason != null ? reason : "";
            _startRaceButton.Visible = reason == null;
        }
        #endregion

        #region PRIVATE METHODS
        private void Init()
        {
            // Set first because every child below takes its width or position from these bounds.
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            _raceNumber = new TextBase();
            _raceNumber.Name = "_raceNumber";
            _raceNumber.FontName = "rajdhani_semibold";
            _raceNumber.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.LEFT;
            _raceNumber.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            _raceNumber.FontSize = 30;
            _raceNumber.Height = 40;
            _raceNumber.TextColor = 0xFFFFFFu;
            _raceNumber.Width = AnchorBounds.Width;
            _raceNumber.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _raceNumber.Text = "";
            _raceNumber.Y = 10;
            AddChild(_raceNumber);

            _raceRequirement = new TextBase();
            _raceRequirement.Name = "_raceRequirement";
            _raceRequirement.FontName = "rajdhani_semibold";
            _raceRequirement.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.LEFT;
            _raceRequirement.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            _raceRequirement.FontSize = 30;
            _raceRequirement.Height = 40;
            _raceRequirement.TextColor = 0xFFFFFFu;
            _raceRequirement.Width = AnchorBounds.Width;
            _raceRequirement.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _raceRequirement.Text = "";
            // Stacks the requirement directly under the number, at Y = 10 + 40 = 50.
            _raceRequirement.Y = _raceNumber.Y + _raceNumber.Height;
            AddChild(_raceRequirement);

            _raceImage = new BitmapBase();
            _raceImage.Img = "Menus/assets/png/" + Assets.tle.bg_cupbronze;
            AddChild(_raceImage);
            // ScaleY copies ScaleX so the image keeps its aspect ratio. It is 100 narrower than
            // the panel, so X = 50 centres it, and Y = 50 + 40 = 90 places it under the
            // requirement text.
            _raceImage.Width = AnchorBounds.Width - 100;
            _raceImage.ScaleY = _raceImage.ScaleX;
            _raceImage.X = 50;
            _raceImage.Y = _raceRequirement.Y + _raceRequirement.Height;

            _startRaceButton = MenuUtils.CreateDefaultNineSliceButton(275, 75, "START RACE", null);
            // Centres the 275-wide button and sets it 20 above the bottom edge; on a 400-wide
            // panel X = 200 - 137.5 = 62.5. It stays hidden until SetContent is called with a null
            // reason.
            _startRaceButton.X = AnchorBounds.Width * .5f - _startRaceButton.AnchorBounds.Width * .5f;
            _startRaceButton.Y = AnchorBounds.Height - _startRaceButton.AnchorBounds.Height - 20;
            _startRaceButton.Visible = false;
            AddChild(_startRaceButton);
        }
        #endregion
    }
}

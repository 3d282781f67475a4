/*
 * Builds and lays out a modal race-controls tutorial: a dimming layer, a 1600 by 750 panel with an
 * accelerate half and a decelerate half, a start button and a "do not show again" checkbox.
 * ElementsSetup creates the shared widgets, calls CreateLeftPanel and CreateRightPanel to fill
 * each half, then AlignAssets to position everything, so every field AlignAssets reads must
 * already exist. The images each half gets depend on the saved UseMouseKeyboardControl flag: phone
 * and finger pictures for touch, one mouse-and-keyboard picture otherwise. Tapping the button
 * hides the popup, and tapping the checkbox toggles it and stores the choice in the world's racing
 * progression.
 */
using Game.Components.Settings;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils;
using Game.Utils.Extensions;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Media;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Popups;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Popups.Race;
using CheckBox = UserInterface.Components.Generic.CheckBox;

namespace UserInterface.Popups.Race
{
    [FastAccess]
    public class PopupTutoRace : PopupBase
    {
        /// <summary>
        /// Full-viewport backdrop drawn behind the panel; it is added first so everything else sits
        /// on top of it.
        /// </summary>
        private RectangleSprite _blocker;
        private ContainerControl _mainContainer;

        private TextBase _title;

        private NineSliceSprite _bg;
        private NineSliceSprite _bottomBg;
        private Sprite _separator;
        private FancyButton _btnGotIt;

        private ContainerControl _leftContainer;
        private TextBase _labelAccelerate;
        private TextBase _descAccelerate;

        private ContainerControl _rightContainer;
        private TextBase _labelDecelerate;
        private TextBase _descDecelerate;

        private CheckBox _checkboxTutorial;
        private TextBase _ignoreTutorialText;

        private BitmapBase _imageFinger;
        private BitmapBase _rotatedImageFinger;
        private BitmapBase _imagePhone;

        private BitmapBase _imagePhone2;

        private BitmapBase _imageMouseKeyboardActive;
        private BitmapBase _imageMouseKeyboardNormal;

        private Video _video;
        /// <summary>
        /// Settings component fetched in the constructor; ElementsSetup and both panel builders
        /// read its SavedSettings to choose touch or mouse-and-keyboard images.
        /// </summary>
        private GreaseSettingsComponent _greaseSettings;

        public PopupTutoRace()
        {
            // Resolved once per popup instance, so each ElementsSetup run reads the same component
            // when choosing which images to build.
            _greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            Rectangle viewport = LocalViewport;
   
            // Starts at the current local viewport size, and the stretch anchors below keep it
            // covering the viewport; alpha 0.8 leaves the scene behind faintly visible.
            _blocker = new RectangleSprite(viewport, Color32.FromARGB(0xff152e43), Color32.FromARGB(0xff152e43), 1f, -1, -1);
            _blocker.Alpha = 0.8f;
            _blocker.VAnchor = VerticalAnchor.Stretch;
            _blocker.HAnchor = HorizontalAnchor.Stretch;
            AddChild(_blocker);


            _mainContainer = new ContainerControl();
            // All panel geometry derives from this 1600 by 750 box: the background matches it, and
            // each half is 800 wide.
            _mainContainer.AnchorBounds = new Rectangle(0, 0, 1600, 750);
            _mainContainer.VAnchor = VerticalAnchor.Middle;
            _mainContainer.HAnchor = HorizontalAnchor.Center;
            AddChild(_mainContainer);

            // The nine-slice keeps 10-pixel borders unscaled while stretching the centre to the
            // container's full width and height.
            _bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg_round, _mainContainer.AnchorBounds.Width, _mainContainer.AnchorBounds.Height, 10, 10, 10, 10);
            _mainContainer.AddChild(_bg);
            Colorize.Tint(_bg, 0x2f3343, 100);
            
            _bottomBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg_round, _mainContainer.AnchorBounds.Width, 150, 10, 10, 10, 10);
            _mainContainer.AddChild(_bottomBg);
            Colorize.Tint(_bottomBg, 0x232733, 100);
            // Pins the 150-high strip to the panel's bottom edge; with a 750-high background this
            // gives Y = 600, and AlignAssets centres the button inside this strip.
            _bottomBg.Y = _bg.Height - _bottomBg.Height;


            // A 5 by 350 bar; AlignAssets centres it on the boundary between the two halves.
            _separator = Draw.DrawRectangle(new Rectangle(0f, 0f, 5f, 350f), 0x00FCFF);
            _mainContainer.AddChild(_separator);

            _title = new TextBase();
            _title.Name = "_labelAccelerate";
            _title.FontSize = 45;
            _title.Width = _mainContainer.AnchorBounds.Width;
            _title.FontName = "rajdhani_semibold";
            _title.TextColor = 0x8EA5C1;
            _title.Align = TextFormatAlign.Center;
            _title.VAlign = TextFormatVAlign.Bottom;
            _title.MouseEnabled = false;
            _title.Text = "event.BASIC_CONTROL".LocString();
            _mainContainer.AddChild(_title);

            // left panel
            _leftContainer = new ContainerControl();
            // Left half of the panel, 800 wide and as tall as the panel; its Y of 85 leaves room
            // above for the title placed at Y 35.
            _leftContainer.AnchorBounds = new Rectangle(0, 0, _mainContainer.AnchorBounds.Width * 0.5f, _mainContainer.AnchorBounds.Height);
            _mainContainer.AddChild(_leftContainer);
            _leftContainer.Y = 85;

            // Must run after _leftContainer exists, because the left panel reads its AnchorBounds
            // width and adds children to it.
            CreateLeftPanel();

            _rightContainer = new ContainerControl();
            _rightContainer.AnchorBounds = new Rectangle(0, 0, _mainContainer.AnchorBounds.Width * 0.5f, _mainContainer.AnchorBounds.Height);
            _mainContainer.AddChild(_rightContainer);
            // Offsets the right half by half the panel width, 800, so it starts where the left
            // half ends.
            _rightContainer.X = _mainContainer.AnchorBounds.Width * 0.5f;
            _rightContainer.Y = 85;

            // Must run after _rightContainer is created and positioned, because the right panel
            // sizes its texts from that container's width.
            CreateRightPanel();

            // NINESLICE

            _btnGotIt = MenuUtils.CreateNineSliceButton(300, 75,
                "Menus/assets/png/" + Assets.common.btn_generique,
                "menu.start_race".LocString(),
                40, 0x3A3532,
                TextFormatAlign.Center);
            // Only created here; the tap handler is attached in AddBaseEventListeners, which reads
            // this field.
            _mainContainer.AddChild(_btnGotIt);


            _checkboxTutorial = new CheckBox(Assets.specializations.square_incomplete, Assets.common.checkmark);
            // The whole checkbox is drawn at three times size, while the check mark is scaled back
            // to a quarter and nudged by -5, -10 in the checkbox's local space so it sits over the
            // box.
            _checkboxTutorial.Scale = new Vector3(3f, 3f, 3f);
            _checkboxTutorial.CheckedAsset.X = -5;
            _checkboxTutorial.CheckedAsset.Y = -10;
            _checkboxTutorial.CheckedAsset.Scale = new Vector3(0.25f, 0.25f, 0.25f);
            // Each tap flips the box and writes the new state through SetDoNotShowTutorial.
            _checkboxTutorial.TouchTap += SetDoNotShowTutorial;
            _mainContainer.AddChild(_checkboxTutorial);


            _ignoreTutorialText = new TextBase();
            _ignoreTutorialText.Width = 700;
            _ignoreTutorialText.Height = _checkboxTutorial.Height;
            // Provisional X; AlignAssets replaces it with the checkbox X plus 75.
            _ignoreTutorialText.X = _checkboxTutorial.X + _checkboxTutorial.Width + 20;
            _ignoreTutorialText.FontSize = 40;
            _ignoreTutorialText.FontName = "rajdhani_semibold";
            _ignoreTutorialText.TextColor = 0x89E3F3;
            _ignoreTutorialText.Text = "event.DO_NOT_SHOW_AGAIN".LocString();
            _ignoreTutorialText.Align = TextFormatAlign.Left;
            _ignoreTutorialText.VAlign = TextFormatVAlign.Bottom;
            _ignoreTutorialText.MouseEnabled = false;
            _mainContainer.AddChild(_ignoreTutorialText);

            // Runs last so that every widget and the measured text heights exist before positions
            // are computed.
            AlignAssets();
        }

        private void CreateRightPanel()
        {
            _labelDecelerate = new TextBase();
            _labelDecelerate.Name = "_labelDecelerate";
            _labelDecelerate.FontSize = 65;
            _labelDecelerate.Width = _rightContainer.AnchorBounds.Width;
            _labelDecelerate.FontName = "Raleway_SemiBoldItalic";
            _labelDecelerate.TextColor = 0x00FCFF;
            _labelDecelerate.Align = TextFormatAlign.Center;
            _labelDecelerate.VAlign = TextFormatVAlign.Bottom;
            _labelDecelerate.MouseEnabled = false;
            _rightContainer.AddChild(_labelDecelerate);
            _labelDecelerate.Text = "event.DECELERATE".LocString();


            _descDecelerate = new TextBase();
            _descDecelerate.Name = "_descDecelerate";
            _descDecelerate.FontSize = 40;
            _descDecelerate.Width = _rightContainer.AnchorBounds.Width;
            _descDecelerate.FontName = "rajdhani_semibold";
            _descDecelerate.TextColor = 0xFCF9F1;
            _descDecelerate.Align = TextFormatAlign.Center;
            _descDecelerate.VAlign = TextFormatVAlign.Bottom;
            _descDecelerate.MouseEnabled = false;
            _rightContainer.AddChild(_descDecelerate);
            _descDecelerate.Text = "event.DECELERATE_DESC".LocString(true);

            // Touch mode adds a phone and a finger, otherwise only the idle mouse-and-keyboard
            // image; AlignAssets positions whichever set this branch created.
            if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
            {
                _imagePhone2 = new BitmapBase();
                _imagePhone2.Img = Assets.common.img_phone;
                _rightContainer.AddChild(_imagePhone2);

                _rotatedImageFinger = new BitmapBase();
                _rotatedImageFinger.Img = Assets.common.img_finger;
                _rightContainer.AddChild(_rotatedImageFinger);
            }
            else
            {
                _imageMouseKeyboardNormal = new BitmapBase();
                _imageMouseKeyboardNormal.Img = Assets.common.img_mouse_keyboard_normal;
                _rightContainer.AddChild(_imageMouseKeyboardNormal);
            }

        }

        /// <summary>
        /// Builds the accelerate half; its images come first, so they are drawn beneath the label
        /// and description added after them.
        /// </summary>
        private void CreateLeftPanel()
        {
            if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
            {
                _imagePhone = new BitmapBase();
                _imagePhone.Img = Assets.common.img_phone;
                _leftContainer.AddChild(_imagePhone);

                _imageFinger = new BitmapBase();
                _imageFinger.Img = Assets.common.img_finger;
                _leftContainer.AddChild(_imageFinger);
            }
            else
            {
                _imageMouseKeyboardActive = new BitmapBase();
                _imageMouseKeyboardActive.Img = Assets.common.img_mouse_keyboard_active;
                _leftContainer.AddChild(_imageMouseKeyboardActive);
            }

            _labelAccelerate = new TextBase();
            _labelAccelerate.Name = "_labelAccelerate";
            _labelAccelerate.FontSize = 65;
            _labelAccelerate.Width = _leftContainer.AnchorBounds.Width;
            _labelAccelerate.FontName = "Raleway_SemiBoldItalic";
            _labelAccelerate.TextColor = 0x00FCFF;
            _labelAccelerate.Align = TextFormatAlign.Center;
            _labelAccelerate.VAlign = TextFormatVAlign.Bottom;
            _labelAccelerate.MouseEnabled = false;
            _leftContainer.AddChild(_labelAccelerate);
            _labelAccelerate.Text = "event.ACCELERATE".LocString();


            _descAccelerate = new TextBase();
            _descAccelerate.Name = "_descAccelerate";
            _descAccelerate.FontSize = 40;
            _descAccelerate.Width = _leftContainer.AnchorBounds.Width;
            _descAccelerate.FontName = "rajdhani_semibold";
            _descAccelerate.TextColor = 0xFCF9F1;
            _descAccelerate.Align = TextFormatAlign.Center;
            _descAccelerate.VAlign = TextFormatVAlign.Bottom;
            _descAccelerate.MouseEnabled = false;
            _descAccelerate.Text = "event.ACCELERATE_DESC".LocString(true);
            _leftContainer.AddChild(_descAccelerate);
        }

        /// <summary>
        /// Positions are local to each widget's parent container. AlignAssets repeats the
        /// UseMouseKeyboardControl test used by the panel builders, so it only touches the images
        /// that the matching branch created.
        /// </summary>
        private void AlignAssets()
        {
            _title.Y = 35;

            if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
            {
                // Centres the phone in the 800-wide half: X = 400 minus half the phone's width.
                _imagePhone.X = _leftContainer.AnchorBounds.Width * 0.5f - _imagePhone.Width * 0.5f;
                _imagePhone.Y = 10;

                // The finger is placed relative to the phone's right edge, 180 pixels in from it,
                // so it follows the phone if the phone width changes.
                _imageFinger.X = _imagePhone.X + _imagePhone.Width - 180;
                _imageFinger.Y = 90;
            }
            else
            {
                _imageMouseKeyboardActive.X = _leftContainer.AnchorBounds.Width * 0.5f - _imageMouseKeyboardActive.Width * 0.5f;
                _imageMouseKeyboardActive.Y = 0;
            }

            _labelAccelerate.Y = 280;
            // The description follows the label's measured TextHeight, so this must run after the
            // localized text is set; for a 70-high label it lands at 280 + 70 + 15 = 365.
            _descAccelerate.Y = _labelAccelerate.Y + _labelAccelerate.TextHeight + 15;

            if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
            {
                _imagePhone2.X = _rightContainer.AnchorBounds.Width * 0.5f - _imagePhone2.Width * 0.5f;
                _imagePhone2.Y = 10;

                // Fixed coordinates inside the right half with a 45-degree turn, unlike the left
                // finger, which is placed relative to its phone.
                _rotatedImageFinger.RotationZ = 45;
                _rotatedImageFinger.X = 585;
                _rotatedImageFinger.Y = 80;
            }
            else
            {
                _imageMouseKeyboardNormal.X = _rightContainer.AnchorBounds.Width * 0.5f - _imageMouseKeyboardNormal.Width * 0.5f;
                _imageMouseKeyboardNormal.Y = 0;
            }

            _labelDecelerate.Y = 280;
            // Same stacking as the accelerate side, so both descriptions start at the same height
            // only when both labels measure the same.
            _descDecelerate.Y = _labelDecelerate.Y + _labelDecelerate.TextHeight + 15;

            // The left half ends at 0 + 800, and subtracting half the bar width of 5 centres the
            // separator on that boundary at 797.5; Y = 85 + 20 = 105.
            _separator.X = _leftContainer.X + _leftContainer.AnchorBounds.Width - 2.5f;
            _separator.Y = _leftContainer.Y + 20;

            // Centres the button in the bottom strip; at its created size of 300 by 75 this is X =
            // 800 - 150 = 650 and Y = 600 + 75 - 37.5 = 637.5.
            _btnGotIt.X = _bottomBg.X + _bottomBg.Width * 0.5f - _btnGotIt.Width * 0.5f;
            _btnGotIt.Y = _bottomBg.Y + _bottomBg.Height * 0.5f - _btnGotIt.Height * 0.5f;


            _checkboxTutorial.X = 25;
            _checkboxTutorial.Y = _btnGotIt.Y;

            _ignoreTutorialText.X = _checkboxTutorial.X + 75;
            // The label is raised 15 above the button's top so its bottom-aligned text lines up
            // with the enlarged checkbox.
            _ignoreTutorialText.Y = _btnGotIt.Y - 15;
        }

        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();
            // Paired with the matching removal below, so the button handler is attached and
            // detached together with the base listeners.
            _btnGotIt.TouchTap += GotIt;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
            _btnGotIt.TouchTap -= GotIt;
        }

        private void GotIt(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }

        public override void Show(PopupData data)
        {
            base.Show(data);
        }

        private void SetDoNotShowTutorial(object sender, TouchEventArgs touchEvent)
        {
            // The flag is flipped by hand on every tap, then the resulting state is written
            // straight to the racing progression, so the stored value always matches the box.
            _checkboxTutorial.Checked = !_checkboxTutorial.Checked;
            RacingProgression racingProgression = Stage.World.GetRacingProgression();
            racingProgression.SetDoNotShowTutorial(_checkboxTutorial.Checked);
        }

        void OnPlaybackChangedEvent(object sender, VideoPlaybackEventArgs args)
        {
            // When playback reports Stop, seeking to zero and resuming restarts the clip from the
            // beginning, giving a loop.
            if (args.Code == VideoPlaybackEventArgs.StatusCode.Stop)
            {
				_video.Seek(0);
                _video.Resume();
            }
        }
    }
}

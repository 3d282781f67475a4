/*
 * Builds the in-race pause overlay: a half-transparent black blocker, a centred column of resume,
 * how-to-play and quit buttons, and two toggle sliders for unit system and pedal side. The control
 * starts hidden and builds its children only in Init, when it is added to stage; the owner must
 * set Visible to show it. Each button plays a sound and raises a public delegate, and resume also
 * hides the overlay. Each toggle writes its value into the saved settings component and saves to
 * file. The sliders start from those saved settings.
 */
#region

using System;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game;
using Game.Components.Settings;
using Game.Utils;
using Ixtarex.Cinematic.Player;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using Ixtarex.VSS;
using Newtonsoft.Json;
using EventArgs = System.EventArgs;

#endregion

namespace UserInterface.Components.Racing {
    public class PauseScreen : ContainerControl {
        public delegate void OnQuitRaceEvent();

        public delegate void OnHowToPlayEvent();

        public delegate void OnResumeRaceEvent();

        public delegate void OnChangePedalSide();

        /// <summary>
        /// Owners assign these delegate fields directly. They stay null until then, and every call
        /// site uses ?.Invoke, so an unassigned callback is simply skipped.
        /// </summary>
        public OnQuitRaceEvent QuitRace;
        public OnHowToPlayEvent HowToPlay;
        public OnResumeRaceEvent ResumeRace;
        public OnChangePedalSide ChangePedalSide;

        private ContainerControl _buttonContainer;
        private FancyButton _resumeButton;
        private FancyButton _howToPlayButton;
        private FancyButton _quitButton;
        private FancyButton _closeButton;
        private RectangleSprite _blocker;
        /// <summary>
        /// This is fetched at the end of Init. All handlers reach it through ?., so if it is
        /// missing the handlers still run and only play no sound.
        /// </summary>
        private AudioGlobalActorComponent _audioGlobalActorComponent;
        private ToggleSlider _unitSystemSlider;
        private ToggleSlider _pedalSlider;

        public PauseScreen() {
            AddedToStage += Init;
            Visible = false;
        }

        private void Init(object sender, EventArgs e) {
            Rectangle viewport = LocalViewport;
            AnchorBounds = viewport;

            var safeAreaInsets = Ixtarex.Engine.PlatformInfo.GetSafeAreaInsets();
            AnchorBounds = viewport;

            // The blocker is black at 0.5 alpha and uses stretch anchors on both axes, so it
            // covers the whole viewport behind the buttons.
            _blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black, 1f);
            _blocker.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Stretch;
            _blocker.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Stretch;
            _blocker.Alpha = 0.5f;
            AddChild(_blocker);

            _buttonContainer = new ContainerControl();
            // This is a 504 by 464 box. The children below are laid out inside it in local
            // coordinates, top to bottom.
            _buttonContainer.AnchorBounds = new Rectangle(0, 0, 504, 464);
            _buttonContainer.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
            _buttonContainer.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
            _buttonContainer.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Middle;
            AddChild(_buttonContainer);

            _resumeButton = MenuUtils.CreateBorderButton(LocStringExtensions.LocString("menu.RESUME"), 32, 400, 80);
            // This centres the button in the container. With a 400-wide button, X = 504*0.5 -
            // 400*0.5 = 52. The same formula is used for each button.
            _resumeButton.X = _buttonContainer.AnchorBounds.Width * 0.5f - (_resumeButton.AnchorBounds.Width * 0.5f);
            _resumeButton.onClick += OnClose;
            _buttonContainer.AddChild(_resumeButton);

            _howToPlayButton = MenuUtils.CreatePlainColorButton(LocStringExtensions.LocString("menu.HOW_TO_PLAY"), 34,
                400, 80);
            _howToPlayButton.X = _buttonContainer.AnchorBounds.Width * 0.5f -
                                 (_howToPlayButton.AnchorBounds.Width * 0.5f);
            // Each button sits 20 below the bottom of the one above. With 80-high buttons that
            // gives Y = 0, 100 and 200.
            _howToPlayButton.Y = _resumeButton.Y + _resumeButton.Height + 20;
            _howToPlayButton.onClick += OnHowToPlay;
            _buttonContainer.AddChild(_howToPlayButton);

            _quitButton = MenuUtils.CreatePlainColorButton(LocStringExtensions.LocString("menu.QUIT"), 34, 400, 80);
            _quitButton.X = _buttonContainer.AnchorBounds.Width * 0.5f - (_quitButton.AnchorBounds.Width * 0.5f);
            _quitButton.Y = _howToPlayButton.Y + _howToPlayButton.Height + 20;
            _quitButton.onClick += OnQuitRace;
            _buttonContainer.AddChild(_quitButton);

            _unitSystemSlider = MenuUtils.CreateToggleSlider(240, 80, "Menus/assets/png/" + common.toggle_on,
                "race.race_KPH", "race.race_MPH");
            _buttonContainer.AddChild(_unitSystemSlider);
            _unitSystemSlider.OnChanged += OnToggleUnitSystem;

            // Both sliders share one row 60 below the quit button. With 80-high buttons that is Y
            // = 280 + 60 = 340.
            _unitSystemSlider.Y = _quitButton.Y + _quitButton.Height + 60;

            _pedalSlider = MenuUtils.CreateToggleSlider(240, 80, "Menus/assets/png/" + common.toggle_on, "menu.LEFT",
                "menu.RIGHT");
            _buttonContainer.AddChild(_pedalSlider);
            _pedalSlider.OnChanged += OnTogglePedal;
            _pedalSlider.Y = _quitButton.Y + _quitButton.Height + 60;


            // The two sliders plus a 24 gap are centred as one group. With 240-wide sliders,
            // spaceA = 504, so the unit slider lands at X = 252 - 252 = 0 and the pedal slider at
            // X = 0 + 240 + 24 = 264.
            var spaceA = _unitSystemSlider.AnchorBounds.Width + 24 + _pedalSlider.AnchorBounds.Width;
            _unitSystemSlider.X = _buttonContainer.AnchorBounds.Width * 0.5f - (spaceA * 0.5f);
            _pedalSlider.X = _unitSystemSlider.X + _unitSystemSlider.AnchorBounds.Width + 24;

            // If the settings component is absent, the sliders keep their default state and the
            // toggle handlers save nothing.
            var settings = GameApplication.Instance.Settings
                .GetComponent<Game.Components.Settings.GreaseSettingsComponent>();
            if (settings != null) {
                _unitSystemSlider.SetOn(settings.SavedSettings.IsImperialSystem);
                _pedalSlider.SetOn(settings.SavedSettings.IsPedalRight);
            }

            // This centres the container within this control's anchor bounds, offset by their X
            // and Y origin.
            _buttonContainer.X = AnchorBounds.X + AnchorBounds.Width * 0.5f - _buttonContainer.Width * 0.5f;
            _buttonContainer.Y = AnchorBounds.Y + AnchorBounds.Height * 0.5f - _buttonContainer.Height * 0.5f;

            _audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
        }

        /// <summary>
        /// The handler reads the slider's IsOn instead of its parameter. ChangePedalSide fires only
        /// after the value is saved, so listeners can read the saved setting. Without a settings
        /// component, no value is saved and no event is raised.
        /// </summary>
        private void OnTogglePedal(bool isOn) {
            _audioGlobalActorComponent?.StartAction("Play_sfx_pause_menu_toggle");
            var settings = GameApplication.Instance.Settings
                .GetComponent<Game.Components.Settings.GreaseSettingsComponent>();
            if (settings != null) {
                settings.SavedSettings.IsPedalRight = _pedalSlider.IsOn;
                settings.SaveToFile();
                ChangePedalSide?.Invoke();
            }
        }

        /// <summary>
        /// This works like OnTogglePedal, but no event is raised for a unit change; other code must
        /// read the saved setting.
        /// </summary>
        private void OnToggleUnitSystem(bool isOn) {
            _audioGlobalActorComponent?.StartAction("Play_sfx_pause_menu_toggle");
            var settings = GameApplication.Instance.Settings
                .GetComponent<Game.Components.Settings.GreaseSettingsComponent>();
            if (settings != null) {
                settings.SavedSettings.IsImperialSystem = _unitSystemSlider.IsOn;
                settings.SaveToFile();
            }
        }

        private void OnHowToPlay() {
            _audioGlobalActorComponent?.StartAction("Play_sfx_howtoplay");
            HowToPlay?.Invoke();
        }

        private void OnQuitRace() {
            _audioGlobalActorComponent?.StartAction("Play_sfx_quit");
            QuitRace?.Invoke();
        }

        /// <summary>
        /// The overlay hides itself before raising ResumeRace, so the owner does not have to hide
        /// it.
        /// </summary>
        private void OnClose() {
            _audioGlobalActorComponent?.StartAction("Play_sfx_resume");
            Visible = false;
            ResumeRace?.Invoke();
        }
    }
}

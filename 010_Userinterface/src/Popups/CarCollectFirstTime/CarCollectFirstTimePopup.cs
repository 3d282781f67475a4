/*
 * Shows a full-screen congratulation the first time a car is collected, over a 3D room that plays
 * the new car's animation. Show reads the car token from the popup data, starts the room with the
 * car's model and hooks AsyncTaskOnCar so a pilot mesh is attached once the model loads. It also
 * starts a timer whose tick fades in the congratulation text and the continue button. A tap on the
 * button, or on the stage when the quick-pickup flag is set, calls Hide, which undoes what Show
 * and ElementsSetup changed. The fast-access members read and write the fields by integer token.
 */
using Game.Components.Graphics.MenuRoom;
using Game.Data.Generic;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using FastTokenKey = Ixtarex.Aspects.FastTokenKey;
using GameApplication = Ixtarex.Engine.GameApplication;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using Timer = Ixtarex.Engine.UI.Flash.Display.Timer;
using Tween = Ixtarex.Engine.UI.Animation.Tween;

namespace UserInterface.Popups.CarCollectFirstTime
{
    public class CarCollectFirstTimePopup : PopupBase, Ixtarex.Aspects.IFastAccess
    {
        private TextBase _name;
        private TextBase _congratsText;
        /// <summary>
        /// Car token taken from the popup payload in Show; its name fills the congratulation text
        /// and its car gives the model path.
        /// </summary>
        Game.Data.Token _tokenData;
        FancyButton _continueButton;
        /// <summary>
        /// Found in Show by path; stays null when the room is absent, and Hide checks for that
        /// before hiding it.
        /// </summary>
        MenuRoomComponent _menuRoom;
        /// <summary>
        /// Created once in ElementsSetup and reused on each Show; its tick reveals the text and
        /// button.
        /// </summary>
        private Timer _delayBeforeClose;

        // tweens
        private Tween _nameFadeIn;
        private Tween _congratsTextAnim;
        private Tween _buttonFadeIn;

        /// <summary>
        /// Mesh attached under PilotBone in AsyncTaskOnCar; both paths can also be replaced through
        /// fast-access tokens 10 and 11.
        /// </summary>
        string PilotMesh { get; set; } = "3d/Cars/Common_Mesh/Driver.tx";
        string PilotBone { get; set; } = "Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/Pilot_CTRL";

        public CarCollectFirstTimePopup()
        {
            Name = "CarCollectFirstTimePopup";
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            
            Rectangle viewport = LocalViewport;
            
            // Any car_name span in the localized text renders at size 90 instead of the base 45.
            var congratsStyle = new Ixtarex.Engine.UI.Flash.Text.StyleSheet();
            congratsStyle.SetStyle("car_name", new Ixtarex.Engine.UI.Flash.Text.TextFormat { FontSize = 90 });
            _congratsText = new TextBase
            {
                StyleSheet = congratsStyle,
                FontName = "Raleway_SemiBoldItalic",
                TextColor = 0xEAECF6,
                Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER,
                VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM,
                FontSize = 45,
                Width = viewport.Width - 415,
                Height = 55,
                Filters = Config.TextColors.BasicShadow,
                AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None,
                Multiline = true,
                Text = "menu.PRODUCING_CONGRATULATIONS".LocString()
            };
            AddChild(_congratsText);
            // Starts invisible; OnDelayElapsed fades it in.
            _congratsText.Alpha = 0f;
            _congratsText.X = viewport.X;

            // Stays hidden until the delay elapses, so the player cannot leave before the reveal.
            _continueButton = MenuUtils.CreateNineSliceButton(365f, 75f, "Menus/assets/png/" + Assets.common.btn_generique_green, "menu.CONTINUE".LocString(), 40);
            _continueButton.onClick += OnClick;
            AddChild(_continueButton);
            _continueButton.Visible = false;

            // With the quick-pickup flag set, any stage tap closes the popup; Hide removes this
            // handler under the same flag.
            if (MenuUtils.s_dbgToggleQuickFirstTimeCarPickup)
            {
                Stage.TouchTap += OnStageTap;
            }
            
            const int delayFade = 1000;
            // The timer gets 2750, the sum of the two delays.
            _delayBeforeClose = new Timer(1750 + delayFade);
            // Blocks input on the freemium bar while the popup is open; Hide sets both back to
            // true.
            Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = false;
        }

        private void OnStageTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            OnClick();
        }

        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();
            // The button's tap also closes the popup, alongside its onClick handler.
            _continueButton.TouchTap += OnTapBlocker;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
            _continueButton.TouchTap -= OnTapBlocker;
        }

        private void OnClick()
        {
            Hide();
        }

        /// <summary>
        /// Restores the freemium bar input, the showcase layer and the room in reverse of Show and
        /// ElementsSetup, then lets the base class hide the popup.
        /// </summary>
        public override void Hide()
        {
            Root.LayerFreemiumBar.MouseChildren = Root.LayerFreemiumBar.MouseEnabled = true;

            if (MenuUtils.s_dbgToggleQuickFirstTimeCarPickup)
            {
                Stage.TouchTap -= OnStageTap;
            }

            Root.SetShowCaseLayerVisibility(true);

            if (_menuRoom != null)
            {
                // The audio tracker is told the cutscene ended only when a room was shown,
                // matching the true call made in Show.
                _menuRoom.HideMenuRoom(true);

                var rootBase = GameApplication.Instance?.World?.Root;
                var audioComponent = rootBase?.GetChildByName("Audio")?.GetComponent<Game.Components.Audio.AudioHUDTrackerComponent>();
                audioComponent?.OnCutscenePlayed(false);
            }
            base.Hide();
        }

        private void OnTapBlocker(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            OnClick();
        }

        private void AlignAssets()
        {
            Rectangle viewport = LocalViewport;

            // Pins the button 50 units from the bottom-right corner; with viewport X 0, width 1920
            // and button width 365, X is 1920 - 365 - 50 = 1505.
            _continueButton.X = viewport.X + viewport.Width - _continueButton.Width - 50f;
            _continueButton.Y = viewport.Y + viewport.Height - _continueButton.Height - 50f;
        }

        public override void Show(PopupData data)
        {
            base.Show(data);

            // Back-button closing is turned off for this popup.
            data.closeOnBackButton = false;

            // The payload is expected to be a token; its car supplies the model path below.
            _tokenData = data.Data as Game.Data.Token;
            var car = _tokenData.ToCar();

            AlignAssets();

            _menuRoom = Stage?.World.Root.FindComponent("/MenuRoom:CarProducedRoom") as MenuRoomComponent;
            
            // Without the room, no car is shown and no cutscene audio starts, but the text, timer
            // and button still run.
            if (_menuRoom != null)
            {
                var car2 = _tokenData.ToCar();
                if (car2 != null)
                {
                    var rootBase = GameApplication.Instance?.World?.Root;
                    var audioComponent = rootBase?.GetChildByName("Audio")?.GetComponent<Game.Components.Audio.AudioHUDTrackerComponent>();
                    audioComponent?.OnCutscenePlayed(true, "Cutscene_New_Car_First_Time_Produced");

                    // The hook is set before ShowMenuRoom so the loader already has it when the
                    // car model finishes loading.
                    _menuRoom.GetLoaderByName(VisualLoaderDefinitions.AnimatedCarLoader).ExternalAsyncTask = AsyncTaskOnCar;
                    _menuRoom?.ShowMenuRoom(
                        new Dictionary<string, string>
                        {
                            [VisualLoaderDefinitions.AnimatedCarLoader] = car2.ModelPath,
                        }
                    );
                }
            }

            // Hides the showcase layer while the popup is open; Hide turns it back on.
            Root.SetShowCaseLayerVisibility(false);

            // Tick is subscribed on each Show; OnDelayElapsed unsubscribes, so handlers don't pile
            // up across repeated shows.
            _delayBeforeClose.Tick += OnDelayElapsed;
            _delayBeforeClose.Start();

            _congratsText.Text = "menu.PRODUCING_CONGRATULATIONS".LocString(_tokenData.Name.ToLocalUpper());

            // update XYs
            var viewport = LocalViewport;
            // Keeps the text's bottom 55 units above the viewport's bottom edge, using the height
            // of the localized text just set.
            _congratsText.Y = viewport.Y + viewport.Height - _congratsText.TextHeight - 55;
        }

        /// <summary>
        /// Runs when the loader finishes the car model; adds the pilot mesh under the pilot bone
        /// unless the load was cancelled.
        /// </summary>
        private void AsyncTaskOnCar(VisualLoaderComponent.LoadedObject carLoaded)
        {
            if (!carLoaded.CancellationTokenSource.IsCancellationRequested)
            {
                var loader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.AnimatedCarLoader);
                if (loader != null)
                {
                    // Clears the hook so later loads through this loader don't attach another
                    // pilot.
                    loader.ExternalAsyncTask = null;
                }

                // Only the first node on the bone path gets the pilot; a car without that path
                // gets none.
                var pilotNode = carLoaded.GameObject.FindObjects(PilotBone).FirstOrDefault();
                if (pilotNode != null)
                {
                    // Waits for the mesh load to finish before returning to the loader.
                    var gameObject = pilotNode.AddGameObjectFromFileAsync(PilotMesh).Result;
                }
            }
        }

        private void OnDelayElapsed(object sender, EventArgs e)
        {
            // Unsubscribes first, then resets and stops the timer, so it fires once and a later
            // Show can start it from zero.
            _delayBeforeClose.Tick -= OnDelayElapsed;
            _delayBeforeClose.Restart();
            _delayBeforeClose.Stop();

            // In quick-pickup mode the text and button stay hidden, leaving the stage tap as the
            // way out.
            if (!MenuUtils.s_dbgToggleQuickFirstTimeCarPickup)
            {
                _continueButton.Alpha = 0f;
                // Made visible at alpha 0 so the tween below can fade it in.
                _continueButton.Visible = true;

                _congratsTextAnim = Ixtarex.Engine.UI.Animation.Tween.To(_congratsText, 720f, new Ixtarex.Engine.UI.Animation.TweenProperties(
                    new { Alpha = 1f },
                    9450,
                    Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut
                ));

                _buttonFadeIn = Ixtarex.Engine.UI.Animation.Tween.To(_continueButton, 370f, new Ixtarex.Engine.UI.Animation.TweenProperties(
                    new { Alpha = 1f },
                    0,
                    Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut
                ));
            }
        }

        /// <summary>
        /// Builds a blue button at the given size from two stretched brushes, the over state
        /// tinted, with a centered label filling the button bounds.
        /// </summary>
        private FancyButton CreateButton(float width, float height, string text)
        {
            var upBrush = new UserInterface.Controls.BitmapBase(Assets.common.bluebutton, false, 50f, 50f);
            upBrush.Width = width;
            upBrush.Height = height;
            var overBrush = new UserInterface.Controls.BitmapBase(Assets.common.bluebutton, false, 50f, 50f);
            overBrush.Width = width;
            overBrush.Height = height;
            Colorize.Tint(overBrush, 0, 20);
            // The up brush serves as both the first and last state.
            var button = new FancyButton(upBrush.Width, upBrush.Height, upBrush, overBrush, upBrush);

            var label = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            label.FontName = "rajdhani_semibold";
            label.TextColor = 0x3a3a3a;
            label.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            label.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            label.FontSize = 40;
            label.Width = button.AnchorBounds.Width;
            label.Height = button.AnchorBounds.Height;
            label.Text = text;
            button.AddChild(label);

            return button;
        }
        /* BEGIN FAST ACCESS GENERATED CODE*/
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level means the token belongs to an ancestor class; the level drops by one
            // for each class it passes.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch (token)
            {
                case 1:
                    _name = (UserInterface.Controls.TextBase)value;
                    break;
                case 2:
                    _congratsText = (UserInterface.Controls.TextBase)value;
                    break;
                case 3:
                    _tokenData = (Game.Data.Token)value;
                    break;
                case 4:
                    _continueButton = (UserInterface.Widgets.FancyButton)value;
                    break;
                case 5:
                    _menuRoom = (Game.Components.Graphics.MenuRoom.MenuRoomComponent)value;
                    break;
                case 6:
                    _delayBeforeClose = (Ixtarex.Engine.UI.Flash.Display.Timer)value;
                    break;
                case 7:
                    _nameFadeIn = (Ixtarex.Engine.UI.Animation.Tween)value;
                    break;
                case 8:
                    _congratsTextAnim = (Ixtarex.Engine.UI.Animation.Tween)value;
                    break;
                case 9:
                    _buttonFadeIn = (Ixtarex.Engine.UI.Animation.Tween)value;
                    break;
                case 10:
                    PilotMesh = (System.String)value;
                    break;
                case 11:
                    PilotBone = (System.String)value;
                    break;
                default:
                    // A token this class does not define throws rather than being ignored.
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            // Same level rule as SetFastValue: nonzero levels go to the base class.
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);

            switch (token)
            {
                case 1:
                    return _name;
                case 2:
                    return _congratsText;
                case 3:
                    return _tokenData;
                case 4:
                    return _continueButton;
                case 5:
                    return _menuRoom;
                case 6:
                    return _delayBeforeClose;
                case 7:
                    return _nameFadeIn;
                case 8:
                    return _congratsTextAnim;
                case 9:
                    return _buttonFadeIn;
                case 10:
                    return PilotMesh;
                case 11:
                    return PilotBone;
                default:
                    throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// Maps class-and-member keys to this class's tokens; built lazily on the first lookup.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent first calls build the
        /// map only once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessTokenImpl(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>
                {
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_name"),  1 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_congratsText"),  2 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_tokenData"),  3 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_continueButton"),  4 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_menuRoom"),  5 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_delayBeforeClose"),  6 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_nameFadeIn"),  7 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_congratsTextAnim"),  8 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","_buttonFadeIn"),  9 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","PilotMesh"),  10 },
                   {new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarCollectFirstTime.CarCollectFirstTimePopup","PilotBone"),  11 },
                };
            }

            // Keys not found here are passed to PopupBase with level + 1. A key found here gets
            // its level in bits 24 and up: _menuRoom at level 2 gives 5 | (2 << 24) = 33554437.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out int fastToken))
                fastToken = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            else fastToken |= level << 24;
            
            return fastToken;
        }
        /* END FAST ACCESS GENERATED CODE*/
    }
}

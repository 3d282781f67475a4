/*
 * Plays the new-car reveal as a full-screen popup over a 3D menu room that loads the unlocked car.
 * Show builds the layout: two glowing titles taken from one localized two-line string, plus a
 * hidden continue button. ShowMenuRoom then starts the room and hooks a one-shot handler that
 * poses the car, spawns light effects and tints the global lightmap with the paint colour, saving
 * the old value. The titles run a timed chain: fade in, fade out, then the button fades in four
 * seconds later. Hide undoes the room, audio and lighting changes, and pushes the follow-up menus
 * before closing.
 */
using Ixtarex.Aspects;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Audio;
using Game.Components.Graphics.IBL;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Graphics.VFX;
using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Menus;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.Racing.TrialsMenu;
using UserInterface.Utilities;
using UserInterface.Widgets;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;

namespace UserInterface.Popups.CarUnlock
{
    internal class CarUnlockPopup : PopupBase, IFastAccess
    {
        private TextBase _carProject;

        private TextBase _completedLabel;
        private Sprite _projectCompletedContainer;
        private PopupCarUnlockData _data;
        private Car _carData;
        private CarMake _carMake;
        private BitmapData _bitmapDataTest;
        private FancyButton _continueButton;
        private MenuRoomComponent _menuRoom;
        private Tween _completedLabelAnim;
        private Tween _carProjectAnim;
        private Tween _continueButtonAnim;
        private Tween _delayForPart2;

        /// <summary>
        /// Lightmap multiplier captured before the car colour is applied. Zero means nothing was
        /// captured, so Hide and Destroy restore it only when it is non-zero.
        /// </summary>
        private Vector4 _savedLightColor = Vector4.Zero;
        /// <summary>
        /// Kept in a field so Hide can detach the same delegate instance if the room never finishes
        /// loading.
        /// </summary>
        EventHandler<EventArgs> onRoomLoaded = null;
        private Timer _timeBeforeClose;

        /// <summary>
        /// Filled in ShowMenuRoom before the room-loaded handler runs, and read by RotateWheels
        /// when it spawns the light effects; null when the car has no matching VFX entry.
        /// </summary>
        private string _vfxPathRedBackLight;
        private string _vfxPathFrontLight;

        public CarUnlockPopup()
        {
            Name = "CarUnlockPopup";
        }

        public override void Show(PopupData data)
        {
            base.Show(data);
            data.closeOnBackButton = false;

            // Data must be a PopupCarUnlockData; any other type leaves _data null, and the next
            // line throws.
            _data = data.Data as PopupCarUnlockData;
            _carData = _data.carData;
            var carMake = _carData.CarMake;
            var rect = LocalViewport;
            _carMake = carMake;

            RectangleSprite panel = new RectangleSprite(rect, Color32.Black, Color32.Black, 1f, -1f, -1f);
            panel.Name = "no_sound";
            panel.Alpha = 0.01f;
            AddChild(panel);

            _projectCompletedContainer = new Sprite();
            AddChild(_projectCompletedContainer);

            // The localized text holds the car-project line first and the completed label second,
            // split on newline. A missing line becomes an empty title instead of an index error.
            var txtParams = "menu.CAR_PROJECT_COMPLETED_FULL".LocString().Split('\n');
            var carMakeVehicleData = txtParams.Length != 0 ? txtParams[0] : "";
            var label = txtParams.Length > 1 ? txtParams[1] : "";

            // The label uses font size 200, twice that of the car-project line, and is placed
            // below that line further down.
            _completedLabel = CreateCarUnlockTitle(label, rect.Width, 200);
            _completedLabel.Name = "no_sound";
            _projectCompletedContainer.AddChild(_completedLabel);
            _completedLabel.Visible = MenuUtils.s_dbgToggleVisualInCarUnlock;

            _carProject = CreateCarUnlockTitle(carMakeVehicleData, rect.Width, 100);
            _carProject.Name = "no_sound";
            _projectCompletedContainer.AddChild(_carProject);
            _carProject.Visible = MenuUtils.s_dbgToggleVisualInCarUnlock;

            // Stacks the label under the car-project text with a 40 unit gap, so the container's
            // height spans both titles before it is centred.
            _completedLabel.Y = _carProject.TextHeight + 40;

            // Centres the container using its measured size; for example, a viewport at X 0 and
            // width 1920 with a container 1000 wide gives X = 0 + 960 - 500 = 460.
            _projectCompletedContainer.X = rect.X + rect.Width * 0.5f - _projectCompletedContainer.Width * 0.5f;
            _projectCompletedContainer.Y = rect.Y + rect.Height * 0.5f - _projectCompletedContainer.Height * 0.5f;
            _projectCompletedContainer.Visible = false;

            // --- Continue button ---
            _continueButton = MenuUtils.CreateNineSliceButton(598, 110,
                "Menus/assets/png/" + common.btn_generique_green, "menu.CONTINUE".LocString());
            _continueButton.Name = "CarUnlockPopupContinueButton";
            _continueButton.onClick += Hide;
            AddChild(_continueButton);
            _continueButton.Visible = false;
            _continueButton.X = rect.X + rect.Width * 0.5f - _continueButton.Width * 0.5f;
            // Bottom-centred with a 50 unit margin; a 1080-high viewport at Y 0 and a button 110
            // high give Y = 1080 - 110 - 50 = 920.
            _continueButton.Y = rect.Y + rect.Height - _continueButton.Height - 50;

            _timeBeforeClose = new Timer(2000);
            _timeBeforeClose.Tick += OnCanClose;
            _timeBeforeClose.Start();

            ShowMenuRoom();
            
            // With s_dbgToggleVisualInCarUnlock off, the titles and the button stay invisible, so
            // a tap anywhere on the stage closes the popup instead. Hide mirrors this condition
            // when it unsubscribes.
            if (!MenuUtils.s_dbgToggleVisualInCarUnlock)
            {
                Stage.TouchTap += OnTouchTapStage;
            }
        }

        private void OnTouchTapStage(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }

        private void ShowMenuRoom()
        {
            // The room is looked up by a fixed world path. When it is missing, no car, audio or
            // lighting change happens, but the showcase layer is still hidden and the titles still
            // animate.
            _menuRoom = Stage?.World.Root.FindComponent("/MenuRoom:CarUnlockRoom") as MenuRoomComponent;
            if (_menuRoom != null)
            {
                //Add car lights
                _vfxPathRedBackLight = _carData.VfxTableRef?
                    .Where(vfx => vfx.VFXElementID == "Rearlight")
                    .FirstOrDefault()?.VFXPath;

                _vfxPathFrontLight = _carData.VfxTableRef?
                    .Where(vfx => vfx.VFXElementID == "Frontlight")
                    .FirstOrDefault()?.VFXPath;

                // Maps the static car loader to this car's model so the room loads it.
                _menuRoom?.ShowMenuRoom(new Dictionary<string, string>()
                {
                    { VisualLoaderDefinitions.StaticCarLoader, _carData.ModelPath }
                });

                AudioHUDTrackerComponent audioHUDComponent
                    = GameApplication.Instance?.World?.Root.GetChildByName("Audio")?.GetComponent<AudioHUDTrackerComponent>();

                if (audioHUDComponent != null)
                {
                    audioHUDComponent.OnCutscenePlayed(true, "Cutscene_New_Car_Unlocked");
                }

                // Runs after the room finishes loading: the car gets its wheel pose and lights,
                // and the CarPaintRefl material's MainColor becomes the global lightmap
                // multiplier. Each lookup is checked, so a missing loader, material or parameter
                // just skips that step.
                onRoomLoaded = (sender, e) =>
                {
                    var loader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.StaticCarLoader);
                    if (loader != null && loader.LastObjectLoaded != null)
                    {
                        RotateWheels(loader.LastObjectLoaded);                        

                        GameObject materials = loader.LastObjectLoaded.GetChildByName("Materials", false);
                        var material = materials?.AllComponents
                            .Where(c => c.Name == "CarPaintRefl")
                            .FirstOrDefault();

                        if (material is MaterialComponent m)
                        {
                            var mainColorValue = m.GetParameterValue("MainColor");

                            if(mainColorValue != null)
                            {
                                var carColor = (Ixtarex.Engine.Color)mainColorValue;

                                ImageBasedLightingManager ibl = Stage.World.WorldComponents.GetComponent<Game.Components.Graphics.IBL.ImageBasedLightingManager>();
                                if (ibl != null)
                                {
                                    // Saved before being overwritten, so Hide and Destroy can put
                                    // the previous multiplier back.
                                    _savedLightColor = ibl.GlobalLightmapMultiplier;
                                    ibl.GlobalLightmapMultiplier = carColor.ToVector4();
                                }
                            }
                        }
                    }

                    // Detaches itself after its first run, so a later room load does not repaint
                    // or respawn effects.
                    _menuRoom.OnRoomLoaded -= onRoomLoaded;
                };

                _menuRoom.OnRoomLoaded += onRoomLoaded;
            }

            // Hidden here and shown again in Hide when the room hides successfully or was not found.
            Root.SetShowCaseLayerVisibility(false);

            // Starts whether or not the room was found, so the title sequence never waits on
            // loading.
            StartTextAnimation();
        }

        /// <summary>
        /// Poses the freshly loaded model and lights it.
        /// </summary>
        private void RotateWheels(GameObject car)
        {
            var wheelFL = car.FindObjectsByName("Left_Front_Wheel_Suspension_CTRL", GameExt.FindDirection.Down)
                .FirstOrDefault();
            var wheelFR = car.FindObjectsByName("Right_Front_Wheel_Suspension_CTRL", GameExt.FindDirection.Down)
                .FirstOrDefault();
            // Both front wheel controllers must exist before either is turned. Both get the same
            // -20 degree rotation about the Y axis, so the front wheels show steered.
            if (wheelFL != null && wheelFR != null)
            {
                var wheelRotation = GameExQuat.FromEulerDeg(new Vector3(0, -20, 0));
                wheelFL.LocalRotation = wheelRotation;
                wheelFR.LocalRotation = wheelRotation;
            }

            Stage.World.GetGlobalComponent<VFXManager>()?.CheckVfxsUnrooted();

            GameObject _goLightRL = car.FindObject(
                car.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Rear_Light_FX");
            GameObject _goLightRR = car.FindObject(
                car.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Rear_Light_FX");
            GameObject _goLightFR = car.FindObject(
                car.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Front_Light_FX");
            GameObject _goLightFL = car.FindObject(
                car.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Front_Light_FX");

            // Effects spawn only when all four light anchors exist under the fixed chassis path.
            // The two rear anchors get the rear-light effect and the two front anchors get the
            // front-light effect, each with the "loop" argument.
            if (_goLightRL != null && _goLightRR != null && _goLightFR != null && _goLightFL != null)
            {
                Stage.World.GetGlobalComponent<VFXManager>()?.SpawnVFXOnObject(_goLightRL, _vfxPathRedBackLight,
                    "loop", 1.0F, true, true, new Vector3(),
                    null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd,
                    CreateOptions.Synchronous | CreateOptions.None);
                Stage.World.GetGlobalComponent<VFXManager>()?.SpawnVFXOnObject(_goLightRR, _vfxPathRedBackLight,
                    "loop", 1.0F, true, true, new Vector3(),
                    null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd,
                    CreateOptions.Synchronous | CreateOptions.None);
                Stage.World.GetGlobalComponent<VFXManager>()?.SpawnVFXOnObject(_goLightFR, _vfxPathFrontLight,
                    "loop", 1.0F, true, true, new Vector3(),
                    null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd,
                    CreateOptions.Synchronous | CreateOptions.None);
                Stage.World.GetGlobalComponent<VFXManager>()?.SpawnVFXOnObject(_goLightFL, _vfxPathFrontLight,
                    "loop", 1.0F, true, true, new Vector3(),
                    null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd,
                    CreateOptions.Synchronous | CreateOptions.None);
            }
        }

        private void RefreshCarInfo()
        {
            var carInfo = new ContainerControl();
            var carLogo = new BitmapBase();
            carLogo.Img = _carMake.Img;
            var carLogoMask = new Sprite();
            carLogoMask.Graphics.BeginFill(0x0);
            carLogoMask.Graphics.DrawRect(0, 0, carLogo.Width, carLogo.Height);
            carLogoMask.Graphics.EndFill();
            carLogoMask.Alpha = 0.3f;
            carInfo.AddChild(carLogoMask);
            carInfo.AddChild(carLogo);
            var carNameTf = new Textfield
            {
                TextColor = 0x111111,
                Multiline = false,
                WordWrap = false,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Center,
                AntiSpillType = AntiSpillType.None,
                Width = carLogo.Width * 2,
                Height = 256,
                FontSize = 65,
                FontName = "Raleway_SemiBoldItalic",
                Text = _carData.ShortName.LocString().ToLocalUpper()
            };
            carNameTf.BlendMode = BlendMode.HardLight;
            carInfo.AddChild(carNameTf);
            var carMakeTf = new Textfield
            {
                TextColor = 0x111111,
                Multiline = false,
                AntiSpillType = AntiSpillType.None,
                WordWrap = false,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Center,
                Width = carLogo.Width * 2,
                Height = 256,
                FontSize = 45,
                FontName = "Raleway_SemiBoldItalic",
                Text = _carMake.NameCaps.LocString()
            };
            carMakeTf.BlendMode = BlendMode.HardLight;
            carInfo.AddChild(carMakeTf);
            carMakeTf.Y = carLogo.Height + 10;
            carNameTf.Y = carMakeTf.Y + carMakeTf.TextHeight;
            _bitmapDataTest = new BitmapData((int) carInfo.Width, (int) carInfo.Height, true);
            _bitmapDataTest.Clear();
            _bitmapDataTest.Draw(carInfo);
        }

        private void BindToMaterial()
        {
            var loaderOne = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.LoaderOne);
            if (loaderOne.LastObjectLoaded != null)
            {
                var logo3D = loaderOne.LastObjectLoaded.GetChildByName("Brand_name", false);

                var materialComponents = logo3D.AllComponents.Where(c => c.Name == "_1_-_Default");
                if (materialComponents.FirstOrDefault() is MaterialComponent m)
                {
                    IMaterialParameter param = m.Material.GetParameter("DiffuseSampler");
                    param.SetValueTexture(_bitmapDataTest.TextureHandle);
                }
            }
        }

        private void StartTextAnimation()
        {
            // Records the resting X positions so the tweens can return the titles there after they
            // are moved 100 units left and made nearly transparent.
            var carProjectOriginalX = _carProject.X;
            var completedLabelOriginalX = _completedLabel.X;

            _carProject.Alpha = 0.00001f;
            _carProject.X -= 100;

            _completedLabel.Alpha = 0.00001f;
            _completedLabel.X -= 100;
		
			if(MenuUtils.s_dbgToggleVisualInCarUnlock)
			{
				_projectCompletedContainer.Visible = true;
			}

            // Slides the car-project line back to its resting X while raising alpha to 1, with a
            // Back ease-out.
            _carProjectAnim = Tween.To(
                _carProject, 420,
                new TweenProperties(
                    new
                    {
                        X = carProjectOriginalX,
                        Alpha = 1f,
                    },
                    800,
                    Back.EaseOut
                )
            );

            // Only this tween carries OnComplete, so the label's timing (1050 against 800 for the
            // other title) decides when OnTitleShown starts.
            _completedLabelAnim = Tween.To(
                _completedLabel, 420,
                new TweenProperties(
                    new
                    {
                        X = completedLabelOriginalX,
                        Alpha = 1f,
                    },
                    1050,
                    Back.EaseOut
                )
                {
                    OnComplete = OnTitleShown
                }
            );
        }


        /// <summary>
        /// Second stage: both titles continue 100 units past their resting X while fading to zero
        /// with a Back ease-in. The four-second delayed call then starts the button stage. The
        /// tween fields are reassigned with the new tweens.
        /// </summary>
        private void OnTitleShown(object sender)
        {
            _carProjectAnim = Tween.To(
                _carProject, 420,
                new TweenProperties(
                    new
                    {
                        X = _carProject.X + 100,
                        Alpha = 0f,
                    },
                    500,
                    Back.EaseIn
                )
            );

            _completedLabelAnim = Tween.To(
                _completedLabel, 420,
                new TweenProperties(
                    new
                    {
                        X = _completedLabel.X + 100,
                        Alpha = 0f
                    },
                    650,
                    Back.EaseIn
                )
            );

            _delayForPart2 = Tween.DelayedCall(4000, OnShowPart2);
        }

        /// <summary>
        /// Final stage: hides both titles and fades the continue button from near zero to full
        /// alpha with a quartic ease-out. The button is made visible only when
        /// s_dbgToggleVisualInCarUnlock is on; otherwise the stage tap remains the way to close.
        /// </summary>
        private void OnShowPart2(object sender)
        {
            _carProject.Visible = false;
            _completedLabel.Visible = false;
            _continueButton.Alpha = 0.00001f;
			
			if(MenuUtils.s_dbgToggleVisualInCarUnlock)
			{
				_continueButton.Visible = true;
			}

            _continueButtonAnim = Tween.To(
                _continueButton, 420,
                new TweenProperties(
                    new
                    {
                        Alpha = 1f
                    },
                    1050,
                    Quartic.EaseOut
                )
            );
        }

        private void OnCanClose(object sender, EventArgs e)
        {
            _timeBeforeClose.Tick -= OnCanClose;
            _timeBeforeClose.Stop();
        }

        private void OnCaptureTouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (!(sender is FancyButton))
            {
                Hide();
            }
        }

        public override void Hide()
        {
            if (!MenuUtils.s_dbgToggleVisualInCarUnlock)
            {
                Stage.TouchTap -= OnTouchTapStage;
            }
            
            // Everything in this branch runs only when HideMenuRoom reports success; if it fails,
            // the popup stays shown.
            if (_menuRoom != null)
            {
                // Removes the load handler in case the room never finished loading, so a late load
                // cannot touch the car or lighting after closing.
                _menuRoom.OnRoomLoaded -= onRoomLoaded;
                if (_menuRoom.HideMenuRoom(true))
                {
                    AudioHUDTrackerComponent audioHUDComponent
                        = GameApplication.Instance?.World?.Root.GetChildByName("Audio")?.GetComponent<AudioHUDTrackerComponent>();

                    if (audioHUDComponent != null)
                    {
                        // Ends the cutscene audio state that ShowMenuRoom started.
                        audioHUDComponent.OnCutscenePlayed(false, "");
                    }

                    ImageBasedLightingManager ibl = Stage.World.WorldComponents.GetComponent<Game.Components.Graphics.IBL.ImageBasedLightingManager>();
                    if (ibl != null && _savedLightColor != Vector4.Zero)
                    {
						ibl.GlobalLightmapMultiplier = _savedLightColor;
					}

                    // Rebuilds the trials navigation chain in order (class, then car campaign for
                    // the race's car class, then race) so those menus sit beneath the screens
                    // pushed after them.
                    if (_data.trialsRaceSelectionMenuArg != null)
					{
                       Root.MenuStack.Push(typeof(TrialsClassSelection));
                        var arg = new TrialsCarSelectionsMenuArg();
                        arg.CarClass = _data.trialsRaceSelectionMenuArg.RaceCampaign.CarClassRef;

                        Root.MenuStack.Push(typeof(TrialsCarCampaignSelection), arg);
                        Root.MenuStack.Push(typeof(TrialsRaceSelection), _data.trialsRaceSelectionMenuArg);
                    }

					if (_data.raceCareerMenuArgs != null)
					{
						Root.MenuStack.Push(typeof(RaceCareerMenu), _data.raceCareerMenuArgs);
					}

                    Root.SetShowCaseLayerVisibility(true);

                    Stage.CaptureTouchTap -= OnCaptureTouchTap;

                    CarCenterArgs carCenter = new CarCenterArgs();
                    carCenter.CarID = _carData.Id;
					
					//First call after closing popup
					if(_data.Interactions != null)
					{
						_data.Interactions.StateChanged(Game.Tutorial.MenusTypes.CarCenter, MenuInteractions.MenuStates.ButtonPressed);		
					}
					
					// Pushed last, so the car centre for the unlocked car lands on top of any
					// menus pushed above.
					Root.MenuStack.Push(typeof(CarCenterV2), carCenter);

                    base.Hide();
                }
            }
            else
            {
                // With no room, only the showcase layer hidden in ShowMenuRoom needs restoring
                // before closing.
                Root.SetShowCaseLayerVisibility(true);
                base.Hide();
            }
        }

        /// <summary>
        /// Restores the lightmap again on teardown, with the same non-zero guard, which covers a
        /// popup destroyed without a successful Hide.
        /// </summary>
        protected override void Destroy(object sender, EventArgs e)
        {
            base.Destroy(sender, e);

            ImageBasedLightingManager ibl = Stage.World.WorldComponents.GetComponent<Game.Components.Graphics.IBL.ImageBasedLightingManager>();
            if (ibl != null && _savedLightColor != Vector4.Zero)
            {
                ibl.GlobalLightmapMultiplier = _savedLightColor;
			}
        }

        /// <summary>
        /// Builds one centred title line of the given width. The pivot is set to the middle of its
        /// box so it is positioned and animated around its centre. Two glow filters are stacked: a
        /// wide soft glow (blur 50, strength 2), then a tight stronger one (blur 5, strength 3.5).
        /// The blur and strength passed to each constructor are overwritten by the assignments that
        /// follow.
        /// </summary>
        TextBase CreateCarUnlockTitle(string text, float width, int fontSize = 100)
        {
            TextBase carUnlockTitle = new TextBase();
            carUnlockTitle.Width = width;

            carUnlockTitle.FontSize = fontSize;
            carUnlockTitle.FontName = "Raleway_SemiBoldItalic";
            carUnlockTitle.TextColor = 0xE1FEEE;
            carUnlockTitle.AntiSpillType = AntiSpillType.None;
            carUnlockTitle.Align = TextFormatAlign.Center;
            carUnlockTitle.VAlign = TextFormatVAlign.Center;

            carUnlockTitle.Text = text;

            carUnlockTitle.Pivot = new Vector2(carUnlockTitle.Width / 2, carUnlockTitle.Height / 2);

            var glowFilter1 = new GlowFilter(new Color32(76, 185, 253, 255), 6, 6, 2, false);
            
            glowFilter1.BlurX = 50;
            glowFilter1.BlurY = 50;
            glowFilter1.Strength = 2;
            var glowFilter2 = new GlowFilter(new Color32(40, 152, 221, 255), 6, 6, 2, false);
            glowFilter2.BlurX = 5;
            glowFilter2.BlurY = 5;
            glowFilter2.Strength = 3.5f;
            carUnlockTitle.Filters = new Filter[] { glowFilter1, glowFilter2 };

            return carUnlockTitle;
        }
    }
}

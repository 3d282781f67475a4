/*
 * Shows a congratulations popup when a car is ready to gain a rank or a tier. It then either waits
 * for the player to confirm or, in some non-redirect cases, plays the celebration at once and
 * commits the upgrade. ElementsSetup builds the fixed frame once: blocker, window, header, footer
 * and middle. Show fills that frame from the CarUpArgs and branches to the rank or tier setup,
 * which adds the mode's button, power rating texts and a hidden celebration animation. Confirming
 * runs a chain of tweens: window shrink, background lines effect plus animation, a delay, the
 * animation's own shrink, then Hide. Flags set along the way are reported through GetClosingArgs.
 */
using System.Linq;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using Newtonsoft.Json.Linq;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Menus.HUD;
using UserInterface.Config;
using Game;

namespace UserInterface.Popups.CarUpgrade
{
    public class CarRankOrTierUpPopup : PopupBase, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// _starTween holds the final shrink tween of whichever celebration plays, star or tier,
        /// and _starDelay holds the delay before it; Hide stops both so neither calls back once the
        /// popup is gone.
        /// </summary>
        private Ixtarex.Engine.UI.Animation.Tween _starTween, _starDelay;
        /// <summary>
        /// Created only in rank mode, so it stays null in tier mode.
        /// </summary>
        private BigStarContainer _starAnimation;
        private Ixtarex.Engine.UI.Sprites.RectangleSprite _blocker;
        private UserInterface.Widgets.FlatGrey.TopBarWindow _window;
        private Ixtarex.Engine.UI.Controls.ContainerControl _mainContainer;
        private CarUpArgs _data;
        private Ixtarex.Engine.UI.Controls.ContainerControl _header;
        private UserInterface.Controls.BitmapBase _raceClassImage;
        private UserInterface.Controls.TextBase _carMake, _carName;
        private Ixtarex.Engine.UI.Controls.ContainerControl _middle;
        private UserInterface.Controls.BitmapBase _carImage;
        private UserInterface.Controls.TextBase _readyLabel;
        private Ixtarex.Engine.UI.Controls.ContainerControl _tierContainer;
        /// <summary>
        /// Selects which setup method Show runs and which celebration animation OnAnimComplete
        /// reveals.
        /// </summary>
        public enum CarUpMode
        {
            Tier,
            Rank
        }
        /// <summary>
        /// Created only in tier mode and null in rank mode, so OnAnimComplete must only take its
        /// tier branch while in tier mode.
        /// </summary>
        private TierUpAnim _tierUpAnim;
        private Ixtarex.Engine.UI.Controls.ContainerControl _prBox;
        private UserInterface.Controls.TextBase _prValue, _prValueAdded;
        private UserInterface.Components.Generic.CarStarDisplay _starDisplay;
        private Ixtarex.Engine.UI.VFX.VFX _pop, _lines;
        private Ixtarex.Engine.UI.Flash.Media.WorldDisplay _popContainer, _linesContainer;
        public CarUpArgs Data { get => _data; }

        /// <summary>
        /// These flags are written by the confirm, close and back-key handlers and by the automatic
        /// confirm paths, and are copied into the closing args by GetClosingArgs.
        /// </summary>
        private bool _wasUnlock = false;
        private bool _wasRedirect = false;
        private bool _wasConfirmed = false;
        private bool _wasClose = false;

        private Ixtarex.Engine.UI.Controls.ContainerControl _footer;
        private UserInterface.Widgets.FancyButton _confirmButton;
        public CarRankOrTierUpPopup()
        {
            Name = "CarRankOrTierUpPopup";
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            var vp = LocalViewport;
            // Dims the whole viewport at 40% black; it is added first, so it draws beneath every
            // other child.
            _blocker = new RectangleSprite(vp, Color32.Black, Color32.Black);
            _blocker.Alpha = 0.4f;
            AddChild(_blocker);

            // Added before _mainContainer, so the lines effect that OnAnimComplete places here
            // draws behind the window and the celebration animations; mouse input is off, so it
            // never intercepts taps.
            _linesContainer = new WorldDisplay();
            _linesContainer.MouseChildren = _linesContainer.MouseEnabled = false;
            AddChild(_linesContainer);

            _mainContainer = new ContainerControl();
            // Shifted down by the HUD top bar height and shortened by the same amount, so children
            // centred in it are centred in the area below the bar.
            _mainContainer.AnchorBounds = new Rectangle(0, 0, vp.Width, vp.Height - HUD.topBarHeight);
            _mainContainer.X = vp.X;
            _mainContainer.Y = vp.Y + HUD.topBarHeight;
            _mainContainer.MouseEnabled = false;
            AddChild(_mainContainer);

            // The 1260x760 window is centred in _mainContainer through its centre pivot and its
            // parent anchors.
            _window = new TopBarWindow(1260, 760, "menu.CONGRATULATIONS_EXCLAMATED".LocString(), TopBarWindow.Style.LargeMenu, 0.0f, false, false, "");
            _window.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            _window.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
            _window.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
            _window.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Middle;
            _mainContainer.AddChild(_window);

            _window.closeButton.TouchTap += OnClose;
            _window.closeButton.Name = "CarRankOrTierUpPopupCloseButton";

            // Order matters: CreateMiddle sizes itself from the header and footer heights, so it
            // must run after both.
            CreateHeader();
            CreateFooter();
            CreateMiddle();
        }

        void CreateHeader()
        {
            _header = new ContainerControl();
            // The header band is 150 tall, starts 50 below the top of the window content, and has
            // a 50% black backing.
            _header.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, 150);
            _window.content.AddChild(_header);
            _header.Y = 50;

            var rs = new RectangleSprite(_header.AnchorBounds, Color32.Black, Color32.Black);
            rs.Alpha = 0.5f;
            _header.AddChild(rs);

            _raceClassImage = new BitmapBase();
            _header.AddChild(_raceClassImage);

            _carMake = new TextBase();
            _carMake.Name = "_carMake";
            _carMake.FontSize = 30;
            _carMake.Width = _header.AnchorBounds.Width;
            _carMake.Height = 35;
            _carMake.FontName = "Raleway_SemiBoldItalic";
            _carMake.TextColor = 0xFFFFFF;
            _carMake.Align = TextFormatAlign.Left;
            _carMake.VAlign = TextFormatVAlign.Middle;
            _carMake.MouseEnabled = false;
            // Placeholder text; Show replaces it with the car's make and name.
            _carMake.Text = "1";
            _header.AddChild(_carMake);

            _carName = new TextBase();
            _carName.Name = "_carName";
            _carName.FontSize = 45;
            _carName.Height = 50;
            _carName.Width = _header.AnchorBounds.Width;
            _carName.FontName = "Raleway_SemiBoldItalic";
            _carName.TextColor = 0xFFFFFF;
            _carName.Align = TextFormatAlign.Left;
            _carName.VAlign = TextFormatVAlign.Middle;
            _carName.MouseEnabled = false;
            _carName.Text = "1";
            _header.AddChild(_carName);
        }

        void CreateMiddle()
        {
            _middle = new ContainerControl();
            // The middle fills what the header (150), the footer (175) and 60 of spacing leave;
            // with content height H it is H - 385 tall and starts at Y 200, right under the
            // header.
            _middle.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _footer.AnchorBounds.Height - _header.AnchorBounds.Height - (20 * 3));
            _window.content.AddChild(_middle);
            _middle.Y = _header.Y + _header.AnchorBounds.Height;

            _carImage = new BitmapBase();
            _middle.AddChild(_carImage);

            _readyLabel = new TextBase();
            _readyLabel.Name = "_readyLabel ";
            _readyLabel.FontSize = 50;
            _readyLabel.Width = _header.AnchorBounds.Width;
            _readyLabel.Height = 60;
            _readyLabel.FontName = "rajdhani_semibold";
            _readyLabel.TextColor = 0xB6ECFF;
            _readyLabel.Align = TextFormatAlign.Left;
            _readyLabel.VAlign = TextFormatVAlign.Middle;
            _readyLabel.Filters = TextColors.BlueShadow;
            _readyLabel.MouseEnabled = false;
            _readyLabel.Text = "1";
            _readyLabel.X = 60;
            _readyLabel.Y = 27;
            _middle.AddChild(_readyLabel);

            _prBox = new ContainerControl();
            // The power rating box is 612x85 and sits 40 above the bottom of the middle area.
            _prBox.AnchorBounds = new Rectangle(0, 0, 435 + (170 * 1) + (7 * 1), 85);
            _middle.AddChild(_prBox);
            _prBox.Y = _middle.AnchorBounds.Height - _prBox.AnchorBounds.Height - 40;

            // A translucent skewed band shifted 18 to the left, with the rectangle r set as its
            // mask so its drawing is limited to the box bounds.
            var mask = new SkewedMask(_prBox.AnchorBounds.Width, _prBox.AnchorBounds.Height, 18, false, 0xffffff, false);
            mask.Alpha = 0.5f;
            mask.X = -18;
            _prBox.AddChild(mask);

            var r = new RectangleSprite(new Rectangle(0, 0, _prBox.AnchorBounds.Width, 85), Color32.Black, Color32.Black);
            _prBox.AddChild(r);
            mask.Mask = r;

            // Shows the current power rating; _prValueAdded shows the gain in green, and
            // AlignPRText places it to the right.
            _prValue = new TextBase();
            _prValue.Name = "_prValue ";
            _prValue.FontSize = 65;
            _prValue.Height = _prBox.AnchorBounds.Height;
            _prValue.Width = _header.AnchorBounds.Width;
            _prValue.FontName = "rajdhani_semibold";
            _prValue.TextColor = 0xFFFFFF;
            _prValue.Align = TextFormatAlign.Left;
            _prValue.VAlign = TextFormatVAlign.Middle;
            _prValue.Filters = TextColors.BlueShadow;
            _prValue.MouseEnabled = false;
            _prValue.Text = "1";
            _prBox.AddChild(_prValue);

            _prValueAdded = new TextBase();
            _prValueAdded.Name = "_prValueAdded ";
            _prValueAdded.FontSize = 65;
            _prValueAdded.Width = _header.AnchorBounds.Width;
            _prValueAdded.Height = _prBox.AnchorBounds.Height;
            _prValueAdded.FontName = "rajdhani_semibold";
            _prValueAdded.TextColor = 0xC0FC10;
            _prValueAdded.Align = TextFormatAlign.Left;
            _prValueAdded.VAlign = TextFormatVAlign.Middle;
            _prValueAdded.Filters = TextColors.LightGreenShadow;
            _prValueAdded.MouseEnabled = false;
            _prValueAdded.Text = "1";
            _prBox.AddChild(_prValueAdded);
        }

        void CreateFooter()
        {
            _footer = new ContainerControl();
            _footer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, 175);
            _window.content.AddChild(_footer);
            // The footer sits 20 above the bottom of the window content.
            _footer.Y = _window.content.AnchorBounds.Height - _footer.AnchorBounds.Height - 20;

            var rs = new RectangleSprite(_footer.AnchorBounds, Color32.Black, Color32.Black);
            rs.Alpha = 0.5f;
            _footer.AddChild(rs);
        }

        public override void Show(PopupData data)
        {
            base.Show(data);
            // Precondition: data.Data must be a CarUpArgs, because every later member uses _data
            // without a null check.
            _data = data.Data as CarUpArgs;

            _raceClassImage.Img = MenuUtils.GetClassImage(_data.CarInfo.Data.CarClass, true);
            // Width is fixed at 130 and ScaleY is copied from ScaleX to keep the aspect ratio; the
            // image is then centred vertically in the header.
            _raceClassImage.Width = 130;
            _raceClassImage.ScaleY = _raceClassImage.ScaleX;
            _raceClassImage.X = 55;
            _raceClassImage.Y = _header.AnchorBounds.Height * 0.5f - _raceClassImage.Height * 0.5f;

            // The car's brand must exist in CarMakes.Table, since the result is used without a
            // null check.
            var make = CarMakes.Table.Where(cm => cm.Id == _data.CarInfo.Data.BrandID.Data.Id).FirstOrDefault();
            _carMake.Text = make.NameCaps.LocString();
            _carMake.X = _raceClassImage.X + _raceClassImage.Width + 20;
            // The make is top-aligned with the class badge, and the name below is bottom-aligned
            // with it (badge bottom minus the text height).
            _carMake.Y = _raceClassImage.Y;

            _carName.Text = _data.CarInfo.Data.ShortName.LocString().ToLocalUpper();
            _carName.X = _raceClassImage.X + _raceClassImage.Width + 15;
            _carName.Y = _raceClassImage.Y + _raceClassImage.Height - _carName.TextHeight;

            _carImage.Img = _data.CarInfo.Data.ImagePreviewPath;
            _carImage.Width = 540;
            _carImage.ScaleY = _carImage.ScaleX;
            // The car image is 540 wide, keeps its aspect ratio, has its right edge 40 from the
            // right of the middle area and is centred vertically.
            _carImage.X = _middle.AnchorBounds.Width - _carImage.Width - 40;
            _carImage.Y = _middle.AnchorBounds.Height * 0.5f - _carImage.Height * 0.5f;

            // Both setup methods create _confirmButton and fill the rating texts, so the touch
            // handlers rely on Show having run.
            switch (_data.Mode)
            {
                case CarUpMode.Tier:
                    SetUpTierMode();
                    break;
                case CarUpMode.Rank:
                    SetUpRankMode();
                    break;
            }
        }

        public override PopupEventArgs GetClosingArgs()
        {
            // Mode and CarData are read from _data, so the closing args are only valid once Show
            // has set it.
            PopupEventArgs ret = new PopupEventArgs
            {
                type = typeof(CarRankOrTierUpPopup),
                data = new CarUpClosingArgs()
            };
            (ret.data as CarUpClosingArgs).IsRedirect = _wasRedirect;
            (ret.data as CarUpClosingArgs).IsUnlock = _wasUnlock;
            (ret.data as CarUpClosingArgs).WasClose = _wasClose;
            (ret.data as CarUpClosingArgs).ConfirmedUpgrade = _wasConfirmed;
            (ret.data as CarUpClosingArgs).Mode = _data.Mode;
            (ret.data as CarUpClosingArgs).CarData = _data.CarInfo.Data;

            return ret;
        }

        void SetUpRankMode()
        {
            // The star celebration is 350 narrower than the main area, centred in it, and hidden
            // until OnAnimComplete reveals it.
            _starAnimation = new BigStarContainer(_mainContainer.AnchorBounds.Width - 350, _mainContainer.AnchorBounds.Height);
            _mainContainer.AddChild(_starAnimation);
            _starAnimation.SetContent((PlayerProgressionComponent.CarInfo)_data.CarInfo, true, false);
            _starAnimation.X = _mainContainer.AnchorBounds.Width * 0.5f - _starAnimation.AnchorBounds.Width * 0.5f;
            _starAnimation.Y = _mainContainer.AnchorBounds.Height * 0.5f - _starAnimation.AnchorBounds.Height * 0.5f;
            _starAnimation.Visible = false;

            ICarStats stats = _data.CarInfo.Stats.ToPowerRatingStats();
            // The difference in stats that the next rank brings, converted below into a power
            // rating gain.
            ICarStats diffPower = (_data.CarInfo as PlayerProgressionComponent.CarInfo).GetDiffPowerStatsForNextRank();

            float previousStats = stats.ToPowerRating();
            // Future PR is the current power stats plus the rank difference, converted to a
            // rating; the cast expects ToPowerRatingStats to return a CarPowerRatings.
            float futureStats = (stats as CarPowerRatings).Add(diffPower).ToPowerRating();


            _prValue.Text = ((int)GameMath.Round(previousStats)).LocNumber() + " " + "menu.PR".LocString();
            // Each value is rounded before subtracting: previous 412.6 and future 437.2 show "413
            // PR" and "+24" (437 - 413), not the 25 that rounding the raw 24.6 gain would give.
            _prValueAdded.Text = "+" + ((int)GameMath.Round(futureStats) - (int)GameMath.Round(previousStats)).LocNumber() + " " + "menu.PR".LocString();

            // A locked car gets unlock wording, and its gain text is cleared so only the current
            // rating shows.
            if (!_data.CarInfo.IsUnlocked)
            {
                _readyLabel.Text = "menu.UNLOCK_READY".LocString();
                _confirmButton = MenuUtils.CreateNineSliceButton(415, 75, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "menu.UNLOCK_CAPS".LocString(), 40, 0x3A3532, TextFormatAlign.Center, null, 0, 0f, 20, false, true, "", "rajdhani_semibold");
                _prValueAdded.Text = "";
            }
            else
            {
                _readyLabel.Text = "menu.RANK_UP_READY".LocString();
                _confirmButton = MenuUtils.CreateNineSliceButton(415, 75, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "menu.RANK_UP".LocString(), 40, 0x3A3532, TextFormatAlign.Center, null, 0, 0f, 20, false, true, "", "rajdhani_semibold");
            }

            _confirmButton.X = _footer.AnchorBounds.Width * 0.5f - _confirmButton.AnchorBounds.Width * 0.5f;
            _confirmButton.Y = _footer.AnchorBounds.Height * 0.5f - _confirmButton.AnchorBounds.Height * 0.5f;
            _confirmButton.TouchTap += OnConfirmRank;
            _confirmButton.Name = "ConfirmButton";
            _footer.AddChild(_confirmButton);

            // Registers the button with the tutorial interactions when some are given; Hide clears
            // the same key.
            if (_data.MenuInteractions != null)
            {
                _data.MenuInteractions.RegisterControl(Game.Tutorial.MenusTypes.UpgradeCarRankConfirmButton, _confirmButton);
            }

            // Must run after both rating texts are final, because it measures _prValue's text
            // width.
            AlignPRText();

            _starDisplay = new CarStarDisplay(460, 40);
            _starDisplay.X = 60;
            _starDisplay.Y = _readyLabel.Y + _readyLabel.TextHeight + 15;
            _middle.AddChild(_starDisplay);
            _starDisplay.SetContent((PlayerProgressionComponent.CarInfo)_data.CarInfo, true, false);

            // An unlocked car that is not a redirect skips the window: the celebration starts at
            // once, the rank-up is paid and the result counts as confirmed. Locked or redirect
            // cases wait for the button.
            if (_data.CarInfo.IsUnlocked && !_data.IsRedirect)
            {
                _window.Visible = false;
                OnAnimComplete(null);
                _wasConfirmed = true;

                var prog = GameExt.GetPlayerProgression(GameDll.World);
                prog.PayForCarRankUp((PlayerProgressionComponent.CarInfo)_data.CarInfo);
            }
        }

        void OnConfirmRank(object sender, TouchEventArgs touchEvent)
        {
            // Disabling the button stops repeated taps from starting the flow twice.
            _confirmButton.MouseChildren = _confirmButton.MouseEnabled = false;

            if (_data.IsRedirect)
            {
                // In a redirect, nothing is committed here; the flags tell the caller whether an
                // unlock or a rank-up was asked for.
                _wasUnlock = !_data.CarInfo.IsUnlocked;
                _wasRedirect = true;
                Hide();
            }
            else
            {
                if (!_data.CarInfo.IsUnlocked)
                {
                    _wasUnlock = true;
                }

                _wasConfirmed = true;


                // An unlock closes at once without animating. This also keeps OnAnimComplete from
                // running with _wasUnlock set, which would send rank mode down the tier branch,
                // where _tierUpAnim is null.
                if (_wasUnlock)
                {
                    Hide();
                    return;
                }

                StartShrinkAnim(); ;
            }
        }

        public override void Hide()
        {
            base.Hide();

            // Stopping every pending tween keeps OnAnimComplete, the delayed shrinks and
            // OnStarAnimComplete from firing after the popup has hidden.
            _starDelay?.Stop();
            _starTween?.Stop();
            _delayHide?.Stop();
            _windowAnim?.Stop();

            // Unloads the loaded effects and clears the references, so a second Hide does not
            // unload them again.
            if (_pop != null)
                this.UnloadVFX(ref _pop);
            if (_lines != null)
                this.UnloadVFX(ref _lines);

            _pop = null;
            _lines = null;

            // The null-conditional calls cover a container that was never created.
            _linesContainer?.Dispose();
            _popContainer?.Dispose();

            if (_data.MenuInteractions != null)
            {
                _data.MenuInteractions.ClearRegisteredControl(Game.Tutorial.MenusTypes.UpgradeCarRankConfirmButton);
            }
        }

        void SetUpTierMode()
        {
            _readyLabel.Text = "menu.TIER_UP_READY".LocString();
            _confirmButton = MenuUtils.CreateNineSliceButton(415, 75, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "menu.TIER_UP".LocString(), 40, 0x3A3532, TextFormatAlign.Center, null, 0, 0f, 20, false, true, "", "rajdhani_semibold");
            _confirmButton.X = _footer.AnchorBounds.Width * 0.5f - _confirmButton.AnchorBounds.Width * 0.5f;
            _confirmButton.Y = _footer.AnchorBounds.Height * 0.5f - _confirmButton.AnchorBounds.Height * 0.5f;
            _confirmButton.Name = "ConfirmButton";
            _confirmButton.TouchTap += ConfirmTierUp;
            _footer.AddChild(_confirmButton);

            // get tier
            ICarStats diffPower = (_data.CarInfo as PlayerProgressionComponent.CarInfo).GetDiffPowerStatsForNextTier();
            // Uses the raw stats' rating, whereas rank mode converts to power stats first; the
            // future rating is current plus the tier difference, e.g. 500.4 + 49.8 = 550.2, shown
            // as "500 PR" and "+50".
            float currentStats = _data.CarInfo.Stats.ToPowerRating();
            float tierTo = diffPower.ToPowerRating();
            float futureStats = currentStats + tierTo;

            _prValue.Text = ((int)GameMath.Round(currentStats)).LocNumber() + " " + "menu.PR".LocString();
            _prValueAdded.Text = "+" + ((int)GameMath.Round(futureStats) - (int)GameMath.Round(currentStats)).LocNumber() + " " + "menu.PR".LocString();

            // The tier celebration is 150 narrower than the main area, 200 tall, centred in it and
            // hidden until OnAnimComplete; it starts from the car's current tier.
            _tierUpAnim = new TierUpAnim(_mainContainer.AnchorBounds.Width - 150, 200);
            _mainContainer.AddChild(_tierUpAnim);
            _tierUpAnim.NormalizedPivot = new Vector2(0.5f, 0.5f);
            _tierUpAnim.Visible = false;
            _tierUpAnim.X = _mainContainer.AnchorBounds.Width * 0.5f - _tierUpAnim.AnchorBounds.Width * 0.5f;
            _tierUpAnim.Y = _mainContainer.AnchorBounds.Height * 0.5f - _tierUpAnim.AnchorBounds.Height * 0.5f;
            _tierUpAnim.SetContent(_data.CarInfo.Tier);


            AlignPRText();
            CreateTierContainer();

            // Outside a redirect, the tier-up is validated and the celebration played right away
            // with the window hidden; a redirect waits for the button.
            if (!_data.IsRedirect)
            {
                _window.Visible = false;
                OnAnimComplete(null);
                _wasConfirmed = true;

                var prog = GameExt.GetPlayerProgression(GameDll.World);
                prog.ValidateCarTierUp((PlayerProgressionComponent.CarInfo)_data.CarInfo);
            }
        }

        void AlignPRText()
        {
            _prValue.X = 60;
            // The gain text starts 25 past the measured width of the current value: a width of 180
            // puts it at X 265.
            _prValueAdded.X = _prValue.X + _prValue.TextWidth + 25;
        }

        void ConfirmTierUp(object sender, TouchEventArgs touchEvent)
        {
            _confirmButton.MouseChildren = _confirmButton.MouseEnabled = false;

            // A redirect only records the request and closes; outside a redirect the tier-up is
            // validated before the shrink animation starts.
            if (_data.IsRedirect)
            {
                _wasRedirect = true;
                Hide();
            }
            else
            {
                _wasConfirmed = true;
                var prog = GameExt.GetPlayerProgression(GameDll.World);
                prog.ValidateCarTierUp((PlayerProgressionComponent.CarInfo)_data.CarInfo);
                StartShrinkAnim();
            }
        }

        Tween _windowAnim;
        Tween _delayHide;
        void StartShrinkAnim()
        {
            // Shrinks the window toward 5% scale and fades it out; Back.EaseIn dips back slightly
            // before speeding up. When the tween completes, the celebration starts.
            _windowAnim = Tween.To(_window, 420f, new TweenProperties(new { scaleX = 0.05f, scaleY = 0.05f, alpha = 0.0f }, 0.0f, Back.EaseIn)
            {
                OnComplete = OnAnimComplete
            });
        }

        void OnAnimComplete(object sender)
        {
            // The lines effect is released when it leaves the scene and is also unloaded in Hide.
            _lines = this.LoadVFX("3d/VFX/ui/UI_upgrade_lines_bg_feedback_00.tx", VFXManager.ReleaseMode.OnOutOfScene);
            // Scales against a 1920-wide reference, so a 3840-wide viewport gives a ratio of 2.
            float ratio = LocalViewport.Width / 1920;
            _lines.ScaleX = _lines.ScaleY = ratio;

            // Placed at the viewport centre, 100 lower.
            _lines.X = LocalViewport.X + LocalViewport.Width * 0.5f;
            _lines.Y = LocalViewport.Y + LocalViewport.Height * 0.5f + 100;
            _linesContainer.AddChild(_lines);

            // A rank-up shows the star animation for 2000 before it shrinks; every other call
            // shows the tier animation for 1500. Rank-mode unlocks never get here, because
            // OnConfirmRank hides them first.
            if (_data.Mode == CarUpMode.Rank && !_wasUnlock)
            {
                _starAnimation.Visible = true;
                _starAnimation.StartStarAnim();
                _starDelay = Tween.DelayedCall(2000, OnDelayAnimStar);
            }
            else
            {
                _tierUpAnim.Visible = true;
                _tierUpAnim.StartAnimation();
                _starDelay = Tween.DelayedCall(1500, OnDelayAnimTier);
            }
        }

        void OnDelayAnimTier(object sender)
        {
            // Gives the tier animation the same shrink-and-fade as the window, then closes the
            // popup when it finishes.
            _starTween = Tween.To(_tierUpAnim, 420f, new TweenProperties(new { scaleX = 0.05f, scaleY = 0.05f, alpha = 0.0f }, 0.0f, Back.EaseIn)
            {
                OnComplete = OnStarAnimComplete
            });
        }

        void OnDelayAnimStar(object sender)
        {
            // Same shrink-and-fade for the star celebration, also ending in OnStarAnimComplete.
            _starTween = Tween.To(_starAnimation, 420f, new TweenProperties(new { scaleX = 0.05f, scaleY = 0.05f, alpha = 0.0f }, 0.0f, Back.EaseIn)
            {
                OnComplete = OnStarAnimComplete
            });
        }

        void OnStarAnimComplete(object sender)
        {
            // The last step of every celebration chain is closing the popup.
            Hide();
        }

        void CreateTierContainer()
        {
            _tierContainer = new ContainerControl();
            // The 420x60 tier row sits at X 75 below the ready label, with the same vertical gap
            // the rank star display uses.
            _tierContainer.AnchorBounds = new Rectangle(0, 0, 400 + 20, 60);
            _tierContainer.X = 75;
            _middle.AddChild(_tierContainer);
            _tierContainer.Y = _readyLabel.Y + _readyLabel.TextHeight + 15;

            var tierLabel = new TextBase();
            tierLabel.Name = "tier ";
            tierLabel.FontSize = 50;
            tierLabel.Height = _tierContainer.AnchorBounds.Height;
            tierLabel.Width = _tierContainer.AnchorBounds.Width;
            tierLabel.FontName = "Raleway_SemiBoldItalic";
            tierLabel.TextColor = 0xFFFFFF;
            tierLabel.Align = TextFormatAlign.Left;
            tierLabel.VAlign = TextFormatVAlign.Middle;
            tierLabel.MouseEnabled = false;
            // Both labels span the whole row, so left and right alignment put the current tier and
            // the next tier at opposite ends.
            tierLabel.Text = "menu.TIER".LocString(_data.CarInfo.Tier);
            _tierContainer.AddChild(tierLabel);

            var arrow = new BitmapBase();
            arrow.Img = "Menus/assets/png/" + UserInterface.Assets.common.icon_arrow;
            arrow.Height = _tierContainer.AnchorBounds.Height;
            // Height is set first and ScaleX copied from ScaleY to keep the aspect ratio; negating
            // ScaleX then mirrors the arrow horizontally.
            arrow.ScaleX = arrow.ScaleY;
            arrow.ScaleX = -arrow.ScaleX;
            // A mirrored bitmap draws to the left of its X, so adding one width back centres the
            // flipped arrow in the row.
            arrow.X = _tierContainer.AnchorBounds.Width * 0.5f - arrow.Width * 0.5f + arrow.Width;
            arrow.Y = _tierContainer.AnchorBounds.Height * 0.5f - arrow.Height * 0.5f;
            _tierContainer.AddChild(arrow);

            var tierLabel2 = new TextBase();
            tierLabel2.Name = "nexTier ";
            tierLabel2.FontSize = 50;
            tierLabel2.Width = _tierContainer.AnchorBounds.Width;
            tierLabel2.Height = _tierContainer.AnchorBounds.Height;
            tierLabel2.FontName = "Raleway_SemiBoldItalic";
            tierLabel2.TextColor = 0xB3F2FF;
            tierLabel2.Align = TextFormatAlign.Right;
            tierLabel2.VAlign = TextFormatVAlign.Middle;
            tierLabel2.Filters = UserInterface.Config.TextColors.BlueShadow;
            tierLabel2.MouseEnabled = false;
            tierLabel2.Text = "menu.TIER".LocString(_data.CarInfo.Tier + 1);
            _tierContainer.AddChild(tierLabel2);
        }

        void OnClose(object sender, TouchEventArgs touchEvent)
        {
            // Marks the popup as dismissed and stops the window shrink and pending hide before
            // Hide stops the remaining tweens.
            _wasClose = true;
            _windowAnim?.Stop();
            _delayHide?.Stop();
            Hide();
        }

        public override void OnBackKeyPress()
        {
            // The back key is treated as a close; Hide stops any running tweens.
            _wasClose = true;
            Hide();
        }
    }
}

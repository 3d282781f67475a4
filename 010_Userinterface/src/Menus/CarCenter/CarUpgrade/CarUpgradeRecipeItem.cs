/*
 * Draws one upgrade slot for a car stat: a background, the required token's icon with an
 * owned/required count, the power-rating gain, and icons for locked, complete and upgrade-ready.
 * The constructor builds every child at once through Init at fixed positions inside a 265 by 250
 * area. Being added to the stage loads an idle feedback effect, and being removed stops the tweens
 * and unloads it. SetContent is the main entry point: it stores the entry, stats and state, resets
 * every child to a default look, then applies overrides for the state. PlayCompleteAnim plays the
 * checkmark animation and, when the tween ends, calls SetContent again with the stored fields, so
 * SetContent must have run first.
 */
using Ixtarex.Aspects;
using System;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Display;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Filters;
using UserInterface.Utilities;

using Game.Data.Cars.Extensions;
using Game.Components.PlayerProfile;
using Game.Utils.TokenTables;
using UserInterface.Controls;
using UserInterface.Assets;
using UserInterface.Widgets;

using Ixtarex.Engine.UI.Animation;
using UserInterface.Config;

using Game.Utils;
using Ixtarex.Engine.UI.VFX;
using Game.Components.Utils;

namespace UserInterface.Menus.CarCenter.CarUpgrade
{
    /// <summary>
    /// Set Index and DisplayStatsName before calling SetContent, because SetContent reads both to
    /// choose and show the stat label.
    /// </summary>
    public class CarUpgradeRecipeItem : ContainerControl, IFastAccess
    {
        //========== Preconditions
        [FastAccess] private int _index = -1;
        [FastAccess(Setter = false)] public int Index { get { return _index; } set { _index = value; } }
        [FastAccess] public PlayerProgressionComponent.ICarInfo CarProject;
        /// <summary>
        /// When false, SetContent leaves _statsName as an empty string instead of a localized stat
        /// name.
        /// </summary>
        [FastAccess] public bool DisplayStatsName { get; set; } = true;

        //========== Initiation
        [FastAccess] private BitmapBase _bg;
        [FastAccess] private BitmapBase _tokenIco;
        [FastAccess] private BitmapBase _icoComplete;
        [FastAccess] private BitmapBase _icoUpgrade;
        [FastAccess] private BitmapBase _icoLocked;
        [FastAccess] private TextBase _statsName;
        [FastAccess] private TextBase _installedLabel;
        [FastAccess] private TextBase _prAmount;
        [FastAccess] private TextBase _tokenAmount;

        /// <summary>
        /// Holds the entry last passed to SetContent or PlayCompleteAnim; Data exposes it
        /// read-only.
        /// </summary>
        [FastAccess] private ITokenTableEntry _data;
        [FastAccess(Setter = false)] public ITokenTableEntry Data { get { return _data; } }

        /// <summary>
        /// These are created only by CreateInstallContainer; until it runs they are null, and so is
        /// InstallButton.
        /// </summary>
        [FastAccess] private ContainerControl _installContainer;
        [FastAccess] private TextBase _statAmount;
        [FastAccess] private FancyButton _installButton;
        [FastAccess(Setter = false)] public FancyButton InstallButton { get { return _installButton; } }

        /// <summary>
        /// The tweens are kept so that Destroy can stop any that are still running.
        /// </summary>
        [FastAccess] private Tween _icoCompleteAnimation = null;
        [FastAccess] private Tween _icoUpgradeAnim = null;

        [FastAccess] private PlayerProgressionComponent.ECarInfoTierCostState _state;
        [FastAccess(Setter = false)] public PlayerProgressionComponent.ECarInfoTierCostState State { get { return _state; } }

        /// <summary>
        /// PlayCompleteAnim takes no base stats, so its completion callback reuses the
        /// _baseCarStats stored by the last SetContent call.
        /// </summary>
        [FastAccess] private Game.Data.Cars.ICarStats _carStats;
        [FastAccess] private Game.Data.Cars.ICarStats _baseCarStats;
        private const float _icoMargin = 80;


        /// <summary>
        /// Children exist as soon as the constructor returns, but the effect is loaded only in
        /// AddVfx, once the item is on the stage.
        /// </summary>
        public CarUpgradeRecipeItem()
        {
            Name = "CarUpgradeRecipeItem";
            MouseChildren = false;
            Init();

            AddedToStage += AddVfx;
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// A holder left from an earlier add is removed by name first, so adding the item to the
        /// stage again does not stack holders.
        /// </summary>
        void AddVfx(object sender, System.EventArgs e)
        {
            var d = GetChildByName("mc_vfxHolder");
            if (d != null)
            {
                RemoveChild(d);
            }

            _feedbackVfxHolder = new WorldDisplay();
            _feedbackVfxHolder.Name = "mc_vfxHolder";
            _feedbackVfxHolder.MouseChildren = false;
            _feedbackVfxHolder.MouseEnabled = false;
            AddChild(_feedbackVfxHolder);

            // LoadVFX may return null; the field then stays null and StartFeedbackVfx returns
            // early.
            _feedbackVfx = this.LoadVFX("3d/VFX/ui/UI_upgrade_bttn_feedback_00.tx", VFXManager.ReleaseMode.UNLOAD);

            if (_feedbackVfx != null)
            {
                // The effect is loaded disabled, frozen at time scale 0 and not looping, so it
                // sits idle until StartFeedbackVfx runs.
                _feedbackVfx.GameObject.Enabled = false;

                _feedbackVfx.AnimatorComponent.TimeScale = 0.0f;
                _feedbackVfx.Loop = false;
                // Centres the effect on the background image.
                _feedbackVfx.X = _bg.X + _bg.Width * 0.5f;
                _feedbackVfx.Y = _bg.Y + _bg.Height * 0.5f;

                _feedbackVfxHolder.AddChild(_feedbackVfx);
            }
        }

        /// <summary>
        /// The tracker event is sent even when no effect was loaded. Setting Time back to 0 with
        /// TimeScale 1 makes every call replay the effect from the start.
        /// </summary>
        void StartFeedbackVfx()
        {
            HUDTrackerUtils.Tracker?.CustomEvent("CarUpgradeView", "StartUpgradeAnim", HUDTrackerComponent.MenuEventType.Payload);
            if (_feedbackVfx == null)
                return;

            _feedbackVfx.GameObject.Enabled = true;
            _feedbackVfx.AnimatorComponent.FakeUpdate(0.0f);
            _feedbackVfx.NeedsAdvance = true;

            _feedbackVfx.AnimatorComponent.TimeScale = 1.0f;
            _feedbackVfx.AnimatorComponent.Time = 0.0f;
        }

        [FastAccess] private VFX _feedbackVfx;
        [FastAccess] private WorldDisplay _feedbackVfxHolder;

        /// <summary>
        /// Nulling _feedbackVfx after unloading makes any later StartFeedbackVfx call return at
        /// once.
        /// </summary>
        void Destroy(object sender, System.EventArgs e)
        {
            _icoCompleteAnimation?.Stop();
            _icoUpgradeAnim?.Stop();

            this.UnloadVFX(ref _feedbackVfx);
            _feedbackVfx = null;
            _feedbackVfxHolder?.Dispose();
        }

        /// <summary>
        /// Applies the fulfilled look at once: half-alpha token, hidden counts and the INSTALLED
        /// label. The checkmark then tweens back to its normal scale. The upgrade arrow fades out
        /// over the same 450 ms.
        /// </summary>
        public void PlayCompleteAnim(ITokenTableEntry data, Game.Data.Cars.ICarStats carStats, PlayerProgressionComponent.ECarInfoTierCostState state)
        {
            _data = data;
            _state = state;
            _carStats = carStats;

            _tokenIco.Alpha = 0.5f;

            _prAmount.Visible = false;
            _icoComplete.Visible = true;
            _tokenAmount.Visible = false;
            _installedLabel.Visible = true;
            _icoComplete.Alpha = 0.0f;

            // ScaleX is used for both axes; Init made them equal by setting ScaleY = ScaleX. For
            // example, a scale of 0.5 starts the checkmark at 1.5 and the Back ease settles it at
            // 0.5.
            float defaultScale = _icoComplete.ScaleX;
            _icoComplete.ScaleX = _icoComplete.ScaleY = defaultScale + 1.0f;

            _icoUpgradeAnim = Tween.To(_icoUpgrade, 450f, new TweenProperties(new { Alpha = 0.0f }, 0, Easing.Quartic.EaseOut), null);
            _icoCompleteAnimation = Tween.To(_icoComplete, 450f, new TweenProperties(new { ScaleX = defaultScale, ScaleY = defaultScale }, 0, Easing.Back.EaseOut) { OnStart = OnStartAnim, OnComplete = OnComplete }, null);

            // The effect plays only if _feedbackVfx exists, which needs AddedToStage to have run
            // and the asset to have loaded.
            StartFeedbackVfx();
        }

        /// <summary>
        /// Rebuilds the whole view from the stored fields, which include the Fulfilled state passed
        /// to PlayCompleteAnim; _baseCarStats must already be set, because SetContent reads it.
        /// </summary>
        private void OnComplete(object sender)
        {
            SetContent(_data, _baseCarStats, _carStats, _state);
        }

        /// <summary>
        /// The checkmark stays at alpha 0 until the tween starts, so it never shows at its enlarged
        /// size before the animation begins.
        /// </summary>
        void OnStartAnim(object sender)
        {
            _icoComplete.Alpha = 1;
        }

        /// <summary>
        /// Every child is reset to a default look before the state switch, so overrides left by an
        /// earlier state or by SetCompleted do not carry over.
        /// </summary>
        public void SetContent(ITokenTableEntry data, Game.Data.Cars.ICarStats baseCarStats, Game.Data.Cars.ICarStats carStats, PlayerProgressionComponent.ECarInfoTierCostState state)
        {
            _data = data;
            _state = state;
            _carStats = carStats;
            _baseCarStats = baseCarStats;

            // Removes the tint that SetCompleted puts on the background.
            Colorize.ClearColorTransform(_bg);

            _statsName.Text = string.Empty;

            if (DisplayStatsName)
            {
                string locTag;
                // Index 0 shows acceleration, 1 top speed, 2 grip and 3 braking; any other value,
                // -1 included, shows acceleration.
                switch (_index)
                {
                    case 0:
                        locTag = "menu.ACCELERATION";
                        break;
                    
                    case 1:
                        locTag = "menu.TOP_SPEED";
                        break;
                    
                    case 2:
                        locTag = "menu.GRIP";
                        break;
                    
                    case 3:
                        locTag = "menu.BRAKING";
                        break;
                    
                    default:
                        locTag = "menu.ACCELERATION";
                        break;
                }
                _statsName.Text = locTag.LocString();
            }

            // Despite its name, cost is the number of this token the player owns. The arrow shows
            // only when that reaches the required Amount and the state is not Fulfilled; owning 3
            // of 5 hides it and the count reads "3/5".
            int cost = Game.GameDll.World.GetInventoryProfile().GetToken(data.Token.ID);
            _icoUpgrade.Visible = cost >= _data.Amount && state != PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled;
            _icoUpgrade.Alpha = 1;

            _tokenIco.Img = _data.Token.ProductionWheelIcon;
            // With the 265-wide area the icon is 105 wide and scaled evenly, so X = 132.5 - 52.5 =
            // 80, which centres it, 20 below the background's top.
            _tokenIco.Width = AnchorBounds.Width - 160;
            _tokenIco.ScaleY = _tokenIco.ScaleX;
            _tokenIco.X = (AnchorBounds.Width * 0.5f) - (_tokenIco.Width * 0.5f);
            _tokenIco.Y = _bg.Y + 20;

            _tokenAmount.Text = cost + "/" + _data.Amount;

            // Full saturation plus a cleared colour transform undoes the Desaturate that a Locked
            // state applied on an earlier call.
            Colorize.SetSaturation(_tokenIco, 1f);
            Colorize.ClearColorTransform(_tokenIco);
            // The gain is the rating of the base stats plus carStats, minus the base rating, each
            // rounded separately: a base of 101.6 rounds to 102 and a total of 107.4 to 107,
            // giving "+5" followed by the localized PR suffix.
            float prev = baseCarStats.ToPowerRatingStats().ToPowerRating();
            var prCarStats = baseCarStats.ToPowerRatingStats() as Game.Data.Cars.CarPowerRatings;
            prCarStats = prCarStats.Add(_carStats);
            float useful = prCarStats.ToPowerRating();
            _prAmount.Text = "+" + ((int)Ixtarex.Engine.GameMath.Round(useful) - (int)Ixtarex.Engine.GameMath.Round(prev)).LocNumber() + "menu.PR".LocString();
            carStats = carStats.ToPowerRatingStats();

            _prAmount.Visible = true;
            _installedLabel.Visible = false;
            _icoLocked.Visible = false;
            _icoComplete.Visible = false;
            // This default block sets the look for any state the switch below does not list. The
            // empty filter arrays remove the red shadow left by Insufficient and the blue shadow
            // left by Locked.
            _tokenAmount.TextColor = 0xFFFFFF;
            _tokenAmount.Visible = true;
            _tokenIco.Alpha = 1;
            _installedLabel.Text = "menu.INSTALLED".LocString();
            _installedLabel.TextColor = 0xFFFFFF;
            _installedLabel.Filters = new Ixtarex.Engine.UI.Flash.Filters.Filter[0];
            _installedLabel.Alpha = 0.45f;
            _tokenAmount.Filters = new Ixtarex.Engine.UI.Flash.Filters.Filter[0];

            // Locked swaps the count for a level label, shows the lock and desaturates the token.
            // Fulfilled matches the look PlayCompleteAnim sets, without animation. Insufficient
            // only recolours the count in red.
            switch (state)
            {
                case PlayerProgressionComponent.ECarInfoTierCostState.Locked:
                    _tokenAmount.Visible = false;
                    _installedLabel.Visible = true;
                    _installedLabel.TextColor = 0xb8f1ff;
                    _installedLabel.Alpha = 1;
                    _installedLabel.Filters = TextColors.BlueShadow;
                    // The level label is formatted with the unlock level of the entry's token.
                    _installedLabel.Text = "menu.LEVEL".LocString(data.Token.UnlockLevel);
                    _prAmount.Visible = false;
                    _icoLocked.Visible = true;
                    _tokenIco.Alpha = 0.5f;
                    Colorize.Desaturate(_tokenIco);
                    break;

                case PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled:
                    _tokenIco.Alpha = 0.5f;
                    _prAmount.Visible = false;
                    _icoComplete.Visible = true;
                    _tokenAmount.Visible = false;
                    _installedLabel.Visible = true;
                    break;

                case PlayerProgressionComponent.ECarInfoTierCostState.Insufficient:
                    _tokenAmount.Filters = TextColors.RedShadow;
                    _tokenAmount.TextColor = 0xfc5775;
                    break;
            }
        }

        /// <summary>
        /// Sets a final look that is separate from SetContent: the background is tinted and
        /// _prAmount shows a completed text. These stay until the next SetContent call clears the
        /// tint and restores the text.
        /// </summary>
        public void SetCompleted()
        {
            _tokenAmount.Visible = false;
            _icoUpgrade.Visible = false;
            _icoLocked.Visible = false;
            _installedLabel.Visible = false;
            _tokenIco.Alpha = 0;
            _statsName.Text = "";

            Colorize.Tint(_bg, 0x1c5c05, 0.5f);
            _icoComplete.Visible = true;
            _icoComplete.Alpha = 1;
            // Setting the width back to 110 with an even scale undoes any scale left on the
            // checkmark by the PlayCompleteAnim tween.
            _icoComplete.Width = 110;
            _icoComplete.ScaleY = _icoComplete.ScaleX;

            _prAmount.Visible = true;
            _prAmount.Filters = TextColors.LightGreenShadow;
            _prAmount.Text = "menu.COMPLETED".LocString();
        }

        /// <summary>
        /// All positions come from the 265 by 250 AnchorBounds. The background is aligned to the
        /// bottom edge, at Y = 250 minus its own height.
        /// </summary>
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 265, 250);

            //== The bg image
            _bg = new BitmapBase();
            _bg.Img = $"Menus/assets/png/{upgrade.bg_upgrade_slot}";
            _bg.Y = AnchorBounds.Height - _bg.Height - 0;
            AddChild(_bg);

            _tokenIco = new BitmapBase();
            _tokenIco.MouseChildren = _tokenIco.MouseEnabled = false;
            AddChild(_tokenIco);

            _icoComplete = new BitmapBase();
            _icoComplete.Img = $"Menus/assets/png/{common.checkmark}";
            _icoComplete.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
            _icoComplete.Width = 110;
            _icoComplete.ScaleY = _icoComplete.ScaleX;
            _icoComplete.X = ((AnchorBounds.Width * 0.5f) - (_icoComplete.Width * 0.5f));
            _icoComplete.Y = ((AnchorBounds.Height * 0.5f) - (_icoComplete.Height * 0.5f));
            _icoComplete.MouseChildren = _icoComplete.MouseEnabled = false;
            _icoComplete.Visible = false;
            AddChild(_icoComplete);

            _icoUpgrade = new BitmapBase();
            _icoUpgrade.Img = $"Menus/assets/png/{common.upgrade_arrow}";
            _icoUpgrade.Width = 70;
            _icoUpgrade.ScaleY = _icoUpgrade.ScaleX;
            // The arrow sits 35 from the right edge: X = 265 - 70 - 35 = 160, and 15 below the
            // background's top.
            _icoUpgrade.X = (AnchorBounds.Width - _icoUpgrade.Width - 35);
            _icoUpgrade.Y = (_bg.Y + 15);
            AddChild(_icoUpgrade);

            _icoLocked = new BitmapBase();
            _icoLocked.Img = $"Menus/assets/png/{amp.lock_glow}";
            _icoLocked.X = ((AnchorBounds.Width * 0.5f) - (_icoLocked.Width * 0.5f));
            _icoLocked.Y = ((AnchorBounds.Height * 0.5f) - (_icoLocked.Height * 0.5f));
            _icoLocked.MouseChildren = _icoLocked.MouseEnabled = false;
            _icoLocked.Visible = false;
            AddChild(_icoLocked);

            _tokenAmount = new TextBase();
            _tokenAmount.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.LEFT;
            _tokenAmount.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            _tokenAmount.Width = AnchorBounds.Width - 90;
            _tokenAmount.Height = 70;
            _tokenAmount.X = 40;
            _tokenAmount.TextColor = 0xFFFFFF;
            _tokenAmount.FontName = "rajdhani_semibold";
            _tokenAmount.FontSize = 45;
            _tokenAmount.Text = "4/CRISS";
            _tokenAmount.Filters = TextColors.BasicShadow;
            // The count sits 50 above the bottom edge: Y = 250 - 70 - 50 = 130.
            _tokenAmount.Y = AnchorBounds.Height - _tokenAmount.Height - 50;
            _tokenAmount.MouseEnabled = false;
            AddChild(_tokenAmount);

            _statsName = new TextBase();
            _statsName.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _statsName.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            _statsName.Width = AnchorBounds.Width;
            _statsName.Height = 45;
            _statsName.TextColor = 0x0e243c;
            _statsName.FontName = "rajdhani_semibold";
            _statsName.FontSize = 35;
            _statsName.Text = "4/CRISS";
            _statsName.MouseEnabled = false;
            _statsName.Width = AnchorBounds.Width - 40;
            _statsName.X = 40;
            AddChild(_statsName);

            _installedLabel = new TextBase();
            _installedLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _installedLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            _installedLabel.Height = 55;
            _installedLabel.Width = AnchorBounds.Width - 40;
            _installedLabel.TextColor = 0xFFFFFF;
            _installedLabel.FontName = "rajdhani_semibold";
            _installedLabel.FontSize = 35;
            _installedLabel.Text = "menu.INSTALLED".LocString();
            _installedLabel.MouseEnabled = false;
            // _installedLabel and _prAmount share the same bottom band (Y = 250 - 55 - 3 = 192).
            // Every path in SetContent, PlayCompleteAnim and SetCompleted shows exactly one of
            // them.
            _installedLabel.Y = AnchorBounds.Height - _installedLabel.Height - 3;
            _installedLabel.X = 5;
            AddChild(_installedLabel);

            _prAmount = new TextBase();
            _prAmount.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _prAmount.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            _prAmount.Width = AnchorBounds.Width - 40;
            _prAmount.Height = 55;
            _prAmount.TextColor = 0xC0FF00;
            _prAmount.Filters = TextColors.LightGreenShadow;
            _prAmount.FontName = "rajdhani_semibold";
            _prAmount.FontSize = 35;
            _prAmount.Text = "4/CRISS";
            _prAmount.MouseEnabled = false;
            _prAmount.Y = AnchorBounds.Height - _prAmount.Height - 3;
            AddChild(_prAmount);
        }

        /// <summary>
        /// Builds a 245 by 110 panel with a stat text and an install button aligned to the panel's
        /// bottom. The panel is placed just past the right edge (X = 265) and centred vertically at
        /// Y = 125 - 55 = 70. It starts hidden.
        /// </summary>
        private void CreateInstallContainer()
        {
            _installContainer = new ContainerControl();
            _installContainer.AnchorBounds = new Rectangle(0, 0, 245, 110);
            AddChild(_installContainer);

            RectangleSprite rect = new RectangleSprite(_installContainer.AnchorBounds, Ixtarex.Engine.Color32.Red, Ixtarex.Engine.Color32.Red, 1, -1f, -1f);
            _installContainer.AddChild(rect);

            _statAmount = new TextBase();
            _statAmount.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _statAmount.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            _statAmount.Width = _installContainer.AnchorBounds.Width;
            _statAmount.Height = 45;
            _statAmount.TextColor = 0xFFFFFF;
            _statAmount.Filters = TextColors.BlueShadow;
            _statAmount.FontName = "rajdhani_semibold";
            _statAmount.FontSize = 35;
            _statAmount.Text = "4/CRISS";
            _statAmount.MouseEnabled = false;
            _installContainer.AddChild(_statAmount);

            // The button is centred horizontally in the panel by its own AnchorBounds width.
            _installButton = MenuUtils.CreateDefaultNineSliceButton(275, 75, "menu.INSTALL".LocString(), null);
            _installButton.X = (_installContainer.AnchorBounds.Width * 0.5f) - (_installButton.AnchorBounds.Width * 0.5f);
            _installButton.Y = _installContainer.AnchorBounds.Height - _installButton.AnchorBounds.Height;
            _installContainer.AddChild(_installButton);

            _installContainer.X = AnchorBounds.Width;
            _installContainer.Y = (AnchorBounds.Height * 0.5f) - (_installContainer.AnchorBounds.Height * 0.5f);
            _installContainer.Visible = false;
        }

    }
}

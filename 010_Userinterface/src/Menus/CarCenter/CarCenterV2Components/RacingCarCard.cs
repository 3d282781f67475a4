/*
 * Builds and fills a skewed card that shows one racing car: its image, make, short name, power
 * rating, class letter, rank stars and blueprint progress toward the next rank. The constructor
 * runs Init, which creates every child display object once; the order in which they are added sets
 * their stacking. SetContent takes a car info record and the player's progression and works out
 * lock, affordability and event state. It then calls UpdateStars, SetCarContent (texts, lock label
 * and the image through DrawBitmap) and finally UpdateTints, which needs the fields those earlier
 * steps set. SetBodyShopMode overwrites the visibility and tints that SetContent set, so a later
 * SetContent call shows them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components.PlayerProfile;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Misc;
using UserInterface.Utilities;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using UserInterface.Menus.EventMenu;
using UserInterface.Menus.Racing;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Widgets;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Gameplay.Buildings.Events;

using Ixtarex.Aspects;

namespace UserInterface.Menus.CarCenter.CarCenterV2Components
{
    /// <summary>
    /// Card control for one car. All layout is in absolute pixels relative to a fixed 595 by 365
    /// anchor area set in Init.
    /// </summary>
    public class RacingCarCard : ContainerControl
    {
        public int Index = -1;
        /// <summary>
        /// Recomputed by SetContent. It is cleared for a locked car whose next-rank blueprint cost
        /// is already covered. It drives the darkening overlay, the grey tints, the power rating
        /// visibility and where the blueprint bar is stacked.
        /// </summary>
        public bool IsLocked = false;
        /// <summary>
        /// SetContent resets this to false before SetCarContent reads it to choose between the
        /// unlocked and blueprint backgrounds.
        /// </summary>
        public bool IsBluePrint = false;

        /// <summary>
        /// Null until the first SetContent call, then the record most recently passed in.
        /// </summary>
        public PlayerProgressionComponent.ICarInfo ProjectData 
        {
            get { return _projectData; }
        }
    
        private SkewedMask _bgWhite;
        private SkewedMask _bg;
        private SkewedMask _darkenFg;

        private BitmapBase _notification;
        private BitmapBase _upgradeArrow;
        /// <summary>
        /// Reused both as the notification icon's right inset and as the width taken off the make
        /// label.
        /// </summary>
        private const float _iconNotifMargin = 30;

        private ContainerControl _noBlueprintQuantityContainer;
        private SkewedMask _noBlueprintQuantityBg;
        private TextBase _noBlueprintQuantity;
        private BitmapBase _noBlueprintIco;

        private ContainerControl _blueprintQuantityContainer;
        private SkewedLabeledProgressBar _bluePrintProgression;

        private ContainerControl _starContainer;
        private List<BitmapBase> _starList;

        private RaceClassDisplay _raceClass;

        private ContainerControl _footer;
        private SkewedMask _bgMake;
        private TextBase _makeName;
        private SkewedMask _bgCarName;
        private TextBase _carName;
        private SkewedMask _bgPr;
        private TextBase _prValue;

        private ContainerControl _lockedContainer;
        private BitmapBase _lockIco;
        private TextBase _lockText;

        private ContainerControl _missingContainer;

        private ContainerControl _carContainer;
        private BitmapBase _bgUnlocked;
        private BitmapBase _bgImageBlueprint;
        private BitmapBase _tintScreen;
        private BitmapBase _tintScreenColor;
        private Sprite _carImage;
        private ImageSprite _eventHighlightBg;
        private ImageSprite _eventCarBg;
        private CarCenterTimer _eventTimer;

        /// <summary>
        /// Set by SetContent and read by every refresh helper, so none of them may run before it.
        /// </summary>
        private PlayerProgressionComponent.ICarInfo _projectData = null;
        private Car _carData = null;

        /// <summary>
        /// Cost state for the tier at index Tier, refreshed by each SetContent.
        /// </summary>
        private PlayerProgressionComponent.ECarInfoTierCostState _currentState = PlayerProgressionComponent.ECarInfoTierCostState.Insufficient;
        /// <summary>
        /// True when the player holds at least one blueprint token for this car. SetCarContent uses
        /// it to pick the blueprint bar's stacking position.
        /// </summary>
        private bool _hasBlueprints = false;
        /// <summary>
        /// True only when NextRankCostTable has an entry and the player's blueprint count reaches
        /// its amount.
        /// </summary>
        private bool _carAfford = false;
        private bool _levelLocked = false;

        /// <summary>
        /// Evaluated on every read. It is null when there is no client or when the active event is
        /// not a RacingEventComponent.
        /// </summary>
        private RacingEventComponent _currentEvent => EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;

        public RacingCarCard() : base()
        {
            Name = "RacingCarCard";

            Init();
        }

        /// <summary>
        /// Refreshes the whole card for a car. playerLevel is not read; the level comparisons use
        /// the player from GetPlayerProgression. isEventCar turns on the event highlight, the event
        /// background and the countdown timer.
        /// </summary>
        public void SetContent(PlayerProgressionComponent.ICarInfo project, int playerLevel, bool isEventCar = false)
        {
            _projectData = project;

            // Number of this car's blueprint tokens in the player's inventory. It feeds the
            // progress bar, the affordability test and _hasBlueprints.
            int playerHasBluePrints = GameDll.World.GetInventoryProfile().GetToken(_projectData.Data.BlueprintToken.ID);

            // Only the first entry of the next-rank cost table is used. With a cost of 30, holding
            // 12 shows 12/30 and leaves _carAfford false, while holding 30 or more sets it true.
            // With an empty table the bar is hidden and the car counts as unaffordable.
            if (_projectData.NextRankCostTable.Count > 0)
            {
                ITokenTableEntry nextRankTokenCost = _projectData.NextRankCostTable[0];
                _bluePrintProgression.Visible = true;
                _bluePrintProgression.MaxValue = nextRankTokenCost.Amount;
                _bluePrintProgression.CurrentValue = playerHasBluePrints;
                _carAfford = playerHasBluePrints >= nextRankTokenCost.Amount;
            }
            else
            {
                _bluePrintProgression.Visible = false;
                _carAfford = false;
            }

            PlayerProgressionComponent playerProgression = GameDll.World.GetPlayerProgression();

            // Any state other than Unlocked or Completed counts as locked.
            IsLocked = project.State != PlayerProgressionComponent.ECarInfoState.Unlocked && project.State != PlayerProgressionComponent.ECarInfoState.Completed;
            _levelLocked = false;

            bool hasRankToBuy = false;
            // Scans every tier cost without stopping early. A single Fulfillable tier is enough to
            // show the upgrade arrow.
            for (int n = 0; n < _projectData.NextTierCostTable.Count; n++)
            {
                PlayerProgressionComponent.ECarInfoTierCostState costState = _projectData.GetNextTierCostState(n);
                if (costState == PlayerProgressionComponent.ECarInfoTierCostState.Fulfillable)
                {
                    hasRankToBuy = true;
                }
            }

            _notification.Visible = false;
            _upgradeArrow.Visible = hasRankToBuy && !IsLocked;

            // A locked car that the player can already afford is shown as unlocked. The "new"
            // notification replaces the upgrade arrow that was set just above.
            if(IsLocked && _carAfford && !_levelLocked)
            {
                IsLocked = false;

                _notification.Visible = true;
                _upgradeArrow.Visible = false;
            }

            _missingContainer.Visible = false;

            _currentState = _projectData.GetNextTierCostState(_projectData.Tier);

            _hasBlueprints = false;
            _hasBlueprints = playerHasBluePrints != 0;

            uint mainColor;
            uint textColor;
            uint fillColor;
            // Picks the progress bar palette. A grey fill is used only when the card stays locked
            // and unaffordable; otherwise the bar gets the blue fill.
            if (IsLocked && !_levelLocked && !_carAfford)
            {
                mainColor = 0xFFFFFF;
                textColor = 0x11212E;
                fillColor = 0x838383;
            }
            else
            {
                mainColor = 0xFFFFFF;
                textColor = 0x07172E;
                fillColor = 0x16C9FF;
            }

            // Overrides the palette when the car is still locked and the player's level is below
            // the token's unlock level. An affordable car never reaches this, because IsLocked was
            // already cleared for it.
            if (IsLocked && playerProgression.Player.Level < project.Data.Token.UnlockLevel)
            {
                mainColor = 0x07172E;
                textColor = 0xBDBBBB;
                fillColor = 0x838383;
            }

            // mainColor colours both the icon and the label, and textColor becomes the bar
            // background.
            _bluePrintProgression.SetIconColor(mainColor);
            _bluePrintProgression.SetTextColor(mainColor);
            _bluePrintProgression.SetBgColor(textColor);
            _bluePrintProgression.SetFillColor(fillColor);

            _lockedContainer.Visible = false;
            _missingContainer.Visible = false;
            _bluePrintProgression.SetNotificationVisibility(_carAfford);

            // The white border behind the card appears only when the car is affordable and the
            // player meets the unlock level.
            _bgWhite.Visible = _carAfford && !(playerProgression.Player.Level < project.Data.Token.UnlockLevel);

            _eventHighlightBg.Visible = isEventCar;
            _eventCarBg.Visible = isEventCar;
            _eventTimer.Visible = isEventCar;
            // With the event timer showing, the notification icon moves 5 pixels below the timer;
            // otherwise it sits 5 pixels from the top.
            if (_eventTimer.Visible)
            {
                _notification.Y = _eventTimer.Y + _eventTimer.Height + 5;
            }
            else
            {
                _notification.Y = 5;
            }
            
            // The timer is started with whatever event is active, which can be null.
            if(isEventCar) _eventTimer.Start(_currentEvent);

            // The order matters. UpdateStars needs _projectData, SetCarContent reads IsLocked,
            // _hasBlueprints and _carAfford, and UpdateTints needs the _carData that SetCarContent
            // assigns.
            UpdateStars();
            IsBluePrint = false;
            SetCarContent(_projectData.Data);

            UpdateTints();
        }

        /// <summary>
        /// Switches the card to a plain look. It hides the progression widgets, the stars and the
        /// border, and applies the same baseline colours that UpdateTints starts from, without the
        /// locked or affordable variants.
        /// </summary>
        public void SetBodyShopMode()
        {
            // A chained assignment that sets every listed visibility to false at once.
            _bluePrintProgression.Visible = _upgradeArrow.Visible = _bluePrintProgression.Visible = _starContainer.Visible = _bgWhite.Visible = _missingContainer.Visible = false;

            _tintScreenColor.SetSaturation(1);
            _tintScreenColor.ClearColorTransform();

            _bgUnlocked.SetSaturation(1);
            _bgUnlocked.ClearColorTransform();

            _carImage.SetSaturation(1);
            _carImage.ClearColorTransform();

            _raceClass.ClearColorTransform();

            _bgCarName.Tint(0x031529, 1);
            _bgMake.Tint(0xFFFFFF, 1);

            _bg.Tint(0x0F3B60, 1);

            _carName.TextColor = 0xFFFFFF;
            _bgCarName.Tint(0x06203B, 1);

            _makeName.TextColor = 0x06203B;
            _bgMake.Tint(0xFFFFFF, 1);
        }

        /// <summary>
        /// Shows one star per possible rank and fills the earned ones. For example, MaxRank 5, Rank
        /// 2 and MinRank 3 give stars 0 to 4 visible, stars 0 to 2 at full alpha and 3 to 4 dimmed,
        /// with stars 5 and 6 hidden. Only seven stars exist, so a MaxRank above seven shows all of
        /// them.
        /// </summary>
        private void UpdateStars()
        {
            for (int i = 0; i < _starList.Count; i++)
            {
                if (i < _projectData.Data.MaxRank)
                {
                    _starList[i].Visible = true;

                    if (i < Math.Max(_projectData.Rank, _projectData.Data.MinRank))
                        _starList[i].Alpha = 1f;
                    else
                        _starList[i].Alpha = 0.4f;
                }
                else
                {
                    _starList[i].Visible = false;
                }
            }
        }

        /// <summary>
        /// Fills the car-specific texts, the lock label and the image, and stores the Car for
        /// UpdateTints.
        /// </summary>
        private void SetCarContent(Car car)
        {
            _carData = car;

            _raceClass.SetClass(_carData.CarClass.ClassLetter);

            if(IsLocked)
            {
                // For a locked card, this restacks the blueprint bar container. When the player
                // owns blueprints it goes near the top of the child list; otherwise it goes just
                // beneath _darkenFg, so the dark overlay covers it.
                int missingContainerIndex = (_hasBlueprints) ? Children.Count()-1 : GetChildIndex(_darkenFg) - 1;

                AddChildAt(_blueprintQuantityContainer, missingContainerIndex);
            }

            PlayerProgressionComponent playerProgression = GameDll.World.GetPlayerProgression();

            NeedsAdvance = false;

            // When the car has no token, the lock label keeps its previous text and layout.
            if(_projectData.Data.Token != null)
            {
                // Affordable cars show a centred "unlockable" text with no lock icon.
                if (_carAfford && !_levelLocked)
                {
                    _lockText.Text = "menu.UNLOCKABLE".LocString();
                    _lockText.X = _lockedContainer.AnchorBounds.Width * 0.5f - _lockText.TextWidth * 0.5f;
                    _lockIco.Visible = false;
                }
                else
                {
                    // Otherwise the label shows the unlock level. The icon and text are centred
                    // together as one group, shifted 10 pixels left, with the text placed directly
                    // after the icon.
                    _lockText.Text = "menu.LEVEL".LocString(_projectData.Data.Token.UnlockLevel);
                    _lockIco.Visible = true;
                    float totalWidth = _lockIco.Width + _lockText.TextWidth;
                    _lockIco.X = _lockedContainer.AnchorBounds.Width * 0.5f - (totalWidth * 0.5f) - 10;
                    _lockText.X = _lockIco.X + _lockIco.Width;
                }
            }

            // The power rating is rounded to an integer, localised and followed by the localised
            // suffix. It is hidden on locked cards.
            _prValue.Text = ((int)GameMath.Round(_projectData.Stats.ToPowerRating())).LocNumber() + " " + "menu.PR".LocString();
            _prValue.Visible = !IsLocked;

            _tintScreenColor.Visible = !IsBluePrint;
            _tintScreen.Visible = !IsBluePrint;

            _bgUnlocked.Visible = !IsBluePrint;
            _bgImageBlueprint.Visible = IsBluePrint;

            DrawBitmap(_carData.ImagePreviewPath);

            // The make is looked up by id in CarMakes.Table. A match is required, because
            // FirstOrDefault yields null and carMake is then dereferenced for its name.
            CarMake carMake = (from cm in CarMakes.Table where cm.Id == _carData.CarMake.Id select cm).FirstOrDefault();
            _carName.Text = _carData.ShortName.LocString().ToLocalUpper();
            _makeName.Text = carMake.NameCaps.LocString();
        }

        /// <summary>
        /// First resets every tinted element to the same baseline, so that desaturation or grey
        /// tints from an earlier locked refresh do not carry over. It then applies either the
        /// locked greys or the colours for the unlocked state.
        /// </summary>
        private void UpdateTints()
        {
            _darkenFg.Visible = IsLocked;

            _tintScreenColor.SetSaturation(1);
            _tintScreenColor.ClearColorTransform();

            _bgUnlocked.SetSaturation(1);
            _bgUnlocked.ClearColorTransform();

            _carImage.SetSaturation(1);
            _carImage.ClearColorTransform();

            _raceClass.ClearColorTransform();

            _bgCarName.Tint(0x031529, 1);
            _bgMake.Tint(0xFFFFFF, 1);

            _bg.Tint(0x0F3B60, 1);

            _carName.TextColor = 0xFFFFFF;
            _bgCarName.Tint(0x06203B, 1);

            _makeName.TextColor = 0x06203B;
            _bgMake.Tint(0xFFFFFF, 1);

            if (IsLocked)
            {
                _bgUnlocked.Desaturate();
                _carImage.Desaturate();
                _tintScreenColor.Desaturate();

                _bgUnlocked.Tint(0x1E1E1E, 0.7f);
                _tintScreenColor.Tint(0x1E1E1E);

                _bg.Tint(0x1E1E1E);
                _raceClass.Tint(0x949494);
                _bgCarName.Tint(0x131313);
                _bgMake.Tint(0x949494);
            }
            else
            {
                // The unlocked colour overlay takes the car's MenuColor, which is stored without
                // the leading "#" that ParseHex is given here.
                _tintScreenColor.Tint(Color32.ParseHex("#" + _carData.MenuColor));

                // An affordable card swaps the colours of the make and name strips, as a
                // highlight.
                if (_carAfford && !_levelLocked)
                {
                    _makeName.TextColor = 0xFFFFFF;
                    _bgMake.Tint(0x06203B);

                    _carName.TextColor = 0x06203B;
                    _bgCarName.Tint(0xFFFFFF);
                }
                else
                {
                    _carName.TextColor = 0xFFFFFF;
                    _bgCarName.Tint(0x06203B);

                    _makeName.TextColor = 0x06203B;
                    _bgMake.Tint(0xFFFFFF);
                }
            }
        }

        /// <summary>
        /// Draws a horizontal band of the preview image whose aspect matches the car area, then
        /// scales it to fit. If the file cannot be loaded, a fallback image is used.
        /// </summary>
        private void DrawBitmap(String path)
        {
            BitmapData b = BitmapData.FromFile(path);
            if(b == null) b = BitmapData.FromFile("Menus/assets/png/" + Assets.debug.no_image);

            int cutOut = 65;
            // The band height keeps the ratio of the car area's height to the card width minus
            // cutOut. For a 1000-pixel-wide image that is 1000 × 316 / 530 ≈ 596. With an
            // 800-pixel-tall image the band starts at (800 − 596) / 2 = 102, which centres it
            // vertically.
            float carImageHeightFromRatio = b.Width * (_carContainer.AnchorBounds.Height / (AnchorBounds.Width - cutOut));
            float carImageHeight = (b.Height - carImageHeightFromRatio) / 2;

            _carImage.Graphics.Clear();
            // The identity matrix keeps the bitmap unscaled, so the rectangle drawn below selects
            // the band directly in image pixels.
            _carImage.Graphics.BeginBitmapFill(b, Matrix.Identity, false);
            _carImage.Graphics.DrawRect(new Rectangle(0, carImageHeight, b.Width, carImageHeightFromRatio));
            _carImage.Graphics.EndFill();

            // Fixes the height, then copies ScaleY into ScaleX to keep the aspect ratio. The X
            // offset uses integer division: 65 / 2 − 60 = −28.
            _carImage.Height = _carContainer.AnchorBounds.Height - 67;
            _carImage.Y = 45;
            _carImage.ScaleX = _carImage.ScaleY;
            _carImage.X = cutOut / 2 - 60;
        }

        /// <summary>
        /// Builds the fixed layout. Children are added in back-to-front order: white border, event
        /// highlight, background, blueprint bar, car area, stars, timer, class badge, footer,
        /// notification, arrow, dark overlay, then the locked and missing labels on top.
        /// </summary>
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 595, 365);

            int margin = 80;

            // The same skewed shape as _bg, made 8 pixels wider and 4 pixels taller and shifted by
            // −4, so that it shows as a border around the card.
            _bgWhite = new SkewedMask(AnchorBounds.Width + 8 - margin, AnchorBounds.Height + 4, margin, false, 0xFFFFFF);
            _bgWhite.X = -4f;
            _bgWhite.Y = -4f;
            _bgWhite.Tint(0xFFFFFF, 1);
            AddChild(_bgWhite);
            _bgWhite.Visible = false;

            _eventHighlightBg = new ImageSprite("Menus/assets/png/" + Assets.collection.bg_special_event_collection);
            _eventHighlightBg.Width = AnchorBounds.Width + 25;
            _eventHighlightBg.ScaleY = _eventHighlightBg.ScaleX;
            _eventHighlightBg.X = -5;
            // Bottom-aligns the highlight image with the white border, plus 5 pixels.
            _eventHighlightBg.Y = _bgWhite.Height-_eventHighlightBg.Height + 5;
			_eventHighlightBg.Visible = false;
            AddChild(_eventHighlightBg);

            _bg = new SkewedMask(AnchorBounds.Width - margin, AnchorBounds.Height, margin, false, 0xFFFFFF);
            _bg.Tint(0x0F3B60, 1);
            AddChild(_bg);

            CreateBlueprintContainer();
            CreateCarContainer();
            CreateStarContainer();

            _eventTimer = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/car_center_timer.ui") as CarCenterTimer;
            // Right-aligns the timer 188 pixels in from the background's right edge.
            _eventTimer.X = _bg.X + _bg.Width - 188;
            _eventTimer.Y = _bg.Y;
            _eventTimer.Visible = false;
            AddChild(_eventTimer);

            _raceClass = new RaceClassDisplay(93, 60, 48);
            _raceClass.SetClass("D");
            _raceClass.X = 50;
            _raceClass.Y = 150;
            AddChild(_raceClass);

            CreateFooter();

            _notification = new BitmapBase();
            _notification.Img = "Menus/assets/png/" + Assets.common.notification_new;
            _notification.X = AnchorBounds.Width - _notification.Width - _iconNotifMargin;
            _notification.Y = 5;
            _notification.Visible = false;
            AddChild(_notification);

            _upgradeArrow = new BitmapBase();
            _upgradeArrow.Img = "Menus/assets/png/" + Assets.common.upgrade_arrow;
            _upgradeArrow.Width = 100;
            _upgradeArrow.ScaleY = _upgradeArrow.ScaleX;
            _upgradeArrow.X = AnchorBounds.Width - _upgradeArrow.Width - 35;
            _upgradeArrow.Y = 55;
            AddChild(_upgradeArrow);

            // A black overlay at 0.3 alpha over all the content added before it. UpdateTints shows
            // it only on locked cards.
            _darkenFg = new SkewedMask(AnchorBounds.Width - margin, AnchorBounds.Height, margin, false, 0xFFFFFF);
            _darkenFg.Tint(0x000000, 1f);
            _darkenFg.Alpha = 0.3f;
            AddChild(_darkenFg);
            _darkenFg.X = -1;

            CreateLockedContainer();
            CreateMissingContainer();

            // Child elements do not take mouse events, so the card receives input as a single
            // object.
            MouseChildren = false;
        }
        
        /// <summary>
        /// Depends on _footer, _bgMake, _bgPr and _prValue, so it must run after CreateFooter. It
        /// also moves the power rating panel to sit right after the make strip, and puts the lock
        /// label in the same slot.
        /// </summary>
        private void CreateLockedContainer()
        {
            _lockedContainer = new ContainerControl();
            _lockedContainer.AnchorBounds = new Rectangle(0, 0, 318, 47);
            _lockedContainer.Y = _footer.Y;
            AddChild(_lockedContainer);
            _bgPr.X = _bgMake.Width + 3;
            _prValue.X = _bgPr.X;
            _lockedContainer.X = _bgPr.X;

            _lockIco = new BitmapBase();
            _lockIco.Img = "Menus/assets/png/" + Assets.amp.lock_glow;
            _lockIco.Height = _lockedContainer.AnchorBounds.Height + 10;
            _lockIco.ScaleX = _lockIco.ScaleY;
            // Sized 10 pixels taller than the container and centred vertically, so it overhangs
            // both edges.
            _lockIco.Y = _lockedContainer.AnchorBounds.Height * 0.5f - _lockIco.Height * 0.5f;
            _lockedContainer.AddChild(_lockIco);

            _lockText = new TextBase();
            _lockText.Name = "_lockText";
            _lockText.FontName = "rajdhani_semibold";
            _lockText.Align = TextFormatAlign.Left;
            _lockText.VAlign = TextFormatVAlign.Center;
            _lockText.FontSize = 38;
            _lockText.TextColor = 0xB8F1FF;
            _lockText.Filters = Config.TextColors.BlueShadow;
            _lockText.Width = _lockedContainer.AnchorBounds.Width - _lockIco.Width - 10;
            _lockText.Height = _lockedContainer.AnchorBounds.Height;
            _lockText.AntiSpillType = AntiSpillType.None;
            _lockText.Text = "_lockText";
            _lockedContainer.AddChild(_lockText);
        }

        /// <summary>
        /// Reads _lockIco.Width for the text width, so it must run after CreateLockedContainer. Its
        /// label text is set once here.
        /// </summary>
        private void CreateMissingContainer()
        {
            _missingContainer = new ContainerControl();
            _missingContainer.AnchorBounds = new Rectangle(0, 0, 318, 47);
            _missingContainer.Y = _footer.Y;
            AddChild(_missingContainer);
            _missingContainer.X = _bgMake.Width + 4;

            BitmapBase bitmap = new BitmapBase();
            bitmap.Img = "Menus/assets/png/" + Assets.common.icon_blueprint_red;
            bitmap.Height = _missingContainer.AnchorBounds.Height - 10;
            bitmap.ScaleX = bitmap.ScaleY;
            bitmap.Y = _missingContainer.AnchorBounds.Height * 0.5f - bitmap.Height * 0.5f;
            _missingContainer.AddChild(bitmap);

            TextBase text = new TextBase();
            text.Name = "missingText";
            text.FontName = "rajdhani_semibold";
            text.Align = TextFormatAlign.Left;
            text.VAlign = TextFormatVAlign.Center;
            text.FontSize = 38;
            text.TextColor = 0xEE5A68;
            text.Width = _missingContainer.AnchorBounds.Width - _lockIco.Width - 10;
            text.Height = _missingContainer.AnchorBounds.Height;
            text.AntiSpillType = AntiSpillType.None;
            text.Text = "menu.MISSING".LocString();
            _missingContainer.AddChild(text);

            // Centres the icon, a 10-pixel gap and the text as one group within the container.
            float totalWidth = bitmap.Width + 10 + text.TextWidth;
            bitmap.X = _missingContainer.AnchorBounds.Width * 0.5f - totalWidth * 0.5f;
            text.X = bitmap.X + bitmap.Width + 10;
        }

        /// <summary>
        /// Creates the blueprint progress bar in a 154 by 45 box. SetContent later sets its range,
        /// value, colours and notification dot.
        /// </summary>
        private void CreateBlueprintContainer()
        {
            _blueprintQuantityContainer = new ContainerControl();
            _blueprintQuantityContainer.AnchorBounds = new Rectangle(0, 0, 154, 45);
            _blueprintQuantityContainer.X = 55;
            _blueprintQuantityContainer.Y = 63;
            AddChild(_blueprintQuantityContainer);

            _bluePrintProgression = new SkewedLabeledProgressBar(new Rectangle(0, 0, _blueprintQuantityContainer.AnchorBounds.Width, _blueprintQuantityContainer.AnchorBounds.Height), 
                new Rectangle(0, 0, _blueprintQuantityContainer.AnchorBounds.Width-4, _blueprintQuantityContainer.AnchorBounds.Height-4), 10, 10, 0x07172E, 0x16C9FF, true, 30, "rajdhani_semibold", 0xFFFFFF);
            _bluePrintProgression.Name = "_bluePrintProgression";
            _bluePrintProgression.CurrentValue = 0.5f;
            _blueprintQuantityContainer.AddChild(_bluePrintProgression);
            // Offsets the fill by 2 pixels, matching the 4-pixel-smaller fill rectangle passed to
            // the constructor, so the fill sits inset inside the frame.
            _bluePrintProgression.Fill.X = 2;
            _bluePrintProgression.Fill.Y = 2;
            _bluePrintProgression.IsTextValueRounded = true;
            _bluePrintProgression.AddIcon("Menus/assets/png/" + Assets.common.icon_blueprint);
            _bluePrintProgression.SetIconColor(0xFFFFFF);
            _bluePrintProgression.AddNotificationDot();
            _bluePrintProgression.SetNotificationVisibility(false);
        }

        /// <summary>
        /// Builds a separate blueprint-count box in the same position as the progress bar: a dark
        /// skewed background, a red blueprint icon and a right-aligned count label.
        /// </summary>
        private void CreateNoBlueprintContainer()
        {
            _noBlueprintQuantityContainer = new ContainerControl();
            _noBlueprintQuantityContainer.AnchorBounds = new Rectangle(0, 0, 154, 45);
            _noBlueprintQuantityContainer.X = 55;
            _noBlueprintQuantityContainer.Y = 63;
            AddChild(_noBlueprintQuantityContainer);

            _noBlueprintQuantityBg = new SkewedMask(_noBlueprintQuantityContainer.AnchorBounds.Width, _noBlueprintQuantityContainer.AnchorBounds.Height, 11, false, 0xFFFFFF);
            _noBlueprintQuantityBg.Tint(0x11212E, 1);
            _noBlueprintQuantityContainer.AddChild(_noBlueprintQuantityBg);

            _noBlueprintIco = new BitmapBase();
            _noBlueprintIco.Img = "Menus/assets/png/" + Assets.common.icon_blueprint_red;
            _noBlueprintIco.X = 23;
            _noBlueprintIco.Y = 5;
            _noBlueprintQuantityContainer.AddChild(_noBlueprintIco);

            _noBlueprintQuantity = new TextBase();
            _noBlueprintQuantity.Name = "_noBlueprintQuantity";
            _noBlueprintQuantity.FontName = "rajdhani_semibold";
            _noBlueprintQuantity.Align = TextFormatAlign.Right;
            _noBlueprintQuantity.VAlign = TextFormatVAlign.Center;
            _noBlueprintQuantity.FontSize = 30;
            _noBlueprintQuantity.TextColor = 0xEE5A68;
            _noBlueprintQuantity.Width = 90;
            _noBlueprintQuantity.Height = _noBlueprintQuantityContainer.AnchorBounds.Height;
            _noBlueprintQuantity.AntiSpillType = AntiSpillType.None;
            _noBlueprintQuantity.Text = "0/30";
            _noBlueprintQuantity.X = 60;
            _noBlueprintQuantityContainer.AddChild(_noBlueprintQuantity);
        }

        /// <summary>
        /// Creates seven star bitmaps, all starting dim. A centred horizontal layout with 4-pixel
        /// spacing positions them once, after all of them have been added.
        /// </summary>
        private void CreateStarContainer()
        {
            _starContainer = new ContainerControl();
            _starContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 37);
            _starContainer.Name = "_starContainer";
            _starContainer.X = 85;
            _starContainer.Y = 14;
            AddChild(_starContainer);

            HorizontalLayout layout = new HorizontalLayout();
            layout.HAnchor = HorizontalAnchor.Center;
            layout.VAnchor = VerticalAnchor.Center;
            layout.HSpacing = 4;
            layout.Container = _starContainer;
            

            _starList = new List<BitmapBase>();
            for (int i = 0; i < 7; i++)
            {
                BitmapBase b = new BitmapBase();
                b.Img = "Menus/assets/png/" + Assets.common.icon_star_white;
                _starList.Add(b);
                b.Alpha = 0.4f;
                _starContainer.AddChild(b);
            }

            layout.UpdateLayout();
        }

        /// <summary>
        /// Builds the car image area as layers from the back: unlocked background, tint mask,
        /// coloured tint mask, event background, blueprint background, and the car sprite that
        /// DrawBitmap fills.
        /// </summary>
        private void CreateCarContainer()
        {
            _carContainer = new ContainerControl();
            _carContainer.Name = "_carContainer";
            _carContainer.AnchorBounds = new Rectangle(0, 0, 429, 316);
            _carContainer.MouseEnabled = _carContainer.MouseChildren = false;
            AddChild(_carContainer);
            _carContainer.X = AnchorBounds.Width - _carContainer.AnchorBounds.Width + 4;
            _carContainer.Y = -8;

            
            Rectangle imgBounds = new Rectangle(0, 0, 429, 316);

            _bgUnlocked = new BitmapBase();
            _bgUnlocked.Name = "_bgUnlocked";
            _bgUnlocked.Img = "Menus/assets/png/" + Assets.collection.bg_unlocked;
            _bgUnlocked.Width = imgBounds.Width;
            _bgUnlocked.Height = imgBounds.Height;
            _carContainer.AddChild(_bgUnlocked);

            _tintScreen = new BitmapBase();
            _tintScreen.Name = "_tintScreen";
            _tintScreen.Img = "Menus/assets/png/" + Assets.collection.tinted_part;
            _tintScreen.Width = imgBounds.Width;
            _tintScreen.Height = imgBounds.Height;
            _carContainer.AddChild(_tintScreen);

            _tintScreenColor = new BitmapBase();
            _tintScreenColor.Name = "_tintScreenColor";
            _tintScreenColor.Img = "Menus/assets/png/" + Assets.collection.tinted_part;
            _tintScreenColor.Width = imgBounds.Width;
            _tintScreenColor.Height = imgBounds.Height;
            _carContainer.AddChild(_tintScreenColor);
            // The coloured copy uses Darken blending, so the tint from UpdateTints only darkens
            // what lies beneath it.
            _tintScreenColor.BlendMode = BlendMode.Darken;

            _eventCarBg = new ImageSprite("Menus/assets/png/" + Assets.collection.bg_car_black_white);
            // The event background is tinted once here and shown at 0.7 alpha only when SetContent
            // marks the car as an event car.
            _eventCarBg.Tint(0xFFE137, 1f);
            _eventCarBg.Width = imgBounds.Width;
            _eventCarBg.Height = imgBounds.Height;
            _eventCarBg.Alpha = 0.7f;
            _eventCarBg.Visible = false;
            _carContainer.AddChild(_eventCarBg);

            _bgImageBlueprint = new BitmapBase();
            _bgImageBlueprint.Img = Assets.collection.bg_blueprint;
            _bgImageBlueprint.Name = "_bgImageBlueprint";
            _bgImageBlueprint.Width = imgBounds.Width;
            _bgImageBlueprint.Height = imgBounds.Height;
            _carContainer.AddChild(_bgImageBlueprint);
            _bgImageBlueprint.Visible = false;

            _carImage = new Sprite();
            _carImage.Name = "_carImage";
            _carContainer.AddChild(_carImage);
        }

        /// <summary>
        /// Builds the bottom strip: the make label on a small skewed tag, the car name on a wider
        /// strip directly below it, and the power rating panel, which CreateLockedContainer
        /// repositions later.
        /// </summary>
        private void CreateFooter()
        {
            _footer = new ContainerControl();
            _footer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 115);
            _footer.X = -1;
            // Puts the footer at the bottom of the card, overhanging the bottom edge by 5 pixels.
            _footer.Y = AnchorBounds.Height - _footer.AnchorBounds.Height + 5;
            AddChild(_footer);

            _bgMake = new SkewedMask(208, 47, 11, false, 0xFFFFFF);
            _footer.AddChild(_bgMake);
            _bgMake.X = 14;
            _bgMake.Tint(0xFFFFFF, 1);

            _makeName = new TextBase();
            _makeName.Name = "_makeName";
            _makeName.FontName = "Raleway_SemiBoldItalic";
            _makeName.Align = TextFormatAlign.Left;
            _makeName.VAlign = TextFormatVAlign.Center;
            _makeName.FontSize = 35;
            _makeName.TextColor = 0x10213B;
            _makeName.Width = _bgMake.Width - _iconNotifMargin;
            _makeName.Height = _bgMake.Height;
            _makeName.AntiSpillType = AntiSpillType.None;
            _makeName.Text = "_makeName";
            _footer.AddChild(_makeName);
            _makeName.X = 35;

            _bgCarName = new SkewedMask(AnchorBounds.Width - 79, 65, 15, false, 0xFFFFFF);
            _footer.AddChild(_bgCarName);
            _bgCarName.Tint(0x031529, 1);

            _carName = new TextBase();
            _carName.Name = "_carName";
            _carName.FontName = "Raleway_SemiBoldItalic";
            _carName.Align = TextFormatAlign.Left;
            _carName.VAlign = TextFormatVAlign.Center;
            _carName.TextColor = 0xFFFFFF;
            _carName.FontSize = 35;
            _carName.Width = _bgCarName.Width - 40;
            _carName.Height = _bgCarName.Height;
            _carName.AntiSpillType = AntiSpillType.None;
            _carName.Text = "_carName";
            _footer.AddChild(_carName);
            _carName.X = 20;

            // Places both the name strip and its text directly under the make tag.
            _carName.Y = _bgCarName.Y = _bgMake.Height;

            _bgPr = new SkewedMask(307, 47, 11, false, 0xFFFFFF);
            _bgPr.Alpha = 0.6f;
            _footer.AddChild(_bgPr);
            _bgPr.Tint(0x031529, 1);

            _prValue = new TextBase();
            _prValue.Name = "_prValue";
            _prValue.FontName = "rajdhani_semibold";
            _prValue.Align = TextFormatAlign.Right;
            _prValue.VAlign = TextFormatVAlign.Center;
            _prValue.FontSize = 45;
            _prValue.TextColor = 0xFFFFFF;
            _prValue.Filters = Config.TextColors.BlueShadow;
            _prValue.Width = _bgPr.Width;
            _prValue.Height = _bgPr.Height;
            _prValue.AntiSpillType = AntiSpillType.None;
            _prValue.Text = "_prValue";
            _footer.AddChild(_prValue);
        }
    }
}

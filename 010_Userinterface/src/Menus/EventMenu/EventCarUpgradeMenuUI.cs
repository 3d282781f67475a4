/*
 * Runs the upgrade screen for the active racing event's car. It shows the car's power rating,
 * class, name and stats, plus up to four tier-cost recipes. An upgrade button appears once every
 * recipe is fulfilled and the car is below its max tier. Init needs the menu on stage: it slides
 * the panels in, fills everything through RefreshData, then creates the trail animator and the
 * stats explosion effect. The stage add and remove hooks attach and detach the button, recipe and
 * car-progression handlers. A confirmed tier-up from the popup plays a trail into the explosion,
 * which fans out trails to each stat row, and Close slides the panels out before popping the menu
 * stack.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Game;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Bridges;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter.CarUpgrade;
using UserInterface.Menus.EventMenu.Components;
using UserInterface.Popups;
using UserInterface.Popups.CarUpgrade;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.VFX;

namespace UserInterface.Menus.EventMenu
{
    [UIAsset("Menus/UITemplates/menu/event_menu/event_car_upgrade.ui")]
    public class EventCarUpgradeMenuUI : DisplayObjectContainer
    {
        /// <summary>
        /// Holds whichever half of the glow pulse loop is currently running, so that
        /// DisplayUpgradeButton can end the whole loop with a single Stop.
        /// </summary>
        private Tween _upgradeButtonGlowAnim;
        /// <summary>
        /// Backing value for PRAmount. Zero means nothing has been shown yet, and DisplayCarData
        /// relies on that to skip the count-up animation on first display.
        /// </summary>
        private float _prAmount = 0;
        /// <summary>
        /// The four recipe slots in a fixed order. A slot's position is also its index into
        /// NextTierCostTable and picks its stat: 0 acceleration, 1 top speed, 2 grip, 3 braking.
        /// </summary>
        private EventCarUpgradeRecipeItem[] _recipeList;
        private PopupManager _popupManager;

        /// <summary>
        /// Shared by all three panel sequences of both the show and the hide animation, so one
        /// Invoke(false) cancels every panel tween at once.
        /// </summary>
        private TweenCancellationToken _showMenuCancellationToken;
        /// <summary>
        /// Cancels a running power-rating highlight sequence before a new one starts.
        /// </summary>
        private TweenCancellationToken _PRChangedCancellationToken;
        private CarUpgradeAnimManager _carUpgradeAnimManager;
        private VFX _statsExplosionVfx;
        private WorldDisplay _statsExplosionVfxHolder;
        /// <summary>
        /// Horizontal distance to the right of the stats block where the explosion and the
        /// all-stats trails meet. DisplayCarData also passes it as the duration of the power-rating
        /// count-up.
        /// </summary>
        private const float _allStatsOffset = 600;

        [field: Category("Sprites")] public Textended TierLabel { get; set; }
        [field: Category("Sprites")] public IAPButton DoneButton { get; set; }
        [field: Category("Sprites")] public ContainerControl CarPRContainer { get; set; }
        [field: Category("Sprites")] public Textended CarPRLabel { get; set; }
        [field: Category("Sprites")] public Textended CarPRHighlitedLabel { get; set; }
        [field: Category("Sprites")] public Textended CarPRBonusLabel { get; set; }
        [field: Category("Sprites")] public DisplayObject Background { get; set; }
        [field: Category("Sprites")] public EventCarStats CarStats { get; set; }
        [field: Category("Sprites")] public EventCarUpgradeRecipeItem RecipeItem1 { get; set; }
        [field: Category("Sprites")] public EventCarUpgradeRecipeItem RecipeItem2 { get; set; }
        [field: Category("Sprites")] public EventCarUpgradeRecipeItem RecipeItem3 { get; set; }
        [field: Category("Sprites")] public EventCarUpgradeRecipeItem RecipeItem4 { get; set; }
        [field: Category("Sprites")] public IAPButton UpgradeButton { get; set; }
        [field: Category("Sprites")] public NineSliceSprite UpgradeButtonGlow { get; set; }
        [field: Category("Sprites")] public ContainerControl Container { get; set; }
        [field: Category("Sprites")] public ContainerControl MaximumReachedContainer { get; set; }
        [field: Category("Sprites")] public TextBase MaximumReachedLabel { get; set; }
        [field: Category("Sprites")] public ContainerControl CarInfoContainer { get; set; }
        [field: Category("Sprites")] public BitmapBase CarCalssIco { get; set; }
        [field: Category("Sprites")] public TextBase CarName { get; set; }
        [field: Category("Sprites")] public TextBase CarMake { get; set; }
        [field: Category("Sprites")] public TextBase Label { get; set; }

        /// <summary>
        /// These accessors are evaluated on every read and never cached, so they always reflect the
        /// current event. _demoCarInfo is null when there is no active RacingEventComponent.
        /// </summary>
        private MenuStack _menuStack => PlayerUtils.Root?.MenuStack;

        private RacingEventComponent _currentEvent => EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;
        private InventoryComponent _inventory => GameDll.World.GetInventoryProfile();
        private PlayerProgressionComponent _playerProgression => GameDll.World?.GetPlayerProgression();
        private PlayerProgressionComponent.ICarInfo _demoCarInfo => _currentEvent?.Event?.EventCarInfo;
        private MenuInteractions _interactions => PlayerUtils.Root?.GetBridge<MenuInteractions>();
        /// <summary>
        /// Public so that a tween can animate it by property name. Every set rewrites both labels,
        /// which produces the visible count-up.
        /// </summary>
        public float PRAmount
        {
            get => _prAmount;
            set
            {
                _prAmount = value;
                // Rounds before formatting, so 529.6 is shown as 530.
                if (CarPRLabel != null) CarPRLabel.Text = LocStringExtensions.LocNumber((int)Math.Round(_prAmount)) + " " + "menu.PR".LocString();
                if (CarPRHighlitedLabel != null) CarPRHighlitedLabel.Text = $"{(int)Math.Round(_prAmount)} {"menu.PR".LocString()}";
            }
        }

        /// <summary>
        /// Stage events wire and unwire all input handlers, so subscriptions live only while the
        /// menu is on stage and are not doubled if it is re-added after removal.
        /// </summary>
        public EventCarUpgradeMenuUI()
        {
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        /// <summary>
        /// Order matters here. The recipe array must exist before RefreshData, which iterates it.
        /// RefreshData runs without animation, so the trail animator is not touched before it is
        /// created below. Stage.GetRoot() needs the menu to already be on stage.
        /// </summary>
        public void Init()
        {
            AdaptLayout();
            AnimateShowMenu();
            _popupManager = Stage.GetRoot().PopupManager;
            _recipeList = new[]
            {
                RecipeItem1,
                RecipeItem2,
                RecipeItem3,
                RecipeItem4
            };

            if (UpgradeButtonGlow != null) UpgradeButtonGlow.Visible = false;
            if (CarPRLabel != null) CarPRLabel.Filters = TextColors.LightBlueShadow;
            if (MaximumReachedLabel != null) MaximumReachedLabel.Text = "menu.MAXIMUM_REACHED_NOT_CAPS".LocString().ToLocalUpper();
            // The first fill uses playAnimation false, so DisplayRecipes never reaches SendTrail
            // while _carUpgradeAnimManager is still null.
            RefreshData();

            _carUpgradeAnimManager = new CarUpgradeAnimManager();
            AddChild(_carUpgradeAnimManager);
            CreateVfxExplosion();
        }

        private void CreateVfxExplosion()
        {
            // The holder ignores mouse input so that the effect layer cannot swallow taps meant
            // for the controls under it.
            _statsExplosionVfxHolder = new WorldDisplay
            {
                Name = "mc_vfxHolder",
                MouseChildren = false,
                MouseEnabled = false
            };
            AddChild(_statsExplosionVfxHolder);
            _statsExplosionVfx = this.LoadVFX("3d/VFX/ui/UI_upgrade_stats_explosion.tx", VFXManager.ReleaseMode.LoadShared);
            // The effect is kept disabled and frozen at time scale 0 until TriggerExplosionOfStats
            // starts it. Loop is off so it plays once per trigger.
            _statsExplosionVfx.GameObject.Enabled = false;
            _statsExplosionVfx.AnimatorComponent.TimeScale = 0;
            _statsExplosionVfx.Loop = false;
            if (CarStats != null)
            {
                // Places the explosion _allStatsOffset past the right edge of the stats block,
                // vertically centred on it.
                _statsExplosionVfx.X = CarStats.X + CarStats.AnchorBounds.Width + _allStatsOffset;
                _statsExplosionVfx.Y = CarStats.Y + CarStats.AnchorBounds.Height * 0.5f;
            }
            _statsExplosionVfxHolder.AddChild(_statsExplosionVfx);
        }

        /// <summary>
        /// Completion callback for every trail. A single-stat destination refreshes the stats,
        /// passing that stat's index (0 to 3). AllStats instead fires the explosion and sends one
        /// trail to each stat, staggered at 0, 150, 300 and 450. Each of those trails calls back
        /// here with its own destination, which refreshes that row.
        /// </summary>
        private void StatsAnim(CarUpgradeTrail.Destination destination)
        {
            switch (destination)
            {
                case CarUpgradeTrail.Destination.Acceleration:
                    CarStats.Stats.SetContent(_demoCarInfo.Stats, true, true, 0);
                    break;
                case CarUpgradeTrail.Destination.TopSpeed:
                    CarStats.Stats.SetContent(_demoCarInfo.Stats, true, true, 1);
                    break;
                case CarUpgradeTrail.Destination.Grip:
                    CarStats.Stats.SetContent(_demoCarInfo.Stats, true, true, 2);
                    break;
                case CarUpgradeTrail.Destination.Braking:
                    CarStats.Stats.SetContent(_demoCarInfo.Stats, true, true, 3);
                    break;
                case CarUpgradeTrail.Destination.AllStats:
                    TriggerExplosionOfStats();
                    // Each trail starts at the explosion point and ends at its stat row from
                    // GetStatsPosition, passing StatsAnim again as the callback.
                    _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Acceleration, GetStatsPosition(CarUpgradeTrail.Destination.Acceleration), StatsAnim, 0, CarStats.Stats.X + CarStats.Stats.AnchorBounds.Width + _allStatsOffset, CarStats.Stats.Y + CarStats.Stats.AnchorBounds.Height * 0.5f, true);
                    _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.TopSpeed, GetStatsPosition(CarUpgradeTrail.Destination.TopSpeed), StatsAnim, 150, CarStats.Stats.X + CarStats.Stats.AnchorBounds.Width + _allStatsOffset, CarStats.Stats.Y + CarStats.Stats.AnchorBounds.Height * 0.5f, true);
                    _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Grip, GetStatsPosition(CarUpgradeTrail.Destination.Grip), StatsAnim, 300, CarStats.Stats.X + CarStats.Stats.AnchorBounds.Width + _allStatsOffset, CarStats.Stats.Y + CarStats.Stats.AnchorBounds.Height * 0.5f, true);
                    _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Braking, GetStatsPosition(CarUpgradeTrail.Destination.Braking), StatsAnim, 450, CarStats.Stats.X + CarStats.Stats.AnchorBounds.Width + _allStatsOffset, CarStats.Stats.Y + CarStats.Stats.AnchorBounds.Height * 0.5f, true);
                    break;
            }
        }

        /// <summary>
        /// First step of the tier-up chain: a trail to the explosion point after a 350 delay. Its
        /// arrival calls StatsAnim with AllStats.
        /// </summary>
        private void StartTierUpAnim()
        {
            _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.AllStats, new Vector2(CarStats.Stats.X + CarStats.Stats.AnchorBounds.Width + _allStatsOffset, CarStats.Stats.Y + CarStats.Stats.AnchorBounds.Height * 0.5f), StatsAnim, 350, -1, -1, true);
        }

        /// <summary>
        /// Resets the animator time to 0 and restores time scale 1 so that the one-shot effect
        /// plays from its start on every trigger.
        /// </summary>
        private void TriggerExplosionOfStats()
        {
            _statsExplosionVfx.GameObject.Enabled = true;
            _statsExplosionVfx.AnimatorComponent.FakeUpdate(0);
            _statsExplosionVfx.NeedsAdvance = true;
            _statsExplosionVfx.AnimatorComponent.TimeScale = 1;
            _statsExplosionVfx.AnimatorComponent.Time = 0;
        }

        /// <summary>
        /// Returns the left edge of CarStats at the vertical centre of the chosen stat row. For
        /// example, a row at Y 80 with height 40 inside a block at Y 200 gives y = 200 + 80 + 20 =
        /// 300. AllStats, or any other value, falls through to (0, 0).
        /// </summary>
        private Vector2 GetStatsPosition(CarUpgradeTrail.Destination destination)
        {
            Vector2 position = new Vector2(0, 0);
            switch (destination)
            {
                case CarUpgradeTrail.Destination.Acceleration:
                    position = new Vector2(CarStats.X, CarStats.Y + CarStats.Stats.AccelerationEntry.Y + CarStats.Stats.AccelerationEntry.AnchorBounds.Height * 0.5f);
                    break;
                case CarUpgradeTrail.Destination.TopSpeed:
                    position = new Vector2(CarStats.X, CarStats.Y + CarStats.Stats.TopSpeedEntry.Y + CarStats.Stats.TopSpeedEntry.AnchorBounds.Height * 0.5f);
                    break;
                case CarUpgradeTrail.Destination.Grip:
                    position = new Vector2(CarStats.X, CarStats.Y + CarStats.Stats.GripEntry.Y + CarStats.Stats.GripEntry.AnchorBounds.Height * 0.5f);
                    break;
                case CarUpgradeTrail.Destination.Braking:
                    position = new Vector2(CarStats.X, CarStats.Y + CarStats.Stats.BrakingEntry.Y + CarStats.Stats.BrakingEntry.AnchorBounds.Height * 0.5f);
                    break;
            }
            return position;
        }

        /// <summary>
        /// Slides three panels in with an overshoot bounce using Borders (top, right, bottom,
        /// left). Container's bottom padding goes -425, then 26, then -9, then 0.
        /// CarInfoContainer's left padding goes -400, 26, -9, 0. CarStats' left padding goes -500,
        /// 60, 10, 20. Any earlier show or hide is cancelled first.
        /// </summary>
        private void AnimateShowMenu()
        {
            if (Container == null) return;
            _showMenuCancellationToken?.Invoke(false);
            _showMenuCancellationToken = new TweenCancellationToken();
            TweenSequence seq = new TweenSequence(cancellationToken: _showMenuCancellationToken);
            Borders[] positions =
            {
                new Borders(0, 0, -425, 0),
                new Borders(0, 0, 26, 0),
                new Borders(0, 0, -9, 0),
                new Borders(0, 0, 0, 0)
            };
            // Step timing traced: i=1 uses delay 0 with duration 300, i=2 uses delay 300 with
            // duration 150, and i=3 uses delay 450 with duration 150.
            for (int i = 1; i < positions.Length; i++)
            {
                int delay = (i - 1) * 150;
                if (i > 1) delay += 150;
                seq.Add(Tween.FromTo(Container, i == 1 ? 300 : 150, new TweenProperties() { Ease = Easing.Quartic.EaseInOut, Delay = delay }, new { Padding = positions[i - 1] }, new { Padding = positions[i] }));
            }
            seq.Play();
            seq = new TweenSequence(cancellationToken: _showMenuCancellationToken);
            positions = new Borders[]
            {
                new Borders(150, 0, 0, -400),
                new Borders(150, 0, 0, 26),
                new Borders(150, 0, 0, -9),
                new Borders(150, 0, 0, 0)
            };
            for (int i = 1; i < positions.Length; i++)
            {
                int delay = (i - 1) * 150;
                if (i > 1) delay += 150;
                seq.Add(Tween.FromTo(CarInfoContainer, i == 1 ? 300 : 150, new TweenProperties() { Ease = Easing.Quartic.EaseInOut, Delay = delay }, new { Padding = positions[i - 1] }, new { Padding = positions[i] }));
            }
            seq.Play();
            seq = new TweenSequence(cancellationToken: _showMenuCancellationToken);
            positions = new Borders[]
            {
                new Borders(0, 0, 40, -500),
                new Borders(0, 0, 40, 60),
                new Borders(0, 0, 40, 10),
                new Borders(0, 0, 40, 20)
            };
            for (int i = 1; i < positions.Length; i++)
            {
                int delay = (i - 1) * 150;
                if (i > 1) delay += 150;
                seq.Add(Tween.FromTo(CarStats, i == 1 ? 300 : 150, new TweenProperties() { Ease = Easing.Quartic.EaseInOut, Delay = delay }, new { Padding = positions[i - 1] }, new { Padding = positions[i] }));
            }
            seq.Play();
        }

        /// <summary>
        /// Reverse of the show animation. Only the Container sequence carries the callback, so the
        /// caller continues when Container has finished sliding out.
        /// </summary>
        private void AnimateHideMenu(Action<object> callback = null)
        {
            // Without Container there is nothing to wait for, so the callback runs at once with
            // null, which still lets Close pop the menu.
            if (Container == null)
            {
                callback?.Invoke(null);
                return;
            }
            _showMenuCancellationToken?.Invoke(false);
            _showMenuCancellationToken = new TweenCancellationToken();
            TweenSequence seq = new TweenSequence(null, _showMenuCancellationToken) { OnComplete = callback };
            Borders[] positions =
            {
                new Borders(0, 0, 0, 0),
                new Borders(0, 0, 26, 0),
                new Borders(0, 0, -425, 0)
            };
            // Container steps: i=1 uses delay 0 with duration 150 (bottom 0 to 26), and i=2 uses
            // delay 150 with duration 300 (26 to -425).
            for (int i = 1; i < positions.Length; i++)
            {
                int delay = (i - 1) * 150;
                seq.Add(Tween.FromTo(Container, i == positions.Length - 1 ? 300 : 150, new TweenProperties() { Ease = Easing.Quartic.EaseInOut, Delay = delay }, new { Padding = positions[i - 1] }, new { Padding = positions[i] }));
            }
            seq.Play();
            seq = new TweenSequence(cancellationToken: _showMenuCancellationToken);
            positions = new Borders[]
            {
                new Borders(150, 0, 0, 0),
                new Borders(150, 0, 0, 26),
                new Borders(150, 0, 0, -400)
            };
            // CarInfoContainer steps: i=1 uses delay 0 with duration 300, and i=2 uses delay 300
            // with duration 150, ending at left -400.
            for (int i = 1; i < positions.Length; i++)
            {
                int delay = (i - 1) * 150;
                if (i > 1) delay += 150;
                seq.Add(Tween.FromTo(CarInfoContainer, i == 1 ? 300 : 150, new TweenProperties() { Ease = Easing.Quartic.EaseInOut, Delay = delay }, new { Padding = positions[i - 1] }, new { Padding = positions[i] }));
            }
            seq.Play();
            seq = new TweenSequence(cancellationToken: _showMenuCancellationToken);
            positions = new Borders[]
            {
                new Borders(0, 0, 40, 20),
                new Borders(0, 0, 40, 60),
                new Borders(0, 0, 40, -500)
            };
            for (int i = 1; i < positions.Length; i++)
            {
                int delay = (i - 1) * 150;
                if (i > 1) delay += 150;
                seq.Add(Tween.FromTo(CarStats , i == 1 ? 300 : 150, new TweenProperties() { Ease = Easing.Quartic.EaseInOut, Delay = delay }, new { Padding = positions[i - 1] }, new { Padding = positions[i] }));
            }
        }

        /// <summary>
        /// Stretches Container to the viewport width and copies ScaleX into ScaleY so that vertical
        /// scale follows horizontal scale.
        /// </summary>
        private void AdaptLayout()
        {
            if (Container != null)
            {
                Container.Width = LocalViewport.Width;
                Container.ScaleY = Container.ScaleX;
            }
        }

        /// <summary>
        /// Refreshes the car header, then the recipes, then the button. The button's visibility
        /// reads the recipe Index values that DisplayRecipes has just assigned.
        /// </summary>
        private void RefreshData(bool playAnimation = false)
        {
            DisplayCarData();
            DisplayRecipes(playAnimation);
            DisplayUpgradeButton();
        }

        private void DisplayCarData()
        {
            if (CarPRLabel != null)
            {
                // Power rating is derived from the current stats each refresh.
                float newPr = _demoCarInfo.Stats.ToPowerRating();
                // Animates only when something was already shown and the rating went up. A drop,
                // or the first display, sets the labels directly.
                if (_prAmount != 0 && newPr > _prAmount)
                {
                    _PRChangedCancellationToken?.Invoke(false);
                    _PRChangedCancellationToken = new TweenCancellationToken();
                    TweenSequence highlightedLabelSequence = new TweenSequence(cancellationToken: _PRChangedCancellationToken);
                    if (CarPRHighlitedLabel != null)
                    {
                        highlightedLabelSequence.Add(Tween.FromTo(CarPRHighlitedLabel, 350, null, new { Alpha = 0 }, new { Alpha = 1 }));
                        highlightedLabelSequence.Add(Tween.FromTo(CarPRHighlitedLabel, 350, new TweenProperties() { Delay = 350 }, new { Alpha = 1 }, new { Alpha = 0 }));
                    }
                    if (CarPRBonusLabel != null)
                    {
                        // For example, going from 500 to 530 shows +30.
                        CarPRBonusLabel.Text = "+" + LocStringExtensions.LocNumber((int)Math.Round(newPr - _prAmount));
                        Borders usedPadding = CarPRBonusLabel.Padding;
                        // The bonus label fades in while its bottom padding rises from 150 to 175,
                        // then fades out while rising to 200, starting at 350.
                        highlightedLabelSequence.Add(Tween.FromTo(CarPRBonusLabel, 350, null,
                            new { Alpha = 0, Padding = new Borders(usedPadding.Top, usedPadding.Right, 150, usedPadding.Left) },
                            new { Alpha = 1, Padding = new Borders(usedPadding.Top, usedPadding.Right, 175, usedPadding.Left) }
                            ));
                        highlightedLabelSequence.Add(Tween.FromTo(CarPRBonusLabel, 350, new TweenProperties() { Delay = 350 },
                            new { Alpha = 1, Padding = new Borders(usedPadding.Top, usedPadding.Right, 175, usedPadding.Left) },
                            new { Alpha = 0, Padding = new Borders(usedPadding.Top, usedPadding.Right, 200, usedPadding.Left) }
                            ));
                    }
                    if (CarPRContainer != null)
                    {
                        Borders usedPadding = CarPRContainer.Padding;
                        // The PR container bumps its bottom padding from 60 to 70 and back, in
                        // step with the label fades.
                        highlightedLabelSequence.Add(Tween.FromTo(CarPRContainer, 350, null,
                            new { Padding = new Borders(usedPadding.Top, usedPadding.Right, 60, usedPadding.Left) },
                            new { Padding = new Borders(usedPadding.Top, usedPadding.Right, 70, usedPadding.Left) }
                            ));
                        highlightedLabelSequence.Add(Tween.FromTo(CarPRContainer, 350, new TweenProperties() { Delay = 350 },
                            new { Padding = new Borders(usedPadding.Top, usedPadding.Right, 70, usedPadding.Left) },
                            new { Padding = new Borders(usedPadding.Top, usedPadding.Right, 60, usedPadding.Left) }
                            ));
                    }
                    highlightedLabelSequence.Play();
                    // Counts PRAmount from the old value up to the new one. For example, 500 to
                    // 530 passes through the setter on each frame, updating both labels.
                    Tween.FromTo(this, _allStatsOffset, new TweenProperties() { Ease = Easing.Cubic.EaseOut }, new { PRAmount = _prAmount }, new { PRAmount = newPr });
                }
                else
                {
                    PRAmount = newPr;
                }
            }

            if (CarCalssIco != null) CarCalssIco.Img = MenuUtils.GetClassImage(_demoCarInfo.Data.CarClass);
            if (CarStats != null) CarStats.Stats.SetContent(_demoCarInfo.Stats);
            if (CarName != null) CarName.Text = LocStringExtensions.ToLocalUpper(_demoCarInfo.Data.ShortName.LocString());
            if (CarMake != null) CarMake.Text = LocStringExtensions.ToLocalUpper(_demoCarInfo.Data.CarMake.Name.LocString());
            if (Label != null) Label.Text = "event.TEST_DRIVE".LocString();
            if (TierLabel != null) TierLabel.Text = "menu.TIER".LocString(_demoCarInfo.Tier);

            // Places the maximum-reached badge 50 past the tier label's right edge. For example,
            // left padding 20 and width 120 give 190.
            if (TierLabel != null && MaximumReachedContainer != null)
            {
                float leftPadding = TierLabel.Padding.Left + TierLabel.AnchorBounds.Width + 50;
                MaximumReachedContainer.Padding = new Borders(0, 0, MaximumReachedContainer.Padding.Bottom, leftPadding);
            }
            // The badge is shown only at the car's real max tier when there is no further rank
            // cost.
            if (MaximumReachedContainer != null) MaximumReachedContainer.Visible = _demoCarInfo.Tier == _demoCarInfo.Data.RealMaxTier && _demoCarInfo.NextRankCostTable.Count == 0;
        }

        private void DisplayRecipes(bool playAnimation)
        {
            if (_demoCarInfo == null) return;
            // At max tier with no next tier costs, every slot is shown as completed.
            bool tierMax = _demoCarInfo.Tier == _demoCarInfo.Data.RealMaxTier && _demoCarInfo.NextTierCostTable.Count == 0;
            for (int i = 0; i < _recipeList.Length; ++i)
            {
                if (_recipeList[i] == null)
                    continue;
                CarUpgradeRecipeItem item = _recipeList[i].RecipeItem;
                // Each slot starts hidden and is shown only if it maps to a cost entry or the tier
                // is maxed. With three cost entries, slot 4 stays hidden.
                _recipeList[i].Visible = false;
                if (tierMax)
                {
                    _recipeList[i].Visible = true;
                    item.SetCompleted();
                    continue;
                }
                if (i >= _demoCarInfo.NextTierCostTable.Count)
                    continue;
                _recipeList[i].Visible = true;
                item.Index = i;
                item.CarProject = _demoCarInfo;
                item.DisplayStatsName = false;
                PlayerProgressionComponent.ECarInfoTierCostState stateCompletedCheck = _demoCarInfo.GetNextTierCostState(i);
                ICarStats newStats = (_demoCarInfo as PlayerProgressionComponent.CarInfo).GetDiffPowerStatsForNextTierCost(i);
                // Animates only a slot that was already filled (Data set), was not fulfilled at
                // its last display, is fulfilled now, and the refresh asked for animation. A first
                // fill or an unchanged state falls to SetContent.
                if (item.Data != null && item.State != PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled && stateCompletedCheck == PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled && playAnimation)
                {
                    // The trail starts at the bottom centre of the recipe item, converted from its
                    // parent's space to this menu's space, because the trails live in this
                    // container.
                    Vector2 position = item.Parent.LocalToGlobal(new Vector2(item.X + item.AnchorBounds.Width * 0.5f, item.Y + item.AnchorBounds.Height));
                    position = GlobalToLocal(position);
                    CarUpgradeTrail.Destination destination = CarUpgradeTrail.Destination.AllStats;
                    // Slot index picks the stat row the trail flies to. An index outside 0 to 3
                    // would keep AllStats.
                    switch (i)
                    {
                        case 0:
                            destination = CarUpgradeTrail.Destination.Acceleration;
                            break;
                        case 1:
                            destination = CarUpgradeTrail.Destination.TopSpeed;
                            break;
                        case 2:
                            destination = CarUpgradeTrail.Destination.Grip;
                            break;
                        case 3:
                            destination = CarUpgradeTrail.Destination.Braking;
                            break;
                    }
                    _carUpgradeAnimManager.SendTrail(destination, GetStatsPosition(destination), StatsAnim, 0, position.X, position.Y, false);
                    item.PlayCompleteAnim(_demoCarInfo.NextTierCostTable[i], newStats, stateCompletedCheck);
                }
                else
                {
                    item.SetContent(_demoCarInfo.NextTierCostTable[i], _demoCarInfo.Stats, newStats, stateCompletedCheck);
                }
            }
        }

        private void DisplayUpgradeButton()
        {
            if (UpgradeButton != null) UpgradeButton.SetLabel("menu.INCREASE".LocString());
            if (_demoCarInfo == null) return;
            // Shown only when every one of the four slots exists and the cost state at its
            // assigned Index is Fulfilled, and the car is below its real max tier. A null slot
            // hides the button.
            bool showUpgradeButton = _recipeList.All(item => item != null && _demoCarInfo.GetNextTierCostState(item.RecipeItem.Index) == PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled)
                && _demoCarInfo.Tier != _demoCarInfo.Data.RealMaxTier;
            if (UpgradeButton != null) UpgradeButton.Visible = showUpgradeButton;
            // The tier label and the upgrade button take turns in the same spot.
            if (TierLabel != null) TierLabel.Visible = !showUpgradeButton;
            if (UpgradeButtonGlow != null)
            {
                // Starts the pulse only on the transition to visible. Every other case stops the
                // running glow tween.
                if (showUpgradeButton && !UpgradeButtonGlow.Visible)
                {
                    UpgradeButtonGlowFadeOutAnim();
                }
                else
                {
                    _upgradeButtonGlowAnim?.Stop();
                }
                UpgradeButtonGlow.Visible = showUpgradeButton;
            }
        }

        /// <summary>
        /// The fade-out and fade-in tweens chain to each other through OnComplete, giving an
        /// endless 750 plus 750 pulse until _upgradeButtonGlowAnim is stopped.
        /// </summary>
        private void UpgradeButtonGlowFadeOutAnim(object sender = null)
        {
            _upgradeButtonGlowAnim = Tween.To(UpgradeButtonGlow, 750, new TweenProperties(new { Alpha = 0f }, 0, Easing.Quartic.EaseOut) { OnComplete = UpgradeButtonGlowFadeInAnim });
        }

        private void UpgradeButtonGlowFadeInAnim(object sender = null)
        {
            _upgradeButtonGlowAnim = Tween.To(UpgradeButtonGlow, 750, new TweenProperties(new { Alpha = 1f }, 0, Easing.Quartic.EaseOut) { OnComplete = UpgradeButtonGlowFadeOutAnim });
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            if (DoneButton != null) DoneButton.onClick += Close;
            if (RecipeItem1 != null) RecipeItem1.TouchTap += OnRecipeTouched;
            if (RecipeItem2 != null) RecipeItem2.TouchTap += OnRecipeTouched;
            if (RecipeItem3 != null) RecipeItem3.TouchTap += OnRecipeTouched;
            if (RecipeItem4 != null) RecipeItem4.TouchTap += OnRecipeTouched;
            if (_playerProgression != null) _playerProgression.OnCarInfoStateChanged += OnCarInfoStateChanged;
            if (UpgradeButton != null) UpgradeButton.onClick += OnUpgradeButtonClicked;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            if (DoneButton != null) DoneButton.onClick -= Close;
            if (RecipeItem1 != null) RecipeItem1.TouchTap -= OnRecipeTouched;
            if (RecipeItem2 != null) RecipeItem2.TouchTap -= OnRecipeTouched;
            if (RecipeItem3 != null) RecipeItem3.TouchTap -= OnRecipeTouched;
            if (RecipeItem4 != null) RecipeItem4.TouchTap -= OnRecipeTouched;
            if (_playerProgression != null) _playerProgression.OnCarInfoStateChanged -= OnCarInfoStateChanged;
            if (UpgradeButton != null) UpgradeButton.onClick -= OnUpgradeButtonClicked;
            // Cancels any panel or PR tweens still running so that they do not keep animating a
            // detached menu.
            _showMenuCancellationToken?.Invoke(false);
            _PRChangedCancellationToken?.Invoke(false);
        }

        /// <summary>
        /// Opens the tier-up popup for the event car. The close handler is attached on each click
        /// and detached when that popup type closes.
        /// </summary>
        private void OnUpgradeButtonClicked()
        {
            CarUpArgs args = new CarUpArgs()
            {
                CarInfo = _demoCarInfo,
                Mode = CarRankOrTierUpPopup.CarUpMode.Tier,
                MenuInteractions = _interactions
            };
            if (_popupManager != null)
            {
                _popupManager.ShowPopup(new PopupData(typeof(CarRankOrTierUpPopup), args));
                _popupManager.CurrentPopupClose += OnCurrentPopupClose;
            }
        }

        /// <summary>
        /// Ignores closes from any other popup type and keeps listening until the tier-up popup
        /// closes.
        /// </summary>
        private void OnCurrentPopupClose(PopupEventArgs e)
        {
            if (e.type != typeof(CarRankOrTierUpPopup))
                return;
            CarUpClosingArgs args = e.data as CarUpClosingArgs;
            _interactions?.StateChanged(Game.Tutorial.MenusTypes.CarUpgrade3, MenuInteractions.MenuStates.Hidden);
            if (_popupManager != null) _popupManager.CurrentPopupClose -= OnCurrentPopupClose;
            // The trail and explosion chain runs only when the upgrade was confirmed. The refresh
            // with animation runs either way so that recipe states are redrawn.
            if (args.ConfirmedUpgrade)
            {
                StartTierUpAnim();
            }
            RefreshData(true);
        }

        /// <summary>
        /// Progression changes for other cars are ignored. A change to the event car refreshes with
        /// animation, so newly fulfilled recipes fly trails to their stats.
        /// </summary>
        private void OnCarInfoStateChanged(PlayerProgressionComponent.ICarInfo carInfo)
        {
            if (_demoCarInfo.Data.Id == carInfo.Data.Id)
            {
                RefreshData(true);
            }
        }

        private void OnRecipeTouched(object sender, TouchEventArgs touchEvent)
        {
            if (sender is CarUpgradeRecipeItem recipe)
            {
                // Only a recipe that cannot yet be fulfilled opens the upgrade popup for its cost
                // entry. A tap on a fulfilled recipe does nothing.
                if (recipe.State == PlayerProgressionComponent.ECarInfoTierCostState.Insufficient || recipe.State == PlayerProgressionComponent.ECarInfoTierCostState.Invalid)
                {
                    int index = recipe.Index;
                    CarUpgradePopupArgs args = new CarUpgradePopupArgs
                    {
                        CarStats = _demoCarInfo.Stats,
                        CarInfo = _demoCarInfo,
                        NewCarStats = (_demoCarInfo as PlayerProgressionComponent.CarInfo).GetDiffPowerStatsForNextTierCost(index),
                        Token = _demoCarInfo.NextTierCostTable[index],
                        Interaction = _interactions,
                        Index = index,
                        IsEvent = true
                    };
                    Stage.GetRoot().PopupManager.ShowPopup(new PopupData(typeof(CarUpgradePopup), args));
                }
            }
        }

        /// <summary>
        /// Plays the hide animation, then detaches the popup close handler and pops this menu once
        /// Container has finished.
        /// </summary>
        public void Close()
        {
            AnimateHideMenu(delegate
            {
                if (_popupManager != null) _popupManager.CurrentPopupClose -= OnCurrentPopupClose;
                _menuStack.Pop();
            });
        }
    }
}

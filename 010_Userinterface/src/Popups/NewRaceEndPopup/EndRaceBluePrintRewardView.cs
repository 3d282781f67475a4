/*
 * Shows the blueprint reward panel at the end of a race: a dimmed backdrop, a full-width band, up
 * to three stacked blueprint cards, an amount badge, a text line saying how many more blueprints
 * are needed, and a progress bar. The constructor builds every element once. SetContent can be
 * called several times; each call adds the item's amount to a running total, and the first call
 * also finds the car and loads the VFX. Animate must run after SetContent and once the view has a
 * Stage. It plays a staggered tween sequence, and when that finishes StartVFX plays the effect and
 * marks the view complete. A tap before completion pushes the sequence to its end, a tap after it
 * closes the view, and Resize re-lays out the band and the cards.
 */
using System;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using UserInterface.Controls;
using UserInterface.Components.Generic;
using UserInterface.Config;
using Game.Components.PlayerProfile;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash.Media;
using UserInterface.Widgets;
using Ixtarex.Aspects;
using Game;
using Game.Data.Cars;
using Ixtarex.VSS;
using Game.Utils.TokenTables;
using Ixtarex.Engine.UI.Flash.Filters;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.VFX;

namespace UserInterface.Popups.NewRaceEndPopup
{
    internal class EndRaceBluePrintRewardView : ContainerControl
    {
        /// <summary>
        /// True while the running total is nonzero; SetContent sets the total back to 0 when the
        /// car has no next-rank cost, so this also reads false in that case.
        /// </summary>
        public bool HasBluePrint { get { return _totalBluePrints != 0; } }
        public Action OnClosed;
        ContainerControl _mainContainer;
        ContainerControl _bluePrintContainer;
        ContainerControl _quantityContainer;
        TextBase _requiredBluePrintLabel;
        /// <summary>
        /// Resting X of the front card at the end of Animate; the second and third cards finish 20
        /// and 40 to its left.
        /// </summary>
        private float _blueprint1Xpos = 90f;
        private BigBlueprint _blueprint1;
        private BigBlueprint _blueprint2;
        private BigBlueprint _blueprint3;
        /// <summary>
        /// Running sum of item.Amount over all SetContent calls. A value of 0 also makes SetContent
        /// do its one-time car lookup and VFX load.
        /// </summary>
        private int _totalBluePrints = 0;
        private TextBase _amountBluePrintLabel;


        private PlayerProgressionComponent.ICarInfo _carInfo;
        private Car _carData;

        private WorldDisplay _mc_vfxHolder;
        private VFX _mc_vfx;
        private BitmapBase _amountBluePrintBg;
        private SkewedMask _requiredBluePrintBg;
        private SkewedMask _mainContainerBg;
        /// <summary>
        /// Rebuilt on every Animate call; its OnComplete is wired to StartVFX and detached again
        /// there or in Destroy.
        /// </summary>
        private TweenSequence _openAnimationSequence;
        private AudioGlobalActorComponent _audioGlobalActorComponent;
        private LabeledProgressBar _bluePrintProgression;
        private BitmapBase _upgradeArrow;
        /// <summary>
        /// Set by StartVFX and cleared by Animate; OnTouchTap uses it to choose between closing the
        /// view and finishing the animation.
        /// </summary>
        private bool _animationCompleted = false;

        public EndRaceBluePrintRewardView(float _width, float _height)
        {
            Init(_width, _height);
            // Cleanup runs on removal from the stage; Destroy unsubscribes itself, so it runs
            // once.
            RemovedFromStage += Destroy;
        }

        /// <summary>
        /// Frees the VFX and its holder only if SetContent loaded them, unhooks both event
        /// handlers, and stops any running sequence.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {
            if (_mc_vfx != null)
            {
                this.UnloadVFX( ref _mc_vfx);
                _mc_vfx = null;
                _mc_vfxHolder?.Dispose();
            }
            RemovedFromStage -= Destroy;
            TouchTap -= OnTouchTap;
            _openAnimationSequence?.Stop();
            // Detaching StartVFX keeps it from enabling the effect after it has been unloaded
            // above.
            if (_openAnimationSequence != null)
                _openAnimationSequence.OnComplete -= StartVFX;
        }

        private void Init(float _width, float _height)
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);
            // Full-size backdrop in the same dark blue that CreateMainContainer uses for the band
            // fill, drawn at 80% alpha under everything else.
            var bg = new RectangleSprite(_width, _height, Color32.FromARGB(0xFF0A1C33), Color32.FromARGB(0xFF0A1C33), 1f, -1, -1);

            bg.VAnchor = VerticalAnchor.CENTER;
            bg.HAnchor = HorizontalAnchor.CENTER;
            bg.Alpha = 0.8f;
            AddChild(bg);

            // Order matters: CreateBluePrintContainer reads _mainContainer's bounds and adds
            // itself to it, so the main container must already exist.
            CreateMainContainer();
            CreateBluePrintContainer();
            TouchTap += OnTouchTap;
        }

        /// <summary>
        /// Two-phase tap: after the sequence completes, a tap fires OnClosed and hides the view.
        /// Before that, the tap calls Play with the sequence's full Duration to advance it to its
        /// end state, and StartVFX then completes it as usual.
        /// </summary>
        void OnTouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            if (_animationCompleted)
            {
                OnClosed?.Invoke();
                Visible = false;
            }
            else
            {
                if (_openAnimationSequence != null)
                {
                    _openAnimationSequence.Play(_openAnimationSequence.Duration);
                }
            }
        }

        /// <summary>
        /// Same close step as a tap after completion: notifies OnClosed first, then hides.
        /// </summary>
        private void OnClick()
        {
            OnClosed?.Invoke();
            Visible = false;
        }


        /// <summary>
        /// Adds one reward item to the panel. On the first call the car is found by matching the
        /// item's token id against each car's blueprint token, then against the car's own token. It
        /// then reads the player's car info for that car id. One of the two lookups must find a car
        /// and the profile must hold its info, because both results are used without null checks.
        /// </summary>
        internal void SetContent(ITokenTableEntry item)
        {
            if (_totalBluePrints == 0)
            {
                var playerProgressionComponent = Game.GameDll.World.GetProfileComponent<PlayerProgressionComponent>();

                if (_carData == null)
                    _carData = Cars.Table.Where(c => c.Token != null && c.BlueprintToken != null && c.BlueprintToken.ID == item.Token.ID).FirstOrDefault();

                if (_carData == null)
                    _carData = Cars.Table.Where(c => c.Token != null && c.Token.ID == item.Token.ID).FirstOrDefault();

                _carInfo = playerProgressionComponent.CarInfos.Where(cp => cp.Data.Id == _carData.Id).FirstOrDefault();

                var car = _carInfo.Data;


                // The VFX holder sits inside the blueprint container and takes no mouse input.
                _mc_vfxHolder = new WorldDisplay();
                _mc_vfxHolder.Name = "_mc_vfxHolder";
                _mc_vfxHolder.MouseChildren = false;
                _mc_vfxHolder.MouseEnabled = false;
                _bluePrintContainer.AddChild(_mc_vfxHolder);

                // The effect is loaded paused: disabled, time scale 0, clip "start", no looping.
                // StartVFX switches it on later. The manager releases it on scene change.
                _mc_vfx = this.LoadVFX("3d/VFX/ui/UI_race_blueprint_feedback_00.tx", VFXManager.ReleaseMode.SCENE_CHANGE);
                _mc_vfx.GameObject.Enabled = false;
                _mc_vfx.AnimatorComponent.TimeScale = 0.0f;
                _mc_vfx.AnimatorComponent.CurrentClipName = "start";
                _mc_vfx.Loop = false;
                _mc_vfxHolder.AddChild(_mc_vfx);
            }
            // Example: items of amount 1 and then 2 give a total of 3, the badge reads "x3", and
            // all three cards show.
            _totalBluePrints += item.Amount;
            _amountBluePrintLabel.Text = "x" + _totalBluePrints.LocNumber();

            // All cards are hidden first, then one, two or three are shown. Any total above 3
            // still shows three cards, and only the badge carries the real count.
            _blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = false;
            // Placement of the effect is reapplied on every call.
            _mc_vfx.ScaleX = 1.1f;
            _mc_vfx.ScaleY = 1.1f;
            _mc_vfx.X = 354f;
            _mc_vfx.Y = 325f;
            if (_totalBluePrints == 1)
            {
                _blueprint1.Visible = true;
                _blueprint1.SetContent(item.Token, false);
            }
            else if (_totalBluePrints == 2)
            {
                _blueprint1.Visible = _blueprint2.Visible = true;
                _blueprint1.SetContent(item.Token, false);
                _blueprint2.SetContent(item.Token, false);


            }
            else if (_totalBluePrints > 2)
            {
                _blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = true;
                _blueprint1.SetContent(item.Token, false);
                _blueprint2.SetContent(item.Token, false);
                _blueprint3.SetContent(item.Token, false);
            }
            // Blueprints still needed equal the first next-rank cost minus the reward total plus
            // the owned tokens. Example: cost 10, owned 4, reward 3 gives current 7, a bar at
            // 7/10, and 3 still needed.
            int totalBluePrintToUpgrade = 0;
            if (_carInfo.NextRankCostTable.Count > 0)
            {
                var blueprint = _carInfo.NextRankCostTable[0];
                var owned = Game.GameDll.World.GetInventoryProfile().GetToken(blueprint.Token.ID);
                var current = _totalBluePrints + owned;
                _bluePrintProgression.MaxValue = blueprint.Amount;
                _bluePrintProgression.CurrentValue = current;
                totalBluePrintToUpgrade = blueprint.Amount - current;
            }
            else
            {
                // With no next rank the total resets to 0. HasBluePrint turns false, Animate's
                // fill tween adds nothing, and the needed count stays 0, so the "ready" text is
                // chosen below. The next SetContent call will also redo the lookup and load the
                // VFX again.
                _totalBluePrints = 0;
            }

            // Counts above 5 use the ABOVE_5 key and counts up to 5 use the BELOW_5 key. Unlocked
            // cars get rank-up wording; locked cars get the _UNLOCK variants.
            if (totalBluePrintToUpgrade > 0)
            {
                _requiredBluePrintLabel.FontSize = 55;
                if (_carInfo.IsUnlocked)
                {
                    _requiredBluePrintLabel.Text = totalBluePrintToUpgrade > 5 ? ("menu.BLUEPRINT_REQUIRED_ABOVE_5").LocString(totalBluePrintToUpgrade).ToLocalUpper() : ("menu.BLUEPRINT_REQUIRED_BELOW_5").LocString(totalBluePrintToUpgrade).ToLocalUpper();
                }
                else
                {
                    _requiredBluePrintLabel.Text = totalBluePrintToUpgrade > 5 ? ("menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK").LocString(totalBluePrintToUpgrade).ToLocalUpper() : ("menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK").LocString(totalBluePrintToUpgrade).ToLocalUpper();
                }
            }
            else
            {
                // Zero or a surplus means the player already has enough, so the ready message is
                // shown in the larger font.
                _requiredBluePrintLabel.FontSize = 70;
                if (_carInfo.IsUnlocked)
                {
                    _requiredBluePrintLabel.Text = ("menu.RANK_UP_READY").LocString().ToLocalUpper();
                }
                else
                {
                    _requiredBluePrintLabel.Text = ("menu.UNLOCK_READY").LocString().ToLocalUpper();
                }
            }
            // Puts every element in its hidden, pre-animation state so nothing shows until Animate
            // runs.
            AlignAssetsBeforeAnimate();
        }

        /// <summary>
        /// Collapses the band to zero height at the vertical center. It parks the cards, fully
        /// transparent, at the container's right edge, 10 apart, and drops the text, band and bar
        /// to the back card's Y. The arrow moves 10 down so its tween can lift it back.
        /// </summary>
        private void AlignAssetsBeforeAnimate()
        {
            _mainContainer.Y = AnchorBounds.Height * 0.5f;
            _mainContainer.ScaleY = 0f;


            _blueprint2.Alpha = _blueprint3.Alpha = _blueprint1.Alpha = 0f;
            _blueprint1.X = _bluePrintContainer.AnchorBounds.Width;
            _blueprint2.X = _blueprint1.X + 10;
            _blueprint3.X = _blueprint2.X + 10;

            _amountBluePrintLabel.Alpha = _amountBluePrintBg.Alpha = 0f;
            _requiredBluePrintLabel.Alpha = _requiredBluePrintBg.Alpha = 0f;
            _requiredBluePrintLabel.Y = _requiredBluePrintBg.Y = _blueprint3.Y;

            _upgradeArrow.Y += 10f;
            _upgradeArrow.Alpha = 0f;
            // The arrow is shown only when the bar's value has reached its maximum, that is, when
            // the upgrade is affordable.
            _upgradeArrow.Visible = _bluePrintProgression.CurrentValue >= _bluePrintProgression.MaxValue;
            _bluePrintProgression.Y = _blueprint3.Y;
            _bluePrintProgression.Alpha = 0;
        }

        /// <summary>
        /// The argument is not read. The fourth Tween argument orders the steps. The band opens at
        /// 0, then the cards start at 600, 750 and 900 from back to front. The badge follows at
        /// 1400, the requirement text at 1600, the bar at 1800, its fill at 2400 and the arrow at
        /// 2600.
        /// </summary>
        internal void Animate(object obj)
        {
            AlignAssetsBeforeAnimate();
            _animationCompleted = false;
            _openAnimationSequence = new TweenSequence();
            _openAnimationSequence.OnComplete += StartVFX;
            _audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            _audioGlobalActorComponent.StartAction("Play sfx_race_outro_item_required_window");


            // The band scales back to full height while moving up, so it stays centered on the
            // view.
            _openAnimationSequence.Add(new Tween(_mainContainer, 500,
                                new
                                {
                                    updateScale = 1,
                                    Y = AnchorBounds.Height * 0.5f - _mainContainer.AnchorBounds.Height * 0.5f
                                }, 0, Cubic.EaseOut));


            // The front card starts last but travels furthest, so the stack settles from back to
            // front.
            _openAnimationSequence.Add(new Tween(
                _blueprint1, 500, new { updateScale = 1, X = _blueprint1Xpos }, 900, Cubic.EaseOut));

            _openAnimationSequence.Add(new Tween(
                _blueprint2, 500, new { updateScale = 1, X = _blueprint1Xpos - 20f }, 750, Cubic.EaseOut));

            _openAnimationSequence.Add(new Tween(
                _blueprint3, 500, new { updateScale = 1, X = _blueprint1Xpos - 40f }, 600, Cubic.EaseOut));

            _openAnimationSequence.Add(new Tween(_amountBluePrintBg, 400, new { updateAlpha = 0.97f }, 1400, Cubic.EaseOut));
            _openAnimationSequence.Add(new Tween(_amountBluePrintLabel, 400, new { updateAlpha = 1 }, 1400, Cubic.EaseOut));

            // The band and label both slide to 35% of the back card's height below its top, so
            // they stay together.
            _openAnimationSequence.Add(new Tween(
                _requiredBluePrintBg, 400, new { updateAlpha = 1, Y = _blueprint3.Y + _blueprint3.Height * 0.35f }, 1600, Cubic.EaseOut));

            _openAnimationSequence.Add(new Tween(
                _requiredBluePrintLabel, 400, new { updateAlpha = 1, Y = _blueprint3.Y + _blueprint3.Height * 0.35f }, 1600, Cubic.EaseOut));

            _openAnimationSequence.Add(new Tween(
                _bluePrintProgression, 600, new { updateAlpha = 1, Y = _blueprint3.Y + _blueprint3.Height * 0.6f }, 1800, Cubic.EaseOut));

            // The bar is rewound by the reward total and then tweened back up, so the fill visibly
            // counts in the new blueprints. Example: 7 drops to 4 and then rises to 7.
            _bluePrintProgression.CurrentValue -= _totalBluePrints;
            _openAnimationSequence.Add(new Tween(_bluePrintProgression, 600, new { CurrentValue = _bluePrintProgression.CurrentValue + _totalBluePrints }, 2400, Cubic.EaseOut)
            {
                // The tally sound starts when the fill tween starts, not when the sequence starts.
                OnStart = OnStartProgressBar,
            });
            _openAnimationSequence.Add(
                new Tween(
                _upgradeArrow, 800, new { updateAlpha = 1, Y = _upgradeArrow.Y - 10f }, 2600, Cubic.EaseOut));

            _openAnimationSequence.Play();
        }

        private void OnStartProgressBar(object sender)
        {
            _audioGlobalActorComponent.StartAction("Play sfx_race_outro_item_required_tally_up");
        }

        /// <summary>
        /// Runs once the sequence ends. It marks the view complete so the next tap closes it,
        /// detaches itself, and enables the paused effect. It then restarts the effect's clip from
        /// time 0 at normal speed, without looping.
        /// </summary>
        void StartVFX(object sender)
        {
            _animationCompleted = true;
            _openAnimationSequence.OnComplete -= StartVFX;
            _mc_vfx.GameObject.Enabled = true;
            _mc_vfx.AnimatorComponent.FakeUpdate(0f);
            _mc_vfx.NeedsAdvance = true;
            _mc_vfx.AnimatorComponent.TimeScale = 1.0f;
            _mc_vfx.AnimatorComponent.Time = 0.0f;
            _mc_vfx.Loop = false;
        }



        /// <summary>
        /// Lays out a fixed 768x635 area at 10% of the band's width, centered vertically in the
        /// band. Each card is 75% of the area's height (476.25), and ScaleX copies ScaleY to keep
        /// its proportions. Each card behind sits 20 up and 20 left of the one in front.
        /// </summary>
        private void CreateBluePrintContainer()
        {
            _bluePrintContainer = new ContainerControl();
            _bluePrintContainer.AnchorBounds = new Rectangle(0, 0, 768, 635);
            _bluePrintContainer.X = _mainContainer.AnchorBounds.Width * 0.1f;
            _bluePrintContainer.Y = _mainContainer.AnchorBounds.Height * 0.5f - _bluePrintContainer.AnchorBounds.Height * 0.5f;
            _mainContainer.AddChild(_bluePrintContainer);


            _blueprint1 = new BigBlueprint();
            _blueprint1.Height = _bluePrintContainer.AnchorBounds.Height * 0.75f;
            _blueprint1.ScaleX = _blueprint1.ScaleY;
            _blueprint1.Y = _bluePrintContainer.AnchorBounds.Height * 0.5f - _blueprint1.Height * 0.5f;
            _blueprint1.X = _bluePrintContainer.AnchorBounds.Width * 0.5f - _blueprint1.Width * 0.5f;

            _blueprint2 = new BigBlueprint();
            _blueprint2.Height = _blueprint1.Height;
            _blueprint2.ScaleX = _blueprint2.ScaleY;
            _blueprint2.Y = _blueprint1.Y - 20;
            _blueprint2.X = _blueprint1.X - 20;


            _blueprint3 = new BigBlueprint();
            _blueprint3.Height = _blueprint1.Height;
            _blueprint3.ScaleX = _blueprint3.ScaleY;
            _blueprint3.Y = _blueprint2.Y - 20;
            _blueprint3.X = _blueprint2.X - 20;

            // Cards are added back to front, so the first card is drawn over the other two.
            _bluePrintContainer.AddChild(_blueprint3);
            _bluePrintContainer.AddChild(_blueprint2);
            _bluePrintContainer.AddChild(_blueprint1);

            _upgradeArrow = new BitmapBase("Menus/assets/png/" + Assets.blueprint_shop.arrowblueprint, false, 50, 50);
            _upgradeArrow.X = _blueprint1.X + 30f;
            _upgradeArrow.Y = _blueprint1.Y + 30f;
            _bluePrintContainer.AddChild(_upgradeArrow);
            // The amount badge sits near the front card's upper right, with its label sized to the
            // badge image.
            _quantityContainer = new ContainerControl();
            _bluePrintContainer.AddChild(_quantityContainer);

            _amountBluePrintBg = new BitmapBase("Menus/assets/png/" + Assets.tle.bg_rewards, false, 50, 50);
            _quantityContainer.AddChild(_amountBluePrintBg);
            _quantityContainer.AnchorBounds = new Rectangle(0, 0, _amountBluePrintBg.Width, _amountBluePrintBg.Height);
            _quantityContainer.Y = _blueprint1.Y + 60;
            _quantityContainer.X = _blueprint1.AnchorBounds.Width - _amountBluePrintBg.Width + 20;

            _amountBluePrintLabel = new TextBase();
            _amountBluePrintLabel.Name = "amountBluePrintLabel";
            _amountBluePrintLabel.FontSize = 60;
            _amountBluePrintLabel.Width = _amountBluePrintBg.Width;
            _amountBluePrintLabel.Height = _amountBluePrintBg.Height;
            _amountBluePrintLabel.AntiSpillType = AntiSpillType.None;
            _amountBluePrintLabel.FontName = Constants.RAJDHANI_SEMIBOLD;
            _amountBluePrintLabel.TextColor = 0xFFFFFF;
            _amountBluePrintLabel.Filters = TextColors.LightBlueShadow;
            _amountBluePrintLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _amountBluePrintLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.CENTER;
            _amountBluePrintLabel.MouseEnabled = false;
            _amountBluePrintLabel.Text = "xXX";
            _amountBluePrintLabel.Multiline = false;
            _quantityContainer.AddChild(_amountBluePrintLabel);

            // The requirement band is 1.2 times the area's width (921.6) and starts at the front
            // card's right edge. It is tinted a darker navy than the main band.
            _requiredBluePrintBg = new SkewedMask((_bluePrintContainer.AnchorBounds.Width * 1.2f), 120, 22, false, 16777215, false, 1, 0);
            Colorize.Tint(_requiredBluePrintBg, 0x08111E, 1f);
            _requiredBluePrintBg.X = _blueprint1.X + _blueprint1.Width;
            _requiredBluePrintBg.Y = _blueprint1.Y + _blueprint1.Height * 0.2f;
            _bluePrintContainer.AddChild(_requiredBluePrintBg);

            _requiredBluePrintLabel = new TextBase();
            _requiredBluePrintLabel.Name = "_requiredBluePrintLabel";
            _requiredBluePrintLabel.FontSize = 45;
            _requiredBluePrintLabel.StyleSheet = TextColors.GetBlueprintQuantityStyleSheet(70, false);
            _requiredBluePrintLabel.Width = _requiredBluePrintBg.Width;
            _requiredBluePrintLabel.Height = _requiredBluePrintBg.Height;
            _requiredBluePrintLabel.AntiSpillType = AntiSpillType.None;
            _requiredBluePrintLabel.FontName = Constants.RAJDHANI_SEMIBOLD;
            _requiredBluePrintLabel.TextColor = 0xFFFFFF;
            _requiredBluePrintLabel.Filters = TextColors.LightBlueShadow;
            _requiredBluePrintLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _requiredBluePrintLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.CENTER;
            _requiredBluePrintLabel.MouseEnabled = false;
            // Initial text only; SetContent replaces it with the count or the ready message.
            _requiredBluePrintLabel.Text = "menu.X_MORE_REQUIRED_TO_RANK_UP".LocString().ToLocalUpper();
            _requiredBluePrintLabel.Multiline = false;
            _requiredBluePrintLabel.X = _requiredBluePrintBg.X;
            _requiredBluePrintLabel.Y = _requiredBluePrintBg.Y;
            _bluePrintContainer.AddChild(_requiredBluePrintLabel);

            // The bar track is 72% of the area's width, and the fill is 29 narrower and 76 tall.
            // The bar sits 35 left of the requirement label and shows rounded values with a
            // blueprint icon.
            _bluePrintProgression = new LabeledProgressBar("Menus/assets/png/" + Assets.common.progression_bar_blueprin_bg, "Menus/assets/png/" + Assets.common.progression_bar_blueprint, new Rectangle(0, 0, _bluePrintContainer.AnchorBounds.Width * 0.72f, 110), new Rectangle(0, 0, _bluePrintContainer.AnchorBounds.Width * 0.72f - 29, 76), new Borders(15, 27, 15, 27), new Borders(0, 15, 0, 15), true, 55, Constants.RAJDHANI_SEMIBOLD, 0xFFFFFF, false);
            _bluePrintProgression.Name = "_bluePrintProgression";
            _bluePrintProgression.X = _requiredBluePrintLabel.X - 35f;
            _bluePrintProgression.Y = _blueprint1.Y + _blueprint1.Height * 0.6f;
            // Overwritten with real values by SetContent before it is shown.
            _bluePrintProgression.CurrentValue = 0.5f;
            _bluePrintContainer.AddChild(_bluePrintProgression);
            _bluePrintProgression.Fill.X = 15f;
            _bluePrintProgression.Fill.Y = 17f;

            _bluePrintProgression.IsTextValueRounded = true;
            _bluePrintProgression.AddIcon("Menus/assets/png/" + Assets.common.icon_blueprint, 10f);
            _bluePrintProgression.SetIconColor(0xFFFFFF);
        }

        /// <summary>
        /// Builds a full-width band 756 tall, centered vertically. Its background is 2 wider than
        /// the band, and the band is shifted 2 left.
        /// </summary>
        private void CreateMainContainer()
        {
            _mainContainer = new ContainerControl();
            _mainContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 756); ;
            _mainContainer.X = -2f;
            _mainContainer.Y = AnchorBounds.Height * 0.5f - _mainContainer.AnchorBounds.Height * 0.5f;
            AddChild(_mainContainer);

            _mainContainerBg = new SkewedMask(_mainContainer.AnchorBounds.Width + 2f, _mainContainer.AnchorBounds.Height, 0, true, 0xFFFFFF, false, 1, 0x0A1C33);


            _mainContainerBg.Alpha = 0.8f;
            _mainContainer.AddChild(_mainContainerBg);
        }
        /// <summary>
        /// Repeats the band sizing from CreateMainContainer for the new size, then re-places the
        /// blueprint area. The backdrop created in Init keeps its original size.
        /// </summary>
        public void Resize(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            _mainContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, 756);
            _mainContainer.X = -2f;
            _mainContainer.Y = AnchorBounds.Height * 0.5f - _mainContainer.AnchorBounds.Height * 0.5f;
            _mainContainerBg.Width = _mainContainer.AnchorBounds.Width + 2f;

            AlignBluePrintContainer();
        }

        /// <summary>
        /// Mirrors the positions set in CreateBluePrintContainer, so a layout change there must be
        /// copied here. Cards return to the centered X, not the _blueprint1Xpos that Animate ends
        /// on, and opacity is left unchanged.
        /// </summary>
        private void AlignBluePrintContainer()
        {
            _bluePrintContainer.X = _mainContainer.AnchorBounds.Width * 0.1f;
            _bluePrintContainer.Y = _mainContainer.AnchorBounds.Height * 0.5f - _bluePrintContainer.AnchorBounds.Height * 0.5f;
            _blueprint1.Y = _bluePrintContainer.AnchorBounds.Height * 0.5f - _blueprint1.Height * 0.5f;
            _blueprint1.X = _bluePrintContainer.AnchorBounds.Width * 0.5f - _blueprint1.Width * 0.5f;

            _blueprint2.Y = _blueprint1.Y - 20;
            _blueprint2.X = _blueprint1.X - 20;

            _blueprint3.Y = _blueprint2.Y - 20;
            _blueprint3.X = _blueprint2.X - 20;

            _upgradeArrow.X = _blueprint1.X + 30f;
            _upgradeArrow.Y = _blueprint1.Y + 30f;

            _quantityContainer.Y = _blueprint1.Y + 60;
            _quantityContainer.X = _blueprint1.AnchorBounds.Width - _amountBluePrintBg.Width + 20;
            _requiredBluePrintBg.X = _blueprint1.X + _blueprint1.Width;
            _requiredBluePrintBg.Y = _blueprint1.Y + _blueprint1.Height * 0.2f;
            _requiredBluePrintLabel.X = _requiredBluePrintBg.X;
            _requiredBluePrintLabel.Y = _requiredBluePrintBg.Y;
            _bluePrintProgression.X = _requiredBluePrintLabel.X - 35f;
            _bluePrintProgression.Y = _blueprint1.Y + _blueprint1.Height * 0.6f;
        }
    }
}

/*
 * Builds and animates an end-of-race panel with three objective rows (gold, silver, bronze), a
 * bonus rewards row and a total rewards row. The constructor hooks Init and Destroy to stage add
 * and remove, and Init lays out every background, label and container. SetContent must then run:
 * it fills the rows, shows the bonus, seeds the total with the completion rewards and creates VFX
 * holders for newly earned trophies. Animate then slides the rows in and fades each one up, and
 * each fade's completion plays its VFX and adds that row's rewards to the shared total. The last
 * tween sends trails to the trophy and coin counters, whose landing fires the owner's
 * UpdateTrophies, UpdateCoins and ShowBluePrint callbacks.
 */
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using static UserInterface.Menus.Racing.RaceDetailsPanel;
using UserInterface.Utilities;
using RaceProg = Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg;
using Ixtarex.Engine.UI.VFX;

namespace UserInterface.Popups.NewRaceEndPopup
{
    using Race = Game.Data.Race;
    class EndRaceRewardsBox : ContainerControl
    { 
        #region members

        #region positions and callbacks
        /// <summary>
        /// Stored in this control's local space, because the setter converts the incoming global
        /// point. AnimateTotalTrail uses it as the target of the trophy trail.
        /// </summary>
        private Vector2 _trophyPosition;
        /// <summary>
        /// Callers assign a global (stage) position and read back the local one. It must be set
        /// before the total tween completes, or the trail aims at the default point.
        /// </summary>
        public Vector2 TrophyPosition
        {
            get => _trophyPosition;
            set => _trophyPosition = GlobalToLocal(value);
        }
        private Vector2 _coinPosition;
        /// <summary>
        /// Same global-to-local contract as TrophyPosition; this point is the target of the coin
        /// trail.
        /// </summary>
        public Vector2 CoinPosition
        {
            get => _coinPosition;
            set => _coinPosition = GlobalToLocal(value);
        }
        /// <summary>
        /// Invoked by OnTrailAnimCompleted when the trophy trail lands.
        /// </summary>
        public Action UpdateTrophies;
        /// <summary>
        /// Invoked when the coin trail lands, just before ShowBluePrint.
        /// </summary>
        public Action UpdateCoins;
        /// <summary>
        /// Invoked after UpdateCoins once the coin trail has completed, so the owner can follow up
        /// once the coin counter has been updated.
        /// </summary>
        public Action ShowBluePrint;
        #endregion

        #region backgrounds
        /// <summary>
        /// rewards container background
        /// </summary>
        private SkewedMask _rewardsBg;

        /// <summary>
        /// first objective
        /// </summary>
        private ObjectiveItem _objective1;

        /// <summary>
        /// second objective
        /// </summary>
        private ObjectiveItem _objective2;

        /// <summary>
        /// third objective
        /// </summary>
        private ObjectiveItem _objective3;

        /// <summary>
        /// objective title background
        /// </summary>
        private SkewedMask _objectiveTitleBg;

        /// <summary>
        /// bonus reward title background
        /// </summary>
        private SkewedMask _bonusRewardBg;

        /// <summary>
        /// total rewards background
        /// </summary>
        private SkewedMask _totalRewardsBg;
        #endregion

        #region labels
        
        /// <summary>
        /// bonus reward title
        /// </summary>
        private TextBase _bonusRewardTitle;
        #endregion

        #region tokens
        /// <summary>
        /// bonus rewards container
        /// </summary>
        private ContainerControl _bonusRewardsContainer;

        /// <summary>
        /// bonus rewards layout
        /// </summary>
        private HorizontalLayout _bonusRewardslayout;

        /// <summary>
        /// total rewards container
        /// </summary>
        private ContainerControl _totalRewardsContainer;

        /// <summary>
        /// total rewards layout
        /// </summary>
        private HorizontalLayout _totalRewardslayout;
        #endregion

        #region objectives and rewards data
        /// <summary>
        /// list containing all objectives
        /// </summary>
        private List<ObjectiveItemData> _objectives = null;

        /// <summary>
        /// total rewards
        /// </summary>
        private BaseTokenTable _totalRewards = new BaseTokenTable();

        /// <summary>
        /// the trail
        /// </summary>
        private EndRaceTrail _trail = null;
        #endregion

        #region objectives positions for animation
        /// <summary>
        /// first objective position
        /// </summary>
        private Vector2 _goldPosition;
        /// <summary>
        /// Top-left corner of the second row, captured in Init. Animate adds half a row's size to
        /// it to centre the silver VFX.
        /// </summary>
        private Vector2 _silverPosition;
        /// <summary>
        /// Top-left corner of the third row, used the same way for the bronze VFX.
        /// </summary>
        private Vector2 _bronzePosition;
        #endregion

        #region vfx
        /// <summary>
        /// the gold vfx
        /// </summary>
        private VFX _goldVFX;
        /// <summary>
        /// Created by AddTotalRewards only when gold is newly earned and the first row is visible.
        /// Animate checks it for null to decide whether the gold VFX and the gold fade tween exist
        /// at all.
        /// </summary>
        private WorldDisplay _goldVFXContainer;

        /// <summary>
        /// the silver vfx
        /// </summary>
        private VFX _silverVFX;
        /// <summary>
        /// Created under the same rule as the gold holder, using silver and the second row; it
        /// gates the silver VFX and tween.
        /// </summary>
        private WorldDisplay _silverVFXContainer;

        /// <summary>
        /// the bronze vfx
        /// </summary>
        private VFX _bronzeVFX;
        /// <summary>
        /// Created under the same rule, using bronze and the third row; it gates the bronze VFX and
        /// tween.
        /// </summary>
        private WorldDisplay _bronzeVFXContainer;

        /// <summary>
        /// the total VFX container
        /// </summary>
        private WorldDisplay _totalVFXContainer;

        /// <summary>
        /// the total vfx
        /// </summary>
        private VFX _totalVFX;
        #endregion

        #region chapter data
        /// <summary>
        /// the number of earned trophy
        /// </summary>
        private int _numberOfTrophy = 0;

        /// <summary>
        /// chapter data
        /// </summary>
        private RaceChapter _chapter;

        /// <summary>
        /// race data
        /// </summary>
        private Race _race;
        #endregion

        #region animation sequences
        /// <summary>
        /// the open animation sequence
        /// </summary>
        private TweenSequence _openAnimationSequence = null;

        /// <summary>
        /// the objectives and rewards animation sequence
        /// </summary>
        private TweenSequence _rewardAnimationSequence = null;

        /// <summary>
        /// the golden reward tween
        /// </summary>
        private Tween _goldenRewardTween;

        /// <summary>
        /// the silver reward tween
        /// </summary>
        private Tween _silverRewardTween;

        /// <summary>
        /// the bronze reward tween
        /// </summary>
        private Tween _bronzeRewardTween;

        /// <summary>
        /// the total reward tween
        /// </summary>
        private Tween _totalRewardTween;
        #endregion

        #region audio
        /// <summary>
        /// prevent a repeating sound
        /// </summary>
        private bool _goldAlreadyPlayed = false;
        /// <summary>
        /// These flags are read at the start of the matching Animate handler. When a flag is set,
        /// the handler plays its sound and returns before it touches the VFX or the total.
        /// </summary>
        private bool _bronzeAlreadyPlayed = false;
        private bool _silverAlreadyPlayed = false;
        #endregion

        #region audio
        /// <summary>
        /// audio component
        /// </summary>
        private AudioGlobalActorComponent _audioGlobalActorComponent = null;
        #endregion
        #endregion

        #region ctor
        /// <summary>
        /// constructor
        /// </summary>
        public EndRaceRewardsBox()
        {
            //register setup methods
            AnchorBounds = new Rectangle(0, 0, 580, 590);
            // Setup waits until the control is added to the stage because Init reads Stage.World
            // to find the audio component.
            this.AddedToStage += Init;
            // Removal from the stage is the teardown point for tweens and VFX.
            this.RemovedFromStage += Destroy;
        }
        #endregion

        /// <summary>
        /// stop the animations and release the vfx
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            // Every tween is stopped first so that no OnComplete handler (VFX playback, total
            // updates, trails) runs on a control that has left the stage.
            if (_openAnimationSequence != null)
            {
                _openAnimationSequence.Stop();
            }
            if (_rewardAnimationSequence != null)
            {
                _rewardAnimationSequence.Stop();
            }
            if (_goldenRewardTween != null)
            {
                _goldenRewardTween.Stop();
            }
            if (_silverRewardTween != null)
            {
                _silverRewardTween.Stop();
            }
            if (_bronzeRewardTween != null)
            {
                _bronzeRewardTween.Stop();
            }
            if (_totalRewardTween != null)
            {
                _totalRewardTween.Stop();
            }
            // Each VFX is unloaded and nulled, and then its holder is disposed. The holders are
            // disposed only when their VFX had been loaded.
            if (_goldVFX != null)
            {
                this.UnloadVFX(ref _goldVFX);
                _goldVFX = null;
                _goldVFXContainer?.Dispose();
            }
            if (_silverVFX != null)
            {
                this.UnloadVFX(ref _silverVFX);
                _silverVFX = null;
                _silverVFXContainer?.Dispose();
            }
            if (_bronzeVFX != null)
            {
                this.UnloadVFX(ref _bronzeVFX);
                _bronzeVFX = null;
                _bronzeVFXContainer?.Dispose();
            }
            if (_totalVFX != null)
            {
                this.UnloadVFX(ref _totalVFX);
                _totalVFX = null;
                _totalVFXContainer?.Dispose();
            }

            //unregister setup methods
            this.AddedToStage -= Init;
            this.RemovedFromStage -= Destroy;
        }

        #region setup
        /// <summary>
        /// initialize the component
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Init(object sender, EventArgs e)
        {
            // get audio component
            _audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();

            #region objectives
            //add first objective background
            _rewardsBg = new SkewedMask(570, 310, 0, true, 0xFFFFFF, false, 2, 0x0A1C33);
            _rewardsBg.Alpha = 0.8f;
            _rewardsBg.X = AnchorBounds.Width - _rewardsBg.Width + 2;
            _rewardsBg.Y = 36;
            this.AddChild(_rewardsBg);

            // This clip rectangle is used as the shared mask of all three rows. Rows parked off to
            // the right by SetContent are hidden until they slide in.
            var mask = new RectangleSprite(new Rectangle(0, 0, 570, 310), Color32.Black, Color32.Black, 0);
            this.AddChild(mask);

            //add objectives
            _objective1 = new ObjectiveItem(562, 80);
            // Rows sit 4 inside the background (X = 16) and start 30 below its top (Y = 66). Each
            // later row stacks below the previous one with a 6 gap; with the 80 height passed in,
            // that puts them at 152 and 238.
            _objective1.X = _rewardsBg.X + 4;
            _objective1.Y = _rewardsBg.Y + 30;
            this.AddChild(_objective1);
            // The resting corner is saved here so that Animate can centre the VFX on each row
            // without depending on the row's current X, which SetContent moves off screen.
            _goldPosition = new Vector2(_objective1.X, _objective1.Y);

            _objective2 = new ObjectiveItem(562, 80);
            _objective2.X = _rewardsBg.X + 4;
            _objective2.Y = _objective1.Y + _objective1.Height + 6;
            this.AddChild(_objective2);
            _silverPosition = new Vector2(_objective2.X, _objective2.Y);

            _objective3 = new ObjectiveItem(562, 80);
            _objective3.X = _rewardsBg.X + 4;
            _objective3.Y = _objective2.Y + _objective2.Height + 6;
            this.AddChild(_objective3);
            _bronzePosition = new Vector2(_objective3.X, _objective3.Y);
            
            _objective1.Mask = mask;
            _objective2.Mask = mask;
            _objective3.Mask = mask;

            //add objective & rewards background
            _objectiveTitleBg = new SkewedMask(415, 60, 0, false, 0xFFFFFF, false, 1, 0);
            _objectiveTitleBg.Tint(0xFFFFFF);
            // The title strip is right-aligned to the box: 580 - 415 = 165.
            _objectiveTitleBg.X = AnchorBounds.Width - _objectiveTitleBg.Width;
            this.AddChild(_objectiveTitleBg);

            //add objectives title
            TextBase objectivesTileTextField = new TextBase();
            objectivesTileTextField.Name = "raceObjectivesTitle";
            objectivesTileTextField.FontSize = 40;
            objectivesTileTextField.Width = _objectiveTitleBg.Width;
            objectivesTileTextField.Height = _objectiveTitleBg.Height;
            objectivesTileTextField.AntiSpillType = AntiSpillType.None;
            objectivesTileTextField.FontName = "rajdhani_semibold";
            objectivesTileTextField.TextColor = 0x000000;
            objectivesTileTextField.Align = TextFormatAlign.Center;
            objectivesTileTextField.VAlign = TextFormatVAlign.Center;
            objectivesTileTextField.MouseEnabled = false;
            objectivesTileTextField.Text = "menu.OBJECTIVES_REWARDS".LocString().ToLocalUpper();
            objectivesTileTextField.Multiline = false;
            objectivesTileTextField.X = _objectiveTitleBg.X;
            objectivesTileTextField.Y = _objectiveTitleBg.Y;
            this.AddChild(objectivesTileTextField);
            #endregion

            #region bonus reward
            //bonus reward background
            _bonusRewardBg = new SkewedMask(516, 80, 0, true, 0xFFFFFF, false, 2, 0x0A1C33);
            _bonusRewardBg.Alpha = 0.6f;
            // Right-aligned with a 10 margin (580 - 516 - 10 = 54) and placed 16 below the
            // objectives background, i.e. Y = 36 + 310 + 16 = 362.
            _bonusRewardBg.X = AnchorBounds.Width - _bonusRewardBg.Width - 10;
            _bonusRewardBg.Y = _rewardsBg.Y + _rewardsBg.Height + 16;
            this.AddChild(_bonusRewardBg);

            //bonus reward title
            _bonusRewardTitle = new TextBase();
            _bonusRewardTitle.Name = "raceObjectivesTitle";
            _bonusRewardTitle.FontSize = 30;
            // The title takes the left 68% of the strip (about 351 of 516), which leaves the right
            // side for the reward tokens that the right-anchored layout packs there.
            _bonusRewardTitle.Width = _bonusRewardBg.Width * 0.68f;
            _bonusRewardTitle.Height = _bonusRewardBg.Height;
            _bonusRewardTitle.AntiSpillType = AntiSpillType.None;
            _bonusRewardTitle.FontName = "rajdhani_semibold";
            _bonusRewardTitle.TextColor = 0xB8F1FF;
            _bonusRewardTitle.Align = TextFormatAlign.Center;
            _bonusRewardTitle.VAlign = TextFormatVAlign.Center;
            _bonusRewardTitle.MouseEnabled = false;
            _bonusRewardTitle.Text = "menu.CHAPTER_X_EVENT_BONUS".LocString().ToLocalUpper();
            _bonusRewardTitle.Multiline = false;
            _bonusRewardTitle.Filters = TextColors.LightBlueShadow;
            _bonusRewardTitle.X = _bonusRewardBg.X;
            _bonusRewardTitle.Y = _bonusRewardBg.Y;
            this.AddChild(_bonusRewardTitle);

            //container
            _bonusRewardsContainer = new ContainerControl();
            // The container is 10 narrower than the strip, so right-anchored tokens stop 10 short
            // of the strip's right edge.
            _bonusRewardsContainer.AnchorBounds = new Rectangle(0, 0, _bonusRewardBg.Width - 10, _bonusRewardBg.Height);
            _bonusRewardsContainer.X = _bonusRewardBg.X;
            _bonusRewardsContainer.Y = _bonusRewardBg.Y;
            this.AddChild(_bonusRewardsContainer);

            //layout
            _bonusRewardslayout = new HorizontalLayout();
            _bonusRewardslayout.HAnchor = HorizontalAnchor.RIGHT;
            _bonusRewardslayout.VAnchor = VerticalAnchor.CENTER;
            _bonusRewardslayout.HSpacing = 10;
            // Assigning the container here lets SetBonusRewards call UpdateLayout after rebuilding
            // the children.
            _bonusRewardslayout.Container = _bonusRewardsContainer;
            #endregion

            #region total rewards
            //divider
            Sprite divider = new Sprite();
            divider.Graphics.BeginFill(0xFFFFFF);
            divider.Graphics.DrawRect(new Rectangle(0, 0, 568, 4));
            divider.Graphics.EndFill();
            divider.X = AnchorBounds.Width - divider.Width;
            // A 4-high rule sits 20 below the bonus strip, at 362 + 80 + 20 = 462 given those
            // sizes.
            divider.Y = _bonusRewardBg.Y + _bonusRewardBg.Height + 20;
            this.AddChild(divider);

            //add total rewards background
            _totalRewardsBg = new SkewedMask(610, 104, 22, false, 0xFFFFFF, false, 1, 0);
            _totalRewardsBg.Tint(0x0A1C33);
            _totalRewardsBg.Alpha = 0.8f;
            // X = 580 - 610 + 22 = -8, so the wider, skewed total background bleeds past the left
            // edge; Y places its bottom on the box's bottom (590 - 104 = 486).
            _totalRewardsBg.X = AnchorBounds.Width - _totalRewardsBg.Width + 22;
            _totalRewardsBg.Y = AnchorBounds.Height - _totalRewardsBg.Height;
            this.AddChild(_totalRewardsBg);

            //container
            _totalRewardsContainer = new ContainerControl();
            // The width drops the 22 skew so that right-anchored tokens stay inside the visible
            // band (610 - 22 = 588).
            _totalRewardsContainer.AnchorBounds = new Rectangle(0, 0, _totalRewardsBg.Width - 22, _totalRewardsBg.Height);
            _totalRewardsContainer.X = _totalRewardsBg.X;
            _totalRewardsContainer.Y = _totalRewardsBg.Y;
            this.AddChild(_totalRewardsContainer);

            //container
            _totalVFXContainer = new WorldDisplay();
            _totalVFXContainer.Name = "_totalmc_vfxHolder";
            _totalVFXContainer.MouseChildren = false;
            _totalVFXContainer.MouseEnabled = false;
            this.AddChild(_totalVFXContainer);

            //layout
            _totalRewardslayout = new HorizontalLayout();
            _totalRewardslayout.HAnchor = HorizontalAnchor.RIGHT;
            _totalRewardslayout.VAnchor = VerticalAnchor.CENTER;
            _totalRewardslayout.HSpacing = 10;
            _totalRewardslayout.Container = _totalRewardsContainer;

            //total rewards title
            TextBase totalRewardTextField = new TextBase();
            totalRewardTextField.Name = "totalRewardsTitle";
            totalRewardTextField.FontSize = 60;
            // The "total" label covers the left 35% of the background (about 213 of 610), clear of
            // the tokens packed to the right.
            totalRewardTextField.Width = _totalRewardsBg.Width * 0.35f;
            totalRewardTextField.Height = _totalRewardsBg.Height;
            totalRewardTextField.AntiSpillType = AntiSpillType.None;
            totalRewardTextField.FontName = "rajdhani_semibold";
            totalRewardTextField.TextColor = 0xB8F1FF;
            totalRewardTextField.Align = TextFormatAlign.Center;
            totalRewardTextField.VAlign = TextFormatVAlign.Center;
            totalRewardTextField.MouseEnabled = false;
            totalRewardTextField.Text = "menu.TOTAL".LocString().ToLocalUpper();
            totalRewardTextField.Multiline = false;
            totalRewardTextField.Filters = TextColors.LightBlueShadow;
            totalRewardTextField.X = _totalRewardsBg.X;
            totalRewardTextField.Y = _totalRewardsBg.Y;
            this.AddChild(totalRewardTextField);
            #endregion

            // Rows start fully transparent; Animate raises them to 0.2 and then fades each one to
            // 1.
            _objective1.Alpha =  _objective2.Alpha =  _objective3.Alpha = 0;
        }

        /// <summary>
        /// animate the component
        /// </summary>
        internal void ContinueAnimation()
        {
            // This replays the reward fades and their completion handlers from the start. It does
            // nothing until Animate has created the sequence.
            _rewardAnimationSequence?.Play(0);
        }

        /// <summary>
        /// animate the reward
        /// </summary>
        /// <param name="obj"></param>
        internal void Animate(object obj)
        {
            //total container vfx
            _totalVFX = this.LoadVFX("3d/VFX/ui/UI_race_total_feedback_00.tx", VFXManager.ReleaseMode.Immediate);
            if (_totalVFX != null)
            {
                _totalVFX.GameObject.Enabled = false;
                _totalVFX.AnimatorComponent.TimeScale = 0;
                _totalVFX.AnimatorComponent.CurrentClipName = "start";
                _totalVFX.Loop = false;
                _totalVFX.X = _totalRewardsContainer.X + _totalRewardsContainer.AnchorBounds.Width * 0.5f;
                _totalVFX.Y = _totalRewardsContainer.Y + _totalRewardsContainer.AnchorBounds.Height * 0.5f;
                _totalVFXContainer.AddChild(_totalVFX);
            }

            //objectives container vfx
            var vfxFile = "3d/VFX/ui/UI_race_rewards_feedback_00.tx";

            //objectives
            _objective1.Alpha = _objective2.Alpha = _objective3.Alpha = 0.2f;

            _openAnimationSequence = new TweenSequence();
            // All three rows slide back to their resting X = 16. Each slide is 500 long, with the
            // stagger values 0, 400 and 800 so that they arrive one after another.
            _openAnimationSequence.Add(new Tween(_objective1, 500, new TweenProperties(new { x = _rewardsBg.X + 4 }, 0, Cubic.EaseOut)));
            _openAnimationSequence.Add(new Tween(_objective2, 500, new TweenProperties(new { x = _rewardsBg.X + 4 }, 400, Cubic.EaseOut)));
            _openAnimationSequence.Add(new Tween(_objective3, 500, new TweenProperties(new { x = _rewardsBg.X + 4 }, 800, Cubic.EaseOut)));
            _openAnimationSequence.Play();

            _rewardAnimationSequence = new TweenSequence();
            //gold
            if (_goldVFXContainer != null)
            { 
                _goldVFX = this.LoadVFX(vfxFile, VFXManager.ReleaseMode.Immediate);
                _goldVFX.GameObject.Enabled = false;
                _goldVFX.AnimatorComponent.TimeScale = 0;
                _goldVFX.AnimatorComponent.CurrentClipName = "start";
                _goldVFX.Loop = false;
                // The VFX is centred on the row's saved resting corner plus half the row's size.
                // All three rows were built with the same 562 by 80 arguments.
                _goldVFX.X = _goldPosition.X + _objective1.Width * 0.5f;
                _goldVFX.Y = _goldPosition.Y + _objective1.Height * 0.5f;
                _goldVFXContainer.AddChild(_goldVFX);

                // The fade to full alpha completes into AnimateGold, which plays the VFX and folds
                // the first entry's rewards into the total.
                _goldenRewardTween = new Tween(_objective1, 500, new TweenProperties(new { alpha = 1 }, 500, Cubic.EaseOut) { OnComplete = AnimateGold });
                _rewardAnimationSequence.Add(_goldenRewardTween);
            }

            //silver
            if (_silverVFXContainer != null)
            {
                _silverVFX = this.LoadVFX(vfxFile, VFXManager.ReleaseMode.Immediate);
                _silverVFX.GameObject.Enabled = false;
                _silverVFX.AnimatorComponent.TimeScale = 0;
                _silverVFX.AnimatorComponent.CurrentClipName = "start";
                _silverVFX.Loop = false;
                _silverVFX.X = _silverPosition.X + _objective1.Width * 0.5f;
                _silverVFX.Y = _silverPosition.Y + _objective1.Height * 0.5f;
                _silverVFXContainer.AddChild(_silverVFX);

                // The silver fade uses the stagger value 1050, after gold's 500, and its
                // completion runs AnimateSilver.
                _silverRewardTween = new Tween(_objective2, 500, new TweenProperties(new { alpha = 1 }, 1050, Cubic.EaseOut) { OnComplete = AnimateSilver });
                _rewardAnimationSequence.Add(_silverRewardTween);
            }

            //bronze
            if (_bronzeVFXContainer != null)
            {
                _bronzeVFX = this.LoadVFX(vfxFile, VFXManager.ReleaseMode.Immediate);
                _bronzeVFX.GameObject.Enabled = false;
                _bronzeVFX.AnimatorComponent.TimeScale = 0;
                _bronzeVFX.AnimatorComponent.CurrentClipName = "start";
                _bronzeVFX.Loop = false;
                _bronzeVFX.X = _bronzePosition.X + _objective1.Width * 0.5f;
                _bronzeVFX.Y = _bronzePosition.Y + _objective1.Height * 0.5f;
                _bronzeVFXContainer.AddChild(_bronzeVFX);

                // The bronze fade uses 1550 and completes into AnimateBronze.
                _bronzeRewardTween = new Tween(_objective3, 500, new TweenProperties(new { alpha = 1 }, 1550, Cubic.EaseOut) { OnComplete = AnimateBronze });
                _rewardAnimationSequence.Add(_bronzeRewardTween);
            }

            //add total reward tween
            _totalRewardTween = new Tween(_totalVFXContainer, 500, new TweenProperties(new { alpha = 1 }, 2050, Cubic.EaseOut) { OnComplete = AnimateTotalTrail });
            _rewardAnimationSequence.Add(_totalRewardTween);

            _rewardAnimationSequence.Play();
        }

        /// <summary>
        /// animate the total trail
        /// </summary>
        /// <param name="obj"></param>
        private void AnimateTotalTrail(object obj)
        {
            // The total VFX replays with sound here, in addition to the silent replays that
            // SetTotalRewards triggers.
            AnimateTotal(null, true);
            _audioGlobalActorComponent?.StartAction("Play sfx_race_outro_total_flare_effect");
            // A trophy trail is sent only when at least one trophy counts as newly earned, so
            // UpdateTrophies fires only in that case.
            if (_numberOfTrophy > 0)
            {
                _trail = new EndRaceTrail();
                _trail.X = _totalRewardsContainer.X + _totalRewardsContainer.AnchorBounds.Width * 0.5f;
                _trail.Y = _totalRewardsContainer.Y + _totalRewardsContainer.AnchorBounds.Height * 0.5f;
                this.AddChild(_trail);
                // The trail starts at the centre of the total container and flies to the converted
                // TrophyPosition; landing calls OnTrophyTrailAnimCompleted.
                _trail.SetContent(EndRaceTrail.Destination.Trophies, TrophyPosition, OnTrophyTrailAnimCompleted, 200);
            }
            // The coin trail is launched unconditionally. Its completion drives both UpdateCoins
            // and ShowBluePrint.
            EndRaceTrail trail = new EndRaceTrail();
            trail.X = _totalRewardsContainer.X + _totalRewardsContainer.AnchorBounds.Width * 0.5f;
            trail.Y = _totalRewardsContainer.Y + _totalRewardsContainer.AnchorBounds.Height * 0.5f;
            this.AddChild(trail);
            trail.SetContent(EndRaceTrail.Destination.Coins, CoinPosition, OnCoinTrailAnimCompleted, 0);
        }

        /// <summary>
        /// animate the golden reward
        /// </summary>
        /// <param name="obj"></param>
        private void AnimateGold(object obj)
        {
            // The sound plays before the flag check, so it is heard even when the rest of the
            // handler is skipped.
            _audioGlobalActorComponent?.StartAction("Play sfx_race_outro_objective_reward");
            if (_goldAlreadyPlayed)
                return;

            _goldVFX.GameObject.Enabled = true;
            // Enabling the VFX, forcing an update at zero and then restoring time scale 1 at time
            // 0 restarts the paused start clip from its first frame.
            _goldVFX.AnimatorComponent.FakeUpdate(0);
            _goldVFX.NeedsAdvance = true;
            _goldVFX.AnimatorComponent.TimeScale = 1;
            _goldVFX.AnimatorComponent.Time = 0;
            _goldVFX.Loop = false;
            // The first list entry's rewards go into the total whenever the list has any entry.
            // After that the total row is rebuilt.
            if(_objectives.Count > 0)
            {
                AddToTotalRewards(_objectives[0].Rewards);
                SetTotalRewards();
            }
        }

        /// <summary>
        /// animate the silver reward
        /// </summary>
        /// <param name="obj"></param>
        private void AnimateSilver(object obj)
        {
            _audioGlobalActorComponent?.StartAction("Play sfx_race_outro_objective_reward");
            if (_silverAlreadyPlayed)
                return;

            _silverVFX.GameObject.Enabled = true;
            _silverVFX.AnimatorComponent.FakeUpdate(0);
            _silverVFX.NeedsAdvance = true;
            _silverVFX.AnimatorComponent.TimeScale = 1;
            _silverVFX.AnimatorComponent.Time = 0;
            _silverVFX.Loop = false;
            // Merged entries in SetObjectives can shift which trophy sits at index 1, so the
            // second entry's rewards are added only if it is earned and its text matches the
            // silver condition. For example, if gold and silver share a text and were merged,
            // index 1 holds bronze's text and nothing is added here.
            if(_objectives.Count > 1 && _objectives[1].HasTrophy && _objectives[1].Text == GetTextForTrophy(_race, RaceProg.RaceTrophy.Silver))
            {
                AddToTotalRewards(_objectives[1].Rewards);
                SetTotalRewards();
            }
        }

        /// <summary>
        /// animate the bronze rewards
        /// </summary>
        /// <param name="obj"></param>
        private void AnimateBronze(object obj)
        {
            _audioGlobalActorComponent?.StartAction("Play sfx_race_outro_objective_reward");
            if (_bronzeAlreadyPlayed)
                return;

            _bronzeVFX.GameObject.Enabled = true;
            _bronzeVFX.AnimatorComponent.FakeUpdate(0);
            _bronzeVFX.NeedsAdvance = true;
            _bronzeVFX.AnimatorComponent.TimeScale = 1;
            _bronzeVFX.AnimatorComponent.Time = 0;
            _bronzeVFX.Loop = false;
            // The third entry exists only if no merging happened in SetObjectives, i.e. when the
            // list holds three entries.
            if(_objectives.Count > 2)
            {
                AddToTotalRewards(_objectives[2].Rewards);
                SetTotalRewards();
            }
        }

        /// <summary>
        /// animate the total reward
        /// </summary>
        /// <param name="obj"></param>
        private void AnimateTotal(object obj, bool playSound = false)
        {
            // Only the call from AnimateTotalTrail asks for sound; calls from SetTotalRewards
            // replay the VFX silently.
            if (playSound)
            {
                _audioGlobalActorComponent?.StartAction("Play sfx_race_outro_objective_reward");
            }

            // This guard covers a failed VFX load in Animate and calls made before Animate has
            // run, such as the SetTotalRewards call made during SetContent.
            if (_totalVFX != null)
            {
                _totalVFX.GameObject.Enabled = true;
                _totalVFX.AnimatorComponent.FakeUpdate(0);
                _totalVFX.NeedsAdvance = true;
                _totalVFX.AnimatorComponent.TimeScale = 1;
                _totalVFX.AnimatorComponent.Time = 0;
                _totalVFX.Loop = false;
            }
        }

        /// <summary>
        /// play audio for stats appearing
        /// </summary>
        /// <param name="obj"></param>
        internal void PlayWhoosh(object obj)
        {
            _audioGlobalActorComponent?.StartAction("Play_race_outro_stats_whoosh");
        }

        /// <summary>
        /// set the race reward box content
        /// </summary>
        /// <param name="raceChapter"></param>
        /// <param name="race"></param>
        /// <param name="trophies"></param>
        /// <param name="raceProgress"></param>
        internal void SetContent(RaceChapter raceChapter, Race race, RaceProg.RaceTrophy trophies, RaceProg raceProgress)
        {
            //setup rewards container
            _objective1.X = _objective2.X = _objective3.X = _rewardsBg.X + 4 + _rewardsBg.Width;

            // For special events, the title is formatted with a 1-based chapter number taken from
            // the chapter's position in its campaign list; for example, index 2 shows as 3. All
            // other chapter types use the trial bonus text.
            if(raceChapter.Type == ChapterType.SpecialEvent)
            {
                _bonusRewardTitle.Text = "menu.CHAPTER_X_EVENT_BONUS".LocString(raceChapter.campaign.ChaptersList.IndexOf(raceChapter) + 1).ToLocalUpper();
            }
            else
            {
                _bonusRewardTitle.Text = "menu.TRIAL_BONUS".LocString().ToLocalUpper();
            }

            //setup entries
            SetObjectives(raceChapter, race, trophies, raceProgress);

            //setup bonus reward
            if (raceChapter.TrophiesList.Any())
            {
                var racingProgression = GameExt.GetRacingProgression(GameApplication.Instance.World);
                SetBonusRewards(raceChapter.TrophiesList[race.Index].GetRewards(raceChapter, race, RaceProg.RaceTrophy.Completition, raceChapter.Type == ChapterType.Trials ? racingProgression.__CurrentRacingConfig : null));
            }

            //setup total rewards
            AddTotalRewards(raceChapter, race, trophies, raceProgress);
        }

        /// <summary>
        /// get a trophy string
        /// </summary>
        /// <param name="race"></param>
        /// <param name="trophy"></param>
        private string GetTextForTrophy(Race race, RaceProg.RaceTrophy trophy)
        {
            // Each condition string ID is localized with its threshold in seconds, formatted as a
            // machine timer and upper-cased. Values other than the three medals keep a zero time.
            string txt = "";
            float time = 0;
            switch (trophy)
            {

                case RaceProg.RaceTrophy.Bronze:
                    txt = race.ListTrophyConditions.BronzeStringID;
                    time = race.ListTrophyConditions.Bronze;
                    break;
                case RaceProg.RaceTrophy.Silver:
                    txt = race.ListTrophyConditions.SilverStringID;
                    time = race.ListTrophyConditions.Silver;
                    break;
                case RaceProg.RaceTrophy.Gold:
                    txt = race.ListTrophyConditions.GoldStringID;
                    time = race.ListTrophyConditions.Gold;
                    break;
            }
            return txt.LocString(TextUtilities.GetMachineTimer(Time.FromSeconds(time), TextUtilities.TimeType.Days, false)).ToLocalUpper();
        }

        /// <summary>
        /// add rewards for objectives
        /// </summary>
        private void SetObjectives(RaceChapter raceChapter, Race race, RaceProg.RaceTrophy trophies, RaceProg raceProgress)
        {
            // The list is rebuilt on every call. Trophies are visited gold, silver, bronze, which
            // fixes the order of the entries and of the rows they fill.
            _objectives = new List<ObjectiveItemData>();
            var trophiesIterator = new RaceProg.RaceTrophy[] { RaceProg.RaceTrophy.Gold, RaceProg.RaceTrophy.Silver, RaceProg.RaceTrophy.Bronze };
            var entriesIterator = new ObjectiveItem[] { _objective1, _objective2, _objective3 };
            foreach (var trophy in trophiesIterator)
            {
                var txt = GetTextForTrophy(race, trophy);
                // A trophy counts as held if it was already in the saved progress or its flag is
                // set in this race's result.
                var hasTrophy = raceProgress.HasTrophy(trophy) || trophies.HasFlag(trophy);
                // Check if there is already a entry for this condition
                var objective = _objectives.FirstOrDefault(item => item.Text == txt && item.HasTrophy == hasTrophy);

                //before that I need race reward data
                var reward = raceChapter.TrophiesList.Any() ? raceChapter.TrophiesList[race.Index].GetRewards(raceChapter, race, trophy, null) : new BaseTokenTable();
                
                if(objective != null)
                {
                    // Merging adds the new rewards into the existing entry's table, skipping XP,
                    // instead of creating a row.
                    AddToRewards(reward, objective.Rewards);
                    objective.TrophiesCount++;
                    continue;
                }

                //add the item to the list
                _objectives.Add(new ObjectiveItemData() { Text = txt, HasTrophy = hasTrophy, Rewards = reward, TrophiesCount = 1 });
            }

            //update entries
            for (int i = 0; i < entriesIterator.Length; i++)
            {
                var itemData = _objectives.Count > i ? _objectives[i] : null;
                entriesIterator[i].SetContent(itemData);
            }
        }

        /// <summary>
        /// add rewards for total rewards
        /// </summary>
        /// <param name="chapter"></param>
        /// <param name="race"></param>
        /// <param name="trophies"></param>
        /// <param name="raceProgress"></param>
        private void AddTotalRewards(RaceChapter chapter, Race race, RaceProg.RaceTrophy trophies, RaceProg raceProgress )
        {
            // Counters and the total table are reset so that repeated SetContent calls do not
            // accumulate. _race is stored here for the text comparison in AnimateSilver.
            _numberOfTrophy = 0;
            _totalRewards = new BaseTokenTable();
            _chapter = chapter;
            _race = race;

            bool isChapterTrial = chapter.Type == ChapterType.Trials;

            if (trophies.HasFlag(RaceProg.RaceTrophy.Gold))
            {
                // In Trials chapters, or with no saved progress, every flagged trophy counts.
                // Otherwise only trophies not already held count. For example, flags Gold|Silver
                // with gold already held gives _numberOfTrophy 1 and only the silver holder.
                if (isChapterTrial || raceProgress == null || raceProgress.HasGold == false)
                {
                    _numberOfTrophy++;                 
                    
                    // The VFX holder is created only for a visible row, and Animate then builds
                    // that row's VFX and fade only if the holder exists.
                    if (_objective1.Visible)
                    {
                        _goldVFXContainer = new WorldDisplay();
                        _goldVFXContainer.Name = "mc_vfxHolder";
                        _goldVFXContainer.MouseChildren = false;
                        _goldVFXContainer.MouseEnabled = false;
                        this.AddChild(_goldVFXContainer);
                    }
                }
            }
            if (trophies.HasFlag(RaceProg.RaceTrophy.Silver))
            {
                if (isChapterTrial || raceProgress == null || raceProgress.HasSilver == false)                {
                    _numberOfTrophy++;                    

                    if (_objective2.Visible)
                    {
                        _silverVFXContainer = new WorldDisplay();
                        _silverVFXContainer.Name = "_silvermc_vfxHolder";
                        _silverVFXContainer.MouseChildren = false;
                        _silverVFXContainer.MouseEnabled = false;
                        this.AddChild(_silverVFXContainer);
                    }
                }
            }
            if (trophies.HasFlag(RaceProg.RaceTrophy.Bronze))
            {
                if (isChapterTrial || raceProgress == null || raceProgress.HasBronze == false)                {
                    _numberOfTrophy++;
                    
                    if (_objective3.Visible)
                    {
                        _bronzeVFXContainer = new WorldDisplay();
                        _bronzeVFXContainer.Name = "_bronzemc_vfxHolder";
                        _bronzeVFXContainer.MouseChildren = false;
                        _bronzeVFXContainer.MouseEnabled = false;
                        this.AddChild(_bronzeVFXContainer);
                    }
                }
            }
            // The total starts with the bonus (Completition) rewards. Objective rewards are added later as
            // each row animates.
            if (chapter.TrophiesList.Any())
            {
                var racingProgression = GameExt.GetRacingProgression(GameApplication.Instance.World);
                AddToTotalRewards(chapter.TrophiesList[race.Index].GetRewards(chapter, race, RaceProg.RaceTrophy.Completition, _chapter.Type == ChapterType.Trials ? racingProgression.__CurrentRacingConfig : null));
                SetTotalRewards();
            }
        }

        /// <summary>
        /// The trail animation has completed.
        /// </summary>
        private void OnCoinTrailAnimCompleted(EndRaceTrail.Destination destination)
        {
            OnTrailAnimCompleted(destination);

            // ShowBluePrint is chained only to the coin trail, after the coin counter update, so
            // it runs once per AnimateTotalTrail.
            ShowBluePrint?.Invoke();
        }

        /// <summary>
        /// The trail animation has completed.
        /// </summary>
        private void OnTrophyTrailAnimCompleted(EndRaceTrail.Destination destination)
        {
            OnTrailAnimCompleted(destination);
        }

        /// <summary>
        /// The trail animation has completed.
        /// </summary>        
        private void OnTrailAnimCompleted(EndRaceTrail.Destination destination)
        {
            switch (destination)
            {
                case EndRaceTrail.Destination.Trophies:
                    UpdateTrophies?.Invoke();
                    break;
                case EndRaceTrail.Destination.Coins:
                    UpdateCoins?.Invoke();
                    break;
                // No callback is raised for blueprints, and neither trail launched in this class
                // uses this destination.
                case EndRaceTrail.Destination.BluePrints:
                    break;
            }
        }

        /// <summary>
        /// set total rewards
        /// </summary>
        private void SetTotalRewards()
        {
            // The row is rebuilt from scratch on every call, so each objective completion shows
            // the running total rather than adding duplicate cells.
            _totalRewardsContainer.RemoveAllChildren();
            for (int i = 0; i < _totalRewards.Count; i++)
            {
                // XP entries are never shown. AddToRewards already filters them, so this check
                // matters only for entries placed in the table another way.
                if (_totalRewards[i].Token.ID == "playerxp_xp")
                    continue;
                
                var token = CreateTokenDisplayer(_totalRewards[i]);
                _totalRewardsContainer.AddChild(token);
            }
            // Each rebuild replays the total VFX silently so that the growing total flashes as
            // each row's rewards are added.
            AnimateTotal(null, false);

            // The trophy count cell is appended last, so the right-anchored layout puts it at the
            // far right.
            if(_numberOfTrophy > 0)
            {
                var trophyEntry = CreateTrophyEntry(_numberOfTrophy);
                _totalRewardsContainer.AddChild(trophyEntry);
                _totalRewardslayout.UpdateLayout();
            }
            _totalRewardslayout.UpdateLayout();
        }

        /// <summary>
        /// set rewards
        /// </summary>
        private void AddToRewards(BaseTokenTable fromRewards, BaseTokenTable toRewards)
        {
            for (int i = 0; i < fromRewards.Count; i++)
            {
                if (fromRewards[i].Token.ID == "playerxp_xp")
                    continue;

                // Only non-XP entries are copied. The second argument to Add is passed as false
                // for every entry.
                toRewards.Add(fromRewards[i], false);
            }
        }

        /// <summary>
        /// Set rewards
        /// </summary>
        /// <param name="rewards"></param>
        private void AddToTotalRewards(BaseTokenTable rewards)
        {
            AddToRewards(rewards, _totalRewards);
        }

        /// <summary>
        /// set bonus rewards
        /// </summary>
        /// <param name="rewards"></param>
        private void SetBonusRewards(BaseTokenTable rewards)
        {
            // The bonus row is cleared and rebuilt, with XP skipped, and then laid out
            // right-anchored.
            _bonusRewardsContainer.RemoveAllChildren();
            for (int i = 0; i < rewards.Count; i++)
            {
                if (rewards[i].Token.ID == "playerxp_xp")
                    continue;

                var token = CreateTokenDisplayer(rewards[i]);
                _bonusRewardsContainer.AddChild(token);
            }
            _bonusRewardslayout.UpdateLayout();
        }

        /// <summary>
        /// create a trophy entry
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        private ContainerControl CreateTrophyEntry(int number)
        {
            var trophyEntryContainer = new ContainerControl();
            // A fixed 105-wide cell whose height is taken from the bonus container (80), both here
            // and in the total row.
            trophyEntryContainer.AnchorBounds = new Rectangle(0, 0, 105, _bonusRewardsContainer.AnchorBounds.Height);

            //icon
            var icon = new BitmapBase()
            {
                Img = $"Menus/assets/png/{tle.img_trophy_gold}"
            };
            // The icon is 10 shorter than the cell (70 when the cell height is 80). Copying ScaleY
            // to ScaleX keeps its aspect ratio, and the Y offset centres it vertically.
            icon.Height = _bonusRewardsContainer.AnchorBounds.Height - 10;
            icon.ScaleX = icon.ScaleY;
            icon.Y = trophyEntryContainer.AnchorBounds.Height * 0.5f - icon.Height * 0.5f;
            trophyEntryContainer.AddChild(icon);

            //label
            var numberLabel = new TextBase();
            numberLabel.Name = "objectiveItemLabel";
            numberLabel.FontSize = 30;
            // The count is right-aligned 10 short of the cell edge so that it sits over the icon's
            // right side.
            numberLabel.Width = trophyEntryContainer.AnchorBounds.Width - 10;
            numberLabel.Height = trophyEntryContainer.AnchorBounds.Height;
            numberLabel.FontName = "rajdhani_semibold";
            numberLabel.TextColor = 0xFFFFFF;
            numberLabel.Align = TextFormatAlign.Right;
            numberLabel.VAlign = TextFormatVAlign.Center;
            numberLabel.MouseEnabled = false;
            numberLabel.Text = $"{number}";
            numberLabel.Filters = TextColors.LightBlueShadow;
            trophyEntryContainer.AddChild(numberLabel);

            return trophyEntryContainer;
        }

        /// <summary>
        /// create a token displayer
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private ContainerControl CreateTokenDisplayer(ITokenTableEntry entry)
        {
            var tokenContainer = new ContainerControl();
            // Same 105-wide cell as the trophy entry, with its height taken from the bonus
            // container for both rows.
            tokenContainer.AnchorBounds = new Rectangle(0, 0, 105, _bonusRewardsContainer.AnchorBounds.Height);

            //icon
            if (entry.Token.Type == Token.EType.Blueprint)
            {
                var blueprint = new MediumBlueprint();
                tokenContainer.AddChild(blueprint);
                // The blueprint is scaled after being added, to 10 shorter than the cell with its
                // aspect ratio kept, and then centred vertically.
                blueprint.Height = _bonusRewardsContainer.AnchorBounds.Height - 10;
                blueprint.ScaleX = blueprint.ScaleY;
                blueprint.Y = tokenContainer.AnchorBounds.Height * 0.5f - blueprint.Height * 0.5f;
                blueprint.SetContent(entry.Token, false);
            }
            else
            {
                var icon = new BitmapBase()
                {
                    Img = entry.Token.ProductionWheelIcon
                };
                // Player compensation icons are drawn 20 shorter than the cell instead of 10 (60
                // rather than 70 when the cell height is 80).
                icon.Height = entry.Token.HardcodeType != Token.EHardcodeType.PLAYER_COMPENSATION ? _bonusRewardsContainer.AnchorBounds.Height - 10 : _bonusRewardsContainer.AnchorBounds.Height - 20;
                icon.ScaleX = icon.ScaleY;
                icon.Y = tokenContainer.AnchorBounds.Height * 0.5f - icon.Height * 0.5f;
                tokenContainer.AddChild(icon);
            }

            //label
            var amountLabel = new TextBase();
            amountLabel.Name = "objectiveItemLabel";
            amountLabel.FontSize = 30;
            amountLabel.Width = tokenContainer.AnchorBounds.Width;
            amountLabel.Height = tokenContainer.AnchorBounds.Height;
            amountLabel.FontName = "rajdhani_semibold";
            amountLabel.TextColor = 0xFFFFFF;
            amountLabel.Align = TextFormatAlign.Right;
            amountLabel.VAlign = TextFormatVAlign.Center;
            amountLabel.MouseEnabled = false;
            // The amount text is right-aligned across the full cell width, over the icon.
            amountLabel.Text = $"{entry.Amount}";
            amountLabel.Filters = TextColors.LightBlueShadow;
            tokenContainer.AddChild(amountLabel);

            //tooltip
            var tooltipData = new TokenToolTipData(entry.Token);
            tooltipData.ShowDesc = true;
            tooltipData.ShowFind = false;
            // The hit zone covers the whole cell and is added last, so it sits above the icon and
            // label and receives the pointer for the token tooltip.
            var tooltip = new ToolTipHitZone((float)tokenContainer.AnchorBounds.Width, (float)tokenContainer.AnchorBounds.Height, null, 0);
            tooltip.TooltipData = tooltipData;
            tokenContainer.AddChild(tooltip);


            return tokenContainer;
        }

        /// <summary>
        /// claim the rewards
        /// </summary>
        /// <param name="raceTrophy"></param>
        private void ClaimRewards(RaceProg.RaceTrophy raceTrophy)
        {
            
        }
        #endregion
    }
}

/*
 * Shows one milestone slot of a progressive reward track: a title, a row of reward tokens, a
 * progress gauge and a status widget. Callers set Score, MileStoneScore and
 * PreviousMileStoneScore, then call SetContent. On its first call SetContent runs Init to build
 * the status widget, and on every call it swaps in a token-row layout through
 * CreateTokenContainer. It then styles the slot as collected, locked or in progress, and
 * AlignAssets pins the status widget to the slot's bottom edge. The IFastAccess members read and
 * write the fields by integer token, and tokens or levels this class does not own are passed on to
 * the base container.
 */
using System;
using System.Collections.Generic;
using Game.Data.SemEvents;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Config;
using UserInterface.Utilities;
using UserInterface.Popups.IAPBundlePopup.Component;

namespace UserInterface.Menus.TLEProgressiveRewards
{
    [UIAsset("Menus/UITemplates/tle/reward_slot.ui")]
    [UIDesigner(@"D:\projects\grease\local_game\UserInterface\Menus\TLEProgressiveRewards\TLEProgRewardView.cs", "", 20)]
    public class TLEProgRewardView : Ixtarex.Engine.UI.Controls.ContainerControl, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// The layout parts in tokens 1 to 11 are used by SetContent and Init without null checks,
        /// so they must be assigned before either one runs.
        /// </summary>
        private NineSliceSprite bg;
        private NineSliceSprite title_bg_locked;
        private NineSliceSprite title_bg;
        private NineSliceSprite bg_gauge;
        private NineSliceSprite contentBg;
        private NineSliceSprite gauge;
        private RectangleSprite DarkenScreen;
        private UserInterface.Controls.TextBase RewardsLabel;
        private UserInterface.Controls.TextBase title;
        private ImageSprite icon_checkmark;
        private ContainerControl rewards_container;
        public int Xp;
        /// <summary>
        /// SetContent compares Score with MileStoneScore to pick the slot's state, and
        /// PreviousMileStoneScore is the gauge's zero point; all three must be set before
        /// SetContent is called.
        /// </summary>
        public int Score;
        public int MileStoneScore;
        public int PreviousMileStoneScore;
        public int MaxXp;
        /// <summary>
        /// Init creates _progRewardStatus once, while CreateTokenContainer replaces _tokenContainer
        /// on every SetContent.
        /// </summary>
        private TLERewardsStatus _progRewardStatus;
        private IAPTokenRowContainer _tokenContainer;
        private List<ScaledReward> _rewardsList;
        /// <summary>
        /// _isLast must be assigned before CreateTokenContainer runs, because it forces the
        /// single-item layout.
        /// </summary>
        private bool _isLast = false;
        private bool _initialized = false;

        private void InitializeEvents() {}

        #region IFastAccess implementation

        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level means the token belongs to an ancestor class, so the call moves one
            // level up with level minus one until it reaches zero.
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
                case 1: bg = (NineSliceSprite) value; break;
                case 2: title_bg_locked = (NineSliceSprite) value; break;
                case 3: title_bg = (NineSliceSprite) value; break;
                case 4: bg_gauge = (NineSliceSprite) value; break;
                case 5: contentBg = (NineSliceSprite) value; break;
                case 6: gauge = (NineSliceSprite) value; break;
                case 7: DarkenScreen = (RectangleSprite) value; break;
                case 8: RewardsLabel = (UserInterface.Controls.TextBase) value; break;
                case 9: title = (UserInterface.Controls.TextBase) value; break;
                case 10: icon_checkmark = (ImageSprite) value; break;
                case 11: rewards_container = (ContainerControl) value; break;
                case 12: Xp = (int) value; break;
                case 13: Score = (int) value; break;
                case 14: MileStoneScore = (int) value; break;
                case 15: PreviousMileStoneScore = (int) value; break;
                case 16: MaxXp = (int) value; break;
                case 17: _progRewardStatus = (TLERewardsStatus) value; break;
                case 18: _tokenContainer = (IAPTokenRowContainer) value; break;
                case 19: _rewardsList = (List<ScaledReward>) value; break;
                case 20: _isLast = (bool) value; break;
                case 21: _initialized = (bool) value; break;
                // At level zero, only tokens 1 to 21 exist here; any other token throws rather
                // than being ignored.
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return bg;
                case 2: return title_bg_locked;
                case 3: return title_bg;
                case 4: return bg_gauge;
                case 5: return contentBg;
                case 6: return gauge;
                case 7: return DarkenScreen;
                case 8: return RewardsLabel;
                case 9: return title;
                case 10: return icon_checkmark;
                case 11: return rewards_container;
                case 12: return Xp;
                case 13: return Score;
                case 14: return MileStoneScore;
                case 15: return PreviousMileStoneScore;
                case 16: return MaxXp;
                case 17: return _progRewardStatus;
                case 18: return _tokenContainer;
                case 19: return _rewardsList;
                case 20: return _isLast;
                case 21: return _initialized;
               default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        /// <summary>
        /// The map is built lazily on the first aoi call and shared by all instances; Synchronized
        /// on a static method locks on the type, so two first calls cannot both build it.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int aoi(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(21) 
            {
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "bg"), 1 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "title_bg_locked"), 2 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "title_bg"), 3 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "bg_gauge"), 4 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "contentBg"), 5 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "gauge"), 6 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "DarkenScreen"), 7 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "RewardsLabel"), 8 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "title"), 9 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "icon_checkmark"), 10 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "rewards_container"), 11 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "Xp"), 12 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "Score"), 13 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "MileStoneScore"), 14 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "PreviousMileStoneScore"), 15 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "MaxXp"), 16 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "_progRewardStatus"), 17 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "_tokenContainer"), 18 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "_rewardsList"), 19 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "_isLast"), 20 }, 
                { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgRewardView", "_initialized"), 21 }, 
            };
            // A name found here is packed with the caller's level in the top byte: "gauge" at
            // level 2 gives 6 | (2 << 24) = 33554438. A name not found is looked up in the base
            // class with level plus one.
            int r; if (!__FastAccessMap.TryGetValue(fastTokenKey, out r)) r = Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1); else r |= level << 24;
            return r;
        }

        #endregion


        public TLEProgRewardView() {}

        /// <summary>
        /// The currentLevel key is never read; only its reward list is used. The index is
        /// zero-based.
        /// </summary>
        public void SetContent(KeyValuePair<int, List<ScaledReward>> currentLevel, int index, bool isCurrent, bool isLast)
        {
            _isLast = isLast;
            // Init must run before anything else, because it creates _progRewardStatus, which
            // every branch below uses.
            if(!_initialized)
            {
                Init();
            }

            if (!isLast)
            {
                // The zero-based index becomes a one-based key suffix, so index 0 reads
                // EVENT_PROGRESSIVE_REWARD_1.
                title.Text                                       = $"event.EVENT_PROGRESSIVE_REWARD_{index + 1}".LocString();
            }
            else
            {
                title.Text = $"event.EVENT_PROGRESSIVE_REWARD_REPETABLE".LocString();
            }

            // The list is stored before CreateTokenContainer, which chooses its layout from the
            // reward count.
            _rewardsList = currentLevel.Value;
            CreateTokenContainer(index + 1);
            rewards_container.AddChild(_tokenContainer);
            _tokenContainer.SetContent(_rewardsList, true, -1, true);

            // Every styling flag is reset to the unlocked, unfinished look, so a view reused for
            // another milestone keeps none of its earlier state; the branches below then turn on
            // only what they need.
            bg.SetSaturation(1f);
            gauge.Alpha                                          = 1;
            _tokenContainer.Alpha                                = 1;
            title_bg.Visible                                     = false;
            title_bg_locked.Visible                              = false;
            DarkenScreen.Visible                                 = false;
            icon_checkmark.Visible                               = false;

            var addedXp = false;
            RewardsLabel.Text                                    = $"event.COMPLETION_REWARDS".LocString();
            // Reaching the milestone exactly counts as collected: with Score 300 and
            // MileStoneScore 300 the gauge is shown full width and the checkmark appears.
            if (MileStoneScore <= Score)
            {
                RewardsLabel.Text              = $"menu.REWARDS_COLLECTED".LocString();
                _progRewardStatus.SetComplete();
                gauge.Visible                                      = true;
                gauge.Width                                        = bg_gauge.Width;
                addedXp                                            = true;
                icon_checkmark.Visible                             = true;
                title.TextColor                                    = 0x79BDE0;
                RewardsLabel.TextColor                             = 0x89D908;
                RewardsLabel.Filters                               = TextColors.GreenShadow;
                _tokenContainer.Alpha                              = .6f;
            }
            else if (MileStoneScore > Score && index != 0 && !isCurrent)
            {
                _progRewardStatus.SetLocked(index);
                bg.Desaturate();
                title_bg_locked.Visible                            = true;
                gauge.Visible                                      = false;
                title.TextColor                                    = 0x393937;
                RewardsLabel.TextColor                             = 0x5B5B5B;
                RewardsLabel.Filters                               = TextColors.None;
                DarkenScreen.Visible                               = true;
            }
            else
            {
                // This branch handles the unfinished first slot or the current slot, which are the
                // only unfinished slots that show partial progress.
                title.TextColor                                      = 0x0C4169;
                RewardsLabel.TextColor                               = 0x85E1FF;
                title_bg.Visible                                     = true;
                // addedXp is still false here, because only the collected branch sets it.
                _progRewardStatus.SetContent(Score, MileStoneScore, addedXp);
                RewardsLabel.Filters                                 = TextColors.BlueShadow;
                // The gauge fills by progress within this milestone's band: with Previous 100,
                // Milestone 300 and Score 150, perc is 50 / 200 = 0.25, giving a quarter of
                // bg_gauge's width.
                var perc = (float)(Score - PreviousMileStoneScore) / (MileStoneScore - PreviousMileStoneScore);
                // With no progress yet, the gauge is hidden rather than drawn at zero width.
                if (perc != 0)
                {
                    gauge.Width = perc * bg_gauge.Width;
                    gauge.Visible = true;
                }
                else
                {
                    gauge.Visible = false;
                }
            }

            // Alignment runs last, so it uses the status widget's size after its state has been
            // set.
            AlignAssets();
        }

        private void CreateTokenContainer(int testIndex = -1)
        {
            // The previous row is detached first, so calling SetContent again swaps the row
            // instead of stacking a second one.
            if (_tokenContainer != null)
            {
                rewards_container.RemoveChild(_tokenContainer);
            }

            var prefab = "Menus/UITemplates/tle/component/tle_prog_reward_display/token_display_6.ui";
            // Up to three rewards use the three-slot layout and more use the six-slot one; for
            // example, two rewards in a slot that is not the last give token_display_3.
            if (_rewardsList.Count <= 3)
            {
                prefab = "Menus/UITemplates/tle/component/tle_prog_reward_display/token_display_3.ui";
            }

            // && binds tighter than ||, so the last slot always uses the single-item layout
            // whatever its rewards, and otherwise only a lone blueprint reward does.
            if (_rewardsList.Count == 1 && _rewardsList[0].token.Type == Game.Data.Token.EType.Blueprint || _isLast)
            {
                prefab = "Menus/UITemplates/tle/component/tle_prog_reward_display/token_display_1_bp.ui";
            }

            // With as, a prefab whose root is not an IAPTokenRowContainer gives null here instead
            // of throwing.
            _tokenContainer = DisplayObject.CreateFromFile(prefab) as IAPTokenRowContainer;
            rewards_container.AddChild(_tokenContainer);

        }

        private void AlignAssets()
        {
            _progRewardStatus.X                                  = 0;
            // This pins the status widget to the bottom-left corner: with the 572-high slot set by
            // Init and a 100-high status, Y is 472.
            _progRewardStatus.Y = AnchorBounds.Height - _progRewardStatus.AnchorBounds.Height;
        }

        void Init()
        {
            // The fixed 322 by 572 bounds are what AlignAssets measures against.
            AnchorBounds = new Rectangle(0, 0, 322f, 572f);
            _initialized = true;
            RewardsLabel.Text = $"event.COMPLETION_REWARDS".LocString();
            _progRewardStatus = DisplayObject.Create<TLERewardsStatus>();
            // Inserting at DarkenScreen's index places the status widget just beneath that overlay
            // in the child order, so the darkening shown on locked slots covers it too.
            AddChildAt(_progRewardStatus, GetChildIndex(DarkenScreen));
        }
    }
}

/*
 * Shows the active event's milestone reward tiers as a horizontally scrolling row of
 * TLEProgRewardView items, inside a window over a translucent full-screen backdrop. Init builds
 * the visual tree. OnPush recomputes the tier sequence from the active event's score and sets the
 * list's item count, and the list then calls OnItemData for each index to fill a view. Tapping the
 * backdrop or the close button pops the menu, and focus-in and pop report Shown and Hidden to
 * Interactions. The IFastAccess members read and write fields by integer token, passing deeper
 * levels to the base class.
 */
using Game.Components.Gameplay.MiniGames.Events;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.Graphics;
using UserInterface.Bridges;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using Game.Components.Gameplay.Buildings.Events;
using Game.Tutorial;
using Game.Data.MiniGameEvents.Common;
using Game.Data.SemEvents;
using Game.Utils;
using static UserInterface.Bridges.MenuInteractions;

namespace UserInterface.Menus.TLEProgressiveRewards
{
    /// <summary>
    /// OnPush stores the tier sequence in _mileStoneRewards, and OnItemData reads it there while
    /// also reading the active event again. Each item therefore reflects whichever event is active
    /// when it is bound.
    /// </summary>
    public class TLEProgressiveRewardsMenu : MenuBase, IFastAccess
    {
        Ixtarex.Engine.UI.Flash.Display.Sprite _blackBg;
        /// <summary>
        /// _eventManager and _currentEvent are computed on every access and never stored, which is
        /// why the fast-access setter ignores their tokens.
        /// </summary>
        private EventManagerComponent _eventManager
        {
            get => EventManagerComponent.SafeLoader.Client;
        }

        private EventComponent _currentEvent
        {
            get => _eventManager.ActiveEvent;
        }

        private TopBarWindow _window;
        private ScrollingList _progressiveRewardsListView;
        IEnumerable<EventProgression> _rewardsEnumerable;
        List<EventProgression> _rewardsList;
        TextBase _infoText;
        /// <summary>
        /// Horizontal gap between reward views in the list layout.
        /// </summary>
        private float _itemsSpacing = 10f;
        /// <summary>
        /// Pairs of milestone score and rewards from GetStepScaleForCurrentScore. It is null until
        /// the first push, and OnItemData indexes into it by position.
        /// </summary>
        IOrderedEnumerable<KeyValuePair<int, List<ScaledReward>>> _mileStoneRewards = null;
        /// <summary>
        /// Built lazily in GetFastToken, mapping this class's field names to tokens 1 through 10.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public TLEProgressiveRewardsMenu()
        {
            // Menus underneath stay visible and show through the backdrop, which Init draws at 0.8
            // alpha.
            this.IsKeepingBelowVisible = true;
        }
        protected override void Init()
        {
            base.Init();
            Rectangle localViewport = this.LocalViewport;
            base.AnchorBounds = localViewport;
            // The backdrop covers the whole local viewport and doubles as a tap target that closes
            // the menu.
            _blackBg = new Ixtarex.Engine.UI.Flash.Display.Sprite();

            base.AddChild(_blackBg);
            Draw.DrawRectangle(localViewport, 0x152E43u, _blackBg);
            _blackBg.Alpha = 0.8f;
            _blackBg.TouchTap += OnTapBg;
            Vector2 menuSize = MenuUtils.GetMenuSize(localViewport, 100f, 50);
            // The window is anchored to the parent's bottom-right corner, with vertical padding of
            // the HUD top bar height minus 50.
            _window = new TopBarWindow(1260, 760, "event.prog_rewards_title".LocString(), TopBarWindow.Style.LargeMenu, 0f);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Right;
            _window.VAnchor = VerticalAnchor.Bottom;
            _window.VPadding = HUD.HUD.topBarHeight - 50;
            base.AddChild(_window);

            HorizontalLayout horizontalLayout = new HorizontalLayout();
            horizontalLayout.HSpacing = _itemsSpacing;
            horizontalLayout.HAnchor = HorizontalAnchor.Center;
            horizontalLayout.VAnchor = VerticalAnchor.Center;

            // Both bounds are the content width minus 40, and the list sits at X 10. This leaves
            // 10 units of margin on the left and 30 on the right.
            Rectangle innerBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width - 40, _window.content.AnchorBounds.Height);
            Rectangle outerBounds = new Rectangle(0f, 0f, _window.content.AnchorBounds.Width - 40, _window.content.AnchorBounds.Height);
            // This black rectangle spans the full content area and masks the list, clipping items
            // to the window. Mouse input is turned off on it so it does not take touches meant for
            // the items.
            RectangleSprite colorRect = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Color32.Black, Color32.Black, 1f);
            colorRect.MouseEnabled = colorRect.MouseChildren = false;
            colorRect.X = 0f;
            _progressiveRewardsListView = new ScrollingList(typeof(TLEProgRewardView))
            {
                Layout = horizontalLayout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = colorRect
            };
            _progressiveRewardsListView.X = 10f;
            _progressiveRewardsListView.Y = 85f;
            // ItemData is raised for each index once OnPush sets ItemCount.
            _progressiveRewardsListView.ItemData += OnItemData;
            _progressiveRewardsListView.AddChild(colorRect);
            _window.content.AddChild(_progressiveRewardsListView);
            _window.closeButton.TouchTap += OnClose;

            _infoText = new TextBase()
            {
                Name = "infoText",
                Width = _window.content.AnchorBounds.Width,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.Left,
                Text = "event.prog_rewards_info".LocString(),
                TextColor = 0xFFFFFFu,
                FontSize = 45,
                X = 35f,
                Y = 15f
            };
            _window.content.AddChild(_infoText);
        }
        /// <summary>
        /// The backdrop tap and the close button both pop the top menu from MenuStack.
        /// </summary>
        private void OnTapBg(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            _progressiveRewardsListView.ItemCount = 0;

            if (_eventManager.ActiveEvent != null)
            {
                if (_eventManager.ActiveEvent.Data != null)
                {
                    var eventData = _eventManager.ActiveEvent.Data;
                    if (eventData != null)
                    {
                        // The tier list is rebuilt from the current score on every push, and
                        // ItemCount is set from it. If there is no active event or it has no data,
                        // ItemCount stays zero, so a reopened menu shows an empty list.
                        _mileStoneRewards = eventData.MilestoneRewards.GetStepScaleForCurrentScore(_eventManager.ActiveEvent.Score);
                        _progressiveRewardsListView.ItemCount = _mileStoneRewards.Count();
                    }
                }
            }
        }

        private void OnItemData(object sender, ListViewItemEventArgs e)
        {
            // The list was created with TLEProgRewardView as its item type, so each display item
            // is cast to that type here.
            var tLEProgRewardView = e.DisplayItem as TLEProgRewardView;
            tLEProgRewardView.MileStoneScore = _mileStoneRewards.ElementAt(e.ItemIndex).Key;
            // Each view gets the live event score so it can place that score between the tier's
            // lower bound and its milestone.
            tLEProgRewardView.Score = _currentEvent.Score;
            if (e.ItemIndex != 0)
            {
                var eventData = _eventManager.ActiveEvent.Data;
                // The last tier is any index where index + 1 reaches the count. With
                // RepeatedLastMileStone, its lower bound is its own score minus
                // RepeatedLastMileStoneDScore, so 5000 - 1000 gives 4000. Otherwise it takes the
                // second-to-last key of the full Steps collection. Middle tiers use the previous
                // entry's key, so index 2 gets the key at index 1.
                tLEProgRewardView.PreviousMileStoneScore = (e.ItemIndex + 1) >= _mileStoneRewards.Count() ?
                                                            (eventData.MilestoneRewards.RepeatedLastMileStone) ?
                                                            tLEProgRewardView.MileStoneScore - eventData.MilestoneRewards.RepeatedLastMileStoneDScore :
                                                             eventData.MilestoneRewards.Steps.ElementAt(eventData.MilestoneRewards.Steps.Count() - 2).Key :
                                                            _mileStoneRewards.ElementAt(e.ItemIndex - 1).Key;
            }
            else
            {
                // The first tier's range starts from zero.
                tLEProgRewardView.PreviousMileStoneScore = 0;
            }
            // The claimed flag is true for every index up to and including MilestoneClaimed, so a
            // value of 2 marks indices 0, 1 and 2. The last argument is true only for the final
            // tier.
            tLEProgRewardView.SetContent(_mileStoneRewards.ElementAt(e.ItemIndex), e.ItemIndex, (_currentEvent.Data.MilestoneClaimed >= e.ItemIndex), (e.ItemIndex + 1) == _mileStoneRewards.Count());
        }
        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }
        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            // Other systems are told the menu is shown only once it gains focus, not when it is
            // pushed.
            Interactions?.StateChanged(MenusTypes.TLEProgressiveRewardsMenu, MenuStates.Shown);
        }
        protected override void OnPop(object sender, EventArgs e)
        {
            _blackBg.TouchTap -= OnTapBg;
            base.OnPop(sender, e);
            Interactions?.StateChanged(MenusTypes.TLEProgressiveRewardsMenu, MenuStates.Hidden);
        }
        /// <summary>
        /// Level 0 addresses this class's fields, and any higher level goes to the base class with
        /// the level reduced by one. Tokens 9 and 10 name the computed event properties, so they
        /// are accepted but nothing is written. Each value is cast to its field's type, so a value
        /// of the wrong type throws InvalidCastException, and an unknown token throws
        /// FastAccessException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) { if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); } else { switch (token) { case 9: break; case 10: break; case 1: _window = (TopBarWindow)value; break; case 2: _progressiveRewardsListView = (ScrollingList)value; break; case 3: _rewardsEnumerable = (IEnumerable<EventProgression>)value; break; case 4: _rewardsList = (List<EventProgression>)value; break; case 5: _blackBg = (Ixtarex.Engine.UI.Flash.Display.Sprite)value; break; case 6: _infoText = (TextBase)value; break; case 7: _itemsSpacing = (float)value; break; case 8: _mileStoneRewards = (IOrderedEnumerable<KeyValuePair<int, List<ScaledReward>>>)value; break; default: throw new FastAccessException(token); } } }

        /// <summary>
        /// Mirrors the setter. Tokens 9 and 10 return the computed properties, read from the event
        /// manager at the moment of the call.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) { object _result; if (level != 0) { _result = base.GetFastValueAtLevel(token, level - 1); } else { switch (token) { case 1: _result = _window; break; case 2: _result = _progressiveRewardsListView; break; case 3: _result = _rewardsEnumerable; break; case 4: _result = _rewardsList; break; case 5: _result = _blackBg; break; case 6: _result = _infoText; break; case 7: _result = _itemsSpacing; break; case 8: _result = _mileStoneRewards; break; case 9: _result = _eventManager; break; case 10: _result = _currentEvent; break; default: throw new FastAccessException(token); } } return _result; }
        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent callers cannot build
        /// the map twice. A key found here returns its token with the level packed into bits 24 and
        /// up, so _window at level 2 gives 1 | 2 &lt;&lt; 24 = 33,554,433. A key not found is
        /// looked up in MenuBase at level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new int GetFastToken(FastTokenKey fastTokenKey, int level) { int token; if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(10) { [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_window")] = 1, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_progressiveRewardsListView")] = 2, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_rewardsEnumerable")] = 3, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_rewardsList")] = 4, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_blackBg")] = 5, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_infoText")] = 6, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_itemsSpacing")] = 7, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_mileStoneRewards")] = 8, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_eventManager")] = 9, [new FastTokenKey("[UserInterface.dll]UserInterface.Menus.TLEProgressiveRewards.TLEProgressiveRewardsMenu", "_currentEvent")] = 10 }; if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1); else token |= level << 24; return token; }
    }
}

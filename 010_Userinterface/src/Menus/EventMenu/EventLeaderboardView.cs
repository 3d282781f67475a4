/*
 * Shows an event leaderboard as a scrolling list of player rows grouped into reward rank bands,
 * padded with placeholder rows for unfilled ranks. RefreshLeaderboard builds the row data through
 * GetEntriesWithPlaceholders, and the list pulls each row's content through OnEntryData. When the
 * local player's index differs from the previous list, the player's row is first put back near its
 * old index, and Advance then swaps it one slot per delay step until it reaches its
 * leaderboardRank, scrolling along. Tapping another player's row opens a one-button menu in an
 * external anchor container that follows the row each frame. The IFastAccess members read and
 * write the fields by numeric token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game.Data.SemEvents;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Input;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Utilities;

namespace UserInterface.Menus.EventMenu
{
    /// <summary>
    /// Data for one list row. Player is null for placeholder rows that only show a rank slot of a
    /// reward band.
    /// </summary>
    public class EventLeaderboardEntry
    {
        public Game.Social.Player Player { get; set; }
        /// <summary>
        /// Display rank. It belongs to the slot, so SwapEntries moves players between slots without
        /// changing it.
        /// </summary>
        public int Rank { get; set; }
        public LeaderboardReward Rewards { get; set; }
        /// <summary>
        /// Marks the row's position inside its reward band; row height is looked up from these two
        /// flags in ItemPosition.
        /// </summary>
        public bool IsFirstInGroup { get; set; }
        public bool IsLastInGroup { get; set; }
    }

    public class EventLeaderboardView : Control, IFastAccess
    {
        /// <summary>
        /// Callback type used by visitPlayer when the menu's visit button is clicked.
        /// </summary>
        public delegate void Visit(Game.Social.Player player);

        private List<EventLeaderboardEntry> _entries = new List<EventLeaderboardEntry>();
        private List<LeaderboardReward> _rewards;

        public Leaderboards.LeaderboardOrigin origin { get; set; }

        public Visit visitPlayer;

        private ScrollingList _entriesView;

        /// <summary>
        /// The local player's leaderboardRank, captured in GetEntriesWithPlaceholders and written
        /// back to the player's row once no move animation is running.
        /// </summary>
        private int _playerRank;
        /// <summary>
        /// External container that hosts _contextualMenu. The menu is added to it rather than to
        /// this view, and its position is computed in that container's coordinates.
        /// </summary>
        private ContainerControl _contextualMenuAnchor;
        private ContainerControl _contextualMenu;
        /// <summary>
        /// Row whose menu is open; null means no menu, which stops UpdateContextualMenuPos.
        /// </summary>
        private LeaderboardItem _selectedEntry;

        /// <summary>
        /// Step timer for the rank-change animation. Non-null means the animation is running, which
        /// also blocks the contextual menu.
        /// </summary>
        private Game.Motion.Silence _moveOneRank;
        private TimeSpan _moveOneRankDelay = TimeSpan.FromSeconds(0.4);

        /// <summary>
        /// Lazily built by GetFastToken; maps field keys to tokens 1 to 12 used by the two switch
        /// methods.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        private const float _hMargins = 25;
        private const float _vMargins = 20;
        private const float _entrySpacing = 5;
        private const float _menuMargins = 20;
        private const float _menuButtonSpacing = 20;
        private const float _menuButtonWidth = 405;
        private const float _menuButtonHeight = 80;

        public bool CollectLeagueRewardScreen = false;

        /// <summary>
        /// Builds the masked scrolling list inset by the margins. For a 1000 x 800 view the inner
        /// bounds are 950 x 760, while the outer bounds and the mask cover the full size.
        /// </summary>
        public EventLeaderboardView(float width, float height, ContainerControl contextualMenuAnchor)
        {
            _contextualMenuAnchor = contextualMenuAnchor;

            AnchorBounds = new Rectangle(0, 0, width, height);

            var stackLayout = new VerticalLayout();
            stackLayout.VSpacing = _entrySpacing;
            stackLayout.HAnchor = HorizontalAnchor.CENTER;
            stackLayout.VAnchor = VerticalAnchor.TOP;

            var viewRect = new Rectangle(0, 0, AnchorBounds.Width - 2 * _hMargins, AnchorBounds.Height - 2 * _vMargins);
            var totalRect = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);

            var mask = new RectangleSprite(new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height),
                Color32.Black, Color32.Black, 1f, -1f, -1f) { MouseEnabled = false, MouseChildren = false };
            _entriesView = new ScrollingList(typeof(EventLeaderboardEntryView))
            {
                Layout = stackLayout,
                InnerBounds = viewRect,
                OuterBounds = totalRect,
                Mask = mask
            };
            _entriesView.X = _hMargins;
            _entriesView.Y = _vMargins;
            _entriesView.AddChild(mask);

            _entriesView.ItemData += OnEntryData;
            _entriesView.TouchMove += OnEntriesTouchMove;
            _entriesView.Move += OnEntriesMove;
            _entriesView.TouchTap += OnEntryTouchTap;

            AddChild(_entriesView);

            _contextualMenu = new ContainerControl();

            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;

            // Advance must keep running to drive the rank animation and to keep the open menu on
            // its row.
            NeedsAdvance = true;
        }

        /// <summary>
        /// Touch-end capture is bound to the stage only while on stage, so it is removed again in
        /// OnRemoved.
        /// </summary>
        private void OnAdded(object sender, EventArgs e)
        {
            Stage.CaptureTouchEnd += OnCaptureTouchEnd;
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            Stage.CaptureTouchEnd -= OnCaptureTouchEnd;

            HideContextualMenu();
        }

        /// <summary>
        /// Turns players into rows ranked by list position (i + 1), attaches the reward band whose
        /// inclusive RankInterval contains that rank, then appends placeholder rows so each band
        /// shows up to three slots. A null list gives an empty result.
        /// </summary>
        public List<EventLeaderboardEntry> GetEntriesWithPlaceholders(List<Game.Social.Player> entries, List<LeaderboardReward> rewards = null)
        {
            var retList = new List<EventLeaderboardEntry>();
            if (entries == null) return retList;

            for (var i = 0; i < entries.Count; ++i)
            {
                var rank = i + 1;

                // Side effect: RefreshLeaderboard and Advance later rely on this captured rank.
                if (entries[i].isMe)
                    _playerRank = entries[i].leaderboardRank;

                LeaderboardReward reward = null;
                var isFirstInGroup = false;
                var isLastInGroup = false;

                if (rewards != null)
                {
                    reward = rewards?.FirstOrDefault(r => r.RankInterval[0] <= rank && r.RankInterval[1] >= rank);
                    isFirstInGroup = reward?.RankInterval[0] == rank;
                    isLastInGroup = reward?.RankInterval[1] == rank;
                }

                // A band cut off by the end of the list still needs a closing row. The last real
                // row closes it only if it already fills the visible slots. Example: band [4,10]
                // has showCount 3. A last rank of 5 gives 2 >= 3, which is false, so a placeholder
                // closes the band. A last rank of 6 gives 3 >= 3 and closes the band itself.
                var fix = reward != null && i == entries.Count - 1 && !isLastInGroup;
                if (fix)
                {
                    var rangeCount = reward.RankInterval[1] - reward.RankInterval[0] + 1;
                    var showCount = Math.Min(rangeCount, 3);
                    isLastInGroup = rank - reward.RankInterval[0] + 1 >= showCount;
                }

                retList.Add(new EventLeaderboardEntry
                {
                    Player = entries[i],
                    Rank = rank,
                    Rewards = reward,
                    IsFirstInGroup = isFirstInGroup,
                    IsLastInGroup = isLastInGroup,
                });

            }

            // Placeholders are appended after all real rows, band by band, in the order of the
            // rewards list.
            if (entries != null && rewards != null)
            {
                foreach (var reward in rewards)
                {
                    var rangeCount = reward.RankInterval[1] - reward.RankInterval[0] + 1;
                    var showCount = Math.Min(rangeCount, 3);
                    // This equals entries.Count - RankInterval[0] + 1, the number of band ranks
                    // already covered by real rows, floored at 0.
                    var fillLength = Math.Max(0, entries.Count - reward.RankInterval[1] + rangeCount);
                    // Example: band [4,10] with 5 entries gives fillLength 2 and lockedViewCount
                    // 1, so one placeholder is added at rank 6 and marked last. Band [11,20] gives
                    // fillLength 0, so ranks 11 to 13 are added. Band [1,3] gives fillLength 5;
                    // the loop starts past showCount, so nothing is added.
                    var lockedViewCount = showCount - fillLength;
                    for (int i = showCount - lockedViewCount; i < showCount; i++)
                    {
                        var rank = reward.RankInterval[0] + i;
                        var isFirstInGroup = i == 0;
                        var isLastInGroup = i == showCount - 1;
                        retList.Add(new EventLeaderboardEntry
                        {
                            Rank = rank,
                            Rewards = reward,
                            IsFirstInGroup = isFirstInGroup,
                            IsLastInGroup = isLastInGroup,
                        });
                    }
                }
            }

            return retList;
        }

        /// <summary>
        /// Rebuilds the rows and scrolls to the local player. oldEntries is only compared, to
        /// decide whether to animate a rank change.
        /// </summary>
        public void RefreshLeaderboard(List<Game.Social.Player> entries, List<Game.Social.Player> oldEntries, List<LeaderboardReward> rewards = null)
        {
            var rawEntries = new List<Game.Social.Player>();
            if (entries != null)
                rawEntries.AddRange(entries);

            _moveOneRank = null;
            if (rawEntries != null && oldEntries != null && rawEntries.Count > 0)
            {
                // A null entry counts as not the local player.
                var oldEntriesPlayerIndex = oldEntries.FindIndex(e => e?.isMe ?? false);
                var newEntriesPlayerIndex = rawEntries.FindIndex(e => e?.isMe ?? false);
                if (oldEntriesPlayerIndex != newEntriesPlayerIndex && newEntriesPlayerIndex != -1)
                {
                    // Limits the animation to at most nine steps. Example: old index 15 and new
                    // index 2 become a start index of 11.
                    if (oldEntriesPlayerIndex - newEntriesPlayerIndex >= 10)
                        oldEntriesPlayerIndex = newEntriesPlayerIndex + 9;
                    else if (newEntriesPlayerIndex - oldEntriesPlayerIndex >= 10)
                        oldEntriesPlayerIndex = newEntriesPlayerIndex - 9;

                    var playerEntry = rawEntries[newEntriesPlayerIndex];
                    // The player is shown at the old position first; Advance then walks the row
                    // toward its new rank.
                    rawEntries.RemoveAt(newEntriesPlayerIndex);
                    rawEntries.Insert(GameMath.Clamp(oldEntriesPlayerIndex, 0, rawEntries.Count()), playerEntry);
                    _moveOneRank = new Game.Motion.Silence(_moveOneRankDelay);

                    HideContextualMenu();
                }
            }
            _entries = GetEntriesWithPlaceholders(rawEntries, rewards);

            // The row rank defaults to the list position. Without animation it is replaced by the
            // real leaderboardRank; during animation, Advance sets it at the end.
            var entryIndex = _entries?.FindIndex(e => e?.Player?.isMe ?? false) ?? -1;
            if (entryIndex != -1 && _moveOneRank == null)
                _entries[entryIndex].Rank = _playerRank;

            // _rewards is set before ItemCount so that OnEntryData resolves reward indexes against
            // the new list.
            _rewards = rewards;
            _entriesView.ItemCount = _entries?.Count ?? 0;
            if (entryIndex != -1)
                ScrollIndexIntoView(entryIndex);
        }

        /// <summary>
        /// Closes the menu on any touch end except on a button (such as the visit button) or on
        /// another player's row. Those two cases are left to the button click and to
        /// OnEntryTouchTap.
        /// </summary>
        private void OnCaptureTouchEnd(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            var target = touchEvent.Target;
            if (target is UserInterface.Widgets.FancyButton)
                return;

            if (target is LeaderboardItem entry)
            {
                // A null Data gives null == false, which is false, so such rows and the local
                // player's own row fall through and close the menu.
                if (entry.Data?.isMe == false)
                    return;
            }

            HideContextualMenu();
        }

        /// <summary>
        /// Taps open the menu only on rows and never on the reward collection screen.
        /// </summary>
        private void OnEntryTouchTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            var targetIsEntry = touchEvent.Target is LeaderboardItem;

            if (targetIsEntry && !CollectLeagueRewardScreen)
            {
                var entry = touchEvent.Target as LeaderboardItem;
                ShowContextualMenu(entry, touchEvent.StagePos);
            }
        }

        private void OnEntriesTouchMove(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            HideContextualMenu();
        }

        private void OnEntriesMove(object sender, MoveEventArgs e)
        {
            HideContextualMenu();
        }

        /// <summary>
        /// Binds row data to a recycled item view. The second argument is the band's index in
        /// _rewards, or -1 for rows without a band.
        /// </summary>
        private void OnEntryData(object sender, ListViewItemEventArgs e)
        {
            var self = this;
            var data = self._entries[e.ItemIndex];
            var itemView = (EventLeaderboardEntryView)e.DisplayItem;

            itemView.SetContent(data, data.Rewards != null ? self._rewards.IndexOf(data.Rewards) : -1);
        }

        /// <summary>
        /// Safe to call repeatedly; it clears the selection so Advance stops repositioning.
        /// </summary>
        public void HideContextualMenu()
        {
            _selectedEntry = null;
            _contextualMenuAnchor.RemoveChild(_contextualMenu);
        }

        private void ShowContextualMenu(LeaderboardItem entryView, Vector2 stagePos)
        {
            // No menu while the rank animation runs, for the player's own row, or for rows with no
            // player (placeholders).
            bool skipEntry = _moveOneRank != null || (entryView.Data?.isMe ?? true);
            if (skipEntry)
                return;

            HideContextualMenu();

            _selectedEntry = entryView;

            ScrollItemIntoView(entryView);

            // The tap point is converted into the row's local space so the marker and menu offsets
            // are relative to the row.
            var globalPos = Stage.LocalToGlobal(stagePos);
            var localPos = entryView.GlobalToLocal(globalPos);

            // fake tooltip marker
            var tooltip_marker = new Controls.BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.tooltip_marker, false, 50f, 50f);
            tooltip_marker.X = localPos.X;
            tooltip_marker.Y = localPos.Y;

            var contextualMenu = new Widgets.ContextualMenu(445, _menuMargins, _menuMargins, "Menus/assets/png/" + UserInterface.Assets.common.panel_bg_round);
            contextualMenu.AddItem(CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.VISIT_FRIEND".LocString(false),
                "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_blue,
                "Menus/assets/png/" + UserInterface.Assets.friends.icon_visit,
                () => { VisitPlayer(entryView.Data); }));

            _contextualMenu.AnchorBounds = new Rectangle(0, 0, contextualMenu.AnchorBounds.Width, contextualMenu.AnchorBounds.Height);
            _contextualMenu.RemoveAllChildren();
            _contextualMenu.AddChild(contextualMenu);
            _contextualMenu.AddChild(tooltip_marker);

            var localViewport = LocalViewport;

            // Keeps the menu and marker, which overlap by 5 px, inside the viewport. If they would
            // cross the right edge, the tap X is moved left by the overflow before recomputing
            // local positions.
            if (stagePos.X + contextualMenu.AnchorBounds.Width + tooltip_marker.Width - 5 > localViewport.Right)
            {
                stagePos.X = localViewport.Right - contextualMenu.AnchorBounds.Width - tooltip_marker.Width + 5;
            }

            globalPos = Stage.LocalToGlobal(stagePos);
            localPos = entryView.GlobalToLocal(globalPos);


            tooltip_marker.X = localPos.X;
            contextualMenu.X = localPos.X + tooltip_marker.Width - 5;
            // The vertical offset uses _hMargins (25), which matches UpdateContextualMenuPos.
            contextualMenu.Y = localPos.Y - _hMargins;
            tooltip_marker.Y = localPos.Y;

            // This positions the outer container at the row's top-left in anchor space; the child
            // offsets above stay relative to that point.
            UpdateContextualMenuPos();

            _contextualMenuAnchor.AddChild(_contextualMenu);
        }

        /// <summary>
        /// Called each frame from Advance so the open menu follows its row while the list moves.
        /// </summary>
        private void UpdateContextualMenuPos()
        {
            if (_selectedEntry == null)
                return;

            var pos = _selectedEntry.GetAlignmentBounds(_contextualMenuAnchor);
            _contextualMenu.X = pos.Left;
            _contextualMenu.Y = pos.Top - _hMargins;
        }

        /// <summary>
        /// Returns the distance from the list top to the middle of row index. Rows before it count
        /// their full height plus spacing; the target counts half its height plus spacing. Example:
        /// heights of 100 and spacing of 5 give 265 for index 2. It needs at least one displayed
        /// item to measure heights.
        /// </summary>
        private float ItemPosition(int index)
        {
            float pos = 0;
            var firstItem = _entriesView.GetDisplayedItems()[0] as EventLeaderboardEntryView;
            for (int i = 0; i < index + 1; i++)
            {
                var e = _entries[i];
                var entryHeight = firstItem.GetEntryHeight(e.IsFirstInGroup, e.IsLastInGroup);
                var partialEntryHeight = i == index;
                pos += entryHeight * (partialEntryHeight ? 0.5f : 1);
                pos += _entrySpacing;
            }
            return pos;
        }

        /// <summary>
        /// Shifts the list so the row's middle lines up with the vertical center of the inner
        /// bounds.
        /// </summary>
        private void ScrollIndexIntoView(int index)
        {
            var pos = ItemPosition(index);
            var delta = pos - _entriesView.InnerBounds.Center.Y;
            _entriesView.Position -= delta;
        }

        /// <summary>
        /// Scrolls by the smallest amount that brings the row fully inside the inner bounds,
        /// checking the bottom edge before the top edge.
        /// </summary>
        private void ScrollItemIntoView(LeaderboardItem entryView)
        {
            var entryViewBounds = entryView.GetAlignmentBounds(_entriesView);

            var doScrollDown = entryViewBounds.Bottom - _entriesView.InnerBounds.Bottom;
            if (doScrollDown > 0)
            {
                _entriesView.Position -= doScrollDown;
            }
            else
            {
                var doScrollUp = _entriesView.InnerBounds.Top - entryViewBounds.Top;
                if (doScrollUp > 0)
                {
                    _entriesView.Position += doScrollUp;
                }
            }
        }

        /// <summary>
        /// Builds the nine-slice menu button and wires the click action. It returns the button
        /// itself, not the wrapping container.
        /// </summary>
        private UserInterface.Widgets.FancyButton CreateContextualButton(float width, float height, string text, string bg,
            string icon, UserInterface.Widgets.FancyButton.OnClick action)
        {
            var container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, width, height);
            var button = MenuUtils.CreateNineSliceButton(width, height, bg, text, 40, 0xEBFFFFu, TextFormatAlign.Left, icon,
                0f, 0f, 20, false, true, "", "rajdhani_semibold", 0);
            container.AddChild(button);
            button.onClick += action;
            // With MouseChildren off, touches report the button as the target, which the
            // FancyButton check in OnCaptureTouchEnd relies on.
            button.MouseChildren = false;
            button.Name = "VisitButton";
            return button;
        }

        /// <summary>
        /// Closes the menu before notifying, so the callback runs with no menu open. No listener
        /// means nothing else happens.
        /// </summary>
        private void VisitPlayer(Game.Social.Player player)
        {
            HideContextualMenu();
            visitPlayer?.Invoke(player);
        }

        /// <summary>
        /// Moves only the Player references, so Rank, reward band and group flags stay with their
        /// slots. Out-of-range indexes, including -1, do nothing.
        /// </summary>
        private void SwapEntries(int index1, int index2)
        {
            if (index1 >= 0 && index2 >= 0 && index1 < _entries.Count && index2 < _entries.Count)
            {
                var playerEntry = _entries[index1].Player;
                var otherEntry = _entries[index2].Player;
                _entries[index1].Player = otherEntry;
                _entries[index2].Player = playerEntry;
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            // Re-requested every frame so animation and menu tracking never stop being advanced.
            NeedsAdvance = true;

            if (_moveOneRank != null)
            {
                // Each time the step timer reports false, the player's row moves one slot toward
                // index leaderboardRank - 1.
                if (!_moveOneRank.Play(dt))
                {
                    // move entries by one
                    var oldIndex = _entries.FindIndex(e => e.Player?.isMe ?? false);
                    var newRank = _entries[oldIndex].Player.leaderboardRank;

                    var newIndex = -1;
                    // Example: leaderboardRank 3 at index 5 gives a target index of 2, so the row
                    // moves up to index 4. When the index already equals rank - 1, newIndex stays
                    // -1 and the animation ends.
                    if (newRank - 1 < oldIndex)
                    {
                        newIndex = oldIndex - 1;
                    }
                    else if (newRank - 1 > oldIndex)
                    {
                        newIndex = oldIndex + 1;
                    }

                    SwapEntries(oldIndex, newIndex);

                    // if done, reset move params
                    if (oldIndex == -1 || newIndex == -1 || oldIndex >= _entries.Count || newIndex >= _entries.Count)
                    {
                        // End of animation: the real rank is restored on the player's row and the
                        // view is scrolled to it.
                        _moveOneRank = null;
                        var playerEntry = _entries.Find(e => e.Player?.isMe ?? false);
                        if (playerEntry != null)
                            playerEntry.Rank = _playerRank;

                        _entriesView.ItemCount = _entries.Count;
                        // The scroll index is clamped into [0, Count - 1].
                        ScrollIndexIntoView(Math.Max(0, Math.Min(_entries.Count - 1, oldIndex)));
                    }
                    else
                    {
                        // A new timer is started for the next one-slot step, and the moved row
                        // gets a scale effect lasting one step.
                        _moveOneRank = new Game.Motion.Silence(_moveOneRankDelay);
                        _entriesView.ItemCount = _entries.Count;
                        ScrollIndexIntoView(newIndex);
                        var entryView = _entriesView.GetItemByDataIndex(newIndex) as EventLeaderboardEntryView;
                        entryView?.ScalePlayer(_moveOneRankDelay);
                    }
                }
            }
            else if (_selectedEntry != null)
            {
                UpdateContextualMenuPos();
            }
        }

        /// <summary>
        /// Level 0 addresses this class's fields by token; a higher level is passed to the base
        /// class one level down.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.SetFastValueAtLevel(token, level - 1, value);
            else
                switch (token)
                {
                    case 1: visitPlayer = (Visit)value; break;
                    case 2: _entries = (List<EventLeaderboardEntry>)value; break;
                    case 3: _rewards = (List<LeaderboardReward>)value; break;
                    case 4: _entriesView = (ScrollingList)value; break;
                    case 5: _playerRank = (int)value; break;
                    case 6: _contextualMenuAnchor = (ContainerControl)value; break;
                    case 7: _contextualMenu = (ContainerControl)value; break;
                    case 8: _selectedEntry = (LeaderboardItem)value; break;
                    case 9: _moveOneRank = (Game.Motion.Silence)value; break;
                    case 10: _moveOneRankDelay = (TimeSpan)value; break;
                    case 11: CollectLeagueRewardScreen = (bool)value; break;
                    case 12: origin = (Leaderboards.LeaderboardOrigin)value; break;
                    default: throw new FastAccessException(token);
                }
        }

        /// <summary>
        /// Mirror of SetFastValue using the same tokens; value types come back boxed.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            object value;
            if (level != 0) value = base.GetFastValueAtLevel(token, level - 1);
            else switch (token)
                {
                    case 1: value = visitPlayer; break;
                    case 2: value = _entries; break;
                    case 3: value = _rewards; break;
                    case 4: value = _entriesView; break;
                    case 5: value = _playerRank; break;
                    case 6: value = _contextualMenuAnchor; break;
                    case 7: value = _contextualMenu; break;
                    case 8: value = _selectedEntry; break;
                    case 9: value = _moveOneRank; break;
                    case 10: value = _moveOneRankDelay; break;
                    case 11: value = CollectLeagueRewardScreen; break;
                    case 12: value = origin; break;
                    default: throw new FastAccessException(token);
                }
            return value;
        }

        /// <summary>
        /// Synchronized so the lazily created static map is built under the type's lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static new int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            var map = __FastAccessMap;
            if (map == null)
                __FastAccessMap = map = new Dictionary<FastTokenKey, int>(12) { { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "visitPlayer"), 1 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_entries"), 2 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_rewards"), 3 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_entriesView"), 4 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_playerRank"), 5 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_contextualMenuAnchor"), 6 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_contextualMenu"), 7 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_selectedEntry"), 8 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_moveOneRank"), 9 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "_moveOneRankDelay"), 10 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "CollectLeagueRewardScreen"), 11 }, { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.EventMenu.EventLeaderboardView", "origin"), 12 } };
            int value;
            // Local tokens carry the level in bits 24 and up; for example, "_entries" at level 1
            // gives 2 | 1 << 24. Unknown keys are looked up in Control at level + 1.
            if (!map.TryGetValue(fastTokenKey, out value))
                value = Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else value |= level << 24;
            return value;
        }
    }
}

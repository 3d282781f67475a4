/*
 * Shows a scrolling, masked list of players as a leaderboard, with reward groups, an optional
 * empty state and a tap-to-open menu for visiting another player. RefreshLeaderboard stores the
 * list, can put the local player back near their old index, and sets the item count; the
 * ScrollingList then calls OnEntryData for each row it shows. After a rank change, Advance moves
 * the local player one index per _moveOneRankDelay until they reach their server rank. Touch
 * handlers open, move and close the contextual menu, which lives in the anchor container passed
 * in. Owners receive visit, find-friends and Facebook requests through the three public delegate
 * fields.
 */
using Ixtarex.Aspects;
using Game;
using Game.Social;
using System;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Sprites;
using Game.Motion;
using Ixtarex.Engine;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Geom;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Widgets;
using UserInterface.Controls;
using Game.Data.SemEvents;
using Game.Components.Legal;
using Game.Components;

namespace UserInterface.Menus.Leaderboards
{
    partial class LeaderboardView : Control, IFastAccess
    {
        /// <summary>
        /// Called with the chosen Player when the menu's Visit button is pressed.
        /// </summary>
        [FastAccess("visitPlayer")]
        public Visit visitPlayer;

        [FastAccess("findFriends")]
        public FindFriends findFriends;

        [FastAccess("connectToFacebook")]
        public ConnectToFacebook connectToFacebook;

        /// <summary>
        /// RefreshLeaderboard assigns the caller's list here, so the reordering in
        /// RefreshLeaderboard and Advance changes that same list in place.
        /// </summary>
        [FastAccess("_entries")]
        private List<Player> _entries = new List<Player>();

        /// <summary>
        /// Rank intervals (inclusive, 1-based) that group rows under a reward header; null means no
        /// groups.
        /// </summary>
        [FastAccess("_rewards")]
        private List<LeaderboardReward> _rewards;

        [FastAccess("_entriesView")]
        private ScrollingList _entriesView;

        [FastAccess("_noFriendContainer")]
        private ContainerControl _noFriendContainer;

        [FastAccess("_noFriendBtnsContainer")]
        private ContainerControl _noFriendBtnsContainer;

        [FastAccess("_noFriendBtnsContainerLayout")]
        private HorizontalLayout _noFriendBtnsContainerLayout;

        [FastAccess("_connectFBBtn")]
        private FancyButton _connectFBBtn;

        [FastAccess("_contextualMenuAnchor")]
        private ContainerControl _contextualMenuAnchor;

        [FastAccess("_contextualMenu")]
        private ContainerControl _contextualMenu;

        /// <summary>
        /// The entry whose menu is open; non-null only while the menu is attached to
        /// _contextualMenuAnchor.
        /// </summary>
        [FastAccess("_selectedEntry")]
        private LeaderboardEntry _selectedEntry;

        /// <summary>
        /// Non-null only while the local player's rank change is being animated; it also blocks
        /// opening the contextual menu.
        /// </summary>
        [FastAccess("_moveOneRank")]
        private Silence _moveOneRank;

        [FastAccess("_moveOneRankDelay")]
        private readonly TimeSpan _moveOneRankDelay = TimeSpan.FromSeconds(0.4);

        private const float _vMargins = 20f;
        private const float _entrySpacing = 10f;
        private const float _menuMargins = 20f;
        private const float _menuButtonSpacing = 20f;
        private const float _menuButtonWidth = 405f;
        private const float _menuButtonHeight = 80f;

        [FastAccess("_hMargins")]
        private float _hMargins = 25f;

        [FastAccess("origin")]
        public LeaderboardOrigin origin { get; set; }

        /// <summary>
        /// hMargins sets the list's left offset and is subtracted twice from the row width.
        /// contextualMenuAnchor must be non-null, because HideContextualMenu removes the menu from
        /// it, even when no menu is open.
        /// </summary>
        public LeaderboardView(float width, float height, float hMargins, uint bgColor, bool showFacebookHints, ContainerControl contextualMenuAnchor)
        {
            _hMargins = hMargins;
            _contextualMenuAnchor = contextualMenuAnchor;

            AnchorBounds = new Rectangle(0, 0, width, height);

            var poppupBg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.panel_bg, width, height);
            Colorize.Tint(poppupBg, bgColor);
            // Tinted but almost fully transparent, so the panel background hardly shows while
            // still being added as the bottom child.
            poppupBg.Alpha = 0.000001f;
            AddChild(poppupBg);

            //
            //  Entries
            //
            VerticalLayout entryLayout = new VerticalLayout();
            entryLayout.VSpacing = _entrySpacing;
            entryLayout.HAnchor = HorizontalAnchor.Center;
            entryLayout.VAnchor = VerticalAnchor.None;

            // width is static on LeaderboardEntryView, so this sets the row width for every row
            // view, in all instances.
            UserInterface.Menus.Leaderboards.LeaderboardEntryView.width = AnchorBounds.Width - hMargins * 2;

            Rectangle innerBounds = new Rectangle(0, 0, width - hMargins * 2, height - 40);
            // The outer bounds reach one row height above and below the visible area.
            Rectangle outerBounds = new Rectangle(0, -UserInterface.Menus.Leaderboards.LeaderboardEntryView.height, width, height + UserInterface.Menus.Leaderboards.LeaderboardEntryView.height * 2);

            var mask = new RectangleSprite(new Rectangle(0, 0, width, height), Color32.Black, Color32.Black) { MouseEnabled = false, MouseChildren = false };
            _entriesView = new ScrollingList(typeof(LeaderboardEntryView))
            {
                Layout = entryLayout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };
            _entriesView.X = _hMargins;
            _entriesView.Y = _vMargins;
            _entriesView.AddChild(mask);

            // The list calls OnEntryData to fill each display item for its data index; scrolling
            // hides the menu and a tap on a row opens it.
            _entriesView.ItemData += OnEntryData;
            _entriesView.TouchMove += OnEntriesTouchMove;
            _entriesView.TouchTap += OnEntryTouchTap;
            AddChild(_entriesView);

            //
            //  Cover at bottom
            //
            var entryBottomCover = new BitmapBase(UserInterface.Assets.common.bottom_gradient) { Alpha = 0.7f, Width = width, Height = 100, Y = height - 98, MouseChildren = false, MouseEnabled = false, };
            Colorize.Tint(entryBottomCover, bgColor);
            AddChild(entryBottomCover);

            //
            //  Context menu container
            //
            _contextualMenu = new ContainerControl();

            // Without Facebook hints the empty-state container is never built, and every later use
            // of it is guarded by a null check.
            if(showFacebookHints)
            {
                CreateNoFriendContainer();
            }

            // Stage is only used while the view is on it, so the touch-end capture is hooked up on
            // add and unhooked on remove.
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;

            NeedsAdvance = true;
        }

        private void OnAdded(object sender, EventArgs e)
        {
            Stage.CaptureTouchEnd += OnCaptureTouchEnd;
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            Stage.CaptureTouchEnd -= OnCaptureTouchEnd;
            // Without this, an open menu would stay in the external anchor after the list goes
            // away.
            HideContextualMenu();
        }

        /// <summary>
        /// Only updates the shared static width; rows pick it up when they are next filled.
        /// </summary>
        public void RefreshEntryWidth(float width)
        {
            UserInterface.Menus.Leaderboards.LeaderboardEntryView.width = width - _hMargins * 2;
        }

        public void UpdateFacebookStatus(bool connectedToFb)
        {
            // Here the empty state shows only for an empty or null list. RefreshLeaderboard also
            // shows it when the list holds only the local player.
            if (_noFriendContainer != null)
            {
                _noFriendContainer.Visible = _entries == null || _entries.Count == 0;
            }
        }

        /// <summary>
        /// Rank changes are animated. If the local player's index in oldEntries differs from their
        /// new index, the entry is moved back to the old index, capped at nine rows from the new
        /// one, and Advance walks it to its server rank. With no oldEntries, the starting index
        /// defaults to the last row.
        /// </summary>
        public void RefreshLeaderboard(List<Player> entries, List<Player> oldEntries, bool connectedToFb = false, List<LeaderboardReward> rewards = null)
        {
            _entries = entries;
            _rewards = rewards;
            _moveOneRank = null;

            if (_entries != null && _entries.Count > 0)
            {
                int firstPlayerIndex = _entries.Count - 1;

                if (oldEntries != null)
                    firstPlayerIndex = oldEntries.FindIndex(e => e.isMe);

                int playerIndex = _entries.FindIndex(e => e.isMe);
                if (firstPlayerIndex != playerIndex && playerIndex != -1)
                {
                    // Example: old index 25, new index 3. The gap is 22, so the player restarts at
                    // index 12 and Advance walks them up from there.
                    if (firstPlayerIndex - playerIndex >= 10)
                    {
                        firstPlayerIndex = playerIndex + 9;
                    }
                    else if (playerIndex - firstPlayerIndex >= 10)
                    {
                        firstPlayerIndex = playerIndex - 9;
                    }

                    var tmp = _entries[playerIndex];
                    _entries.RemoveAt(playerIndex);
                    // The clamp covers a start of -1 or one past the end after RemoveAt. Count()
                    // is the LINQ call and equals Count.
                    _entries.Insert(GameMath.Clamp(firstPlayerIndex, 0, _entries.Count()), tmp);

                    _moveOneRank = new Silence(_moveOneRankDelay);
                    // A menu opened on another row would point at the wrong player once the rows
                    // shift.
                    HideContextualMenu();
                }
            }

            if (_noFriendContainer != null)
            {
                // Hints show when there is no one else to compare with: a null or empty list, or a
                // list holding only the local player.
                _noFriendContainer.Visible = (_entries == null || _entries.Count == 0) || (_entries.Count == 1 && _entries.FindIndex(e => e.isMe) != -1);
                // With exactly one row, the hint is pushed 100 down so it sits below that row.
                _noFriendContainer.Y = _entries != null && _entries.Count == 1 ? 100 : 0;

                if (connectedToFb && _noFriendBtnsContainer != null && _connectFBBtn != null)
                {
                    // Removing the Facebook button and updating the layout re-centres the
                    // remaining Find Friends button.
                    _noFriendBtnsContainer.RemoveChild(_connectFBBtn);
                    _noFriendBtnsContainerLayout.UpdateLayout();
                }
            }

            _entriesView.ItemCount = _entries != null ? _entries.Count : 0;
            if (_entries != null)
            {
                // This is the player's temporary index when an animation was started, so the view
                // centres on where the walk begins.
                int playerIndex = _entries.FindIndex(e => e.isMe);
                if (playerIndex != -1)
                    ScrollIndexIntoView(playerIndex);
            }
        }

        private void OnCaptureTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // Touches ending on a row or a FancyButton keep the menu open, so a row tap can reopen
            // it and a menu button's click can still fire.
            if (!(touchEvent.Target is LeaderboardEntry) && !(touchEvent.Target is FancyButton))
            {
                HideContextualMenu();
            }
        }

        private void OnEntryTouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.Target is LeaderboardEntry)
            {
                ShowContextualMenu(touchEvent.Target as LeaderboardEntry, touchEvent.StagePos);
            }
        }

        private void OnEntriesTouchMove(object sender, TouchEventArgs touchEvent)
        {
            HideContextualMenu();
        }

        /// <summary>
        /// Ranks are 1-based (item index + 1). Only the first row of a reward group gets the
        /// group's rewards and nbCells, the number of consecutive rows in that group. Example:
        /// rewards for ranks 1 to 3 and item 0 give nbCells 3, hasNextRewards false. Item 2 has no
        /// group data of its own, but hasNextRewards is true because rank 4 falls outside the
        /// group.
        /// </summary>
        private void OnEntryData(object sender, ListViewItemEventArgs e)
        {
            var data = _entries[e.ItemIndex];

            int rewardIndex = FindRewardsIndex(e.ItemIndex + 1);

            var nbCells = 1;

            bool hasNextRewards = false;
            if (rewardIndex != -1)
            {
                // True when a following row exists and its rank falls in another group or in none,
                // marking this row as the group's last.
                hasNextRewards = e.ItemIndex < _entries.Count - 1 && (rewardIndex != FindRewardsIndex(e.ItemIndex + 2));

                // A row starts a group when it is the first row, or when the previous rank
                // (ItemIndex) maps to a different group.
                if (e.ItemIndex == 0 || (rewardIndex != FindRewardsIndex(e.ItemIndex)))
                {
                    // Counts further rows while their ranks stay inside this group, stopping at
                    // the first one that does not.
                    for (int i = e.ItemIndex + 1; i < _entries.Count; ++i)
                    {
                        if (HasRewards(i + 1, _rewards[rewardIndex]))
                            ++nbCells;
                        else
                            break;
                    }
                }
                else
                {
                    // A middle row of a group is drawn without reward data.
                    rewardIndex = -1;
                }
            }

            var entryView = e.DisplayItem as LeaderboardEntryView;
            // In the rare case that the player is out of the leaderboard we display the rank sent by the server
            int rank = data.outOfLeaderboardRange ? data.leaderboardRank : e.ItemIndex + 1;

            entryView.SetContent(data, rank, origin, rewardIndex != -1 ? _rewards[rewardIndex].Rewards : null, rewardIndex, nbCells, _entrySpacing, hasNextRewards);
        }

        /// <summary>
        /// Returns the first group in list order whose inclusive interval holds rank, so with
        /// overlapping intervals the earlier one wins; -1 for no rewards or no match.
        /// </summary>
        private int FindRewardsIndex(int rank)
        {
            if (_rewards == null)
                return -1;

            for (int i = 0; i < _rewards.Count; ++i)
            {
                if (HasRewards(rank, _rewards[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        private bool HasRewards(int rank, LeaderboardReward rewards)
        {
            // Both bounds are inclusive: the interval [4, 10] covers ranks 4 through 10.
            return rank >= rewards.RankInterval[0] && rank <= rewards.RankInterval[1];
        }

        public override void Advance(ref TimeSpan dt)
        {
            // A hidden view skips base.Advance and the rank animation until it is shown again.
            if (!Visible)
                return;

            base.Advance(ref dt);
            // Set again after base.Advance so the view keeps being advanced every frame.
            NeedsAdvance = true;

            // Each time the timer runs out, the local player moves one index toward
            // leaderboardRank - 1, capped at the list end. Example: from index 12 with server rank
            // 4, nine steps of 0.4 s reach index 3.
            if (_moveOneRank != null && !_moveOneRank.Play(dt, false))
            {
                int currentRank = _entries.FindIndex(e => e.isMe);
                var toMove = _entries[currentRank];
                _entries.RemoveAt(currentRank);
                // Count is taken after RemoveAt, so a target past the end inserts the entry as the
                // last row.
                int targetRank = Math.Min(toMove.leaderboardRank - 1, _entries.Count);

                if (targetRank < currentRank)
                {
                    // Pre-decrement, so currentRank holds the new index used below to refresh and
                    // scale the row.
                    _entries.Insert(--currentRank, toMove);
                }
                else if (targetRank > currentRank)
                {
                    _entries.Insert(++currentRank, toMove);
                }
                else
                {
                    _entries.Insert(currentRank, toMove);
                }

                // If we want to move more we have to reset the timer
                if (currentRank != targetRank)
                {
                    _moveOneRank = new Silence(_moveOneRankDelay);
                }
                else
                {
                    _moveOneRank = null;
                }

                // Refresh while moving
                _entriesView.ItemCount = _entries.Count;
                // Redraws the rows starting at the moved player's new index.
                _entriesView.DisplayList(currentRank);

                var entry = _entriesView.GetItemByDataIndex(currentRank) as LeaderboardEntryView;
                // The scale effect lasts as long as one step, so it ends as the next step starts.
                entry.ScalePlayer(_moveOneRankDelay);

                // Last move of rank
                if(_moveOneRank == null)
                {
                    // Only the final step shows the server rank; earlier steps show the
                    // list-position rank from OnEntryData.
                    entry.UpdateRank(toMove.leaderboardRank);
                }
            }
            else if (_selectedEntry != null)
            {
                // Moving the list refreshes the contextual menu
                UpdateContextualMenuPos();
            }
        }

        /// <summary>
        /// Safe to call when no menu is open; it is used on remove, scroll, rank animation, taps
        /// elsewhere and Visit.
        /// </summary>
        public void HideContextualMenu()
        {
            _selectedEntry = null;
            _contextualMenuAnchor.RemoveChild(_contextualMenu);
        }

        private void ShowContextualMenu(LeaderboardEntry entryView, Vector2 stagePos)
        {
            // Cannot show cm on another player if I'm currently moving in the list
            if (_moveOneRank != null || entryView.data.isMe)
                return;

            HideContextualMenu();

            _selectedEntry = entryView;
            // Scrolling first means the entry's coordinates, read next, already reflect the new
            // scroll position.
            ScrollItemIntoView(entryView);

            var globalPos = Stage.LocalToGlobal(stagePos);
            // The menu and marker are placed in the entry's local space, and the container is
            // later moved to the entry's top-left in the anchor's space.
            var pos = entryView.GlobalToLocal(globalPos);

            var marker = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.tooltip_marker);
            marker.X = pos.X;
            marker.Y = pos.Y;

            // Create menu
            var menu = new ContextualMenu(_menuButtonWidth + (2 * _menuMargins), _menuMargins, _menuButtonSpacing, "Menus/assets/png/" + UserInterface.Assets.common.panel_bg_round);

            // Visit
            menu.AddItem(CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.VISIT_FRIEND".LocString(), "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_blue, "Menus/assets/png/" + UserInterface.Assets.friends.icon_visit, () =>
            {
                VisitPlayer(entryView.data);
            }));

            // The container takes the menu's size; the old menu is removed before the new menu and
            // marker are added.
            _contextualMenu.AnchorBounds = new Rectangle(0, 0, menu.AnchorBounds.Width, menu.AnchorBounds.Height);
            _contextualMenu.RemoveAllChildren();
            _contextualMenu.AddChild(menu);
            _contextualMenu.AddChild(marker);

            // slant position to fit inside it local viewport
            Rectangle localViewport = LocalViewport;
            // Shifts the tap point left so the 445-wide menu plus the marker, which overlap by 5,
            // stay inside the right edge of the viewport.
            if (stagePos.X + menu.AnchorBounds.Width + marker.Width - 5 > localViewport.Right)
            {
                stagePos.X = localViewport.Right - menu.AnchorBounds.Width - marker.Width + 5;
            }

            globalPos = Stage.LocalToGlobal(stagePos);
            pos = entryView.GlobalToLocal(globalPos);
            marker.X = pos.X;
            // The menu starts 5 units before the marker's right edge so they overlap, and sits 25
            // above the tap point.
            menu.X = pos.X + (marker.Width - 5);
            menu.Y = pos.Y - 25;
            marker.Y = pos.Y;

            UpdateContextualMenuPos();

            _contextualMenuAnchor.AddChild(_contextualMenu);
        }

        private void UpdateContextualMenuPos()
        {
            // Follows the selected row as the list scrolls, keeping the menu's entry-local offsets
            // valid.
            Rectangle bounds = _selectedEntry.GetAlignmentBounds(_contextualMenuAnchor);

            _contextualMenu.X = bounds.Left;
            _contextualMenu.Y = bounds.Top;
        }

        /// <summary>
        /// Returns the y offset of the bottom of row index in the list content, adding a header
        /// height per reward group walked and a row height plus _entrySpacing per row. Without
        /// rewards, index 2 gives 3 × (height + 10). TopPosition is the same walk minus one row.
        /// </summary>
        private float BottomPosition(int index)
        {
            int playersBefore = 0;
            float pos = 0;

            if (_rewards != null)
            {
                for (int i = 0; i < _rewards.Count; ++i)
                {
                    pos += UserInterface.Menus.Leaderboards.LeaderboardEntryView.rewardsHeight;

                    // Counts ranks from the group's lower bound, up to but not including its upper
                    // bound and up to but not including index.
                    for (int rank = _rewards[i].RankInterval[0]; rank < _rewards[i].RankInterval[1] && rank < index; ++rank)
                    {
                        pos += UserInterface.Menus.Leaderboards.LeaderboardEntryView.height;
                        pos += _entrySpacing;
                        ++playersBefore;
                    }

                    // Stops once the group's upper bound reaches this row's 1-based rank; groups
                    // walked past also add extra spacing.
                    if (_rewards[i].RankInterval[1] >= index + 1)
                        break;

                    pos += UserInterface.Menus.Leaderboards.LeaderboardEntryView.extraSpacingAfterReward;
                }
            }

            // Adds the remaining rows up to and including index; TopPosition stops before it.
            for (int i = playersBefore; i < index + 1; ++i)
            {
                pos += UserInterface.Menus.Leaderboards.LeaderboardEntryView.height;
                pos += _entrySpacing;
            }

            return pos;
        }

        /// <summary>
        /// Same walk as BottomPosition, but the final loop excludes row index, so the result is its
        /// top edge.
        /// </summary>
        private float TopPosition(int index)
        {
            int playersBefore = 0;
            float pos = 0;

            if (_rewards != null)
            {
                for (int i = 0; i < _rewards.Count; ++i)
                {
                    pos += UserInterface.Menus.Leaderboards.LeaderboardEntryView.rewardsHeight;

                    for (int rank = _rewards[i].RankInterval[0]; rank < _rewards[i].RankInterval[1] && rank < index; ++rank)
                    {
                        pos += UserInterface.Menus.Leaderboards.LeaderboardEntryView.height;
                        pos += _entrySpacing;
                        ++playersBefore;
                    }

                    if (_rewards[i].RankInterval[1] >= index + 1)
                        break;

                    pos += UserInterface.Menus.Leaderboards.LeaderboardEntryView.extraSpacingAfterReward;
                }
            }

            for (int i = playersBefore; i < index; ++i)
            {
                pos += UserInterface.Menus.Leaderboards.LeaderboardEntryView.height;
                pos += _entrySpacing;
            }

            return pos;
        }

        /// <summary>
        /// Centres the row in the inner bounds. Example, no rewards: index 5 has its middle at 5.5
        /// × (height + 10), and Position moves by that value minus the inner centre, (height - 40)
        /// / 2.
        /// </summary>
        private void ScrollIndexIntoView(int index)
        {
            var entryTop = TopPosition(index);
            var entryBottom = BottomPosition(index);
            var entryPos = entryTop + ((entryBottom - entryTop) / 2); // center pos
            var delta = entryPos - _entriesView.InnerBounds.Center.Y;

            _entriesView.Position -= delta;
        }

        /// <summary>
        /// Scrolls as little as needed: it aligns the bottom edge if the row is cut off below,
        /// otherwise the top edge if it is cut off above.
        /// </summary>
        private void ScrollItemIntoView(LeaderboardEntry entryView)
        {
            Rectangle viewBounds = entryView.GetAlignmentBounds(_entriesView);

            float diff = viewBounds.Bottom - _entriesView.InnerBounds.Bottom;

            if (diff > 0)
            {
                _entriesView.Position -= diff; // go down
            }
            else
            {
                diff = _entriesView.InnerBounds.Top - viewBounds.Top;
                if (diff > 0)
                {
                    _entriesView.Position += diff; // go up
                }
            }
        }

        private void CreateNoFriendContainer()
        {
            _noFriendContainer = new ContainerControl();
            // 500 narrower than the view and centred horizontally.
            _noFriendContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width - 500, AnchorBounds.Height);
            _noFriendContainer.X = (AnchorBounds.Width - _noFriendContainer.AnchorBounds.Width) / 2;
            _noFriendContainer.Visible = false;
            AddChild(_noFriendContainer);

            // empty state
            var empty = new BitmapBase(UserInterface.Assets.common.icon_careful);
            empty.Height = 140;
            // Copies the vertical scale set by the height of 140, keeping the icon's proportions.
            empty.ScaleX = empty.ScaleY;
            empty.X = (_noFriendContainer.AnchorBounds.Width - empty.Width) / 2;
            empty.Y = 40;
            _noFriendContainer.AddChild(empty);

            var title = new Textfield();
            title.Width = _noFriendContainer.AnchorBounds.Width;
            title.Height = _menuButtonHeight;
            title.Y = empty.Y + empty.Height;
            title.Align = TextFormatAlign.Center;
            title.VAlign = TextFormatVAlign.Middle;
            title.FontSize = 50;
            title.FontName = "rajdhani_semibold";
            title.TextColor = 0xF0A73A;
            title.AntiSpillType = AntiSpillType.None;
            title.Multiline = false;
            title.Text = "menu.NO_FRIENDS_IN_LEADERBOARD_TITLE".LocString();
            _noFriendContainer.AddChild(title);

            var text = new Textfield();
            text.Width = _noFriendContainer.AnchorBounds.Width;
            text.Height = 130;
            text.Y = title.Y + title.Height;
            text.Align = TextFormatAlign.Center;
            text.VAlign = TextFormatVAlign.Middle;
            text.FontSize = 40;
            text.FontName = "rajdhani_semibold";
            text.TextColor = 0xFFFFFF;
            text.AntiSpillType = AntiSpillType.None;
            text.Multiline = true;
            text.Text = "menu.NO_FRIENDS_IN_LEADERBOARD_DESC".LocString();
            _noFriendContainer.AddChild(text);

            _noFriendBtnsContainer = new ContainerControl();
            _noFriendBtnsContainer.AnchorBounds = new Rectangle(0, 0, _noFriendContainer.AnchorBounds.Width, 100);
            _noFriendBtnsContainer.Y = text.Y + text.Height + 60;
            _noFriendContainer.AddChild(_noFriendBtnsContainer);

            var btnFind = UserInterface.Utilities.MenuUtils.CreateDefaultNineSliceButton(400, 70, "menu.FIND_FRIENDS_BUTTON".LocString(), null);
            btnFind.onClick += () =>
            {
                findFriends?.Invoke();
            };
            _noFriendBtnsContainer.AddChild(btnFind);

            LegalManagerComponent legalManager = GameDll.World.GetGlobalComponent<LegalManagerComponent>();
            // If no legal manager is found, social networks count as forbidden and the Facebook
            // button is left out.
            bool forbidden = legalManager?.IsForbiddenSocialNetworks() ?? true;

            if (!GameUtils.IsRemovingFacebook && !forbidden)
            {
                _connectFBBtn = CreateFbButton(400, 70);
                _connectFBBtn.onClick += () =>
                {
                    connectToFacebook?.Invoke();
                };

                _noFriendBtnsContainer.AddChild(_connectFBBtn);
            }

            // Centres the one or two buttons at the bottom of their 100-high strip, 35 apart;
            // RefreshLeaderboard updates it again when the Facebook button is removed.
            _noFriendBtnsContainerLayout = new HorizontalLayout();
            _noFriendBtnsContainerLayout.HAnchor = HorizontalAnchor.Center;
            _noFriendBtnsContainerLayout.VAnchor = VerticalAnchor.Bottom;
            _noFriendBtnsContainerLayout.HSpacing = 35;
            _noFriendBtnsContainerLayout.Container = _noFriendBtnsContainer;
            _noFriendBtnsContainerLayout.UpdateLayout();
        }

        /// <summary>
        /// The same image, tinted, serves as the disabled and third state. A square of
        /// _menuButtonHeight (80) on the left holds the icon and the label fills the rest.
        /// </summary>
        private FancyButton CreateFbButton(float width, float height)
        {
            // Create background
            var texture = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.btn_small_facebook, width, height, 0, 26, 0, 26);
            var disabledTexture = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.btn_small_facebook, width, height, 0, 26, 0, 26);
            Colorize.Tint(disabledTexture, 0, 20);

            var btn = new FancyButton(width, height, texture, disabledTexture, disabledTexture);

            // Create additional content
            var txt = new Textfield();
            txt.FontName = "rajdhani_semibold";
            txt.TextColor = 0xEAECF6;
            txt.Align = TextFormatAlign.Center;
            txt.VAlign = TextFormatVAlign.Middle;
            txt.FontSize = 45;
            txt.Width = btn.AnchorBounds.Width - _menuButtonHeight;
            txt.Height = btn.AnchorBounds.Height;
            txt.X = _menuButtonHeight;
            txt.AntiSpillType = AntiSpillType.None;
            txt.Text = "menu.CONNECT_TO_FB_HINT".LocString();
            btn.additionalContent.AddChild(txt);

            var icon = new BitmapBase(UserInterface.Assets.friends.icon_facebook2);
            // At a height of 70 the icon is 50 tall, centred vertically and within the 80-wide
            // left square.
            icon.Height = height - 20;
            icon.ScaleX = icon.ScaleY;
            icon.X = (_menuButtonHeight - icon.Width) / 2;
            icon.Y = (height - icon.Height) / 2;
            btn.additionalContent.AddChild(icon);

            return btn;
        }

        /// <summary>
        /// The button is placed in a new container, but the button itself is returned and added to
        /// the menu.
        /// </summary>
        private FancyButton CreateContextualButton(float width, float height, string text, string bg, string icon, FancyButton.OnClick action)
        {
            var container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, width, height);

            var btn = UserInterface.Utilities.MenuUtils.CreateNineSliceButton(width, height, bg, text, 40, 0xEBFFFF, TextFormatAlign.Left, icon, 0, 0, 20, false, true, "", "rajdhani_semibold", 0);
            container.AddChild(btn);
            btn.onClick += action;
            // With children not taking touches, the touch target is the button itself, a
            // FancyButton, so OnCaptureTouchEnd leaves the menu open and the click goes through.
            btn.MouseChildren = false;
            btn.Name = "VisitButton";

            return btn;
        }

        /// <summary>
        /// Closes the menu before notifying the owner; nothing is passed on when visitPlayer is
        /// unset.
        /// </summary>
        private void VisitPlayer(Player player)
        {
            HideContextualMenu();
            visitPlayer?.Invoke(player);
        }

        public delegate void ConnectToFacebook();
        public delegate void FindFriends();
        public delegate void Visit(Player player);
    }
}

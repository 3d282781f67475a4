/*
 * Builds and runs the inbox menu: a dimming blocker over the viewport, a centered window, a
 * scrolling list of message rows on the left, and two interchangeable panes on the right. Messages
 * come from the world's inbox profile, fetched when listeners are registered. A push, an inbox
 * update event or a forced refresh from the detail pane all rebuild the list through Refresh,
 * which ends by calling Select. Init must run before listeners are registered, because
 * registration hooks the window's close button and the blocker. _selectedID is the one value
 * carried between refreshes, so a rebuild keeps showing the same message while it still exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components.PlayerProfile;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Controls;
using UserInterface.Menus.Inbox.Components;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.Inbox
{
    /// <summary>
    /// The inbox: the messages on the left, pinned ones first and then the newest, and the selected
    /// message on the right. Pushed with a message ID, it opens on that message, otherwise on the
    /// first one. Showing a message that can be marked as read marks it.
    /// </summary>
    public class InboxMenu : MenuBase
    {
        /// <summary>
        /// Full-viewport black rectangle at 80% opacity behind the window. Tapping it closes the
        /// menu, the same as the close button.
        /// </summary>
        private RectangleSprite _blocker;
        private TopBarWindow _window;
        private ScrollPane _listPane;
        private ContainerControl _listContent;
        private InboxMessageDetailView _detailView;
        private InboxMessageWithVideoView _videoView;
        /// <summary>
        /// Row pool. It only grows, up to the largest message count seen, and spare rows are hidden
        /// rather than removed.
        /// </summary>
        private readonly List<InboxMessageView> _rows = new List<InboxMessageView>();
        private InboxComponent _inbox;
        /// <summary>
        /// ID of the message to show. 0 means none, and Refresh then falls back to the first listed
        /// message.
        /// </summary>
        private int _selectedID;

        /// <summary>
        /// Width of the list column. The right-hand views start 20 past it.
        /// </summary>
        const float _listWidth = 435f;
        const float _rowSpacing = 10f;

        public InboxMenu()
        {
            IsKeepingBelowVisible = true;
        }

        protected override void Init()
        {
            base.Init();
            Rectangle localViewport = LocalViewport;
            _blocker = new RectangleSprite(localViewport, Color32.Black, Color32.Black, 1f);
            _blocker.Alpha = 0.8f;
            AddChild(_blocker);

            Vector2 size = MenuUtils.GetMenuSize(localViewport);
            _window = new TopBarWindow(size.X, size.Y, "menu.INBOX".LocString(), TopBarWindow.Style.LargeMenu);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            AddChild(_window);

            // The list and both views are sized from the window's content area, so the window has
            // to exist first.
            Rectangle content = _window.content.AnchorBounds;
            CreateList(content.Height);

            // detailX = 435 + 20 = 455. With a content area 1200 wide, each view gets 1200 - 455 =
            // 745.
            float detailX = _listWidth + 20f;
            _detailView = new InboxMessageDetailView(content.Width - detailX, content.Height);
            _detailView.X = detailX;
            // The detail view can ask for a full rebuild of the list and selection.
            _detailView.OnForceRefresh = Refresh;
            _window.content.AddChild(_detailView);

            _videoView = new InboxMessageWithVideoView(content.Width - detailX, content.Height);
            _videoView.X = detailX;
            // Starts hidden. Select toggles the two views so that at most one is visible.
            _videoView.Visible = false;
            _window.content.AddChild(_videoView);
        }

        /// <summary>
        /// The list scrolls vertically inside a masked area as high as the window content.
        /// </summary>
        private void CreateList(float height)
        {
            _listPane = new ScrollPane();
            _window.content.AddChild(_listPane);

            Sprite bounds = new Sprite();
            // Invisible filled rectangle (alpha 0) that gives the pane its bounds: list width by
            // content height.
            bounds.Graphics.BeginFill(0);
            bounds.Graphics.DrawRect(0, 0, _listWidth, height);
            bounds.Graphics.EndFill();
            bounds.Alpha = 0;
            _listPane.AddChild(bounds);
            _listPane.Bounds = bounds;

            _listContent = new ContainerControl();
            _listPane.AddChild(_listContent);
            _listPane.Content = _listContent;
            _listPane.ScrollHorizontally = false;

            Sprite mask = new Sprite();
            mask.Graphics.BeginFill(0);
            // The mask is 12 wider than the list, 447 against 435, so content drawn up to 12 past
            // the list edge is not clipped.
            mask.Graphics.DrawRect(0, 0, _listWidth + 12, height);
            mask.Graphics.EndFill();
            _listPane.AddChild(mask);
            _listPane.Mask = mask;
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            // A boxed int parameter becomes the message to open. Anything else, null included,
            // resets the selection to 0.
            _selectedID = e.Param is int id ? id : 0;
            Refresh();
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            // The inbox profile may be missing. In that case no event is hooked, and Refresh shows
            // an empty list.
            _inbox = Stage.World.GetInboxProfile();
            if (_inbox != null)
            {
                _inbox.OnInboxUpdated += OnInboxUpdated;
            }
            // _window and _blocker are used without a null check, so Init must already have run.
            _window.closeButton.TouchTap += OnClose;
            _blocker.TouchTap += OnClose;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            // Unhooks the instance that was hooked at registration; _inbox is not fetched again
            // here.
            if (_inbox != null)
            {
                _inbox.OnInboxUpdated -= OnInboxUpdated;
            }
            // The check on _window also covers _blocker, since Init creates both.
            if (_window != null)
            {
                _window.closeButton.TouchTap -= OnClose;
                _blocker.TouchTap -= OnClose;
            }
        }

        private void OnInboxUpdated(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Rows are pooled: one per message that has not expired, the rest hidden. The selection
        /// stays on the same message when it is still listed.
        /// </summary>
        private void Refresh()
        {
            // Sorting the bool in descending order puts pinned (true) before unpinned (false), and
            // ThenByDescending sorts each group newest first. Example: pinned received at 1,
            // unpinned at 3 and pinned at 2 are listed as pinned 2, pinned 1, unpinned 3.
            List<InboxMessageInstance> messages = _inbox == null ? new List<InboxMessageInstance>() :
                _inbox.Messages.Where(m => !m.IsExpired).OrderByDescending(m => m.IsPinned).ThenByDescending(m => m.ReceivedDateTime).ToList();

            // A new row is hooked to OnRowTap once, when created, and reused rows keep that
            // handler.
            while (_rows.Count < messages.Count)
            {
                InboxMessageView row = new InboxMessageView();
                row.TouchTap += OnRowTap;
                _listContent.AddChild(row);
                _rows.Add(row);
            }

            float y = 0;
            // Walks every pooled row, so rows beyond the current message count are hidden.
            for (int i = 0; i < _rows.Count; i++)
            {
                InboxMessageView row = _rows[i];
                row.Visible = i < messages.Count;
                if (row.Visible)
                {
                    // Content is only set on visible rows, so a hidden row can still hold an older
                    // message.
                    row.SetContent(messages[i], i);
                    row.Y = y;
                    // Rows stack with a gap of 10. Three rows 100 high sit at 0, 110 and 220, and
                    // y ends at 330, trailing gap included.
                    y += row.AnchorBounds.Height + _rowSpacing;
                }
            }
            // The scroll content becomes 435 wide and as tall as the stacked rows.
            _listContent.AnchorBounds = new Rectangle(0, 0, _listWidth, y);

            // With an empty list both lookups give null, and Select hides both views.
            Select(messages.FirstOrDefault(m => m.ID == _selectedID) ?? messages.FirstOrDefault());
        }

        private void OnRowTap(object sender, TouchEventArgs touchEvent)
        {
            InboxMessageView row = touchEvent.CurrentTarget as InboxMessageView;
            // Only rows holding a message react. CurrentTarget is the row whose handler fired.
            if (row?.Data != null)
            {
                Select(row.Data);
            }
        }

        /// <summary>
        /// A message with a video and no gifts shows in the video view, any other in the detail
        /// view. With no message both stay hidden.
        /// </summary>
        private void Select(InboxMessageInstance message)
        {
            _selectedID = message?.ID ?? 0;
            foreach (InboxMessageView row in _rows)
            {
                // The Visible test keeps a hidden row that still holds this message from showing
                // as selected.
                row.Selected = row.Visible && row.Data == message;
            }

            // A video counts only when the string is non-empty and the message has no gifts. A
            // message with both a video and gifts goes to the detail view.
            bool hasVideo = message != null && !string.IsNullOrEmpty(message.Video) && !message.HasGifts;
            _detailView.Visible = message != null && !hasVideo;
            _videoView.Visible = hasVideo;
            if (message == null)
            {
                return;
            }

            if (hasVideo)
            {
                _videoView.SetContent(message);
            }
            else
            {
                _detailView.SetContent(message);
            }

            // Marking runs without being awaited, so Select returns before the inbox changes. If
            // the inbox then raises OnInboxUpdated, Refresh selects this message again through
            // _selectedID.
            if (message.CanBeMarkAsRead && _inbox != null)
            {
                MoreAsync.FireAndForgetTask(_inbox.MarkMessageAsRead(message.ID));
            }
        }

        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            // The close button and the blocker both end here.
            MenuStack.Pop();
        }
    }
}

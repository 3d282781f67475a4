/*
 * Shows the player's received friend requests as a scrolling grid of FriendView cells, or an
 * empty-state panel when there are none. The constructor builds the list, a bottom gradient
 * overlay and the empty-state panel. RefreshRequests stores the request list and sets the item
 * count. The list then fills each cell on demand through OnRequestData. A cell's answer is passed
 * out through answerRequest, and the empty-state button raises findFriends.
 */
using Game;
using Game.Components.PlayerProfile;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using EngineOnline.OnlinePlatform;

using Game.Social;
using Game.Utils;


using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Social
{
    internal class FriendRequestsView : Control
    {
        /// <summary>
        /// Receives the request and the chosen operation when a cell answers. If nothing is
        /// assigned, the answer is dropped.
        /// </summary>
        public delegate void Answer(SocialRequestObject request, SocialApi.RequestOperation op);

        public Answer answerRequest;

        public delegate void FindFriends();

        /// <summary>
        /// Raised by the empty-state button.
        /// </summary>
        public FindFriends findFriends;

        /// <summary>
        /// Set only by RefreshRequests and kept by reference. A list item index is used directly as
        /// an index into it.
        /// </summary>
        private List<PlayerRequest> _receivedRequests;
        private ScrollingList _requestsView;

        private ContainerControl _noRequests;

        private const int _columns = 2;
        private const float _hMargins = 25f;
        private const float _vMargins = 25f;

        private const float _friendsSpacing = 30f;

        public FriendRequestsView(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            // This is a static width, so it applies to every FriendView. It has to be set before
            // the grid below reads it for its cell width.
            FriendView.width = 365;
            GridLayout view = new GridLayout()
            {
                Orientation = GridLayout.GridLayoutOrientation.Horizontal,
                CellWidth = FriendView.width,
                CellHeight = FriendView.height,
                VSpacing = _friendsSpacing,
                HSpacing = _friendsSpacing,
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Middle
            };

            // Inner bounds lose one margin on each side, e.g. a width of 1000 leaves 950. The list
            // is then offset by the same margin.
            Rectangle rect = new Rectangle(0, 0, width - _hMargins * 2, height - _vMargins * 2);
            // The scroll region reaches one cell height above and one below the visible area.
            Rectangle scrollRect = new Rectangle(0, -FriendView.height, width, height + FriendView.height * 2);
            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, width, height), Color32.Black, Color32.Black, 1f);
            // The mask takes no mouse input, so clicks reach the cells beneath it.
            mask.MouseChildren = mask.MouseEnabled = false;
            _requestsView = new ScrollingList(typeof(FriendView))
            {
                Layout = view,
                InnerBounds = rect,
                OuterBounds = scrollRect,
                Mask = mask
            };
            _requestsView.X = _hMargins;
            _requestsView.Y = _vMargins;
            _requestsView.AddChild(mask);
            _requestsView.ItemData += OnRequestData;
            AddChild(_requestsView);

            BitmapBase containerLayer = new BitmapBase(Assets.common.bottom_gradient);
            Colorize.Tint(containerLayer, 0x04161d, 100);
            containerLayer.Alpha = 0.7f;
            containerLayer.Width = width;
            containerLayer.Height = 100;
            // The 100-high gradient starts at height - 98, so it hangs 2 units past the bottom
            // edge.
            containerLayer.Y = height - 98;
            containerLayer.MouseChildren = containerLayer.MouseEnabled = false;
            AddChild(containerLayer);

            CreateNoRequestsView(width, height);
        }

        public void RefreshRequests(List<PlayerRequest> friendRequests)
        {
            _receivedRequests = friendRequests;
            // Setting the count lets the list request data for each visible index through
            // OnRequestData.
            _requestsView.ItemCount = _receivedRequests.Count;

            // The empty-state panel shows only when the count is zero. The list stays in place
            // underneath it.
            _noRequests.Visible = _receivedRequests.Count == 0;
        }

        private void AnswerFriendRequest(SocialRequestObject request, SocialApi.RequestOperation op)
        {
            answerRequest?.Invoke(request, op);
        }

        private void OnRequestData(object sender, ListViewItemEventArgs e)
        {
            // e.ItemIndex indexes the list stored by RefreshRequests.
            var playerRequest = _receivedRequests[e.ItemIndex];
            PlayerProfileComponent playerProfile = GameDll.World.GetPlayerProfile();

            FriendView fv = e.DisplayItem as FriendView;
            // The profile decides whether this request counts as new, keyed on the sender's FedId.
            // The cell's answer is routed back through AnswerFriendRequest.
            fv.SetReceivedRequestContent(playerRequest, playerProfile.IsNewFriendRequest(playerRequest.info.FedId), AnswerFriendRequest);
        }

        private void CreateNoRequestsView(float width, float height)
        {
            _noRequests = new ContainerControl();
            _noRequests.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(_noRequests);

            BitmapBase icon = new BitmapBase(Assets.friends.icon_careful_facebook);
            icon.Height = 175f;
            // Copying the vertical scale into the horizontal one keeps the icon's proportions
            // after its height is forced to 175.
            icon.ScaleX = icon.ScaleY;
            _noRequests.AddChild(icon);

            Textfield text = new Textfield();
            text.FontName = "rajdhani_semibold";
            text.Align = TextFormatAlign.Center;
            text.VAlign = TextFormatVAlign.Bottom;
            text.FontSize = 45;
            text.Filters = TextColors.BlueShadow;
            text.TextColor = 0xA3EBFB;
            text.Width = width;
            text.Height = 150;
            text.AntiSpillType = AntiSpillType.None;
            text.Text = "menu.NO_PENDING_FRIEND_REQUESTS".LocString();
            _noRequests.AddChild(text);

            Textfield textDesc = new Textfield();
            textDesc.FontName = "rajdhani_semibold";
            textDesc.TextColor = 0xffffff;
            textDesc.Align = TextFormatAlign.Center;
            textDesc.VAlign = TextFormatVAlign.Top;
            textDesc.FontSize = 45;
            textDesc.Width = width;
            textDesc.Height = 80;
            textDesc.AntiSpillType = AntiSpillType.None;
            textDesc.Text = "menu.NO_PENDING_FRIEND_REQUESTS_DESC".LocString();
            _noRequests.AddChild(textDesc);

            var findFriendsButton = MenuUtils.CreateNineSliceButton(400, 80, "Menus/assets/png/" + Assets.common.btn_generique_green,
                "menu.GOTO_FIND_FRIENDS_TAB".LocString());
            findFriendsButton.MouseChildren = false;
            findFriendsButton.Name = "FindFriendsButton";
            // The lambda reads findFriends at click time, so a handler assigned after construction
            // is still called.
            findFriendsButton.onClick += () => { findFriends?.Invoke(); };
            _noRequests.AddChild(findFriendsButton);

            VerticalLayout layout = new VerticalLayout();
            layout.HAnchor = HorizontalAnchor.Center;
            layout.VAnchor = VerticalAnchor.Middle;
            layout.VSpacing = 10f;
            layout.Container = _noRequests;

            // Stacks the panel's children in the order they were added: icon, title, description,
            // then button. They are centred with 10 units between them, and the layout runs once
            // here.
            layout.UpdateLayout();
        }
    }
}

/*
 * Shows a scrolling list of clan invitations followed by clan join requests. SetContent stores the
 * social component and menu, subscribes to its clan-request refresh event and starts an
 * asynchronous fetch. RefreshInvitations loads invitations, then requests, and sets the list's
 * item count to their sum. The list then asks OnRequestData to fill each row, and row actions
 * trigger another fetch. Dispose removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Social;
using UserInterface.Utilities;
using UserInterface.Assets;
using UserInterface.Controls;
using Ixtarex.Util;
using Game.Utils;
using Ixtarex.Engine;

namespace UserInterface.Menus.Social
{
    class ClanInboxView : Control
    {
        /// <summary>
        /// Vertical margin: it sets the list's Y offset and is taken twice from the inner height.
        /// </summary>
        private const float _vMargins = 25;
        /// <summary>
        /// Horizontal margin: it and 4 extra pixels set the list's X offset. Twice the margin plus
        /// 4 is taken from the inner width, so a width of 400 gives 400 - 70 - 4 = 326.
        /// </summary>
        private const float _hMargins = 35;

        private const float _clansSpacing = 30;

        private const float _headerHeight = 0;

        private ScrollingList _invitesView;

        private GameSocialComponent _social;
        private ClansMenu _menu;
        /// <summary>
        /// Both lists stay null until the first refresh finishes. Rows are only requested once
        /// ItemCount is set from them.
        /// </summary>
        private IReadOnlyList<SocialRequestObject> _invites;
        private IReadOnlyList<SocialRequestObject> _requests;
        public ClanInboxView(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            NineSliceSprite panel = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, width, height);
            Colorize.Tint(panel, 0x04161D, 100);
            AddChild(panel);

            // The gradient sits along the bottom edge. With a height of 600 it spans Y 502 to 602,
            // 2 pixels past the panel.
            BitmapBase topGradient = new BitmapBase(Assets.common.bottom_gradient);
            Colorize.Tint(topGradient, 0x04161D, 100);
            topGradient.Alpha = 0.7f;
            topGradient.Width = width;
            topGradient.Height = 100;
            topGradient.Y = height - 98;
            topGradient.MouseEnabled = topGradient.MouseChildren = false;
            AddChild(topGradient);

            GridLayout gridLayout = new GridLayout()
            {
                Orientation = GridLayout.GridLayoutOrientation.Horizontal,
                CellWidth = ClanView.width,
                CellHeight = ClanView.height,
                VSpacing = _clansSpacing,
                HSpacing = _clansSpacing,
                HAnchor = HorizontalAnchor.Right,
                VAnchor = VerticalAnchor.Top
            };

            Rectangle iRect = new Rectangle(0, 0, width - _hMargins * 2 - 4, height - _vMargins * 2 - _headerHeight);
            // The outer bounds reach one cell height above and one below the visible area. With a
            // height of 500 and cells 100 high, they run from Y -100 with a height of 700.
            Rectangle oRect = new Rectangle(0, -ClanView.height, width, height - _headerHeight + ClanView.height*2);

            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, width, height - _headerHeight), Color32.Black, Color32.Black);
            mask.Name = "List Mask";
            mask.MouseChildren = mask.MouseEnabled = false;
            _invitesView = new ScrollingList(typeof(ClanRequestView))
            {
                Name = "Invites View",
                X = _hMargins + 4,
                Y = _vMargins,
                Layout = gridLayout,
                InnerBounds = iRect,
                OuterBounds = oRect,
                Mask = mask
            };
            // The mask is set as the list's Mask and also added as its child.
            _invitesView.AddChild(mask);

            _invitesView.ItemData += OnRequestData;
            AddChild(_invitesView);
        }

        public override void Dispose()
        {
            // _social is null if SetContent was never called, so there is no handler to remove.
            if (_social != null)
            {
                _social.OnClanRequestsRefreshed -= OnRefresh;
            }
            _social = null;
            _menu = null;

            base.Dispose();
        }

        public void SetContent(GameSocialComponent socialCmp, ClansMenu menu)
        {
            _social = socialCmp;
            _menu = menu;

            if (_social != null)
            {
                // The handler is removed before it is added, so calling SetContent again with the
                // same component leaves one subscription.
                _social.OnClanRequestsRefreshed -= OnRefresh;
                _social.OnClanRequestsRefreshed += OnRefresh;
                RefreshInvitations().FireAndForgetTask();
            }
        }

        /// <summary>
        /// Invitations take the first indices and requests follow. With 2 invites and 3 requests,
        /// index 3 becomes 3 - 2 = 1 and shows _requests[1] with the invite flag false. An index
        /// past both lists leaves the row unchanged.
        /// </summary>
        private void OnRequestData(object sender, ListViewItemEventArgs e)
        {
            int index = e.ItemIndex;
            ClanRequestView view = e.DisplayItem as ClanRequestView;
            bool inClan = _social.PlayerClan != null;

            if (index < _invites.Count)
            {
                SocialRequestObject invite = _invites[index];
                view.SetContent(invite, true, inClan, OnAction);
            }
            else
            {
                index -= _invites.Count;

                if (index < _requests.Count)
                {
                    SocialRequestObject req = _requests[index];
                    view.SetContent(req, false, inClan, OnAction);
                }
            }
        }
        private void OnRefresh()
        {
            RefreshInvitations().FireAndForgetTask();
        }
        private async Task RefreshInvitations()
        {
            // The awaits run one after the other. ItemCount is updated only after both lists are
            // replaced, so rows are mapped against a consistent pair.
            _invites = (await _social.GetClanInvitationsAsync()).Result;
            _requests = (await _social.GetClanRequestsAsync()).Result;
            _invitesView.ItemCount = _invites.Count + _requests.Count;
        }

        void OnAction(SocialRequestObject request, ClanRequestView.EAction action)
        {
            DoAction(request, action).FireAndForgetTask();
        }

        /// <summary>
        /// The request and action arguments are not used here; the method only fetches again.
        /// </summary>
        private async Task DoAction(SocialRequestObject request, ClanRequestView.EAction action)
        {
            await RefreshInvitations();
        }
    }
}

/*
 * Shows the player's friends as a scrolling two-column grid of tiles and turns taps on them into
 * callbacks for the owning menu. The ScrollingList asks OnFriendData (or OnFriendDataForClans
 * after switching modes) to fill each tile by index, so the item count set in UpdateListView must
 * match that index layout. Tapping a friend tile builds a contextual menu beside it, placed under
 * a separate anchor container and flipped if it would run off screen. Each menu button hides the
 * menu before raising its public callback, and a touch ending anywhere else closes it through a
 * stage-level capture hook.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EngineOnline.Engine;
using Game;
using Game.Components.PlayerProfile;
using Game.Social;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Tutorial;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Social
{
    internal class MyFriendsListView : Control
    {
        /// <summary>
        /// Callback types raised with the chosen friend; the owner assigns the public fields below,
        /// and a field left null means the action does nothing.
        /// </summary>
        public delegate void Visit(Player friend);
        public delegate void Invite(Player friend);
        public delegate void Hide(Player friend);
        public delegate void Unhide(Player friend);
        public delegate void Delete(Player friend);
        public delegate void ConnectToFacebook();
        public Visit visitFriend;
        public Invite inviteFriend;
        public Invite inviteToClan;
        public Hide hideFriend;
        public Unhide unhideFriend;
        public Delete deleteFriend;
        public ConnectToFacebook connectToFacebook;
        /// <summary>
        /// Backing data for the tiles; replaced wholesale by RefreshFriends and read by index when
        /// the list asks for tile content.
        /// </summary>
        private List<Player> _friends = new List<Player>();
        private ScrollingList _friendsView;
        private MenuInteractions _interactions;
        /// <summary>
        /// Container that receives the contextual menu; it sits outside the scrolling list, so the
        /// menu is not clipped by the list mask.
        /// </summary>
        private ContainerControl _contextualMenuAnchor;
        private ContainerControl _contextualMenu;
        /// <summary>
        /// Tile the open menu belongs to; null whenever no menu is shown, and
        /// UpdateContextualMenuPos reads it to place the menu.
        /// </summary>
        private FriendView _selectedFriend;
        private Action _findFriend;
        private bool _connectedToFb;
        private bool _showFacebookHints;
        private bool _showAiFriendTutorial;
        private const int _columns = 2;
        private const float _hMargins = 75f;
        private const float _vMargins = 25f;
        private const float _friendsVSpacing = 15f;
        /// <summary>
        /// Negative horizontal spacing pulls the two columns closer together than the cell width
        /// alone would.
        /// </summary>
        private const float _friendsHSpacing = -50f;
        private const float _menuMargins = 20f;
        private const float _menuButtonSpacing = 20f;
        private const float _menuButtonWidth = 405f;
        private const float _menuButtonHeight = 80f;

        public MyFriendsListView(float width, float height, bool showFacebookHints, bool showAiFriendTutorial, ContainerControl contextualMenuAnchor, MenuInteractions interactions, Action onFindFriend = null)
        {
            _findFriend = onFindFriend;
            _showFacebookHints = showFacebookHints;
            _showAiFriendTutorial = showAiFriendTutorial;
            _contextualMenuAnchor = contextualMenuAnchor;
            _interactions = interactions;
            base.AnchorBounds = new Rectangle(0f, 0f, width, height);
            // Sets the shared tile width before the list is built, so every FriendView it creates
            // uses 365.
            FriendView.width = 365f;
            GridLayout gridLayout = new GridLayout();
            gridLayout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            gridLayout.CellWidth = 0.16f;
            gridLayout.CellHeight = 0.5f;
            gridLayout.VSpacing = _friendsVSpacing;
            gridLayout.HSpacing = _friendsHSpacing;
            gridLayout.HAnchor = HorizontalAnchor.Left;
            gridLayout.VAnchor = VerticalAnchor.Top;
            // Inner bounds subtract both margins on each side: for width 1000 and height 600 they
            // are 850 by 550.
            Rectangle innerBounds = new Rectangle(0f, 0f, width - 150f, height - 50f);
            // Outer bounds reach one tile height above and below the visible area, so tiles just
            // outside the view stay laid out while scrolling.
            Rectangle outerBounds = new Rectangle(0f, (0f - FriendView.height), width - 75f, height + FriendView.height * 2f);
            RectangleSprite mask = new RectangleSprite(new Rectangle(0f, 0f, width, height));
            mask.MouseEnabled = mask.MouseChildren = false;
            // The list creates FriendView items itself and asks for their content through
            // ItemData, so tiles are only filled when the list requests them.
            _friendsView = new ScrollingList(typeof(FriendView))
            {
                Layout = gridLayout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };
            _friendsView.X = _hMargins;
            _friendsView.Y = _vMargins;
            _friendsView.AddChild(mask);
            _friendsView.ItemData += OnFriendData;
            _friendsView.TouchMove += OnFriendsTouchMove;
            _friendsView.TouchTap += OnFriendsTouchTap;
            AddChild(_friendsView);
            // Tinted strip at the bottom edge; it ends 2 units past the bottom and ignores the
            // mouse so taps still reach the list under it.
            BitmapBase gradient = new BitmapBase(Assets.common.bottom_gradient);
            Colorize.Tint(gradient, 267805u);
            gradient.Alpha = 0.7f;
            gradient.Width = width;
            gradient.Height = 100f;
            gradient.Y = height - 98f;
            gradient.MouseEnabled = gradient.MouseChildren = false;
            AddChild(gradient);
            _contextualMenu = new ContainerControl();
            if (_showAiFriendTutorial)
            {
                // Exposes the menu container to the tutorial flow only when the AI friend tutorial
                // is on; OnRemoved clears this registration.
                _interactions?.RegisterControl(MenusTypes.EMCParentMenu5, _contextualMenu);
            }
            // The stage hook is added and removed with stage membership, because Stage is only
            // reachable while the control is on it.
            base.AddedToStage += OnAdded;
            base.RemovedFromStage += OnRemoved;
        }

        private void OnAdded(object sender, EventArgs e)
        {
            base.Stage.CaptureTouchEnd += OnCaptureTouchEnd;
        }

        /// <summary>
        /// Tears down everything the control set up: the stage hook, any open menu and both
        /// tutorial registrations. After this the menu container is gone, so HideContextualMenu
        /// relies on its null checks.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            base.Stage.CaptureTouchEnd -= OnCaptureTouchEnd;
            HideContextualMenu();
            _contextualMenu = null;
            _interactions?.ClearRegisteredControl(MenusTypes.AiParentMenu3);
            _interactions?.ClearRegisteredControl(MenusTypes.EMCParentMenu5);
            _interactions = null;
        }

        public void UpdateListView(bool connected)
        {
            _connectedToFb = connected;
            UpdateListView();
        }

        /// <summary>
        /// Item layout is invite tile at index 0, then one tile per friend, then the connect hint
        /// last when hints are on and the account is not connected. With 3 friends and the hint
        /// shown the count is 5: 0 invite, 1 to 3 friends, 4 hint.
        /// </summary>
        public void UpdateListView()
        {
            int itemCount = _friends.Count + 1; //the invite
            if (_showFacebookHints && !_connectedToFb)
            {
                itemCount++; // the hint 
            }
            _friendsView.ItemCount = itemCount;
        }

        /// <summary>
        /// Switches the list to clan mode, in which there is no invite or hint tile and item
        /// indices map straight onto _friends. The handler swap means later refreshes are filled by
        /// OnFriendDataForClans.
        /// </summary>
        public void UpdateListViewForClans()
        {
            _friendsView.Clear();
            int itemCount = _friends.Count; 
            
            _friendsView.ItemData -= OnFriendData;
            _friendsView.ItemData += OnFriendDataForClans;

            _friendsView.ItemCount = itemCount;
        }

        /// <summary>
        /// Only stores the new list; the tiles are not refilled until UpdateListView sets the item
        /// count again.
        /// </summary>
        public void RefreshFriends(List<Player> friends)
        {
            _friends = friends;
            HideContextualMenu();
        }

        private void OnCaptureTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // Closes the menu unless the touch ended on a tile holding a friend or on a button, so
            // tapping a menu button or another friend is handled by its own code first.
            if ((!(touchEvent.Target is FriendView) || (touchEvent.Target as FriendView).friend == null) && !(touchEvent.Target is FancyButton))
            {
                HideContextualMenu();
            }
        }

        private void OnFriendsTouchTap(object sender, TouchEventArgs touchEvent)
        {
            // A friend tile that is neither the hint nor the find-friend tile opens the menu; the
            // hint tile starts the connect flow; the find-friend tile calls the optional finder
            // callback.
            if (touchEvent.Target is FriendView && (touchEvent.Target as FriendView).friend != null && !(touchEvent.Target as FriendView).isHint && !(touchEvent.Target as FriendView).isfindFriend)
            {
                ShowContextualMenu(touchEvent.Target as FriendView, touchEvent.StagePos);
            }
            else if (touchEvent.Target is FriendView && (touchEvent.Target as FriendView).isHint && !(touchEvent.Target as FriendView).isfindFriend)
            {
                OnConnectToFacebook();
            }
            else if (touchEvent.Target is FriendView && (touchEvent.Target as FriendView).isfindFriend)
            {
                _findFriend?.Invoke();
            }
        }

        /// <summary>
        /// Dragging the list moves the tiles away from the menu, so it is closed rather than
        /// repositioned.
        /// </summary>
        private void OnFriendsTouchMove(object sender, TouchEventArgs touchEvent)
        {
            HideContextualMenu();
        }

        private void OnFriendData(object sender, ListViewItemEventArgs e)
        {
            int hintIndex = -1;
            int inviteIndex = -1;

            if (_showFacebookHints && !_connectedToFb)
            {
                // The hint goes after the invite tile and all friends, matching the count added
                // last in UpdateListView.
                hintIndex = _friends.Count + 1;
            }

            inviteIndex = 0;

            FriendView friendView = e.DisplayItem as FriendView;
            // Odd-indexed tiles are offset 75 to the right and even ones reset to 0; both branches
            // set X so a tile filled again for another index loses any earlier offset.
            if (e.ItemIndex % 2 == 1)
            {
                friendView.AnchorBounds = new Rectangle(75f, 0f, friendView.AnchorBounds.Width, friendView.AnchorBounds.Height);
            }
            else
            {
                friendView.AnchorBounds = new Rectangle(0f, 0f, friendView.AnchorBounds.Width, friendView.AnchorBounds.Height);
            }

            if (e.ItemIndex != hintIndex && e.ItemIndex != inviteIndex)
            {
                // Friends start at index 1 because the invite tile holds 0, so item 2 shows
                // _friends[1].
                int friendIndex = e.ItemIndex;
                if (inviteIndex != -1 && e.ItemIndex != 0)
                    friendIndex--;
                Player friend = null;
                if (_friends.Count != 0)
                {
                    if (_friends.Count > friendIndex)
                    {
                        friend = _friends[friendIndex];
                    }
                    else
                    {
                        friend = _friends[0];
                    }
                }
                var profile = Game.GameDll.World.GetPlayerProfile();
                FriendView friendTile = e.DisplayItem as FriendView;
                if (friend != null)
                {
                    friendTile.SetMyFriendContent(friend, profile.IsNewFriend(friend.info.FedId), profile.IsHiddenFriend(friend.info.FedId));
                }
                // The tile's AI flag is read after its content is set, so a tile showing an AI
                // friend is registered for the tutorial.
                if (friendTile.isAi && _showAiFriendTutorial)
                {
                    _interactions?.RegisterControl(MenusTypes.AiParentMenu3, friendTile);
                }
            }
            else if (e.ItemIndex == hintIndex)
            {
                FriendView hintTile = e.DisplayItem as FriendView;
                hintTile.SetHintContent("menu.CONNECT_TO_FB_HINT_DESC".LocString(), OnConnectToFacebook);
            }
            else if (e.ItemIndex == inviteIndex)
            {
                FriendView inviteTile = e.DisplayItem as FriendView;
                inviteTile.SetInviteContent();
            }
        }

        /// <summary>
        /// Same tile filling as OnFriendData without the invite and hint slots: item index n shows
        /// _friends[n].
        /// </summary>
        private void OnFriendDataForClans(object sender, ListViewItemEventArgs e)
        {
            FriendView friendView = e.DisplayItem as FriendView;
            if (e.ItemIndex % 2 == 1)
            {
                friendView.AnchorBounds = new Rectangle(75f, 0f, friendView.AnchorBounds.Width, friendView.AnchorBounds.Height);
            }
            else
            {
                friendView.AnchorBounds = new Rectangle(0f, 0f, friendView.AnchorBounds.Width, friendView.AnchorBounds.Height);
            }

            int friendIndex = e.ItemIndex;
            Player friend = null;
            if (_friends.Count != 0)
            {
                if (_friends.Count > friendIndex)
                {
                    friend = _friends[friendIndex];
                }
                else
                {
                    friend = _friends[0];
                }
            }
            var profile = Game.GameDll.World.GetPlayerProfile();
            FriendView friendTile = e.DisplayItem as FriendView;
            if (friend != null)
            {
                friendTile.SetMyFriendContent(friend, profile.IsNewFriend(friend.info.FedId), profile.IsHiddenFriend(friend.info.FedId));
            }
            if (friendTile.isAi && _showAiFriendTutorial)
            {
                _interactions?.RegisterControl(MenusTypes.AiParentMenu3, friendTile);
            }
        }

        /// <summary>
        /// Safe to call with no menu open; besides emptying and detaching the menu it switches off
        /// per-frame advancing for this control.
        /// </summary>
        public void HideContextualMenu()
        {
            _selectedFriend = null;
            _contextualMenuAnchor?.RemoveChild(_contextualMenu);
            _contextualMenu?.RemoveAllChildren();
            base.NeedsAdvance = false;
        }

        /// <summary>
        /// Keeps the button disabled until the task finishes, then enables it only if the task
        /// returned true.
        /// </summary>
        private async Task SetInteractableWhen(FancyButton button, Task<bool> t)
        {
            button.interactable = false;
            button.interactable = await t;
        }

        /// <summary>
        /// Order matters: the previous menu is cleared first, the tile is scrolled into view before
        /// placement, and both children are named and added before UpdateContextualMenuPos, which
        /// looks them up by name to flip the layout.
        /// </summary>
        private void ShowContextualMenu(FriendView friendView, Vector2 stagePos)
        {
            HideContextualMenu();
            _selectedFriend = friendView;
            ScrollItemIntoView(friendView);
            BitmapBase bitmapBase = new BitmapBase(Assets.common.tooltip_marker);
            bitmapBase.Name = "arrow";
            // Menu panel 445 wide with 20 spacing and margins; buttons are added top to bottom in
            // the order the AddItem calls run.
            ContextualMenu contextualMenu = new ContextualMenu(445f, _menuButtonSpacing, _menuMargins, "Menus/assets/png/" + Assets.common.panel_bg_round);
            contextualMenu.Name = "menu";
            FancyButton visitButton = CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.VISIT_FRIEND".LocString(), "Menus/assets/png/" + Assets.common.btn_generique_blue, delegate
            {
                VisitFriend(friendView.friend);
            });
            visitButton.MouseChildren = false;
            visitButton.Name = "VisitButton";
            contextualMenu.AddItem(visitButton);

            // AI friends only get Visit. Friends whose credential is not the Ixtarex type can be
            // removed. Ixtarex-credential friends get an in-game invite instead.
            if (!friendView.isAi)
            {
                if (friendView.friend.connection.Credential.CredentialType != EngineOnline.OnlinePlatform.CredentialType.fed_id)
                {
                    FancyButton removeButton = CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.REMOVE_FRIEND".LocString(), "Menus/assets/png/" + Assets.common.btn_generique_red, delegate
                    {
                        DeleteFriend(friendView.friend);
                    });
                    removeButton.MouseChildren = false;
                    removeButton.Name = "RemoveButton";
                    contextualMenu.AddItem(removeButton);
                }
                else
                {
                    FancyButton inviteButton = CreateContextualButton(_menuButtonWidth, _menuButtonHeight, "menu.INVITE_FRIEND_IN_GAME".LocString(), "Menus/assets/png/" + Assets.common.btn_generique_blue, delegate
                    {
                        InviteFriend(friendView.friend);
                    });
                    inviteButton.MouseChildren = false;
                    inviteButton.Name = "InviteFriendInGameButton";
                    contextualMenu.AddItem(inviteButton);
                }
            }

            // The wrapper is as wide as arrow plus panel, with the panel to the right of the arrow
            // and the arrow vertically centred on the panel.
            _contextualMenu.AnchorBounds = new Rectangle(0f, 0f, bitmapBase.Width + contextualMenu.AnchorBounds.Width, contextualMenu.AnchorBounds.Height);
            _contextualMenu.RemoveAllChildren();
            _contextualMenu.AddChild(contextualMenu);
            _contextualMenu.AddChild(bitmapBase);
            contextualMenu.X = bitmapBase.Width;
            bitmapBase.Y = contextualMenu.AnchorBounds.Height * 0.5f - bitmapBase.Height * 0.5f;
            UpdateContextualMenuPos();
            _contextualMenuAnchor.AddChild(_contextualMenu);
        }

        /// <summary>
        /// Converts the tile's position from its parent to stage space and then into the anchor's
        /// space, places the menu's left edge at the tile's horizontal centre and centres it
        /// vertically on the tile. If the right edge passes the anchor's viewport, the panel moves
        /// to the left, the arrow is mirrored and the wrapper's right edge is put at the tile
        /// centre. For a tile at X 500 and 365 wide, the menu starts at 682.5; with a 465-wide
        /// wrapper and a viewport ending at 1000 it overflows, so X becomes 217.5.
        /// </summary>
        private void UpdateContextualMenuPos()
        {
            Vector2 tilePos = _selectedFriend.Parent.LocalToGlobal(new Vector2(_selectedFriend.X, _selectedFriend.Y));
            tilePos = _contextualMenuAnchor.GlobalToLocal(tilePos);
            _contextualMenu.X = tilePos.X + _selectedFriend.AnchorBounds.Width * 0.5f;
            _contextualMenu.Y = tilePos.Y + _selectedFriend.AnchorBounds.Height * 0.5f - _contextualMenu.AnchorBounds.Height * 0.5f;
            Rectangle localViewport = _contextualMenuAnchor.LocalViewport;
            if (_contextualMenu.X + _contextualMenu.AnchorBounds.Width > localViewport.X + localViewport.Width)
            {
                ContextualMenu contextualMenu = _contextualMenu.GetChildByName("menu") as ContextualMenu;
                DisplayObject childByName = _contextualMenu.GetChildByName("arrow");
                contextualMenu.X = 0f;
                childByName.ScaleX = -1f;
                // With ScaleX of -1 the arrow draws leftwards from its X, so X is set to the panel
                // width plus the arrow width to make it sit just right of the panel, pointing
                // right.
                childByName.X = contextualMenu.AnchorBounds.Width + childByName.Width;
                _contextualMenu.X = tilePos.X + _selectedFriend.AnchorBounds.Width * 0.5f - _contextualMenu.AnchorBounds.Width;
            }
        }

        /// <summary>
        /// Measures the tile in list coordinates and shifts the scroll position by whichever edge
        /// pokes out of the inner bounds. A bottom of 600 against an inner bottom of 550 lowers
        /// Position by 50; the top is only checked when the bottom fits.
        /// </summary>
        private void ScrollItemIntoView(FriendView friendView)
        {
            Rectangle alignmentBounds = friendView.GetAlignmentBounds(_friendsView);
            float bottomOverflow = alignmentBounds.Bottom - _friendsView.InnerBounds.Bottom;
            float topOverflow;
            if (bottomOverflow > 0f)
            {
                _friendsView.Position -= bottomOverflow;
            }
            else
            {
                topOverflow = _friendsView.InnerBounds.Top - alignmentBounds.Top;
                if (topOverflow > 0f)
                {
                    _friendsView.Position += topOverflow;
                }
            }
        }

        /// <summary>
        /// Builds a nine-slice button of the given size, font size 40 and centred text inside a
        /// container of the same size, wires the click action and returns the button itself, not
        /// the container.
        /// </summary>
        private FancyButton CreateContextualButton(float width, float height, string text, string bg, FancyButton.OnClick action)
        {
            ContainerControl containerControl = new ContainerControl();
            containerControl.AnchorBounds = new Rectangle(0f, 0f, width, height);
            FancyButton fancyButton = MenuUtils.CreateNineSliceButton(width, height, bg, text, 40, 15466495u, TextFormatAlign.Center);
            containerControl.AddChild(fancyButton);
            fancyButton.onClick += action;
            return fancyButton;
        }

        /// <summary>
        /// Each action below first closes the menu, so the selection is cleared before the owner
        /// reacts, then invokes its callback only if one is assigned.
        /// </summary>
        private void OnConnectToFacebook()
        {
            HideContextualMenu();
            connectToFacebook?.Invoke();
        }

        private void DeleteFriend(Player friend)
        {
            HideContextualMenu();
            deleteFriend?.Invoke(friend);
        }

        private void InviteFriend(Player friend)
        {
            HideContextualMenu();
            inviteFriend?.Invoke(friend);
        }

        private void InviteToClan(Player friend)
        {
            HideContextualMenu();
            inviteToClan?.Invoke(friend);
        }

        private void VisitFriend(Player friend)
        {
            HideContextualMenu();
            visitFriend?.Invoke(friend);
        }

        private void HideFriend(Player friend)
        {
            HideContextualMenu();
            hideFriend?.Invoke(friend);
        }

        private void UnhideFriend(Player friend)
        {
            HideContextualMenu();
            unhideFriend?.Invoke(friend);
        }
    }
}

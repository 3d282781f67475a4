/*
 * Builds and runs the Friends menu: a tabbed window with the player's friends, received friend
 * requests and a friend search, backed by the user's GameSocialComponent and the player profile
 * bridge. Init builds the widgets, and OnAdded then subscribes to social events and starts an
 * asynchronous friends refresh. Each user action shows the shared spinner and calls the social
 * component. Its OnFriendsRefreshed, OnError or OnFriendFound event later hides the spinner and
 * redraws the views or opens a prompt or popup. New-friend and new-request badges sit on the first
 * two tab buttons and are cleared, and marked as seen in the profile, whenever their tab is the
 * one showing.
 */
using EngineOnline.Engine;
using Game.Components.PlayerProfile;
using Game.Social;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Animations;
using UserInterface.Controls;
using UserInterface.Popups.Params;
using UserInterface.Prompts;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.Social
{
    class FriendsMenu : MenuBase
    {
        //private map
        private GameSocialComponent _social;

        //local Bridges
        private Bridges.PlayerProfile.PlayerProfileBridge _playerBridge;

        //Widgets
        TopBarWindow _window;
        /// <summary>
        /// The tab bar of this container is moved into the window's top bar by CreateTabs, while
        /// the tab content stays inside the window body.
        /// </summary>
        TabsContainer _tabs;
        /// <summary>
        /// Full-viewport layer passed to MyFriendsView, so contextual menus opened from a friend
        /// entry are positioned against the whole viewport rather than the clipped window content.
        /// </summary>
        Ixtarex.Engine.UI.Controls.ContainerControl _contextualMenuAnchor;
        /// <summary>
        /// Semi-transparent overlay with a rotating graphic, shown while a social request is
        /// pending and hidden when a refresh, error or popup arrives.
        /// </summary>
        Ixtarex.Engine.UI.Controls.ContainerControl _spinner;
        MyFriendsView _myFriends;
        FriendRequestsView _receivedRequests;
        FindFriendsView _findFriends;
        /// <summary>
        /// Indexed by the Tab enum: CreateTabs adds exactly two badges, for MyFriends (0) and
        /// ReceivedRequests (1), so FindFriends has no badge.
        /// </summary>
        List<Notification> _notifications = new List<Notification>();

        //Imagine those were resources from server
        private Player _aiFriend;

        //Constants
        const float _notificationSize = 60;
        const float _tabButtonHeight = 80;
        const float _tabButtonPadding = 0;
        const float _tabButtonSpacing = 0;
        const float _tabContentMargins = 0;
        /// <summary>
        /// Not const because CreateTabs recomputes it from the window width.
        /// </summary>
        float _tabButtonWidth = 370f;
        const float _spinnerSize = 100f;
        /// <summary>
        /// Character id looked up in the tutorial component to get the AI friend's portrait.
        /// </summary>
        const string _aiFriendId = "henry";

        public enum Tab
        {
            MyFriends,
            ReceivedRequests,
            FindFriends
        }

        //Black rect to catch touch only to this menu 
        public FriendsMenu()
        {
            IsKeepingBelowVisible = true;
            this.AddedToStage += OnAdded;
            this.RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// Null whenever Root is null, so every use goes through ?. .
        /// </summary>
        private Bridges.MenuInteractions _interactions => Root?.GetBridge<Bridges.MenuInteractions>();

        Ixtarex.Engine.UI.Flash.Display.Sprite _blocker;

        /// <summary>
        /// Builds the whole widget tree once. The order matters: CreateTabs needs _window and
        /// _contextualMenuAnchor, and CreateSpinner runs last so the spinner is added to the window
        /// content after the tabs.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            Ixtarex.Engine.UI.Flash.Geom.Rectangle bounds = LocalViewport;

            _blocker = new Ixtarex.Engine.UI.Flash.Display.Sprite();
            AddChild(_blocker);
            Utilities.Draw.DrawRectangle(bounds, 0x0, _blocker);
            // Kept barely above zero instead of hidden, so the full-viewport rectangle stays in
            // place under the window, and a tap on it closes the menu.
            _blocker.Alpha = 0.00001f;
            Ixtarex.Engine.UI.Controls.ContainerControl content = new Ixtarex.Engine.UI.Controls.ContainerControl();
            // Content area starts below the HUD top bar and is shortened by the same height, so
            // the window never overlaps the HUD.
            content.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, bounds.Width, bounds.Height - Menus.HUD.HUD.topBarHeight);
            content.X = bounds.X;
            content.Y = bounds.Y + Menus.HUD.HUD.topBarHeight;
            content.MouseEnabled = false;
            AddChild(content);

            //Window
            Ixtarex.Engine.Vector2 menuSize = Utilities.MenuUtils.GetMenuSize(bounds, 0, 0);

            _window = new TopBarWindow(menuSize.X, menuSize.Y, "menu.FRIENDS".LocString(), TopBarWindow.Style.LargeMenu, 0, false, true);
            _window.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
            _window.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.RIGHT;
            _window.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.TOP;
            content.AddChild(_window);
            _window.AddChildAt(_window.topBar, 1);
            //Contextual menu anchor
            _contextualMenuAnchor = new Ixtarex.Engine.UI.Controls.ContainerControl();
            _contextualMenuAnchor.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, bounds.Width, bounds.Height);
            _contextualMenuAnchor.X = bounds.X;
            _contextualMenuAnchor.Y = bounds.Y;
            AddChild(_contextualMenuAnchor);

            CreateTabs();
            CreateSpinner();

            _window.closeButton.onClick += CloseWindow;
            _blocker.TouchEnd += (sender, touchEvent) =>
            {
                CloseWindow();
            };
        }

        /// <summary>
        /// Keyboard handlers are attached here and detached in OnPop, so they exist only while the
        /// menu is on the stack.
        /// </summary>
        protected override void OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
        {
            base.OnPush(sender, e);
            var input = Ixtarex.Engine.GameApplication.Instance.GetSystem<Ixtarex.Engine.InputManager>();
            if (input != null)
            {
                input.KeyboardWillShow += KeyboardWillShow;
                input.KeyboardWillHide += OnKeybWillHide;
            }

            FriendsMenuArgs args = e.Param as FriendsMenuArgs;

            if (args != null)
            {
                // Menu arguments are optional. Without them the tab selection is left as it is.
                _tabs.SelectTab((int)args.selectTab);
                if (args.isForClan)
                {
                    // In clan mode the tab bar is hidden, which leaves only the friends view
                    // reachable, and the close button gets a different image.
                    _tabs.tabBarContainer.Visible = !args.isForClan;
                    _window.ButtonClosePath = "Menus/assets/png/" + Assets.common.btn_close;
                    _myFriends.UpdateViewForClan();
                }
            }

            _interactions?.StateChanged(Game.Tutorial.MenusTypes.Friends, Bridges.MenuInteractions.MenuStates.Shown);
        }

        /// <summary>
        /// Restores what KeyboardWillShow disabled.
        /// </summary>
        private void OnKeybWillHide(object sender, Ixtarex.Engine.KeyboardEventArgs e)
        {
            _window.closeButton.interactable = true;
            _blocker.MouseChildren = _blocker.MouseEnabled = true;
        }

        /// <summary>
        /// While the on-screen keyboard is up, the close button and the background blocker stop
        /// taking input, so a tap outside the text field cannot close the menu mid-typing.
        /// </summary>
        private void KeyboardWillShow(object sender, Ixtarex.Engine.KeyboardEventArgs e)
        {
            _window.closeButton.interactable = false;
            _blocker.MouseChildren = _blocker.MouseEnabled = false;
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            var input = Ixtarex.Engine.GameApplication.Instance.GetSystem<Ixtarex.Engine.InputManager>();
            if (input != null)
            {
                input.KeyboardWillShow -= KeyboardWillShow;
                input.KeyboardWillHide -= OnKeybWillHide;
            }
            // Clears input focus so a text field in a find-friends view does not keep the keyboard
            // after the menu is gone.
            Stage?.Component?.Input?.ResetFocus();

            _interactions?.StateChanged(Game.Tutorial.MenusTypes.Friends, Bridges.MenuInteractions.MenuStates.Hidden);
        }

        //Events
        private void OnAdded(object sender, EventArgs e)
        {
            // The social component is fetched per authenticated federation id. If it is null, no
            // events are wired and only the AI friend is ever listed.
            _social = Root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);
            _playerBridge = Root.GetBridge<Bridges.PlayerProfile.PlayerProfileBridge>();
            // Runs before the refresh so the friends view shows the AI friend straight away, even
            // with no social data yet.
            CreateAiFriend();
            if (_social != null)
            {
                _social.OnFriendsRefreshed += RefreshFriends;
                _social.OnFriendFound += ShowInviteFriendPopup;
                _social.OnFbConnectionResponse += UpdateFacebookStatus;
                _social.OnNotification += ShowNotification;
                _social.OnError += ShowErrorPrompt;
                _social.OnTimeError += ShowTimeErrorPrompt;
                _social.RefreshFriends(false).FireAndForgetTask();
                // Relies on _findFriends having been created by CreateTabs during Init.
                _findFriends.SetAlias(_social.CachedAlias);
                _findFriends.SetServerName(_social.Session.Federation.DatacenterName);
                UpdateNotifications();
            }
        }

        /// <summary>
        /// Mirrors every subscription made in OnAdded. A handler left attached would keep calling
        /// into a menu that is no longer on stage.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            if (_social != null)
            {
                _social.OnFriendsRefreshed -= RefreshFriends;
                _social.OnFriendFound -= ShowInviteFriendPopup;
                _social.OnFbConnectionResponse -= UpdateFacebookStatus;
                _social.OnNotification -= ShowNotification;
                _social.OnError -= ShowErrorPrompt;
                _social.OnTimeError -= ShowTimeErrorPrompt;
            }
        }

        private void ShowNotification(GameSocialComponent.Notification notif)
        {
            // Relies on enum order: only values declared before errorList are shown, minus the two
            // excluded ones. The text key is "menu." plus the enum name.
            if (notif < GameSocialComponent.Notification.errorList
             && notif != GameSocialComponent.Notification.searchingFriendToInvite
             && notif != GameSocialComponent.Notification.FriendRequestAccepted)
            {
                (Root as RootAction)?.FloatingText.SendFloatingText(("menu." + notif).LocString());
            }
        }

        /// <summary>
        /// Builds three localisation keys from one base key, e.g. base "K" gives "K_TITLE",
        /// "K_SUBTITLE" and "K_DESC". The single OK button has no callback, so it only dismisses
        /// the prompt.
        /// </summary>
        private void ShowErrorPrompt(string errorLocKey)
        {
            _spinner.Visible = false;
            PromptData prompt = new PromptData();
            prompt.title = (errorLocKey + "_TITLE").LocString();
            prompt.subtitle = (errorLocKey + "_SUBTITLE").LocString();
            prompt.desc = (errorLocKey + "_DESC").LocString();
            prompt.promptType = PromptType.Alert;
            prompt.buttons.Add(
                new PromptData.ButtonData()
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + Assets.common.btn_generique_green,
                    callback = null
                });
            Root.PromptManager.ShowPrompt(prompt);
        }

        private void ShowTimeErrorPrompt(string errorLocKey, TimeSpan time)
        {
            _spinner.Visible = false;
            PromptData prompt = new PromptData();
            prompt.title = (errorLocKey + "_TITLE").LocString();
            prompt.subtitle = (errorLocKey + "_SUBTITLE").LocString();
            // Same as ShowErrorPrompt, but the description text is used as a format string whose
            // {0} receives the formatted remaining time.
            prompt.desc = string.Format((errorLocKey + "_DESC").LocString(), UserInterface.Utilities.TextUtilities.FormatTime(time));
            prompt.promptType = PromptType.Alert;
            prompt.buttons.Add(
                new PromptData.ButtonData()
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + Assets.common.btn_generique_green,
                    callback = null
                });
            Root.PromptManager.ShowPrompt(prompt);
        }

        private void RefreshFriends()
        {
            _spinner.Visible = false;
            // The second sort is stable, so level order survives inside each group: new friends
            // first, then normal, then hidden. For example, new L5, normal L10, hidden L20 and
            // normal L3 come out as L5, L10, L3, L20.
            List<Player> friends = _social.Friends.validProfileFriends
                                    .OrderByDescending(o => o.info.Level)
                                    .OrderBy(o => _playerBridge.PlayerProfile.IsNewFriend(o.connection.FedId) ? 0 : _playerBridge.PlayerProfile.IsHiddenFriend(o.connection.FedId) ? 2 : 1)
                                    .ToList();
            // The AI friend is always pinned at the top, ahead of any new friends.
            friends.Insert(0, _aiFriend);
            _myFriends.RefreshFriends(friends, _social.ConnectedToFacebook());
            // Requests from players already in the list are dropped. Within that, new requests
            // come first, each group ordered by level descending.
            _receivedRequests.RefreshRequests(_social.Friends.receivedRequests
                                                .Where(o => !friends.Any(f => f.info.FedId == o.info.FedId))
                                                .OrderByDescending(o => o.info.Level)
                                                .OrderBy(o => _playerBridge.PlayerProfile.IsNewFriendRequest(o.info.FedId) ? 0 : 1)
                                                .ToList());
            _findFriends.RefreshRequests(_social.Friends.sentRequests.OrderByDescending(o => o.info.Level).ToList());
            UpdateNotifications();
        }

        /// <summary>
        /// Badge counts come from the profile's unseen lists. The tab currently showing is marked
        /// seen at once, so its badge stays 0 even when new entries just arrived.
        /// </summary>
        private void UpdateNotifications()
        {
            int newFriendCount = _playerBridge.PlayerProfile.NewFriends.Count;
            if (_tabs.CurrentTab() == (int)Tab.MyFriends)
            {
                _playerBridge.PlayerProfile.MarkFriendsAsSeen();
                newFriendCount = 0;
            }
            _notifications[(int)Tab.MyFriends].SetValue(newFriendCount);


            int newRequestsCount = _playerBridge.PlayerProfile.NewFriendRequests.Count;
            if (_tabs.CurrentTab() == (int)Tab.ReceivedRequests)
            {
                _playerBridge.PlayerProfile.MarkFriendRequestsAsSeen();
                newRequestsCount = 0;
            }
            _notifications[(int)Tab.ReceivedRequests].SetValue(newRequestsCount);
        }

        private void UpdateFacebookStatus(bool connected)
        {
            if (connected)
            {
                // Records a uiInteraction event only on a successful link. The view is updated in
                // both cases.
                new Ixtarex.DeltaDNA.GameEvent("uiInteraction").AddPlayerProgress(Stage.World.GetPlayerProfile()).AddParam("UIAction", "facebookAccountLinked").AddParam("UIName", "friendsMenu").AddParam("UILocation", "friendsMenu").AddParam("UIType", "popUp").Record();
            }
            _myFriends.UpdateFacebookStatus(connected);
        }

        /// <summary>
        /// No completion handler exists here. The spinner is hidden later by the
        /// OnFbConnectionResponse path through the view, or by an error or refresh event.
        /// </summary>
        private void ConnectToFacebook()
        {
            _spinner.Visible = true;
            _social.LoginToFacebook();
        }

        private void FindFriend(string tag)
        {
            _spinner.Visible = true;
            _social.FindFriendToInvite(tag);
        }

        /// <summary>
        /// Raised by the social component after FindFriend succeeds. Confirming the popup calls
        /// InviteFriend with the found player.
        /// </summary>
        private void ShowInviteFriendPopup(PlayerInfo friend)
        {
            _spinner.Visible = false;
            FriendPopupData data = new FriendPopupData();
            data.title = LocStringExtensions.LocString("menu.INVITE_FRIEND_POPUP_TITLE");
            data.desc = LocStringExtensions.LocString("menu.INVITE_FRIEND_POPUP_DESC");
            data.buttonName = LocStringExtensions.LocString("menu.INVITE_FRIEND_POPUP_BTN");
            data.callback = InviteFriend;
            data.friend = friend;
            Popups.PopupData popup = new Popups.PopupData(typeof(Popups.FriendPopup), data);
            Root.PopupManager.ShowPopup(popup);
        }

        /// <summary>
        /// The request runs in the background, and the spinner waits for the refresh or error event
        /// that follows.
        /// </summary>
        private void InviteFriend(PlayerInfo friend)
        {
            _spinner.Visible = true;
            _social.SendFriendRequest(friend.FedId).FireAndForgetTask();
        }

        /// <summary>
        /// Unlike the other actions, this awaits the call itself and hides the spinner afterwards
        /// whatever the outcome, since the exception is discarded.
        /// </summary>
        private async void InviteToClan(PlayerInfo friend)
        {
            _spinner.Visible = true;
            try
            {
                await _social.InviteToClanAsync(friend.FedId);
            }
            catch { }
            _spinner.Visible = false;
        }

        private void CancelFriendRequest(EngineOnline.OnlinePlatform.SocialRequestObject request)
        {
            _spinner.Visible = true;
            _social.CancelFriendRequest(request).FireAndForgetTask();
        }

        private void AnswerFriendRequest(EngineOnline.OnlinePlatform.SocialRequestObject request, EngineOnline.OnlinePlatform.SocialApi.RequestOperation op)
        {
            _spinner.Visible = true;
            _social.AnswerFriendRequest(request, op).FireAndForgetTask();
        }

        /// <summary>
        /// Deleting is done in two steps: this popup first, then DeleteFriend from its button.
        /// </summary>
        private void ShowDeleteFriendPopup(PlayerInfo friend)
        {
            _spinner.Visible = false;
            FriendPopupData data = new FriendPopupData();
            data.title = LocStringExtensions.LocString("menu.REMOVE_FRIEND_POPUP_TITLE");
            data.desc = LocStringExtensions.LocString("menu.REMOVE_FRIEND_POPUP_DESC");
            data.buttonName = LocStringExtensions.LocString("menu.REMOVE_FRIEND_POPUP_BTN");
            data.callback = DeleteFriend;
            data.friend = friend;
            Popups.PopupData popup = new Popups.PopupData(typeof(Popups.FriendPopup), data);
            Root.PopupManager.ShowPopup(popup);
        }

        /// <summary>
        /// The friend's hidden flag is cleared before the server delete, so a later re-add shows
        /// the player as a normal friend.
        /// </summary>
        private void DeleteFriend(PlayerInfo friend)
        {
            _spinner.Visible = true;
            _playerBridge.PlayerProfile.UnhideFriend(friend.FedId); //Forget friend when removing
            _social.DeleteFriend(friend.FedId).FireAndForgetTask();
        }

        /// <summary>
        /// Hiding is local to the profile and needs no server call, so the list is re-sorted at
        /// once, moving the friend to the hidden group.
        /// </summary>
        private void HideFriend(PlayerInfo friend)
        {
            _playerBridge.PlayerProfile.HideFriend(friend.FedId);
            RefreshFriends();
        }

        private void UnhideFriend(PlayerInfo friend)
        {
            _playerBridge.PlayerProfile.UnhideFriend(friend.FedId);
            RefreshFriends();
        }

        private void VisitFriend(PlayerInfo friend)
        {
            // Does nothing without a friend or a loaded world, since the load manager comes from
            // the world.
            if (friend == null || Root?.Stage?.World == null) return;

            // The id matches the one given to the AI friend in CreateAiFriend. The visit still
            // goes on to LoadTycoon with that id.
            if (friend.FedId == "none:AI_FRIEND")
            {
                _interactions?.InvokeAiFriendVisited();
            }

            var loadManager = Root.Stage.World.GetGlobalComponent<Game.Online.GameClientComponent>();
            if (MenuStack?.Top is FriendsMenu) //This is in case we visit friend from clan menu, we want to keep the friends tab active on return
            {
                MenuStack.Pop();
            }
            loadManager?.LoadTycoon(friend.FedId);
        }

        private void GotoFindFriends()
        {
            _tabs.SelectTab((int)Tab.FindFriends);
        }

        private void CloseWindow()
        {
            MenuStack.Pop();
        }

        /// <summary>
        /// Only the two badged tabs are marked seen. Every tab change, FindFriends included, is
        /// reported to the HUD tracker.
        /// </summary>
        private void OnTabChanged(int index)
        {
            //We mark as seen and remove notifications immediatly, upon selecting a tab
            if (index == (int)Tab.MyFriends)
            {
                _playerBridge.PlayerProfile.MarkFriendsAsSeen();
                _notifications[index].SetValue(0);
            }
            else if (index == (int)Tab.ReceivedRequests)
            {
                _playerBridge.PlayerProfile.MarkFriendRequestsAsSeen();
                _notifications[index].SetValue(0);
            }
            Utilities.HUDTrackerUtils.Tracker?.CustomEvent("FriendsMenu", "OnTabSelected", Game.Components.Utils.HUDTrackerComponent.MenuEventType.Tap);
        }

        /// <summary>
        /// Builds a local Player that no server sends: level 99 and a fixed id that VisitFriend
        /// recognises. The view gets a one-entry list until the first real refresh replaces it.
        /// </summary>
        private void CreateAiFriend()
        {
            Game.Tutorial.TutorialComponent tutorialSystem = Root.Stage.World.GetGlobalComponent<Game.Tutorial.TutorialComponent>();
            var data = tutorialSystem.FindCharacter(_aiFriendId);
            _aiFriend = new Game.Social.Player();
            _aiFriend.info = new PlayerInfo() { DisplayName = "menu.AI_FRIEND".LocString(), Avatar = data.ProfileImage, Level = 99, FedId = "none:AI_FRIEND" };
            var friends = new List<Player>();
            friends.Add(_aiFriend);
            _myFriends.RefreshFriends(friends, true);
        }

        //Widget Creation
        private void CreateTabs()
        {
            // Three equal tabs share the width left of the close button, e.g. (1200 - 90) / 3 =
            // 370.
            _tabButtonWidth = ((_window.content.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width) / 3f);
            _tabs = new TabsContainer(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - 20, TabsContainer.Layout.TopLeftToRight, _tabContentMargins, _tabButtonPadding, _tabButtonSpacing, 0);
            _window.content.AddChild(_tabs);



            // The mask and the reparented tab bar use the same width, so the tall selected tab
            // graphic is clipped before it reaches the close button. The height of 200 matches the
            // selected state height from CreateTabButton.
            Ixtarex.Engine.UI.Sprites.RectangleSprite rectMask = new Ixtarex.Engine.UI.Sprites.RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.topBar.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width, 200), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1);
            _tabs.tabBarContainer.Mask = rectMask;

            _tabs.tabBarContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.topBar.AnchorBounds.Width - _window.closeButton.AnchorBounds.Width, 200);
            _window.topBar.AddChild(_tabs.tabBarContainer);
            // The mask sprite is added to the top bar as well as assigned, so it sits in the same
            // display tree as the masked container.
            _window.topBar.AddChild(rectMask);

            //Views
            _myFriends = new MyFriendsView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height, _contextualMenuAnchor, _interactions, GotoFindFriends);
            _myFriends.visitFriend += VisitFriend;
            _myFriends.inviteFriend += InviteFriend;
            _myFriends.inviteToClan += InviteToClan;
            _myFriends.deleteFriend += ShowDeleteFriendPopup;
            _myFriends.hideFriend += HideFriend;
            _myFriends.unhideFriend += UnhideFriend;
            _myFriends.connectToFacebook += ConnectToFacebook;
            _receivedRequests = new FriendRequestsView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height);
            _receivedRequests.answerRequest += AnswerFriendRequest;
            _receivedRequests.findFriends += GotoFindFriends;
            _findFriends = new FindFriendsView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height);
            _findFriends.findFriend += FindFriend;
            _findFriends.cancelFriendRequest += CancelFriendRequest;
            //Buttons + View tabs
            Toggle btn = CreateTabButton(_tabButtonWidth, _tabButtonHeight, "menu.FRIENDS_TAB".LocString());
            // Badges are added in tab order, so list index equals the Tab enum value used by
            // UpdateNotifications and OnTabChanged.
            _notifications.Add(CreateNotification(btn, _notificationSize));
            Toggle btn1 = CreateTabButton(_tabButtonWidth, _tabButtonHeight, "menu.FRIEND_REQUESTS_TAB".LocString());
            _notifications.Add(CreateNotification(btn1, _notificationSize));
            // Tabs must be added in the Tab enum order, because SelectTab and CurrentTab are
            // compared with those enum values.
            _tabs.AddTab(btn, _myFriends);
            _tabs.AddTab(btn1, _receivedRequests);
            _tabs.AddTab(CreateTabButton(_tabButtonWidth, _tabButtonHeight, "menu.FIND_FRIENDS_TAB".LocString()), _findFriends);

            _tabs.onTabChanged += OnTabChanged;
        }

        private void CreateSpinner()
        {
            _spinner = new Ixtarex.Engine.UI.Controls.ContainerControl();
            _spinner.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            var blocker = Utilities.Draw.DrawRectangle(_spinner.AnchorBounds, 0x0);
            blocker.Alpha = 0.5f;
            _spinner.AddChild(blocker);
            //The container must take the total size of the spinner to avoid messing up the anchors
            var container = new Spin(_spinnerSize, _spinnerSize, 0.5f, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone);
            // Centres the spinner in the content area, e.g. a 1000x600 area and size 100 give X
            // 450 and Y 250.
            container.X = (_spinner.AnchorBounds.Width - container.AnchorBounds.Width) / 2;
            container.Y = (_spinner.AnchorBounds.Height - container.AnchorBounds.Height) / 2;
            container.Start();
            _spinner.AddChild(container);
            //The actual graphic
            BitmapBase spinnerGr = new BitmapBase(Assets.common.spinner, false, 50, 50);
            spinnerGr.Width = _spinnerSize;
            spinnerGr.Height = _spinnerSize;
            container.spinnyContainer.AddChild(spinnerGr);

            _window.content.AddChild(_spinner);
        }

        /// <summary>
        /// Puts the badge in the tab's top-right corner, inset 5 pixels, e.g. a 370-wide tab with
        /// size 60 gives X 305.
        /// </summary>
        private Notification CreateNotification(Toggle tab, float size)
        {
            Notification item = new Notification(size);
            item.X = tab.AnchorBounds.Width - size - 5;
            item.Y = 5;
            tab.AddChild(item);
            return item;
        }

        /// <summary>
        /// The selected state is 120 taller than the button (80 + 120 = 200), so it extends beyond
        /// the tab bar height and is clipped by the mask built in CreateTabs. The pressed container
        /// fills two of the Toggle's state slots.
        /// </summary>
        private Toggle CreateTabButton(float width, float height, string name)
        {
            var rectContainer = CreateTabButtonState(width, height, name, 0x61ace1, "Menus/assets/png/" + Assets.common.tab_top_notselected);
            var selectedContainer = CreateTabButtonState(width, _tabButtonHeight + 120, name, 0x2e4765, "Menus/assets/png/" + Assets.common.tab_top_selected, false, true);
            var pressedContainer = CreateTabButtonState(width, height, name, 0x61ace1, "Menus/assets/png/" + Assets.common.tab_top_notselected, true);
            Toggle btn = new Toggle(width, _tabButtonHeight, selectedContainer, rectContainer, pressedContainer, pressedContainer, 0);
            btn.MouseChildren = false; //Essential or else when you hover the text it instantly triggers the roll out, even when you hover it to check a hover effect
            btn.Name = "TabButton";
            return btn;
        }

        /// <summary>
        /// Builds one visual state of a tab button: a nine-slice background plus a single-line
        /// label.
        /// </summary>
        private Ixtarex.Engine.UI.Controls.ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, bool pressed = false, bool selected = false)
        {
            Ixtarex.Engine.UI.Controls.ContainerControl container = new Ixtarex.Engine.UI.Controls.ContainerControl();
            container.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);
            Ixtarex.Engine.UI.Sprites.NineSliceSprite background;
            // The background is widened by 50 (selected) or 20 and shifted left by the same
            // amount, so its right edge stays at the container width while it overlaps the tab to
            // its left.
            if (selected)
            {
                background = new Ixtarex.Engine.UI.Sprites.NineSliceSprite(bgImg, width + 50, height, 0, 50, 0, 50);
                background.X = -50;
            }
            else
            {
                background = new Ixtarex.Engine.UI.Sprites.NineSliceSprite(bgImg, width + 20, height, 0, 20, 0, 20);
                background.X = -20;
            }
            container.AddChild(background);
            if (pressed)
            {
                // The pressed look is the normal background darkened by a tint, with no separate
                // image.
                Utilities.Colorize.Tint(background, 0x0, 20);
            }
            //Text label
            Ixtarex.Engine.UI.Flash.Text.Textfield textLabel = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            textLabel.FontName = "Raleway_SemiBoldItalic";
            textLabel.TextColor = textColor;
            // The label starts 68 in and fills the rest of the width, e.g. 370 - 68 = 302.
            textLabel.X = 68;
            textLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            textLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Center;
            textLabel.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            textLabel.FontSize = 35;
            textLabel.Width = width - 68;
            // Uses the fixed button height rather than the state height, so the text stays centred
            // in the 80-high band even on the 200-high selected state.
            textLabel.Height = _tabButtonHeight;
            textLabel.Text = text;
            textLabel.Multiline = false;

            container.AddChild(textLabel);

            return container;
        }
    }
}

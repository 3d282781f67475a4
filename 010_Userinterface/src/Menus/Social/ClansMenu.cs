/*
 * Runs the clans window, which has tabs for the player's clan home, clan search and clan creation,
 * all backed by the signed-in user's GameSocialComponent. When the menu is added to the stage, it
 * resolves that component, hooks its notifications and errors, starts a clan refresh and picks the
 * opening tab. Clan actions from the child views come back through the internal methods below.
 * Each runs its async social call through DoLenghtyOperation, which shows a spinner while waiting
 * and shows an offline panel with a retry button when there is no connection. When an action
 * succeeds, ClansRefreshed updates tab visibility and the home view, then reloads requests and the
 * search list.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.SocialApi;
using Game;
using Game.Online;
using Game.Social;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Aspects;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Logs;
using Ixtarex.Util;
using UserInterface.Animations;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Menus;
using UserInterface.Menus.Shop;
using UserInterface.Menus.Social;
using UserInterface.Menus.Social.Clans;
using UserInterface.Prompts;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Widgets.FullWidthMenu;
using System;
using System.Linq;
using System.Threading.Tasks;
using Layout = Ixtarex.Engine.UI.Layout;

namespace UserInterface.Menus.Social
{
    [UIAssetAttribute(Assets.clans.clans_menu)]
    public class ClansMenu : GenericWindowMenuBase, IFastAccess
    {
        PlayerProfileBridge _playerBridge;

        TopBarWindow _window;
        TabsContainer _tabs;
        ClansSuggestionView _suggestedClans;
        SearchClansView _searchClans;

        ClanHomeView _clanHome;
        CreateClanDetails _createClanDetails;

        CreateClanView _createClanView;

        /// <summary>
        /// Overlay sized to the whole viewport and placed at its origin, so content added to it can
        /// be positioned anywhere on screen.
        /// </summary>
        Ixtarex.Engine.UI.Controls.ContainerControl _contextualMenuAnchor;

        Ixtarex.Engine.UI.Controls.ContainerControl _spinner;
        ClanOfflineContainer _offlineContainer;

        /// <summary>
        /// These two buttons are never added to the layout. They are only handed to
        /// DoLenghtyOperation as retry actions, and their onClick reruns Refresh or
        /// GetClansRequests.
        /// </summary>
        FancyButton _refreshButton;
        FancyButton _getClansRequestsButton;

        /// <summary>
        /// The values must match the order in which CreateTabs adds the tabs: ClanHome is 0, Search
        /// is 1, ClanCreation is 2. Every SelectTab and SetTabVisible call depends on this.
        /// </summary>
        enum ETab
        {
            ClanHome,
            Search,
            ClanCreation,
        }
        
        const float _tabButtonWidth = 370f;
        const float _tabButtonHeight = 125f;
        const float _tabButtonPadding = 0;
        const float _tabButtonSpacing = 0;

        const float _tabContentMargins = 0f;

        const float _spinnerSize = 100f;

        [System.ComponentModel.Category("Sprites")]
        public FullWidthTabsContainer Tabs { get; set; }

        /// <summary>
        /// Looked up from Root on every access; it is null while the menu has no root or the bridge
        /// is absent, so callers use ?. on it.
        /// </summary>
        private MenuInteractions _interactions => Root?.GetBridge<MenuInteractions>();

        public Game.Social.GameSocialComponent Social { get; private set; }
        /// <summary>
        /// Set by GetClansRequestsAsync. It stays 0 while the player is in a clan, because requests
        /// are only fetched for players without one.
        /// </summary>
        public int PendingRequests { get; private set; }

        public ClansMenu()
        {
            // OnAdded and OnRemoved each unsubscribe themselves, so their setup and teardown run
            // once for the menu's lifetime.
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
        }

        protected override void Init()
        {
            base.Init();

            var viewport = LocalViewport;

            if (TitleText != null)
            {
                TitleText.Text = "menu.CLAN_MENU_TITLE".LocString();
            }

            HasLeftPanel = true;

            _contextualMenuAnchor = new ContainerControl();
            _contextualMenuAnchor.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);
            _contextualMenuAnchor.X = viewport.X;
            _contextualMenuAnchor.Y = viewport.Y;

            AddChild(_contextualMenuAnchor);

            CreateTabs();
            CreateSpinner();
            CreateOfflineContainer();
        }

        protected override void OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
        {
            base.OnPush(sender, e);
            _interactions?.StateChanged(MenusTypes.ClansMenu, MenuInteractions.MenuStates.Shown);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            _interactions?.StateChanged(MenusTypes.ClansMenu, MenuInteractions.MenuStates.Hidden);
        }

        void OnAdded(object sender, EventArgs e)
        {
            AddedToStage -= OnAdded;

            // The component is keyed by the authenticated user's FedId. If the root, stage, world
            // or social service is missing, Social stays null and the menu falls back to the
            // Search tab with no refresh.
            Social = Root?.Stage?.World?.GetSocial()?.GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);
            _playerBridge = Root?.GetBridge<PlayerProfileBridge>();

            _refreshButton = new FancyButton();
            _refreshButton.onClick += Refresh;

            _getClansRequestsButton = new FancyButton();
            _getClansRequestsButton.onClick += GetClansRequests;

            if (Social != null)
            {
                Social.OnNotification += ShowNotification;
                Social.OnError += ShowErrorPrompt;
                // Refresh runs in the background, so the tab chosen on the next line reflects
                // PlayerClan as it was before the refresh completes.
                Refresh();
                Tabs.SelectTab(Social.PlayerClan != null ? (int)ETab.ClanHome : (int)ETab.Search);
            }
            else
            {
                Tabs.SelectTab((int)ETab.Search);
            }
            
        }

        void OnRemoved(object sender, EventArgs e)
        {
            RemovedFromStage -= OnRemoved;

            _refreshButton.onClick -= Refresh;
            _getClansRequestsButton.onClick -= GetClansRequests;

            if (Social != null)
            {
                Social.OnClansRefreshed -= ClansRefreshed;
                Social.OnNotification -= ShowNotification;
                Social.OnError -= ShowErrorPrompt;
            }

            Social = null;
        }

        void ShowNotification(GameSocialComponent.Notification notif)
        {
            // Only the listed notifications produce feedback; any other value is ignored. The
            // floating text key is built from the enum name, so NewClanInvite shows
            // "menu.NewClanInvite".
            switch (notif)
            {
                case GameSocialComponent.Notification.GENERIC_SUCCESS:
                case GameSocialComponent.Notification.ClanInviteAccepted:
                case GameSocialComponent.Notification.NewClanInvite:
                case GameSocialComponent.Notification.ClanInviteDeclined:
                case GameSocialComponent.Notification.ClanInviteCancelled:
                case GameSocialComponent.Notification.ClanRequestAccepted:
                case GameSocialComponent.Notification.NewClanRequest:
                case GameSocialComponent.Notification.ClanRequestDeclined:
                case GameSocialComponent.Notification.ClanRequestCancelled:
                case GameSocialComponent.Notification.CLAN_JOIN_SUCCESS:
                case GameSocialComponent.Notification.ClanMemberLeft:
                case GameSocialComponent.Notification.KickedFromClan:
                case GameSocialComponent.Notification.CLAN_PROMOTE_SUCCESS:
                case GameSocialComponent.Notification.CLAN_DEMOTE_SUCCESS:
                case GameSocialComponent.Notification.CLAN_ABDICATE_SUCCESS:
                    (Root as RootAction)?.FloatingText.SendFloatingText($"menu.{notif}".LocString());
                    break;
            }
        }

        void ShowErrorPrompt(string errorLocKey)
        {
            // Hides the spinner here because an error can arrive while an operation is still
            // showing it.
            _spinner.Visible = false;

            PromptData prompt = new PromptData();
            // One base key yields three strings; for example "X" gives "X_TITLE", "X_SUBTITLE" and
            // "X_DESC". The single OK button has no callback, so it only closes the alert.
            prompt.title = $"{errorLocKey}_TITLE".LocString();
            prompt.subtitle = $"{errorLocKey}_SUBTITLE".LocString();
            prompt.desc = $"{errorLocKey}_DESC".LocString();
            prompt.promptType = PromptType.Alert;
            prompt.buttons.Add(new PromptData.ButtonData() { name = "menu.OK".LocString(), img = "Menus/assets/png/" + Assets.common.btn_generique_green, callback = null });

            Root.PromptManager.ShowPrompt(prompt);
        }

        /// <summary>
        /// Shared wrapper for every server call. The finally block hides the spinner even when the
        /// awaited task throws, and the exception still reaches the caller. Only a ClanOpResult is
        /// checked for NoConnections; then the offline panel gets the given button so the user can
        /// repeat the same action. The result is returned unchanged either way.
        /// </summary>
        async Task<T> DoLenghtyOperation<T>(Task<T> t, FancyButton retryAction)
        {
            _spinner.Visible = true;
            T result;
            try
            {
                result = await t;
            }
            finally
            {
                _spinner.Visible = false;
            }
            if (result is Game.Social.GameSocialComponent.ClanOpResult res)
            {
                if (res.Status == SocialRequestStatus.NoConnections)
                {
                    _offlineContainer.Show(MainContainer, retryAction);
                }
            }
            return result;
        }

        async Task DoLenghtyOperationAndRefresh(Task<GameSocialComponent.ClanOpResult> t, FancyButton retryAction)
        {
            var result = await DoLenghtyOperation(t, retryAction);
            // A failed operation skips the refresh, which leaves the tabs and views as they were.
            if(result.IsSuccess)
                ClansRefreshed();
        }

        async Task DoLenghtyOperationAndRefresh(Task<bool> t, FancyButton retryAction)
        {
            if (await DoLenghtyOperation(t, retryAction))
                ClansRefreshed();
        }

        /// <summary>
        /// Rebuilds the UI from the current Social state. Exactly one of the Home and Creation tabs
        /// is visible: Home when the player has a clan, Creation when not.
        /// </summary>
        void ClansRefreshed()
        {
            _spinner.Visible = false;

            Tabs.SetTabVisible((int)ETab.ClanHome, Social.PlayerClan != null);
            Tabs.SetTabVisible((int)ETab.ClanCreation, Social.PlayerClan == null);

            if(Social.PlayerClan == null)
            {
                // Removing the handler before adding it keeps repeated refreshes from stacking
                // several OnCreateClan handlers on the confirm button.
                _createClanDetails.ConfirmButton.onClick -= OnCreateClan;
                _createClanDetails.ConfirmButton.onClick += OnCreateClan;
            }

            // Receives PlayerClan even when it is null, so the home view is reinitialised after
            // leaving a clan as well.
            _clanHome.Init(Social.PlayerClan, this);

            // Ends the refresh chain: the request count is reloaded and then the search list is
            // rebuilt.
            GetClansRequests();
        }

        void RefreshSearchClans()
        {
            // Drops the player's own clan, then sorts clans that still have room ahead of full
            // ones by prefixing the key with "0" or "1". For example, Beta at 10 of 20 members
            // gets key "0Beta" and Alpha at 20 of 20 gets "1Alpha", so Beta is listed first;
            // within each group clans sort by name.
            var list = Social.Clans.Where(c => c.Id != Social.PlayerClan?.Id)
                .OrderBy(c => (c.Clan.MemberCount < c.Clan.MemberLimit ? "0" : "1") + c.DisplayName).ToList();

            _searchClans.RefreshClans(list, this);
        }

        void OnCreateClan()
        {
            // An empty name does nothing. Every new clan gets the same fixed badge image.
            if (!string.IsNullOrEmpty(_createClanView.NameTextInput.InputTextfield.Text))
                CreateNewClan(_createClanView.NameTextInput.InputTextfield.Text, "Menus/assets/png/" + Assets.clans.badge_1);
        }

        void Refresh() => RefreshClans(_refreshButton);

        /// <summary>
        /// Fire-and-forget: the caller does not wait, and the spinner plus ClansRefreshed report
        /// the outcome.
        /// </summary>
        void RefreshClans(FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.RefreshClansAsync(), retryAction).FireAndForgetTask();

        void GetClansRequests() => GetClansRequestsAsync().FireAndForgetTask();

        async Task GetClansRequestsAsync()
        {
            // The spinner is shown up front so it covers the call. DoLenghtyOperation hides it
            // when the fetch ends, and it is hidden again below for the path that skips the fetch.
            _spinner.Visible = true;
            // Reset first, so a failed or skipped fetch leaves the count at 0 rather than at a
            // stale value.
            PendingRequests = 0;

            if (Social != null && Social?.PlayerClan == null)
            {
                var result = await  DoLenghtyOperation(Social.GetClanRequestsAsync(), _getClansRequestsButton);

                if (result.Status == SocialRequestStatus.Success)
                {
                    PendingRequests = result.Result.Count;
                }
            }

            _spinner.Visible = false;
            // Runs whether or not requests were fetched, so the search list is rebuilt after every
            // ClansRefreshed.
            RefreshSearchClans();
        }

        async void CreateNewClan(string name, string avatarUrl)
        {
            // CreateClanAsyncEx yields a plain status, so DoLenghtyOperation's offline check does
            // not apply. The confirm button is passed as the retry action; its onClick is
            // OnCreateClan, which reads the name field again.
            var result = await DoLenghtyOperation(Social.CreateClanAsyncEx(name, avatarUrl), _createClanDetails.ConfirmButton);

            if (result == SocialRequestStatus.Success)
            {
                ClansRefreshed();
                // After creation the Home tab has just been made visible by ClansRefreshed, so
                // switching to it shows the new clan.
                Tabs.SelectTab((int)ETab.ClanHome);
            }
        }

        /// <summary>
        /// Clan and member arguments go through ?., so a null target sends a null id to the social
        /// call rather than throwing here.
        /// </summary>
        internal void JoinClan(GameSocialComponent.ClanInfo clan, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.JoinClanAsync(clan?.Id), retryAction).FireAndForgetTask();

        internal void LeaveClan(GameSocialComponent.ClanInfo clan, FancyButton retryAction) => LeaveClanAsync(clan, retryAction).FireAndForgetTask();
        internal async Task LeaveClanAsync(GameSocialComponent.ClanInfo clan, FancyButton retryAction)
        {
            // Unlike most actions, this one switches tabs after success, because ClansRefreshed
            // has just hidden the Home tab the player was on.
            var result = await DoLenghtyOperation(Social.LeaveClanAsync(), retryAction);

            if (result.Status == SocialRequestStatus.Success)
            {
                ClansRefreshed();
                Tabs.SelectTab((int)ETab.Search);
            }
        }

        internal void SwitchLeader(PlayerInfo newLeader, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.AbdicateFromClanAsync(newLeader?.FedId), retryAction).FireAndForgetTask();

        internal void PromoteMember(PlayerInfo member, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.PromoteClanMemberAsync(member?.FedId), retryAction).FireAndForgetTask();

        internal void DemoteMember(PlayerInfo member, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.DemoteClanMemberAsync(member?.FedId), retryAction).FireAndForgetTask();

        internal void KickMember(PlayerInfo member, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.KickClanMemberAsync(member?.FedId), retryAction).FireAndForgetTask();

        /// <summary>
        /// The invite and request methods return their Task so callers can await the whole
        /// operation and its refresh.
        /// </summary>
        internal Task AnswerInvite(SocialRequestObject invite, RequestOperation op, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.AnswerClanInviteAsync(invite, op), retryAction);

        internal Task CancelInvite(SocialRequestObject invite, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.RecedeClanInviteAsync(invite), retryAction);

        internal Task AnswerRequest(SocialRequestObject request, RequestOperation op, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.AnswerClanRequestAsync(request, op), retryAction);

        internal Task CancelRequest(SocialRequestObject request, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.CancelClanRequestAsync(request), retryAction);

        /// <summary>
        /// Reloads one clan's data and, on success, runs the full ClansRefreshed pass.
        /// </summary>
        internal void ShowClanDetails(GameSocialComponent.ClanInfo clan, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.RefreshClanAsync(clan), retryAction).FireAndForgetTask();

        internal void SearchClans(string keywords, FancyButton retryAction) => DoLenghtyOperationAndRefresh(Social.SearchClansAsync(keywords), retryAction).FireAndForgetTask();

        internal void VisitMember(PlayerInfo member)
        {
            var menus = MenuStack;
            // Loads the member's tycoon by FedId through the global client component.
            Root.Stage.World.GetGlobalComponent<GameClientComponent>().LoadTycoon(member.FedId);

            // Pops only when this menu is still on top of the stack captured before the load, so a
            // different top menu is left alone.
            if (menus.Top is ClansMenu)
                menus.Pop();
        }

        private void CloseWindow()
        {
            MenuStack.Pop();
        }

        private void CreateTabs()
        {
            _createClanView = Create<CreateClanView>();
            _createClanView.Name = "Create Clan View";
            _createClanView.Visible = false;

            _createClanDetails = Create<CreateClanDetails>();

            _searchClans = Create<SearchClansView>();
            _searchClans.Visible = false;

            _clanHome = Create<ClanHomeView>();
            _clanHome.Visible = false;

            // The views are created even without a Tabs control, so the other methods can still
            // reference them, but then they are never placed on screen.
            if (Tabs == null)
                return;

            // The order of these calls fixes the tab indices that ETab relies on.
            Tabs.AddTab("menu.CLAN_TAB_HOME".LocString(), _clanHome);
            Tabs.AddTab("menu.CLAN_TAB_SEARCH".LocString(), _searchClans);
            Tabs.AddTab("menu.CLAN_TAB_CREATE".LocString(), _createClanView);

            Content.AddChild(_clanHome);
            Content.AddChild(_searchClans);
            Content.AddChild(_createClanView);
            // The creation details panel lives in the right panel, which tabsChanged resizes per
            // tab.
            RightPanelContent.AddChild(_createClanDetails);

            Tabs.onTabChanged += tabsChanged;
        }

        void tabsChanged(int index)
        {
            // The right panel always stays on. On the creation tab it is 760 wide; on any other
            // tab it is cut to width 1, and the details panel is hidden.
            HasRightPanel = true;
            RightPanelWidth = (index == (int)ETab.ClanCreation) ? 760f : 1f;
            _createClanDetails.Visible = (index == (int)ETab.ClanCreation);
        }

        private void CreateSpinner()
        {
            _spinner = new ContainerControl();
            _spinner.Visible = false;
            // Covers the whole main container with a half-transparent black rectangle behind the
            // spinning image.
            _spinner.AnchorBounds = new Rectangle(0, 0, MainContainer.AnchorBounds.Width, MainContainer.AnchorBounds.Height);

            var spinnyBackground = Draw.DrawRectangle(_spinner.AnchorBounds, 0);
            spinnyBackground.Alpha = 0.5f;
            _spinner.AddChild(spinnyBackground);

            var spinnyContainer = new Spin(_spinnerSize, _spinnerSize, 0.5f, Ixtarex.Engine.UI.Animation.Easing.Linear.EaseNone);
            // Centres the spinner: in a 1000 by 600 container, a 100 by 100 spinner lands at X
            // 450, Y 250.
            spinnyContainer.X = (_spinner.AnchorBounds.Width - spinnyContainer.AnchorBounds.Width) / 2;
            spinnyContainer.Y = (_spinner.AnchorBounds.Height - spinnyContainer.AnchorBounds.Height) / 2;
            // Started once at creation; after that it is shown and hidden only through
            // _spinner.Visible.
            spinnyContainer.Start();
            _spinner.AddChild(spinnyContainer);

            var spinnyImage = new BitmapBase(Assets.common.spinner);
            spinnyImage.Width = _spinnerSize;
            spinnyImage.Height = _spinnerSize;

            spinnyContainer.spinnyContainer.AddChild(spinnyImage);

            MainContainer.AddChild(_spinner);
        }

        void CreateOfflineContainer()
        {
            _offlineContainer = Create<ClanOfflineContainer>();
            // Matches the main container's bounds and is moved down by its top padding, so the
            // panel lines up with the content area.
            _offlineContainer.AnchorBounds = MainContainer.AnchorBounds;
            _offlineContainer.Y = MainContainer.Padding.Top;
            _offlineContainer.UpdateLayout();

            var background = new BitmapBase("Menus/assets/png/newUIAssets/nine_slice/stripe_menu.png");
            background.AnchorReference = Layout::AnchorReference.Parent;
            background.VAnchor = Layout::VerticalAnchor.Bottom;
            background.HAnchor = Layout::HorizontalAnchor.Right;

            // Inserted at index 0 so the stripe draws behind the panel's other children; it is
            // anchored to the parent's bottom-right corner.
            _offlineContainer.AddChildAt(background, 0);

            // Added to CenteredContainer and starts hidden; DoLenghtyOperation shows it on
            // NoConnections.
            CenteredContainer.AddChild(_offlineContainer);
            _offlineContainer.Visible = false;
        }

        private ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, uint bgColor = 0xffffffu)
        {
            var result = new ContainerControl();
            result.AnchorBounds = new Rectangle(0, 0, width, height);

            var background = new BitmapBase(bgImg);
            background.Width = width;
            background.Height = height;
            // White (0xffffff) is the default and means no tint; any other colour tints the
            // background image.
            if (bgColor != 0xffffffu)
                background.Tint(bgColor);

            result.AddChild(background);

            var label = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            label.FontName = "rajdhani_semibold";
            label.TextColor = textColor;
            // The label starts 68 units in and fills the rest of the width, so a 370-wide button
            // gets a 302-wide label. Text is aligned to the bottom left on a single line.
            label.X = 68f;
            label.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            label.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Bottom;
            label.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            label.FontSize = 35;
            label.Width = width - 68f;
            label.Height = height;
            label.Text = text;
            label.Multiline = false;

            result.AddChild(label);

            return result;
        }
    }
}

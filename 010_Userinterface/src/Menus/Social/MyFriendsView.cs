/*
 * Shows a player's friends in three tabbed lists (every friend, in-game friends, social-network
 * friends) and passes each list's actions out through public delegates. The constructor builds a
 * TabsContainer and works out whether sharing is allowed from the Facebook-removal flag and the
 * legal component. It then creates one MyFriendsListView per Filter, adds each as a tab, and
 * subscribes to its events, handing on `friend.info` instead of the Player. RefreshFriends splits
 * an incoming list across the three views and then calls UpdateFacebookStatus, so
 * connection-dependent visibility is applied to the fresh content. Tab buttons are Toggles whose
 * states are built by CreateTabButtonState.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Widgets;

namespace UserInterface.Menus.Social
{
    class MyFriendsView : Control
    {
        private TabsContainer _tabs;

        private const float _tabButtonHeight = 68.0f;
        private const float _tabButtonPadding = 0.0f;
        /// <summary>
        /// Passed unchanged to TabsContainer as the gap between tab buttons, together with the
        /// height, padding and margin constants above.
        /// </summary>
        private const float _tabButtonSpacing = -10.0f;
        private const float _tabContentMargins = 0.0f;

        public delegate void ConnectToFacebook();
        /// <summary>
        /// Outward delegate fields; each stays null until a caller assigns it, and the
        /// constructor's relays check for null, so an unassigned action is dropped without error.
        /// </summary>
        public ConnectToFacebook connectToFacebook;

        public delegate void Visit(Game.Social.PlayerInfo friend);
        public Visit visitFriend;

        public delegate void Invite(Game.Social.PlayerInfo friend);
        public Invite inviteFriend;
        public Invite inviteToClan;

        public delegate void Delete(Game.Social.PlayerInfo friend);
        public Delete deleteFriend;

        public delegate void Hide(Game.Social.PlayerInfo friend);
        public Hide hideFriend;

        public delegate void Unhide(Game.Social.PlayerInfo friend);
        public Unhide unhideFriend;

        /// <summary>
        /// Keys for _friendLists; the tabs are added in this order, so tab index 2 is the Facebook
        /// list.
        /// </summary>
        enum Filter
        {
            All,
            InGame,
            Facebook
        }

        // Friends list per filter
        private Dictionary<Filter, MyFriendsListView> _friendLists = new Dictionary<Filter, MyFriendsListView>();

        /// <summary>
        /// The same contextual-menu anchor, interactions object and find-friend action are shared
        /// by all three lists.
        /// </summary>
        public MyFriendsView(float width, float height, ContainerControl contextualMenuAnchor, UserInterface.Bridges.MenuInteractions interactions, Action onfindFriend)
        {
            AnchorBounds = new Rectangle(0.0f, 0.0f, width, height);

            // Tabs
            _tabs = new TabsContainer(width - 4 * 1.0f, height,
                TabsContainer.Layout.BottomRightToLeft,
                _tabButtonHeight, _tabButtonSpacing,
                _tabButtonPadding,
                _tabContentMargins);
            // Shifting the tabs right by 4 while making them 4 narrower keeps their right edge at
            // the view's width.
            _tabs.X = 4 * 1.0f;
            this.AddChild(_tabs);
            
            // Sharing is not available when Facebook is removed or social networks are forbidden
            bool sharingAvailable = !GameUtils.IsRemovingFacebook;

            var legalManager = Game.GameDll.World.GetGlobalComponent<Game.Components.Legal.LegalManagerComponent>();
            // If the legal component is missing, the `?? true` treats social networks as
            // forbidden, which turns off sharing and hides the social tab.
            bool fb_allowNotAvailable = legalManager?.IsForbiddenSocialNetworks() ?? true;
            if(fb_allowNotAvailable)
				sharingAvailable = false;

            // Friend lists
            _friendLists.Add(Filter.All, new MyFriendsListView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height, sharingAvailable, true, contextualMenuAnchor, interactions, onfindFriend));
            // Only the All list gets true as the fourth argument, and the in-game list never gets
            // sharing, whatever the flags say.
            _friendLists.Add(Filter.InGame, new MyFriendsListView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height, false, false, contextualMenuAnchor, interactions, onfindFriend));
            _friendLists.Add(Filter.Facebook, new MyFriendsListView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height, sharingAvailable, false, contextualMenuAnchor, interactions, onfindFriend));

            var subTabButtonWidth = 420.0f;

            // Add a tab for each friend list
            _tabs.AddTab(CreateTabButton(subTabButtonWidth, _tabButtonHeight, "menu.ALL_FRIENDS_TAB".LocString()), _friendLists[Filter.All]);
            _tabs.AddTab(CreateTabButton(subTabButtonWidth, _tabButtonHeight, "menu.IN_GAME_FRIENDS_TAB".LocString()), _friendLists[Filter.InGame]);
            _tabs.AddTab(CreateTabButton(subTabButtonWidth, _tabButtonHeight, "menu.SOCIAL_NETWORK_FRIENDS_TAB".LocString()), _friendLists[Filter.Facebook]);

            // Hides the third tab (Filter.Facebook) only when the legal check forbids social
            // networks; if sharing is off only because of the removal flag, the tab stays visible.
            if (fb_allowNotAvailable)
                _tabs.SetTabVisible(2, false);

            // Register to the buttons
            foreach (MyFriendsListView list in _friendLists.Values)
            {
                // The relay reads the field when the event fires, so delegates assigned after
                // construction are still reached.
                list.connectToFacebook += () =>
                {
                    if (connectToFacebook != null)
                        connectToFacebook();
                };
                
                // Each relay turns the list's Player argument into its PlayerInfo before calling
                // the outward delegate.
                list.visitFriend += (Game.Social.Player friend) => { if (visitFriend != null) visitFriend(friend.info); };
                list.inviteFriend += (Game.Social.Player friend) => { if (inviteFriend != null) inviteFriend(friend.info); };
                list.inviteToClan += (Game.Social.Player friend) => { if (inviteToClan != null) inviteToClan(friend.info); };
                list.deleteFriend += (Game.Social.Player friend) => { if (deleteFriend != null) deleteFriend(friend.info); };
                list.hideFriend += (Game.Social.Player friend) => { if (hideFriend != null) hideFriend(friend.info); };
                list.unhideFriend += (Game.Social.Player friend) => { if (unhideFriend != null) unhideFriend(friend.info); };
            }
        }

        /// <summary>
        /// Notifies the Facebook connection status. Changes the visibility of the elements
        /// to allow to connect
        /// </summary>
        /// <param name="connected"><b>True</b> if player is connected to Facebook</param>
        public void UpdateFacebookStatus(bool connected)
        {
            // Every list gets the same connection state, including the in-game list.
            foreach (MyFriendsListView list in _friendLists.Values)
            {
                list.UpdateListView(connected);
            }
        }
        
        /// <summary>
        /// Configures the view for the clan invitation list
        /// </summary>
        public void UpdateViewForClan()
        {
            // Switches all three lists to the clan layout; nothing in this class switches them
            // back.
            foreach (MyFriendsListView list in _friendLists.Values)
            {
                list.UpdateListViewForClans();
            }
        }

        /// <summary>
        /// Callback for the friend list content
        /// </summary>
        /// <param name="friends">Updated friend list</param>
        /// <param name="connected">Is the player connected to Facebook?</param>
        public void RefreshFriends(List<Game.Social.Player> friends, bool connected)
        {
            // `friends` must not be null: the FindAll calls below would throw. The All list
            // receives the list object itself, not a copy.
            _friendLists[Filter.All].RefreshFriends(friends);
            // A friend with no connection, or with a non-Facebook credential, counts as in-game,
            // so the two filtered lists split the whole list. For example, 5 friends with 2
            // Facebook credentials give In-game 3, Facebook 2, All 5.
            _friendLists[Filter.InGame].RefreshFriends(friends.FindAll(o => o.connection == null ||  o.connection.Credential.CredentialType != EngineOnline.OnlinePlatform.CredentialType.facebook));
            _friendLists[Filter.Facebook].RefreshFriends(friends.FindAll(o => o.connection != null && o.connection.Credential.CredentialType == EngineOnline.OnlinePlatform.CredentialType.facebook));

            // Force to refresh the facebook visibility
            UpdateFacebookStatus(connected);
        }

        /// <summary>
        /// Tab button's creation
        /// Due to the number of the tabs, this button MUST be added to <c>TabsContainer</c> as toggle
        /// </summary>
        private Toggle CreateTabButton(float width, float height, string name)
        {
            // All three states share one background asset. Up and down use the dim text colour,
            // while the over state uses the bright colour and the selected tint.
            ContainerControl upState = CreateTabButtonState(width, height, name, "Menus/assets/png/" + Assets.common.tab_top_notselected, 0x617B9Du, pressed: false, selected: false);
            ContainerControl overState = CreateTabButtonState(width, height, name, "Menus/assets/png/" + Assets.common.tab_top_notselected, 0xB8F1FFu, pressed: false, selected: true);
            ContainerControl downState = CreateTabButtonState(width, height, name, "Menus/assets/png/" + Assets.common.tab_top_notselected, 0x617B9Du, pressed: true, selected: false);

            // The height argument is ignored here in favour of _tabButtonHeight; every call passes
            // that same value, so the button and its states match. downState is passed in two
            // argument positions.
            var buttonTab = new Toggle(width, _tabButtonHeight, overState, upState, downState, downState);
            // Keeps the background and text from taking pointer input, so clicks reach the toggle
            // itself.
            buttonTab.MouseChildren = false;
            buttonTab.Name = "SubTabButton";
            return buttonTab;
        }

        /// <summary>
        /// Creates the state for tab buttons
        /// </summary>
        /// <param name="pressed">Is the button pressed?</param>
        /// <param name="selected">Is the button selected</param>
        private ContainerControl CreateTabButtonState(float width, float height, string text, string bgPath, uint textColor, bool pressed = false, bool selected = false)
        {
            var tabContainer = new ContainerControl();
            tabContainer.AnchorBounds = new Rectangle(0.0f, 0.0f, width, height);

            // Background
            NineSliceSprite tabBackground = new NineSliceSprite(bgPath, width, height, 0.0f, 20.0f, 0.0f, 20.0f);

            // The base tint at strength 90 tells selected (bright blue) apart from unselected
            // (dark blue).
            if (selected)
            {
                Utilities.Colorize.Tint(tabBackground, 0x00ABFFu, 90);
            }
            else
            {
                Utilities.Colorize.Tint(tabBackground, 0x2F4866u, 90);
            }

            // Pressed states get an extra black tint at strength 20 on top of the base tint,
            // darkening them slightly.
            if (pressed)
                Utilities.Colorize.Tint(tabBackground, 0x000000u, 20);

            tabContainer.AddChild(tabBackground);

            // Text
            var tabText = new Textfield();
            tabText.FontName = "rajdhani_semibold";
            tabText.TextColor = textColor;
            
            tabText.Align = TextFormatAlign.Center;
            tabText.VAlign = TextFormatVAlign.Center;
            tabText.AntiSpillType = AntiSpillType.None;
            tabText.FontSize = 40;            
            tabText.Width = width;
            tabText.Height = height;
            // The label arrives already localized and is only upper-cased here.
            tabText.Text = text.ToLocalUpper();
            // Single line, centred both ways within the full tab size.
            tabText.Multiline = false;
            tabContainer.AddChild(tabText);

            return tabContainer;
        }
    }
}

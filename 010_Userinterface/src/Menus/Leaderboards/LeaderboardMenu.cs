/*
 * Shows a leaderboard over the HUD: a translucent backdrop, a window with Friends, Clan and Global
 * tabs, each backed by its own LeaderboardView, and a spinner overlay. OnPush reads the params,
 * takes the user's GameSocialComponent, subscribes to its refresh and Facebook events, snapshots
 * the cached entries and selects the Global tab. Each tab change shows the spinner and starts a
 * fire-and-forget refresh request. When the component raises OnLeaderboardsRefreshed,
 * RefreshLeaderboard hides the spinner, re-reads the cache for the current tab only, and hands the
 * view both the new and the previous lists. Error handling is subscribed only while the menu has
 * focus, and every subscription is dropped when the menu leaves the stage.
 */
using System;
using System.Collections.Generic;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Animations;
using UserInterface.Widgets.FlatGrey;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;

using System.Linq;

using EngineOnline.Engine;
using Game.Online;
using Game.Social;
using UserInterface.Menus.Social;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;

using Ixtarex.DeltaDNA;
using UserInterface.Menus.HUD;
using UserInterface.Prompts;

namespace UserInterface.Menus.Leaderboards
{
	/// <summary>
	/// Expected as the push parameter: leaderboardId keys every cache lookup and refresh request,
	/// origin is copied to each view, and forceRefresh applies to tab-change requests once the
	/// first one has been sent.
	/// </summary>
	public class LeaderboardMenuParams
	{
		public string leaderboardId;
		public LeaderboardOrigin origin = LeaderboardOrigin.Unknown;
		public bool forceRefresh = false;
	}

	class LeaderboardMenu : UserInterface.Controls.MenuBase
	{
		/// <summary>
		/// Tabs are added in this enum order, so the cast between a tab index and a Filter holds
		/// only while both orders match (Friends = 0, Clan = 1, Global = 2).
		/// </summary>
		private enum Filter { 	Friends,
			Clan,
			Global }
		
		GameSocialComponent _social = null;
		
		TopBarWindow _window = null;
		ContainerControl _contextualMenuAnchor = null;
		ContainerControl _spinner = null;
		
		LeaderboardMenuParams _data = null;
		Dictionary<Filter, LeaderboardView> _leaderboardFilters = new Dictionary<Filter, LeaderboardView>();
		
		/// <summary>
		/// Stays true until OnPush has selected the first tab, so that first request is forced
		/// whatever _data.forceRefresh says.
		/// </summary>
		bool forceRefreshAtInit = true;
		
		/// <summary>
		/// The last list handed to each view, kept so the next refresh can pass it in as the
		/// previous entries; null until the cache holds that leaderboard.
		/// </summary>
		List< Player > _cachedFriendsEntries = null;
		List< Player > _cachedClanEntries = null;
		List< Player > _cachedGlobalEntries = null;
		
		TabsContainer _tabs = null;
	
		const uint _bgColor = 0x152E43;
		const float _hMargins = 25;
		const float _tabButtonHeight = 68;
		const float _tabButtonPadding = 0;
		const float _tabButtonSpacing = 0;
		const float _tabContentMargins = 0;
		const float _spinnerSize = 100;
		
		public
		LeaderboardMenu()
		{
			IsKeepingBelowVisible = true;
			// The menu unsubscribes from the social component when it leaves the stage, whatever
			// path removed it.
			RemovedFromStage += OnRemoved;
		}
		
		protected override void
		Init()
		{
			base.Init();
			
			var viewport = LocalViewport;
			
			var background = new Sprite();
			AddChild(background);
			Utilities.Draw.DrawRectangle(viewport, _bgColor, background);
			background.Alpha = 0.8f;
			
			var container = new ContainerControl();
			// Sits under the HUD top bar: it is offset down by topBarHeight and is that much
			// shorter than the viewport.
			container.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
			container.X = viewport.X;
			container.Y = viewport.Y + HUD.HUD.topBarHeight;
			container.MouseEnabled = false;
			AddChild(container);
			
			var menuSize = Utilities.MenuUtils.GetMenuSize(viewport, 225);
			_window = new TopBarWindow(menuSize.X, menuSize.Y, "menu.LEADERBOARD".LocString(), TopBarWindow.Style.LargeMenu);
			_window.AnchorReference = AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Middle;
			container.AddChild(_window);
			
			// A layer covering the whole viewport, shared by all three views. It is added after
			// the window container, so it comes later in the child order.
			_contextualMenuAnchor = new ContainerControl();
			_contextualMenuAnchor.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);
			_contextualMenuAnchor.X = viewport.X;
			_contextualMenuAnchor.Y = viewport.Y;
			AddChild(_contextualMenuAnchor);
			
			_tabs = new TabsContainer(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height, TabsContainer.Layout.TopLeftToRight, _tabButtonHeight, _tabButtonPadding, _tabButtonSpacing, _tabContentMargins);
			_tabs.onTabChanged += OnTabChanged;
			_window.content.AddChild(_tabs);
			
			// The three views are identical except for the boolean argument, which is true only
			// for Friends.
			_leaderboardFilters.Add(Filter.Friends, new LeaderboardView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height, _hMargins, _bgColor, true, _contextualMenuAnchor));
			_leaderboardFilters.Add(Filter.Clan, new LeaderboardView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height, _hMargins, _bgColor, false, _contextualMenuAnchor));
			_leaderboardFilters.Add(Filter.Global, new LeaderboardView(_tabs.tabContentBounds.Width, _tabs.tabContentBounds.Height, _hMargins, _bgColor, false, _contextualMenuAnchor));
			
			// Two buttons share the width because the Clan tab is hidden below. With padding and
			// spacing at 0, each button is half the content width, for example 500 for a 1000-wide
			// content.
			int nbButtons = 2;
			float buttonWidth = (_window.content.AnchorBounds.Width - _tabButtonPadding * 2 - (_tabButtonSpacing * (nbButtons - 1))) / nbButtons;
			
			_tabs.AddTab(CreateTabButton(buttonWidth, _tabButtonHeight, "menu.FRIENDS_LEADERBOARD_TAB".LocString()), _leaderboardFilters[Filter.Friends]);
			_tabs.AddTab(CreateTabButton(buttonWidth, _tabButtonHeight, "menu.CLAN_LEADERBOARD_TAB".LocString()), _leaderboardFilters[Filter.Clan]);
			_tabs.AddTab(CreateTabButton(buttonWidth, _tabButtonHeight, "menu.GLOBAL_LEADERBOARD_TAB".LocString()), _leaderboardFilters[Filter.Global]);
			// Index 1 is the Clan tab. It stays registered so indices still line up with Filter.
			_tabs.SetTabVisible(1, false);
			
			foreach (var view in _leaderboardFilters.Values)
			{
				view.visitPlayer += VisitPlayer;
				view.findFriends += ShowFriendsMenu;
				view.connectToFacebook += ConnectToFacebook;
			}
			
			CreateSpinner();
			
			_window.closeButton.onClick += CloseWindow;
			
			// Tapping the dimmed backdrop outside the window closes the menu, the same as the
			// close button.
			background.TouchEnd += (object sender, TouchEventArgs touchEvent) => { CloseWindow(); };
		}
		
		protected override void
		OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
		{
			base.OnPush(sender, e);
			
			// Precondition: Param must be a LeaderboardMenuParams. Otherwise the `as` cast yields
			// null, and the origin loop and every later lookup dereference _data.
			_data = e.Param as LeaderboardMenuParams;
			
			_social = Root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);
			
			foreach (var filter in _leaderboardFilters.Values)
			{
				filter.origin = _data.origin;
			}
			
			if (_social != null)
			{
				_social.OnLeaderboardsRefreshed += RefreshLeaderboard;
				_social.OnFbConnectionResponse += UpdateFacebookStatus;
			
				// These snapshots become the previous lists for the first RefreshLeaderboard of
				// each tab.
				_cachedFriendsEntries = GetCachedEntries(Filter.Friends);
				_cachedClanEntries = GetCachedEntries(Filter.Clan);
				_cachedGlobalEntries = GetCachedEntries(Filter.Global);
				
				// Selecting the tab goes through OnTabChanged, which is where the refresh request
				// is sent. forceRefreshAtInit is cleared only afterwards, so that request is
				// forced. If _social is null, no tab is selected and the flag stays true.
				_tabs.SelectTab((int)(Filter.Global));
				forceRefreshAtInit = false;
			}
		}
		
		protected override void
		OnFocusIn(object sender, EventArgs e)
		{
			base.OnFocusIn(sender, e);
			
			// Views are re-laid out to the current content width on every focus gain.
			foreach (LeaderboardView filter in _leaderboardFilters.Values)
			{
				filter.RefreshEntryWidth(_tabs.tabContentBounds.Width);
			}
			
			if (_social != null)
			{
				// Errors prompt only while this menu has focus, and OnFocusOut removes the handler
				// again. OnRemoved removes it too, which does nothing in C# if the handler is
				// already gone.
				_social.OnError += ShowErrorPrompt;
			}
		}
		
		protected override void
		OnFocusOut(object sender, EventArgs e)
		{
			base.OnFocusOut(sender, e);
			
			if (_social != null)
			{
				_social.OnError -= ShowErrorPrompt;
			}
		}
		
		private void
		OnRemoved(object sender, EventArgs e)
		{
			if (_social != null)
			{
				_social.OnLeaderboardsRefreshed -= RefreshLeaderboard;
				_social.OnFbConnectionResponse -= UpdateFacebookStatus;
				_social.OnError -= ShowErrorPrompt;
			}
		}
		
		private void
		ShowErrorPrompt(string errorLocKey)
		{
			_spinner.Visible = false;
			
			var prompt = new PromptData();
			// The key is a base that gets three suffixes. For example, "err.X" becomes
			// "err.X_TITLE", "err.X_SUBTITLE" and "err.X_DESC".
			prompt.title = (errorLocKey + "_TITLE").LocString();
			prompt.subtitle = (errorLocKey + "_SUBTITLE").LocString();
			prompt.desc = (errorLocKey + "_DESC").LocString();
			prompt.promptType = PromptType.Alert;
			prompt.buttons.Add(new PromptData.ButtonData { name = "menu.OK".LocString(), img = "Menus/assets/png/" + Assets.common.btn_generique_green, callback = null });
			
			Root.PromptManager.ShowPrompt(prompt);
		}
		
		private void
		RefreshLeaderboard()
		{
			_spinner.Visible = false;
			
			// Only the visible tab is updated. The other tabs' snapshots stay as they were until
			// those tabs are refreshed while selected.
			switch ((Filter)_tabs.CurrentTab())
			{
				case Filter.Friends:
				{
					var entries = GetCachedEntries(Filter.Friends);
					// Only the Friends view also receives the Facebook connection state.
					_leaderboardFilters[Filter.Friends].RefreshLeaderboard(entries, _cachedFriendsEntries, _social.ConnectedToFacebook());
					// The new list becomes the previous one for the next refresh.
					_cachedFriendsEntries = entries;
					break;
				}
				
				case Filter.Clan:
				{
					var entries = GetCachedEntries(Filter.Clan);
					_leaderboardFilters[Filter.Clan].RefreshLeaderboard(entries, _cachedClanEntries);
					_cachedClanEntries = entries;
					break;
				}
				
				case Filter.Global:
				{
					var entries = GetCachedEntries(Filter.Global);
					_leaderboardFilters[Filter.Global].RefreshLeaderboard(entries, _cachedGlobalEntries);
					_cachedGlobalEntries = entries;
					break;
				}
			}
		}
		
		private void
		OnTabChanged(int index)
		{
			// The spinner stays up until RefreshLeaderboard, ShowErrorPrompt or
			// UpdateFacebookStatus hides it.
			_spinner.Visible = true;
			
			// call GameSocialComponent here for all filters
			switch ((Filter)index)
			{
				case Filter.Friends:
				{
					// The force flag equals forceRefreshAtInit || _data.forceRefresh. The first
					// request is true; later ones follow the params.
					_social.RefreshLeaderboard(_data.leaderboardId, _social.maxLeaderBoardEntries, LeaderboardFilter.Friends, forceRefreshAtInit ? forceRefreshAtInit : _data.forceRefresh).FireAndForgetTask();
					break;
				}
				case Filter.Clan:
				{
					_social.RefreshLeaderboard(_data.leaderboardId, _social.maxLeaderBoardEntries, LeaderboardFilter.Clan, forceRefreshAtInit ? forceRefreshAtInit : _data.forceRefresh).FireAndForgetTask();
					break;
				}
				case Filter.Global:
				{
					_social.RefreshLeaderboard(_data.leaderboardId, _social.maxLeaderBoardEntries, LeaderboardFilter.Top, forceRefreshAtInit ? forceRefreshAtInit : _data.forceRefresh).FireAndForgetTask();
					break;
				}
			}
		}
		
		private List< Player >
		GetCachedEntries(Filter filter)
		{
			// Reads only the local cache, with no request. The Global tab maps to
			// LeaderboardFilter.Top. The result is a new list copied with ToList, or null when no
			// leaderboard for this id and size is cached.
			switch (filter)
			{
				case Filter.Friends:
				{
					var entries = _social.Leaderboards.FindLeaderboard(_data.leaderboardId, _social.maxLeaderBoardEntries, LeaderboardFilter.Friends);
					return entries != null ? entries.entries.ToList<Player>() : null;
				}
				case Filter.Clan:
				{
					var entries = _social.Leaderboards.FindLeaderboard(_data.leaderboardId, _social.maxLeaderBoardEntries, LeaderboardFilter.Clan);
					return entries != null ? entries.entries.ToList<Player>() : null;
				}
				case Filter.Global:
				{
					var entries = _social.Leaderboards.FindLeaderboard(_data.leaderboardId, _social.maxLeaderBoardEntries, LeaderboardFilter.Top);
					return entries != null ? entries.entries.ToList<Player>() : null;
				}
			}
			
			// Reached only for a value outside the three filters.
			return null;
		}
		
		private void
		VisitPlayer(Player player)
		{
			// The stack is taken before popping, and the same instance is used afterwards.
			var leaderboardStack = MenuStack;
			
			Root.Stage.World.GetGlobalComponent<GameClientComponent>().LoadTycoon(player.info.FedId);
			
			// Pops this menu and everything else above the HUD once the player's tycoon load has
			// been started by their FedId.
			leaderboardStack.PopAllAbove(typeof(HUD.HUD));
		}
		
		private void
		ShowFriendsMenu()
		{
			var leaderboardStack = MenuStack;
			
			// Popping first makes the friends menu, opened on its FindFriends tab, replace the
			// leaderboard instead of stacking on top of it.
			leaderboardStack.PopAllAbove(typeof(HUD.HUD));
			
			var friendsArgs = new FriendsMenuArgs();
			friendsArgs.selectTab = FriendsMenu.Tab.FindFriends;
			
			leaderboardStack.Push(typeof(FriendsMenu), friendsArgs);
		}
		
		private void
		UpdateFacebookStatus(bool connected)
		{
			// Hidden on both outcomes. A failed connection only hides the spinner.
			_spinner.Visible = false;
			
			if (connected)
			{
				GameExt.Record(
					new GameEvent("uiInteraction")
					.AddPlayerProgress(Stage.World.GetPlayerProfile())
					.AddParam("UIAction", "facebookAccountLinked")
					.AddParam("UIName", "leaderboardMenu")
					.AddParam("UILocation", "leaderboardMenu")
					.AddParam("UIType", "popUp")
				);
				
				// After linking, the Friends leaderboard is refetched with force set to true,
				// whatever the params say.
				_social.RefreshLeaderboard(_data.leaderboardId, _social.maxLeaderBoardEntries, LeaderboardFilter.Friends, true).FireAndForgetTask();
			}
		}
		
		private void
		ConnectToFacebook()
		{
			// The spinner is hidden again by UpdateFacebookStatus or ShowErrorPrompt.
			_spinner.Visible = true;
			
			_social.LoginToFacebook();
		}
		
		private void
		CreateSpinner()
		{
			_spinner = new ContainerControl();
			// Covers the content below the tab row, so the buttons stay visible.
			_spinner.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _tabButtonHeight);
			_spinner.Y = _tabButtonHeight;
			
			// Colour 0 at alpha 0.5 gives a half-transparent black dimming layer.
			var bg = Utilities.Draw.DrawRectangle(_spinner.AnchorBounds, 0, null);
			bg.Alpha = 0.5f;
			_spinner.AddChild(bg);
			
			var container = new Spin(_spinnerSize, _spinnerSize, 0.5f, Linear.EaseNone);
			// Centres the spinner. A 1000-wide overlay with the 100-wide spin gives x = (1000 -
			// 100) / 2 = 450.
			container.X = (_spinner.AnchorBounds.Width - container.AnchorBounds.Width) / 2;
			container.Y = (_spinner.AnchorBounds.Height - container.AnchorBounds.Height) / 2;
			container.Start();
			_spinner.AddChild(container);
			
			var image = new BitmapBase(Assets.common.spinner);
			image.Width = _spinnerSize;
			image.Height = _spinnerSize;
			container.spinnyContainer.AddChild(image);
			
			// Added after _tabs, so it comes later than the tabs in the content's child order.
			_window.content.AddChild(_spinner);
		}
		
		private void
		CloseWindow()
		{
			MenuStack.Pop();
		}
		
		private Toggle
		CreateTabButton(float width, float height, string name)
		{
			// Normal is grey text on dark grey, pressed is white text on orange, and the locked
			// state is used for both of the last two Toggle arguments.
			var buttonNormal		= CreateTabButtonState(width, height, name, 0x6E7387, 0x343942);
			var buttonPressed		= CreateTabButtonState(width, height, name, 0xffffff, 0xF0A73A);
			var buttonLocked		= CreateTabButtonState(width, height, name, 0x6E7387, 0xE3982D);
			
			var button 				= new Toggle(width, _tabButtonHeight, buttonPressed, buttonNormal, buttonLocked, buttonLocked, 0);
			button.Name             = "LeaderBoardTab";
            // Keeps the background and text children from taking mouse input.
            button.MouseChildren    = false;
			return button;
		}

		private ContainerControl
		CreateTabButtonState(float width, float height, string text, uint textColor, uint bgColor)
		{
			var container = new ContainerControl();
			container.AnchorBounds = new Rectangle(0, 0, width, height);
			
			// The panel image is nine-sliced with 5-pixel borders, so its corners keep their size
			// at any tab width, and it is tinted to the state's colour.
			var bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, width, height, 5, 5, 5, 5);
			Utilities.Colorize.Tint(bg, bgColor);
			container.AddChild(bg);
			
			var textField = new Textfield();
			textField.FontName = "rajdhani_semibold";
			textField.TextColor = textColor;
			textField.Align = TextFormatAlign.Center;
			textField.VAlign = TextFormatVAlign.Center;
			textField.AntiSpillType = AntiSpillType.None;
			textField.FontSize = 40;
			textField.Width = width;
			textField.Height = height;
			textField.Text = text;
			textField.Multiline = false;
			container.AddChild(textField);
			
			return container;
		}
	}
}

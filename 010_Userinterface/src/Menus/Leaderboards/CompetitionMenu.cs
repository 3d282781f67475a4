/*
 * Shows the active event's leaderboards in a window with two top tabs: a ranked "competition"
 * board and a leaderboard page. The leaderboard page has sub-tabs for the global top list and the
 * friends list. Init builds every view and tab once. OnPush binds the menu to its
 * CompetitionMenuParams and the player's GameSocialComponent, and fills the entry caches from
 * leaderboards already loaded. Data arrives asynchronously: OnFocusIn requests only the ranked
 * board, and the global and friend boards are requested the first time their tab is opened. Each
 * OnLeaderboardsRefreshed event then redraws all three views from the social component's stored
 * data and hides the loading spinner.
 */
using System;
using System.Collections.Generic;
using Game.Social;
using Game.Utils;
using UserInterface.Utilities;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using UserInterface.Menus.EventMenu;
using UserInterface.Widgets;
using System.Linq;
using Ixtarex.Engine.UI.Animation.Easing;
using Game.Data.SemEvents;
using Game.Tutorial;
using UserInterface.Animations;
using UserInterface.Bridges;
using EngineOnline;
using EngineOnline.Engine;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Prompts;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Aspects;
using Game.Online;
using Colorize = UserInterface.Utilities.Colorize;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using UserInterface.Menus.TLEProgressiveRewards;

namespace UserInterface.Menus.Leaderboards {
	/// <summary>
	/// Must receive a CompetitionMenuParams as its push parameter. OnPush, OnFocusIn and
	/// RefreshLeaderboard read _data.currentEvent without a null check.
	/// </summary>
	class CompetitionMenu : MenuBase, IFastAccess {
		private GameSocialComponent _social;
		private TopBarWindow _window;
		private ContainerControl _contextualMenuAnchor, _spinner;
		/// <summary>
		/// Last entry lists handed to each view, one per leaderboard. A view gets both its new and
		/// its previous list. The cache is then replaced by the new list. A list is null while the
		/// social component has no stored data for that leaderboard and filter.
		/// </summary>
		private List<Player> _cachedRankedEntries, _cachedGlobalEntries, _cachedFriendEntries;
		private EventLeaderboardView _rankedLeaderboardView, _globalLeaderboardView, _friendLeaderboardView;
		private ContainerControl _leaderboardContainer, _noEntryContainer;
		private CompetitionMenuParams _data;
		private TabsContainer _tabs;
		private ContainerControl _subTabsContainer;
		private ToggleGroup _subTabs;
		/// <summary>
		/// Set once a global or friends request has been sent, so switching tabs back and forth
		/// does not send it again. Nothing in this class clears them.
		/// </summary>
		private bool _globalLeaderboardRequested = false;
		private bool _friendLeaderboardRequested = false;
		/// <summary>
		/// Maps a sub-tab toggle index to the leaderboard it shows. Index 0 is GlobalLeaderboard
		/// and index 1 is FriendLeaderboard, matching the order of the names in CreateSubTabs.
		/// </summary>
		private readonly Tab[] _subTabsContent = { Tab.GlobalLeaderboard, Tab.FriendLeaderboard };

		/// <summary>
		/// Side of the spinner graphic. It is also the vertical space kept above the global and
		/// friend views for the sub-tab strip and its background.
		/// </summary>
		private const float _spinnerSize = 100f;
		private const uint _bgColor = 0x171B3F;

		/// <summary>
		/// Null when the menu has no Root, so every call through it uses the null-conditional
		/// operator.
		/// </summary>
		private MenuInteractions _interactions => Root?.GetBridge<MenuInteractions>();
		private EventComponent _currentEvent => EventManagerComponent.SafeLoader.Client.ActiveEvent;
		private enum Tab { RankedLeaderboard, GlobalLeaderboard, FriendLeaderboard }

		public CompetitionMenu() {
			IsKeepingBelowVisible = true;
			RemovedFromStage += OnRemoved;
		}

		protected override void Init() {
			base.Init();
			var viewport = LocalViewport;

			Sprite bg = new Sprite();
			AddChild(bg);
			// Dims the full viewport behind the window. Touches on this sprite close the menu (see
			// the end of Init).
			Draw.DrawRectangle(viewport, 0x152E43, bg);
			bg.Alpha = 0.8f;

			// Covers the viewport below the HUD top bar, so the centered window is laid out in the
			// area under the top bar.
			var mask = new ContainerControl {
				AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight),
				X = viewport.X,
				Y = viewport.Y + HUD.HUD.topBarHeight,
				MouseEnabled = false
			};
			AddChild(mask);

			var size = MenuUtils.GetMenuSize(viewport, 0f, 0f);

			_window = new TopBarWindow(1290, size.Y, "menu.COMPETITION".LocString(), TopBarWindow.Style.LargeMenu) {
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Center
			};
			mask.AddChild(_window);

			_contextualMenuAnchor = new ContainerControl {
				AnchorBounds = new Rectangle(0f, 0f, viewport.Width, viewport.Height),
				X = viewport.X,
				Y = viewport.Y,
			};
			AddChild(_contextualMenuAnchor);

			// The ranked view fills the window content minus 10 px. The global and friend views
			// below lose 110 px: the 100 px reserved for the sub-tabs plus the same 10 px.
			_rankedLeaderboardView = new EventLeaderboardView(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - 10f, _contextualMenuAnchor);
			_rankedLeaderboardView.visitPlayer += VisitPlayer;
			_window.content.AddChild(_rankedLeaderboardView);

			// Holds both sub-tab views and the sub-tab strip, and becomes the page of the second
			// top tab.
			_leaderboardContainer = new ContainerControl();
			_window.content.AddChild(_leaderboardContainer);

			_globalLeaderboardView = new EventLeaderboardView(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - 110, _contextualMenuAnchor);
			_globalLeaderboardView.Y = _spinnerSize;
			_globalLeaderboardView.visitPlayer += VisitPlayer;
			_leaderboardContainer.AddChild(_globalLeaderboardView);

			_friendLeaderboardView = new EventLeaderboardView(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - 110, _contextualMenuAnchor);
			_friendLeaderboardView.Y = _spinnerSize;
			_friendLeaderboardView.visitPlayer += VisitPlayer;
			_friendLeaderboardView.Visible = false;
			_leaderboardContainer.AddChild(_friendLeaderboardView);

			// Order matters here. The no-entry panel and then the spinner are added to the content
			// after the views, so they draw on top of them. CreateTabs also needs
			// _rankedLeaderboardView and _leaderboardContainer to exist already.
			CreateNoEntryContainer();
			CreateSpinner();
			CreateTabs();
			CreateSubTabs();

			_window.closeButton.onClick += CloseWindow;
			bg.TouchEnd += (_, touchEvent) => { CloseWindow(); };
		}

		protected override void OnPush(object sender, MenuEventArgs e) {
			base.OnPush(sender, e);
			// As-cast: any other parameter type leaves _data null.
			_data = e.Param as CompetitionMenuParams;
			_social = Root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);
			// With leaderboards disabled for the event, the no-entry panel covers the views, and
			// OnFocusIn never requests data.
			_noEntryContainer.Visible = !_data.currentEvent.LeaderboardsEnabled;
			if (_social != null) {
				_social.OnLeaderboardsRefreshed += RefreshLeaderboard;
				// The global and friends caches come from the same leaderboard id and differ only
				// by filter. The ranked cache uses the event's separate ranked id.
				_cachedGlobalEntries = GetCachedEntries(_data.currentEvent.GlobalLeaderboard, LeaderboardFilter.Top);
				_cachedFriendEntries = GetCachedEntries(_data.currentEvent.GlobalLeaderboard, LeaderboardFilter.Friends);
				_cachedRankedEntries = GetCachedEntries(_data.currentEvent.RankedLeaderboard, LeaderboardFilter.Top);
			}
		}

		protected override void OnPop(object sender, EventArgs e) {
			base.OnPop(sender, e);
			_interactions?.StateChanged(MenusTypes.CompetitionMenu, MenuInteractions.MenuStates.Hidden);
		}

		protected override void OnFocusIn(object sender, EventArgs e) {
			base.OnFocusIn(sender, e);
			// The spinner is shown on every focus-in. It is hidden by the next refresh event, by
			// an error prompt, or at once when leaderboards are disabled.
			_spinner.Visible = true;
			if (_social != null) {
				_social.OnError += ShowErrorPrompt;
				if (_data.currentEvent.LeaderboardsEnabled) {
					// Only the ranked board is requested here. The other two wait for
					// CheckRefreshLeaderboard. The task is not awaited, so results arrive through
					// OnLeaderboardsRefreshed or OnError.
					_social.RefreshLeaderboard(_data.currentEvent.RankedLeaderboard, _social.maxLeaderBoardEntries, LeaderboardFilter.Top, _data.forceRefresh, _data.currentEvent.Score).FireAndForgetTask();
				} else {
					_spinner.Visible = false;
				}
			}
			_interactions?.StateChanged(MenusTypes.CompetitionMenu, MenuInteractions.MenuStates.Shown);
		}

		protected override void OnFocusOut(object sender, EventArgs e) {
			base.OnFocusOut(sender, e);
			if (_social != null) {
				// Errors are only shown as prompts while this menu has focus. The refresh
				// subscription stays until the menu leaves the stage.
				_social.OnError -= ShowErrorPrompt;
			}
		}

		/// <summary>
		/// Detaches every handler this menu added to the social component and its own tab controls.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e) {
			if (_social != null) {
				_social.OnLeaderboardsRefreshed -= RefreshLeaderboard;
				_social.OnError -= ShowErrorPrompt;
			}
			_tabs.onTabChanged -= OnTabChanged;
			_subTabs.onToggleChanged -= OnToggleChanged;
		}

		/// <summary>
		/// Builds three localisation keys from one base key by adding _TITLE, _SUBTITLE and _DESC.
		/// For a base key K, the title text comes from "K_TITLE". The single OK button has no
		/// callback, so it only dismisses the prompt.
		/// </summary>
		private void ShowErrorPrompt(string errorLocKey) {
			_spinner.Visible = false;
			PromptData data = new PromptData();
			data.title = $"{errorLocKey}_TITLE".LocString();
			data.subtitle = $"{errorLocKey}_SUBTITLE".LocString();
			data.desc = $"{errorLocKey}_DESC".LocString();
			data.promptType = PromptType.Alert;
			data.buttons.Add(new PromptData.ButtonData { name = "menu.OK".LocString(), img = $"Menus/assets/png/{common.btn_generique_green}", callback = null });
			Root.PromptManager.ShowPrompt(data);
		}

		/// <summary>
		/// Redraws one view. Only the ranked view gets the event's ranked rewards. The others get
		/// null. The fresh list is fetched first and passed together with the cached one, and only
		/// then does it replace the cache. Swapping these steps would hand the view the same list
		/// twice.
		/// </summary>
		private void RefreshLeaderboard(Tab tab) {
			List<LeaderboardReward> rewards = tab == Tab.RankedLeaderboard ? _data.currentEvent.Data.RankedRewards.ToList() : null;
			string leaderboardId = tab == Tab.GlobalLeaderboard || tab == Tab.FriendLeaderboard ? _data.currentEvent.GlobalLeaderboard : _data.currentEvent.RankedLeaderboard;
			List<Player> cachedEntries = GetCachedEntries(leaderboardId, tab == Tab.FriendLeaderboard ? LeaderboardFilter.Friends : LeaderboardFilter.Top);
			var view = tab == Tab.GlobalLeaderboard ? _globalLeaderboardView : tab == Tab.FriendLeaderboard ? _friendLeaderboardView : _rankedLeaderboardView;
			var entries = tab == Tab.GlobalLeaderboard ? _cachedGlobalEntries : tab == Tab.FriendLeaderboard ? _cachedFriendEntries : _cachedRankedEntries;
			view.RefreshLeaderboard(cachedEntries, entries, rewards);
			if (tab == Tab.GlobalLeaderboard) {
				_cachedGlobalEntries = cachedEntries;
			} else if (tab == Tab.FriendLeaderboard) {
				_cachedFriendEntries = cachedEntries;
			} else {
				_cachedRankedEntries = cachedEntries;
			}
		}

		/// <summary>
		/// Handler for OnLeaderboardsRefreshed. The event carries no id, so all three views are
		/// redrawn from stored data whichever leaderboard actually arrived.
		/// </summary>
		private void RefreshLeaderboard() {
			_spinner.Visible = false;
			RefreshLeaderboard(Tab.RankedLeaderboard);
			RefreshLeaderboard(Tab.GlobalLeaderboard);
			RefreshLeaderboard(Tab.FriendLeaderboard);
		}

		/// <summary>
		/// Looks up stored data only and sends no request. ToList returns a new list, so later
		/// changes to the stored entries do not reach the caches. Returns null when nothing is
		/// stored for this id and filter.
		/// </summary>
		private List<Player> GetCachedEntries(string leaderboardId, LeaderboardFilter filter) {
			var data = _social.Leaderboards.FindLeaderboard(leaderboardId, _social.maxLeaderBoardEntries, filter);
			return data != null ? data.entries.ToList() : null;
		}

		private void ShowProgressiveRewards() {
			MenuStack.Push(typeof(TLEProgressiveRewardsMenu), _data.currentEvent);
		}

		private void VisitPlayer(Player player) {
			// The stack is captured before LoadTycoon, and the menu is popped only if it is still
			// on top. If another menu has been pushed meanwhile, this menu stays.
			MenuStack menuStack = MenuStack;
			Root.Stage.World.GetGlobalComponent<GameClientComponent>().LoadTycoon(player.info.FedId, true);
			// Note: close the current view after transitioning out so that we don't get OnFocusIn/OnFocusOut calls
			if (menuStack.Top is CompetitionMenu) {
				menuStack.Pop();
			}
		}

		private void CloseWindow() {
			MenuStack.Pop();
		}

		private void CreateNoEntryContainer() {
			_noEntryContainer = new ContainerControl {
				AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height)
			};
			_window.content.AddChild(_noEntryContainer);
			// The background image is stretched by the top bar's height and shifted up by the same
			// amount, so it covers the top bar area as well as the content.
			var reward = new BitmapBase(tle.bg_calendar, false, 50f, 50f) {
				Width = _noEntryContainer.AnchorBounds.Width,
				Height = _noEntryContainer.AnchorBounds.Height + _window.topBar.AnchorBounds.Height
			};
			reward.Y = -_window.topBar.AnchorBounds.Height;
			_noEntryContainer.AddChild(reward);
			// Left at X 250 with the width reduced by 500, which leaves a 250 px margin on each
			// side.
			var text = new Textfield {
				Width = _noEntryContainer.AnchorBounds.Width - 500,
				Height = 150,
				X = 250,
				Y = 125,
				Align = TextFormatAlign.CENTER,
				VAlign = TextFormatVAlign.MIDDLE,
				FontSize = 50,
				FontName = "rajdhani_semibold",
				TextColor = 0xFFFFFF,
				AntiSpillType = AntiSpillType.None,
				Multiline = true
			};
			_noEntryContainer.AddChild(text);
			text.Filters = new Filter[] {
				new GlowFilter(new Color32(10, 93, 204, 255), 6, 6, 2, inner: false) { BlurX = 10, BlurY = 10, Strength = 2 }
			};
			// Centered horizontally, 60 px below the text block. Opens the event's progressive
			// rewards menu.
			var btn = MenuUtils.CreateBitmapButton(180, 143, tle.btn_rewards, null, null);
			btn.X = (_noEntryContainer.AnchorBounds.Width - btn.AnchorBounds.Width) / 2;
			btn.Y = text.Y + text.Height + 60;
			btn.onClick += ShowProgressiveRewards;
			_noEntryContainer.AddChild(btn);
			var seeMore = new Textfield {
				Y = btn.Y + btn.AnchorBounds.Height + 10,
				Width = _noEntryContainer.AnchorBounds.Width,
				Height = 80,
				FontName = "rajdhani_semibold",
				TextColor = 0xFFFFFF,
				Align = TextFormatAlign.CENTER,
				VAlign = TextFormatVAlign.TOP,
				FontSize = 40,
				AntiSpillType = AntiSpillType.None,
				Text = "menu.SEE_TIERS_HINT".LocString()
			};
			_noEntryContainer.AddChild(seeMore);
		}

		private void CreateSpinner() {
			_spinner = new ContainerControl {
				AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height),
			};
			// A half-transparent black overlay over the whole content area. It sits behind the
			// centered spinning icon while data loads.
			Sprite bg = Draw.DrawRectangle(_spinner.AnchorBounds, 0);
			bg.Alpha = 0.5f;
			_spinner.AddChild(bg);
			var spinner = new Spin(_spinnerSize, _spinnerSize, 0.5f, Linear.EaseNone);
			spinner.X = (_spinner.AnchorBounds.Width - spinner.AnchorBounds.Width) / 2;
			spinner.Y = (_spinner.AnchorBounds.Height - spinner.AnchorBounds.Height) / 2;
			spinner.Start();
			_spinner.AddChild(spinner);
			var spinnerSprite = new BitmapBase(common.spinner, false, 50f, 50f) {
				Width = _spinnerSize,
				Height = _spinnerSize
			};
			// The bitmap goes into the Spin control's inner container, so it is the part that
			// rotates.
			spinner.spinnyContainer.AddChild(spinnerSprite);
			_window.content.AddChild(_spinner);
		}

		private FancyButton CreateLeaderboardButton(float width, float height) {
			var face = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_darkgrey, width, height, 8, 8, 8, 8);
			var selected = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_darkgrey, width, height, 8, 8, 8, 8);
			// The pressed and selected faces share one tinted sprite, while the normal face stays
			// untinted.
			UserInterface.Utilities.Colorize.Tint(selected, 0, 20);
			var button = new FancyButton(face.Width, face.Height, face, selected, selected);
			var text = new Textfield {
				FontName = "rajdhani_semibold",
				TextColor = 0x7BFDFD,
				Align = TextFormatAlign.LEFT,
				VAlign = TextFormatVAlign.MIDDLE,
				X = 150,
				Width = width - 150,
				Height = button.AnchorBounds.Height,
				FontSize = 45,
				Text = "menu.LEADERBOARD_BUTTON".LocString(),
			};
			button.additionalContent.AddChild(text);
			var iconSprite = new BitmapBase(tle.icon_leaderboard, false, 50f, 50f) {
				Height = height - 20
			};
			// The icon is sized by height (height minus 20) and its width scale is copied from the
			// height scale to keep its proportions. It sits 15 px left of the label, which starts
			// at X 150.
			iconSprite.ScaleX = iconSprite.ScaleY;
			iconSprite.X = text.X - iconSprite.Width - 15;
			iconSprite.Y = (height - iconSprite.Height) / 2;
			button.additionalContent.AddChild(iconSprite);
			return button;
		}

		//
		// Ranked leaderboards
		//
		private void CreateTabs() {
			// Each top tab is about half the width left by the close button, plus 20 px. For a
			// 1290 px window and a 90 px close button, that is (1290 - 90) / 2 + 20 = 620.
			float initialOffset = (_window.Width - _window.closeButton.Width) / 2 + 20;
			float tabHeight = _window.topBar.AnchorBounds.Height;
			_tabs = new TabsContainer(_window.Width, _window.Height, TabsContainer.Layout.TopLeftToRight, tabHeight);
			_tabs.Y = -1;
			_window.topBar.AddChild(_tabs);
			var topBarMask = new ImageSprite($"Menus/assets/png/{common.square_empty}", false) {
				Width = _window.topBar.AnchorBounds.Width,
				Height = _window.Height
			};

			// Clips the tabs to the top bar's width, so the wider backgrounds of the tab states do
			// not spill past the window's sides.
			_tabs.Mask = topBarMask;
			_window.topBar.AddChild(topBarMask);

			var firstTabButton = CreateTabButton(initialOffset, tabHeight, "menu.COMPETITION".LocString());
			// Tab order must follow the Tab enum, because OnTabChanged casts the index. Tab 0 is
			// the ranked view and tab 1 is the leaderboard page, cast as GlobalLeaderboard.
			_tabs.AddTab(firstTabButton, _rankedLeaderboardView);

			var secondTabButton = CreateTabButton(initialOffset, tabHeight, "menu.LEADERBOARD".LocString());
			_tabs.AddTab(secondTabButton, _leaderboardContainer);
			_tabs.onTabChanged += OnTabChanged;
		}

		/// <summary>
		/// Opening the second top tab (index 1 cast to GlobalLeaderboard) sends the global request
		/// the first time. The friends request only happens through the sub-tabs.
		/// </summary>
		private void OnTabChanged(int tabIndex) {
			CheckRefreshLeaderboard((Tab) tabIndex);
		}

		/// <summary>
		/// RankedLeaderboard falls through both branches, because the ranked board is already
		/// requested in OnFocusIn. Nothing happens if the social component is missing.
		/// </summary>
		private void CheckRefreshLeaderboard(Tab tab) {
			if (_social != null) {
				if (tab == Tab.GlobalLeaderboard && !_globalLeaderboardRequested) {
					_globalLeaderboardRequested = true;
					_social.RefreshLeaderboard(_data.currentEvent.GlobalLeaderboard, _social.maxLeaderBoardEntries, LeaderboardFilter.Top, _data.forceRefresh, _data.currentEvent.Score).FireAndForgetTask();
				} else if (tab == Tab.FriendLeaderboard && !_friendLeaderboardRequested) {
					_friendLeaderboardRequested = true;
					_social.RefreshLeaderboard(_data.currentEvent.GlobalLeaderboard, _social.maxLeaderBoardEntries, LeaderboardFilter.Friends, _data.forceRefresh, _data.currentEvent.Score).FireAndForgetTask();
				}
			}
		}

		private Toggle CreateTabButton(float width, float height, string name) {
			var state1 = CreateTabButtonState(width, height, name, 0x61ACE1, $"Menus/assets/png/{common.tab_top_notselected}");
			// state2 uses the dark text and the selected art. It is built with selected: true,
			// which gives it the wider, taller background.
			var state2 = CreateTabButtonState(width, height, name, 0x2E4765, $"Menus/assets/png/{common.tab_top_selected}", false, true);
			var state3 = CreateTabButtonState(width, height, name, 0x61ACE1, $"Menus/assets/png/{common.tab_top_notselected}", true);

			var tabButton = new Toggle(width, height, state2, state1, state3, state3) {
				MouseChildren = false,
				Name = "CompetitionTab"
			};
			return tabButton;
		}

		private ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, bool pressed = false, bool selected = false) {
			var state = new ContainerControl { AnchorBounds = new Rectangle(0, 0, width, height) };
			// The background is widened by this amount and moved left by it, so it runs under the
			// tab's left edge. At width 620, a selected tab is 670 px wide at X -50 and an
			// unselected one is 640 px at X -20.
			int sizeInflationForSelection = (selected ? 50 : 20);
			var bg = new NineSliceSprite(bgImg, width + sizeInflationForSelection, selected ? 200f : height, 0, sizeInflationForSelection, 0, sizeInflationForSelection) {
				X = -sizeInflationForSelection
			};
			state.AddChild(bg);
			bg.MouseEnabled = bg.MouseChildren = false;
			if (pressed) {
				// Darkens the pressed state. The tint amount works out to 20, the same value
				// CreateLeaderboardButton uses.
				Colorize.Tint(bg, 0, 0.2f * 100);
			}
			var textElt = new Textfield {
				FontName = "Raleway_SemiBoldItalic",
				TextColor = textColor,
				X = 20,
				Align = TextFormatAlign.LEFT,
				VAlign = TextFormatVAlign.MIDDLE,
				AntiSpillType = AntiSpillType.None,
				FontSize = 35,
				Width = width - 35,
				Height = height,
				Text = text.ToLocalUpper(),
				Multiline = false
			};
			state.AddChild(textElt);
			return state;
		}

		//
		// Global leaderboards
		//
		private void CreateSubTabs() {
			string[] tabsName = { "menu.GLOBAL_LEADERBOARD_TAB".LocString().ToLocalUpper(), "menu.FRIENDS_LEADERBOARD_TAB".LocString().ToLocalUpper() };

			// The sub-tab strip is 50 px narrower than the content and split evenly between the
			// names. The negative spacing then overlaps the buttons by 30 px.
			float subTabWidth = _window.content.AnchorBounds.Width - 50;
			const int subTabHeight = 80;
			const int spacing = -30;
			float subTabButtonWidth = subTabWidth / tabsName.Length;

			_subTabsContainer = new ContainerControl {
				AnchorBounds = new Rectangle(0f, 0f, subTabWidth, subTabHeight),
				X = _window.content.X + (_window.content.AnchorBounds.Width * 0.5f) - (subTabWidth * 0.5f),
				Y = 10f,
			};
			// Add filling background
			var bgColor = Color32.FromARGB(0xCC171B3F);
			// Fills the 100 px band above the global and friend views, behind the sub-tab strip.
			var bg = new RectangleSprite(new Rectangle(0, 0, _window.content.AnchorBounds.Width, _spinnerSize), bgColor, bgColor, 1, -1, -1) {
				X = _window.content.X,
				Y = 1
			};
			_leaderboardContainer.AddChild(bg);
			_leaderboardContainer.AddChild(_subTabsContainer);

			_subTabs = new ToggleGroup(false);

			foreach (var tabName in tabsName) {
				var subTab = CreateSubTabButton(subTabButtonWidth, subTabHeight, tabName);
				_subTabsContainer.AddChild(subTab);
				_subTabs.AddToggle(subTab);
			}

			var layout = new HorizontalLayout {
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Center,
				HSpacing = spacing,
				Container = _subTabsContainer
			};
			layout.UpdateLayout();

			_subTabs.onToggleChanged += OnToggleChanged;
		}

		/// <summary>
		/// Shows only the view that matches the selected sub-tab, then asks for that leaderboard's
		/// data if it has not been requested yet.
		/// </summary>
		private void OnToggleChanged(int index) {
			var selectedTab = _subTabsContent[index];
			_globalLeaderboardView.Visible = selectedTab == Tab.GlobalLeaderboard;
			_friendLeaderboardView.Visible = selectedTab == Tab.FriendLeaderboard;

			CheckRefreshLeaderboard(selectedTab);
		}

		private Toggle CreateSubTabButton(float width, float height, string name) {
			var state1 = CreateSubTabButtonState(width, height, name, 0x89E3F3, common.bg_tab);
			var state2 = CreateSubTabButtonState(width, height, name, 0xD9E9F6, common.tab_selected);
			var state3 = CreateSubTabButtonState(width, height, name, 0x555555, common.tab_selected);
			// The fourth state is the only one whose background gets a colour tint. The other
			// three pass the default colour.
			var state4 = CreateSubTabButtonState(width, height, name, 0x34424E, common.bg_tab, 0x555555);

			var tabButton = new Toggle(width, height, state2, state1, state3, state4) {
				MouseChildren = false
			};
			return tabButton;
		}

		private ContainerControl CreateSubTabButtonState(float width, float height, string text, uint textColor, string bgImg, uint bgColor = 0xFFFFFF) {
			var state = new ContainerControl { AnchorBounds = new Rectangle(0, 0, width, height) };
			var bg = new NineSliceSprite("Menus/assets/png/" + bgImg, width, height, 10, 27, 14, 27);
			// White is the "no tint" value. Passing any other colour tints the nine-slice
			// background fully.
			if (bgColor != 0xFFFFFF) Colorize.Tint(bg, bgColor, amount: 100f);
			state.AddChild(bg);
			var textElt = new Textfield {
				FontName = "rajdhani_semibold",
				TextColor = textColor,
				Align = TextFormatAlign.CENTER,
				VAlign = TextFormatVAlign.MIDDLE,
				AntiSpillType = AntiSpillType.None,
				FontSize = 35,
				Width = width,
				Height = height,
				Text = text,
				Multiline = false
			};
			state.AddChild(textElt);

			return state;
		}
	}
}

/*
 * Builds and runs a market screen: a scrolling grid of sale slots on the left and a scrolling
 * friends list on the right, inside a window placed below the HUD top bar. Init creates every
 * control once, and OnPush subscribes to the market bridge, the social component and the menu
 * stack before RefreshMarket and RefreshFriends rebuild the _slots and _friends lists. Both
 * ScrollingLists pull row data by index from those lists through OnSlotData and OnFriendSetData. A
 * slot tap either starts a buy, when the player is visiting another market, or acts on the slot's
 * state in the player's own market: friends menu, gem-unlock popup, OfferMenu, collect, or the
 * edit-offer popup. Cleanup is split: OnRemoved drops the bridge, popup and social handlers and
 * cancels the buy token, while OnPop drops the list, button and stack handlers.
 */
using EngineOnline.Engine;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using List = Ixtarex.Engine.UI.Controls.List;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game;
using Game.Components;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Market;
using Game.Components.PlayerProfile;
using Game.Components.Utils;
using Game.Data;
using Game.Online;
using Game.Social;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Bridges.Market;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Menus.Offer;
using UserInterface.Menus.Social;
using UserInterface.Popups;
using UserInterface.Prompts;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Widgets;
using UserInterface;
using System.Threading;
using UserInterface.Menus.Market;
using UserInterface.Menus;
using UserInterface.Menus.HUD;

namespace UserInterface.Menus.Market
{
	public class MarketMenu : MenuBase
	{
		/// <summary>
		/// Its token is passed to every Buy request made from this menu, and OnRemoved cancels it
		/// when the menu leaves the stage.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// Prefers the game client's CurrentPlayerFedId. It falls back to the authenticated FedId
		/// when the client is not a GameClientComponent or its id is null.
		/// </summary>
		private EngineOnline.OnlinePlatform.Credential CurrentPlayerCredential
		{
			get
			{
				Game.Online.GameClientComponent gameClientComponent = base.Stage.World.GetClient() as Game.Online.GameClientComponent;
				return ((gameClientComponent != null) ? gameClientComponent.CurrentPlayerFedId : null) ?? base.Stage.World.GetAuthentication().FedId;
			}
		}

		/// <summary>
		/// Resolved again on every read, so it follows the same client-then-authentication fallback
		/// as CurrentPlayerCredential.
		/// </summary>
		private Game.Components.PlayerProfile.PlayerProfileComponent CurrentPlayerProfileComponent
		{
			get
			{
				return base.Stage.World.GetProfileComponent<Game.Components.PlayerProfile.PlayerProfileComponent>(this.CurrentPlayerCredential);
			}
		}

		public MarketMenu()
		{
			base.IsKeepingBelowVisible = true;
		}

		/// <summary>
		/// Only builds controls and hooks list and button handlers; market and friend data arrive
		/// later in OnPush. The window must exist and be added before the slot grid and friends
		/// list, because both are sized from _window.content.AnchorBounds.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			this._marketBridge = base.Root.GetBridge<MarketBridge>();
			Rectangle localViewport = base.LocalViewport;
			ContainerControl menuArea = new ContainerControl();
			// The area loses topBarHeight from its height and is shifted down by the same amount,
			// so the centred window sits in the space left under the HUD bar.
			menuArea.AnchorBounds = new Rectangle(0f, 0f, localViewport.Width, localViewport.Height - HUD.HUD.topBarHeight);
			menuArea.X = localViewport.X;
			menuArea.Y = localViewport.Y + HUD.HUD.topBarHeight;
			menuArea.MouseEnabled = false;
			base.AddChild(menuArea);
			Vector2 menuSize = MenuUtils.GetMenuSize(localViewport, 0f, 0f);
			this._window = new PlainWindow(menuSize.X, menuSize.Y, 82f);
			this._window.AnchorReference = AnchorReference.Parent;
			this._window.HAnchor = HorizontalAnchor.CENTER;
			this._window.VAnchor = VerticalAnchor.CENTER;
			this._window.closeButton.Visible = false;
			menuArea.AddChild(this._window);
			// The background is moved up 89 units and made _hMargins (30) taller than the menu
			// height.
			BitmapBase background = new BitmapBase(market.bg_market, false, 50f, 50f);
			background.Y = -89f;
			background.Width = menuSize.X;
			background.Height = menuSize.Y + _hMargins;
			this._window.content.AddChild(background);
			// This close button replaces the window's own one, which is hidden above, and
			// CloseMenu also tells the bridge the market is closing.
			this.closeButton = MenuUtils.CreateBitmapButton(40f, 40f, common.btn_close_purple, null, null, 100f, 0f);
			this.closeButton.onClick += new FancyButton.OnClick(this.CloseMenu);
			this._window.topBar.AddChild(this.closeButton);
			// Places the button 55 units in from the right: X = content width − button width − 55.
			// For example, a content width of 1800 and a button width of 40 give X = 1705.
			this.closeButton.X = this._window.content.AnchorBounds.Width - this.closeButton.AnchorBounds.Width - 55f;
			this.closeButton.Y = 20f;
			this._urlText = new TextBase();
			this._urlText.Name = "_urlText";
			this._urlText.FontSize = 35;
			this._urlText.Width = this._window.content.AnchorBounds.Width;
			this._urlText.FontName = "rajdhani_semibold";
			this._urlText.TextColor = 1776150U;
			this._urlText.Align = TextFormatAlign.LEFT;
			this._urlText.VAlign = TextFormatVAlign.CENTER;
			this._urlText.MouseEnabled = false;
			this._urlText.AntiSpillType = AntiSpillType.Squeeze;
			this._urlText.X = 50f;
			this._urlText.Y = 36f;
			this._window.topBar.AddChild(this._urlText);
			// Starts as the player's own market label; UpdateEmpireName overwrites it in OnPush
			// according to whose market is shown.
			this._urlText.Text = "menu.MARKET_URL_TEXT".LocString(new object[]
			{
				"menu.MY_MARKET".LocString()
			});
			// The static width is set before the grid creates any slot view, so every view built
			// afterwards uses 441.
			MarketSlotView.width = 441f;
			GridLayout slotsLayout = new GridLayout
			{
				Orientation = GridLayout.GridLayoutOrientation.Vertical,
				CellWidth = 0.33f,
				CellHeight = 0.33f,
				VSpacing = 0f,
				HSpacing = 0f,
				HAnchor = HorizontalAnchor.LEFT,
				VAnchor = VerticalAnchor.TOP
			};
			// The inner bounds trim 60 from the width and _vMargins from the height. The outer
			// bounds reach one slot height above and below the window, e.g. with a slot height of
			// 300 and a menu height of 900 they span −300 to 1200.
			Rectangle innerBounds = new Rectangle(0f, 0f, this._window.content.AnchorBounds.Width - 60f, this._window.content.AnchorBounds.Height - _vMargins);
			Rectangle outerBounds = new Rectangle(0f, -MarketSlotView.height, this._window.content.AnchorBounds.Width, menuSize.Y + MarketSlotView.height * 2f);
			RectangleSprite slotsMask = new RectangleSprite(new Rectangle(0f, 0f, this._window.content.AnchorBounds.Width, this._window.content.AnchorBounds.Height), Color32.Black, Color32.Black, 1f, -1f, -1f)
			{
				MouseChildren = false,
				MouseEnabled = false
			};
			// Rows come from _slots through OnSlotData, and taps go to OnSlotTapped. The mask is
			// added as a child so scrolled content is clipped to the window's content rectangle.
			this._slotsView = new ScrollingList(typeof(MarketSlotView))
			{
				Layout = slotsLayout,
				InnerBounds = innerBounds,
				OuterBounds = outerBounds,
				Mask = slotsMask
			};
			this._slotsView.X = _hMargins;
			this._slotsView.Y = _vMargins;
			this._slotsView.ItemCreated += new List.ItemCreatedDelegate(this.OnItemCreated);
			this._slotsView.ItemData += new List.ItemDataDelegate(this.OnSlotData);
			this._slotsView.ItemTap += new List.ItemTapDelegate(this.OnSlotTapped);
			this._slotsView.AddChild(slotsMask);
			this._window.content.AddChild(this._slotsView);
			// Anchored to the right edge of the content with a fixed width of 555; it holds the
			// 70-unit header and the friends list under it.
			this._rightPanelContainer = new ContainerControl();
			this._rightPanelContainer.AnchorBounds = new Rectangle(0f, 0f, _rigthPanelWidth, this._window.content.AnchorBounds.Height);
			this._rightPanelContainer.AnchorReference = AnchorReference.Parent;
			this._rightPanelContainer.HAnchor = HorizontalAnchor.RIGHT;
			this._rightPanelContainer.VAnchor = VerticalAnchor.CENTER;
			this._window.content.AddChild(this._rightPanelContainer);
			this._rightPanelHeader = new ContainerControl();
			this._rightPanelHeader.AnchorReference = AnchorReference.Parent;
			this._rightPanelHeader.HAnchor = HorizontalAnchor.RIGHT;
			this._rightPanelHeader.VAnchor = VerticalAnchor.TOP;
			this._rightPanelHeader.AnchorBounds = new Rectangle(0f, 0f, _rigthPanelWidth, 70f);
			this._rightPanelContainer.AddChild(this._rightPanelHeader);
			this._titleList = new TextBase();
			this._titleList.Name = "_titleList";
			this._titleList.Width = _rigthPanelWidth;
			this._titleList.FontName = "Raleway_SemiBoldItalic";
			this._titleList.Align = TextFormatAlign.LEFT;
			this._titleList.AntiSpillType = AntiSpillType.Expand;
			this._titleList.TextColor = 16777215U;
			this._titleList.FontSize = 38;
			this._titleList.Text = "menu.MY_FRIENDS".LocString();
			this._titleList.X = _rigthPanelLeftMargin;
			this._titleList.Y = 20f;
			this._titleList.MouseEnabled = false;
			this._rightPanelHeader.AddChild(this._titleList);
			VerticalLayout friendsLayout = new VerticalLayout
			{
				VSpacing = 15f,
				HSpacing = 0f,
				HAnchor = HorizontalAnchor.LEFT,
				VAnchor = VerticalAnchor.TOP
			};
			// The inner height leaves out the header and _vMargins, while the outer and mask
			// heights leave out only the header. For a content height of 900: inner 820, outer
			// 830.
			Rectangle friendsInnerBounds = new Rectangle(0f, 0f, _rigthPanelWidth, this._window.content.AnchorBounds.Height - this._rightPanelHeader.AnchorBounds.Height - _vMargins);
			Rectangle friendsOuterBounds = new Rectangle(0f, 0f, _rigthPanelWidth, this._window.content.AnchorBounds.Height - this._rightPanelHeader.AnchorBounds.Height);
			RectangleSprite friendsMask = new RectangleSprite(new Rectangle(0f, 0f, _rigthPanelWidth, this._window.content.AnchorBounds.Height - this._rightPanelHeader.AnchorBounds.Height), Color32.Black, Color32.Black, 1f, -1f, -1f)
			{
				MouseChildren = false,
				MouseEnabled = false
			};
			this._friendsView = new ScrollingList(typeof(MarketFriendsView))
			{
				Layout = friendsLayout,
				InnerBounds = friendsInnerBounds,
				OuterBounds = friendsOuterBounds
			};
			this._friendsView.ItemTap += new List.ItemTapDelegate(this.SelectFriend);
			this._friendsView.ItemData += new List.ItemDataDelegate(this.OnFriendSetData);
			this._friendsView.X = _rigthPanelLeftMargin;
			this._friendsView.Y = this._rightPanelHeader.AnchorBounds.Height;
			this._friendsView.Mask = friendsMask;
			// The list starts under the header, so the mask is moved down by the same height to
			// line up with it.
			friendsMask.Y = this._rightPanelHeader.AnchorBounds.Height;
			this._rightPanelContainer.AddChild(friendsMask);
			this._rightPanelContainer.AddChild(this._friendsView);
			// Added to the menu itself rather than the window and kept hidden until a tap on an
			// unsold offer in the player's own market calls Show.
			this._editOffer = new EditOfferPopup(localViewport);
			this._editOffer.HAnchor = HorizontalAnchor.CENTER;
			this._editOffer.VAnchor = VerticalAnchor.CENTER;
			this._editOffer.Visible = false;
			base.AddChild(this._editOffer);
			// Built once here; PayForSlot later fills in the price and shows it.
			this.CreateConfirmAddSlotPopup();
			// OnRemoved is where the OnPush subscriptions are released.
			base.RemovedFromStage += new EventHandler(this.OnRemoved);
		}

		/// <summary>
		/// Centres each new slot view's pivot.
		/// </summary>
		private void OnItemCreated(object sender, ListViewItemEventArgs e)
		{
			e.DisplayItem.NormalizedPivot = new Vector2(0.5f, 0.5f);
		}

		/// <summary>
		/// The InventoryBridge kept in _bridge is separate from _inventoryBridge set in OnPush;
		/// OnRemoveOffer also uses it to raise errors.
		/// </summary>
		protected override void RegisterBaseListeners()
		{
			base.RegisterBaseListeners();
			this._bridge = base.Root.GetBridge<InventoryBridge>();
			this._bridge.Inventory.OnWithdrawalPrompt += new InventoryComponent.ResolverHandler(this.ListenToCLosePopup);
		}

		/// <summary>
		/// Clearing _bridge makes a second call a no-op.
		/// </summary>
		protected override void UnregisterBaseListeners()
		{
			base.UnregisterBaseListeners();
			if (this._bridge != null)
			{
				this._bridge.Inventory.OnWithdrawalPrompt -= new InventoryComponent.ResolverHandler(this.ListenToCLosePopup);
				this._bridge = null;
			}
		}

		/// <summary>
		/// Hooks OnPopupClose to whatever overlay popup is current when the withdrawal prompt
		/// fires. If there is none, nothing is hooked and no refresh follows; the resolver is not
		/// used.
		/// </summary>
		private void ListenToCLosePopup(InventoryComponent.IResolver resolver)
		{
			if (base.Root != null && base.Root.PopupManager != null && base.Root.PopupManager.CurrentOverlayPopup != null)
			{
				base.Root.PopupManager.CurrentOverlayPopup.PopupClose += new PopupBase.OnPopupClose(this.OnPopupClose);
			}
		}

		/// <summary>
		/// Detaches from the popup that is current at this moment, then rebuilds the slots from a
		/// fresh GetMarket.
		/// </summary>
		private void OnPopupClose(PopupBase popup)
		{
			if (base.Root.PopupManager.CurrentOverlayPopup != null)
			{
				base.Root.PopupManager.CurrentOverlayPopup.PopupClose -= new PopupBase.OnPopupClose(this.OnPopupClose);
			}
			this.RefreshMarket(this._marketBridge.GetMarket());
		}

		/// <summary>
		/// e.ItemIndex indexes _friends in its sorted order from RefreshFriends; the view also gets
		/// the current credential and the bridge's VisitAi flag.
		/// </summary>
		private void OnFriendSetData(object sender, ListViewItemEventArgs e)
		{
			MarketFriendsView marketFriendsView = e.DisplayItem as MarketFriendsView;
			marketFriendsView.SetContent(this._friends[e.ItemIndex], this.CurrentPlayerCredential, this._marketBridge.VisitAi);
		}

		/// <summary>
		/// A tap on an already selected entry does nothing. Otherwise this menu is popped if it is
		/// on top, and the game client loads the tapped player's tycoon by FedId; the AI entry is
		/// loaded the same way.
		/// </summary>
		private void SelectFriend(object sender, ListViewItemEventArgs e)
		{
			MarketFriendsView marketFriendsView = e.DisplayItem as MarketFriendsView;
			if (marketFriendsView.Selected)
			{
				return;
			}
			PlayerUtils.IsFromMarketOrNewsPaper = true;
			Game.Online.GameClientComponent globalComponent = base.Stage.World.GetGlobalComponent<Game.Online.GameClientComponent>();
			if (base.MenuStack != null && base.MenuStack.Top is MarketMenu)
			{
				base.MenuStack.Pop();
			}
			if (globalComponent != null)
			{
				globalComponent.LoadTycoon((EngineOnline.OnlinePlatform.Credential)this._friends[e.ItemIndex].info.FedId, true);
			}
		}

		/// <summary>
		/// A Param that is not a BuildingComponent leaves _building null. The bridge, popup and
		/// social handlers added here are released in OnRemoved, and StackChanged is released in
		/// OnPop.
		/// </summary>
		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
			if (e.Param != null)
			{
				this._building = (e.Param as BuildingComponent);
			}
			this._inventoryBridge = base.Root.GetBridge<InventoryBridge>();
			this._playerBridge = base.Root.GetBridge<PlayerProfileBridge>();
			// Looked up with the authenticated FedId, not CurrentPlayerCredential, so the friends
			// list is the signed-in user's own.
			this._social = base.Root.Stage.World.GetSocial().GetUserComponent<Game.Social.GameSocialComponent>(base.Stage.World.GetAuthentication().FedId);
			if (this._marketBridge != null)
			{
				this._marketBridge.MarketChanged += new EventHandler(this.OnMarketChanged);
				this._marketBridge.BuyOfferCompleted += new BuyOfferCompletedDelegate(this.OnBuyOfferCompleted);
				this._marketBridge.SkippedAdTimer += new EventHandler<bool>(this.OnSkippedAdTimer);
				this._editOffer.RemoveOffer += new RemoveOfferDelegate(this.RemoveOffer);
				this._editOffer.AdvertiseOffer += new AdvertiseOfferDelegate(this.AdvertiseOffer);
				base.MenuStack.StackChanged += new MenuStackEventHandler(this.StackChanged);
				MarketVO market = this._marketBridge.GetMarket();
				this.RefreshMarket(market);
			}
			if (this._social != null)
			{
				this._social.OnFriendsRefreshed += new Game.Social.GameSocialComponent.FriendsRefreshedDelegate(this.RefreshFriends);
				// The server refresh is not awaited. RefreshFriends runs now with cached friends
				// and again when OnFriendsRefreshed fires.
				this._social.RefreshFriends(false).FireAndForgetTask();
				this.RefreshFriends();
			}
			this.UpdateEmpireName();
			base.Interactions?.StateChanged(MenusTypes.MENU_MARKET, MenuInteractions.MenuStates.Shown);
		}

		/// <summary>
		/// All three arguments are localization keys. The single OK button has a null callback, so
		/// it only dismisses the prompt.
		/// </summary>
		private void ShowErrorPrompt(string title, string subtitle, string desc)
		{
			PromptData promptData = new PromptData();
			promptData.title = title.LocString();
			promptData.subtitle = subtitle.LocString();
			promptData.desc = desc.LocString();
			promptData.promptType = PromptType.Alert;
			promptData.buttons.Add(new PromptData.ButtonData
			{
				name = "menu.OK".LocString(),
				img = "Menus/assets/png/" + common.btn_generique_green,
				callback = null
			});
			base.Root.PromptManager.ShowPrompt(promptData);
		}

		/// <summary>
		/// Cancelling the token sits inside the bridge check, so it happens only when Init found a
		/// MarketBridge.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e)
		{
			if (this._marketBridge != null)
			{
				this._marketBridge.MarketChanged -= new EventHandler(this.OnMarketChanged);
				this._marketBridge.BuyOfferCompleted -= new BuyOfferCompletedDelegate(this.OnBuyOfferCompleted);
				this._marketBridge.SkippedAdTimer -= new EventHandler<bool>(this.OnSkippedAdTimer);
				this._editOffer.RemoveOffer -= new RemoveOfferDelegate(this.RemoveOffer);
				this._editOffer.AdvertiseOffer -= new AdvertiseOfferDelegate(this.AdvertiseOffer);
				cancellationTokenSource.Cancel();
			}
			if (this._social != null)
			{
				this._social.OnFriendsRefreshed -= new Game.Social.GameSocialComponent.FriendsRefreshedDelegate(this.RefreshFriends);
			}
		}

		/// <summary>
		/// Removes the handlers added in Init and CreateConfirmAddSlotPopup, plus the StackChanged
		/// handler from OnPush.
		/// </summary>
		protected override void OnPop(object sender, EventArgs e)
		{
			base.OnPop(sender, e);
			base.Interactions?.StateChanged(MenusTypes.MENU_MARKET, MenuInteractions.MenuStates.Hidden);
			base.MenuStack.StackChanged -= new MenuStackEventHandler(this.StackChanged);
			this._friendsView.ItemTap -= new List.ItemTapDelegate(this.SelectFriend);
			this._friendsView.ItemData -= new List.ItemDataDelegate(this.OnFriendSetData);
			this._slotsView.ItemCreated -= new List.ItemCreatedDelegate(this.OnItemCreated);
			this._slotsView.ItemData -= new List.ItemDataDelegate(this.OnSlotData);
			this._slotsView.ItemTap -= new List.ItemTapDelegate(this.OnSlotTapped);
			this.closeButton.onClick -= new FancyButton.OnClick(this.CloseMenu);
			this._addSlotPopupButton.onClick -= new FancyButton.OnClick(this.OnConfirmAddSlot);
			this._addSlotPopup.closeButton.onClick -= new FancyButton.OnClick(this.HideConfirmAddSlotPopup);
			this._addSlotPopupBlocker.TouchTap -= new TouchEventHandler(this.HideConfirmOrderCancelPopup);
		}

		/// <summary>
		/// Puts the AI entry first, then valid friends who are not hidden and whose level is at
		/// least the unlock level of "menu_trading" (0 if that building is absent, which lets every
		/// friend through). The list is then sorted by level, descending. Example: unlock level 5,
		/// friends at 3, 7 and 9, AI at 8 gives 9, AI, 7; the AI entry is never filtered by level.
		/// </summary>
		private void RefreshFriends()
		{
			int level = Game.Data.Buildings.Table.Where((Building t) => t.ID == "menu_trading").FirstOrDefault<Building>()?.UnlockLevel ?? 0;
			this._friends = new List<Game.Social.Player>();
			this._friends.Add(this._marketBridge.GetAiFriendPlayerInfo());
			this._friends.AddRange(from o in this._social.Friends.validProfileFriends
			where !this._playerBridge.PlayerProfile.IsHiddenFriend(o.connection.FedId) && o.info.Level >= level
			select o);
			// OrderByDescending is stable, so on equal levels the AI entry stays ahead of friends.
			this._friends = this._friends.OrderByDescending((Game.Social.Player o) => o.info.Level).ToList<Game.Social.Player>();
			// ItemCount is assigned only when the count differs.
			if (this._friendsView.ItemCount != this._friends.Count)
			{
				this._friendsView.ItemCount = this._friends.Count;
			}
		}

		/// <summary>
		/// Chooses the shown name in three cases: the localized NPC name for the AI, the
		/// "EmpireName" matcher value for a visited player (the default name if it is missing or
		/// empty), or the own-market label. ApplyIdealFont is applied only in the first two cases.
		/// </summary>
		private void UpdateEmpireName()
		{
			string text = null;
			LocalizationComponent globalComponent = base.Stage.World.GetGlobalComponent<LocalizationComponent>();
			if (this._marketBridge.VisitAi)
			{
				text = "menu.NPC_EMPIRE_NAME".LocString(false);
				text = globalComponent.ApplyIdealFont(text);
			}
			else if (this._marketBridge.VisitPlayer)
			{
				Game.Online.GameClientComponent gameClientComponent = base.Stage.World.GetClient() as Game.Online.GameClientComponent;
				text = (((gameClientComponent != null) ? gameClientComponent.CurrentMatchers : null)?.SafeGetString("EmpireName", string.Empty) ?? string.Empty);
				text = globalComponent.ApplyIdealFont(string.IsNullOrEmpty(text) ? "menu.DEFAULT_EMPIRE_NAME".LocString(false) : text);
			}
			else
			{
				text = "menu.MY_MARKET".LocString(false);
			}
			// Catches a localization lookup that came back empty in any branch.
			if (string.IsNullOrEmpty(text))
			{
				text = "menu.DEFAULT_EMPIRE_NAME".LocString(false);
			}
			this._urlText.Text = "menu.MARKET_URL_TEXT".LocString(new object[]
			{
				text
			});
		}

		/// <summary>
		/// Passes only the slot index; the outcome returns in OnRemoveOffer.
		/// </summary>
		private void RemoveOffer(object sender, RemoveOfferEventArgs args)
		{
			this._marketBridge.RemoveOffer(args.SlotIndex, new Action<MarketOperationResponse>(this.OnRemoveOffer));
		}

		/// <summary>
		/// Only a failure that carries a message is raised as a game error through the inventory
		/// component; other responses are ignored here.
		/// </summary>
		private void OnRemoveOffer(MarketOperationResponse response)
		{
			if (response.IsFailure && response.ErrorMessage != null)
			{
				this._bridge.Inventory.RaiseGameError(new SimpleGameError(response.ErrorMessage));
			}
		}

		/// <summary>
		/// Fire-and-forget call with no response handler.
		/// </summary>
		private void AdvertiseOffer(object sender, AdvertiseOfferEventArgs args)
		{
			this._marketBridge.Advertise(args.SlotIndex);
		}

		/// <summary>
		/// The post-offer handler is hooked while OfferMenu is on the stack. It is added on Push
		/// and removed on Pop so that a posted offer goes into the slot in _selected.
		/// </summary>
		private void StackChanged(object sender, MenuEventArgs e)
		{
			if (base.MenuStack != null && e.Type == MenuEvent.Push)
			{
				// The lookup finds an OfferMenu anywhere on the stack, so each Push event while
				// one is present adds one subscription.
				OfferMenu offerMenu = base.MenuStack.GetMenuByType(typeof(OfferMenu)) as OfferMenu;
				if (offerMenu != null)
				{
					offerMenu.onPostOffer += new OfferMenu.OnPostOffer(this.OnPostOffer);
					return;
				}
			}
			else if (base.MenuStack != null && e.Type == MenuEvent.Pop)
			{
				OfferMenu offerMenu = base.MenuStack.GetMenuByType(typeof(OfferMenu)) as OfferMenu;
				if (offerMenu != null)
				{
					offerMenu.onPostOffer -= new OfferMenu.OnPostOffer(this.OnPostOffer);
				}
			}
		}

		/// <summary>
		/// _selected is set by OnSlotTapped before OfferMenu is pushed, so the offer lands in the
		/// tapped slot.
		/// </summary>
		private void OnPostOffer(UserInterface.Bridges.Market.Offer offer)
		{
			this._marketBridge.AddOffer(this._selected, offer);
		}

		/// <summary>
		/// A missing view is created from the slot and returned without calling SetContent. An
		/// existing view is refreshed, and if the edit popup is open while this slot's offer is
		/// sold, the popup is told the index.
		/// </summary>
		private void OnSlotData(object sender, ListViewItemEventArgs e)
		{
			MarketSlot marketSlot = this._slots[e.ItemIndex];
			if (e.DisplayItem == null)
			{
				e.DisplayItem = new MarketSlotView(marketSlot);
				return;
			}
			MarketSlotView marketSlotView = e.DisplayItem as MarketSlotView;
			marketSlotView.SetContent(marketSlot, this._marketBridge.VisitPlayer);
			if (marketSlot.offer != null && this._editOffer.Visible && marketSlot.offer.Sold)
			{
				this._editOffer.OnSoldOffer(e.ItemIndex);
			}
		}

		/// <summary>
		/// The Tapped flag stops repeat taps on a view while its buy is in flight. _selected is
		/// stored before branching because OnPostOffer and Collect read it later.
		/// </summary>
		private void OnSlotTapped(object sender, ListViewItemEventArgs e)
		{
			MarketSlotView marketSlotView = e.DisplayItem as MarketSlotView;
			if (marketSlotView.Tapped)
			{
				return;
			}
			this._selected = e.ItemIndex;
			if (this._marketBridge.VisitPlayer)
			{
				// A buy starts only for an unsold offer whose UnlockLevel is at or below the
				// player's level. An offer at level 12 seen by a level-10 player just gets the
				// Bump below.
				if (marketSlotView.data.offer != null && !marketSlotView.data.offer.Sold && marketSlotView.data.offer.UnlockLevel <= this._playerBridge.GetPlayerInfos().PlayerLevel)
				{
					marketSlotView.StartAnim();
					marketSlotView.Tapped = true;
					// This handler is added on the first pending buy tap and removes itself in
					// OnTransactionComplete once no buy is pending. It sits next to the permanent
					// OnBuyOfferCompleted that was hooked in OnPush.
					if (this._pendingBuys++ == 0)
					{
						this._marketBridge.BuyOfferCompleted += new BuyOfferCompletedDelegate(this.OnTransactionComplete);
					}
					// Uses the shared token that OnRemoved cancels.
					this._marketBridge.Buy(this._selected, this.cancellationTokenSource.Token);
				}
			}
			else
			{
				switch (marketSlotView.data.state)
				{
				// Clears menus above the HUD before pushing FriendsMenu.
				case MarketSlotState.FbLocked:
					MenuStack menuStack = base.Stage.GetRoot().MenuStack;
					menuStack.PopAllAbove(typeof(HUD.HUD));
					menuStack.Push(typeof(FriendsMenu), new object[0]);
					break;
				case MarketSlotState.GemLocked:
					// Only shows the price; the gems are spent when OnConfirmAddSlot calls
					// AddSlotGems.
					this.PayForSlot(marketSlotView.data.costToUnlock);
					break;
				case MarketSlotState.Unlocked:
					// An empty slot opens OfferMenu with the product storage; without an inventory
					// or storage nothing happens. A sold offer is collected, and an unsold one
					// opens the edit popup.
					if (marketSlotView.data.offer == null)
					{
						InventoryComponent inventoryComponent = this._inventoryBridge.Inventory;
						Game.Components.Gameplay.Buildings.StorageComponent productStorage = (inventoryComponent != null) ? inventoryComponent.GetProductStorage() : null;
						if (productStorage != null)
						{
							base.MenuStack.Push(typeof(OfferMenu), productStorage);
						}
					}
					else if (marketSlotView.data.offer.Sold)
					{
						this._marketBridge.Collect(this._selected);
					}
					else
					{
						this._editOffer.Show(this._selected, marketSlotView.data.offer);
					}
					break;
				}
			}
			(this._slotsView.GetItemByDataIndex(this._selected) as MarketSlotView)?.Bump();
		}

		/// <summary>
		/// Two quick buys raise _pendingBuys to 2 with one handler added; the first completion
		/// drops it to 1, and the second to 0, which detaches the handler. The clamp keeps an extra
		/// completion from driving the count negative.
		/// </summary>
		private void OnTransactionComplete(object sender, BuyOfferCompletedEventArgs args)
		{
			if (--this._pendingBuys <= 0)
			{
				this._pendingBuys = 0;
				this._marketBridge.BuyOfferCompleted -= new BuyOfferCompletedDelegate(this.OnTransactionComplete);
			}
			// Only a SUCCESS status clears Tapped on the bought slot's view, and only while the
			// menu is still on a stage.
			if (base.Stage != null && args.BuyOfferArgs.BuyStatus == MarketBuyOfferEventArgs.BUY_STATUS.SUCCESS)
			{
				MarketSlotView boughtView = this._slotsView.GetItemByDataIndex(args.BuyOfferArgs.SlotIndex) as MarketSlotView;
				if (boughtView != null)
				{
					boughtView.Tapped = false;
				}
			}
		}

		/// <summary>
		/// A blocker at 0.7 alpha covers the viewport behind a centred popup. The popup's centred X
		/// is kept in _initPopupX as the target of the slide-in tween. The pay button returns its
		/// amount text through the out parameter so PayForSlot can set it later.
		/// </summary>
		private void CreateConfirmAddSlotPopup()
		{
			Rectangle localViewport = base.LocalViewport;
			this._addSlotPopupBlocker = UserInterface.Utilities.Draw.DrawRectangle(localViewport, 1388099U, null);
			this._addSlotPopupBlocker.Alpha = 0.7f;
			this._addSlotPopupBlocker.Visible = false;
			base.AddChild(this._addSlotPopupBlocker);
			this._addSlotPopup = new TopBarWindow("menu.ADD_A_SLOT_MARKET".LocString(), TopBarWindow.Style.Popup, 0f);
			// Centring example: viewport X 0, width 1920 and popup width 1000 give X = 460.
			this._addSlotPopup.X = localViewport.X + (localViewport.Width - this._addSlotPopup.AnchorBounds.Width) / 2f;
			this._addSlotPopup.Y = localViewport.Y + (localViewport.Height - this._addSlotPopup.AnchorBounds.Height) / 2f;
			this._initPopupX = this._addSlotPopup.X;
			this._addSlotPopup.Visible = false;
			base.AddChild(this._addSlotPopup);
			Textfield textfield = new Textfield();
			textfield.X = 25f;
			textfield.Width = this._addSlotPopup.AnchorBounds.Width - 50f;
			textfield.Height = this._addSlotPopup.topBar.AnchorBounds.Height * 1.5f;
			textfield.FontName = "rajdhani_semibold";
			textfield.Align = TextFormatAlign.CENTER;
			textfield.VAlign = TextFormatVAlign.CENTER;
			textfield.AntiSpillType = AntiSpillType.Expand;
			textfield.TextColor = 3424846U;
			textfield.FontSize = 40;
			textfield.Text = "menu.ADD_A_SLOT_MARKET_DESC".LocString();
			textfield.MouseEnabled = false;
			this._addSlotPopup.content.AddChild(textfield);
			// A non-interactive preview of an empty unlocked slot, scaled evenly to 35% of the
			// content width and lifted 52 units above centre.
			MarketSlotView marketSlotView = new MarketSlotView(new MarketSlot
			{
				offer = null,
				state = MarketSlotState.Unlocked,
				costToUnlock = 0
			});
			marketSlotView.Width = this._addSlotPopup.content.AnchorBounds.Width * 0.35f;
			marketSlotView.ScaleY = marketSlotView.ScaleX;
			marketSlotView.HAnchor = HorizontalAnchor.CENTER;
			marketSlotView.X = (this._addSlotPopup.content.AnchorBounds.Width - marketSlotView.Width) / 2f;
			marketSlotView.Y = (this._addSlotPopup.content.AnchorBounds.Height - marketSlotView.Height) / 2f - 52f;
			marketSlotView.MouseEnabled = (marketSlotView.MouseChildren = false);
			this._addSlotPopup.content.AddChild(marketSlotView);
			this._addSlotPopupButton = MenuUtils.CreatePayButton(390f, 100f, out this._addSlotPayAmount, "Menus/assets/png/newUIAssets/icons/cash_icon_32.png", "common/btn_generique_green.png", 40, 30f, true);
			this._addSlotPopupButton.X = (this._addSlotPopup.AnchorBounds.Width - this._addSlotPopupButton.AnchorBounds.Width) / 2f;
			this._addSlotPopupButton.Y = this._addSlotPopup.AnchorBounds.Height - this._addSlotPopupButton.AnchorBounds.Height - 30f;
			this._addSlotPopup.AddChild(this._addSlotPopupButton);
			this._addSlotPopupButton.onClick += new FancyButton.OnClick(this.OnConfirmAddSlot);
			this._addSlotPopup.closeButton.onClick += new FancyButton.OnClick(this.HideConfirmAddSlotPopup);
			this._addSlotPopupBlocker.TouchTap += new TouchEventHandler(this.HideConfirmOrderCancelPopup);
		}

		/// <summary>
		/// Logs the click, asks the bridge to buy a slot with gems, then closes the popup.
		/// </summary>
		public void OnConfirmAddSlot()
		{
			HUDTrackerComponent tracker = UserInterface.Utilities.HUDTrackerUtils.Tracker;
			if (tracker != null)
			{
				tracker.CustomEvent("MarketMenu", "OnConfirmAddSlot", Game.Components.Utils.HUDTrackerComponent.MenuEventType.CLICK, 0);
			}
			this._marketBridge.AddSlotGems();
			this.HideConfirmAddSlotPopup();
		}

		/// <summary>
		/// Starts almost transparent and pulled left by 40% of its current X, then tweens over 450
		/// to full alpha and _initPopupX with a quartic ease-out. From X = 460 it starts at 276 and
		/// slides back to 460.
		/// </summary>
		public void ShowConfirmAddSlotPopup()
		{
			HUDTrackerComponent tracker = UserInterface.Utilities.HUDTrackerUtils.Tracker;
			if (tracker != null)
			{
				tracker.CustomEvent("MarketMenu", "OnShowConfirmAddSlotPopup", Game.Components.Utils.HUDTrackerComponent.MenuEventType.CLICK, 0);
			}
			this._addSlotPopupBlocker.Visible = true;
			this._addSlotPopup.Alpha = 0.00001f;
			this._addSlotPopup.Visible = true;
			this._addSlotPopup.X -= this._addSlotPopup.X * 0.4f;
			this._showAddSlotpopupAnim = Tween.To(this._addSlotPopup, 450f, new TweenProperties(new
			{
				Alpha = 1f,
				X = this._initPopupX
			}, 0f, new Tween.EaseDelegate(Easing.Quartic.EaseOut)), null);
		}

		/// <summary>
		/// Hides both the blocker and the popup, and kills any running show tween so it stops
		/// animating the hidden popup.
		/// </summary>
		public void HideConfirmAddSlotPopup()
		{
			HUDTrackerComponent tracker = UserInterface.Utilities.HUDTrackerUtils.Tracker;
			if (tracker != null)
			{
				tracker.CustomEvent("MarketMenu", "OnHideConfirmAddSlotPopup", Game.Components.Utils.HUDTrackerComponent.MenuEventType.CLICK, 0);
			}
			this._addSlotPopupBlocker.Visible = false;
			this._addSlotPopup.Visible = false;
			Tween showAddSlotpopupAnim = this._showAddSlotpopupAnim;
			if (showAddSlotpopupAnim == null)
			{
				return;
			}
			showAddSlotpopupAnim.Kill(false);
		}

		/// <summary>
		/// Adapts a tap on the blocker to the parameterless hide method.
		/// </summary>
		public void HideConfirmOrderCancelPopup(object sender, TouchEventArgs touchEvent)
		{
			this.HideConfirmAddSlotPopup();
		}

		/// <summary>
		/// Writes the price into the pay button, then opens the popup.
		/// </summary>
		private void PayForSlot(int amount)
		{
			this._addSlotPayAmount.SetText(amount.ToString(), 2000f);
			this.ShowConfirmAddSlotPopup();
		}

		/// <summary>
		/// Stays subscribed for the whole push. The two restriction statuses differ only in the
		/// description key, and every status, success included, ends in RefreshMarket.
		/// </summary>
		private void OnBuyOfferCompleted(object sender, BuyOfferCompletedEventArgs args)
		{
			if (args.BuyOfferArgs.BuyStatus == MarketBuyOfferEventArgs.BUY_STATUS.REQUEST_ERROR)
			{
				this.ShowErrorPrompt("menu.ERROR_UNEXPECTED_TITLE", "menu.ERROR_UNEXPECTED_SUBTITLE", "menu.ERROR_UNEXPECTED_DESC");
			}
			else if (args.BuyOfferArgs.BuyStatus == MarketBuyOfferEventArgs.BUY_STATUS.OTHER_RESTRICTED)
			{
				this.ShowErrorPrompt("menu.ERROR_UNEXPECTED_TITLE", "menu.ERROR_UNEXPECTED_SUBTITLE", "menu.SUSPICIOUS_ACCOUNT_RESTRICTION_CONTACT");
			}
			else if (args.BuyOfferArgs.BuyStatus == MarketBuyOfferEventArgs.BUY_STATUS.YOU_RESTRICTED)
			{
				this.ShowErrorPrompt("menu.ERROR_UNEXPECTED_TITLE", "menu.ERROR_UNEXPECTED_SUBTITLE", "menu.SUSPICIOUS_ACCOUNT_RESTRICTION");
			}
			this.RefreshMarket(this._marketBridge.GetMarket());
		}

		/// <summary>
		/// Only a successful skip shows the free add button in the edit popup.
		/// </summary>
		private void OnSkippedAdTimer(object sender, bool success)
		{
			if (success)
			{
				this._editOffer.ShowFreeAddButton();
			}
		}

		private void OnMarketChanged(object sender, EventArgs args)
		{
			this.RefreshMarket(this._marketBridge.GetMarket());
		}

		/// <summary>
		/// Makes one Unlocked slot per SlotCount, taking the offer keyed by that index (null when
		/// absent). The player's own market gets a gem-locked slot and a friends-locked slot after
		/// them. Example: SlotCount 4 with offers at 0 and 2 gives six own-market rows, or four
		/// when visiting.
		/// </summary>
		private void RefreshMarket(MarketVO market)
		{
			this._market = market;
			this._slots.Clear();
			for (int i = 0; i < market.SlotCount; i++)
			{
				UserInterface.Bridges.Market.Offer offer = null;
				market.Offers.TryGetValue(i, out offer);
				MarketSlot marketSlot = new MarketSlot
				{
					offer = offer,
					state = MarketSlotState.Unlocked,
					costToUnlock = 0
				};
				this._slots.Add(marketSlot);
			}
			if (!this._marketBridge.VisitPlayer)
			{
				MarketSlot gemLockedSlot = new MarketSlot
				{
					offer = null,
					state = MarketSlotState.GemLocked,
					costToUnlock = market.GemsToUnlockEntry
				};
				this._slots.Add(gemLockedSlot);
				MarketSlot fbLockedSlot = new MarketSlot
				{
					offer = null,
					state = MarketSlotState.FbLocked,
					costToUnlock = market.FacebookFriendsToUnlockEntry
				};
				this._slots.Add(fbLockedSlot);
			}
			// The scroll position is saved and restored around the ItemCount assignment so a
			// rebuild keeps the current scroll.
			float position = this._slotsView.Position;
			this._slotsView.ItemCount = this._slots.Count;
			this._slotsView.Position = position;
		}

		/// <summary>
		/// Notifies the bridge before popping the menu.
		/// </summary>
		private void CloseMenu()
		{
			this._marketBridge.CloseMarket();
			base.MenuStack.Pop();
		}

		/// <summary>
		/// Set only from the OnPush parameter.
		/// </summary>
		private BuildingComponent _building;

		private MarketBridge _marketBridge;

		private InventoryBridge _inventoryBridge;

		private PlayerProfileBridge _playerBridge;

		private Game.Social.GameSocialComponent _social;

		private ContainerControl _rightPanelContainer;

		private ContainerControl _rightPanelHeader;

		private EditOfferPopup _editOffer;

		private PlainWindow _window;

		private TextBase _urlText;

		private TextBase _titleList;

		private ScrollingList _slotsView;

		private ScrollingList _friendsView;

		/// <summary>
		/// Indices match the slot list's item indices. In the player's own market the last two
		/// entries are the locked slots.
		/// </summary>
		private List<MarketSlot> _slots = new List<MarketSlot>();

		/// <summary>
		/// Null until RefreshFriends first runs.
		/// </summary>
		private List<Game.Social.Player> _friends;

		private InventoryBridge _bridge;

		private MarketVO _market;

		/// <summary>
		/// −1 until the first slot tap.
		/// </summary>
		private int _selected = -1;

		/// <summary>
		/// Counts buys started but not yet completed; at 0, OnTransactionComplete is detached.
		/// </summary>
		private int _pendingBuys;

		private Ixtarex.Engine.UI.Flash.Display.Sprite _addSlotPopupBlocker;

		private TopBarWindow _addSlotPopup;

		private FancyButton _addSlotPopupButton;

		private Tween _showAddSlotpopupAnim;

		private TextWithIcon _addSlotPayAmount;

		/// <summary>
		/// The centred X that the show tween returns the popup to.
		/// </summary>
		private float _initPopupX;

		private const float _vMargins = 10f;

		private const float _hMargins = 30f;

		private const float _itemsSpacing = 0f;

		/// <summary>
		/// Shared width of the right panel, its header, the title and the friends list.
		/// </summary>
		private const float _rigthPanelWidth = 555f;

		private const float _rigthPanelLeftMargin = 50f;

		private FancyButton closeButton;
	}
}

/*
 * Builds and runs the menu where the player picks a stored token to offer, or, in clan mode, picks
 * any eligible token to request. Init lays out a nearly invisible full-screen layer that closes
 * the menu on touch, a window with a storage tab, a four-column scrolling list of token
 * thumbnails, an edit panel on the right and an "empty" notice. OnPush reads the storage component
 * and clan flag from the push parameter, OnFocusIn rebuilds the token list, and the list pulls
 * each row's data through OnTokenData. Tapping a row loads it into the edit panel, and a posted
 * offer is handed to onPostOffer before the menu pops. The IFastAccess members read and write
 * fields by numeric token, passing deeper levels to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game;
using Game.Components.Gameplay.Buildings;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.MiniGameEvents;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Menus.Inventory;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.Offer
{
	public class OfferMenu : MenuBase, IFastAccess
	{
		/// <summary>
		/// Set by the opener; OnOfferCreated calls it only when both it and the posted offer are
		/// non-null, then pops the menu either way.
		/// </summary>
		public OfferMenu.OnPostOffer onPostOffer;

		public OfferMenu()
		{
			base.Name = "OfferMenu";
			base.IsKeepingBelowVisible = true;
		}

		protected override void Init()
		{
			base.Init();
			Rectangle localViewport = base.LocalViewport;
			Sprite sprite = new Sprite();
			base.AddChild(sprite);
			// The rectangle covers the whole viewport; with alpha just above zero it is
			// effectively invisible, and its TouchEnd handler below closes the menu.
			Draw.DrawRectangle(localViewport, 0U, sprite);
			sprite.Alpha = 0.00001f;
			ContainerControl containerControl = new ContainerControl();
			// The container starts below the HUD top bar and is shorter by the same height, so the
			// centred window sits in the space under the bar.
			containerControl.AnchorBounds = new Rectangle(0f, 0f, localViewport.Width, localViewport.Height - HUD.HUD.topBarHeight);
			containerControl.X = localViewport.X;
			containerControl.Y = localViewport.Y + HUD.HUD.topBarHeight;
			containerControl.MouseEnabled = false;
			base.AddChild(containerControl);
			Vector2 menuSize = MenuUtils.GetMenuSize(localViewport, 0f, 0f);
			this._window = new TopBarWindow(menuSize.X, menuSize.Y + 29f, "menu.CREATE_DEAL".LocString(), TopBarWindow.Style.LargeMenu, 0f, false, true, "");
			this._window.AnchorReference = AnchorReference.Parent;
			this._window.HAnchor = HorizontalAnchor.Center;
			this._window.VAnchor = VerticalAnchor.Center;
			this._window.Padding = new Borders(10f, 0f, 0f, 0f);
			containerControl.AddChild(this._window);
			this._window.closeButton.onClick += this.CloseWindow;
			sprite.TouchEnd += delegate(object _, TouchEventArgs ___)
			{
				this.CloseWindow();
			};
			this._productStorage = new TabButton(615f, 78f, common.icon_product_storage, "buildings.BUILDING_STORAGE_PRODUCTS_STORAGE".LocString());
			this._productStorage.Selected = true;
			// Simplifies to 40 + Width / 2; with the 615 wide tab that is 40 + 307.5 = 347.5.
			this._productStorage.X = (80f + this._productStorage.Width * 2f) * 0.5f - this._productStorage.Width * 0.5f;
			this._productStorage.Y = 15f;
			this._window.content.AddChild(this._productStorage);
			this._editOFferPanel = new EditOfferPanel(this._window.content.AnchorBounds.Height);
			// The list gets whatever width the edit panel leaves, less a 20 gap.
			float listWidth = this._window.content.AnchorBounds.Width - this._editOFferPanel.AnchorBounds.Width - 20f;
			int columnCount = 4;
			float spacing = 25f;
			// Four columns share the width with three 25 gaps; e.g. a 1000 wide list gives (1000 -
			// 75) / 4 = 231.25 per thumbnail. The size is static, so every thumbnail shares it.
			OfferTokenThumbnail.size = (listWidth - spacing * (float)(columnCount - 1)) / (float)columnCount;
			GridLayout layout = new GridLayout
			{
				Orientation = GridLayout.GridLayoutOrientation.Vertical,
				CellWidth = 0.25f,
				CellHeight = 0.25f,
				VSpacing = spacing,
				HSpacing = spacing,
				HAnchor = HorizontalAnchor.Stretch,
				VAnchor = VerticalAnchor.Stretch
			};
			// The inner height drops the top margin (_vMargin, 105 by default) and 30 more; the
			// outer bounds extend two thumbnail sizes past the inner ones.
			Rectangle innerBounds = new Rectangle(0f, 0f, listWidth, this._window.content.AnchorBounds.Height - this._vMargin - 30f);
			Rectangle outerBounds = new Rectangle(0f, 0f, listWidth + OfferTokenThumbnail.size * 2f, this._window.content.AnchorBounds.Height + OfferTokenThumbnail.size * 2f - this._vMargin);
			Rectangle maskBounds = new Rectangle(0f, 0f, this._window.content.AnchorBounds.Width, this._window.content.AnchorBounds.Height - this._vMargin - 25f);
			RectangleSprite listMask = new RectangleSprite(new Rectangle(0f, 0f, maskBounds.Width, maskBounds.Height), Color32.Black, Color32.Green, 1f, -1f, -1f);
			// Nearly transparent hit area inserted at index 0, behind the rows, and shifted up 75
			// so touches over the list area reach the scrolling list.
			RectangleSprite listHitArea = new RectangleSprite(maskBounds, Color32.Black, Color32.Red, 1f, -1f, -1f);
			listHitArea.Alpha = 0.0001f;
			listMask.MouseChildren = (listMask.MouseEnabled = false);
			this._listView = new ScrollingList(typeof(OfferTokenThumbnail))
			{
				Layout = layout,
				InnerBounds = innerBounds,
				OuterBounds = outerBounds,
				Mask = listMask
			};
			this._listView.X = this._hMargin;
			this._listView.Y = this._vMargin;
			this._window.content.AddChild(listMask);
			// Places the mask so its bottom edge sits 30 above the bottom of the content.
			listMask.Y = this._window.content.AnchorBounds.Height - listMask.Height - 30f;
			this._listView.AddChildAt(listHitArea, 0);
			listHitArea.Y = -75f;
			this._window.content.AddChild(this._listView);
			this._window.content.AddChild(this._editOFferPanel);
			// Clips the edit panel to its own bounds at the right edge of the content, the same X
			// that AlignAssets gives the panel.
			RectangleSprite panelMask = new RectangleSprite(new Rectangle(0f, 0f, this._editOFferPanel.bounds.Width, this._editOFferPanel.bounds.Height), Color32.Black, Color32.Black, 1f, -1f, -1f);
			panelMask.MouseEnabled = (panelMask.MouseChildren = false);
			panelMask.X = this._window.content.AnchorBounds.Width - this._editOFferPanel.bounds.Width;
			this._window.content.AddChild(panelMask);
			this._editOFferPanel.Mask = panelMask;
			this._inventoryBridge = Root.GetBridge<InventoryBridge>();
			// Default source is the inventory's product storage; OnPush replaces it with the
			// building passed in.
			this._selectedBuilding = ((this._inventoryBridge.Inventory != null) ? this._inventoryBridge.Inventory.GetProductStorage() : null);
			this._marketBridge = Root.GetBridge<MarketBridge>();
			if (this._marketBridge != null)
			{
				// Unsubscribed in OnRemoved when the menu leaves the stage.
				this._marketBridge.SkippedAdTimer += this.OnSkippedAdTimer;
			}
			this._emptyContainer = new Sprite();
			this._window.content.AddChild(this._emptyContainer);
			this._labelLocked = new TextBase
			{
				Name = "_label",
				Width = 820f,
				FontName = "rajdhani_semibold",
				Align = TextFormatAlign.Center,
				TextColor = 16166206U,
				FontSize = 45,
				Text = "menu.STORAGE_EMPTY".LocString()
			};
			this._emptyContainer.AddChild(this._labelLocked);
			this._imageLocked = new BitmapBase();
			this._imageLocked.Img = common.icon_careful;
			this._emptyContainer.AddChild(this._imageLocked);
			this._imageLocked.Width = 250f;
			this._imageLocked.ScaleY = this._imageLocked.ScaleX;
			Colorize.Tint(this._imageLocked, 16166206U, 95);
			// The label sits 5 below the 250 wide icon, and the icon is centred over the 820 wide
			// label.
			this._labelLocked.Y = this._imageLocked.Height + 5f;
			this._imageLocked.X = this._labelLocked.Width * 0.5f - this._imageLocked.Width * 0.5f;
			this.RefreshStorageAmount();
			this.AlignAssets();
			base.RemovedFromStage += this.OnRemoved;
		}

		private void OnRemoved(object sender, EventArgs e)
		{
			if (this._marketBridge != null)
			{
				this._marketBridge.SkippedAdTimer -= this.OnSkippedAdTimer;
			}
		}

		private void UnSelectAll()
		{
			// Only the thumbnails the list currently has on display are cleared; each is cast to
			// OfferTokenThumbnail.
			DisplayObject[] displayedItems = this._listView.GetDisplayedItems();
			int count = displayedItems.Count<DisplayObject>();
			for (int i = 0; i < count; i++)
			{
				OfferTokenThumbnail offerTokenThumbnail = displayedItems.ElementAt(i) as OfferTokenThumbnail;
				offerTokenThumbnail.Selected = false;
			}
		}

		private void AlignAssets()
		{
			Rectangle localViewport = base.LocalViewport;
			this._editOFferPanel.X = this._window.content.AnchorBounds.Width - this._editOFferPanel.bounds.Width;
			// Overrides the _hMargin X set in Init with a fixed 20.
			this._listView.X = 20f;
			// Centres the empty notice horizontally under the product storage tab and vertically
			// in the content.
			this._emptyContainer.X = this._productStorage.X + (this._productStorage.Width * 0.5f - this._emptyContainer.Width * 0.5f);
			this._emptyContainer.Y = this._window.content.AnchorBounds.Height * 0.5f - this._emptyContainer.Height * 0.5f;
		}

		private void RefreshStorageAmount()
		{
			if (this._inventoryBridge.Inventory != null)
			{
				this._productStorage.StorageString = string.Format("{0}/{1}", this._selectedBuilding.TokenCount, this._selectedBuilding.TokenCapacity);
			}
		}

		/// <summary>
		/// Panel and list handlers are attached only while the menu has focus and detached in
		/// RemoveFocusedListeners.
		/// </summary>
		protected override void AddFocusedListeners()
		{
			base.AddFocusedListeners();
			this._editOFferPanel.PostOffer += this.OnOfferCreated;
			this._listView.ItemData += this.OnTokenData;
			this._listView.ItemTap += this.OnTokenTap;
		}

		protected override void RemoveFocusedListeners()
		{
			base.RemoveFocusedListeners();
			this._editOFferPanel.PostOffer -= this.OnOfferCreated;
			this._listView.ItemData -= this.OnTokenData;
			this._listView.ItemTap -= this.OnTokenTap;
		}

		private void OnOfferCreated(global::UserInterface.Bridges.Market.Offer offer)
		{
			if (offer != null && this.onPostOffer != null)
			{
				this.onPostOffer(offer);
			}
			// The menu pops even when no offer is posted.
			base.MenuStack.Pop();
		}

		private void OnTokenTap(object sender, ListViewItemEventArgs e)
		{
			OfferTokenThumbnail offerTokenThumbnail = e.DisplayItem as OfferTokenThumbnail;
			this._editOFferPanel.SetContent(offerTokenThumbnail.Data, this._marketBridge);
			this.UnSelectAll();
			offerTokenThumbnail.Selected = true;
		}

		private void SetItemsForClans()
		{
			// Without a calendar or a running event, eventType is UNKNOWN, so only tokens with no
			// event type pass the filter.
			Game.Data.SemEvents.MiniGameEvent currentMiniGameEvent = Calendar.Get(base.Stage.World)?.CurrentMiniGameEvent;
			EEventType eventType = currentMiniGameEvent?.Type ?? EEventType.UNKNOWN;
			IEnumerable<Token> tokens = from t in Tokens.Table
			where t.EventType == EEventType.UNKNOWN || t.EventType == eventType
			select t;
			this._tokenForClans = new List<TokenAmount>();
			int level = GameDll.World.GetPlayerProfile().Level;
			for (int i = 0; i < tokens.Count<Token>(); i++)
			{
				Token token = tokens.ElementAt(i);
				// General tokens must be active in the data scope, droppable, not static, not
				// Partners, Affiliates or VIP, and tied to no event.
				bool isEligible = token.IsDataScopeActive && token.FilterType != Token.EFilterType.NonDropable && token.Type != Token.EType.Static && token.FilterType != Token.EFilterType.Partners && token.FilterType != Token.EFilterType.Affiliates && token.FilterType != Token.EFilterType.VIP && token.EventType == EEventType.UNKNOWN;
				// Tokens of the current event get a second test that does not check
				// IsDataScopeActive or the Partners filter.
				if (!isEligible && token.EventType == eventType && token.FilterType != Token.EFilterType.Affiliates && token.FilterType != Token.EFilterType.NonDropable && token.Type != Token.EType.Static && token.FilterType != Token.EFilterType.VIP)
				{
					isEligible = true;
				}
				if (isEligible)
				{
					// Non-crop tokens need only the player level; farm crops also need their
					// origin building resolved and unlocked at the player's level.
					if (token.FilterType != Token.EFilterType.FarmCrop && token.UnlockLevel <= level)
					{
						this._tokenForClans.Add(new TokenAmount
						{
							token = token,
							amount = 0
						});
					}
					else
					{
						Building building;
						token.DetermineOrigin(base.Stage.World, out building);
						if (building != null && level >= building.UnlockLevel && token.UnlockLevel <= level)
						{
							this._tokenForClans.Add(new TokenAmount
							{
								token = token,
								amount = 0
							});
						}
					}
				}
			}
			// Highest unlock level first; the list count is set only after sorting, so rows read
			// the final order.
			this._tokenForClans = (from x in this._tokenForClans
			orderby x.token.UnlockLevel descending
			select x).ToList<TokenAmount>();
			this._listView.ItemCount = this._tokenForClans.Count;
		}

		private void CloseWindow()
		{
			base.MenuStack.Pop();
		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
			// Any other parameter is read as a StorageComponent, and `as` yields null if it is
			// something else; _isForClan then keeps its previous value.
			if (e.Param is global::UserInterface.Menus.Offer.OfferMenuArgs)
			{
				this._selectedBuilding = (e.Param as global::UserInterface.Menus.Offer.OfferMenuArgs).selectedBuilding;
				this._isForClan = (e.Param as global::UserInterface.Menus.Offer.OfferMenuArgs).isForClan;
			}
			else
			{
				this._selectedBuilding = (e.Param as StorageComponent);
			}
			if (this._isForClan)
			{
				// Clan mode retitles the window, swaps the close button image and switches the
				// edit panel to its clan layout.
				this._window.SetTitleId("menu.REQUEST_TOKEN_TITLE");
				this._window.ButtonClosePath = "Menus/assets/png/" + common.btn_close;
				this._editOFferPanel.SetForClan();
			}
		}

		protected override void OnFocusIn(object sender, EventArgs e)
		{
			base.OnFocusIn(sender, e);
			// The list is rebuilt on every focus, so amounts match the storage after returning
			// from another menu.
			this.ShowTokens();
		}

		private void OnSkippedAdTimer(object sender, bool success)
		{
			this._editOFferPanel.RefreshAdTimer();
		}

		private void ShowTokens()
		{
			List<TokenAmount> list;
			if (!this._isForClan)
			{
				// Keeps tradeable, active tokens with a positive amount, largest amount first;
				// stored amounts 5, 12 and 0 become rows 12 and 5.
				this._tokenAmounts = new List<TokenAmount>();
				(from t in this._selectedBuilding.StoredTokens
				where t.Amount > 0 && t.Token.IsDataScopeActive && t.Token.FilterTypes.Any((Token.EFilterType f) => f == Token.EFilterType.Tradeable)
				orderby t.Amount descending
				select t).ForEach(delegate(StorageToken t)
				{
					this._tokenAmounts.Add(new TokenAmount
					{
						token = t.Token,
						amount = t.Amount
					});
				});
				this._listView.ItemCount = this._tokenAmounts.Count;
				list = this._tokenAmounts;
			}
			else
			{
				this.SetItemsForClans();
				list = this._tokenForClans;
			}
			// An empty list hides the scrolling list and shows the storage-empty notice instead.
			bool isEmpty = list.Count == 0;
			this._emptyContainer.Visible = isEmpty;
			this._listView.Visible = !isEmpty;
		}

		private void OnTokenData(object sender, ListViewItemEventArgs e)
		{
			OfferTokenThumbnail offerTokenThumbnail = e.DisplayItem as OfferTokenThumbnail;
			List<TokenAmount> list = (this._isForClan ? this._tokenForClans : this._tokenAmounts);
			// An index past the end of the list falls back to the first entry.
			if (list.Count <= e.ItemIndex)
			{
				if (offerTokenThumbnail != null)
				{
					offerTokenThumbnail.SetContent(list[0]);
				}
			}
			else if (offerTokenThumbnail != null)
			{
				offerTokenThumbnail.SetContent(list[e.ItemIndex]);
			}
			// In clan mode the first row is loaded into the panel and selected as soon as it is
			// filled, so the panel shows a token before any tap.
			if (e.ItemIndex == 0 && this._isForClan)
			{
				this._editOFferPanel.SetContent(offerTokenThumbnail.Data, this._marketBridge);
				this.UnSelectAll();
				offerTokenThumbnail.Selected = true;
			}
		}

		/// <summary>
		/// Level 0 means a field declared on this class; higher levels go to the base class with
		/// the level reduced by one. Tokens 1 to 16 match the map in GetFastToken, and any other
		/// token throws.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				this.onPostOffer = (OfferMenu.OnPostOffer)value;
				break;
			case 2:
				this._window = (TopBarWindow)value;
				break;
			case 3:
				this._labelLocked = (TextBase)value;
				break;
			case 4:
				this._imageLocked = (BitmapBase)value;
				break;
			case 5:
				this._listView = (ScrollingList)value;
				break;
			case 6:
				this._productStorage = (TabButton)value;
				break;
			case 7:
				this._editOFferPanel = (EditOfferPanel)value;
				break;
			case 8:
				this._selectedBuilding = (StorageComponent)value;
				break;
			case 9:
				this._tokenAmounts = (List<TokenAmount>)value;
				break;
			case 10:
				this._tokenForClans = (List<TokenAmount>)value;
				break;
			case 11:
				this._emptyContainer = (Sprite)value;
				break;
			case 12:
				this._inventoryBridge = (InventoryBridge)value;
				break;
			case 13:
				this._marketBridge = (MarketBridge)value;
				break;
			case 14:
				this._vMargin = (float)value;
				break;
			case 15:
				this._hMargin = (float)value;
				break;
			case 16:
				this._isForClan = (bool)value;
				break;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Same token numbering as SetFastValue; the float and bool fields come back boxed.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return this.onPostOffer;
			case 2:
				return this._window;
			case 3:
				return this._labelLocked;
			case 4:
				return this._imageLocked;
			case 5:
				return this._listView;
			case 6:
				return this._productStorage;
			case 7:
				return this._editOFferPanel;
			case 8:
				return this._selectedBuilding;
			case 9:
				return this._tokenAmounts;
			case 10:
				return this._tokenForClans;
			case 11:
				return this._emptyContainer;
			case 12:
				return this._inventoryBridge;
			case 13:
				return this._marketBridge;
			case 14:
				return this._vMargin;
			case 15:
				return this._hMargin;
			case 16:
				return this._isForClan;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized locks on the type, so the map is built once even when called from several
		/// threads.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected new static int GetFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (_fastAccessMap == null)
			{
				const string typeKey = "[UserInterface.dll]UserInterface.Menus.Offer.OfferMenu";
				_fastAccessMap = new Dictionary<FastTokenKey, int>(16)
				{
					[new FastTokenKey(typeKey, "onPostOffer")] = 1,
					[new FastTokenKey(typeKey, "_window")] = 2,
					[new FastTokenKey(typeKey, "_labelLocked")] = 3,
					[new FastTokenKey(typeKey, "_imageLocked")] = 4,
					[new FastTokenKey(typeKey, "_listView")] = 5,
					[new FastTokenKey(typeKey, "_productStorage")] = 6,
					[new FastTokenKey(typeKey, "_editOFferPanel")] = 7,
					[new FastTokenKey(typeKey, "_selectedBuilding")] = 8,
					[new FastTokenKey(typeKey, "_tokenAmounts")] = 9,
					[new FastTokenKey(typeKey, "_tokenForClans")] = 10,
					[new FastTokenKey(typeKey, "_emptyContainer")] = 11,
					[new FastTokenKey(typeKey, "_inventoryBridge")] = 12,
					[new FastTokenKey(typeKey, "_marketBridge")] = 13,
					[new FastTokenKey(typeKey, "_vMargin")] = 14,
					[new FastTokenKey(typeKey, "_hMargin")] = 15,
					[new FastTokenKey(typeKey, "_isForClan")] = 16
				};
			}
			int fastToken;
			// A hit adds the level in bits 24 and up: _listView at level 2 gives 5 | (2 << 24) =
			// 33554437. A miss asks MenuBase one level deeper.
			if (!_fastAccessMap.TryGetValue(fastTokenKey, out fastToken))
			{
				fastToken = MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				fastToken |= level << 24;
			}
			return fastToken;
		}

		private TopBarWindow _window;

		private TextBase _labelLocked;

		private BitmapBase _imageLocked;

		private ScrollingList _listView;

		private TabButton _productStorage;

		private EditOfferPanel _editOFferPanel;

		private StorageComponent _selectedBuilding;

		private List<TokenAmount> _tokenAmounts;

		private List<TokenAmount> _tokenForClans;

		private Sprite _emptyContainer;

		private InventoryBridge _inventoryBridge;

		private MarketBridge _marketBridge;

		private static Dictionary<FastTokenKey, int> _fastAccessMap;

		/// <summary>
		/// Top offset of the list, also subtracted from the list, mask and outer heights in Init.
		/// </summary>
		private float _vMargin = 105f;

		/// <summary>
		/// Initial list X in Init; AlignAssets then sets X to 20.
		/// </summary>
		private float _hMargin = 25f;

		private bool _isForClan;

		/// <summary>
		/// Signature of onPostOffer; receives the offer posted from the edit panel.
		/// </summary>
		public delegate void OnPostOffer(global::UserInterface.Bridges.Market.Offer offer);
	}
}

/*
 * Builds and runs the export-boat order screen for the building passed in when the menu is pushed.
 * The left side holds a scrolling three-column grid of the order's entries and the right side a
 * detail pane for the tapped entry; a footer shows rewards with ship and leaderboard buttons.
 * OnPush stores the building, subscribes to its order events and calls RefreshContent, which reads
 * the building's first order and picks one of three views: a ready view, a completed view with a
 * deliver box, or a next-ship countdown with skip and ad buttons. A Timer created with 16, started
 * only while the order is on cooldown, calls UpdateTime on each tick and, for a Waiting order,
 * UpdateSkipCost. OnRemoved and OnPop undo the subscriptions made in OnPush and OnClickWatchAd.
 */
#pragma warning disable 1591,1573,0105,0436
using System;
using Ixtarex.Engine.UI.Controls;

using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;

using Game.Data.Extensions;
using Game.Utils.Extensions;

using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Components.Generic;
using Ixtarex.Cinematic.Player;
using Ixtarex.Engine.UI.Sprites;

using System;
using System.Collections.Generic;
using Game;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Data;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Aspects;
using Game.Utils;
using Game.Utils.Extensions;

using UserInterface.Bridges.Inventory;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Engine;
using Game.Tutorial;
using UserInterface.Utilities;
using UserInterface.Popups;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Components;
using Game.Components.PlayerProfile;
using UserInterface.Widgets.FlatGrey;
using Game.Utils.TokenTables;
using UserInterface.Config;
using UserInterface.Assets;
using UserInterface.Widgets;
using System.Linq;
using UserInterface.Managers;
using UserInterface.Components.Info;
using Color = Ixtarex.Engine.Color32;
using Ixtarex.Util;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Menus.Leaderboards;
using UserInterface.Prompts;
using UserInterface.Menus.Orders;

namespace UserInterface.Menus.Orders.Boat
{
	[Aspect(Aspects.Fastaccess)]
	internal class BoatOrderMenu : MenuBase
	{
        /// <summary>
        /// The building given to OnPush, read through the _building property. Target starts as
        /// null, so any use before OnPush sees no building.
        /// </summary>
        private Game.Utils.WeakRef<Game.Components.Gameplay.Buildings.Orders.TimedModularComponent>  _buildingRef = new WeakRef<TimedModularComponent>(null);
		private Bridges.Inventory.InventoryBridge _inventory;
		private Sprite _blocker;
		private TopBarWindow _window;
		private FancyButton _shipButton;
		private FancyButton _trashButton;
		/// <summary>
		/// Snapshot of the current order's entries. OnItemData indexes it by list item index, so
		/// after each replacement _listView.ItemCount must be set from its Count, as RefreshContent
		/// does at its end.
		/// </summary>
		private List<OrderComponent.IOrderEntry> _entries = new List<OrderComponent.IOrderEntry>();
		private ScrollingList _listView;
		private BoatOrderEntryContent _entryContent;
		private ContainerControl _deliverBox;
		private TextWithIcon _anchorsDeliver;
		private TextWithIcon _anchorsDeliverBonus;
		private TextWithIcon _expDeliver;
		private TextWithIcon _keysDeliver;
		private FancyButton _deliverButton;
		private TextWithIcon _anchors;
		private TextWithIcon _exp;
		private TextWithIcon _keys;
		private FancyButton _watchAdsButton;
		private FancyButton _leaderboardButton;
		private ContainerControl _subFooter;
		private ContainerControl _nextShipBox;
		private ContainerControl _timeBox;
		private TextBase _selectAnItemText;
		private Textfield _timeTitle;
		private Textfield _time;
		private Textfield _nextShipTime;
		private Textfield _free;
		private TextWithIcon _payAmount;
		private FancyButton _skipButton;
		private Textfield _leftPanelTitleText;
		/// <summary>
		/// Created only while the order is on cooldown, in RefreshContent or after a declined skip.
		/// Skip stops it and sets it to null; OnRemoved stops it.
		/// </summary>
		private Timer _timer;
		/// <summary>
		/// End time that UpdateTime counts down to. RefreshContent copies it from the order, and
		/// ReduceOrderTimer overwrites it after an ad.
		/// </summary>
		private DateTime _endTime;
		/// <summary>
		/// Holds the order RefreshContent last read, so timer ticks and button handlers act on that
		/// order without asking the building again.
		/// </summary>
		private Game.Utils.WeakRef<Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder> _exportOrdersRef = new WeakRef<OrderComponent.IOrder>(null);
		/// <summary>
		/// Number of grid columns. CreateLeftPanel divides the 797-wide grid by it to size each
		/// entry.
		/// </summary>
		private const int _columns = 3;
		/// <summary>
		/// Width of the list panel. The detail pane starts _hMargins to its right and takes the
		/// remaining content width minus two margins. _rewardHeight (35) is also reused as the left
		/// X offset of the panel title and the footer currencies.
		/// </summary>
		private const float _leftPanelWidth = 825;
		private const float _hMargins = 14;
		private const float _vMargins = 70;
		private const float _itemHSpacing = 20;
		private const float _itemVSpacing = 27;
		private const float _footer = 200;
		private const float _timerHeight = 70;
		private const float _rewardHeight = 35;

		/// <summary>
		/// Each use reads this property afresh. Code that dereferences it without a null check
		/// relies on OnPush having received a TimedModularComponent.
		/// </summary>
		private TimedModularComponent _building
		{
			get
			{
				return _buildingRef?.Target;
			}
		}
		
		/// <summary>
		/// The order snapshot kept by RefreshContent. It is null when the building has no orders or
		/// none was pushed.
		/// </summary>
		private OrderComponent.IOrder _exportOrders 
		{ 
			get 
			{ 
				return _exportOrdersRef.Target; 
			} 
		}
		
		/// <summary>
		/// Fetched once in Init and may be null. Every use in this class checks it first.
		/// </summary>
		private GameAdsComponent _gameAdsComponent;
		private ContainerControl _skipButtonContainer;

		/// <summary>
		/// OnRemoved is hooked once per instance here. The building, stage and popup-manager
		/// subscriptions are made on each OnPush.
		/// </summary>
		public BoatOrderMenu() : base()
		{
			IsKeepingBelowVisible = true;
			
			RemovedFromStage += OnRemoved;
		}

		/// <summary>
		/// Builds the whole widget tree once, and the call order matters. CreateTimeBox,
		/// CreateNextShipBox and CreateDeliverBox position themselves from _entryContent, so it
		/// must be created before them. RefreshContent later needs every field assigned here.
		/// </summary>
		protected override void Init()
		{
			base.Init();

			Rectangle maxBounds = LocalViewport;

			// Create a blocker for the menu
			_blocker = new Sprite();
			AddChild(_blocker);
			
			// A full-viewport rectangle at near-zero alpha. It is effectively invisible, but its
			// TouchEnd handler further down closes the menu.
			Utilities.Draw.DrawRectangle(maxBounds, 0x000000, _blocker);
			
			_blocker.Alpha = 0.00001f;

			// Create a container for the window - force some easy alignment for everything
			ContainerControl container = new ContainerControl();
			// The container starts below the HUD top bar and is that much shorter, so the centred
			// window sits in the space under the bar.
			container.AnchorBounds = new Rectangle(0, 0, maxBounds.Width, maxBounds.Height - HUD.HUD.topBarHeight);
			container.X = maxBounds.X;
			container.Y = maxBounds.Y + HUD.HUD.topBarHeight;
			container.MouseEnabled = false;
			AddChild(container);

			// Create a window for the menu
			Vector2 menuSize = MenuUtils.GetMenuSize(maxBounds, 0, 0);
			_window = new TopBarWindow(menuSize.X, menuSize.Y, "menu.EXPORT".LocString(), global::UserInterface.Widgets.FlatGrey.TopBarWindow.Style.LargeMenu, 0, false, true);
			_window.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
			_window.HAnchor = HorizontalAnchor.Center;
			_window.VAnchor = VerticalAnchor.Center;
			container.AddChild(_window);

			BitmapBase bg = new BitmapBase();
			bg.Img = export.bg_export;
			bg.Height = menuSize.Y;
			bg.Width = menuSize.X;
			bg.Y = -82;
			_window.content.AddChild(bg);

			CreateLeftPanel();
			CreateBoatFooter();

			// The detail pane's width is the content width minus the 825-wide list panel and two
			// 14-wide margins. For example, content 2000 wide gives 2000 - 825 - 28 = 1147. Its
			// height leaves 200 for the footer. It stays hidden until an entry is tapped, and its
			// onFullfill event routes to FullfillEntry.
			_entryContent = new BoatOrderEntryContent(_window.content.AnchorBounds.Width - _leftPanelWidth - 2 * _hMargins, _window.content.AnchorBounds.Height - _footer);
			_entryContent.X = _leftPanelWidth + _hMargins;
			_entryContent.Visible = false;
			_entryContent.onFullfill += FullfillEntry;
			_window.content.AddChild(_entryContent);

			_selectAnItemText = new TextBase();
			_selectAnItemText.Width = _entryContent.AnchorBounds.Width;
			_selectAnItemText.Multiline = false;
			_selectAnItemText.Height = 60;
			_selectAnItemText.FontSize = 50;
			_selectAnItemText.FontName = Constants.RAJDHANI_SEMIBOLD;
			_selectAnItemText.TextColor = 0xB8F1FF;
			_selectAnItemText.Filters = global::UserInterface.Config.TextColors.LightBlueShadow;
			_selectAnItemText.AntiSpillType = AntiSpillType.None;
			_selectAnItemText.Align = TextFormatAlign.Center;
			_selectAnItemText.VAlign = TextFormatVAlign.Center;
			_selectAnItemText.Text = "menu.SELECT_TO_FILL".LocString();
			// Centred horizontally over the detail pane and placed 275 plus its own text height
			// above the bottom of the content.
			_selectAnItemText.X = _entryContent.X + _entryContent.Width * 0.5f - _selectAnItemText.Width * 0.5f;
			_selectAnItemText.Y = _window.content.AnchorBounds.Height - (_selectAnItemText.TextHeight + 275);
			_window.content.AddChild(_selectAnItemText);

			CreateTimeBox();
			CreateNextShipBox();
			CreateDeliverBox();

			// The close button and the blocker touch below both pop this menu through CloseWindow.
			_window.closeButton.onClick += CloseWindow;

			_blocker.TouchEnd += delegate (object sender, TouchEventArgs touchEvent)
			{
				CloseWindow();
			};
			
			_gameAdsComponent = GameDll.World.GetGameAdsComponent();
		}

		/// <summary>
		/// Each time the menu regains focus, it rebuilds the view from the building's current
		/// order.
		/// </summary>
		protected override void OnFocusIn(object sender, EventArgs e)
		{
			base.OnFocusIn(sender, e);

			RefreshContent();
		}

		/// <summary>
		/// e.Param is expected to be a TimedModularComponent. Any other value leaves _building null
		/// and skips the event subscriptions, and RefreshContent then shows the next-ship view with
		/// an empty list.
		/// </summary>
		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);

			_inventory = Root.GetBridge<InventoryBridge>();

			// Store the linked building
			_buildingRef.Target = e.Param as TimedModularComponent;
			// These three handlers are removed in OnRemoved. Any new building subscription needs a
			// matching removal there.
			if (_building != null)
			{
				_building.OnOrdersModified += RefreshContent;
				_building.OnOrderCompleted += OnOrderCompleted;
				_building.OnOrderCancelled += OnOrderCancelled;
			}
			

			// Stage-wide capture, so touches outside the menu's own children can still clear the
			// selection. It is removed in OnRemoved.
			Stage.CaptureTouchEnd += OnCaptureTouchEnd;

			RefreshContent();
			
			Interactions.StateChanged(MenusTypes.ExportMenu, MenuInteractions.MenuStates.Shown);
			
			// Removed again in OnPop, which checks that Root still exists.
			Root.PopupManager.CurrentPopupClose += OnPopupClose;
		}

		/// <summary>
		/// Refreshes only when an InsufficientResourcesPopup closes with wasClosed set. The cast
		/// assumes that popup's data is InssuficientClosingArgs.
		/// </summary>
		private void OnPopupClose(PopupEventArgs e)
		{
			if (e.type == typeof(InsufficientResourcesPopup))
			{
				if ((e.data as InssuficientClosingArgs).wasClosed)
				{
					RefreshContent();
				}
			}
		}

		/// <summary>
		/// Besides hiding the menu state, it removes ReduceOrderTimer from the ads component, so a
		/// reduction reported after the pop no longer reaches this menu.
		/// </summary>
		protected override void OnPop(object sender, EventArgs e)
		{
			base.OnPop(sender, e);

			RootManager root = Root;
			if (root != null)
			{
				root.PopupManager.CurrentPopupClose -= OnPopupClose;
			}
			
			Interactions.StateChanged(MenusTypes.ExportMenu, MenuInteractions.MenuStates.Hidden);
			if (_gameAdsComponent != null)
			{
				_gameAdsComponent.BoatOrderTimerReduction -= ReduceOrderTimer;
			}
		}
		
		/// <summary>
		/// Undoes the building and stage subscriptions made in OnPush, and stops any running timer.
		/// </summary>
		private void OnRemoved(object sender, EventArgs e)
		{
			if (_building != null)
			{
				_building.OnOrdersModified -= RefreshContent;
				_building.OnOrderCompleted -= OnOrderCompleted;
				_building.OnOrderCancelled -= OnOrderCancelled;
			}
			
			if (_timer != null)
			{
				_timer.Tick -= OnTimerRefresh;
				_timer.Stop();
			}

			Stage.CaptureTouchEnd -= OnCaptureTouchEnd;
		}

		/// <summary>
		/// Acts on the building's first order only. If the order can complete, it is completed at
		/// once. Otherwise, if it can be cancelled and the ship button is showing, a two-button
		/// alert asks for confirmation: Send away calls OnTrashBoat, and Keep filling has no
		/// callback.
		/// </summary>
		private void ShipOrder()
		{
			OrderComponent.IOrder activeOrder = _building.Orders?.FirstOrDefault();
			
			if (activeOrder != null && activeOrder.CanComplete())
			{
				_building.CompleteOrder(activeOrder);
			}
			else if (activeOrder != null && activeOrder.CanCancel())
			{
				// Guards against a click arriving after RefreshContent or FullfillEntry has hidden
				// the button.
				if (_shipButton.Visible)
				{
					PromptData data = new PromptData();
					data.promptType = PromptType.Alert;
					data.buttons.Add(new PromptData.ButtonData { name = "menu.SEND_AWAY".LocString(), img = "Menus/assets/png/" + global::UserInterface.Assets.common.btn_generique, callback = OnTrashBoat });
					data.buttons.Add(new PromptData.ButtonData { name = "menu.KEEP_FILLING".LocString(), img = "Menus/assets/png/" + global::UserInterface.Assets.common.btn_generique_green, callback = null, textMargin = _itemHSpacing});
					data.title = "menu.SEND_SHIP".LocString();
					data.desc = "menu.CONFIRM_TRASH_BOAT".LocString();
					
					Root.PromptManager?.ShowPrompt(data);
				}
			}
		}
		
		/// <summary>
		/// Called from the prompt. It reads the first order again when the answer arrives rather
		/// than reusing the one from ShipOrder, and cancels it without checking CanCancel.
		/// </summary>
		private void OnTrashBoat()
		{
			OrderComponent.IOrder activeOrder = _building.Orders?.FirstOrDefault();
			
			if (activeOrder != null)
			{
				_building.CancelOrder(activeOrder);
			}
		}

		/// <summary>
		/// Cancels the first order only when CanCancel allows it.
		/// </summary>
		private void TrashOrder()
		{
			OrderComponent.IOrder activeOrder = _building.Orders?.FirstOrDefault();
			
			if (activeOrder != null && activeOrder.CanCancel())
			{
				_building.CancelOrder(activeOrder);
			}
		}

		/// <summary>
		/// Hides the ship button at once. If the building's OnOrdersModified event is raised,
		/// RefreshContent sets the button's visibility again from CanCancel.
		/// </summary>
		private void FullfillEntry(OrderComponent.IOrderEntry entry)
		{
			if (entry != null)
			{
				_shipButton.Visible = false;
				_building?.FulfillOrderEntry(entry);
			}
		}

		/// <summary>
		/// Any order completion reported by the building pops this menu.
		/// </summary>
		private void OnOrderCompleted(OrderComponent.IOrder order)
		{
			CloseWindow();
		}
		
		private void OnOrderCancelled(OrderComponent.IOrder order)
		{
		}

		/// <summary>
		/// Pushes the leaderboard for this building's LeaderboardID with forceRefresh set, leaving
		/// this menu on the stack below it.
		/// </summary>
		private void ShowLeaderboard()
		{
			TimedModularComponent building = _building;

			var lbParams = new LeaderboardMenuParams { origin = LeaderboardOrigin.Boat, leaderboardId = building.LeaderboardID, forceRefresh = true };
			Root?.MenuStack.Push(typeof(LeaderboardMenu), lbParams);
		}

		/// <summary>
		/// Fills one displayed slot. ItemIndex must lie within _entries, which holds while
		/// ItemCount equals _entries.Count. needsRefill is true when the current order cannot be
		/// fulfilled, and every filled item starts unselected.
		/// </summary>
		private void OnItemData(object sender, ListViewItemEventArgs e)
		{
			var entry = _entries[e.ItemIndex];
			var item = e.DisplayItem as BoatOrderEntry;

			bool needsRefill = false;
			if (_exportOrders != null)
			{
				needsRefill = !_exportOrders.CanFulfill();
			}
			item?.SetContent(entry, _inventory, needsRefill);
			item?.Select(false);
		}

		/// <summary>
		/// Taps on cancelled or preview entries are ignored. Otherwise the tapped item becomes the
		/// only selected one, and its entry fills the detail pane in place of the select-an-item
		/// prompt.
		/// </summary>
		private void OnItemTapped(object sender, ListViewItemEventArgs e)
		{
			var item = e.DisplayItem as BoatOrderEntry;

			if( item.entry.State == OrderComponent.EEntryState.Canceled)
			{
				return;
			}

			if( item.IsPreview)
			{
				return;
			}

			DeselectAll();

			item.Select(true);
			_entryContent.SetContent(item.entry, _inventory);
			_entryContent.Visible = true;
			_selectAnItemText.Visible = false;
		}

		/// <summary>
		/// Clears the selection when no popup is open and the touch did not land on an entry, the
		/// detail pane, a button, a tooltip target or a token tooltip.
		/// </summary>
		private void OnCaptureTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (Root.PopupManager.CurrentPopup == null && !(touchEvent.Target is BoatOrderEntry) && !(touchEvent.Target is BoatOrderEntryContent) && !(touchEvent.Target is FancyButton) && !(touchEvent.Target is IToolTippable) && !(touchEvent.Target is TokenTooltip))
			{
				DeselectAll();
			}
		}

		/// <summary>
		/// Only the items the list currently displays are deselected. The cast expects
		/// BoatOrderEntry, the type the list was built with. The select-an-item prompt returns only
		/// when the current order reports CanFulfill.
		/// </summary>
		private void DeselectAll()
		{
			foreach (DisplayObject itemAsDisplayObject in _listView.GetDisplayedItems())
			{
				var item = itemAsDisplayObject as BoatOrderEntry;
				item.Select(false);
			}
			_entryContent.Visible = false;
			if (_exportOrders != null && _exportOrders.CanFulfill())
			{
				_selectAnItemText.Visible = true;
			}
		}

		private void CloseWindow()
		{
			MenuStack.Pop();
		}

		/// <summary>
		/// Rebuilds the view from the building's first order. It first resets the footer counters
		/// and hides every state-specific part. It then shows one view: the deliver box for
		/// Completed; the countdown, footer rewards and ship button for Ready with entries; or the
		/// next-ship box for anything else, including no order. Afterwards it may start the
		/// cooldown timer, resizes the list and calls DeselectAll, which decides whether the prompt
		/// shows.
		/// </summary>
		private void RefreshContent()
		{
			OrderComponent.IOrder order = _building?.Orders?.FirstOrDefault();
			_exportOrdersRef.Target = order;
			
			_anchors.SetText("0");
			_anchorsDeliverBonus.SetText("0");
			_exp.SetText("0");
			_keys.SetText("0");
			_anchors.Visible = false;
			_exp.Visible = false;
			_keys.Visible = false;
			_shipButton.Visible = false;
			_subFooter.Visible = false;
			_selectAnItemText.Visible = false;
			_deliverBox.Visible = false;
			_nextShipBox.Visible = false;

			// With no order, _endTime keeps its previous value, so the countdown still uses the
			// last known time.
			if (order != null)
			{
				_endTime = order.EndTime;
			}

			if (order != null && order.State == OrderComponent.EOrderState.Completed)
			{
				_entries = order.Entries.ToList();
				_deliverBox.Visible = true;

				int anchorsAmount = 0;
				int bonusAmount = 0;
				int expAmount = 0;
				int blueprintAmount = 0;
				// Boost rewards are read only when Rewards is non-null, and they are counted
				// first. In the Rewards loop, a score-token entry then goes to the bonus whenever
				// anchors are already non-zero. Example: a boost of 20 and a reward of 100 show
				// anchors 20 and bonus 100. With no boost, the 100 goes to anchors and the bonus
				// stays 0.
				if (order.Rewards != null)
				{
					if (order.BoostRewards != null)
					{
						foreach (ITokenTableEntry iEntry in order.BoostRewards)
						{
							if (iEntry.Token.ID == _building.ScoreToken.ID)
								{ anchorsAmount += iEntry.Amount; }
							else if (iEntry.Token.ID == Token.PrimaryXPToken.ID)
								{ expAmount += iEntry.Amount; }
							else
								{ blueprintAmount += iEntry.Amount; }
						}
					}
					
					// Any token that is neither the building's score token nor primary XP is
					// summed into the blueprint total.
					foreach (ITokenTableEntry iEntry in order.Rewards)
					{
						if (iEntry.Token.ID == _building.ScoreToken.ID)
						{ 
							if (anchorsAmount == 0)
								{ anchorsAmount += iEntry.Amount; }
							else
								{ bonusAmount += iEntry.Amount; }
						}
						else if (iEntry.Token.ID == Token.PrimaryXPToken.ID)
							{ expAmount += iEntry.Amount; }
						else
						{ 
							// The blueprint icon comes from the last such reward entry.
							blueprintAmount += iEntry.Amount;
							_keysDeliver.SetIcon(iEntry.Token.ProductionWheelIcon);
						}
					}
					
					// Each counter hides when its total is zero.
					_anchorsDeliver.Visible = anchorsAmount != 0;
					_anchorsDeliver.SetText($"{anchorsAmount}");
					_anchorsDeliverBonus.SetText($"{bonusAmount}");
					_expDeliver.Visible = expAmount != 0;
					_expDeliver.SetText($"{expAmount}");
					_keysDeliver.Visible = blueprintAmount != 0;
					_keysDeliver.SetText($"{blueprintAmount}");
				}
			}
			else if (order != null && order.Entries != null && order.State == OrderComponent.EOrderState.Ready)
			{
				_leftPanelTitleText.Text = "menu.GARAGE_REQUIREMENTS".LocString();
				_selectAnItemText.Visible = true;
				
				_entries = order.Entries.ToList();
				
				// The ship button is both visible and enabled exactly when the order can be
				// cancelled.
				_shipButton.Visible = _shipButton.interactable = order.CanCancel();

				_timeBox.Visible = true;
				
				_subFooter.Visible = true;
				// Runs once here so the departure text is filled before the first timer tick.
				UpdateTime();
				
				if (order.Rewards != null)
				{
					// Unlike the completed view, each matching reward overwrites the counter
					// instead of adding to it. With several non-score, non-XP rewards, the footer
					// shows the last one's amount and icon.
					foreach (ITokenTableEntry iEntry in order.Rewards)
					{
						if (iEntry.Token.ID == _building.ScoreToken.ID)
						{ 
							_anchors.Visible = iEntry.Amount != 0;
							_anchors.SetText(iEntry.Amount.ToString());
						}
						else if (iEntry.Token.ID == Token.PrimaryXPToken.ID)
						{ 
							_exp.Visible = iEntry.Amount != 0;
							_exp.SetText(iEntry.Amount.ToString());
						}
						else
						{ 
							_keys.Visible = iEntry.Amount != 0;
							_keys.SetIcon(iEntry.Token.ProductionWheelIcon);
							_keys.SetText(iEntry.Amount.ToString()); 
						}
					}
				}
			}
			else
			{
				// Covers no order as well as every state other than Completed and
				// Ready-with-entries.
				_leftPanelTitleText.Text = "menu.NEXT_REQUIREMENTS".LocString();

				_timeBox.Visible = false;
				
				_nextShipBox.Visible = true;
				
				if (order != null)
				{
					_entries = order.Entries.ToList();
				}
				else
				{
					_entries = new List<OrderComponent.IOrderEntry>();
				}
				
				_shipButton.interactable = false;

				_time.Text = "";
				UpdateTime();
			}

			// The timer is created only while the stored order is on cooldown and none exists yet,
			// so repeated refreshes never start a second one. The skip button is made interactable
			// at the same moment.
			if (_timer == null && _exportOrders != null && _exportOrders.IsOnCooldown)
			{
				_timer = new Timer(16);
				_timer.Start();
				_timer.Tick += OnTimerRefresh;
				_skipButton.interactable = true;
			}

			// Set after _entries is replaced, so OnItemData never indexes past the new list.
			_listView.ItemCount = _entries.Count;

			DeselectAll();
		}

		/// <summary>
		/// On each tick, refreshes the countdown text. Only for a Waiting order does it read the
		/// skip cost from the building again.
		/// </summary>
		private void OnTimerRefresh(object sender, EventArgs e)
		{
			UpdateTime();

			if( _exportOrders != null && _exportOrders.State == OrderComponent.EOrderState.Waiting)
			{
				UpdateSkipCost();
			}
		}

		/// <summary>
		/// Remaining time is clamped at zero once ServerTime.Now passes _endTime. For example, end
		/// 12:10:00 with server time 12:07:30 gives 2m30s, and server time 12:11:00 gives zero. The
		/// text goes to the departure line when the order can fulfil or is completed, and to the
		/// next-ship line otherwise.
		/// </summary>
		private void UpdateTime()
		{
			DateTime serverTime = ServerTime.Now;
			
			TimeSpan remainingTime = TimeSpan.Zero;
			if( serverTime < _endTime)
			{
				remainingTime = _endTime - serverTime;
			}

			if (_exportOrders != null && (_exportOrders.CanFulfill() || _exportOrders.State == OrderComponent.EOrderState.Completed))
			{
				_time.Text = "menu.BOAT_DEPARTS_IN".LocString(TextUtilities.LocalizedFormatTime(remainingTime));
			}
			else
			{
				_nextShipTime.Text = TextUtilities.LocalizedFormatTime(remainingTime);
			}
		}

		private void UpdateSkipCost()
		{
			// Only the first cost entry is read, so the skip cost is taken as one token type. A
			// cost of zero or less shows the skip button with "free" instead of a price.
			Game.Utils.TokenTables.ITokenTable skipCost = _building.GetOrderSkipCost(_exportOrders);

			// Both labels are hidden first so only the branch taken shows one. A null cost leaves
			// them hidden and the skip button unchanged.
			_payAmount.Visible = false;
			_free.Visible =false;
			
			if (skipCost != null)
			{
				if (skipCost[0].Amount > 0)
				{
					_skipButton.Visible = true;
					_payAmount.Visible = true;
					_payAmount.SetText(skipCost[0].Amount.ToString());
					// Only the paid branch reveals the ad button here. The free branch leaves it
					// as it was.
					SetWatchAdButtonVisible(true);
				}
				else
				{
					_skipButton.Visible = true;
					_free.Visible = true;
				}
			}
		}

		/// <summary>
		/// Builds the 760 by 430 completed-order panel, centred on the detail pane and shifted 10
		/// right and 60 down. It holds a title, a row of XP, anchor and blueprint counters, a
		/// time-bonus anchor counter and a Send away button wired to OnDeliver.
		/// </summary>
		private void CreateDeliverBox()
		{
			_deliverBox = new ContainerControl();
			_deliverBox.AnchorBounds = new Rectangle(0, 0, 760, 430);
			_deliverBox.X = _entryContent.X + (_entryContent.AnchorBounds.Width * 0.5f) - _deliverBox.AnchorBounds.Width * 0.5f + 10;
			_deliverBox.Y = _entryContent.Y + (_entryContent.AnchorBounds.Height * 0.5f) - _deliverBox.AnchorBounds.Height * 0.5f + 60;
			_window.content.AddChild(_deliverBox);
			_deliverBox.Visible = false;

			float textOffsetX = 92;
			
			SkewedMask srectangle = new SkewedMask(760, 430, textOffsetX, false, 0xFFFFFF, false, 1);
			srectangle.Alpha = 0.6f;
			_deliverBox.AddChild(srectangle);
			
			srectangle.Alpha = 0.5f;
			
			Textfield title = new Textfield();
			title.Width = _deliverBox.AnchorBounds.Width;
			title.Multiline = false;
			title.Height = 50;
			title.FontSize = 40;
			title.FontName = Constants.RAJDHANI_SEMIBOLD;
			title.TextColor = 0xEAECF6;
			title.AntiSpillType = AntiSpillType.None;
			title.Align = TextFormatAlign.Center;
			title.VAlign = TextFormatVAlign.Center;
			title.Text = "menu.SHIPMENT_COMPLETED".LocString();
			title.X = textOffsetX;
			title.Y = 30;
			_deliverBox.AddChild(title);

			// This local constant of 10 shadows the class field of 20 for the rest of the method,
			// so every spacing below uses 10.
			const float _itemHSpacing = 10;

			ContainerControl  currencyContainer = new ContainerControl();
			currencyContainer.Name = "currencycontainer";
			currencyContainer.AnchorBounds = new Rectangle(0, 0, 550, 80);
			// Centred in the box, then shifted by textOffsetX like the title: (760 - 550) / 2 + 92
			// = 197.
			currencyContainer.X = _deliverBox.AnchorBounds.Width * 0.5f - currencyContainer.AnchorBounds.Width * 0.5f + textOffsetX;
			currencyContainer.Y = title.Y + title.Height + _itemHSpacing;
			_deliverBox.AddChild(currencyContainer);

			_expDeliver = new TextWithIcon(currencyContainer.AnchorBounds.Width / 3,
												currencyContainer.AnchorBounds.Height, 
												Constants.RAJDHANI_SEMIBOLD,
												55, 
												"Menus/assets/png/newUIAssets/icons/xp_icon_64.png", 
												currencyContainer.AnchorBounds.Height - 5, 
												5, 
												TextFormatAlign.Left, 
												TextFormatVAlign.Bottom, 
												true);
			_expDeliver.Label.Width = 100;
			currencyContainer.AddChild(_expDeliver);
			
			ToolTipHitZone zone = new ToolTipHitZone(currencyContainer.AnchorBounds.Width/3, currencyContainer.AnchorBounds.Height, null);
			zone.TooltipData = new TokenToolTipData("playerxp_xp".ToToken());
			zone.TooltipData.ShowDesc = true;
			_expDeliver.AddChild(zone);

			_anchorsDeliver = new TextWithIcon(currencyContainer.AnchorBounds.Width / 3,
												currencyContainer.AnchorBounds.Height, 
												Constants.RAJDHANI_SEMIBOLD, 
												55, 
												global::UserInterface.Assets.currencies.boat_points, 
												currencyContainer.AnchorBounds.Height - 25, 
												5, 
												TextFormatAlign.Left, 
												TextFormatVAlign.Bottom,
												true);
			_anchorsDeliver.Label.Width = 100;
			currencyContainer.AddChild(_anchorsDeliver);
			
			Textfield bonusTitle = new Textfield();
			bonusTitle.Width = _deliverBox.AnchorBounds.Width;
			bonusTitle.Multiline = false;
			bonusTitle.Height = 40;
			bonusTitle.FontSize = 34;
			bonusTitle.FontName = Constants.RAJDHANI_SEMIBOLD;
			bonusTitle.TextColor = 0xB8F1FF;
			bonusTitle.AntiSpillType = AntiSpillType.None;
			bonusTitle.Align = TextFormatAlign.Center;
			bonusTitle.VAlign = TextFormatVAlign.Center;
			bonusTitle.Text = "menu.TIME_BONUS".LocString();
			bonusTitle.X = textOffsetX / 2;
			bonusTitle.Y = currencyContainer.Y + currencyContainer.AnchorBounds.Height + _itemHSpacing;
			_deliverBox.AddChild(bonusTitle);
			
			_anchorsDeliverBonus = new TextWithIcon(currencyContainer.AnchorBounds.Width / 3,
												currencyContainer.AnchorBounds.Height, 
												Constants.RAJDHANI_SEMIBOLD, 
												55, 
												global::UserInterface.Assets.currencies.boat_points, 
												currencyContainer.AnchorBounds.Height - 25, 
												5, 
												TextFormatAlign.Left, 
												TextFormatVAlign.Bottom,
												true);
			_anchorsDeliverBonus.Label.Width = 100;
			// Centred in the box, then shifted by half of textOffsetX (46), the same shift as the
			// bonus title.
			_anchorsDeliverBonus.X = _deliverBox.AnchorBounds.Width * 0.5f - _anchorsDeliverBonus.Width * 0.5f + textOffsetX/2;
			_anchorsDeliverBonus.Y = bonusTitle.Y + bonusTitle.Height + _itemHSpacing;
			_deliverBox.AddChild(_anchorsDeliverBonus);
			
			ToolTipHitZone anchorsZone = new ToolTipHitZone(currencyContainer.AnchorBounds.Width/3, currencyContainer.AnchorBounds.Height, null);
			anchorsZone.TooltipData = new TokenToolTipData(Config.Constants.CURRENCYID_BOAT_POINTS.ToToken());
			anchorsZone.TooltipData.ShowDesc = true;
			_anchorsDeliver.AddChild(anchorsZone);
			
			_keysDeliver = new TextWithIcon(currencyContainer.AnchorBounds.Width / 3,
												currencyContainer.AnchorBounds.Height, 
												Constants.RAJDHANI_SEMIBOLD, 
												55, 
												global::UserInterface.Assets.tokens.token_currency_keys, 
												currencyContainer.AnchorBounds.Height - 25, 
												5, 
												TextFormatAlign.Left, 
												TextFormatVAlign.Bottom,
												true);
			_keysDeliver.Label.Width = 100;
			currencyContainer.AddChild(_keysDeliver);
			
			ToolTipHitZone keysZone = new ToolTipHitZone(currencyContainer.AnchorBounds.Width/3, currencyContainer.AnchorBounds.Height, null);
			keysZone.TooltipData = new TokenToolTipData(Config.Constants.BLUEPRINT_TOKENS.ToToken());
			keysZone.TooltipData.ShowDesc = true;
			_keysDeliver.AddChild(keysZone);

			// Lays the three counters side by side in child order: XP, anchors, blueprints. Each
			// is one third of the 550-wide row.
			HorizontalLayout layout = new HorizontalLayout();
			layout.Container = currencyContainer;
			layout.HSpacing = _itemHSpacing;
			layout.HAnchor = HorizontalAnchor.Center;
			layout.VAnchor = VerticalAnchor.Center;
			layout.UpdateLayout();

			_deliverButton = MenuUtils.CreateNineSliceButton(550, 75, "Menus/assets/png/" + global::UserInterface.Assets.common.btn_generique_green, "menu.SEND_AWAY".LocString(), 40, 0x3A3532, TextFormatAlign.Center, null, 0, 0, 20, false, true, "", Constants.RAJDHANI_SEMIBOLD);
			_deliverButton.X = _deliverBox.AnchorBounds.Width * 0.5f - _deliverButton.AnchorBounds.Width * 0.5f;
			// Placed _rewardHeight above the box bottom: 430 - 75 - 35 = 320.
			_deliverButton.Y = _deliverBox.AnchorBounds.Height - _deliverButton.AnchorBounds.Height - _rewardHeight;
			_deliverButton.onClick += OnDeliver;
			_deliverBox.AddChild(_deliverButton);
		}

		/// <summary>
		/// Completes the stored order, then rebuilds the view from whichever order the building now
		/// reports first.
		/// </summary>
		private void OnDeliver()
		{
			if (_exportOrders != null)
			{
				_building.CompleteOrder(_exportOrders);
				RefreshContent();
			}
		}


		/// <summary>
		/// Builds the 900 by 330 countdown panel, centred on the detail pane and shifted 50 right.
		/// A 900 by 200 strip at its bottom holds the skip and watch-ad buttons, which both start
		/// hidden until UpdateSkipCost and SetWatchAdButtonVisible reveal them.
		/// </summary>
		private void CreateNextShipBox()
		{
			_nextShipBox = new ContainerControl();
			_nextShipBox.AnchorBounds = new Rectangle(0, 0, 900, 330);
			_nextShipBox.X = _entryContent.X + (_entryContent.AnchorBounds.Width * 0.5f) - _nextShipBox.AnchorBounds.Width * 0.5f + 50;
			_nextShipBox.Y = _entryContent.Y + (_entryContent.AnchorBounds.Height * 0.5f) - _nextShipBox.AnchorBounds.Height * 0.5f;
			_window.content.AddChild(_nextShipBox);
			
			NineSliceSprite srectangle = new NineSliceSprite("Menus/assets/png/" + global::UserInterface.Assets.tle.bg_skew_medium, _nextShipBox.AnchorBounds.Width, _nextShipBox.AnchorBounds.Height, 0, 36, 0, 36);
			_nextShipBox.AddChild(srectangle);
			
			Colorize.Tint(srectangle, 0, 100);
			srectangle.Alpha = 0.5f;

			Textfield title = new Textfield();
			title.Width = _nextShipBox.AnchorBounds.Width;
			title.Multiline = false;
			title.Height = 50;
			title.FontSize = 40;
			title.FontName = Constants.RAJDHANI_SEMIBOLD;
			title.TextColor = 0xEAECF6;
			title.AntiSpillType = AntiSpillType.None;
			title.Align = TextFormatAlign.Center;
			title.VAlign = TextFormatVAlign.Center;
			title.Text = "menu.NEXT_SHIP_IN".LocString();
			title.Y = 30;
			_nextShipBox.AddChild(title);

			_nextShipTime = new Textfield();
			_nextShipTime.Width = _nextShipBox.AnchorBounds.Width;
			_nextShipTime.Multiline = false;
			_nextShipTime.Height = 50;
			_nextShipTime.FontSize = 40;
			_nextShipTime.FontName = Constants.RAJDHANI_SEMIBOLD;
			_nextShipTime.TextColor = 0xEAECF6;
			_nextShipTime.AntiSpillType = AntiSpillType.None;
			_nextShipTime.Align = TextFormatAlign.Center;
			_nextShipTime.VAlign = TextFormatVAlign.Center;
			_nextShipTime.Text = "menu.NEXT_SHIP_IN".LocString();
			_nextShipTime.Y = 120;
			_nextShipBox.AddChild(_nextShipTime);
			
			_skipButtonContainer = new ContainerControl();
			_skipButtonContainer.AnchorBounds = new Rectangle(0, 0, 900, _footer);
			_nextShipBox.AddChild(_skipButtonContainer);
			// 330 - 200 places the button strip at Y 130 within the panel.
			_skipButtonContainer.Y = _nextShipBox.AnchorBounds.Height - _skipButtonContainer.AnchorBounds.Height;
			
			// CreateSkipButton returns the price and free labels through out parameters.
			// UpdateSkipCost switches between them.
			_skipButton = MenuUtils.CreateSkipButton(380, 95, out _payAmount, out _free, 40, 40, 50);
			_skipButton.onClick += Skip;
			_skipButtonContainer.AddChild(_skipButton);
			
			_watchAdsButton = MenuUtils.CreateWatchAdsButton(435, 95, "Menus/assets/png/ads_menu/ads_button.png", new Borders(0, 30, 0, 30), "menu.WATCH_AN_AD".LocString());
			_watchAdsButton.onClick += OnClickWatchAd;
			_skipButtonContainer.AddChild(_watchAdsButton);

			HorizontalLayout layout = new HorizontalLayout();
			layout.HAnchor = HorizontalAnchor.Center;
			layout.VAnchor = VerticalAnchor.Center;
			layout.HSpacing = _itemHSpacing;
			// Assigned as the container's Layout, so the UpdateLayout call in
			// SetWatchAdButtonVisible rearranges the buttons when the ad button appears or
			// disappears.
			_skipButtonContainer.Layout = layout;
			_watchAdsButton.Visible = false;
			_skipButton.Visible = false;
		}

		/// <summary>
		/// Shows the ad button only when asked, and only if an ad for reducing a boat order timer
		/// is available and the player's level reaches WatchAdsLevel, or if the debug toggle forces
		/// it. A missing profile counts as level 0, and a missing ads component as unavailable.
		/// Example: level 5 against WatchAdsLevel 8 hides the button unless the toggle is on.
		/// </summary>
		private void SetWatchAdButtonVisible(bool visible)
		{
			bool available = _gameAdsComponent?.AdAvailable(GameAdsComponent.AdUse.ReduceTimerBoatOrder) ?? false;
			bool isLevelOk = (GameDll.World.GetPlayerProfile()?.Level ?? 0) >= (_gameAdsComponent?.WatchAdsLevel ?? 0);

			_watchAdsButton.Visible = visible && (available && isLevelOk || MenuUtils.s_dbgToggleShowAdsButton);
			_skipButtonContainer.UpdateLayout();
		}

		/// <summary>
		/// Removes and then re-adds ReduceOrderTimer, so repeated clicks leave one subscription. It
		/// hands the building to the ads component and starts the incentive ad. It then pops every
		/// menu above the HUD whether or not an ad was started.
		/// </summary>
		private void OnClickWatchAd()
		{
			if (_gameAdsComponent != null)
			{
				_gameAdsComponent.BoatOrderTimerReduction -= ReduceOrderTimer;
				if (_building != null)
				{
					_gameAdsComponent.BoatOrderBuilding = _building;
					_gameAdsComponent.BoatOrderTimerReduction += ReduceOrderTimer;
					_gameAdsComponent.IncentiveAdPlay(GameAdsComponent.AdUse.ReduceTimerBoatOrder);
				}
			}

			MenuStack.PopAllAbove(typeof(HUD.HUD));
		}

		/// <summary>
		/// Stores the shortened end time for UpdateTime and unsubscribes, so each ad reduces this
		/// menu's timer at most once.
		/// </summary>
		public void ReduceOrderTimer(object sender, DateTime newEndTime)
		{
			_endTime = newEndTime;
			if (_gameAdsComponent != null)
			{
				_gameAdsComponent.BoatOrderTimerReduction -= ReduceOrderTimer;
			}
		}
		
		/// <summary>
		/// Acts only on an order on cooldown. Before asking the building to skip, it hides the skip
		/// and ad buttons and stops and discards the timer. The next popup close goes to
		/// OnInsufficientRessourcePopupClose.
		/// </summary>
		private void Skip()
		{
			if (_exportOrders.IsOnCooldown)
			{
				SetWatchAdButtonVisible(false);
				_skipButton.Visible = false;

				_timer.Tick -= OnTimerRefresh;
				_timer.Stop();
				_timer = null;
				Root.PopupManager.CurrentPopupClose += OnInsufficientRessourcePopupClose;
				_building.SkipOrder(_exportOrders);
			}
		}

		/// <summary>
		/// Unsubscribes on the first popup close of any kind. Only InssuficientClosingArgs with
		/// wasClosed brings back the skip and ad buttons and restarts the countdown if no timer is
		/// running.
		/// </summary>
		private void OnInsufficientRessourcePopupClose(PopupEventArgs e)
		{
			Root.PopupManager.CurrentPopupClose -= OnInsufficientRessourcePopupClose;
			if (e.data is InssuficientClosingArgs && (e.data as InssuficientClosingArgs).wasClosed)
			{
				SetWatchAdButtonVisible(true);
				_skipButton.Visible = true;
				if (_timer == null)
				{
					_timer = new Timer(16);
					_timer.Start();
					_timer.Tick += OnTimerRefresh;
				}
			}
		}

		/// <summary>
		/// Builds the 1045 by 120 footer, 20 from the content's right edge and 65 above its bottom.
		/// The reward counters live in _subFooter, which RefreshContent hides outside the ready
		/// view. The leaderboard and ship buttons are added to the sizer itself, so that toggle
		/// does not affect them.
		/// </summary>
		private void CreateBoatFooter()
		{
			const float fontSize = 40;
			ContainerControl subFooterSizer = new ContainerControl();
			subFooterSizer.AnchorBounds = new Rectangle(0, 0, 1045, 120);
			subFooterSizer.X = _window.content.AnchorBounds.Width - subFooterSizer.AnchorBounds.Width - _itemHSpacing;
			subFooterSizer.Y = _window.content.AnchorBounds.Height - subFooterSizer.AnchorBounds.Height - 65;
			_window.content.AddChild(subFooterSizer);
			
			_subFooter = new ContainerControl();
			subFooterSizer.AddChild(_subFooter);

			NineSliceSprite background = new NineSliceSprite("Menus/assets/png/" + global::UserInterface.Assets.tle.bg_skew_medium, subFooterSizer.AnchorBounds.Width, subFooterSizer.AnchorBounds.Height, 0, 36, 0, 36);
			global::UserInterface.Utilities.Colorize.Tint(background, 0x0B223B, 100);
			background.Alpha = 0.7f;
			_subFooter.AddChild(background);

			Textfield label = new Textfield();
			label.Width = subFooterSizer.AnchorBounds.Width;
			label.Multiline = false;
			label.Height = 50;
			label.FontSize = (int)(fontSize);
			label.FontName = Constants.RAJDHANI_SEMIBOLD;
			label.TextColor = 0xEAECF6;
			label.AntiSpillType = AntiSpillType.None;
			label.Align = TextFormatAlign.Left;
			label.VAlign = TextFormatVAlign.Center;
			label.Text = "menu.BOAT_REWARD_LABEL".LocString();
			
			const int _horizontalOffset = 55;
			label.X = _horizontalOffset;

			label.Y = 5;
			_subFooter.AddChild(label);

			const float currencyWidth = (550f);
				
			ContainerControl currencies = new ContainerControl();
			currencies.AnchorBounds = new Rectangle(0, 0, currencyWidth, 80);
			currencies.X = _rewardHeight;
			currencies.Y = 45;
			_subFooter.AddChild(currencies);

			_exp = new TextWithIcon(currencies.AnchorBounds.Width / 3, 
												currencies.AnchorBounds.Height, 
												Constants.RAJDHANI_SEMIBOLD,
												55,
												"Menus/assets/png/newUIAssets/icons/xp_icon_64.png", 
												currencies.AnchorBounds.Height - 5,
												5,
												TextFormatAlign.Left,
												TextFormatVAlign.Bottom,
												true);
			_exp.Label.Width = 100;
			currencies.AddChild(_exp);
			
			ToolTipHitZone zone = new ToolTipHitZone(currencies.AnchorBounds.Width/3, currencies.AnchorBounds.Height, null);
			zone.TooltipData = new TokenToolTipData("playerxp_xp".ToToken());
			zone.TooltipData.ShowDesc = true;
			_exp.AddChild(zone);

			_anchors = new TextWithIcon(currencies.AnchorBounds.Width / 3, currencies.AnchorBounds.Height, 
				Constants.RAJDHANI_SEMIBOLD, 55, 
				global::UserInterface.Assets.currencies.boat_points, 
				currencies.AnchorBounds.Height - 25, 5, TextFormatAlign.Left, TextFormatVAlign.Bottom, true);
			_anchors.Label.Width = 100;
			currencies.AddChild(_anchors);
			
			ToolTipHitZone anchorsZone = new ToolTipHitZone(currencies.AnchorBounds.Width/3, currencies.AnchorBounds.Height, null);
			anchorsZone.TooltipData = new TokenToolTipData(Config.Constants.CURRENCYID_BOAT_POINTS.ToToken());
			anchorsZone.TooltipData.ShowDesc = true;
			_anchors.AddChild(anchorsZone);
			
			_keys = new TextWithIcon(currencies.AnchorBounds.Width / 3, 
				currencies.AnchorBounds.Height, 
				Constants.RAJDHANI_SEMIBOLD, 
				55, 
				global::UserInterface.Assets.tokens.token_currency_keys, 
				currencies.AnchorBounds.Height - 25,
				5,
				TextFormatAlign.Left,
				TextFormatVAlign.Bottom,
				true);
			_keys.Label.Width = 100;
			currencies.AddChild(_keys);
			
			ToolTipHitZone keysZone = new ToolTipHitZone(currencies.AnchorBounds.Width/3, currencies.AnchorBounds.Height, null);
			keysZone.TooltipData = new TokenToolTipData(Config.Constants.BLUEPRINT_TOKENS.ToToken());
			keysZone.TooltipData.ShowDesc = true;
			_keys.AddChild(keysZone);

			_leaderboardButton = MenuUtils.CreateBitmapButton(120, 85, "Menus/assets/png/" + global::UserInterface.Assets.common.btn_leaderboard, "", "", 50, 0);
			// 40 + 870 = 910, so the 120-wide button ends at 1030 inside the 1045-wide footer. The
			// ship button below sits 5 to its left: 910 - 290 - 5 = 615.
			_leaderboardButton.X = fontSize + 870;
			_leaderboardButton.Y = _itemHSpacing;
			
			subFooterSizer.AddChild(_leaderboardButton);
			
			_leaderboardButton.onClick += ShowLeaderboard;

			// New ship button
			_shipButton = MenuUtils.CreateNineSliceButton(290, 90, "Menus/assets/png/" + global::UserInterface.Assets.common.btn_generique_green, "menu.SEND_AWAY".LocString(), 40, 0x3A3532, TextFormatAlign.Center, null, 0, 0, 20, false, true, "", Constants.RAJDHANI_SEMIBOLD);
			subFooterSizer.AddChild(_shipButton);
			_shipButton.X = _leaderboardButton.X - _shipButton.AnchorBounds.Width - 5;
			_shipButton.Y = _itemHSpacing;
			_shipButton.onClick += ShipOrder;

			HorizontalLayout layout = new HorizontalLayout();
			layout.Container = currencies;
			layout.HSpacing = 10;
			// Right-anchored with spacing 10, unlike the centred deliver-box row.
			layout.HAnchor = HorizontalAnchor.Right;
			layout.VAnchor = VerticalAnchor.Center;
			layout.UpdateLayout();
		}
		
		/// <summary>
		/// Builds a 600 by 70 bar near the top, centred on the detail pane and shifted 100 right.
		/// It shows 00:00:00 until UpdateTime writes the departure text.
		/// </summary>
		private void CreateTimeBox()
		{
			_timeBox = new ContainerControl();
			_timeBox.AnchorBounds = new Rectangle(0, 0, 600, _timerHeight);
			
			float rightmargin = 100;
			_timeBox.X = _entryContent.X + (_entryContent.AnchorBounds.Width * 0.5f) - _timeBox.AnchorBounds.Width * 0.5f + rightmargin;
			_timeBox.Y = 25;
			_window.content.AddChild(_timeBox);
			
			SkewedMask srectangle = new SkewedMask(600, 70, 16, false, 0, false, 0, 0xEE2D50);
			_timeBox.AddChild(srectangle);

			_time = new Textfield();
			_time.Width = _timeBox.AnchorBounds.Width;
			_time.Height = _timeBox.AnchorBounds.Height;
			_time.FontSize = 40;
			_time.FontName = Constants.RAJDHANI_SEMIBOLD;
			_time.TextColor = 0xEAECF6;
			_time.AntiSpillType = AntiSpillType.None;
			_time.Align = TextFormatAlign.Center;
			_time.VAlign = TextFormatVAlign.Bottom;
			_time.Text = "00:00:00";
			_timeBox.AddChild(_time);
			// _time is as tall as the box, so this evaluates to 35 - 35 = 0.
			_time.Y = _timeBox.AnchorBounds.Height * 0.5f - _time.Height * 0.5f;
		}

		/// <summary>
		/// Builds the panel title and the scrolling entry grid. The static BoatOrderEntry.width is
		/// assigned before the list is created.
		/// </summary>
		private void CreateLeftPanel()
		{
			ContainerControl leftPanel = new ContainerControl();
			leftPanel.AnchorBounds = new Rectangle(0, 0, _leftPanelWidth, _window.content.AnchorBounds.Height);
			_window.content.AddChild(leftPanel);

			_leftPanelTitleText = new Textfield();
			_leftPanelTitleText.FontName = "Raleway_SemiBoldItalic";
			_leftPanelTitleText.TextColor = 0xB8F1FF;
			_leftPanelTitleText.Align = TextFormatAlign.Left;
			_leftPanelTitleText.VAlign = TextFormatVAlign.Bottom;
			_leftPanelTitleText.FontSize = 40;
			_leftPanelTitleText.Width = leftPanel.AnchorBounds.Width;
			_leftPanelTitleText.Height = 50;
			_leftPanelTitleText.Text = "menu.GARAGE_REQUIREMENTS".LocString();
			_leftPanelTitleText.X = _rewardHeight;
			_leftPanelTitleText.Y = 7;
			_leftPanelTitleText.Name = "leftPanelTitleText";
			leftPanel.AddChild(_leftPanelTitleText);

			// The outer bounds reach one entry height above and below the visible area, while the
			// mask covers only the content height.
			Rectangle outer = new Rectangle(0, -BoatOrderEntry.height, _leftPanelWidth, _window.content.AnchorBounds.Height + BoatOrderEntry.height * 2);
			
			RectangleSprite outerMask = new RectangleSprite(new Rectangle(0, 0, _leftPanelWidth, _window.content.AnchorBounds.Height), Color.Black, Color.Black, 1);
			outerMask.MouseEnabled = outerMask.MouseChildren = false;
			
			// Shared static width for every entry: (797 - 20 * 2) / 3 = 757 / 3 ≈ 252.33.
			BoatOrderEntry.width = (797f - _itemHSpacing * (_columns - 1)) / _columns;
			
			GridLayout layout = new GridLayout();
			layout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
			layout.CellWidth = 0.33f;
			layout.CellHeight = 0.25f;
			layout.VSpacing = _itemVSpacing;
			layout.HSpacing = _itemHSpacing;
			layout.HAnchor = HorizontalAnchor.Right;
			layout.VAnchor = VerticalAnchor.Bottom;

			// Inner bounds are 797 wide and 140 shorter than the content. The list itself is
			// placed at (14, 70).
			Rectangle maskBounds = new Rectangle(0,
				0, 
				797,
				_window.content.AnchorBounds.Height - 140);
			
			_listView = new ScrollingList(typeof(BoatOrderEntry))
			{
				Layout = layout,
				InnerBounds = maskBounds,
				OuterBounds = outer,
				Mask = outerMask
			};
			_listView.X = _hMargins;
			_listView.Y = _vMargins;
			
			_listView.AddChild(outerMask);
			_window.content.AddChild(_listView);

			// ItemData fills slots from _entries, and ItemTap opens the tapped entry in the detail
			// pane.
			_listView.ItemData += OnItemData;
			_listView.ItemTap += OnItemTapped;
		}
	}
}

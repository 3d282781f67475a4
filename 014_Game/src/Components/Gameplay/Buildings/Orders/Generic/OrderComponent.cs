/*
 * Runs a building's order slots, each an Order that moves from Locked (only when an unlock price
 * applies) or Vacant, through Waiting, Ready, Fulfilled and Completed, and back to Vacant when
 * claimed or cancelled, with timers gating the steps. A scheduled update grows the slot list to
 * the progression's count. It refills vacant slots through the subclass's FillOrder, readies
 * waiting ones, and runs auto-complete, auto-claim or expiry handling. Player actions go through
 * public wrappers that turn an order into its index and call private handlers. Each handler checks
 * state, withdraws or deposits through the inventory, changes the order, then calls the subclass
 * hook and raises the event. Inventory changes mark fulfillability dirty, event-manager changes
 * add or strip event rewards, and orders persist through the SyncList as SlimOrder snapshots.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Game.Attributes;
using Game.Components.Audio;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Events;
using Game.Data.Extensions;
using Game.Data.MiniGameEvents;
using Game.Data.SemEvents;
using Game.Online;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Newtonsoft.Json;
using Token = Game.Data.Token;
using OperationContext = Game.Components.PlayerProfile.InventoryComponent.OperationContext;
using OperationResult = Game.Components.PlayerProfile.InventoryComponent.OperationResult;

namespace Game.Components.Gameplay.Buildings.Orders.Generic
{
	/// <summary>
	/// Abstract base for order buildings: subclasses supply the progression table, the four
	/// behaviour flags and FillOrder, which puts a recipe and rewards into a freshly initialised
	/// order.
	/// </summary>
	[Component("Buildings/Orders/", true)]
	[Scriptable]
	public abstract class OrderComponent : BuildingComponent
	{
		// OrderComponent keeps no fast-access member: lookups go on to BuildingComponent at the same level.
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level) => GetFastToken(fastTokenKey, level);

		/// <summary>
		/// Hook name read by HighlightsObject; that hook's children are the default per-slot
		/// highlights, matched to orders by position.
		/// </summary>
		private const String ORDER_HIGHLIGHTS_PATH = "Orders";

		public const int FAST_ORDER_FULFILL_TIME = 120;
		/// <summary>
		/// When DEBUG_FastOrder is on, these seconds cap the progression delays, e.g. the cancel
		/// delay becomes the smaller of 10 seconds and CancelDelay.
		/// </summary>
		public const int FAST_ORDER_CANCEL_TIME = 10;
		public const int FAST_ORDER_CLAIM_TIME = 1;

		/// <summary>
		/// Slot list; an order's Index always equals its list position because _CreateOrder only
		/// appends at index NumOrders, and items removed from the list are disposed.
		/// </summary>
		private SyncList<Order, SlimOrder> _orders;
		/// <summary>
		/// False until the first refill ever, so only that first order gets the Tutorial flag;
		/// persisted through __IsTutorialDone.
		/// </summary>
		private bool _isTutorialDone;
		[NonSerialized]
		private System.Random _rng = new System.Random();
		[NonSerialized]
		private TokenTable _orderUnlockPrices;
		[NonSerialized]
		private EUpdateState _updateState = EUpdateState.Default;

		/// <summary>
		/// Player level the cached _progression belongs to; -1 means the table has not been read
		/// yet.
		/// </summary>
		[NonSerialized]
		private int _progressionLevel = -1;
		[NonSerialized]
		private IOrderProgressionTable _progressionTable;
		[NonSerialized]
		private OrderProgression _progression;
		/// <summary>
		/// Read once, on the first _InitProgression call, and cached in _progressionTable.
		/// </summary>
		protected abstract IOrderProgressionTable ProgressionTable { get; }

		/// <summary>
		/// True means an order is paid for all at once through FulfillOrder; false means entries
		/// are paid one by one through FulfillOrderEntry and can receive help.
		/// </summary>
		public abstract bool IsAtomicOrder { get; }
		public abstract bool CanCancelOrder { get; }
		/// <summary>
		/// Both auto flags are checked in _Update and after a fulfil or completion, so one action
		/// can chain into the next step.
		/// </summary>
		public abstract bool AutoCompleteOrder { get; }
		public abstract bool AutoClaimOrder { get; }

		/// <summary>
		/// Called by _RefillOrder after Init has set Seed, Level and the tutorial flag; if the
		/// order ends up Waiting and off cooldown, the refill readies it at once.
		/// </summary>
		protected abstract void FillOrder(Order order);

		#region Parameters

		[Browsable(false)]
		[TemplateOverride(true)]
		public List<SlimOrder> __Orders
		{
			get => _orders.ToSlim();
			set => _orders.FromSlim(value);
		}

		[Browsable(false)]
		[TemplateOverride(true)]
		public bool __IsTutorialDone
		{
			get => _isTutorialDone;
			set => _isTutorialDone = value;
		}

		[Browsable(true), Category("100.Order")]
		public String UnlockPriceTableID { get; set; }

		[Browsable(true), Category("102.Order Anim")]
		public String IdleClip { get; set; }

		[Browsable(true), Category("102.Order Anim")]
		public String DeliverClip { get; set; }

		[Browsable(true), Category("102.Order Anim")]
		public String ReturnClip { get; set; }

		[Browsable(true), Category("102.Order Anim")]
		public String NonOperationalClip { get; set; }

		#endregion

		#region Managed Parameters

		[Choice(nameof(Character_Choices)), Browsable(true), Category("109.Order Tutorial")]
		[TemplateOverride(true)]
		public String TutoCharacterID { get; set; } = String.Empty;

		/// <summary>
		/// Choice list for TutoCharacterID, including an empty entry.
		/// </summary>
		public Dictionary<String, String> Character_Choices => Characters.ChoicesWithEmpty;

		#endregion

		#region Public Members

		/// <summary>
		/// The SyncList factory builds each new Order with index NumOrders, the next free position,
		/// so rebuilt lists keep Index equal to position.
		/// </summary>
		protected OrderComponent(Building.EType type)
			: base(type)
		{
			_orders = new SyncList<Order, SlimOrder>(
				delegate () { return new Order(this, NumOrders); }
			);
			// Disposal clears the order and drops its Owner reference.
			_orders.OnItemRemoved +=
				delegate (Order o)
				{
					o.Dispose();
				};
		}

		/// <summary>
		/// Waits until the inventory is loaded, then subscribes to token changes and sets both
		/// dirty bits so every Ready order's fulfillability is recomputed once.
		/// </summary>
		private void _Init()
		{
			PlayerProfile.InventoryComponent.SafeLoader.OnLoad(this,
				delegate (InventoryComponent inv)
				{
					inv.OnTokenChanged += Inventory_OnTokenChanged;
					_updateState |= EUpdateState.DirtyFlags;
					_UpdateFulfillability();
				}
			);
		}

		/// <summary>
		/// Runs from OnStop after the update is cancelled: drops the event-manager and inventory
		/// handlers, then disposes every order before emptying the list.
		/// </summary>
		private void _Terminate()
		{
			EventManagerComponent.SafeLoader.CancelOnLoad(this,
				delegate (EventManagerComponent mgr)
				{
					mgr.OnStateChanged -= EvMgr_OnStateChanged;
				}
			);

			if (Inventory != null)
			{
				Inventory.OnTokenChanged -= Inventory_OnTokenChanged;
			}

			_orders.ForEach(o => o.Dispose());
			_orders.Clear();
		}

		/// <summary>
		/// _Update calls this again at its end while the game object has a parent, which keeps the
		/// periodic loop going.
		/// </summary>
		private void _PlanUpdate()
		{
			ScheduleUpdate(1d, _Update);
		}

		private void _CancelUpdate()
		{
			CancelUpdate(_Update);
		}

		/// <summary>
		/// Does nothing for non-operational buildings, without a player or outside Playing mode.
		/// Otherwise it applies at most one transition per order per tick, in this priority:
		/// refill, ready, auto-complete, auto-claim, expiry.
		/// </summary>
		private void _Update()
		{
			if (IsOperational && Player != null && World.PlayMode == PlayMode.Playing)
			{
				var prog = Progression;

				// The slot list only grows; a lower progression count never removes orders.
				if (NumOrders < prog.NumOrders)
				{
					while (NumOrders < prog.NumOrders) _CreateOrder(NumOrders);
					RaiseOrdersModified();
				}

				for (int i = 0, n = _orders.Count; i < n; i++)
				{
					Order o = _orders[i];
					if (o.MustBeFilled)
					{
						_RefillOrder(o);
					}
					else if (o.CanBeReadied)
					{
						_ReadyOrder(i);
					}
					else if (AutoCompleteOrder && CanComplete(o))
					{
						// The auto paths pass addTime false so the next delay counts from now. The
						// expiry paths pass true, so the delay chains from the old EndTime.
						_CompleteOrder(i, _rng.Next(), false);
					}
					else if (AutoClaimOrder && CanClaim(o))
					{
						_ClaimOrder(i, _rng.Next(), true);
					}
					else if (o.HasExpired)
					{
						if (o.CanBeCompleted)
						{
							// An expired order already Fulfilled is completed; one still Ready is
							// force-cancelled even if CanCancel would refuse.
							_CompleteOrder(i, _rng.Next(), true);
						}
						else if (o.CanBeCancelled)
						{
							_CancelOrder(i, true, true);
						}
						else
						{
							// Any other expired state gets EndTime reset to ServerTime.Epoch, the
							// same value Clear uses when no timer is set.
							o.EndTime = ServerTime.Epoch;
						}
					}
				}
			}

			// Rescheduling stops once the object is detached.
			if (GameObject.Parent != null) _PlanUpdate();
		}

		/// <summary>
		/// Runs only when a dirty bit is set, and only Ready orders are looked at.
		/// </summary>
		private void _UpdateFulfillability()
		{
			if ((_updateState & EUpdateState.DirtyFlags) != 0)
			{
				bool changed = false;
				bool anyFulfillable = false;

				for (int i = 0, n = _orders.Count; i < n; i++)
				{
					Order o = _orders[i];
					if (o.State == EOrderState.Ready)
					{
						// A token decrease (FulfillableDirty) rechecks orders now flagged
						// fulfillable, since they may lose it; an increase (UnfulfillableDirty)
						// rechecks the unfulfillable ones. E.g. spending wood rechecks only orders
						// currently marked fulfillable.
						if ((o.IsFulfillable && (_updateState & EUpdateState.FulfillableDirty) != 0) ||
							(!o.IsFulfillable && (_updateState & EUpdateState.UnfulfillableDirty) != 0))
						{
							if (o.UpdateFulfillability())
							{
								changed = true;
							}
						}

						anyFulfillable = anyFulfillable || o.IsFulfillable;
					}
				}

				// Highlights refresh and the bits clear on every dirty pass; listeners are
				// notified only if some order's entry states or flag changed.
				_UpdateFulfillabilityHighlights();
				_updateState &= ~EUpdateState.DirtyFlags;

				if (changed)
				{
					RaiseOrdersModified();
				}
			}
		}

		private void _InitVisual()
		{
			_InitClip();
			_RefreshBubble(isInit: true);
			_UpdateFulfillabilityHighlights();
		}

		/// <summary>
		/// NPC buildings idle and non-operational ones play their clip without looping. With the
		/// default zero TimeToEndOfDelivery an operational building idles; otherwise the return
		/// clip is timed to end when the delivery ends.
		/// </summary>
		private void _InitClip()
		{
			if (IsNPC)
			{
				PlayAnimClip(IdleClip);
			}
			else if (!IsOperational)
			{
				PlayAnimClip(NonOperationalClip, false, 0f);
			}
			else
			{
				var timeLeft = TimeToEndOfDelivery;
				if (timeLeft.IsNegOrZero())
				{
					PlayAnimClip(IdleClip);
				}
				else
				{
					PlayAnimClipToEndAt(ReturnClip, ServerTime.Now + timeLeft);
				}
			}
		}

		/// <summary>
		/// The delivery clip chains into the full return clip ending at the delivery end; the
		/// return clip then falls back to idle, dispatched by AnimClipEnded.
		/// </summary>
		protected virtual void DeliveryClipEnded()
		{
			PlayAnimClipInFullToEndAt(ReturnClip, ServerTime.Now + TimeToEndOfDelivery);
		}

		protected virtual void ReturnClipEnded()
		{
			PlayAnimClip(IdleClip);
		}

		private IEnumerable<GameObject> _GetOrdersFulfillabilityHighlights()
			=> HighlightsObject?.Children ?? Enumerable.Empty<GameObject>();

		/// <summary>
		/// If any VisualEnableOnOrderState component exists under the object, those components
		/// alone show the state. Otherwise the hook children are enabled per order.
		/// </summary>
		private void _UpdateFulfillabilityHighlights()
		{
			var useDefaultHighlights = true;
			foreach (var c in GameObject.FindComponents<VisualEnableOnOrderState>(GameExt.FindDirection.Leaf))
			{
				if (c != null)
				{
					useDefaultHighlights = false;
					c.UpdateVisibility(_orders);
				}
			}

			if (useDefaultHighlights)
			{
				var i = 0;
				foreach (var obj in _GetOrdersFulfillabilityHighlights())
				{
					// Child i is on only when order i is Ready and fulfillable; extra children are
					// off, e.g. three children and two orders leave the third disabled.
					obj.Enabled = i < _orders.Count ? _orders[i].CanBeFulfilled && _orders[i].IsFulfillable : false;
					i++;
				}
			}
		}

		protected override void AnimClipEnded(String clipName)
		{
			base.AnimClipEnded(clipName);

			if (clipName == DeliverClip)
				DeliveryClipEnded();
			else if (clipName == ReturnClip)
				ReturnClipEnded();
		}

		/// <summary>
		/// Recomputes both bubbles; the fulfillable sound only plays for the owner when the actions
		/// bubble is shown.
		/// </summary>
		private void _RefreshBubble(bool isInit = false)
		{
			UpdateBubble(EBubbleType.ActionsAvail, false);
			UpdateBubble(EBubbleType.OrderCollectAvailable, false);

			if (HasBubble(EBubbleType.ActionsAvail) && !VisitedPlayer)
			{
				PlaySound(AudioManager.SoundSituation.orderIsFulfillable, isInit);
			}
		}

		/// <summary>
		/// The actions bubble has three rules: visitors see it when any entry has help requested,
		/// atomic owners when an order is fulfillable and off cooldown, and modular owners when any
		/// entry is Fulfillable.
		/// </summary>
		protected override Boolean RequiresBubble(EBubbleType type)
		{
			switch (type)
			{
				case EBubbleType.ActionsAvail:
					{
						if (VisitedPlayer)
						{
							// CanProvideHelp routes to the owner's virtual, which by default is
							// true only for entries whose help state is Requested.
							return _orders.SelectMany(o => o.Entries).Any(e => e.CanProvideHelp()) ||
								   base.RequiresBubble(type);
						}
						else if (IsAtomicOrder)
						{
							return _orders.Any(o => o.IsFulfillable && !o.IsOnCooldown) ||
								   base.RequiresBubble(type);
						}
						else
						{
							return _orders.SelectMany(o => o.Entries).Any(e => e.State == EEntryState.Fulfillable) ||
								   base.RequiresBubble(type);
						}
					}
				default:
					return base.RequiresBubble(type);
			}
		}

		/// <summary>
		/// Instance events fire after the matching virtual hook; the three static Global events
		/// also carry the owning component.
		/// </summary>
		public event OneOrderModifiedHandler OnOrderUnlocked;
		public event OneOrderModifiedHandler OnOrderFilled;
		public event OneOrderModifiedHandler OnOrderReadied;
		public event OneOrderModifiedHandler OnOrderCancelling;
		public event OneOrderModifiedHandler OnOrderCancelled;
		public event OneOrderEntryModifiedHandler OnOrderEntryHelpRequested;
		public event OneOrderEntryModifiedHandler OnOrderEntryHelpProvided;
		public event OneOrderModifiedHandler OnOrderFulfilled;
		public event OneOrderEntryModifiedHandler OnOrderEntryFulfilled;
		public event OneOrderModifiedHandler OnOrderCompleted;
		public event OneOrderModifiedHandler OnOrderClaimed;
		public event OneOrderModifiedHandler OnOrderSkipped;
		public event DefaultHandler OnOrdersModified;

		public static event OneOrderEntryModifiedGlobalHandler OnOrderEntryHelpRequestedGlobal;
		public static event OneOrderEntryModifiedGlobalHandler OnOrderEntryFulfilledGlobal;
		public static event OneOrderModifiedGlobalHandler OnOrderCompletedGlobal;

		/// <summary>
		/// Each _Raise method calls the subclass hook first, then the event.
		/// </summary>
		private void _RaiseOrderUnlocked(Order order)
		{
			OrderUnlocked(order);
			OnOrderUnlocked?.Invoke(order);
		}

		private void _RaiseOrderFilled(Order order)
		{
			OrderFilled(order);
			OnOrderFilled?.Invoke(order);
		}

		private void _RaiseOrderReadied(Order order)
		{
			OrderReadied(order);
			OnOrderReadied?.Invoke(order);
		}

		private void _RaiseOrderCancelling(Order order)
		{
			OrderCancelling(order);
			OnOrderCancelling?.Invoke(order);
		}

		private void _RaiseOrderCancelled(Order order)
		{
			OrderCancelled(order);
			OnOrderCancelled?.Invoke(order);
		}

		/// <summary>
		/// Hooks receive the concrete Order and events the IOrder view of the same object.
		/// </summary>
		private void _RaiseOrderEntryHelpRequested(OrderEntry entry)
		{
			OrderEntryHelpRequested(entry.InternalOrder, entry);
			OnOrderEntryHelpRequested?.Invoke(entry.Order, entry);
			OnOrderEntryHelpRequestedGlobal?.Invoke(this, entry.Order, entry);
		}

		private void _RaiseOrderEntryHelpProvided(OrderEntry entry)
		{
			OrderEntryHelpProvided(entry.InternalOrder, entry);
			OnOrderEntryHelpProvided?.Invoke(entry.Order, entry);
		}

		private void _RaiseOrderFulfilled(Order order)
		{
			OrderFulfilled(order);
			OnOrderFulfilled?.Invoke(order);
		}

		/// <summary>
		/// Must run after the order's state has been recomputed: if this entry made the whole order
		/// Fulfilled, the order-fulfilled hook and event fire too.
		/// </summary>
		private void _RaiseOrderEntryFulfilled(OrderEntry entry)
		{
			OrderEntryFulfilled(entry.InternalOrder, entry);
			OnOrderEntryFulfilled?.Invoke(entry.Order, entry);
			OnOrderEntryFulfilledGlobal?.Invoke(this, entry.Order, entry);

			if (entry.InternalOrder.State == EOrderState.Fulfilled)
			{
				_RaiseOrderFulfilled(entry.InternalOrder);
			}
		}

		/// <summary>
		/// Completion also plays the completion sound.
		/// </summary>
		private void _RaiseOrderCompleted(Order order)
		{
			OrderCompleted(order);
			OnOrderCompleted?.Invoke(order);
			OnOrderCompletedGlobal?.Invoke(this, order);

			PlaySound(AudioManager.SoundSituation.orderCompleted);
		}

		private void _RaiseOrderClaimed(Order order)
		{
			OrderClaimed(order);
			OnOrderClaimed?.Invoke(order);
		}

		private void _RaiseOrderSkipped(Order order)
		{
			OrderSkipped(order);
			OnOrderSkipped?.Invoke(order);
		}

		private void _RaisedTimerReducedByPercent(Order order, int percentage)
		{
			order.ReducedOrderTimer(percentage);
		}

		/// <summary>
		/// Rewards are deposited with the given seed, and tracking is recorded only from the
		/// success callback. State changes in the caller do not depend on these results.
		/// </summary>
		private void _ClaimOrderRewards(Order order, int seed)
		{
			var rewards = order.Rewards;
			Inventory.Deposit(new OperationContext(rewards, OperationContext.EReason.Order, OperationContext.EInteraction.OnlyIfError,
				seed, false, null, true, null, false, "", GameObject, null, null, true, null, null, null,
				delegate (OperationResult result)
				{
					if (result.IsSuccess) _TRACK_OrderClaimed(order, result);
				},
				null));

			// Boost rewards are a separate deposit with reason Boost and seed 0, made only when
			// some reward token has a positive boost.
			var boostRewards = order.BoostRewards;
			if (boostRewards.Any())
			{
				Inventory.Deposit(new OperationContext(boostRewards, OperationContext.EReason.Boost, OperationContext.EInteraction.OnlyIfError,
					0, false, null, false, null, false, "", GameObject, null, null, true, null, null, null, null, null));
			}
		}

		/// <summary>
		/// Charges the slot's unlock price; only after a successful withdrawal does the order
		/// become Vacant, and the next tick then fills it.
		/// </summary>
		private async Task<RequestResponse> _UnlockOrder(int orderIndex)
		{
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!order.CanUnlock()) return RespondError(new GameError());
			if (Inventory is null) return RespondError(new GameError());

			var costTable = new BaseTokenTable(order.UnlockPrice);
			var opContext = new OperationContext(costTable, OperationContext.EReason.Order, OperationContext.EInteraction.OnlyIfError,
				0, false, null, false, null, true, "", GameObject, null, null, true, null, null, null, null, null);
			var opResult = await Inventory.WithdrawAsync(opContext);
			if (!opResult.IsSuccess) return RespondError();

			order.Unlock();
			_RaiseOrderUnlocked(order);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// Called from the tick; with the default OrderDelayToFulfill of 0, CreateEndTime yields
		/// null and the order gets no timer.
		/// </summary>
		private RequestResponse _ReadyOrder(int orderIndex)
		{
			var order = _orders[orderIndex];
			if (!order.CanBeReadied) return RespondError(new GameError());

			order.Ready(Order.CreateEndTime(OrderDelayToFulfill));
			_RaiseOrderReadied(order);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// forced skips the CanCancel check and is used by the expiry path. Cancelling clears the
		/// order to Vacant with the cancel delay as cooldown.
		/// </summary>
		private RequestResponse _CancelOrder(int orderIndex, bool addTime, bool forced = false)
		{
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!forced && !order.CanCancel()) return RespondError(new GameError());

			// Tracking runs before Cancel because Clear nulls the recipe and rewards the event
			// reports.
			_TRACK_OrderCancelled(order);
			_RaiseOrderCancelling(order);
			order.Cancel(order.CreateEndTime(OrderDelayAfterCancellation, addTime));
			_RaiseOrderCancelled(order);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		private RequestResponse _RequestHelpForOrderEntry(int orderIndex, int entryIndex)
		{
			if (IsAtomicOrder) return RespondError(new GameError());
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!order.InternalEntries.TryGet(entryIndex, out OrderEntry entry)) return RespondError(new GameError());
			if (!entry.CanRequestHelp()) return RespondError(new GameError());

			entry.RequestHelp();
			_RaiseOrderEntryHelpRequested(entry);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// Completes at once with false; passed to the withdrawal context below.
		/// </summary>
		private Task<Boolean> _ProvideHelpForOrderEntryAsync(OrderEntry entry)
		{
			return Task.FromResult(false);
		}

		/// <summary>
		/// Modular orders only: pays the entry's own token and amount, then marks its help state
		/// Provided.
		/// </summary>
		private async Task<RequestResponse> _ProvideHelpForOrderEntry(int orderIndex, int entryIndex)
		{
			if (IsAtomicOrder) return RespondError(new GameError());
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!order.InternalEntries.TryGet(entryIndex, out OrderEntry entry)) return RespondError(new GameError());
			if (!entry.CanProvideHelp()) return RespondError(new GameError());
			if (Inventory is null) return RespondError(new GameError());

			// OrderEntry is itself an ITokenTableEntry, so the entry alone forms a one-line cost
			// table.
			var costTable = new BaseTokenTable(entry);
			var opContext = new OperationContext(costTable, OperationContext.EReason.OrderHelp, OperationContext.EInteraction.OnlyIfError,
				0, false, null, false, null, true, "", GameObject, null, null, true, null, null, null, null,
				() => _ProvideHelpForOrderEntryAsync(entry));
			var opResult = await Inventory.WithdrawAsync(opContext);
			if (!opResult.IsSuccess) return RespondError();

			entry.ProvideHelp();
			_RaiseOrderEntryHelpProvided(entry);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// Atomic orders only: withdraws the whole recipe, marks every entry and the order
		/// Fulfilled, then tries auto-complete with the same seed.
		/// </summary>
		private async Task<RequestResponse> _FulfillOrder(int orderIndex, int seed)
		{
			if (!IsAtomicOrder) return RespondError(new GameError());
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!order.CanFulfill()) return RespondError(new GameError());
			if (Inventory is null) return RespondError(new GameError());

			ITokenTable costTable = (IsAtomicOrder) ? order.Recipe : order.CollectFulfillableEntries();
			var opContext = new OperationContext(costTable, OperationContext.EReason.Order, OperationContext.EInteraction.OnlyIfError,
				0, false, null, false, null, true, "", GameObject, null, null, true, null, null, null, null, null);
			var opResult = await Inventory.WithdrawAsync(opContext);
			if (!opResult.IsSuccess) return RespondError();

			order.Fulfill(true);
			_RaiseOrderFulfilled(order);
			_CheckForAutoComplete(order, seed);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// Modular orders only: withdraws one entry and marks it Fulfilled; its rewards are
		/// deposited right away, apart from the order's own rewards.
		/// </summary>
		private async Task<RequestResponse> _FulfillOrderEntry(int orderIndex, int entryIndex, int seed)
		{
			if (IsAtomicOrder) return RespondError(new GameError());
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!order.InternalEntries.TryGet(entryIndex, out OrderEntry entry)) return RespondError(new GameError());
			if (!entry.CanFulfill()) return RespondError(new GameError());
			if (Inventory is null) return RespondError(new GameError());

			var costTable = new BaseTokenTable(entry);
			var opContext = new OperationContext(costTable, OperationContext.EReason.Order, OperationContext.EInteraction.OnlyIfError,
				0, false, null, false, null, true, "", GameObject, null, null, true, null, null, null, null, null);
			var opResult = await Inventory.WithdrawAsync(opContext);
			if (!opResult.IsSuccess) return RespondError();

			// Forced, because CanFulfill has already been checked; UpdateFulfillability then sets
			// the order Fulfilled when no entry is left.
			entry.Fulfill(true);
			entry.InternalOrder.UpdateFulfillability();

			var rewards = entry.Rewards;
			Inventory.Deposit(new OperationContext(rewards, OperationContext.EReason.Order, OperationContext.EInteraction.OnlyIfError,
				seed, false, null, false, null, false, "", GameObject, null, null, true, null, null, null, null, null));

			_RaiseOrderEntryFulfilled(entry);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// Completion here uses addTime false, so the completion delay starts now, and may chain
		/// straight into a claim.
		/// </summary>
		private void _CheckForAutoComplete(Order order, int seed)
		{
			if (AutoCompleteOrder && CanComplete(order))
			{
				order.Complete(order.CreateEndTime(OrderDelayAfterCompletion, false));
				_RaiseOrderCompleted(order);
				_CheckForAutoClaim(order, seed);
			}
		}

		/// <summary>
		/// Used by the player and by the tick; returns a message error when the order is not
		/// Fulfilled.
		/// </summary>
		private RequestResponse _CompleteOrder(int orderIndex, int seed, bool addTime)
		{
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!order.CanComplete()) return RespondError("Can't complete.");
			if (Inventory is null) return RespondError(new GameError());
			// With auto-claim on, completion is refused when the rewards would not fit. With a
			// zero CompleteDelay there is no cooldown, so the claim follows at once; otherwise the
			// tick's auto-claim branch claims once the delay ends.
			if (AutoClaimOrder && !Inventory.CanDeposit(order.Rewards)) return RespondError("Can't auto-claim.");

			order.Complete(order.CreateEndTime(OrderDelayAfterCompletion, addTime));
			_RaiseOrderCompleted(order);
			_CheckForAutoClaim(order, seed);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// Deposits the rewards, then Claim clears the order to Vacant with the claim delay and the
		/// slot is refilled at once.
		/// </summary>
		private void _CheckForAutoClaim(Order order, int seed)
		{
			if (AutoClaimOrder && CanClaim(order))
			{
				_ClaimOrderRewards(order, seed);
				order.Claim(order.CreateEndTime(OrderDelayAfterClaim, false));
				_RaiseOrderClaimed(order);
				_CheckForQuickRefill(order);
			}
		}

		/// <summary>
		/// Refuses when the rewards cannot be deposited, so a claim never clears an order whose
		/// rewards were not accepted.
		/// </summary>
		private RequestResponse _ClaimOrder(int orderIndex, int seed, bool addTime)
		{
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!order.CanClaim()) return RespondError("Can't claim.");
			if (Inventory is null) return RespondError(new GameError());
			if (!Inventory.CanDeposit(order.Rewards)) return RespondError("Can't deposit.");

			_ClaimOrderRewards(order, seed);
			order.Claim(order.CreateEndTime(OrderDelayAfterClaim, addTime));
			_RaiseOrderClaimed(order);
			_CheckForQuickRefill(order);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// After a claim the order is Vacant, so this refills it now instead of waiting for the
		/// next tick.
		/// </summary>
		private void _CheckForQuickRefill(Order order)
		{
			if (order.MustBeFilled)
			{
				_RefillOrder(order);
			}
		}

		/// <summary>
		/// The price comes from GetOrderSkipCost, i.e. the time left; after payment the timer ends
		/// now and the next tick moves the order on.
		/// </summary>
		private async Task<RequestResponse> _SkipOrder(int orderIndex)
		{
			if (!_orders.TryGet(orderIndex, out Order order)) return RespondError(new GameError());
			if (!order.CanSkip()) return RespondError("Can't skip.");
			if (Inventory is null) return RespondError(new GameError());

			ITokenTable costTable = GetOrderSkipCost(order);
			if (costTable is null) return RespondError(new GameError());

			var opContext = new OperationContext(costTable, OperationContext.EReason.Order, OperationContext.EInteraction.OnlyIfError,
				0, false, null, false, null, true, "", GameObject, new SkipOrderReason() { owner = this, order = order }, null, true,
				OperationContext.TRACK_ORDER_SKIPTIMER, null, null, null, null);
			var opResult = await Inventory.WithdrawAsync(opContext);
			if (!opResult.IsSuccess) return RespondError();

			// Ending the timer now is enough: CanBeReadied and CanBeClaimed only wait for
			// IsOnCooldown to turn false.
			order.EndTime = ServerTime.Now;
			_RaiseOrderSkipped(order);
			RaiseOrdersModified();

			return new RequestResponse();
		}

		/// <summary>
		/// Unknown indexes are ignored; the order applies the new end time only when it is on
		/// cooldown and either cancelled or Waiting.
		/// </summary>
		public void ReduceTimerByPercent(int orderIndex, int percentage, int maxTimeSkip = 0)
		{
			if (!_orders.TryGet(orderIndex, out Order order)) return;
			order.ReducedOrderTimer(percentage, maxTimeSkip);
		}

		#endregion

		#region Protected API

		private GameObject HighlightsObject => GetHook(ORDER_HIGHLIGHTS_PATH, false, false);

		/// <summary>
		/// Rebuilt by _InitProgression whenever the player's level differs from the cached one.
		/// </summary>
		protected OrderProgression Progression => _GetProgression();

		protected IEnumerable<Order> InternalOrders => _orders;

		protected float Difficulty => InternalOrders.Sum(o => o.Difficulty);

		protected virtual TimeSpan TimeToEndOfDelivery => TimeSpan.Zero;

		/// <summary>
		/// Subclasses returning false keep _TLE_CheckOrders from clearing orders or swapping event
		/// rewards.
		/// </summary>
		protected virtual bool _checkTleStateChange => true;

		/// <summary>
		/// Order matters: highlights first, then listeners, then the bubble, which may play the
		/// fulfillable sound.
		/// </summary>
		protected void RaiseOrdersModified()
		{
			_UpdateFulfillabilityHighlights();
			OnOrdersModified.SafeInvoke();
			_RefreshBubble();
		}

		/// <summary>
		/// Order.CanX and OrderEntry.CanX route through these virtuals, so subclasses can add
		/// conditions on top of the plain state checks.
		/// </summary>
		protected virtual bool CanUnlock(Order order)
		{
			return order.CanBeUnlocked;
		}

		protected virtual bool CanCancel(Order order)
		{
			return order.CanBeCancelled;
		}

		protected virtual bool CanRequestHelp(Order order, OrderEntry entry)
		{
			return entry.CanBeHelped;
		}

		protected virtual bool CanProvideHelp(Order order, OrderEntry entry)
		{
			return entry.CanHelp;
		}

		protected virtual bool CanFulfill(Order order)
		{
			return order.CanBeFulfilled;
		}

		protected virtual bool CanFulfill(Order order, OrderEntry entry)
		{
			return entry.CanBeFulfilled;
		}

		protected virtual bool CanComplete(Order order)
		{
			return order.CanBeCompleted;
		}

		protected virtual bool CanClaim(Order order)
		{
			return order.CanBeClaimed;
		}

		protected virtual bool CanSkip(Order order)
		{
			return order.CanBeSkipped;
		}

		/// <summary>
		/// Returns the existing order for a known index and appends one only at index NumOrders;
		/// any other index yields null.
		/// </summary>
		private Order _CreateOrder(int index)
		{
			if (!_orders.TryGet(index, out Order order) && index == NumOrders)
				_orders.Add(order = new Order(this, index));
			return order;
		}

		/// <summary>
		/// Only Vacant orders are refilled. Each refill draws a fresh seed and takes the current
		/// player level.
		/// </summary>
		private void _RefillOrder(Order order)
		{
			if (order == null) return;
			if (!order.MustBeFilled) return;

			int seed = _rng.Next();
			int level = CurrentLevel;

			order.Init(seed, level, !_isTutorialDone);
			FillOrder(order);
			// Set after FillOrder, so FillOrder still sees the Tutorial flag on the very first
			// order.
			_isTutorialDone = true;

			_TLE_CheckRewards(order);

			_RaiseOrderFilled(order);
			RaiseOrdersModified();

			// A filled order that is Waiting and off cooldown is readied at once; after a cancel
			// its cooldown is still running, so it waits for the tick.
			if (order.CanBeReadied)
			{
				order.Ready(Order.CreateEndTime(OrderDelayToFulfill));
				_RaiseOrderReadied(order);
				RaiseOrdersModified();
			}
		}

		/// <summary>
		/// Refills only orders with Seed -1, i.e. never initialised since creation or the last
		/// Clear.
		/// </summary>
		protected void RefillOrder(Order order)
		{
			if (order.Seed == -1) _RefillOrder(order);
		}

		protected virtual void OrderUnlocked(Order order) { }
		protected virtual void OrderFilled(Order order) { }
		protected virtual void OrderReadied(Order order) { }
		protected virtual void OrderCancelling(Order order) { }
		protected virtual void OrderCancelled(Order order) { }
		protected virtual void OrderEntryHelpRequested(Order order, OrderEntry entry) { }
		protected virtual void OrderEntryHelpProvided(Order order, OrderEntry entry) { }
		protected virtual void OrderFulfilled(Order order) { }
		protected virtual void OrderEntryFulfilled(Order order, OrderEntry entry) { }
		protected virtual void OrderCompleted(Order order) { }
		protected virtual void OrderClaimed(Order order) { }
		protected virtual void OrderSkipped(Order order) { }

		/// <summary>
		/// Keeps tokens tied to no event, plus those of the active event's type while an event is
		/// in progress, then only producible ones and, optionally, findable or unlocked ones. The
		/// Where chain runs lazily when enumerated.
		/// </summary>
		private IEnumerable<Token> _FurtherFilterTokens(IEnumerable<Token> tokens, Boolean onlyFindable, Boolean onlyUnlocked)
		{
			var evMgr = EventManagerComponent.SafeLoader.GetInst(this);
			if (evMgr?.ActiveEvent == null || !evMgr.ActiveEvent.IsInProgress)
			{
				tokens = tokens.Where(t => t.EventType == EEventType.UNKNOWN);
			}
			else
			{
				tokens = tokens.Where(t => t.EventType == EEventType.UNKNOWN || t.EventType == evMgr.Type);
			}
			tokens = tokens.Where(t => t.CanBeProduced(World));
			if (onlyFindable) { tokens = tokens.Where(t => t.CanBeFoundInGame(World)); }
			if (onlyUnlocked) { tokens = tokens.Where(t => t.IsUnlocked(World)); }

			return tokens;
		}

		/// <summary>
		/// An empty or null result is replaced by the progression's fallback token, or by nothing
		/// when that token is null.
		/// </summary>
		private IEnumerable<Token> _CheckFallbackToken(IEnumerable<Token> tokens)
		{
			if (tokens == null || !tokens.Any())
			{
				return Progression.FallbackToken.YieldIfNonNull();
			}

			return tokens ?? Enumerable.Empty<Token>();
		}

		/// <summary>
		/// Without a character filter string only the fallback token is returned.
		/// </summary>
		protected IEnumerable<Token> SelectTokensFor(Order order, Character character, Boolean onlyFindable = false, Boolean onlyUnlocked = false)
		{
			if (character != null && !String.IsNullOrWhiteSpace(character.OrderTokenFilter))
			{
				IEnumerable<Token.EFilterType> filters = Token.ParseFilterTypes(character.OrderTokenFilter);
				IEnumerable<Token> tokens = GetFilteredTokens(order.Level, filters);
				tokens = _FurtherFilterTokens(tokens, onlyFindable, onlyUnlocked);
				tokens = _CheckFallbackToken(tokens);
				return tokens;
			}
			else
			{
				return _CheckFallbackToken(null);
			}
		}

		/// <summary>
		/// A successful PickFilteredTokens keeps its tokens even when none pass the filters, so the
		/// fallback token is used; otherwise the level's default filter applies.
		/// </summary>
		protected IEnumerable<Token> SelectTokens(Order order, Boolean onlyFindable = false, Boolean onlyUnlocked = false)
		{
			var rng = new System.Random(order.Seed);

			IEnumerable<Token.EFilterType> tokenFilter;
			IEnumerable<Token> tokens;
			if (PickFilteredTokens(order.Level, order.Seed, out tokenFilter, out tokens))
			{
				// NOTE: we let it go, even if no tokens remain
			}
			else
			{
				// Default to regular token selection
				tokens = GetFilteredTokens(order.Level);
			}

			tokens = _FurtherFilterTokens(tokens, onlyFindable, onlyUnlocked);
			tokens = _CheckFallbackToken(tokens);

			return tokens;
		}

		/// <summary>
		/// NOTE: This function is a copy of SelectTokens with extra character picking
		/// The initial SelectToken function is keeped this way for backward compatibility, as some mechanisms in overridden functions could collides with updated code
		/// IF YOU ADD ANY CHANGES/IMPROVEMENT/FEATURES, PLEASE MAKE SURE IT IS UPDATED ACCORDINGLY IN BOTH FUNCTIONS !
		/// </summary>
		protected IEnumerable<Token> SelectTokens(Order order, out Character character, Boolean onlyFindable = false, Boolean onlyUnlocked = false)
		{
			var rng = new System.Random(order.Seed);

			IEnumerable<Token.EFilterType> tokenFilter;
			IEnumerable<Token> tokens;
			List<Character> characters;
			if (PickFilteredTokens(order.Level, order.Seed, out tokenFilter, out tokens))
			{
				// NOTE: we let it go, even if no tokens remain

				characters = Character.GetFiltered(tokenFilter, order.Level).ToList();
			}
			else
			{
				// Default to regular token selection
				tokens = GetFilteredTokens(order.Level);
				characters = Character.GetUnfiltered(order.Level).ToList();
			}

			tokens = _FurtherFilterTokens(tokens, onlyFindable, onlyUnlocked);
			tokens = _CheckFallbackToken(tokens);

			// The random generator is seeded with the order's seed, so the same order always picks
			// the same character, e.g. three candidates give the same rng.Next(3) every time.
			character = characters.Count == 0 ? null : characters[rng.Next(characters.Count)];
			return tokens;
		}

		/// <summary>
		/// A tutorial character needs a positive amount, currency and XP and a token.
		/// </summary>
		protected bool IsValidTutoCharacter(Character character)
		{
			return character.OrderTutoAmount > 0 && character.OrderTutoSC > 0 && character.OrderTutoXP > 0 && character.OrderTutoToken != null;
		}

		/// <summary>
		/// Maps ratio onto the range between minMult and maxMult, e.g. ratio 0.5 with 0.8 and 1.2
		/// gives a factor of 1.0.
		/// </summary>
		private void _ModifyReward(double ratio, float minMult, float maxMult, ref int value)
		{
			var mult = maxMult - minMult;
			var factor = ratio * mult + minMult;
			value = value.Multiply(factor);
		}

		/// <summary>
		/// quantity = ceil((max-min)*ratio) + min, e.g. min 1, max 5, ratio 0.3 gives ceil(1.2)+1 =
		/// 3. When min is not below max, max is used; the ratio is not clamped here, and a result
		/// of zero or less adds nothing.
		/// </summary>
		private void _AddRewardBasedOnDifficulty(BaseTokenTable rewards, float difficultyRatio, Token token, int minQty, int maxQty)
		{
			int quantity = maxQty;

			if (minQty < maxQty)
			{
				quantity = (int)Math.Ceiling((maxQty - minQty) * difficultyRatio) + minQty;
			}

			if (quantity > 0)
			{
				rewards.FastAdd(token, quantity);
			}
		}

		protected void ModifyBaseRewardsSeparately(OrderProgression prog, Random rng, ref int currency, ref int xp)
		{
			_ModifyReward(rng.NextDouble(), prog.SCMinMultiplier, prog.SCMaxMultiplier, ref currency);
			_ModifyReward(rng.NextDouble(), prog.XPMinMultiplier, prog.XPMaxMultiplier, ref xp);
		}

		/// <summary>
		/// E.g. ratio 0.25 puts currency a quarter of the way up its range and XP three quarters
		/// up.
		/// </summary>
		protected void ModifyBaseRewards(OrderProgression prog, Random rng, ref int currency, ref int xp)
		{
			// Using the same ratio for both currency and xp to force rewards sorter to choose if this reward is worth it
			double ratio = rng.NextDouble();
			_ModifyReward(ratio, prog.SCMinMultiplier, prog.SCMaxMultiplier, ref currency);
			_ModifyReward(1 - ratio, prog.XPMinMultiplier, prog.XPMaxMultiplier, ref xp);
		}

		/// <summary>
		/// Adds a random tool loot when the progression allows it, then key, BPC and blueprint
		/// rewards scaled by the recipe's difficulty ratio; extra rewards come as (token, min, max)
		/// tuples.
		/// </summary>
		protected void AddExtraRewards(OrderProgression prog, Random rng, ITokenTable recipe, BaseTokenTable rewards)
		{
			if (prog.GiveToolReward && Inventory.RandomLoot(rng, out var token, out var qty))
			{
				rewards.FastAdd(token, qty);
			}

			var difficultyRatio = _GetDifficultyRatio(prog, recipe);

			_AddRewardBasedOnDifficulty(rewards, difficultyRatio, Token.KeyToken, prog.KeyRewardMinQty, prog.KeyRewardMaxQty);
			_AddRewardBasedOnDifficulty(rewards, difficultyRatio, Token.BPCToken, prog.BPCRewardMinQty, prog.BPCRewardMaxQty);
			_AddRewardBasedOnDifficulty(rewards, difficultyRatio, Token.BlueprintToken, prog.BlueprintRewardMinQty, prog.BlueprintRewardMaxQty);

			// Extra has custom difficulty mapping
			prog.GetExtraRewards()
				.ForEach(r => _AddRewardBasedOnDifficulty(rewards, difficultyRatio, r.Item1, r.Item2, r.Item3));
		}

		/// <summary>
		/// Returns 1 when the limits are equal or inverted; otherwise e.g. limits 10 and 30 with a
		/// recipe difficulty of 20 give 0.5.
		/// </summary>
		private float _GetDifficultyRatio(OrderProgression prog, ITokenTable recipe)
		{
			GetDifficultyLimits(prog, out float minDifficulty, out float maxDifficulty);
			if (minDifficulty >= maxDifficulty) return 1f;

			float difficulty = recipe.Sum(e => e.Token.CalcOrderDifficulty(e.Amount));
			return (difficulty - minDifficulty) / (maxDifficulty - minDifficulty);
		}

		protected virtual void GetDifficultyLimits(OrderProgression prog, out float minDifficulty, out float maxDifficulty)
		{
			minDifficulty = prog.MinDifficulty;
			maxDifficulty = prog.MaxDifficulty;
		}

		/// <summary>
		/// Returns NaN unless the order is a concrete Order whose level uses an
		/// AtomicOrderProgression.
		/// </summary>
		protected float GetDifficultyRatio(IOrder order)
		{
			if (order is Order internalOrder && GetProgression(internalOrder.Level) is AtomicOrderProgression)
			{
				return _GetDifficultyRatio(GetProgression(internalOrder.Level), order.Recipe);
			}

			return float.NaN;
		}

		/// <summary>
		/// Null when no table id is set, the table is invalid or the index lies past its last
		/// entry; the Order constructor then leaves the slot unlocked.
		/// </summary>
		private ITokenTableEntry _GetOrderUnlockPrice(Order order)
		{
			if (_orderUnlockPrices == null && UnlockPriceTableID != null)
			{
				_orderUnlockPrices = new TokenTable(UnlockPriceTableID);
			}

			if (_orderUnlockPrices != null && _orderUnlockPrices.IsValid && order.Index < _orderUnlockPrices.Count)
			{
				return _orderUnlockPrices[order.Index];
			}

			return null;
		}

		/// <summary>
		/// Remaining time is clamped at zero before pricing; orders that are not a concrete Order
		/// give null, which _SkipOrder rejects.
		/// </summary>
		public ITokenTable GetOrderSkipCost(IOrder order_)
		{
			if (order_ is Order order)
			{
				var rem = order.EndTime > ServerTime.Now ? (order.EndTime - ServerTime.Now) : TimeSpan.Zero;
				return Parameters.SkipCost.GetLinearCost(rem, CreateContextualValue());
			}

			return null;
		}

		protected Order GetInternalOrder(int orderIndex)
		{
			if (0 <= orderIndex && orderIndex < NumOrders)
			{
				return _orders[orderIndex];
			}
			return null;
		}

		#region IOrders Region

		public PrimaryProgression CurrentLevelData => Player.Progression;

		public int CurrentLevel => Player.Level;

		public int NumOrders => _orders.Count;

		public OrderParameters Parameters => global::Game.Data.Economy.Orders.Parameters;

		public IEnumerable<IOrder> Orders => _orders;

		public IOrder GetOrder(int orderIndex) => GetInternalOrder(orderIndex);

		/// <summary>
		/// With auto-claim on this is always empty, since claims happen without the player.
		/// </summary>
		public IEnumerable<IOrder> GetClaimableRewards()
		{
			if (!AutoClaimOrder)
				return _orders.Where(o => o.CanBeClaimed);
			else
				return Enumerable.Empty<IOrder>();
		}

		private Boolean _IsTokenInEntriesRewards(Token token)
			=> !IsAtomicOrder && _orders.Where(o => o.InternalEntries != null).SelectMany(o => o.InternalEntries).SelectMany(e => e.Rewards).Select(r => r.Token)
			.Count(t => t == token) > 0;

		public Boolean IsTokenInRewards(Token token, Boolean includeSubRewards = true)
			=> _orders.Where(o => o.Rewards != null).SelectMany(o => o.Rewards).Select(r => r.Token)
			.Count(t => t == token) > 0 ||
			(includeSubRewards && _IsTokenInEntriesRewards(token));

		#endregion

		#region Interactions

		/// <summary>
		/// A null order or entry becomes index -1, which the handlers reject. Async actions go
		/// through TryRun with the callback; cancel, help requests, complete and claim run at once
		/// and drop the response.
		/// </summary>
		public void UnlockOrder(IOrder order, Action callback = null) => TryRun
		(
			() => _UnlockOrder(order?.Index ?? -1),
			callback
		);

		public void CancelOrder(IOrder order) => _CancelOrder
		(
			order?.Index ?? -1, false
		);

		public void RequestHelpForOrderEntry(IOrderEntry entry) => _RequestHelpForOrderEntry
		(
			entry?.Order.Index ?? -1, entry?.Index ?? -1
		);

		public void ProvideHelpForOrderEntry(IOrderEntry entry, Action callback = null) => TryRun
		(
			() => _ProvideHelpForOrderEntry(entry?.Order.Index ?? -1, entry?.Index ?? -1),
			callback
		);

		public void FulfillOrder(IOrder order, Action callback = null) => TryRun
		(
			() => _FulfillOrder(order?.Index ?? -1, _rng.Next()),
			callback
		);

		public void FulfillOrderEntry(IOrderEntry entry, Action callback = null) => TryRun
		(
			() => _FulfillOrderEntry(entry?.Order.Index ?? -1, entry?.Index ?? -1, _rng.Next()),
			callback
		);

		public void CompleteOrder(IOrder order) => _CompleteOrder
		(
			order?.Index ?? -1, _rng.Next(), false
		);

		public void ClaimOrder(IOrder order) => _ClaimOrder
		(
			order?.Index ?? -1, _rng.Next(), false
		);

		/// <summary>
		/// The callback is passed on, as for the other asynchronous order actions.
		/// </summary>
		public void SkipOrder(IOrder order, Action callback = null) => TryRun
		(
			() => _SkipOrder(order?.Index ?? -1), callback
		);

		#endregion

		#endregion

		#region Reactes To Managers/Other Components (Game State Machine)

		/*
		 * Internal:
		 * Starts on game start
		 * - Query registered event manager first
		 * Stops on game stop
		 * - Clear subscriptions
		 * 
		 * External:
		 * OnStateChanged: if started runs normally else wait
		 */
		private void _TLE_CheckOrders(EventManagerComponent evMgr)
		{
			// First step of event reconciliation, called on client load and on each event-manager
			// state change.
			if (!_checkTleStateChange) return;

			var ev = evMgr.ActiveEvent;
			if (ev != null && ev.IsInProgress)
			{
				foreach (var o in _orders.Where(o => o.IsFilled && o.EventID != ev.UniqueID))
				{
					// Counts recipe lines tied to a different event; any such line clears the
					// order, which the tick then refills, otherwise the old event rewards are
					// swapped for the current event's.
					var count = o.Recipe.Count(e => (e.Token.EventType != EEventType.UNKNOWN) && (e.Token.EventType != ev.Type));
					if (count > 0)
					{
						o.Clear();
					}
					else
					{
						_TLE_RemoveRewards(o);
						_TLE_AddRewards(o, ev);
					}
				}
			}
			else
			{
				// With no event running, filled orders needing any event token are cleared.
				foreach (var o in _orders.Where(o => o.IsFilled))
				{
					if (o.Recipe.Count(e => e.Token.EventType != EEventType.UNKNOWN) > 0)
					{
						o.Clear();
					}
				}

				// Clear already nulls EventID and empties the order, so this loop only strips
				// event rewards from the orders that remain.
				foreach (var o in _orders.Where(o => o.IsFilled && o.EventID != null))
				{
					_TLE_RemoveRewards(o);
				}
			}
		}

		/// <summary>
		/// Called on each refill so new orders get the active event's injected loot.
		/// </summary>
		private void _TLE_CheckRewards(Order order)
		{
			var ev = World.GetEventMgr()?.ActiveEvent;
			if (ev?.InjectedLoot != null)
			{
				_TLE_AddRewards(order, ev);
			}
		}

		/// <summary>
		/// Runs at most once per event per order, keyed by EventID, and only for filled orders that
		/// allow event rewards. The pick is seeded with the order's seed, so it repeats for the
		/// same order.
		/// </summary>
		private void _TLE_AddRewards(Order order, EventComponent ev)
		{
			if (order.EventID != ev.UniqueID && order.IsFilled && order.AllowEventRewards)
			{
				var re = ev.InjectedLoot?.PickTokenEntry(Data, new Random(order.Seed));
				if (re != null)
				{
					var rewards = new BaseTokenTable();
					order.Rewards.ForEach(e => rewards.FastAdd(e.Token, e.Amount));
					rewards.FastAdd(re.Token, re.Amount);
					order.Rewards = rewards;
				}
				// EventID is set even when nothing was picked, so the order is not tried again for
				// this event.
				order.EventID = ev.UniqueID;
			}
		}

		/// <summary>
		/// Keeps only reward tokens tied to no event and clears EventID, so a later event can add
		/// its own.
		/// </summary>
		private void _TLE_RemoveRewards(Order order)
		{
			if (order.EventID != null)
			{
				if (order.Rewards != null)
				{
					var rewards = new BaseTokenTable();
					order.Rewards.Where(e => e.Token.EventType == EEventType.UNKNOWN)
								 .ForEach(e => rewards.FastAdd(e.Token, e.Amount));
					order.Rewards = rewards;
				}
				order.EventID = null;
			}
		}

		/// <summary>
		/// Advancement tokens are ignored. A decrease sets FulfillableDirty and an increase sets
		/// UnfulfillableDirty; an unchanged quantity does nothing.
		/// </summary>
		private void Inventory_OnTokenChanged(Token token, int oldQuantity, int newQuantity, OperationContext.EReason reason)
		{
			if (token.Type != Token.EType.Advancement)
			{
				if (oldQuantity > newQuantity)
				{
					_updateState |= EUpdateState.FulfillableDirty;
					_UpdateFulfillability();
				}
				else
				if (oldQuantity < newQuantity)
				{
					_updateState |= EUpdateState.UnfulfillableDirty;
					_UpdateFulfillability();
				}
			}
		}

		private void EvMgr_OnStateChanged(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState) => _TLE_CheckOrders(mgr);

		#endregion

		#region Reactes To Game Events

		protected override void DoInteraction()
		{
			if (IsOperational)
			{
				RaiseOpenMenu();
			}
			else
			{
				base.DoInteraction();
			}
		}

		/// <summary>
		/// Visitors only get the visuals; the owner also gets inventory hooks, the update loop and
		/// event-manager reconciliation.
		/// </summary>
		public override void OnPostStart()
		{
			base.OnPostStart();

			if (!VisitedPlayer)
			{
				_Init();
				_InitVisual();
				_PlanUpdate();

				EventManagerComponent.SafeLoader.OnClientLoad(this,
					delegate (EventManagerComponent evMgr)
					{
						evMgr.OnStateChanged += EvMgr_OnStateChanged;
						_TLE_CheckOrders(evMgr);
					}
				);
			}
			else
			{
				_InitVisual();
			}
		}

		/// <summary>
		/// The update is cancelled before teardown so no tick runs on disposed orders.
		/// </summary>
		public override void OnStop()
		{
			_CancelUpdate();
			_Terminate();
			base.OnStop();
		}

		/// <summary>
		/// Reads the table once, then refetches the progression only when the player's level
		/// changes, e.g. from 5 to 6.
		/// </summary>
		private void _InitProgression()
		{
			var level = CurrentLevelData;
			if (level.Level != _progressionLevel)
			{
				if (_progressionLevel == -1)
				{
					_progressionTable = ProgressionTable;
				}
				_progressionLevel = level.Level;
				_progression = _progressionTable.Get(level.Level);
			}
		}

		private OrderProgression _GetProgression()
		{
			_InitProgression();
			return _progression;
		}

		protected OrderProgression GetProgression(int level)
		{
			_InitProgression();
			return level == _progressionLevel ? _progression : _progressionTable.Get(level);
		}

		/// <summary>
		/// Returns the level of the first table entry with index+1 orders, e.g. index 2 finds the
		/// first level with 3 slots, or -1 if none.
		/// </summary>
		public int GetUnlockLevelForOrder(int index)
		{
			_InitProgression();
			return _progressionTable.FirstOrDefault(p => p.NumOrders == index + 1)?.Level ?? -1;
		}

		/// <summary>
		/// In fast mode the completion delay becomes at most zero, so CreateEndTime returns null
		/// and no completion timer is set.
		/// </summary>
		public TimeSpan OrderDelayAfterCancellation => DEBUG_FastOrder ? GameExt.Min(TimeSpan.FromSeconds(FAST_ORDER_CANCEL_TIME), (TimeSpan)Progression.CancelDelay) : (TimeSpan)Progression.CancelDelay;
		public TimeSpan OrderDelayAfterCompletion => DEBUG_FastOrder ? GameExt.Min(TimeSpan.Zero, (TimeSpan)Progression.CompleteDelay) : (TimeSpan)Progression.CompleteDelay;
		public TimeSpan OrderDelayAfterClaim => DEBUG_FastOrder ? GameExt.Min(TimeSpan.FromSeconds(FAST_ORDER_CLAIM_TIME), (TimeSpan)Progression.ClaimDelay) : (TimeSpan)Progression.ClaimDelay;

		/// <summary>
		/// Zero means readied orders get no timer, because CreateEndTime returns null for a delay
		/// that is not positive.
		/// </summary>
		public virtual int OrderDelayToFulfill => 0;

		public override Boolean CenterCamOnInteraction => false;

		#endregion

		#region Tracking

		private void _TRACK_OrderClaimed(Order order, OperationResult result) => _TRACK_OrderClaimed(order.Level, order, result.Context.Tokens);

		private void _TRACK_OrderClaimed(int level, Order order, ITokenTable received)
		{
			new GameEvent("transaction")
				.AddPlayerProgress(Player)
				.AddTransaction("trade", "order", this)
				.AddProduct("productsSpent", order.Recipe)
				.AddProduct("productsReceived", received)
				.AddParam("orderDifficulty", order.Difficulty)
				.AddParam("orderLevel", level)
				.Record();
		}

		/// <summary>
		/// completionRate is the inventory's withdraw rate for the recipe, or 0 without an
		/// inventory; canBeCompleted is true only at exactly 1.
		/// </summary>
		private void _TRACK_OrderCancelled(Order order)
		{
			var inv = World.GetGlobalComponent<InventoryComponent>();
			float completionRate = inv != null ? inv.CanWithdrawWithRate(order.Recipe) : 0f;
			bool canBeCompleted = completionRate == 1f;

			new GameEvent("orderCanceled")
				.AddPlayerProgress(Player)
				.AddTransaction("trade", "order", this)
				.AddProduct("productsSpent", order.Recipe)
				.AddProduct("productsReceived", order.Rewards)
				.AddParam("orderLevel", order.Level)
				.AddParam("nbofSlot", _orders.Count)
				.AddParam("canBeCompleted", canBeCompleted)
				.AddParam("completionRate", completionRate)
				.Record();
		}

		#endregion

		#region Debug

		public static Boolean DEBUG_FastOrder => Cheats.GameplayCheatComponent.GP_FastOrder;

		public static Boolean DEBUG_DumpOrder => Cheats.GameplayCheatComponent.DBG_DumpOrder;

		/// <summary>
		/// Only single-line recipes produce a row; the dump is written whenever the cheat flag is
		/// on.
		/// </summary>
		protected void DEBUG_DumpOrderCreation(Order order, float maxDifficulty)
		{
			if (DEBUG_DumpOrder)
			{
				var headers = $"{"Source",-10} | {"Level",5} | {"Max Diff.",9} | {"Order Diff.",11} | {"Token Diff.",11} | {"Quantity",8} | {"Token",-20}";

				var sb = new System.Text.StringBuilder();

				if (order.Recipe.Count == 1)
				{
					var entry = order.Recipe.First();
					sb.AppendLine($"{GetType().Name.Replace("Component", String.Empty),-10} | {order.Level,5} | {maxDifficulty,9} | {entry.Amount * entry.Token.OrderDifficulty,11} | {entry.Token.OrderDifficulty,11} | {entry.Amount,8} | {entry.Token.Id,-20}");
				}

				DEBUG_Dump("DUMP_OrderCreation.txt", sb, headers);
			}
		}
		#endregion

		/// <summary>
		/// An entry's help goes Default, then Requested, then Provided.
		/// </summary>
		public enum EEntryHelpState
		{
			Default = 0,
			Requested,
			Provided
		}
		public enum EEntryState
		{
			Waiting = 0,
			Fulfillable,
			Fulfilled,
			Canceled
		}
		/// <summary>
		/// New and cleared orders start with EventRewards set; Clear keeps the Cancelled bit.
		/// </summary>
		[Flags]
		public enum EOrderFlags
		{
			Fulfillable = 1 << 0,
			Cancelled = 1 << 1,
			Tutorial = 1 << 2,
			Special = 1 << 3,
			EventRewards = 1 << 4,
			DEFAULT = EventRewards,
			PERSISTENT_MASK = Cancelled
		}
		/// <summary>
		/// Values are distinct bits, but Order's checks compare State for equality with one value.
		/// </summary>
		[Flags]
		[Scriptable]
		public enum EOrderState
		{
			Locked = 1 << 0,
			Vacant = 1 << 1,
			Waiting = 1 << 2,
			Ready = 1 << 3,
			Fulfilled = 1 << 4,
			Completed = 1 << 5,
			Fulfillable = 1 << 6,
			Cancelled = 1 << 7,
			Stocked = 1 << 8,
			OWNED = 1 << 12
		}
		/// <summary>
		/// UnfulfillableDirty follows a token gain and FulfillableDirty a token loss; DirtyFlags is
		/// both.
		/// </summary>
		[Flags]
		private enum EUpdateState
		{
			Default = 0,
			UnfulfillableDirty = 1 << 0,
			FulfillableDirty = 1 << 1,
			DirtyFlags = UnfulfillableDirty | FulfillableDirty,
		}
		public delegate void DefaultHandler();
		/// <summary>
		/// Read-only view of an order for UI and other components; the CanX methods route to the
		/// owner's virtual checks.
		/// </summary>
		public interface IOrder
		{
			OrderComponent Owner { get; }
			int Index { get; }
			EOrderState State { get; }
			ITokenTableEntry UnlockPrice { get; }
			ITokenTable Recipe { get; }
			ITokenTable Rewards { get; }
			ITokenTable BoostRewards { get; }
			IEnumerable<IOrderEntry> Entries { get; }
			DateTime StartTime { get; }
			DateTime EndTime { get; }
			Boolean IsOnCooldown { get; }
			Character Character { get; }
			String FlavourText { get; }
			Boolean WasCancelled { get; }
			Boolean IsFulfillable { get; }
			Boolean IsTutorial { get; }
			Boolean IsSpecial { get; }

			Boolean CanUnlock();
			Boolean CanCancel();
			Boolean CanFulfill();
			Boolean CanComplete();
			Boolean CanClaim();
			Boolean CanSkip();
		}
		public interface IOrderEntry
		{
			IOrder Order { get; }
			Int32 Index { get; }
			Token Token { get; }
			Int32 Amount { get; }
			EEntryState State { get; }
			EEntryHelpState HelpState { get; }
			ITokenTable Rewards { get; }

			Boolean CanRequestHelp();
			Boolean CanProvideHelp();
			Boolean CanFulfill();
		}
		public delegate void OneOrderEntryModifiedGlobalHandler(OrderComponent owner, IOrder order, IOrderEntry entry);
		public delegate void OneOrderEntryModifiedHandler(IOrder order, IOrderEntry entry);
		public delegate void OneOrderModifiedGlobalHandler(OrderComponent owner, IOrder order);
		public delegate void OneOrderModifiedHandler(IOrder order);
		/// <summary>
		/// Persisted form of an entry, with the token stored by id.
		/// </summary>
		public class SlimOrderEntry
		{
			public String tokenId;
			public Int32 amount;
			public EEntryState state;
			public EEntryHelpState helpState;
			public List<SlimTokenTableEntry> rewards;
		}
		/// <summary>
		/// One recipe line of an order, with its own state, help state and optional rewards.
		/// </summary>
		public class OrderEntry : IOrderEntry, ISyncListItem<SlimOrderEntry>, ITokenTableEntry
		{
			private OrderEntry(Order order, Int32 index)
			{
				InternalOrder = order;
				Index = index;
			}

			internal OrderEntry(Order order, Int32 index, ITokenTableEntry data)
				: this(order, index)
			{
				Token = data.Token;
				Amount = data.Amount;
			}

			internal OrderEntry(Order order, Int32 index, ITokenTableEntry data, ITokenTable rewards)
				: this(order, index, data)
			{
				Rewards = rewards;
			}

			internal OrderEntry(Order order, Int32 index, SlimOrderEntry slimEntry)
				: this(order, index)
			{
				FromSlim(slimEntry);
			}

			public void FromSlim(SlimOrderEntry entry)
			{
				Token = entry.tokenId.ToToken();
				Amount = entry.amount;
				State = entry.state;
				HelpState = entry.helpState;
				Rewards = entry.rewards.ToBaseTable();
			}

			public SlimOrderEntry ToSlim()
			{
				return new SlimOrderEntry()
				{
					tokenId = Token?.Id,
					amount = Amount,
					state = State,
					helpState = HelpState,
					rewards = Rewards.ToSlim()
				};
			}

			public OrderComponent.Order InternalOrder { get; }

			public IOrder Order => InternalOrder;

			public int Index { get; }

			public EEntryState State { get; set; } = EEntryState.Waiting;
			public EEntryHelpState HelpState { get; set; } = EEntryHelpState.Default;

			public Token Token { get; private set; }
			public int Amount { get; private set; }
			public ITokenTable Rewards { get; private set; }

			/// <summary>
			/// RequestHelp, ProvideHelp and Fulfill skip their check when forced and report whether
			/// they changed anything.
			/// </summary>
			public Boolean RequestHelp(Boolean forced = false)
			{
				if (forced || CanBeHelped)
				{
					HelpState = EEntryHelpState.Requested;
					return true;
				}

				return false;
			}

			public Boolean ProvideHelp(Boolean forced = false)
			{
				if (forced || CanHelp)
				{
					HelpState = EEntryHelpState.Provided;
					return true;
				}

				return false;
			}

			public Boolean Fulfill(Boolean forced = false)
			{
				if (forced || CanBeFulfilled)
				{
					State = EEntryState.Fulfilled;
					return true;
				}

				return false;
			}

			/// <summary>
			/// Help can be requested only once and never for a fulfilled entry; help can be given
			/// only after a request.
			/// </summary>
			public Boolean CanBeHelped => HelpState == EEntryHelpState.Default && State != EEntryState.Fulfilled;
			public Boolean CanHelp => HelpState == EEntryHelpState.Requested;
			public Boolean CanBeFulfilled => State != EEntryState.Fulfilled;

			/// <summary>
			/// These route to the owner's virtual checks, so subclasses can tighten them.
			/// </summary>
			public Boolean CanRequestHelp() => Order.Owner.CanRequestHelp(InternalOrder, this);
			public Boolean CanProvideHelp() => Order.Owner.CanProvideHelp(InternalOrder, this);
			public Boolean CanFulfill() => Order.Owner.CanFulfill(InternalOrder, this);

			public Single Difficulty => Token.CalcOrderDifficulty(Amount);

			public override String ToString() => String.Format("{0} : {1} x {2}", Index, Token?.Id, Amount);
		}
		/// <summary>
		/// Persisted form of an order; the recipe itself is not stored and is rebuilt from the
		/// entries.
		/// </summary>
		public class SlimOrder
		{
			public int seed;
			public int level;
			public EOrderState state;
			public EOrderFlags flags;
			public List<SlimTokenTableEntry> rewards;
			public List<SlimOrderEntry> entries;
			public DateTime startTime;
			public DateTime endTime;
			public String characterId;
			public String flavourTextId;
			public String eventId;
		}
		/// <summary>
		/// A single slot's data and state machine; the owning component drives it through the
		/// internal transition methods.
		/// </summary>
		public class Order : DisposableObject, IOrder, ISyncListItem<SlimOrder>
		{
			/// <summary>
			/// A slot starts Locked only when its unlock price has a token and a positive amount,
			/// otherwise Vacant.
			/// </summary>
			internal Order(OrderComponent owner, int index)
			{
				Owner = owner;
				Index = index;

				var price = UnlockPrice;
				if (price != null && price.Token != null && price.Amount > 0)
					State = EOrderState.Locked;
			}

			/// <summary>
			/// Clearing before dropping Owner resets the order while its owner is still set.
			/// </summary>
			public override void Dispose()
			{
				Clear();
				Owner = null;
				base.Dispose();
			}

			/// <summary>
			/// Leaves State and the timers unchanged; only seed, level and the tutorial flag are
			/// set.
			/// </summary>
			public void Init(int seed, int level, Boolean isTutorial = false)
			{
				Seed = seed;
				this.Level = level;
				_SetFlags(EOrderFlags.Tutorial, isTutorial);
			}

			/// <summary>
			/// Skipped for a null snapshot or an order whose owner was dropped. The recipe is null
			/// when there are no entries, and an unknown character id falls back to
			/// Character.Default.
			/// </summary>
			public void FromSlim(SlimOrder order)
			{
				if (order != null && Owner != null)
				{
					Clear();

					Seed = order.seed;
					this.Level = order.level;
					State = order.state;
					Flags = order.flags;
					Recipe = (order.entries.Count == 0) ? null : new BaseTokenTable(order.entries.Select(e => new BaseTokenTableEntry(e.tokenId, e.amount)));
					Rewards = order.rewards.ToBaseTable();
					InternalEntries = new List<OrderEntry>(order.entries.Count);
					StartTime = order.startTime;
					EndTime = order.endTime;
					Character = order.characterId.ToCharacter() ?? Character.Default;
					FlavourTextID = order.flavourTextId;
					EventID = order.eventId;
					for (int i = 0, n = order.entries.Count; i < n; i++)
						InternalEntries.Add(new OrderEntry(this, i, order.entries[i]));
					UpdateFulfillability();
				}
			}

			/// <summary>
			/// Entries carry token and amount, so they are enough to rebuild the recipe.
			/// </summary>
			public SlimOrder ToSlim()
			{
				return new SlimOrder()
				{
					seed = Seed,
					level = this.Level,
					state = State,
					flags = Flags,
					rewards = Rewards.ToSlim(),
					entries = InternalEntries.Select(e => e.ToSlim()).ToList(),
					startTime = StartTime,
					endTime = EndTime,
					characterId = Character?.Id,
					flavourTextId = FlavourTextID,
					eventId = EventID
				};
			}

			public OrderComponent Owner { get; private set; }
			/// <summary>
			/// -1 marks an order that has not been initialised since creation or the last Clear.
			/// </summary>
			public int Seed { get; private set; } = -1;
			public int Index { get; }
			public int Level { get; private set; } = -1;

			public EOrderState State { get; set; } = EOrderState.Vacant;
			public EOrderFlags Flags { get; set; } = EOrderFlags.DEFAULT;
			public List<OrderEntry> InternalEntries { get; private set; } = new List<OrderEntry>();

			public ITokenTableEntry UnlockPrice => Owner._GetOrderUnlockPrice(this);

			private Boolean _GetFlags(EOrderFlags f) => (Flags & f) != 0;

			private void _SetFlags(EOrderFlags f, Boolean v)
			{
				if (v) Flags |= f;
				else Flags &= ~f;
			}

			public Boolean WasCancelled { get => _GetFlags(EOrderFlags.Cancelled); private set => _SetFlags(EOrderFlags.Cancelled, value); }

			public Boolean IsFulfillable { get => _GetFlags(EOrderFlags.Fulfillable); set => _SetFlags(EOrderFlags.Fulfillable, value); }
			/// <summary>
			/// A global switch can turn tutorial orders off without changing the stored flag.
			/// </summary>
			public Boolean IsTutorial { get => _GetFlags(EOrderFlags.Tutorial) && !TutorialSequenceBase.ForceDisableTutorial; }
			public Boolean IsSpecial { get => _GetFlags(EOrderFlags.Special); set => _SetFlags(EOrderFlags.Special, value); }
			public Boolean AllowEventRewards { get => _GetFlags(EOrderFlags.EventRewards); set => _SetFlags(EOrderFlags.EventRewards, value); }

			/// <summary>
			/// True only while the order holds both a recipe and rewards, i.e. between a fill and
			/// the next Clear.
			/// </summary>
			public Boolean IsFilled => Recipe != null && Rewards != null;

			public ITokenTable Recipe { get; private set; }
			public ITokenTable Rewards { get; internal set; }
			public ITokenTable BoostRewards => _GetBoostRewards();

			public IEnumerable<IOrderEntry> Entries => InternalEntries;

			public Single Difficulty => InternalEntries.Sum(e => e.Difficulty);

			/// <summary>
			/// Both times start at ServerTime.Epoch, the value that means no timer.
			/// </summary>
			private ScrambledDateTime _startTime = new ScrambledDateTime(ServerTime.Epoch);
			public DateTime StartTime { get => _startTime; set => _startTime.Value = value; }

			private ScrambledDateTime _endTime = new ScrambledDateTime(ServerTime.Epoch);
			public DateTime EndTime { get => _endTime; set => _endTime.Value = value; }

			/// <summary>
			/// OrderLength computes EndTime minus StartTime once and returns that cached span
			/// afterwards.
			/// </summary>
			private bool _isFirstTimeReduction = true;
			private TimeSpan _baseOrderTime = TimeSpan.Zero;

			/// <summary>
			/// An order has expired once its end time is valid and no longer in the future.
			/// </summary>
			public Boolean IsOnCooldown => EndTime > ServerTime.Now;
			public Boolean HasExpired => EndTime.IsValid() && !IsOnCooldown;

			public Boolean CanBeUnlocked => State == EOrderState.Locked;
			/// <summary>
			/// Vacant orders are refilled even while on cooldown; the cooldown then only holds back
			/// readying.
			/// </summary>
			public Boolean MustBeFilled => State == EOrderState.Vacant;
			public Boolean CanBeReadied => State == EOrderState.Waiting && !IsOnCooldown;
			public Boolean CanBeCancelled => State == EOrderState.Ready && Owner.CanCancelOrder;
			public Boolean CanBeFulfilled => State == EOrderState.Ready;
			public Boolean CanBeCompleted => State == EOrderState.Fulfilled;
			public Boolean CanBeClaimed => State == EOrderState.Completed && !IsOnCooldown;
			/// <summary>
			/// HasExpired needs IsOnCooldown to be false, so this equals IsOnCooldown.
			/// </summary>
			public Boolean CanBeSkipped => IsOnCooldown && !HasExpired;

			public Character Character { get; set; } = Character.Default;

			public String FlavourTextID { get; set; }
			public String FlavourText => FlavourTextID.LocString();

			public String EventID { get; set; }

			/// <summary>
			/// Copies Rewards into a BaseTokenTable first when it is another table type; nothing
			/// happens without rewards or a token.
			/// </summary>
			internal void AddReward(Token token, int amount)
			{
				if ((Rewards != null) && (token != null))
				{
					if (!(Rewards is BaseTokenTable btt))
						Rewards = btt = new BaseTokenTable(Rewards);

					btt.Add(token, amount, false);
				}
			}

			internal void Unlock()
			{
				State = EOrderState.Vacant;
			}

			/// <summary>
			/// Back to Vacant with seed and level -1; with an end time the slot starts a cooldown,
			/// without one both times go back to Epoch.
			/// </summary>
			internal void Clear(DateTime? endTime = null)
			{
				Seed = -1;
				this.Level = -1;
				State = EOrderState.Vacant;
				Flags = EOrderFlags.DEFAULT | (Flags & EOrderFlags.Cancelled);
				Recipe = null;
				Rewards = null;
				Character = null;
				FlavourTextID = null;
				EventID = null;
				_UpdateTimes(endTime);
				InternalEntries.Clear();
			}

			/// <summary>
			/// Collects every entry not yet Fulfilled, both Waiting and Fulfillable ones.
			/// </summary>
			internal ITokenTable CollectFulfillableEntries()
			{
				var ret = new BaseTokenTable();
				for (int i = 0, n = InternalEntries.Count; i < n; i++)
				{
					OrderEntry e = InternalEntries[i];
					if (e.State != EEntryState.Fulfilled) ret.FastAdd(e.Token, e.Amount);
				}
				return ret;
			}

			/// <summary>
			/// One entry per recipe line, state Waiting, the default character when none is given,
			/// and the character's next flavour text.
			/// </summary>
			internal Boolean FillAtomic(
				ITokenTable recipe,
				ITokenTable rewards,
				Boolean forced = false,
				Character character = null)
			{
				if (forced || MustBeFilled)
				{
					InternalEntries.Clear();
					InternalEntries.Capacity = recipe.Count;
					foreach (ITokenTableEntry e in recipe)
						InternalEntries.Add(new OrderEntry(this, InternalEntries.Count, e));
					State = EOrderState.Waiting;
					Recipe = recipe;
					Rewards = rewards;
					Character = character ?? Character.Default;
					FlavourTextID = Character.OrderFlavourTextIDs?.GetNextMessageID();

					return true;
				}

				return false;
			}

			/// <summary>
			/// Like FillAtomic, but entry i also gets entriesRewards[i], so that list needs at
			/// least as many items as the recipe.
			/// </summary>
			internal Boolean FillModular(
				ITokenTable recipe,
				ITokenTable rewards,
				List<ITokenTable> entriesRewards,
				Boolean forced = false,
				Character character = null)
			{
				if (forced || MustBeFilled)
				{
					InternalEntries.Clear();
					InternalEntries.Capacity = recipe.Count;
					for (int i = 0, n = recipe.Count; i < n; i++)
						InternalEntries.Add(new OrderEntry(this, InternalEntries.Count, recipe[i], entriesRewards[i]));
					State = EOrderState.Waiting;
					Recipe = recipe;
					Rewards = rewards;
					Character = character ?? Character.Default;
					FlavourTextID = Character.OrderFlavourTextIDs?.GetNextMessageID();

					return true;
				}

				return false;
			}

			/// <summary>
			/// Readying clears the cancelled mark, sets the fulfil timer and computes
			/// fulfillability at once.
			/// </summary>
			internal void Ready(DateTime? endTime = null, Boolean forced = false)
			{
				if (forced || CanBeReadied)
				{
					State = EOrderState.Ready;
					WasCancelled = false;
					_UpdateTimes(endTime);

					UpdateFulfillability();
				}
			}

			/// <summary>
			/// Needs an inventory and the Ready state. E.g. entry A needs 3 with 5 held and B needs
			/// 2 with 1 held: A becomes Fulfillable, B Waiting and the order unfulfillable.
			/// </summary>
			internal Boolean UpdateFulfillability()
			{
				var inv = Owner.Inventory;
				if (inv != null && State == EOrderState.Ready)
				{
					var oldFlag = IsFulfillable;
					var fullyFulfilled = true;
					var anyEntryChanged = false;

					IsFulfillable = true;

					for (int i = 0, n = InternalEntries.Count; i < n; i++)
					{
						OrderEntry entry = InternalEntries[i];

						var oldState = entry.State;
						if (entry.State != EEntryState.Fulfilled)
						{
							fullyFulfilled = false;
							if (inv.GetToken(entry.Token) < entry.Amount)
							{
								IsFulfillable = false;
								entry.State = EEntryState.Waiting;
							}
							else
							{
								entry.State = EEntryState.Fulfillable;
							}
						}

						if (oldState != entry.State)
							anyEntryChanged = true;
					}

					// When every entry is Fulfilled, including the case of no entries, the order
					// itself becomes Fulfilled; the return value reports any entry or flag change.
					State = fullyFulfilled ? EOrderState.Fulfilled : EOrderState.Ready;

					return anyEntryChanged || IsFulfillable != oldFlag;
				}

				return false;
			}

			/// <summary>
			/// Clears the order with the cancel delay as cooldown and then marks it cancelled, a
			/// bit Clear keeps.
			/// </summary>
			internal bool Cancel(DateTime? endTime = null, Boolean forced = false)
			{
				if (forced || CanBeCancelled)
				{
					Clear(endTime);
					WasCancelled = true;
					return true;
				}

				return false;
			}

			/// <summary>
			/// Marks all entries and the order Fulfilled without looking at the inventory; callers
			/// withdraw first.
			/// </summary>
			internal Boolean Fulfill(Boolean forced = false)
			{
				if (forced || CanBeFulfilled)
				{
					for (int i = 0, n = InternalEntries.Count; i < n; i++)
						InternalEntries[i].State = EEntryState.Fulfilled;
					State = EOrderState.Fulfilled;
					return true;
				}

				return false;
			}

			/// <summary>
			/// Completion starts the completion delay, which has to pass before CanBeClaimed is
			/// true.
			/// </summary>
			internal Boolean Complete(DateTime? endTime = null, Boolean forced = false)
			{
				if (forced || CanBeCompleted)
				{
					State = EOrderState.Completed;
					_UpdateTimes(endTime);
					return true;
				}

				return false;
			}

			/// <summary>
			/// Claiming only clears the order; the owner deposits the rewards before calling this.
			/// </summary>
			internal Boolean Claim(DateTime? endTime = null, Boolean forced = false)
			{
				if (forced || CanBeClaimed)
				{
					Clear(endTime);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Applies only while on cooldown and only to cancelled or Waiting orders; otherwise
			/// the end time stays.
			/// </summary>
			public void SetNewEndTime(DateTime endTime)
			{
				if (this != null && IsOnCooldown)
				{
					if (WasCancelled || State == EOrderState.Waiting)
					{
						EndTime = endTime;
					}
				}
			}

			public TimeSpan OrderLength()
			{
				if (_isFirstTimeReduction)
				{
					_baseOrderTime = EndTime.Subtract(StartTime);
					_isFirstTimeReduction = false;
				}
				return _baseOrderTime;
			}

			/// <summary>
			/// E.g. 100 seconds left at 25 percent moves the end 25 seconds earlier; when less time
			/// remains than maxTimeSkip, the end is set to 2 seconds from now.
			/// </summary>
			public DateTime ReducedOrderTimer(int percentage, int maxTimeSkip = 0)
			{
				DateTime newEndTime;
				if ((EndTime - ServerTime.Now).TotalSeconds < maxTimeSkip)
				{
					newEndTime = EndTime.AddSeconds(-((EndTime - ServerTime.Now).TotalSeconds - 2d));
				}
				else
				{
					var reduction = (EndTime - ServerTime.Now).TotalSeconds * percentage / 100d;
					newEndTime = EndTime.AddSeconds(-reduction);
				}
				SetNewEndTime(newEndTime);
				return newEndTime;
			}

			/// <summary>
			/// With a valid previous end the new period starts where the last ended, so chained
			/// timers leave no gap; otherwise it starts now.
			/// </summary>
			private void _UpdateTimes(DateTime? endTime)
			{
				if (endTime.HasValue)
				{
					if (EndTime.IsValid())
					{
						StartTime = EndTime;
						EndTime = endTime.Value;
					}
					else
					{
						StartTime = ServerTime.Now;
						EndTime = endTime.Value;
					}
				}
				else
				{
					StartTime = EndTime = ServerTime.Epoch;
				}
			}

			/// <summary>
			/// Null for a delay that is not positive. With addTime and a valid end the delay chains
			/// from it, e.g. an end of 10:00 plus 5 minutes gives 10:05 even at 10:03.
			/// </summary>
			internal DateTime? CreateEndTime(TimeSpan delay, Boolean addTime)
			{
				if (delay > TimeSpan.Zero)
				{
					if (addTime && EndTime.IsValid())
						return EndTime + delay;
					else
						return ServerTime.Now + delay;
				}

				return null;
			}

			internal DateTime? CreateEndTime(int delaySec, Boolean addTime) => CreateEndTime(TimeSpan.FromSeconds(delaySec), addTime);

			/// <summary>
			/// Always counts from now; used when readying.
			/// </summary>
			internal static DateTime? CreateEndTime(TimeSpan delay)
			{
				return (delay > TimeSpan.Zero) ? ServerTime.Now + delay : (DateTime?)null;
			}

			internal static DateTime? CreateEndTime(int delaySec) => CreateEndTime(TimeSpan.FromSeconds(delaySec));

			/// <summary>
			/// Each reward token's boost multiplies its amount, rounded up, e.g. 7 at boost 0.5
			/// gives 4; tokens without a positive boost are left out.
			/// </summary>
			private ITokenTable _GetBoostRewards()
			{
				var result = new BaseTokenTable();
				foreach (ITokenTableEntry entry in Rewards)
				{
					var boost = Owner.GetTleBoostEventsFor(entry.Token, BuildingComponent.ETokenBoostCheck.TokenAndBuilding, BoostEvent.EType.OrderRewards).CalcBoost();
					if (boost > 0)
						result.Add(entry.Token, (Int32)Math.Ceiling(entry.Amount * boost), false);
				}
				return result;
			}

			/// <summary>
			/// These route to the owner's virtual checks, like those of OrderEntry.
			/// </summary>
			public Boolean CanUnlock() => Owner.CanUnlock(this);
			public Boolean CanCancel() => Owner.CanCancel(this);
			public Boolean CanFulfill() => Owner.CanFulfill(this);
			public Boolean CanComplete() => Owner.CanComplete(this);
			public Boolean CanClaim() => Owner.CanClaim(this);
			public Boolean CanSkip() => Owner.CanSkip(this);
			public override String ToString() => String.Format("Order #{0}, Owner={1}, State={2}, Flags={3}, Seed={4}, Level={5}", Index, Owner, State, Flags, Seed, this.Level);
		}
		public class OrderReason
		{
			public OrderComponent owner;
			public IOrder order;
		}
		/// <summary>
		/// Passed with the skip withdrawal, carrying owner and order, so the payment can be told
		/// apart from other order costs.
		/// </summary>
		public class SkipOrderReason : OrderReason
		{
		}
	}
}

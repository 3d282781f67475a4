/*
 * Runs a shop building whose item sockets each hold a rolled token, a remaining stock and a price
 * that falls as that stock sells. Sockets are sized to the shop data's item table and rolled from
 * a filtered token pool, with a chance to favour tokens the player still lacks for car rank-ups.
 * Setup runs once the building is operational, either when ready, when added to the map, after a
 * successful add response, or on a later level-up. It then schedules the next automatic reroll and
 * a grace-period warning. Purchases and paid manual refreshes withdraw their cost asynchronously
 * before changing any state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;

using Game.Data;
using Game.Data.Extensions;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;
using Game.Data.Economy;
using Game.Data.Economy.Extensions;
using Game.Attributes;
using Game.Online;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Components.Cheats;
using Game.Utils;
using static Game.Utils.Scheduler;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;

using Random = System.Random;
using static Game.Utils.Extensions.GameExt;
using Game.Components.Gameplay.Buildings.Generic;
using Ixtarex.Logs;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings
{
	[Scriptable]
	[Component("Buildings/")]
	public class ShopComponent : MenuComponent, IFastAccess
	{
		public enum EItemState { Locked, Empty, SoldOut, Available }

		public interface IItem
		{
			ShopComponent Owner { get; }
			int Index { get; }
			ShopItem Data { get; }
			EItemState State { get; }
			Token Token { get; }
			int Amount { get; }
			ITokenTable CostTable { get; }
		}

		/// <summary>
		/// Serialized socket state: index into the shop's item table, rolled token id, stock left
		/// and stock at roll time. The owner is not serialized, so _InitItems must call SetOwner
		/// after load; until then State reports Locked and the cost is empty.
		/// </summary>
		[Serializable]
		public class Item : IItem
		{
			public int index = 0;
			public int startAmount = 0;
			public string tokenId = null;
			public int amount = 0;
			
			ShopComponent _owner;
			[SerializeIgnore]
			public ShopComponent Owner => _owner;
			[SerializeIgnore]
			public int Index => index;

			ShopItem _data;
			[SerializeIgnore]
			public ShopItem Data => _data ?? (_data = _GetData());
			[SerializeIgnore]
			public EItemState State => _GetState();
			[SerializeIgnore]
			public bool IsUnlocked => Token != null || State != EItemState.Locked;

			Token _token;
			[SerializeIgnore]
			public Token Token => _token ?? (_token = tokenId.ToToken());

			[SerializeIgnore]
			public int Amount => amount;

			[SerializeIgnore]
			public ITokenTable CostTable => _GetCost();

			public Item() { }
			public Item(ShopComponent owner, int index_) { _owner = owner; index = index_; }

			internal void SetOwner(ShopComponent owner) => _owner = owner;
			/// <summary>
			/// Sets the cached token and its id together so the serialized id and the cache agree;
			/// startAmount records the stock at roll time so _GetCostFor can count sales. A null
			/// token with 0 empties the socket.
			/// </summary>
			internal void ResetToken(Token token, int amount_) {
				_token = token;
				tokenId = token?.Id;
				amount = amount_;
				startAmount = amount_;
			}

			/// <summary>
			/// Copies token and stock state but keeps this item's own owner and index.
			/// </summary>
			internal void From(Item other) {
				_token = other._token;
				startAmount = other.startAmount;
				tokenId = other.tokenId;
				amount = other.amount;
			}
			
			ShopItem _GetData() {
				ShopItem ret;
				if(Owner != null && Owner.ShopData.ItemTable.TryGet(Index, out ret))
				{
					return ret;
				}
				return ShopItem.Default;
			}

			/// <summary>
			/// Checks run in a fixed order, so a locked socket reports Locked even while it still
			/// holds a token, and an empty one is never SoldOut.
			/// </summary>
			EItemState _GetState() {
				// Socket locked
				if (Owner == null || Data == null || !Data.IsUnlocked(Owner.World))
				{
					return EItemState.Locked;
				}

				// Socket empty
				if (Token == null)
				{
					return EItemState.Empty;
				}

				// Socket sold out
				if (Amount == 0)
				{
					return EItemState.SoldOut;
				}

				// Socket available
				return EItemState.Available;
			}

			/// <summary>
			/// Price is round(multiplier × token ShopCostAmount) in the token's ShopCostToken. Row
			/// = items sold + max(0, CostOffset), clamped to the last row. Example: startAmount 5,
			/// amount 3, CostOffset 1, 4 rows → row 3; a 0.8 multiplier on 100 gives 80. At amount
			/// 0 the multiplier stays 1.
			/// </summary>
			ITokenTable _GetCostFor(int amount) {
				if (Owner != null && Token?.ShopCostToken != null)
				{
					float mult = 1;
					// cost is reduced as quantity of remainings items decreases
					ShopCostModifierTable table = Owner.ShopData.CostTable2;
					if (amount > 0 && table.Count > 0)
					{
						int offset = startAmount - amount + Math.Max(0, Data.CostOffset);
						offset = Math.Min(offset, table.Count - 1);
						mult = table[offset].Multiplier;
					}

					var amnt = (int)Math.Round(mult * Token.ShopCostAmount);
					return new BaseTokenTable(Token.ShopCostToken, amnt);
				}

				return BaseTokenTable.Empty;
			}

			ITokenTable _GetCost() => _GetCostFor(Amount);

			/// <summary>
			/// Price with one more item left, which is the price paid for the most recent purchase.
			/// </summary>
			internal ITokenTable GetPreviousCost() => _GetCostFor(Amount + 1);

			public override string ToString() =>
				Token != null ?
					string.Format("State={0}, Token=({1,2}/{2,2}) {3}", this.State, Amount, startAmount, Token) :
					string.Format("State={0}", this.State);
		}

		/// <summary>
		/// Notifies when all items in the shop become available/unavailable,
		/// in other words, when a refresh occured.
		/// </summary>
		public event ShopHandler OnItemsRefreshed;

		/// <summary>
		/// Notifies when an item becomes available/unavailable.
		/// </summary>
		public event ShopItemHandler OnItemUpdated;

		/// <summary>
		/// Notifies when NextRefresh, RefreshTimeLimit, or both were updated.
		/// </summary>
		public event ShopHandler OnNextRefreshUpdated;

		/// <summary>
		/// Raised when the schedule reaches _refreshTimeLimit, the point from which manual refresh
		/// is refused.
		/// </summary>
		public event ShopHandler OnGracePeriodStarts;

		public delegate void ShopHandler();
		public delegate void ShopItemHandler(IItem item);

		/// <summary>
		/// Static, so handlers hear purchases from every shop instance.
		/// </summary>
		public static event ShopItemHandler OnItemPurchased;

		[TemplateOverride]
		[Choice("Shop_Choices")]
		[Browsable(true)]
		public string ShopID { get; set; } = string.Empty;

		[TemplateIgnore(true)]
		public Dictionary<string, string> Shop_Choices => Shops.ChoicesWithEmpty;

		public static bool DEBUG_UnlimitedRefresh => GameplayCheatComponent.GP_UnlimitedShopRefresh;

		[TemplateOverride]
		[Browsable(false)]
		public List<Item> __Items { get; set; } = new List<Item>();

		Shop _shopData;
		/// <summary>
		/// Only a successful lookup is cached; a failed one returns Shop.Default and is retried on
		/// the next read. Changing ShopID after caching does not clear the cache.
		/// </summary>
		public Shop ShopData => (_shopData ?? (_shopData = ShopID.ToShop())) ?? Shop.Default;

		public virtual IEnumerable<IItem> Items => __Items;

		/// <summary>
		/// Next automatic reroll time, exposed for serialization through __NextRefresh.
		/// </summary>
		ScrambledDateTime _nextRefresh = new ScrambledDateTime();

		[TemplateOverride]
		[Browsable(false)]
		public DateTime __NextRefresh {
			get => _nextRefresh.Value;
			set => _nextRefresh.Value = value;
		}
		public DateTime NextRefresh => __NextRefresh;

		/// <summary>
		/// Not serialized; _SetNextRefresh rebuilds it as NextRefresh minus the grace period.
		/// </summary>
		DateTime _refreshTimeLimit;
		public DateTime RefreshTimeLimit => _refreshTimeLimit;

		[TemplateOverride]
		[Browsable(false)]
		public DateTime __SeenTimestamp { get; set; }
		public DateTime SeenTimestamp => __SeenTimestamp;

		public int MaxNumRefresh => DEBUG_UnlimitedRefresh ? UNLIMITED_NUMBER_OF_INSTANCES : ShopData.MaxNumRefresh;

		[TemplateOverride]
		[Browsable(false)]
		public int __RefreshCount { get; set; }
		public int RefreshCount => __RefreshCount;

		public int RefreshLeft => MaxNumRefresh - RefreshCount;

		public bool CanRefresh => _CanRefresh();

		/// <summary>
		/// Indexed by the number of manual refreshes done this cycle, so successive refreshes can
		/// cost different amounts.
		/// </summary>
		public ITokenTable RefreshCost => ShopData.RefreshCost.GetSubTable(__RefreshCount);

		public ShopComponent() : base(Building.EType.Shop) { }

		DateTime _GetNextRefreshTime() {
			return ServerTime.Now + ShopData.RefreshTime;
		}

		bool _CanRefresh() {
			// Example: next refresh at 12:00 with a 10-minute grace period allows manual refresh
			// until 11:50.
			return RefreshLeft > 0 && ServerTime.Now < _refreshTimeLimit;
		}

		void _WarnGracePeriodStarts() {
			OnGracePeriodStarts?.Invoke();
		}

		protected void RaiseItemPurchase(IItem item) {
			OnItemPurchased?.Invoke(item);
		}

		protected void RaiseItemUpdated(IItem item) {
			OnItemUpdated?.Invoke(item);
		}

		void _SetNextRefresh(DateTime nextRefresh) {
			__NextRefresh = nextRefresh;
			_refreshTimeLimit = nextRefresh - ShopData.RefreshGracePeriod;
			OnNextRefreshUpdated?.Invoke();
		}

		protected class DesiredToken
		{
			public Token token;
			public int amount;
		}

		/// <summary>
		/// For every unlocked car, each next-rank cost entry the inventory cannot cover yields its
		/// shortfall; the same token can appear once per car that needs it.
		/// </summary>
		IEnumerable<DesiredToken> _GetCarProgressionDesiredTokens() {
			PlayerProgressionComponent prog = World.GetPlayerProgression();
			InventoryComponent inv = Inventory;

			if (prog != null && inv != null) {
				foreach (PlayerProgressionComponent.ICarInfo carInfo in prog.CarInfos.Where(c => c.State == PlayerProgressionComponent.ECarInfoState.Unlocked)) {
					foreach (ITokenTableEntry entry in carInfo.NextRankCostTable) {
						int needed = entry.Amount;
						int possessed = inv.GetToken(entry.Token);
						if (needed > possessed) {
							yield return new DesiredToken { token = entry.Token, amount = needed - possessed };
						}
					}
				}
			}
		}

		IEnumerable<DesiredToken> _GetDesiredTokens() {
			if (ShopData.Usage == Shop.EUsage.CarProgression) {
				return _GetCarProgressionDesiredTokens();
			}
			return Enumerable.Empty<DesiredToken>();
		}

		/// <summary>
		/// Keeps shortfalls between 1 and IncentiveThreshold that are in the allowed pool, smallest
		/// first. Example: threshold 10, shortfalls 3 and 12 → only 3 remains.
		/// </summary>
		IEnumerable<DesiredToken> _GetDesiredTokens(IEnumerable<Token> allowedTokens) {
			int incentiveThreshold = ShopData.IncentiveThreshold;
			return _GetDesiredTokens()
				.Where(dt => dt.amount > 0 && dt.amount <= incentiveThreshold && allowedTokens.Contains(dt.token))
				.OrderBy(dt => dt.amount);
		}

		/// <summary>
		/// Leaves locked sockets as they are and empties a socket once the used indexes reach the
		/// pool size. Otherwise it draws a desired token with IncentiveChance, else any pool token,
		/// and redraws until it finds an unused index.
		/// </summary>
		void _RollItem(Item item, IList<Token> tokens, HashSet<int> usedTokens, IList<DesiredToken> desiredTokens, Random rng) {
			if (!item.IsUnlocked) return;
			if(usedTokens.Count >= tokens.Count)
			{
				item.ResetToken(null, 0);
				return;
			}

			while (true)
			{
				Token next = null;

				if (desiredTokens.Count > 0 && rng.NextDouble() < ShopData.IncentiveChance) {
					int idx = rng.Next(desiredTokens.Count);
					next = desiredTokens[idx].token;
				} else {
					int idx = rng.Next(tokens.Count);
					next = tokens[idx];
				}

				if (!usedTokens.Contains(next.Index)) {
					// Random.Next excludes the upper bound: min 2 and cap 5 give 2 to 4, and equal
					// bounds give the minimum.
					int amount = rng.Next(ShopData.MinStackSize, Math.Min(ShopData.MaxStackSize, item.Data.MaxStackSize));
					item.ResetToken(next, amount);
					usedTokens.Add(next.Index);
					break;
				}
			}
		}

		/// <summary>
		/// Single-socket roll that treats tokens held by every other socket as used, so a refill
		/// never duplicates a token already on display.
		/// </summary>
		void _RollItem(Item item)
		{
			var rng = new Random();
			IEnumerable<Token> tokens;
			PickFilteredTokens(Player.Level, rng.Next(), out _, out tokens);
			HashSet<int> usedTokens = new HashSet<int>(__Items.Where(i => i.Token != null).Select(i => i.Token.Index)); // avoid rolling duplicates
			IEnumerable<DesiredToken> desiredTokens = _GetDesiredTokens(tokens);
			_RollItem(item, tokens.ToList(), usedTokens, desiredTokens.ToList(), rng);
		}

		/// <summary>
		/// Starts with no used tokens and rolls sockets in order with one shared generator, so
		/// later sockets only get tokens earlier ones did not take.
		/// </summary>
		void _RerollItems()
		{
			var rng = new Random();
			IEnumerable<Token> tokens;
			PickFilteredTokens(Player.Level, rng.Next(), out _, out tokens);
			var tokenList = tokens.ToList();
			HashSet<int> usedTokens = new HashSet<int>();
			var desiredTokens = _GetDesiredTokens(tokenList).ToList();
			for (int i = 0, iend = __Items.Count; i < iend; ++i)
			{
				_RollItem(__Items[i], tokenList, usedTokens, desiredTokens, rng);
			}
		}

		/// <summary>
		/// Raises no events; callers do. An automatic refresh resets the counter and reschedules. A
		/// manual one only bumps the counter and keeps the current schedule.
		/// </summary>
		void _RefreshItems(bool isManualRefresh = false)
		{
			_RerollItems();

			if (!isManualRefresh) {
				// reset counter
				__RefreshCount = 0;

				// schedule next update
				_SetNextRefresh(_GetNextRefreshTime());
			} else {
				// increment counter
				__RefreshCount++;
			}
		}

		void _FillItem(Item item) {
			_RollItem(item);
			OnItemUpdated?.Invoke(item);
		}

		/// <summary>
		/// Trims or extends the sockets to match the item table and rerolls everything only when
		/// the count changed; surviving sockets keep their tokens.
		/// </summary>
		void _InitItems() {
			Shop shop = ShopData;
			bool needsRefresh = __Items.Count != shop.ItemTable.Count;

			// Remove unnecessary items
			while (__Items.Count > shop.ItemTable.Count) __Items.RemoveLast();

			// Fill old items
			__Items.ForEach(i => i.SetOwner(this));

			// Create new items
			for(int i = __Items.Count, iend = shop.ItemTable.Count; i < iend; ++i) __Items.Add(new Item(this, i));

			// Perform fresh token roll again
			if (needsRefresh) _RerollItems();
		}

		/// <summary>
		/// No valid time: schedules without rolling. Time passed: rerolls and starts a new cycle.
		/// Otherwise it reapplies the stored time so the unserialized _refreshTimeLimit is rebuilt.
		/// </summary>
		void _InitNextRefresh() {
			if (!__NextRefresh.IsValid()) {
				// forced Refresh
				_SetNextRefresh(_GetNextRefreshTime());
			} else if (__NextRefresh.IsPast()) {
				_RerollItems();

				// schedule next update
				_SetNextRefresh(_GetNextRefreshTime());
				// reset Refresh counter
				__RefreshCount = 0;
			} else {
				// in progress refresh
				_SetNextRefresh(__NextRefresh);
			}
		}

		/// <summary>
		/// Items are set up first because rolling needs owners; scheduling follows _InitNextRefresh
		/// so both times are current.
		/// </summary>
		void _Init() {
			_InitItems();
			_InitNextRefresh();

			OnItemsRefreshed?.Invoke();
			OnNextRefreshUpdated?.Invoke();

			ScheduleUpdate(__NextRefresh, _UpdateItems);
			ScheduleUpdate(_refreshTimeLimit, _WarnGracePeriodStarts);

			_CheckForItemUnlock();
		}

		/// <summary>
		/// Removing the handler before adding it keeps it subscribed once however often this runs;
		/// it is detached when no socket is locked.
		/// </summary>
		void _CheckForItemUnlock() {
			if (__Items.Any(i => i.State == EItemState.Locked)) {
				PlayerProfileComponent.SafeLoader.OnLoad(this, player =>
				{
					player.OnPlayerLeveledUp -= Player_OnPlayerLeveledUp_ItemUnlockCheck;
					player.OnPlayerLeveledUp += Player_OnPlayerLeveledUp_ItemUnlockCheck;
				});
			} else if (Player != null) {
				Player.OnPlayerLeveledUp -= Player_OnPlayerLeveledUp_ItemUnlockCheck;
			}
		}

		/// <summary>
		/// Rerolls only if the refresh time has really passed, then reschedules both callbacks.
		/// </summary>
		void _UpdateItems() {
			if (__NextRefresh.IsPast()) {
				_RefreshItems();
				OnItemsRefreshed?.Invoke();
			}
			ScheduleUpdate(_refreshTimeLimit, _WarnGracePeriodStarts);
			ScheduleUpdate(__NextRefresh, _UpdateItems);
		}

		/// <summary>
		/// Deposit room is checked before charging so the player is not billed for a gift that
		/// cannot be stored. The cost is read before stock is decremented, so it reflects the
		/// current stock. Deposit and decrement happen only after the withdrawal succeeds.
		/// </summary>
		protected async Task<RequestResponse> _PurchaseItem(int itemIdx)
		{
			Item item;
			if(!__Items.TryGet(itemIdx, out item)) return RespondError(new GameError());
			if(item.State != EItemState.Available) return RespondError(new GameError());
			if(Inventory == null) return RespondError(new GameError());

			var giftTable = new BaseTokenTable(item.Token, 1);

			var depositCtx = new InventoryComponent.OperationContext(giftTable,
				InventoryComponent.OperationContext.EReason.Shop, InventoryComponent.OperationContext.EInteraction.OnlyIfError,
				0, false, null, false, null, false, "", GameObject);

			// Check in advance if deposit will be successful
			if(!Inventory.CanDeposit(giftTable, validate: true, context: depositCtx)) return RespondError(new GameError());

			// Retrieve price
			var costTable = item.CostTable;

			// Withdraw cost
			var opContext = new InventoryComponent.OperationContext(costTable,
				InventoryComponent.OperationContext.EReason.Shop, InventoryComponent.OperationContext.EInteraction.OnlyIfError,
				0, false, null, false, null, true, "", GameObject);
			
			var opResult = await Inventory.WithdrawAsync(opContext);
			if (!opResult.IsSuccess) return RespondError();

			// Deposit gift
			Inventory.Deposit(depositCtx);

			// Update amount
			item.amount--;

			// Notify purchase
			OnItemUpdated?.Invoke(item);
			OnItemPurchased?.Invoke(item);

			// TRACK
			_TRACK_Purchase(item, costTable);

			return new RequestResponse();
		}

		/// <summary>
		/// A null item maps to index -1, which fails the lookup and returns an error.
		/// </summary>
		public virtual Task PurchaseItem(IItem item) => RunOrQueueAsync(() => _PurchaseItem(item?.Index ?? -1));

		/// <summary>
		/// The cost is read before _RefreshItems increments the counter, so this refresh is billed
		/// at its own tier.
		/// </summary>
		async Task<RequestResponse> _ManualRefresh()
		{
			bool isManualRefresh = true;

			if(!CanRefresh) return RespondError(new GameError());
			if(Inventory == null) return RespondError(new GameError());

			// Retrieve price
			var costTable = RefreshCost;

			// Withdraw cost
			var opContext = new InventoryComponent.OperationContext(costTable,
				InventoryComponent.OperationContext.EReason.Shop, InventoryComponent.OperationContext.EInteraction.OnlyIfError,
				0, false, null, false, null, true, "", GameObject,
				trackName: InventoryComponent.OperationContext.TRACK_SHOP_REFRESH);
			
			var opResult = await Inventory.WithdrawAsync(opContext);
			if (!opResult.IsSuccess) return RespondError(new GameError());

			// Action
			_RefreshItems(isManualRefresh); // Synchronous
			OnItemsRefreshed?.Invoke();
			OnNextRefreshUpdated?.Invoke();
			
			return new RequestResponse();
		}

		public void ManualRefresh() => TryRun(() => _ManualRefresh());

		/// <summary>
		/// Stamping with NextRefresh turns the new-item bubble off until the next refresh moves
		/// NextRefresh past it.
		/// </summary>
		public void SetItemsSeen() {
			__SeenTimestamp = __NextRefresh;
			UpdateBubble(EBubbleType.NewItemAvail, false);
		}

		protected override void AddedToMap()
		{
			base.AddedToMap();
			if (IsOperational)
			{
				_Init();
			}
		}

		protected override bool RequiresBubble(EBubbleType type)
		{
			if (type == EBubbleType.NewItemAvail && __SeenTimestamp < __NextRefresh)
				return true;

			return base.RequiresBubble(type);
		}

		public override void OnAddNewBuildingResponse(AddNewBuildingResponse response) {
			base.OnAddNewBuildingResponse(response);
			if (response.IsSuccessful) _Init();
		}

		/// <summary>
		/// A shop that is not yet operational waits for a level-up before initializing.
		/// </summary>
		protected override void OnReady() {
			base.OnReady();

			if (!IsOperational) {
				PlayerProfileComponent.SafeLoader.OnLoad(this, player => {
					player.OnPlayerLeveledUp += Player_OnPlayerLeveledUp_OperationalCheck;
				});
			} else {
				_Init();
			}
		}

		/// <summary>
		/// Cancels both scheduled callbacks and any level-up handlers so an unready shop stops
		/// rolling.
		/// </summary>
		protected override void OnUnready() {
			CancelUpdate(_UpdateItems);
			CancelUpdate(_WarnGracePeriodStarts);

			PlayerProfileComponent.SafeLoader.CancelOnLoad(this, p => {
				p.OnPlayerLeveledUp -= Player_OnPlayerLeveledUp_OperationalCheck;
				p.OnPlayerLeveledUp -= Player_OnPlayerLeveledUp_ItemUnlockCheck;
			});

			base.OnUnready();
		}

		/// <summary>
		/// Detaches itself before initializing so _Init runs only once from this path.
		/// </summary>
		void Player_OnPlayerLeveledUp_OperationalCheck(int previousLevel, int newLevel) {
			if (IsOperational) {
				PlayerProfileComponent.SafeLoader.GetInst(this).OnPlayerLeveledUp -= Player_OnPlayerLeveledUp_OperationalCheck;
				_Init();
			}
		}

		/// <summary>
		/// Sockets that turned Empty after a level-up are newly unlocked sockets and get filled;
		/// the recheck decides whether to keep listening.
		/// </summary>
		void Player_OnPlayerLeveledUp_ItemUnlockCheck(int previousLevel, int newLevel) {
			foreach (Item item in __Items.Where(i => i.State == EItemState.Empty)) _FillItem(item);
			_CheckForItemUnlock();
		}
		/// <summary>
		/// Records one transaction with the cost table spent and one unit of the item's token
		/// received.
		/// </summary>
		protected void _TRACK_Purchase(IItem item, ITokenTable costTable) {
			// GameEvent
			new GameEvent("transaction")
				.AddPlayerProgress(Player)
				.AddTransaction("purchase", "ShopPurchase", this)
				.AddProduct("productsSpent", costTable, added: false)
				.AddProduct("productsReceived", item.Token, 1, added: false)
				.Record();
		}
	}
}

/*
 * Extends the platform IAP store with the game's pack catalog, purchase flow, inventory crediting
 * and analytics. A store refresh waits for the level to load and for game data, then rebuilds the
 * cached SC, HC and bundle lists that the Pack properties expose; offline items arrive separately
 * through UpdateOfflineItems. A purchase starts at BuyItem(GameItemData): offline bundles are paid
 * for in game currency, and everything else goes to the base store. The base store answers through
 * PurchaseCompleted or PurchaseFailed, whose handlers credit the inventory, record events and
 * raise OnPurchaseProcessCompleted. _transactionInProgress counts open store transactions,
 * lastTransactionID stops an immediately repeated completion, and the IFastAccess members give
 * numbered access to the fields and properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixtarex.DeltaDNA;
using Ixtarex.Util;
using Game.Components.CRM;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using System.Threading.Tasks;
using EngineOnline.Engine;
using System.Threading;
using System.Runtime.CompilerServices;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils.TokenTables;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Logs;
using Game.Components.Scene;
using Ixtarex.Aspects;

namespace Game
{
	public class GameIapStoreComponent : IapStoreComponent, IFastAccess
	{
		#region SafeLoader Support

		/// <summary>
		/// RaiseLoad publishes this instance in OnPostStart and ClearInstance withdraws it in
		/// OnStop, so the loader only holds the component while it is running.
		/// </summary>
		public static Utils.SafeLoader<GameIapStoreComponent> SafeLoader { get; } = new Utils.SafeLoader<GameIapStoreComponent>();

		#endregion

		/// <summary>
		/// Raised by BuyItem(string) before calling the base store. It is lowered on
		/// IapStoreComponent.Exception, on a completion that carries AdditionalData, and on a
		/// failed trackPurchase. Every decrement is guarded so the value never goes below zero.
		/// </summary>
		private int _transactionInProgress = 0;
		/// <summary>
		/// Replaced only by OnStoreRefreshed, and only when the refresh carries items. It is the
		/// source for the SC, HC, premium and bundle views and for item lookups by id.
		/// </summary>
		private IReadOnlyList<StoreData.ItemData> _items = new List<StoreData.ItemData>();
		private IReadOnlyList<OfflineStoreItem> _offlineItems = new List<OfflineStoreItem>();

		/// <summary>
		/// Built on first use inside the synchronized GetGameIapStoreComponentFastToken and shared
		/// by all instances.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public event ErrorDelegate OnError;
		public event EventHandler<NativePopupEventArgs> OnNativePopupTriggered;
		public event EventHandler<GamePurchaseCompletedArg> OnStorePurchaseCompleted;
		public event EventHandler OnOfflinePurchaseSucceed;
		public event EventHandler OnPurchaseProcessCompleted;

		public delegate void ErrorDelegate(PurchaseResult result);

		/// <summary>
		/// Compared at the start of OnPurchaseCompletedAsync and set only after the inventory,
		/// profile and completion events are handled, so a completion that returns early leaves it
		/// unchanged.
		/// </summary>
		uint lastTransactionID = 0;

		/// <summary>
		/// ItemData is the first pack in AllPacks whose BaseId matches, or null when none does.
		/// </summary>
		public class NativePopupEventArgs : EventArgs
		{
			public NativePopupEventArgs(GameItemData itemData, string popupTemplate)
			{
				ItemData = itemData;
				PopupTemplate = popupTemplate;
			}

			public GameItemData ItemData { get; private set; }
			public string PopupTemplate { get; private set; }
		}

		public GameCRMAssetsComponent AssetMgr => GetComponent<GameCRMAssetsComponent>();

		/// <summary>
		/// Items is null for a failed offline purchase. RefundPenalitiesHC is the hard currency
		/// taken for refunded tools the player no longer had. ResumeTransaction is true when the
		/// completion carried no PackId.
		/// </summary>
		public class GamePurchaseCompletedArg : EventArgs
		{
			public GamePurchaseCompletedArg(IReadOnlyList<BundleItem> items, bool success = true, int refundPenalitiesHC = 0, bool resumeTransaction = false)
			{
				Items = items;
				Success = success;
				RefundPenalitiesHC = refundPenalitiesHC;
				ResumeTransaction = resumeTransaction;
			}

			public int RefundPenalitiesHC { get; private set; }
			public IReadOnlyList<BundleItem> Items { get; private set; }
			public bool Success { get; private set; }
			public bool ResumeTransaction { get; private set; }
		}

		/// <summary>
		/// Each read materialises a new list in a fixed order: SC, HC, bundles, premium, HC shop,
		/// offline. Property getters run on every read, so premium and HC shop are rebuilt each
		/// time.
		/// </summary>
		public IReadOnlyList<GameItemData> AllPacks => PackSC.Concat<GameItemData>(PackHC).Concat(PackBundle).Concat(PremiumBundle).Concat(PackHCShop).Concat(OfflineBundle).ToList();

		public bool HasAnySCPromo => PackSC.Where(p => p.HasPromo()).Any();
		private List<GameSingleItemData> _packSC;
		/// <summary>
		/// Built lazily from the SC items of the current store data and cached until
		/// OnStoreRefreshed rebuilds it. The last argument is the previous list, which is always
		/// null on this lazy path.
		/// </summary>
		public IReadOnlyList<GameSingleItemData> PackSC
		{
			get { return _packSC ?? (_packSC = GameSingleItemData.FromItemDataList(_items.Where(i => i.IsSCPack()).ToList(), AssetMgr, GameDll.World.GetPlayerProfile(FedId), _packSC)); }
		}

		public bool HasAnyHCPromo => PackHC.Where(p => p.HasPromo()).Any();
		private List<GameSingleItemData> _packHC;
		public IReadOnlyList<GameSingleItemData> PackHC
		{
			get { return _packHC ?? (_packHC = GameSingleItemData.FromItemDataList(_items.Where(i => i.IsHCPack()).ToList(), AssetMgr, GameDll.World.GetPlayerProfile(FedId), _packHC)); }
		}

		private List<GameBundleItemData> _premiumBundle;
		/// <summary>
		/// Rebuilt from _items on every read; the field only keeps the latest result.
		/// </summary>
		public IReadOnlyList<GameBundleItemData> PremiumBundle =>
			_premiumBundle = GameBundleItemData.FromItemDataList(_items.Where(i => i.IsPremium()).ToList(), AssetMgr, GameDll.World.GetPlayerProfile(FedId), null);

		private List<GameBundleItemData> _packHCShop;
		/// <summary>
		/// Rebuilt on every read from the offline items that pass IsHCShopItem.
		/// </summary>
		public IReadOnlyList<GameBundleItemData> PackHCShop
		{
			get { return _packHCShop = GameBundleItemData.FromOfflineItemDataList(_offlineItems.Where(i => i.IsHCShopItem()).ToList(), AssetMgr, GameDll.World.GetPlayerProfile(FedId), null); }
		}

		private List<GameBundleItemData> _packBundle;
		/// <summary>
		/// When nothing is cached, the getter builds and caches only the store bundles and returns
		/// them. Once cached, each read returns a new list of the cached store bundles followed by
		/// OfflineBundle.
		/// </summary>
		public IReadOnlyList<GameBundleItemData> PackBundle
		{
			get { return _packBundle?.Concat(OfflineBundle).ToList() ?? (_packBundle = GameBundleItemData.FromItemDataList(_items.Where(i => i.IsBundle()).ToList(), AssetMgr, GameDll.World.GetPlayerProfile(FedId), _packBundle)); }
		}

		private List<GameBundleItemData> _offlineBundle;
		/// <summary>
		/// Built once from all offline items and then reused. After that, only UpdateOfflineItems
		/// replaces it.
		/// </summary>
		public IReadOnlyList<GameBundleItemData> OfflineBundle =>
			_offlineBundle = _offlineBundle ?? GameBundleItemData.FromOfflineItemDataList(_offlineItems, AssetMgr, GameDll.World.GetPlayerProfile(FedId), null);

		private GameMessagingManager _messagingManager => World.GetGlobalComponent<GameMessagingManager>();

		#region IUpdatableComponent implementation

		/// <summary>
		/// The handlers are attached before base.OnStart runs, so any event the base raises while
		/// starting already reaches them.
		/// </summary>
		public override void OnStart()
		{
			PurchaseCompleted += OnPurchaseCompleted;
			PurchaseFailed += OnPurchaseFailed;
			StoreRefreshed += OnStoreRefreshed;
			base.OnStart();
		}

		/// <summary>
		/// After the instance is published to SafeLoader, OnPurchaseProcessCompleted is raised once
		/// with no purchase behind it.
		/// </summary>
		public override void OnPostStart()
		{
			base.OnPostStart();
			SafeLoader.RaiseLoad(this);
			TriggerPurchaseProcessCompleted();
		}

		/// <summary>
		/// Detaches exactly the handlers added in OnStart before base shutdown runs.
		/// </summary>
		public override void OnStop()
		{
			SafeLoader.ClearInstance(this);
			PurchaseCompleted -= OnPurchaseCompleted;
			PurchaseFailed -= OnPurchaseFailed;
			StoreRefreshed -= OnStoreRefreshed;
			base.OnStop();
		}

		#endregion
		/// <summary>
		/// Waits for the client's LoadLevelAndSyncTask, so the base refresh, and with it
		/// OnStoreRefreshed, only runs once the level is loaded and synced.
		/// </summary>
		protected async Task RaiseStoreRefreshedTask(string data)
		{
			var client = EngineOnline.Engine.ClientModeExtension.GetClient(World) as Game.Online.GameClientComponent;
			await client.LoadLevelAndSyncTask;
			base.RaiseStoreRefreshed(data);
		}
		/// <summary>
		/// Runs the refresh as a fire-and-forget task so the caller is not blocked while the level
		/// loads.
		/// </summary>
		protected override void RaiseStoreRefreshed(string data)
		{
			MoreAsync.FireAndForgetTask(RaiseStoreRefreshedTask(data));
		}

		#region CRM Methods

		/// <summary>
		/// Returns true only when the list is non-empty and every id resolves in Tokens.Table. The
		/// loop keeps going after a miss so every missing id gets logged; for example, ["a","x"]
		/// with "x" unknown logs "x" and returns false.
		/// </summary>
		public bool ItemIsValid(string name, IReadOnlyList<string> bundleItems)
		{
			if (bundleItems.Count == 0)
				return false;

			var allValid = true;
			foreach (var item in bundleItems)
			{
				var token = Tokens.Table.GetByKey(item)?.Data;
				allValid = token == null ? false : allValid;

				if (token == null)
					Log.Info("BUY: Can't find token by id " + item + " for item: " + name, "[IAP]");
			}
			return allValid;
		}

		private void TriggerPurchaseProcessCompleted()
		{
			OnPurchaseProcessCompleted?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Rejects the purchase up front when there is no inventory or a reward token is unknown.
		/// In that case it signals process completion and raises OnError with Unavailable.
		/// </summary>
		public async Task BuyItem(GameItemData item, CancellationToken ct)
		{
			var Inventory = World.GetGlobalComponent<InventoryComponent>();

			if (Inventory == null || !ItemIsValid(item.Id, item.CRMData.Items.Select(x => x.Token.Id).ToList()))
			{
				TriggerPurchaseProcessCompleted();
				OnError?.Invoke(PurchaseResult.Unavailable);
				return;
			}

			// userJson is set before either purchase path runs. It holds a snapshot of inventory
			// tokens plus keyMapping, which pairs each store currency key with the inventory token
			// id it corresponds to.
			var userData = new JObject();
			var keyMapping = new JObject();
			keyMapping.Add("HARD_CURRENCY", "currencies_hardcurrency");
			keyMapping.Add("SOFT_CURRENCY_1", "currencies_softcurrency");
			keyMapping.Add("SOFT_CURRENCY_2", "keys_keys");
			keyMapping.Add("SOFT_CURRENCY_3", "currencies_bpcurrency");
			keyMapping.Add("PROGRESS_INDEX", "playerlevel_level");
			userData.Add("keyMapping", keyMapping);
			userData.Add("inventory", JToken.FromObject(Inventory.__Tokens));
			userJson = userData.ToString();

			if (item.CRMData.IsOffline)
				await BuyOfflineItem(item.Id);
			else
				await BuyItem(item.Id, ct);
		}

		/// <summary>
		/// The bundle is looked up again to fill the completion event. Process completion is raised
		/// before OnStorePurchaseCompleted, and OnOfflinePurchaseSucceed fires only on success.
		/// </summary>
		private async Task<bool> BuyOfflineItem(string bundleID)
		{
			var success = await BuyOfflineItemRequest(bundleID);
			var offlineBundle = _offlineBundle.FirstOrDefault(x => x.Id == bundleID);

			TriggerPurchaseProcessCompleted();

			OnStorePurchaseCompleted?.Invoke(this, new GamePurchaseCompletedArg(success ? offlineBundle.Items : null, success));

			if (success)
			{
				OnOfflinePurchaseSucceed?.Invoke(this, null);
			}
			return success;
		}

		/// <summary>
		/// Returns false, after signalling process completion, when the bundle id is not among the
		/// offline bundles. Otherwise it asks the inventory to spend the cost and grant the items
		/// in one ProcessIAP call.
		/// </summary>
		private async Task<bool> BuyOfflineItemRequest(string bundleID)
		{
			var success = false;
			var offlineBundle = _offlineBundle.FirstOrDefault(x => x.Id == bundleID);

			if (offlineBundle == null)
			{
				TriggerPurchaseProcessCompleted();
				return success;
			}

			var Inventory = World.GetGlobalComponent<InventoryComponent>();

			// The price is cast to int, so a fractional price is truncated; 49.9 becomes a cost of
			// 49.
			var price = (int)offlineBundle.Pricing.Price;
			var costTable = new BaseTokenTable();
			costTable.Add(offlineBundle.Pricing.Currency, price);
			var currencyTable = new BaseTokenTable();

			var playerProfile = World.GetPlayerProfile(FedId);
			// Items whose token is null or invalid are left out of the grant rather than failing
			// the purchase.
			foreach (var item in offlineBundle.Items)
			{
				var token = item.Token;
				if (token != null && token.IsValid)
				{
					currencyTable.Add(token, item.Quantity);
				}
			}

			success = await Inventory.ProcessIAP(currencyTable, costTable, offlineBundle);

			return success;
		}

		/// <summary>
		/// The counter is raised before the base call, and a successful call leaves it raised until
		/// the store reports the result. Only IapStoreComponent.Exception is caught here; it lowers
		/// the counter and ends the purchase flow.
		/// </summary>
		public override async Task BuyItem(string item, CancellationToken ct)
		{
			try
			{
				_transactionInProgress++;
				Log.Info(item, "[BuyItem] ");
				await base.BuyItem(item, ct);
			}
			catch (IapStoreComponent.Exception)
			{
				_transactionInProgress = GameMath.Max(0, _transactionInProgress - 1);
				TriggerPurchaseProcessCompleted();
			}
		}

		/// <summary>
		/// A StoreError also forces a CRM refresh on the player profile. Listeners see process
		/// completion before the OnError result.
		/// </summary>
		private void OnPurchaseFailed(object sender, PurchaseFailedArgs e)
		{
			if (e.Result == PurchaseResult.StoreError)
			{
				var playerProfile = World.GetProfileComponent<PlayerProfileComponent>(FedId);
				playerProfile.ForceRefreshCRM();
			}

			TriggerPurchaseProcessCompleted();

			OnError?.Invoke(e.Result);
		}

		/// <summary>
		/// Converts the credited token table into BundleItem entries. The purchase-completed event
		/// is raised before process completion.
		/// </summary>
		private void TriggerPurchaseCompleted(BaseTokenTable items, int refundPenalitiesHC, bool resumeTransaction)
		{
			OnStorePurchaseCompleted?.Invoke(this, new GamePurchaseCompletedArg(items.Select(x => new BundleItem(x.Token, x.Amount)).ToList(), true, refundPenalitiesHC, resumeTransaction));
			TriggerPurchaseProcessCompleted();
		}

		/// <summary>
		/// Debug-menu action. It loads the inventory section from storage and lowers the stored SC
		/// value by 100, treating a missing value as 0 so the result is -100. It then saves and
		/// calls CheckInventoryRemote.
		/// </summary>
		[Ixtarex.Engine.UI.Diagnostics.Debug("CRM")]
		public static async void DEBUG_Refund100SC()
		{
			var iapStore = GameDll.World.EnumerateActiveComponents<GameIapStoreComponent>().FirstOrDefault();
			var storageService = iapStore?.Session?.GetService<StorageService>();
			var systemInventory = storageService?.GetProfile()?.GetProfileSection<InventorySection>("inventory");
			if (systemInventory != null)
			{
				await systemInventory.Load(GameDll.World.CancellationToken);

				int prevSCValue = 0;
				if (systemInventory.JsonProfile[Token.SCToken.Id] != null)
				{
					prevSCValue = systemInventory.JsonProfile[Token.SCToken.Id].Value<int>();
				}
				systemInventory.JsonProfile[Token.SCToken.Id] = prevSCValue - 100;
				await systemInventory.Save(GameDll.World.CancellationToken);
				iapStore.CheckInventoryRemote();
			}
		}

		/// <summary>
		/// The event handler stays synchronous; the crediting work runs as a fire-and-forget task.
		/// </summary>
		private void OnPurchaseCompleted(object sender, PurchaseCompletedArgs e) => MoreAsync.FireAndForgetTask(OnPurchaseCompletedAsync(sender, e));

		/// <summary>
		/// Credits one store completion. The diff is turned into a token table, refund penalties
		/// are added, the table is applied in one ProcessIAP call, the pack purchase and profile
		/// are saved, and then events are raised and analytics recorded. It returns without doing
		/// anything when there is no player profile.
		/// </summary>
		private async Task OnPurchaseCompletedAsync(object sender, PurchaseCompletedArgs e)
		{
			if (e.TransactionID == lastTransactionID)
			{
				return; //Don't process IAP twice
			}

			var inventory = World.GetGlobalComponent<InventoryComponent>();
			var packTable = new BaseTokenTable();
			var transactionTable = new BaseTokenTable();
			var refundPenalitiesHC = 0;

			var playerProfile = World.GetPlayerProfile(FedId);
			if (playerProfile == null)
				return;

			// A completion counts as a refund when any diff value is negative. A null Diff makes
			// the comparison false.
			var isRefund = e.Diff?.Any(x => x.Value < 0) == true;

			// Fills packTable with the scaled diff and returns the hard currency owed for tools
			// that could not be removed.
			refundPenalitiesHC = ProcessPackItems(e, inventory, packTable, playerProfile);


			transactionTable.FastAdd(packTable);
			// The penalty is stored as a negative HC amount; a penalty of 30 adds HC -30 to the
			// transaction.
			if (refundPenalitiesHC > 0)
			{
				transactionTable.Add(Token.HCToken, -refundPenalitiesHC);
			}

			await inventory.ProcessIAP(transactionTable);

			// The player level is recorded with the pack so a later refund of the same pack can be
			// scaled at the level it was bought at (see ProcessPackItems).
			if (!string.IsNullOrEmpty(e.PackId))
			{
				playerProfile.AddIAPPackBought(new PlayerProfileComponent.IAPPackInfo()
				{
					PackId = e.PackId,
					FullPackId = e.FullPackId,
					TransactionTime = ServerTime.Now,
					PlayerLevel = playerProfile.Level
				});
			}

			World.GetProfileComponent<PlayerProfileComponent>(FedId).Save(true);

			// A completion without a PackId is reported as a resumed transaction.
			TriggerPurchaseCompleted(packTable, refundPenalitiesHC, e.PackId == null);

			lastTransactionID = e.TransactionID;

			// For a refund, each applied amount is negated into productsSpent, so an HC entry of
			// -30 is reported as 30 spent. productsReceived stays empty.
			if (isRefund)
			{
				var ProductBought = new Product();
				var ProductSpent = new Product();

				transactionTable.ForEach(c =>
					ProductSpent.AddToken(c.Token, -c.Amount));

				new GameEvent("transaction")
					.AddPlayerProgress(playerProfile)
					.AddParam("transactionName", "IAP Restore")
					.AddParam("transactionType", "PURCHASERESTORE")
					.AddParam("productsReceived", ProductBought)
					.AddParam("productsSpent", ProductSpent).Record();
			}
			else
			{

				// The product id is "id-name" when item_id matches a store item, the raw item_id
				// otherwise, and "restored purchase" when there is no AdditionalData. Only the
				// AdditionalData branch lowers the transaction counter.
				var productId = "";
				if (e.AdditionalData != null)
				{

					var transactionJson = Json.LoadObject(e.AdditionalData);

					if (_transactionInProgress > 0)
						_transactionInProgress--;

					var itemId = transactionJson.SafeGetString("item_id");

					StoreData.ItemData item = _items?.FirstOrDefault(i => i.Id == itemId);
					if (item != null)
						productId = item.Id + "-" + item.Name;
					else
						productId = itemId;
				}
				else
					productId = "restored purchase";

				var gameEvent = new GameEvent("flowIAP")
						.AddPlayerProgress(playerProfile)
						.AddParam("actionIAP", "Add to Inventory")
						.AddParam("locationIAP", "IAPPopup")
						.AddParam("productID", productId);
				DDNA.Instance?.RecordEvent(gameEvent);
			}
		}

		/// <summary>
		/// Turns the store diff into scaled inventory changes. Keys that do not resolve to a token
		/// are skipped. Positive values are scaled at the current level. The returned value is the
		/// HC penalty summed over all tools.
		/// </summary>
		private int ProcessPackItems(PurchaseCompletedArgs e, InventoryComponent inventory, BaseTokenTable packTable, PlayerProfileComponent playerProfile)
		{
			var refundPenalitiesHC = 0;

			foreach (var item in e.Diff)
			{
				// The level is reset for each entry because a negative entry may replace it with
				// the purchase level.
				var level = playerProfile.Level;

				var useTokenAsIs = true; // se if we should override the token value, used by blueprint compensation
				var token = item.Key.ToToken();

				if (token != null)
				{
					var currentValue = inventory.GetToken(token);
					var value = item.Value;

					if (value < 0)
					{
						// For a negative entry, the level is taken from the last recorded purchase
						// of this pack when there is one, so the removal is scaled the same way
						// the grant was.
						var matchingIapPack = playerProfile.FindLastPurchaseOfPack(e.PackId);
						level = matchingIapPack.PackId != null ? matchingIapPack.PlayerLevel : level;

						// if item is Blueprint we convert is to BPCurrency
						if (token.Type == Token.EType.Blueprint)
						{
							// A blueprint removal is charged as BP currency instead of removing
							// the blueprint itself. For example, -2 blueprints with a shop cost of
							// 50 become -100 BP, which is then scaled.
							var BpToken = "currencies_bpcurrency".ToToken();
							var BpAmount = value * token.ShopCostAmount;
							packTable.Add(BpToken, IapPlayerBonus.GetTokenScaled(BpToken, level, BpAmount));
							useTokenAsIs = false;
						}// IAP dropped OW Tools certain people had bought above the inventory capacity!! Change to max OW Capacity, lost tools will be substracted to HC)
						else if (token.Type == Token.EType.Tool)
						{
							// If the player holds fewer tools than are being removed, only the
							// held amount is removed and the shortfall is charged in HC. Holding 3
							// against a -5 removal with BuyQuantity 10 removes 3 and adds a
							// penalty of 20.
							if (currentValue < Math.Abs(value))
							{
								var diff = Math.Abs(value) - currentValue;
								value = -currentValue;
								refundPenalitiesHC += diff * (int)token.BuyQuantity;
								useTokenAsIs = true;
							}
						}
					}

					if (useTokenAsIs)
						packTable.Add(token, IapPlayerBonus.GetTokenScaled(token, level, value));
				}

			}

			return refundPenalitiesHC;
		}

		/// <summary>
		/// Records analytics only; the inventory is changed elsewhere. On Ok with a known item it
		/// reports a purchase transaction and a flowIAP event. On any other result it lowers the
		/// counter and records an error plus a flowIAP event.
		/// </summary>
		protected override void trackPurchase(JObject transactionJson, JObject storeITemsJson, string transactionMessage, int result)
		{
			if (result == (int)PurchaseResult.Ok)
			{
				var packTable = new BaseTokenTable();
				var playerProfile = World.GetPlayerProfile(FedId);

				var itemId = storeITemsJson.SafeGetString("item_id");
				// When the store item id is unknown, nothing is recorded for an Ok result.
				var item = _items?.FirstOrDefault(i => i.Id == itemId);
				if (item == null)
					return;

				var transactionId = transactionJson.SafeGetString("id");

				if (string.IsNullOrEmpty(transactionId))
				{
					transactionId = transactionJson.Properties().First().Name;
				}

				bool isRedeemCode = transactionJson.SafeGetBool("isRedeemCode", false);
				bool isRestore = transactionJson.SafeGetBool("is_restore", false);

				string[] components = transactionId.Split('_');
				transactionId = string.Join("_", components.Take(components.Length - 1));

				bool hasNegativeValue = false;

				// Rewards are scaled at the player's current level. Any negative quantity in the
				// bundle stops the whole purchase report.
				foreach (var bundleItem in item.BundleItems)
				{
					var token = bundleItem.Item.ToToken();
					if (token != null)
					{
						packTable.Add(token, IapPlayerBonus.GetTokenScaled(token, playerProfile.Level, bundleItem.Quantity));
						hasNegativeValue = (bundleItem.Quantity < 0) ? true : hasNegativeValue;
					}
				}

				if (!hasNegativeValue)
				{
					var ProductBought = new Product();
					ProductBought.AddTokens(packTable, false);

					var ProductSpent = new Product();
					// The spent side is the real-money price of the item's current pricing,
					// converted through Product.ConvertCurrency.
					ProductSpent.SetRealCurrency(item.Pricing.CurrencyCode, Product.ConvertCurrency(item.Pricing.CurrencyCode, (decimal)item.Pricing.Current.Price));

					var transaction = new GameEvent("transaction")
					   .AddPlayerProgress(playerProfile)
					   .AddParam("transactionName", item.HasPromo ? "IAP_PURCHASE_PROMOTION" : "IAP Purchase")
					   .AddParam("transactionID", string.Format("{0}", item.Sku))
					   .AddParam("productID", item.Id + "-" + item.Name)
					   .AddParam("transactionType", "PURCHASE")
					   .AddParam("productsReceived", ProductBought)
					   .AddParam("productsSpent", ProductSpent)
					   .AddParam("transactionLocation", "store")
					   .AddParam("entryID", item.Id);

					// Each platform adds its own receipt fields and server label. Android keeps
					// only the SKU-based transactionID; the other platforms also add one taken
					// from the store JSON.
					switch (Ixtarex.Engine.PlatformInfo.CurrentPlatform)
					{
						case Ixtarex.Engine.PlatformInfo.PlatformType.Android:
							transaction.AddParam("transactionReceipt", transactionJson.SafeGetString("store_certificate"))
							.AddParam("transactionReceiptSignature", transactionJson.SafeGetString("store_signature"))
							.AddParam("transactionServer", "GOOGLE");
							break;

						case Ixtarex.Engine.PlatformInfo.PlatformType.iOS:
							transaction.AddParam("transactionID", transactionJson.SafeGetString("original_transaction_identifier"))
							.AddParam("transactionReceipt", transactionJson.SafeGetString("transaction_receipt"))
							.AddParam("transactionServer", "APPLE");
							break;

						case Ixtarex.Engine.PlatformInfo.PlatformType.Steam:
							transaction.AddParam("transactionID", transactionJson.SafeGetString("transaction_id"))
							.AddParam("transactionReceipt", transactionJson.SafeGetString("store_certificate"))
							.AddParam("transactionServer", "VALVE");
							break;

						case Ixtarex.Engine.PlatformInfo.PlatformType.UWP:
							transaction.AddParam("transactionID", transactionJson.SafeGetString("transaction_id"))
							.AddParam("transactionReceipt", transactionJson.SafeGetString("store_certificate"))
							.AddParam("transactionServer", "WINDOWS");
							break;

						case Ixtarex.Engine.PlatformInfo.PlatformType.Win32:
							transaction.AddParam("transactionID", transactionJson.SafeGetString("transaction_id"))
							.AddParam("transactionReceipt", transactionJson.SafeGetString("store_certificate"))
							.AddParam("transactionServer", "WINDOWS");
							break;

						default:
							transaction.AddParam("transactionID", transactionJson.SafeGetString("transaction_id"))
							.AddParam("transactionReceipt", transactionJson.SafeGetString("store_certificate"))
							.AddParam("transactionServer", "UNKNOWN");
							break;
					}
					// Reporting is skipped for developer profiles and for the "mdb" data center
					// unless EnableIAPTrackingForDeveloper is set. A null profile is always
					// reported.
					if (!(playerProfile != null && (playerProfile.IsDeveloper || atlas.Gaia.GetDataCenter() == "mdb")) || GameDDNAComponent.EnableIAPTrackingForDeveloper)
					{
						DDNA.Instance?.RecordEvent(transaction);
						(DDNA.Instance as GameDDNAComponent)?.OnPurchasedCompleted?.Invoke(item.Id + "-" + item.Name, item.Pricing.Current.Price, item.Pricing.CurrencyCode, 1);

						var gameEvent = new GameEvent("flowIAP")
							.AddPlayerProgress(playerProfile)
							.AddParam("actionIAP", "Purchase")
							.AddParam("locationIAP", "IAPPopup")
							.AddParam("productID", item.Id + "-" + item.Name);
						DDNA.Instance?.RecordEvent(gameEvent);
					}
				}
			}
			else
			{
				if (_transactionInProgress > 0)
					_transactionInProgress--;

				var playerProfile = World.GetPlayerProfile(FedId);

				// Each JSON or message field is cut to 510 characters before it is attached to the
				// error event.
				var errorLog = new GameEvent("errorMessage")
						.AddPlayerProgress(playerProfile)
						.AddParam("errorName", "IAP purchase failed")
						.AddParam("errorType", result.ToString())
						.AddParam("errorMsg1", transactionJson?.ToCompactString().WithMaxLength(510))
						.AddParam("errorMsg2", storeITemsJson?.ToCompactString().WithMaxLength(510))
						.AddParam("errorMsg3", transactionMessage?.WithMaxLength(510))
						.AddParam("autoreconnect", 0);
				DDNA.Instance?.RecordEvent(errorLog);

				// Canceled is reported as "Canceled"; every other non-Ok result is reported as
				// "Error".
				string actionIAP = result == (int)PurchaseResult.Canceled ? "Canceled" : result == (int)PurchaseResult.Ok ? "Error" : "Error";

				var gameEvent = new GameEvent("flowIAP")
						.AddPlayerProgress(playerProfile)
						.AddParam("actionIAP", actionIAP)
						.AddParam("locationIAP", "IAPPopup")
						.AddParam("productID", "none");
				DDNA.Instance?.RecordEvent(gameEvent);
			}
		}
		#endregion

		#region GAME Methodss

		/// <summary>
		/// Looks the pack up by BaseId across AllPacks; listeners get a null ItemData when no pack
		/// matches.
		/// </summary>
		internal void TriggerNativePopup(string bundleId, string popupTemplate)
		{
			OnNativePopupTriggered?.Invoke(this, new NativePopupEventArgs(AllPacks.FirstOrDefault(x => x.BaseId == bundleId), popupTemplate));
		}

		private void OnPlayerLeveledUp(int previousLevel, int newLevel)
		{
			_packSC = _packHC = null;
			_packBundle = null;
		}

		/// <summary>
		/// A null payload leaves the current offline items untouched. Otherwise the offline bundles
		/// are rebuilt, passing the previous list to the builder.
		/// </summary>
		internal void UpdateOfflineItems(OfflineStoreData data)
		{
			if (data == null) return;
			_offlineItems = data.Items;
			_offlineBundle = GameBundleItemData.FromOfflineItemDataList(_offlineItems, AssetMgr, GameDll.World.GetPlayerProfile(FedId), _offlineBundle);
		}

		/// <summary>
		/// When the refresh carries items, the SC, HC and bundle caches are rebuilt eagerly, each
		/// builder receiving its previous list. Store bundles in forced groups are then checked for
		/// completeness.
		/// </summary>
		private void OnStoreRefreshed(StoreRefreshedArgs e)
		{

			if (e.Data != null && e.Data.Items != null)
			{
				_items = e.Data.Items;
				var playerProfile = GameDll.World.GetPlayerProfile(FedId);

				_packSC = GameSingleItemData.FromItemDataList(_items.Where(i => i.IsSCPack()).ToList(), AssetMgr, playerProfile, _packSC);
				_packHC = GameSingleItemData.FromItemDataList(_items.Where(i => i.IsHCPack()).ToList(), AssetMgr, playerProfile, _packHC);

				_packBundle = GameBundleItemData.FromItemDataList(_items.Where(i => i.IsBundle()).ToList(), AssetMgr, playerProfile, _packBundle);

				// A group survives only if the number of its bundles that share the first one's
				// force count equals that count. For group 4 with a force count of 3 but only 2
				// bundles present, all of group 4 is removed from _packBundle.
				var toDelete = _packBundle.Where(b => b.BundleGroupForceCnt() > 0).ToList();
				while (toDelete.Count > 0)
				{
					var currentGroupId = toDelete[0].BundleGroupId();
					var currentGroupSize = toDelete[0].BundleGroupForceCnt();

					if (toDelete.Where(g => g.BundleGroupId() == currentGroupId && g.BundleGroupForceCnt() == currentGroupSize).Count() != toDelete[0].BundleGroupForceCnt())
					{
						_packBundle.RemoveAll(b => b.BundleGroupId() == currentGroupId);
					}

					// Every bundle of the group just checked is dropped from the work list, so
					// each pass makes progress and the loop ends.
					toDelete.RemoveAll(b => b.BundleGroupId() == currentGroupId);
				}
			}

			var pp = World.GetProfileComponent<PlayerProfileComponent>(FedId);
			// Seen promo ids that are no longer in the store are pruned. An empty or missing store
			// list skips this step, so a blank refresh does not clear the seen list.
			if (pp?.IAPPromoPackSeen != null && Data != null && Data.Items != null && Data.Items.Count > 0)
			{
				var currentIds = Data.Items.Select(i => i.Id).ToList();
				pp.IAPPromoPackSeen.RemoveAll(id => { return !currentIds.Contains(id); });
			}
		}

		/// <summary>
		/// Defers the refresh until GameDataComponent has loaded.
		/// </summary>
		void OnStoreRefreshed(object sender, StoreRefreshedArgs e)
		{
			GameDataComponent.SafeLoader.OnLoad(this, (GameDataComponent _) => OnStoreRefreshed(e));
		}

		public void MarkAllIAPAsSeen() => MarkIAPAsSeen(AllPacks.Select(p => p.Id).ToList());
		public void MarkIAPSCPackSeen() => MarkIAPAsSeen(PackSC.Select(p => p.Id).ToList());
		public void MarkIAPHCPackSeen() => MarkIAPAsSeen(PackHC.Select(p => p.Id).ToList());
		public void MarkIAPBundlePackSeen() => MarkIAPAsSeen(PackBundle.Select(p => p.Id).ToList());

		/// <summary>
		/// Marks each given pack that currently has a promo as seen. Its id is added to the profile
		/// once and its IsNewPromo flag is cleared. An empty list returns immediately.
		/// </summary>
		public void MarkIAPAsSeen(List<string> packIds)
		{
			if (packIds?.Count <= 0)
				return;

			var profile = World.GetProfileComponent<PlayerProfileComponent>(FedId);
			var matchingPacksWithPromo = AllPacks.Where(p => packIds.Contains(p.Id) && p.HasPromo());

			if (profile?.IAPPromoPackSeen != null && matchingPacksWithPromo.Count() > 0)
			{
				foreach (var matchingPackId in matchingPacksWithPromo.Where(p => !profile.IAPPromoPackSeen.Contains(p.Id)))
				{
					profile.IAPPromoPackSeen.Add(matchingPackId.Id);
					matchingPackId.IsNewPromo = false;
				}
			}
		}

		/// <summary>
		/// Returns true only for a bundle whose MenuPopupPath is non-empty. A grouped bundle (group
		/// id 0 or more, and neither a storage-upgrade nor a special-car bundle) shows every
		/// PackBundle entry in its group; any other bundle shows itself alone. Otherwise it returns
		/// false with an empty template and list.
		/// </summary>
		public bool GetPopUpTemplate(GameItemData item, out string template, out List<GameBundleItemData> shownItems)
		{
			shownItems = new List<GameBundleItemData>();
			template = "";

			if (item is GameBundleItemData)
			{
				template = item.MenuPopupPath();

				if (!string.IsNullOrEmpty(template))
				{
					if (!item.IsStorageUpgradeBundle() && !item.IsSpecialCarBundle() && item.BundleGroupId() >= 0)
					{
						shownItems = PackBundle.Where(p => p.BundleGroupId() == item.BundleGroupId()).ToList();
					}
					else
					{
						shownItems.Add(item as GameBundleItemData);
					}
					return true;
				}
			}
			return false;
		}
		#endregion


		#region za
		protected override IEnumerable<Signature> GetSignatures()
		{
			yield return new Signature("0.0.1", "SIGNATURE_PLACEHOLDER", 0ul, 0ul);
		}

		protected override uint[] GetSignatureKey()
		{
			return new uint[] { 0, 0, 0, 0 };
		}

		protected override IAPGameObject GetIapGameObject()
		{
			return new IAPGameObject("", "", "");
		}

		/// <summary>
		/// The check runs before base handling: when FedId changes to a value different from the
		/// session's FedId (null when there is no session), base.OnDestroy is called after the base
		/// has processed the change.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			var oldFedId = false;
			switch (propertyName)
			{
				case nameof(FedId):
					oldFedId = (string)FedId != (Session != null ? (string)Session.FedId : null);
					break;
			}

			base.OnPropertyChanged(propertyName);

			if (oldFedId)
			{
				base.OnDestroy();
			}
		}
		#endregion

		#region FastAccessio

		/// <summary>
		/// A non-zero level is forwarded to the base class one level down. Tokens 16 to 26 are
		/// computed properties, so writes to them are ignored, while 1 to 15 assign the matching
		/// field. Any other token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
			else switch (token)
			{
				case 16: break;
				case 17: break;
				case 18: break;
				case 19: break;
				case 20: break;
				case 21: break;
				case 22: break;
				case 23: break;
				case 24: break;
				case 25: break;
				case 26: break;
				case 1: OnError = (GameIapStoreComponent.ErrorDelegate)value; break;
				case 2: OnNativePopupTriggered = (System.EventHandler<GameIapStoreComponent.NativePopupEventArgs>)value; break;
				case 3: OnStorePurchaseCompleted = (System.EventHandler<GameIapStoreComponent.GamePurchaseCompletedArg>)value; break;
				case 4: OnOfflinePurchaseSucceed = (System.EventHandler)value; break;
				case 5: OnPurchaseProcessCompleted = (System.EventHandler)value; break;
				case 6: _transactionInProgress = (System.Int32)value; break;
				case 7: _items = (System.Collections.Generic.IReadOnlyList<EngineOnline.Engine.IapStoreComponent.StoreData.ItemData>)value; break;
				case 8: _offlineItems = (System.Collections.Generic.IReadOnlyList<EngineOnline.OnlinePlatform.OfflineStoreItem>)value; break;
				case 9: _packSC = (System.Collections.Generic.List<Game.Components.CRM.GameSingleItemData>)value; break;
				case 10: _packHC = (System.Collections.Generic.List<Game.Components.CRM.GameSingleItemData>)value; break;
				case 11: _premiumBundle = (System.Collections.Generic.List<Game.Components.CRM.GameBundleItemData>)value; break;
				case 12: _packHCShop = (System.Collections.Generic.List<Game.Components.CRM.GameBundleItemData>)value; break;
				case 13: _packBundle = (System.Collections.Generic.List<Game.Components.CRM.GameBundleItemData>)value; break;
				case 14: _offlineBundle = (System.Collections.Generic.List<Game.Components.CRM.GameBundleItemData>)value; break;
				case 15: lastTransactionID = (System.UInt32)value; break;
				default: throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Uses the same numbering as the map below and the same level forwarding as SetFastValue.
		/// Properties are evaluated on read, so tokens such as 17 or 22 build new lists.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			return level != 0 ? base.GetFastValueAtLevel(token, level - 1) : token switch
			{
				1 => OnError,
				2 => OnNativePopupTriggered,
				3 => OnStorePurchaseCompleted,
				4 => OnOfflinePurchaseSucceed,
				5 => OnPurchaseProcessCompleted,
				6 => (System.Object)_transactionInProgress,
				7 => _items,
				8 => _offlineItems,
				9 => _packSC,
				10 => _packHC,
				11 => _premiumBundle,
				12 => _packHCShop,
				13 => _packBundle,
				14 => _offlineBundle,
				15 => (System.Object)lastTransactionID,
				16 => AssetMgr,
				17 => AllPacks,
				18 => (System.Object)HasAnySCPromo,
				19 => PackSC,
				20 => (System.Object)HasAnyHCPromo,
				21 => PackHC,
				22 => PremiumBundle,
				23 => PackHCShop,
				24 => PackBundle,
				25 => OfflineBundle,
				26 => _messagingManager,
				_ => throw new FastAccessException(token),
			};
		}

		/// <summary>
		/// The synchronized attribute lets only one caller build the shared map. A key that is not
		/// in the map is resolved by the base class with level plus one.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetGameIapStoreComponentFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(26)
			{
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "OnError")] = 1,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "OnNativePopupTriggered")] = 2,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "OnStorePurchaseCompleted")] = 3,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "OnOfflinePurchaseSucceed")] = 4,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "OnPurchaseProcessCompleted")] = 5,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_transactionInProgress")] = 6,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_items")] = 7,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_offlineItems")] = 8,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_packSC")] = 9,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_packHC")] = 10,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_premiumBundle")] = 11,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_packHCShop")] = 12,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_packBundle")] = 13,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_offlineBundle")] = 14,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "lastTransactionID")] = 15,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "AssetMgr")] = 16,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "AllPacks")] = 17,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "HasAnySCPromo")] = 18,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "PackSC")] = 19,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "HasAnyHCPromo")] = 20,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "PackHC")] = 21,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "PremiumBundle")] = 22,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "PackHCShop")] = 23,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "PackBundle")] = 24,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "OfflineBundle")] = 25,
				[new FastTokenKey("[Game.dll]Game.GameIapStoreComponent", "_messagingManager")] = 26,
			};
			int fastTokenIndex;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastTokenIndex)) fastTokenIndex = EngineOnline.Engine.IapStoreComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else fastTokenIndex |= level << 24;
			return fastTokenIndex;
		}
		#endregion
	}
}

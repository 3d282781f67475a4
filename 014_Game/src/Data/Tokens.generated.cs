/*
 * Holds token data rows and the tables that list token amounts. The TypeID and HardcodeTypeID
 * setters on each Token derive its working type and register well-known tokens in a static array,
 * which the static shortcut properties read. Cell properties resolve linked rows when read.
 * Production queries go from a token to the building data that makes it (GetOrigin), then to
 * matching buildings on a world's map (DetermineOrigin), and follow FinderToken first when it is
 * set. DataTokenTableEntry pairs a token with a quantity text, and DataTokenTable checks its
 * entries on load, resolves them against a context and picks the largest affordable entry for an
 * inventory.
 */
using System;
using System.Linq;
using EngineOnline;
using System.Collections.Generic;
using System.Collections;
using Ixtarex.Rpc;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;
using Game.Data;
using Game.Data.Generic;
using Game.Data.Generic.Extensions;
using static Game.Data.Buildings;
using Game.Data.Cells;
using Game.Data.SemEvents;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game;
using Game.Data.Cars;

namespace Game.Data {
public class Token:NamedData, IUnlockable, Ixtarex.Engine.TableLoader.GenericElement<string> {
	/// <summary>
	/// A static/constant token that does not refer to any game-related
	/// token. It can be used for website tokens when not set, and for
	/// other places where an empty token is required.
	/// </summary>
	public static readonly Token Empty = new Token();
	public Token() {}
	public string ID { get; set; } = string.Empty;
	public string TrackingID { get; set; } = string.Empty;
	public Game.Data.Generic.BaseData.EDataScopeFlag DataScope { get; set; } = Game.Data.Generic.BaseData.EDataScopeFlag.Debug;
	public int UnlockLevel { get; set; } = -1;
	/// <summary>
	/// Each shortcut calls GetHardcodeToken, so it returns the token that last set the matching
	/// HardcodeTypeID, or null if no token did.
	/// </summary>
	public static Token PrimaryLevelToken => GetHardcodeToken(EHardcodeType.PrimaryLevel);
	public static Token PrimaryXPToken => GetHardcodeToken(EHardcodeType.PrimaryXP);
	public static Token SecondaryLevelToken => GetHardcodeToken(EHardcodeType.SecondaryLevel);
	public static Token SecondaryXPToken => GetHardcodeToken(EHardcodeType.SecondaryXP);
	public static Token SecondaryScoreToken => GetHardcodeToken(EHardcodeType.SecondaryScore);
	public static Token SCToken => GetHardcodeToken(EHardcodeType.SoftCurrency);
	public static Token HCToken => GetHardcodeToken(EHardcodeType.HardCurrency);
	public static Token BPCToken => GetHardcodeToken(EHardcodeType.BPCurrency);
	public static Token BPSECToken => GetHardcodeToken(EHardcodeType.BPSECurrency);
	public static Token BPSE => GetHardcodeToken(EHardcodeType.BPSE);
	public static Token CarDecoSE => GetHardcodeToken(EHardcodeType.CarDecoSE);
	public static Token KeyToken => GetHardcodeToken(EHardcodeType.Keys);
	public static Token BlueprintToken => GetHardcodeToken(EHardcodeType.Blueprint);
	public static Token GameDiggerOneToken => GetHardcodeToken(EHardcodeType.GameDiggerOne);
	public static Token GameDiggerRowToken => GetHardcodeToken(EHardcodeType.GameDiggerRow);
	public static Token GameDiggerAoEToken => GetHardcodeToken(EHardcodeType.GameDiggerAoE);
	public string Id => ID;
	public bool IsValid => this != Empty;

	public Game.Data.Cells.TokenCell UnlockTokenID { get; set; }
	public Token UnlockToken => UnlockTokenID?.Data;
	public string UnlockProjectID { get; set; }
	public Game.Data.Cells.RecipeCell RecipeID { get; set; }
	/// <summary>
	/// Falls back to Recipe.Empty rather than null, so GetTimeToProduce can read TimeToProduce
	/// without a null check.
	/// </summary>
	public Recipe Recipe => RecipeID?.Data ?? Recipe.Empty;
	public ConversionTokenTable ConversionTable { get; set; }
	public Game.Data.Cells.TokenCell FinderTokenID { get; set; }
	public Token FinderToken => FinderTokenID?.Data;

	public Game.Data.Cells.BuildingCell StorageBuildingID { get; set; }
	public Building StorageBuilding => StorageBuildingID?.Data;

	#region Shop
	/// <summary>
	/// Currency used when selling resources in the City Market
	/// </summary>
	public Game.Data.Cells.TokenCell SellCurrencyID { get; set; }
	public Token SellCurrency => SellCurrencyID?.Data;

	/// <summary>
	/// Currency used when buying resources in the City Market
	/// </summary>
	public Game.Data.Cells.TokenCell BuyCurrencyID { get; set; }
	public Token BuyCurrency => BuyCurrencyID?.Data;

	/// <summary>
	/// The difficulty to buy this token for orders, will increase the
	/// time reward for the order. BuyCurrency = HC it's the only only
	/// profitable way for orders.
	/// </summary>
	public float OrderDifficulty => BuyCurrency?.Equals(HCToken) == true ? BuyQuantity : 0f;

	public Game.Data.Cells.TokenCell ShopCostTokenID { get; set; }
	public Token ShopCostToken => ShopCostTokenID?.Data;
	public int ShopCostAmount { get; set; }
	#endregion
	#region Emotes
	public Game.Data.Cells.EmoteCell Prod1EmoteID { get; set; }
	public Emote Prod1Emote => Prod1EmoteID?.Data;
	public Game.Data.Cells.EmoteCell Prod100EmoteID { get; set; }
	public Emote Prod100Emote => Prod100EmoteID?.Data;
	#endregion
	public string FilterTypesStr { get; set; }

	public int OrderCashReward { get; set; }
	public int OrderXPReward { get; set; }

	public bool IsEventToken => (this.EventType != Game.Data.MiniGameEvents.EEventType.UNKNOWN);

	public bool IsDataScopeActive { get => IsActiveDataScope(DataScope); }
	public bool IsProductionScope { get => DataScope == BaseData.EDataScopeFlag.Production;  }

	public bool RequestableInClan { get; set; }

	[Game.Utils.ContextualValue("CashReward")]
	public int CashReward { get; set; }
	[Game.Utils.ContextualValue("XPReward")]
	public int XPReward { get; set; }

	public EType TrueType { get; private set; }
	public EType Type { get; private set; }

	/// <summary>
	/// Example: a MaxSellPrice of 40 gives a default price of 20.
	/// </summary>
	public float DefaultPrice => MaxSellPrice * 0.5f;
	/// <summary>
	/// Needs both a positive BuyQuantity and a resolved buy currency, so the default BuyQuantity of
	/// 1 alone is not enough.
	/// </summary>
	public bool CanBeBought => BuyQuantity > 0 && BuyCurrency != null;
    
	/// <summary>
	/// Example: token ID "wood" gives "prod_wood_counter".
	/// </summary>
	public string TrackProdCounterID => "prod_" + Id + "_counter";

	/// <summary>
	/// The setter keeps the parsed kind in TrueType but reports Key tokens as Currency through
	/// Type, so keys act as currency wherever Type is checked while TrueType still tells them
	/// apart. Text that does not parse gives UNKNOWN, the fallback passed to ParseEnum. The getter
	/// reads TrueType, so a key token still reads back as "Key".
	/// </summary>
	public string TypeID {
		get => TrueType.ToString();
		set {
			TrueType = value.ParseEnum(EType.UNKNOWN);
			Type = TrueType;
			if (TrueType == EType.Key) {
				Type = EType.Currency;
			}
		}
	}

	/// <summary>
	/// Setting this also stores the token in the static hardcode array. If two tokens name the same
	/// kind, the one set last wins.
	/// </summary>
	public string HardcodeTypeID {
		get => HardcodeType.ToString();
		set {
			HardcodeType = value.ParseEnum(EHardcodeType.INVALID);
			_SetHardcodeToken(HardcodeType, this);
		}
	}
	/// <summary>
	/// The check uses Type, so Key tokens, which report Currency, are not craftable.
	/// </summary>
	public bool Craftable {
		get
		{
			switch (Type)
			{
				case EType.Assignable:
				case EType.Consumable:
				case EType.Transformed:
					return true;
				default:
					return false;
			}
		}
	}
	#region Filter
	public string ProductionWheelIcon { get; set; } = string.Empty;
	public string BubbleImagePath { get; set; } = string.Empty;
	public string BlueprintImagePath { get; set; } = string.Empty;
	public bool HasFinder { get; set; } = true;
	public bool ShowInLevelUp { get; set; } = true;

	public int MaxStorageAmount { get; set; } = -1;
	public bool CanOverflow { get; set; } = false;

	public float MinSellPrice { get; set; } = 1;
	public float MaxSellPrice { get; set; } = float.MaxValue;

	// Amount bought for the price (given in BuyCurrency)
	public float BuyQuantity { get; set; } = 1;

	public string PickupTemplate { get; set; } = string.Empty;

	public string ProductionTemplate { get; set; } = string.Empty;

	public string HighligthTemplate { get; set; } = "3d/VFX/buildings/fx_collect_ready_00.tx";

	public EFilterType FilterType { get; set; } = EFilterType.None;

	private HashSet<EFilterType> _filterTypes;

	/// <summary>
	/// Built once on first read from FilterTypesStr plus FilterType and then cached, so later
	/// changes to either property are not reflected. Example: FilterTypesStr "Market,Tool" with
	/// FilterType Tool gives {Market, Tool}, because the set merges the duplicate.
	/// </summary>
	public IEnumerable<EFilterType> FilterTypes {
		get {
			if (_filterTypes == null) {
				_filterTypes = new HashSet<EFilterType>(ParseFilterTypes(FilterTypesStr));
				_filterTypes.Add(FilterType);
			}
			return _filterTypes;
		}
	}
	#endregion

	public Game.Data.MiniGameEvents.EEventType EventType { get; set; }= Game.Data.MiniGameEvents.EEventType.UNKNOWN;
	public string FilterFinder { get; set; } = string.Empty;

	public int ClanRequestLimit { get; set; } = 1;

	public EHardcodeType HardcodeType { get; private set; } = EHardcodeType.INVALID;

    /// <summary>
    /// Holds one bonus per source object, and Bonus holds their combined total, which AddBonus
    /// rebuilds.
    /// </summary>
    private Dictionary<object, TokenBonus> _bonusList = new Dictionary<object, TokenBonus>();

	public TokenBonus Bonus { get; private set; } = new TokenBonus();

	/// <summary>
	/// When the debug fast-production flag is set, every token takes 10 seconds. Otherwise the
	/// token's own production-time bonus, plus any boost events the building reports for this
	/// token, is applied to the recipe time with Bonify. A negative result is clamped to zero, and
	/// a null building applies only the token's bonus.
	/// </summary>
	public TimeSpan GetTimeToProduce(Game.Components.Gameplay.Buildings.Generic.BuildingComponent building) {
		if (Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent.DEBUG_FastProduction)
			return TimeSpan.FromSeconds(10);

		float timeBonus = Bonus.productionTime;
		if (building != null) {
			timeBonus += building.GetTleBoostEventsFor(this, Game.Components.Gameplay.Buildings.Generic.BuildingComponent.ETokenBoostCheck.TokenAndBuilding, Game.Data.Events.BoostEvent.EType.ProductionTimer).CalcBoost();
		}
		var time = Recipe.TimeToProduce.TimeSpan.Bonify(timeBonus);
		return time > TimeSpan.Zero ? time : TimeSpan.Zero;
	}

	/// <summary>
	/// Uses the first building on the world's map whose data is this token's origin. With a null
	/// world, no map or no match, the building is null and only the token's own bonus applies.
	/// </summary>
	public TimeSpan GetTimeToProduce(Ixtarex.Engine.World w)
	{
		Building origin = GetOrigin();
		Game.Components.Gameplay.Buildings.Generic.BuildingComponent building = w?.GetMap()?.GetBuildings(true).FirstOrDefault(b => b.Data == origin);
		return GetTimeToProduce(building);
	}

	/// <summary>
	/// True when the building's related token table, or its content building's table, contains this
	/// token. GetOrigin uses it as a filter.
	/// </summary>
	private bool cpm(Building b)
	{
		return (b.RelatedTokenTable?.Contains(this) == true || b.ContentBuilding?.RelatedTokenTable?.Contains(this) == true);
	}

	/// <summary>
	/// Indices outside the array, such as INVALID and the kinds after it, are ignored, so those
	/// tokens can never be reached through GetHardcodeToken.
	/// </summary>
	private static void _SetHardcodeToken(EHardcodeType t, Token token) {
		int index = (int)t;
		if (0 <= index && index < _hardcodedTokens.Length) {
			_hardcodedTokens[index] = token;
		}
	}


	/// <summary>
	/// Sized by COUNT, so only the kinds declared before COUNT have slots.
	/// </summary>
	private static Token[] _hardcodedTokens = new Token[(int)EHardcodeType.COUNT];
	/// <summary>
	/// Makes sure the token table is loaded before reading, because only HardcodeTypeID setters
	/// fill the array. t must be below COUNT, since the index is used directly.
	/// </summary>
	public static Token GetHardcodeToken(EHardcodeType t) {
		int index = (int)t;
		Tokens.Table.EnsureLoaded();
		return _hardcodedTokens[index];
	}

	/// <summary>
	/// Caches the first building whose Token equals this token. A failed lookup caches null, so the
	/// search runs again on every call until a match exists.
	/// </summary>
	public Building ToBuilding() => _building ?? (_building = Buildings.Table.FirstOrDefault(b => b.Token == this));
	private Building _building;

	/// <summary>
	/// Uses the same caching as ToBuilding, matched on the car's Token.
	/// </summary>
	public Car ToCar() => _car ?? (_car = Cars.Cars.Table.FirstOrDefault(c => c.Token == this));
	private Car _car;

	/// <summary>
	/// Uses the same caching, matched on the car's BlueprintToken instead.
	/// </summary>
	public Car ToCarBP() => _carBP ?? (_carBP = Cars.Cars.Table.FirstOrDefault(c => c.BlueprintToken == this));
	private Car _carBP;

	/// <summary>
	/// Adding again with the same source replaces that source's bonus instead of stacking it. The
	/// total is then rebuilt from scratch: Bonus is reset and every stored bonus is added. Example:
	/// after adding A and B, re-adding A with a new value leaves Bonus equal to the new A plus B.
	/// </summary>
	public void AddBonus(TokenBonus bonus, object source)
	{
		_bonusList[source] = bonus;
		Bonus.Reset();
		foreach (var b in _bonusList.Values)
		{
			Bonus.Add(b);
		}
	}

	public enum EType {
		UNKNOWN,
		Currency,
		Key,
		Blueprint,
		Advancement,
		Score,
		Unlock,
		Assignable,
		Consumable,
		Transformed,
		Buildings,
		Cars,
		Tool,
		MiniGame,
		EventScore,
		// Kinds the UI names that no token of this data has (comparisons with them stay false).
		Worker, Bonus, TimeInstant_Quest, Static, Multiplier, ENERGY_LIGHT, Statue, PREMIUM_PASS, PACK_STORAGE, BOOST, BUNDLE, Avatar, Calendar, Tournament,
		REQ, PLEDGE, Consumable_BuildingUpgradeRepair, PirateBooster, TOKEN_SPECIAL_PC, MIRACLE, Premium, Material, Part,
		SPECIAL, PRODUCTION_WHEEL, WEEKLY_REWARD,
		HQ_AD_BIG_POSTER, ScratchDaily,
		Tower, special_event, Scrap, FlashSaleGift, VIP_POINTS, FIRST_TIME_CAR, CashToken,
		COIN,
	}

	public enum EFilterType {
		None,
		Category0,
		Category1,
		Category2,
		Category3,
		Category4,
		Category5,
		Category6,
		Category7,
		Category8,
		Category9,
		BaseMaterial,
		Blueprint,
		Consumable,
		Emote,
		EventProduct,
		FeedMaterial,
		FinalProduct,
		FuelDepot,
		Market,
		NPCMarket,
		Special,
		StepProduct,
		Tool,
		// Filters the UI names that no token of this data has.
		NonDropable, Partners, Affiliates, VIP, FarmCrop, Tradeable,
		Tips, Parts, Real, PlayerCar, Money, Gems, Hoot, Alien,
	}

	public enum EHardcodeType {
		/// <summary>
		/// Each alias shares the value of the name before it, so PlayerLevel and PrimaryLevel use
		/// the same slot.
		/// </summary>
		PrimaryLevel, PlayerLevel = PrimaryLevel,
		PrimaryXP, PlayerXP = PrimaryXP,
		SecondaryLevel, CEOLevel = SecondaryLevel,
		SecondaryXP, CEOXP = SecondaryXP,
		SecondaryScore, CEOScore = SecondaryScore,
		SoftCurrency,
		HardCurrency,
		BPCurrency,
		BPSECurrency,
		Blueprint,
		Keys,
		BPSE,
		CarDecoSE,
		GameDiggerOne,
		GameDiggerRow,
		GameDiggerAoE,
		/// <summary>
		/// COUNT sizes the hardcode array, so INVALID and every value after it are never stored.
		/// </summary>
		COUNT,
		INVALID = COUNT + 1,
		EH_RACE_TOKEN,
		PLAYER_COMPENSATION,
		VIP_TOKEN, GAMEPLAY_FEATURE, EXPERIENCE_PER_LEVEL,
	}

	/// <summary>
	/// Relies on the map-level search, so it is true only when a matching building exists in this
	/// world. CanBeProduced, by contrast, checks only the building data.
	/// </summary>
	public bool CanBeFoundInGame(Ixtarex.Engine.World world)
	{	
		Building origin;
		return DetermineOrigin(world, out origin).Count() > 0;
	}
	/// <summary>
	/// A token with no producing building data counts as producible. Otherwise the origin
	/// building's unlock state decides.
	/// </summary>
	public bool CanBeProduced(Ixtarex.Engine.World world) {
		var origin = GetOrigin();
		return origin?.IsUnlocked(world) ?? true;
	}

	/// <summary>
	/// Given this token, returns the building data that produces it.
	/// Non-content buildings are preferred over content buildings.
	/// </summary>
	public Building GetOrigin()
	{
		// A finder token redirects the search, so this token is reported as coming from wherever
		// its finder token is produced. The chain is followed recursively.
		if (FinderToken != null)
		{
			return FinderToken.GetOrigin();
		}
		// OrderBy is stable, so buildings of equal rank keep their table order. FirstOrDefault
		// gives null when no production building lists this token.
		var origin = Buildings.Table
			.Where(b => b.IsProduction())
			.Where(cpm)
			.OrderBy(b => b.Type == Building.EType.Content ? 1 : 0); // We want the parents types at the top.
		return origin.FirstOrDefault();
	}

	/// <summary>
	/// The returned sequence is lazy and is checked against the map each time it is enumerated,
	/// while originData is set at once, from the finder token when there is one. A null world or
	/// map yields no buildings.
	/// </summary>
	public IEnumerable<Game.Components.Gameplay.Buildings.Generic.BuildingComponent> DetermineOrigin(Ixtarex.Engine.World world, out Building originData)
	{
		if (FinderToken != null) 
		{ 
			return FinderToken.DetermineOrigin(world, out originData);
		}

		// Get's the building data that can produce this token.
		originData = GetOrigin();

		// Gets the map
		IEnumerable<Game.Components.Gameplay.Buildings.Generic.BuildingComponent> buildings = world?.GetMap()?.GetBuildings(true) ?? Enumerable.Empty<Game.Components.Gameplay.Buildings.Generic.BuildingComponent>();
		// Colecting the buildings order to push the interactive buildings to the front of the list.
		IEnumerable<Game.Components.Gameplay.Buildings.Generic.BuildingComponent> productionBuildings = buildings
				.Where(b => b is Game.Components.Gameplay.Buildings.Productions.Generic.ProductionComponent && b.GetRelatedTokens().FirstOrDefault(t => t.Id == Id) != null)
				.OrderBy(b => b.IsInteractive ? 0 : 1);

		// If this is an event, will search with the buildings that have the token reward.
		if (this.EventType != Game.Data.MiniGameEvents.EEventType.UNKNOWN)
		{
			// Order buildings that list this token among their rewards come after all production
			// buildings.
			var orderBuildings = buildings.Where(b => b is Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent order && order.IsTokenInRewards(this, true));
			return productionBuildings.Concat(orderBuildings);
		}

		// Returning only the production buildings.
		return productionBuildings;
	}

	public bool IsUnlocked(Ixtarex.Engine.World w) => this.LockState(w) == ELockState.Unlocked;

	/// <summary>
	/// Level, XP, soft currency, hard currency, mini-game and every event token count as special.
	/// </summary>
	public bool IsSpecial() {
		return IsLevel() || IsXP() || HardcodeType == EHardcodeType.SoftCurrency || HardcodeType == EHardcodeType.HardCurrency || Type == EType.MiniGame || EventType != Game.Data.MiniGameEvents.EEventType.UNKNOWN;               
	}

	public bool IsLevel() {
		return HardcodeType == EHardcodeType.PrimaryLevel || HardcodeType == EHardcodeType.SecondaryLevel;
	}

	public bool IsXP() { 
		return HardcodeType == EHardcodeType.PrimaryXP || HardcodeType == EHardcodeType.SecondaryXP;
	}

	public bool IsScore() {
		return Type == EType.Score;
	}

	public bool IsGameDiggerTool()
	{
		switch (HardcodeType)
		{
			case EHardcodeType.GameDiggerOne:
			case EHardcodeType.GameDiggerRow:
			case EHardcodeType.GameDiggerAoE:
				return true;
		}
		return false;
	}

	/// <summary>
	/// A token outside the active data scope is never active. Inside it, a non-event token is
	/// always active, and an event token is active only while the world's event manager runs the
	/// same event type.
	/// </summary>
	public bool IsActive(Ixtarex.Engine.World w) {
		if (!IsActiveDataScope(DataScope))
			return false;

		if (EventType == Game.Data.MiniGameEvents.EEventType.UNKNOWN)
			return true;

		return this.EventType == w.GetEventMgr().Type;
	}

	/// <summary>
	/// True as soon as any token whose TrueType is Key is unlocked. Type can't be used here because
	/// keys report Currency.
	/// </summary>
	public static bool AreKeysUnlocked(Game.Components.PlayerProfile.InventoryComponent inventory, Game.Components.PlayerProfile.PlayerProgressionComponent progression) {
		return Tokens.Table.Count(t => t.TrueType == EType.Key && t.LockState(inventory, progression) == ELockState.Unlocked) > 0;
	}

	/// <summary>
	/// Only score tokens have a leaderboard, and all others return null. Example: ID "score_race"
	/// becomes "race" followed by a compatibility suffix that depends on the profile's developer
	/// and cheater flags. An ID without the prefix is used whole.
	/// </summary>
	public string GetLeaderboardID(Ixtarex.Engine.World w)
	{
		if (!IsScore()) 
			return null;

		var id = ID;
		if (id.StartsWith("score_"))
		{
			id = id.Substring("score_".Length);
		}
		return id + Portal.Common.IDs.CommonIDs.GetCompatibilityString(w?.GetPlayerProfile()?.IsDeveloper == true, w?.GetPlayerProfile()?.IsCheater == true);
	}

	/// <summary>
	/// Drops every entry parsed as UNKNOWN, and ParseFilterTypes drops None the same way.
	/// </summary>
	public static IEnumerable<EType> ParseTypes(string typeList) => typeList.ParseEnumList<EType>(EType.UNKNOWN, ',').Where(t => t != EType.UNKNOWN);
	public static IEnumerable<EFilterType> ParseFilterTypes(string typeList) => typeList.ParseEnumList<EFilterType>(EFilterType.None, ',').Where(t => t != EFilterType.None);

	/// <summary>
	/// Equality and hashing use only the ID, so two Token instances with the same ID match in
	/// dictionary keys and Contains checks.
	/// </summary>
	public override bool Equals(object obj) {
		if (obj is Token o) {
			return this.Id == o.Id;
		}
		return false;
	}

	public override int GetHashCode() => this.Id.GetHashCode();

	public override string ToString() => "Token:"+Id;
}

/// <summary>
/// One row of a token table: a token reference plus a Quantity text that is either an integer or
/// evaluated through a ContextualValue.
/// </summary>
public class DataTokenTableEntry : BaseData, Utils.TokenTables.ITokenTableEntry {
	public Game.Data.Cells.TokenCell TokenID { get; set; }
	public Token Token => TokenID?.Data;
	public string Quantity { get; set; } = "1";
	/// <summary>
	/// The getter computes the quantity once without a context and caches it in _amount. The setter
	/// replaces that cached value.
	/// </summary>
	public int Amount {
		get => _GetAmount();
		set => _amount = value;
	}

	public DataTokenTableEntry() {}

	public DataTokenTableEntry(string tokenId) {
		TokenID = new Game.Data.Cells.TokenCell(tokenId);
	}

	private int _GetAmount() {
		int value = _amount ?? (int)(_amount = CalcQuantity(null)); // If '_amount' is null, calls CalcQuantity() and stores the result in '_amount'.
		return value;
	}

	/// <summary>
	/// With a context, the value is rounded up, so 2.1 becomes 3. Without one, Quantity must parse
	/// as an integer, so "2.5" or an empty string gives the fallback 1.
	/// </summary>
	public int CalcQuantity(Utils.ContextualValue ctxValue) {
		if (ctxValue != null) {
			return (int)Math.Ceiling(ctxValue.GetDouble(Quantity));
		}
		int result;
		if (int.TryParse(Quantity, out result)) {
			return result;
		}
		return 1;
	}

	public override string ToString() => string.Format("Token = {0}, Quantity = {1}, Calculated = {2}", Token?.Id, Quantity, Amount);

	/// <summary>
	/// Stays null until Amount is first read or set.
	/// </summary>
	public System.Nullable<int> _amount;
}

/// <summary>
/// A typed list of token entries that also exposes itself through the ITokenTable entry interfaces.
/// </summary>
public class DataTokenTable<T> : Generic.DataList<T>, Utils.TokenTables.ITokenTable where T : DataTokenTableEntry {
	public DataTokenTable() {}
	/// <summary>
	/// Each entry whose token does not resolve is reported through DEBUG_DataError, with its index
	/// and the table name, but the entry stays in the table.
	/// </summary>
	public DataTokenTable(string tableName) : base(tableName) {
		for (int i = 0, sz = Count; i < sz; ++i) {
			var e = this[i];
			if (e.Token == null) {
				string error = string.Format("Token #{0} '{1}' is invalid in the table '{2}'.", i, e.TokenID, tableName);
				GameDll.DEBUG_DataError(error);
			}
		}
	}

	public Utils.TokenTables.BaseTokenTable Resolve(Utils.ContextualValue ctxValue = null) {
		return new Utils.TokenTables.BaseTokenTable(this, ctxValue);
	}

	/// <summary>
	/// Picks the entry with the largest quantity the inventory already holds enough of. Equal
	/// quantities go to the later entry, because only strictly smaller ones are skipped. Example:
	/// entries of 5, 10 and 20 with 12 of each token held return the 10 entry. Returns null for a
	/// null inventory or when nothing is affordable.
	/// </summary>
	public T SelectBestEntry(Components.PlayerProfile.IInventory inventory, Utils.ContextualValue ctxValue = null) {
		T bestEntry = default(T);
		int maxAmount = int.MinValue;
		if (inventory != null) {
			foreach (var e in this) {
				int currentQuantity = e.CalcQuantity(ctxValue);
				if (currentQuantity < maxAmount)
					continue;
				int n = inventory.GetToken(e.Token);
				if (currentQuantity > n)
					continue;
				maxAmount = currentQuantity;
				bestEntry = e;
			}
		}
		return bestEntry;
	}

	/// <summary>
	/// Runs the action right away on every entry, then returns the table itself so calls can be
	/// chained.
	/// </summary>
	public IEnumerable<T> ForEach(Action<T> action) {
		for (int i = 0, sz = Count; i < sz; ++i) {
			var e = this[i];
			action(e);
		}
		return this;
	}

	/// <summary>
	/// Nothing runs until the result is enumerated, and Count is read when enumeration starts;
	/// Where below works the same way.
	/// </summary>
	public IEnumerable<U> Select<U>(Func<T, U> selector) {
		for (int i = 0, sz = Count; i < sz; ++i) {
			yield return selector(this[i]);
		}
	}

	public IEnumerable<T> Where(Func<T, bool> predicate) {
		for (int i = 0, sz = Count; i < sz; ++i) {
			if(predicate(this[i]))
				yield return this[i];
		}
	}

	#region Explicit commented stuff to comply with old BinarySerializer2 API.
	/// <summary>
	/// The interface view is read-only: adds, inserts, clears, removes and index sets are ignored,
	/// and Remove reports false.
	/// </summary>
	IEnumerator<Utils.TokenTables.ITokenTableEntry> IEnumerable<Utils.TokenTables.ITokenTableEntry>.GetEnumerator() => this.GetEnumerator();

	int ICollection<Utils.TokenTables.ITokenTableEntry>.Count => Count;
	bool ICollection<Utils.TokenTables.ITokenTableEntry>.IsReadOnly => true;
	void ICollection<Utils.TokenTables.ITokenTableEntry>.Add(Utils.TokenTables.ITokenTableEntry item) {}
	void ICollection<Utils.TokenTables.ITokenTableEntry>.Clear() {}
	/// <summary>
	/// An item that is not a T is looked up as null.
	/// </summary>
	bool ICollection<Utils.TokenTables.ITokenTableEntry>.Contains(Utils.TokenTables.ITokenTableEntry item) => IndexOf(item as T) != -1;
	bool ICollection<Utils.TokenTables.ITokenTableEntry>.Remove(Utils.TokenTables.ITokenTableEntry item) => false;
	/// <summary>
	/// The destination array must really be a T[], because it is cast to one.
	/// </summary>
	void ICollection<Utils.TokenTables.ITokenTableEntry>.CopyTo(Utils.TokenTables.ITokenTableEntry[] array, int arrayIndex) => ((ICollection<T>)this).CopyTo((T[])(object)array, arrayIndex);

	int IList<Utils.TokenTables.ITokenTableEntry>.IndexOf(Utils.TokenTables.ITokenTableEntry item) => IndexOf(item as T);
	void IList<Utils.TokenTables.ITokenTableEntry>.Insert(int index, Utils.TokenTables.ITokenTableEntry item) { }
	void IList<Utils.TokenTables.ITokenTableEntry>.RemoveAt(int index) { }

	Utils.TokenTables.ITokenTableEntry IList<Utils.TokenTables.ITokenTableEntry>.this[int index] {
		get => this[index];
		set { }
	}
	#endregion // Explicit commented stuff to comply with old BinarySerializer2 API.
}

public class TokenTable : DataTokenTable<DataTokenTableEntry> {
	public TokenTable() {}
	public TokenTable(string tableName) : base(tableName) {}
}

} // namespace

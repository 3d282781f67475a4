/*
 * Keeps a player's token quantities in a scrambled container and moves tokens in and out through
 * OperationContext objects. A deposit checks per-storage capacity when limits apply, awaits the
 * context's validation callback, runs conversion tables and registered converters, then adds the
 * amounts. A withdrawal either removes tokens directly or, when tokens are short or the
 * interaction demands it, hands a resolver to OnWithdrawalPrompt subscribers and waits on a
 * TaskCompletionSource until the resolver is confirmed or cancelled. Most quantity changes funnel
 * through _SetToken, which clamps to storage limits, adjusts the cached storage counters, raises
 * OnTokenChanged (mirrored by the anticheat handlers) and invalidates the level template. Loot
 * counters, pending inventories for persistent resolvers and analytics tracking share this
 * component's state, and OnPostStart wires level-up handling and the storage cache rebuild.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Game.Attributes;
using Game.Components.CRM;
using Game.Components.Gameplay.Buildings;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Portal.Common;

namespace Game.Components.PlayerProfile
{
    [Component("Level/", false)]
    public partial class InventoryComponent : GameComponent, IInventory
    {
        /// <summary>
        /// Menu kinds a resolver reports through GetMenuType: NormalResolver picks Confirm, Repair,
        /// MissingOnly or Full, PurchaseResolver reports Purchase and PersistentResolver reports
        /// Full.
        /// </summary>
        public enum EResolveMenu
        {
            Full,

            MissingOnly,

            Purchase,

            Repair,

            Confirm,

            RideModificationPackage,

            // Named by the UI (010) when it answers a withdrawal prompt; no resolver of the game asks for them yet.
            MAX_EXCHANGE_RATE, RACE_REFUEL
        }

        /// <summary>
        /// Each resolver computes this per table row: in PersistentResolver AgreedOn means the
        /// pending inventory already holds the original token, in PurchaseResolver it means the row
        /// index was agreed on, and in NormalResolver it means the row's agreedOn flag is set.
        /// </summary>
        public enum EResolveState
        {
            /// <summary>
            /// Token is sufficient and no agreement is required.
            /// </summary>
            NotRequired,

            /// <summary>
            /// Token is insufficient, no agreement given.
            /// </summary>
            Required,

            /// <summary>
            /// Token is sufficient or token replacement fulfilled.
            /// </summary>
            AgreedOn
        }

        #region --- Fields & Properties ---

        /// <summary>
        /// Exposes the pending inventories for template persistence; the setter swaps the whole
        /// dictionary reference instead of merging, so any entries held before are dropped.
        /// </summary>
        [Browsable(false), TemplateOverride(true)]
        public Dictionary<string, InventoryContainer> __Pendings
        {
            get { return _pendingInventories; }
            set { _pendingInventories = value; }
        }

        /// <summary>
        /// Keyed by OperationContext.UniqueID; each value holds the tokens a PersistentResolver has
        /// already set aside for that operation, and survives between resolver instances until the
        /// operation is confirmed.
        /// </summary>
        Dictionary<string, InventoryContainer> _pendingInventories = new Dictionary<string, InventoryContainer>();

        #endregion --- Fields & Properties ---

        #region --- Methods ---

        /// <summary>
        /// Stores a container under opId, or removes the entry when inventory is null. Returns true
        /// when something was stored or an existing entry was removed; it returns false for an
        /// empty id or when removing an id that was never stored.
        /// </summary>
        private bool _SetPendingInventory(string opId, InventoryContainer inventory)
        {
            if (!string.IsNullOrEmpty(opId))
            {
                if (inventory != null)
                {
                    _pendingInventories[opId] = inventory;
                    return true;
                }
                else if (_pendingInventories.Remove(opId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the stored container for opId; on a miss it returns null unless createIfMissing
        /// is set, and only stores the fresh container when setIfMissing is also set. With an empty
        /// opId a new container can still be returned, but _SetPendingInventory refuses to store
        /// it, so later lookups will not find it.
        /// </summary>
        private InventoryContainer _GetPendingInventory(string opId, bool createIfMissing = false, bool setIfMissing = false)
        {
            InventoryContainer inventory = null;
            if (string.IsNullOrEmpty(opId) || !_pendingInventories.TryGetValue(opId, out inventory))
            {
                if (createIfMissing)
                {
                    inventory = new InventoryContainer();
                    if (setIfMissing)
                    {
                        _SetPendingInventory(opId, inventory);
                    }
                }
            }
            return inventory;
        }
        #endregion --- Methods ---
    }
}

/*************** TOKEN CONVERSION ***************/
namespace Game.Components.PlayerProfile
{
    public partial class InventoryComponent
    {
        /// <summary>
        /// Converters registered per token. The HashSet makes registering the same converter
        /// instance twice for one token a no-op, and a token key stays present with an empty set
        /// after all its converters are unregistered.
        /// </summary>
        Dictionary<Token, HashSet<ITokenConverter>> _tokenConverters = new Dictionary<Token, HashSet<ITokenConverter>>();

        /// <summary>
        /// Runs the two conversion stages on the context's tokens. The generator is seeded from the
        /// context, so the same seed and inventory level give the same random picks. Order matters:
        /// converters read opCtx.Tokens after the table stage may have replaced it, so they see the
        /// table output, not the original request.
        /// </summary>
        private void _Convert(OperationContext opCtx)
        {
            // Create rng
            var rng = new System.Random(opCtx.Seed);

            // Convert with conversion tables
            BaseTokenTable convertedTokens;
            if (_CheckConversions(opCtx.Tokens, out convertedTokens, rng))
            {
                opCtx.SetConvertedTokens(convertedTokens);
            }

            // Convert with converters
            if (opCtx.AllowConverters)
            {
                opCtx.SetConvertedTokens(_CheckConverters(opCtx.Tokens, rng));
            }
        }

        /******** CONVERSION TABLES ********/
        private bool _CheckConversions(ITokenTable inTable, out BaseTokenTable outTable, System.Random rng)
        {
            // The amount of PrimaryLevelToken the player holds is the level passed to every
            // conversion-table draw.
            int level = GetToken(Token.PrimaryLevelToken);
            // A null generator is replaced with an unseeded one, so results are then not
            // reproducible.
            rng = rng ?? new System.Random();
            var result = _ConvertTop(level, rng, inTable, out outTable);

            return result;
        }

        /// <summary>
        /// Converts each top-level entry once; entries that produced a result are fully expanded by
        /// _ConvertRecurse, the rest are copied unchanged. The return value is true when at least
        /// one entry converted, and the caller applies outTable only in that case.
        /// </summary>
        private bool _ConvertTop(int level, System.Random rng, ITokenTable inTable, out BaseTokenTable outTable)
        {
            bool convert = false;

            // Shallow conversion of each table in the entry
            outTable = new BaseTokenTable();
            foreach (var entry in inTable)
            {
                // A null result means the token has no valid conversion table; an empty table
                // (Amount of zero or less) still counts as converted, so that entry disappears
                // from the output.
                var res = _Convert(level, rng, entry);
                if (res != null)
                {
                    convert = true;
                    outTable.FastAdd(_ConvertRecurse(level, rng, res));
                }
                else
                {
                    outTable.FastAdd(entry.Token, entry.Amount);
                }
            }

            return convert;
        }

        /// <summary>
        /// Expands a converted table until nothing left can convert, using inTable as a stack: the
        /// last entry is popped, converted, and its results pushed back for another pass, while
        /// entries without a conversion go to the output. The loop consumes inTable until it is
        /// empty and ends only when every chain reaches a token without a valid conversion table.
        /// Example: A×2 converts to B×3, B has a table and converts to C×5 with no table; the
        /// output holds C×5.
        /// </summary>
        private BaseTokenTable _ConvertRecurse(int level, System.Random rng, BaseTokenTable inTable)
        {
            // Simulate conversion only on the new tables generated by previous conversions
            BaseTokenTable outTable = new BaseTokenTable();
            while (inTable.Count > 0)
            {
                var entry = inTable[inTable.Count - 1];
                var res = _Convert(level, rng, entry);

                // The entry is popped only after _Convert has read it, so the result pushed just
                // after takes its place at the top of the stack.
                inTable.RemoveAt(inTable.Count - 1);

                if (res == null)
                {
                    outTable.Add(entry.Token, entry.Amount);
                    continue;
                }

                inTable.FastAdd(res);
            };

            return outTable;
        }

        /// <summary>
        /// Returns null when the token has no valid conversion table; otherwise draws SelectRandom
        /// once per unit of Amount and accumulates each selection. Example: Amount 3 gives three
        /// independent draws, and a draw returning null adds nothing, so the result can hold fewer
        /// than three picks or none.
        /// </summary>
        private BaseTokenTable _Convert(int level, System.Random rng, ITokenTableEntry entry)
        {
            // Should we convert?
            ConversionTokenTable cTable = entry.Token?.ConversionTable;
            if (cTable == null || !cTable.IsValid)
            {
                return null;
            }

            // Do conversion
            BaseTokenTable result = new BaseTokenTable();
            for (int i = 0, iEnd = entry.Amount; i < iEnd; ++i)
            {
                var selected = cTable.SelectRandom(World, level, rng);
                if (selected != null)
                {
                    result.Add(selected.Token, selected.Amount);
                }
            }

            return result;
        }

        /******** CONVERTERS ********/
        private ITokenTable _CheckConverters(ITokenTable tokenTable, System.Random rng = null)
        {
            // Returns the very same table instance when no registered token appears in it, which
            // skips building a copy in the common case.
            if (_tokenConverters.Count == 0 || tokenTable.Count(e => _tokenConverters.ContainsKey(e.Token)) == 0)
            {
                return tokenTable;
            }

            BaseTokenTable newTokenTable = new BaseTokenTable();
            foreach (var entry in tokenTable)
            {
                // Token isn't registered to a converter, quickly continue
                HashSet<ITokenConverter> converters;
                if (!_tokenConverters.TryGetValue(entry.Token, out converters))
                {
                    // Unregistered tokens pass through as they are.
                    newTokenTable.Add(entry, false);
                    continue;
                }

                // No converter registered. Degenerate case, but acceptable.
                if (converters.Count == 0)
                {
                    // An empty set is reachable because UnregisterConverter removes converters but
                    // never the token key.
                    newTokenTable.Add(entry, false);
                }
                // One converter. Simple case, only a single replacement.
                else if (converters.Count == 1)
                {
                    ITokenTable replacement;
                    // With one converter, NoConversions keeps the original entry and Converted
                    // substitutes the replacement; any other result adds neither for this entry.
                    ETokenConversionResult conversionResult = converters.First().ConvertToken(entry.Token, entry.Amount, rng, out replacement);

                    switch (conversionResult)
                    {
                        case ETokenConversionResult.NoConversions:
                            newTokenTable.Add(entry, false);
                            break;

                        case ETokenConversionResult.Converted:
                            newTokenTable.Add(replacement, false);
                            break;
                    }
                }
                // Many converters. Difficult case, possibly many replacements.
                else
                {
                    // With several converters, every converter's replacement is added whatever
                    // result it reports, and the original entry is not kept; two converters
                    // therefore contribute two replacement tables for one entry.
                    foreach (var converter in converters)
                    {
                        ITokenTable replacement;
                        converter.ConvertToken(entry.Token, entry.Amount, rng, out replacement);

                        newTokenTable.Add(replacement, false);
                    }
                }
            }

            return newTokenTable;
        }

        /// <summary>
        /// Ignores a null token or converter and creates the token's set on first registration.
        /// </summary>
        public void RegisterConverter(ITokenConverter converter, Token token)
        {
            if (token != null && converter != null)
            {
                HashSet<ITokenConverter> converters;
                if (!_tokenConverters.TryGetValue(token, out converters))
                {
                    _tokenConverters[token] = converters = new HashSet<ITokenConverter>();
                }

                converters.Add(converter);
            }
        }

        /// <summary>
        /// With a null token, the converter is removed from every token's set; otherwise only from
        /// that token's set. Token keys remain even when their set becomes empty.
        /// </summary>
        public void UnregisterConverter(ITokenConverter converter, Token token = null)
        {
            if (converter != null)
            {
                // Iterate every converter, if none is the right converter, this will do nothing.
                if (token == null)
                {
                    foreach (var converters in _tokenConverters.Values)
                    {
                        converters.Remove(converter);
                    }
                }
                else
                {
                    HashSet<ITokenConverter> converters;
                    if (_tokenConverters.TryGetValue(token, out converters))
                    {
                        converters.Remove(converter);
                    }
                }
            }
        }
    }
}
/*************** TOKEN CONVERSION ***************/

/*************** LOOT DROP ***************/
namespace Game.Components.PlayerProfile
{
    public partial class InventoryComponent
    {
        /// <summary>
        /// Persisted per-category loot counters: the value is how many rolls have been tested since
        /// the last hit.
        /// </summary>
        [TemplateOverride(true), Browsable(false)]
        public Dictionary<string, int> __LootCounters
        {
            get { return _lootCounters; }
            set { _lootCounters = value; }
        }
        Dictionary<string, int> _lootCounters = new Dictionary<string, int>();

        [TemplateOverride(true), Browsable(true)]
        public string LootTableID
        {
            // Reads as empty until a table has been chosen. The setter may replace an invalid name
            // with a random master table, so reading back can return a different name from the one
            // assigned.
            get { return _lootTable?.TableName ?? string.Empty; }
            set { _SetLootTable(value); }
        }
        RandomTokenTable _lootTable;
        const string DEBUG_TOKEN_ID = "animals_sheetmetal";

        /// <summary>
        /// Looks up the random reward category named counterName at the player's level and returns
        /// its Interval. On a missing or invalid entry it returns false with int.MaxValue.
        /// </summary>
        private bool _GetCounterInitialValue(string counterName, out int value)
        {
            GameData<Data.Economy.RandomRewardCategory> reward = Data.Economy.RandomRewardCategory.FindData(counterName, Player.Level);
            if (reward == null || !reward.IsValid)
            {
                value = int.MaxValue;
                return false;
            }

            value = reward.Data.Interval;
            return true;
        }

        /// <summary>
        /// Counts rolls per category and returns true on every Interval-th call, resetting the
        /// counter to zero on a hit. Example with Interval 3: calls one and two store 1 and 2 and
        /// return false, call three returns true and stores 0. The random-drop cheat returns true
        /// before any check, even for a blank category.
        /// </summary>
        private bool _TestCounter(string counterName)
        {
            if (Cheats.GameplayCheatComponent.GP_RandomDrop)
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(counterName))
            {
                return false;
            }

            // Get left over or initialize
            int initialCounter;
            // Missing data or a non-positive interval also removes the stored counter, so a
            // category whose data comes back later starts from zero.
            if (!_GetCounterInitialValue(counterName, out initialCounter) || initialCounter <= 0)
            {
                _lootCounters.Remove(counterName);
                return false;
            }

            int currentCounter;
            if (!_lootCounters.TryGetValue(counterName, out currentCounter))
            {
                currentCounter = 0;
            }

            if (initialCounter <= 0)
            {
                return false;
            }

            if (++currentCounter >= initialCounter)
            {
                // Reset counter
                _lootCounters[counterName] = 0;
                return true;
            }

            _lootCounters[counterName] = currentCounter;
            return false;
        }

        /// <summary>
        /// Snapshot of one loot counter for debug display.
        /// </summary>
        public class LootCounterInfo
        {
            public string id;
            public int initialCounter;
            public int currentCounter;
        }

        /// <summary>
        /// Lazy iterator: values are read and looked up only while enumerating, so initialCounter
        /// shows int.MaxValue for a category without data. _lootCounters must not be written by
        /// _TestCounter while this enumeration is running.
        /// </summary>
        internal IEnumerable<LootCounterInfo> DEBUG_GetCounterInfos()
        {
            foreach (var counter in _lootCounters)
            {
                int initial;
                _GetCounterInitialValue(counter.Key, out initial);

                yield return new LootCounterInfo {
                    id = counter.Key,
                    initialCounter = initial,
                    currentCounter = counter.Value
                };
            }
        }

        /// <summary>
        /// Collects every valid table named in the master loot list and picks one uniformly with a
        /// fresh unseeded generator. When none is valid it falls back to the table looked up by an
        /// empty name.
        /// </summary>
        private static RandomTokenTable _FindNewLootTable()
        {
            var masterLootTable = Data.Economy.RandomRewards.MasterLootTable;
            if (masterLootTable != null && masterLootTable.Count > 0)
            {
                List<RandomTokenTable> trTables = new List<RandomTokenTable>();
                for (int i = 0, iEnd = masterLootTable.Count; i < iEnd; ++i)
                {
                    var rewardData = masterLootTable[i];
                    var rewardTable = RandomTokenTable.GetTokenTable(rewardData.Data.Name);
                    if (rewardTable.IsValid)
                    {
                        trTables.Add(rewardTable);
                    }
                }

                if (trTables.Count > 0)
                {
                    System.Random rng = new System.Random();
                    return trTables[rng.Next(trTables.Count)];
                }
            }

            return RandomTokenTable.GetTokenTable(string.Empty);
        }

        /// <summary>
        /// Uses the named table when it is valid, otherwise swaps in a random master table.
        /// </summary>
        private void _SetLootTable(string lootTableName)
        {
            _lootTable = RandomTokenTable.GetTokenTable(lootTableName);
            if (!_lootTable.IsValid)
            {
                _lootTable = _FindNewLootTable();
            }
        }

        /// <summary>
        /// The table is chosen lazily on first use; an empty name goes through the same validity
        /// check and can fall back to a random master table.
        /// </summary>
        private RandomTokenTable _GetLootTable()
        {
            if (_lootTable == null)
            {
                _SetLootTable(string.Empty);
            }

            return _lootTable;
        }

        /// <summary>
        /// Draws one entry from the current loot table at the player's level. On a miss it returns
        /// false with a null token and zero amount.
        /// </summary>
        internal bool RandomLoot(System.Random rng, out Token token, out int amount)
        {
            RandomTokenTable lootTable = _GetLootTable();
            RandomTokenTableEntry entry = lootTable.SelectRandom(this, Player.Level, rng);
            if (entry != null)
            {
                token = entry.Token;
                amount = entry.Amount;
                return true;
            }

            token = null;
            amount = 0;
            return false;
        }

        /// <summary>
        /// Deposits one random loot item when the category's counter hits. The bonus context uses
        /// no interaction and skips storage limits. The internal callback raises OnDeposit and
        /// deposit tracking itself instead of going through _DepositResult, so this bonus deposit
        /// never triggers _Monitor or a further RandomDeposit roll. The returned task is not
        /// awaited.
        /// </summary>
        internal void RandomDeposit(string randomCategory, GameObject origin, System.Random rng = null)
        {
            if (!_TestCounter(randomCategory))
            {
                return;
            }

            Token token;
            int amount;
            if (RandomLoot(rng, out token, out amount))
            {
                var tokenTable = new BaseTokenTable(token, amount);
                var opContext = OperationContext.CreateContextForBonusDeposit(tokenTable, origin);

                _Deposit(opContext, result => {
                    OnDeposit?.Invoke(opContext);

                    _TRACK_Deposit(opContext);
                });
            }
        }

        #region NEED CLEANING
        /// <summary>
        /// Editor-only buffer for the manual edit properties below; it is not saved with the
        /// template.
        /// </summary>
        private string _editTokenId = string.Empty;
        private int _editTokenQty = 0;

        [TemplateIgnore(true), Category("003.Manual Edit"), Browsable(true), Choice("Token_Choices")]
        public string TokenID
        {
            get { return _editTokenId; }
            // Selecting a token loads its current quantity into the edit buffer, so Quantity shows
            // the held amount.
            set
            {
                _editTokenId = value;
                _editTokenQty = GetToken(_editTokenId);
            }
        }

        [TemplateIgnore(true), Browsable(true), Category("003.Manual Edit")]
        public int Quantity
        {
            get { return _editTokenQty; }
            // Writes straight through _SetToken, bypassing operations, validation and tracking.
            // Nothing is written when the selected id does not resolve to a token, though
            // _SetToken still invalidates the template.
            set
            {
                _editTokenQty = value;
                _SetToken(_editTokenId?.ToToken(), _editTokenQty);
            }
        }

        [TemplateIgnore(true)]
        public Dictionary<string, string> Token_Choices
        {
            // Supplies the option list the Choice attribute on TokenID refers to by this
            // property's name.
            get { return Tokens.ChoicesWithEmpty; }
        }
        #endregion // NEED CLEANING
    }
}
/*************** LOOT DROP ***************/

/*************** InventoryComponent: Fields & Properties ***************/
namespace Game.Components.PlayerProfile
{
    public partial class InventoryComponent
    {
        /// <summary>
        /// First parameter is the token as changed, second is the old quantity and third is the new quantity.
        /// </summary>
        public delegate void TokenChangeHandler(Token token, int oldQuantity, int newQuantity, OperationContext.EReason reason);
        /// <summary>
        /// Raised by _SetToken only when the stored quantity actually changes; the constructor
        /// subscribes the anticheat handler to it.
        /// </summary>
        public event TokenChangeHandler OnTokenChanged;

        /// <summary>
        /// Raised when the token list changes.
        /// </summary>
        public event EventHandler OnTokenListChanged;

        /// <summary>
        /// Raised when a token reaches storage limits.
        /// </summary>
        public event EventHandler<Token> OnTokenStorageLimit;

        /// <summary>
        /// Template persistence for the quantities. The getter returns the SaveTo form, and the
        /// setter loads it and then drops ids that no longer resolve to a token. The setter does
        /// not raise OnTokenListChanged, so the anticheat mirror is rebuilt only when OnPostStart
        /// raises it.
        /// </summary>
        [TemplateOverride(true), Browsable(false)]
        public InventoryContainer __Tokens
        {
            get { return _tokens.SaveTo(); }
            set
            {
                _tokens.LoadFrom(value, World);
                _CleanObsoleteTokens();
            }
        }
        /// <summary>
        /// Token id to quantity. Quantities can be zero (kept as unlock markers) or negative when
        /// written that way.
        /// </summary>
        private ScrambledInventoryContainer _tokens = new ScrambledInventoryContainer();

        /// <summary>
        /// Gathers unknown ids first and removes them in a second pass, so the container is not
        /// changed while it is being enumerated.
        /// </summary>
        private void _CleanObsoleteTokens()
        {
            List<string> tokenIDsToClean = new List<string>();
            foreach (var pair in _tokens)
            {
                if (pair.Key.ToToken() == null)
                {
                    tokenIDsToClean.Add(pair.Key);
                }
            }

            for (int i = 0, iEnd = tokenIDsToClean.Count; i < iEnd; ++i)
            {
                _tokens.Remove(tokenIDsToClean[i]);
            }
        }

        /// <summary>
        /// Returns the same SaveTo form that __Tokens exposes.
        /// </summary>
        public InventoryContainer GetTokens() { return _tokens.SaveTo(); }
        public int GetToken(Token token) { return GetToken(token?.Id); }
        /// <summary>
        /// A blank id and an absent id both read as zero, so callers cannot tell an unknown token
        /// from an empty one.
        /// </summary>
        public int GetToken(string tokenId)
        {
            if (!string.IsNullOrWhiteSpace(tokenId) && _tokens.ContainsKey(tokenId))
            {
                return _tokens[tokenId];
            }

            return 0;
        }

        /// <summary>
        /// Central setter for a token's quantity: it clamps to the storage limit, writes or removes
        /// the entry, keeps the cached storage counters in step and raises OnTokenChanged with the
        /// given reason. A null token changes nothing, but the template is still invalidated.
        /// </summary>
        private void _SetToken(Token token, int quantity, bool keepEmptyToken = true, bool allowDepositOverflow = false, OperationContext.EReason reason = OperationContext.EReason.UNKNOWN)
        {
            if (token != null)
            {
                int currentQuantity;

                // For an absent token currentQuantity is left at zero, so setting zero on a
                // missing token falls into the equal-quantity branch below.
                bool exists = _tokens.TryGetValue(token.Id, out currentQuantity);

                // A MaxStorageAmount of -1 or lower means no limit. When the token can overflow
                // and already holds more than its limit, the current amount becomes the cap, so
                // the excess is kept but cannot grow. Example: limit 100, held 120, CanOverflow:
                // the cap is 120, so 130 is cut to 120 and 110 is accepted; without CanOverflow,
                // 110 is cut to 100.
                int maxAmount = token.MaxStorageAmount > -1 && token.CanOverflow && currentQuantity > token.MaxStorageAmount
                                    ? currentQuantity
                                    : token.MaxStorageAmount;


                if (token.MaxStorageAmount > -1 && quantity > maxAmount)
                {
                    // Raised whenever the cap is exceeded, even when allowDepositOverflow then
                    // lets the full amount through.
                    OnTokenStorageLimit?.Invoke(this, token);
                    if (!allowDepositOverflow)
                    {
                        quantity = maxAmount;
                    }
                }

                if (quantity != currentQuantity)
                {
                    // With keepEmptyToken false, a result of zero or less removes the entry; with
                    // it true, even a negative quantity is stored.
                    if (keepEmptyToken || quantity > 0)
                    {
                        _tokens[token.Id] = quantity;
                    }
                    else
                    {
                        _tokens.Remove(token.Id);
                    }
                    // Fills the storage cache lazily, then moves the building's counter by the
                    // change. Example: 40 to 55 adds 15 to the building's current count; nothing
                    // moves when no cache entry exists for that building.
                    if (token.StorageBuilding != null)
                    {
                        _CacheStorage();
                        if (_storageInfos.ContainsKey(token.StorageBuilding))
                        {
                            StorageInformation storageInfo = _storageInfos[token.StorageBuilding];
                            storageInfo.current += (quantity - currentQuantity);
                        }
                    }
                    OnTokenChanged?.Invoke(token, currentQuantity, quantity, reason);
                }
                else if (quantity == 0)
                {
                    if (!exists && quantity == 0 && keepEmptyToken)
                    {
                        _tokens[token.Id] = 0;
                    }
                    else if (exists && !keepEmptyToken)
                    {
                        _tokens.Remove(token.Id);
                    }
                }
            }

            // Runs for every call, including a null token and an unchanged quantity.
            World.GetGlobalComponent<LevelTemplateSystem>().Invalidate(this);
        }
        /// <summary>
        /// Sets relative to the current amount with keepEmptyToken left at true, so subtracting
        /// down to zero leaves a zero entry, and nothing stops the result from going below zero.
        /// </summary>
        private void _AddToken(Token token, int quantity, bool allowOverflow = false, OperationContext.EReason reason = OperationContext.EReason.UNKNOWN)
            => _SetToken(token, GetToken(token) + quantity, allowDepositOverflow: allowOverflow, reason: reason);

        /// <summary>
        /// The non-short-circuit | evaluates IsSpecial even when forceIsSpecial is true; tokens
        /// that pass neither test are ignored.
        /// </summary>
        internal void SetSpecialToken(Token token, int quantity, bool keepEmptyToken = true, bool forceIsSpecial = false)
        {
            if (token != null && (token.IsSpecial() | forceIsSpecial))
            {
                _SetToken(token, quantity, keepEmptyToken);
            }
        }
    }
}
/*************** InventoryComponent: Fields & Properties ***************/

/*************** STORAGE ***************/
namespace Game.Components.PlayerProfile
{
    public partial class InventoryComponent
    {
        /// <summary>
        /// Cached counters per storage building data, filled lazily by _CacheStorage and adjusted
        /// in place by _SetToken.
        /// </summary>
        Dictionary<Building, StorageInformation> _storageInfos = new Dictionary<Building, StorageInformation>();

        [TemplateIgnore(true), Browsable(false)]
        public Dictionary<string, StorageInformation> __StorageInfos
        {
            get
            {
                // Re-keys the cache by building id for display or persistence.
                return _storageInfos.ToDictionary(s => s.Key?.Id, s => s.Value);
            }
            // Updates only buildings already in the cache; ids for buildings not cached are
            // ignored, so this has an effect only after _CacheStorage has run.
            set
            {
                foreach (var kp in value)
                {
                    Building bkey = kp.Key.ToBuilding();
                    StorageInformation info;
                    if (_storageInfos.TryGetValue(bkey, out info))
                    {
                        info.current = kp.Value.current;
                        info.maximum = kp.Value.maximum;
                    }
                }
            }
        }

        /// <summary>
        /// Whole-percent fill across all cached storages, written by UpdateStorageFill.
        /// </summary>
        [TemplateOverride(true), Browsable(false)]
        public int __StorageFillState { get; set; } = 0;

        /// <summary>
        /// Builds the cache from the map's storage buildings only when it is empty, the player is
        /// not a visited one and a map exists; once filled it is not refreshed until
        /// ClearStorageCache. Two storage components sharing the same data would make
        /// Dictionary.Add throw.
        /// </summary>
        private void _CacheStorage()
        {
            if (_storageInfos.Count == 0 && !VisitedPlayer && Map != null)
            {
                foreach (var storage in Map.GetBuildings(true).OfType<StorageComponent>())
                {
                    StorageInformation info = new StorageInformation {
                        current = storage.TokenCount,
                        maximum = storage.TokenCapacity
                    };
                    _storageInfos.Add(storage.Data, info);
                }
            }
        }

        /// <summary>
        /// Forces a rebuild from the current buildings; a visited player's cache is left alone.
        /// </summary>
        internal void ClearStorageCache()
        {
            if (!VisitedPlayer)
            {
                _storageInfos.Clear();
                _CacheStorage();
            }
        }

        /// <summary>
        /// Mutable pair of counters; _SetToken changes current in place, so every holder of the
        /// reference sees the update.
        /// </summary>
        public class StorageInformation
        {
            public int current;
            public int maximum;
        }

        /// <summary>
        /// Reads the cached counters for the token's storage building. Cache keys come from
        /// Dictionary.Add and so are never null, which means a token without a storage building
        /// finds nothing and returns false with both outputs at zero.
        /// </summary>
        public bool TryGetStorageCountersForToken(Token token, out int count, out int limit)
        {
            count = limit = 0;

            if (token != null)
            {
                _CacheStorage();

                var storage = _storageInfos.Where(s => s.Key == token.StorageBuilding).Select(s => s.Value).FirstOrDefault();
                if (storage != null)
                {
                    count = storage.current;
                    limit = storage.maximum;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the first active Assignable token as the representative of raw material storage.
        /// </summary>
        public bool TryGetRawMaterialStorageCounters(out int count, out int limit)
            => TryGetStorageCountersForToken(Tokens.Table.FirstOrDefault(t => t.Type == Token.EType.Assignable && t.IsDataScopeActive), out count, out limit);

        /// <summary>
        /// Uses the first active Transformed or Cars token; unlike GetProductStorage it does not
        /// require a storage building, so a first match without one yields false.
        /// </summary>
        public bool TryGetProductStorageCounters(out int count, out int limit)
            => TryGetStorageCountersForToken(Tokens.Table.FirstOrDefault(t => (t.Type == Token.EType.Transformed || t.Type == Token.EType.Cars) && t.IsDataScopeActive), out count, out limit);

        /// <summary>
        /// Scans the live map buildings, not the cache, so it sees buildings placed after the cache
        /// was built; without a map it returns null.
        /// </summary>
        public StorageComponent GetStorageForToken(Token token)
        {
            if (token != null)
            {
                return Map?.GetBuildings(true).OfType<StorageComponent>().FirstOrDefault(s => s.Data == token.StorageBuilding);
            }

            return null;
        }

        /// <summary>
        /// Picks the same representative token as TryGetRawMaterialStorageCounters.
        /// </summary>
        public StorageComponent GetRawMaterialStorage()
        {
            Token token = Tokens.Table.Where(t => t.Type == Token.EType.Assignable && t.IsDataScopeActive).FirstOrDefault();
            return GetStorageForToken(token);
        }

        /// <summary>
        /// Skips product tokens without a storage building so the lookup can match a building.
        /// </summary>
        public StorageComponent GetProductStorage()
        {
            Token token = Tokens.Table.Where(t => (t.Type == Token.EType.Transformed || t.Type == Token.EType.Cars) && t.IsDataScopeActive && t.StorageBuilding != null).FirstOrDefault();

            return GetStorageForToken(token);
        }
    }
}
/*************** STORAGE ***************/

/*************** INVENTORY OPERATIONS ***************/
namespace Game.Components.PlayerProfile
{
    using Game.Utils.TokenTables;

    public partial class InventoryComponent
    {
        public delegate void OperationHandler(OperationContext context);

        /// <summary>
        /// Raised by _DepositResult after the caller's result callbacks, through
        /// GameExt.SafeInvoke, and also directly by RandomDeposit.
        /// </summary>
        public event OperationHandler OnDeposit;
        /// <summary>
        /// Raised after a successful withdrawal, and by _SpecialWithdraw with a fresh context for
        /// each resolver-side removal.
        /// </summary>
        public event OperationHandler OnWithdrawal;
        /// <summary>
        /// Raised only by _ValidateOrPurchaseResult on success.
        /// </summary>
        public event OperationHandler OnValidateOrPurchase;

        /// <summary>
        /// Outcome of one operation with three states: no result yet, success or failure.
        /// _validationDone marks results built by paths that pass isValidationDone, which
        /// IsValidationFailure reports.
        /// </summary>
        public class OperationResult
        {
            private OperationContext _context;
            private bool? _result;
            private bool _validationDone;

            public OperationContext Context { get { return _context; } }

            public bool HasResult { get { return _result.HasValue; } }

            public bool IsSuccess { get { return _result.HasValue && _result.Value; } }

            public bool IsFailure { get { return _result.HasValue && !_result.Value; } }

            public bool IsValidationFailure { get { return IsFailure && _validationDone; } }

            public OperationResult(OperationContext context)
            {
                _context = context;
            }

            public OperationResult(OperationContext context, bool result, bool isValidationDone = false)
                : this(context)
            {
                SetResult(result, isValidationDone);
            }

            /// <summary>
            /// May be called again; the latest call overwrites both the result and the validation
            /// flag.
            /// </summary>
            internal void SetResult(bool result, bool isValidationDone = false)
            {
                _result = result;
                _validationDone = isValidationDone;
            }

            public override string ToString()
                => HasResult ? $"{IsSuccess}" : "<no results>";
        }

        public delegate void FullOperationResultCallback(OperationResult result);

        public delegate void SimpleOperationResultCallback(bool success);

        /// <summary>
        /// Everything one deposit or withdrawal needs: the tokens, reason, interaction mode, seed,
        /// callbacks and tracking data. Tokens can be replaced by conversion while OriginalTokens
        /// keeps the table first supplied.
        /// </summary>
        public class OperationContext
        {
            private OperationValidationCallback _validationCallback;
            private SimpleOperationResultCallback _simpleResultCallback;
            private FullOperationResultCallback _fullResultCallback;
            private object _trackLocation;

            /// <summary>
            /// _WithdrawAsync compares UniqueID with this value to pick PurchaseResolver over the
            /// other resolvers.
            /// </summary>
            public static readonly string DIRECT_PURCHASE_UNIQUE_ID = string.Empty;

            /// <summary>
            /// Sent as the transaction name for resolver refill events.
            /// </summary>
            public static readonly string TRACK_RESOLVER = "PurchaseMissingItems";
            /// <summary>
            /// The track names below are compared by _TRACK_Withdrawal and _TRACK_Deposit to pick
            /// the event layout; names without a dedicated branch fall into the generic purchase
            /// event.
            /// </summary>
            public static readonly string TRACK_BUILDING_PURCHASE = "building_purchase";
            public static readonly string TRACK_BUILDING_UPGRADE = "building_upgrade";
            public static readonly string TRACK_BUILDING_SKIPBUILDTIMER = "building_skip_build";
            public static readonly string TRACK_DECORATION_PURCHASE = "decoration_purchase";
            public static readonly string TRACK_ORDER_SKIPTIMER = "order_skip_timer";
            public static readonly string TRACK_PRODUCTION_SKIPTIMER = "production_skip_timer";
            public static readonly string TRACK_PRODUCTION_INC_SLOTS = "production_inc_slots";
            public static readonly string TRACK_SHOP_REFRESH = "ShopRefresh";
            public static readonly string TRACK_STORAGE_UPGRADE = "storage_upgrade";
            public static readonly string TRACK_RACING_START = "racing_start";
            public static readonly string TRACK_OFFLINE_PURCHASE = "offline_purchase";
            public static readonly string TRACK_INCENTIVIZED_ADS = "incentivized_ads";

            /// <summary>
            /// None fails a short withdrawal outright, OnlyIfError prompts only when tokens are
            /// short, and Always prompts even when everything is held. _ValidateInteractionType may
            /// rewrite the value before use.
            /// </summary>
            public enum EInteraction
            {
                None,
                OnlyIfError,
                Always
            }

            public EReason Reason { get; private set; }
            /// <summary>
            /// Passed through to OnTokenChanged and the anticheat log. _Deposit uses Gift, IAP,
            /// Ads, CalendarReward and DailyQuest to allow overflow or negative amounts, and REFUND
            /// skips the quantity checks on withdrawal.
            /// </summary>
            public enum EReason : int
            {
                UNKNOWN = 0, 
                BUG_FIX, 
                CHEAT, 
                REFUND, 
                Achievement, 
                DailyQuest, 
                DailyQuestFullCompletion, 
                Ads, 
                Bonus, 
                Boost, 
                Building, 
                BuildingRepair, 
                CalendarExpired, 
                CalendarReward, 
                CarProgression, 
                Clan, 
                ClanCompetition, 
                ClanHelp, 
                Emotes,
                Gift, 
                IAP, 
                LevelUp, 
                Market, 
                MiniGame, 
                Order, 
                OrderDealer, 
                OrderHelp, 
                Production, 
                Racing, 
                Shop, 
                SpecialEvent, 
                Tutorial, 
                StorageOverCapacity,
                Cleaning,
                CRM,
                CRM_MERCHANDISING,
                // Named by the UI (010) when it shows a deposit; no deposit of the game gives them yet.
                PlayerRewards, ClaimMission, MissionReward, MissionContractRefreshReward, UpgradeCrateReward,
            }
            

            /// <summary>
            /// Settable because _ValidateInteractionType forces Always for hard-currency-only
            /// requests and can downgrade OnlyIfError to None.
            /// </summary>
            public EInteraction Interaction { get; set; }

            /// <summary>
            /// The table as supplied, before any resolution or conversion; deposit tracking for
            /// production above level 5 reads it.
            /// </summary>
            public ITokenTable OriginalTokens { get; private set; }

            public ITokenTable Tokens { get; private set; }

            /// <summary>
            /// What the player receives in exchange for a withdrawal; it is read only for tracking.
            /// </summary>
            public BaseTokenTable CounterpartTokens { get; private set; }

            /// <summary>
            /// Seeds the conversion generator. The default of 0 gives every default context the
            /// same random sequence.
            /// </summary>
            public int Seed { get; }

            /// <summary>
            /// When set, _Monitor mirrors soft currency amounts into secondary XP.
            /// </summary>
            public bool MonitorSoftCurrency { get; }
            
            /// <summary>
            /// Selects the resolver kind and keys the pending inventory for PersistentResolver.
            /// </summary>
            public string UniqueID { get; }
            public enum EType : int { UNKNOWN = 0, Deposit, Withdrawal, }
            /// <summary>
            /// Set by _Deposit or _WithdrawAsync when processing starts; Refund reads it, and a
            /// context that has never been processed stays UNKNOWN and cannot be refunded.
            /// </summary>
            public EType Type { get; internal set; } = EType.UNKNOWN;
            /// <summary>
            /// Lets the deposit path run registered converters after the conversion tables.
            /// </summary>
            public bool AllowConverters { get; set; }

            /// <summary>
            /// Loot category rolled after a successful deposit through RandomDeposit.
            /// </summary>
            public string RandomDeposit { get; private set; }

            /// <summary>
            /// When false, deposits skip the storage check, and withdrawals skip quantity checks
            /// and prompts and just remove the tokens after validation.
            /// </summary>
            public bool CheckLimits { get; set; }

            public string Title { get; }

            public GameObject Origin { get; private set; }

            public object OtherReason { get; set; }

            /// <summary>
            /// Awaited by a resolver's ConfirmAsync and CancelAsync after answering.
            /// </summary>
            public Task Task { get; }

            /// <summary>
            /// When false, _TRACK_Withdrawal and TRACK_Resolver record nothing for this context.
            /// </summary>
            public bool Tracked { get; }
            public string TrackName { get; }
            /// <summary>
            /// Falls back to Origin when no explicit location was given.
            /// </summary>
            public object TrackLocation { get { return _trackLocation ?? Origin; } }

            /// <summary>
            /// Shared initialiser behind both public constructors; table fields are set by the
            /// callers.
            /// </summary>
            private OperationContext(OperationValidationCallback vcallback, SimpleOperationResultCallback rcallback, FullOperationResultCallback frcallback, EReason reason, EInteraction interaction, int seed, bool monitorSC, string uniqueId, bool allowConverters, string randomDeposit, bool checkLimits, string title, GameObject origin, object otherReason, Task task, bool tracked, string trackName, object trackLocation)
            {
                _validationCallback = vcallback;
                _simpleResultCallback = rcallback;
                _fullResultCallback = frcallback;
                Reason = reason;
                Interaction = interaction;
                Seed = seed;
                MonitorSoftCurrency = monitorSC;
                UniqueID = uniqueId;
                AllowConverters = allowConverters;
                RandomDeposit = randomDeposit;
                CheckLimits = checkLimits;
                Title = title;
                Origin = origin;
                OtherReason = otherReason;
                Task = task;
                Tracked = tracked;
                TrackName = trackName;
                _trackLocation = trackLocation;
            }

            public OperationContext(ITokenTable tokenTable, EReason reason = EReason.UNKNOWN, EInteraction interaction = EInteraction.OnlyIfError, int seed = 0, bool monitorSC = false, string uniqueId = null, bool allowConverters = false, string randomDeposit = null, bool checkLimits = true,
                                    string title = "", GameObject origin = null, object otherReason = null, Task task = null, bool tracked = true, string trackName = null, object trackLocation = null, SimpleOperationResultCallback callback = null, FullOperationResultCallback fcallback = null, OperationValidationCallback vcallback = null)
                : this(vcallback, callback, fcallback, reason, interaction, seed, monitorSC, uniqueId, allowConverters, randomDeposit, checkLimits, title, origin, otherReason, task, tracked, trackName, trackLocation)
            {
                // Both properties start as the same instance; only Tokens is replaced later.
                OriginalTokens = tokenTable;
                Tokens = tokenTable;

                _FilterProductionTokens();
            }

            public OperationContext(TokenTable tokenTable, Game.Utils.ContextualValue contextValue, EReason reason = EReason.UNKNOWN, EInteraction interaction = EInteraction.OnlyIfError, int seed = 0, bool monitorSC = false, string uniqueId = null, bool allowConverters = false, string randomDeposit = null, bool checkLimits = true,
                                    string title = "", GameObject origin = null, object otherReason = null, Task task = null, bool tracked = true, string trackName = null, object trackLocation = null, SimpleOperationResultCallback callback = null, FullOperationResultCallback fcallback = null, OperationValidationCallback vcallback = null)
                : this(vcallback, callback, fcallback, reason, interaction, seed, monitorSC, uniqueId, allowConverters, randomDeposit, checkLimits, title, origin, otherReason, task, tracked, trackName, trackLocation)
            {
                OriginalTokens = tokenTable;
                // Tokens is the resolved view built from the table and contextual value, while
                // OriginalTokens keeps the unresolved table.
                Tokens = new ResolvedTokenTable(tokenTable, contextValue);

                _FilterProductionTokens();
            }

            private void _FilterProductionTokens()
            {
                var productionTokens = new BaseTokenTable(Tokens.Where(e => e.Token.IsProductionScope));
            }

            /******** CONDITIONS ********/
            internal static OperationContext CreateContextForBonusDeposit(ITokenTable tokenTable, GameObject origin)
                => new OperationContext(tokenTable, reason: EReason.Bonus, interaction: EInteraction.None, checkLimits: false, origin: origin);

            /// <summary>
            /// Called by _Convert to swap in the converted table; OriginalTokens stays untouched.
            /// </summary>
            internal void SetConvertedTokens(ITokenTable newTokenTable)
            {
                Tokens = newTokenTable;
            }

            /// <summary>
            /// Creates an empty counterpart table on first request, so callers can add to it
            /// without a null check.
            /// </summary>
            internal BaseTokenTable GetCounterpartTokens()
            {
                if (CounterpartTokens == null)
                {
                    CounterpartTokens = new BaseTokenTable();
                }

                return CounterpartTokens;
            }

            internal void SetCounterpartTokens(BaseTokenTable tokenTable)
            {
                CounterpartTokens = tokenTable;
            }

            /// <summary>
            /// True only for a non-empty table whose every entry is the hard currency token.
            /// Example: {HC×5} is true, {HC×5, SC×10} is false, and an empty table is false.
            /// </summary>
            public bool IsHardCurrency()
            {
                bool onlyHardCurrency = Tokens.Count > 0; // Make sure it is at least something
                foreach (var token in Tokens)
                {
                    if (token.Token != Token.HCToken)
                    {
                        onlyHardCurrency = false;
                    }
                }
                return onlyHardCurrency;
            }

            /// <summary>
            /// Without a validation callback the operation counts as validated.
            /// </summary>
            internal Task<bool> Validate() => _validationCallback?.Invoke() ?? Task.FromResult(true);

            /// <summary>
            /// The full-result callback runs before the simple boolean one.
            /// </summary>
            internal void RaiseResult(OperationResult result)
            {
                _fullResultCallback?.Invoke(result);
                _simpleResultCallback?.Invoke(result.IsSuccess);
            }
        }

        /// <summary>
        /// Async last-moment veto that runs just before tokens change; a false result aborts the
        /// operation.
        /// </summary>
        public delegate Task<bool> OperationValidationCallback();

        #region _Deposit
        /// <summary>
        /// Sums the requested amounts per cached storage building and fails on the first building
        /// whose total would pass its maximum. Tokens without a cached building are not checked.
        /// Example: rows of 30 and 25 stored in one building holding 60 of 100 need 115, so it
        /// fails. With validate set it also tracks the event, enters the CRM section and raises
        /// InventoryFullGameError.
        /// </summary>
        public bool CanDeposit(ITokenTable tokenTable, bool validate = false, OperationContext context = null)
        {
            if (tokenTable == null)
            {
                return false;
            }

            _CacheStorage();

            // Sum the requested amounts per storage building
            Dictionary<Building, int> amountsPerStorage = new Dictionary<Building, int>();
            foreach (var entry in tokenTable)
            {
                // FirstOrDefault on a dictionary yields a pair with a null key on a miss, which
                // the next check uses to skip the entry.
                var storageInfo = _storageInfos.FirstOrDefault(s => s.Key == entry.Token.StorageBuilding);
                if (storageInfo.Key != null)
                {
                    if (!amountsPerStorage.ContainsKey(storageInfo.Key))
                    {
                        amountsPerStorage[storageInfo.Key] = 0;
                    }
                    amountsPerStorage[storageInfo.Key] += entry.Amount;
                }
            }

            foreach (var storage in amountsPerStorage)
            {
                var storageInfo = _storageInfos.FirstOrDefault(s => s.Key == storage.Key);
                int amountToAdd = storage.Value;
                int current = storageInfo.Value.current;
                int maximum = storageInfo.Value.maximum;
                if (current + amountToAdd > maximum)
                {
                    if (validate)
                    {
                        _TRACK_FullInventory(context, storageInfo.Key, storageInfo.Value);
                        GameExt.GetGameCRM(GameObject.World)?.EnterSection("StorageFull");
                        // When this component is the one returned by Inventory, the error also
                        // carries the storage building's game object.
                        if (this == Inventory)
                        {
                            var storageCmp = Map.GetBuildings(true).OfType<StorageComponent>().FirstOrDefault(s => s.Data == storage.Key);
                            RaiseGameError(new InventoryFullGameError(storage.Key, tokenTable, storageCmp?.GameObject));
                        }
                        else
                        {
                            RaiseGameError(new InventoryFullGameError(storage.Key, tokenTable));
                        }
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Order is fixed: set the type, reject bad tables, decide overflow and negatives from the
        /// reason, short-circuit empty deposits, check storage, validate, convert, then add. The
        /// storage check sees pre-conversion amounts, and every path calls internalCallback exactly
        /// once before returning.
        /// </summary>
        private async Task _Deposit(OperationContext context, FullOperationResultCallback internalCallback)
        {
            context.Type = OperationContext.EType.Deposit;

            if (context.Tokens == null || context.Tokens.Any(e => e.Token == null))
            {
                RaiseGameError(new Game.Utils.InternalGameError("Invalid token table provided."));
                internalCallback(new OperationResult(context, false));
                return;
            }

            // These reasons may push tokens past storage limits and also skip the storage check
            // below.
            bool allowOverflow = context.Reason == OperationContext.EReason.Gift
                                 || context.Reason == OperationContext.EReason.IAP
                                 || context.Reason == OperationContext.EReason.Ads
                                 || context.Reason == OperationContext.EReason.CalendarReward
                                 || context.Reason == OperationContext.EReason.DailyQuest;
            // For these reasons a negative amount is applied as a removal; _AddTable otherwise
            // clamps negatives to zero. Example: a Gift of -5 lowers the token by 5.
            bool allowNegativeValues = context.Reason == OperationContext.EReason.Gift
                                       || context.Reason == OperationContext.EReason.IAP
                                       || context.Reason == OperationContext.EReason.CalendarReward;

            /******** NOTHING TO DEPOSIT ********/
            if (context.Tokens.All(e => allowNegativeValues ? e.Amount == 0 : e.Amount <= 0))
            {
                internalCallback(new OperationResult(context, await context.Validate(), true));
                return;
            }

            /******** DO WE HAVE ENOUGH STORAGE? ********/
            if (context.CheckLimits && !allowOverflow && !CanDeposit(context.Tokens, true, context))
            {
                internalCallback(new OperationResult(context, false));
                return;
            }

            if (!await context.Validate())
            {
                internalCallback(new OperationResult(context, false, true));
                return;
            }

            // Conversion runs after validation, so random draws are made only for deposits that
            // will be applied.
            _Convert(context);
            _AddTable(context.Tokens, context.Reason, allowNegativeValues, allowOverflow);
            internalCallback(new OperationResult(context, true));
        }

        /// <summary>
        /// Captures the result through the callback; this relies on _Deposit having called it on
        /// every path before its task completes.
        /// </summary>
        private async Task<OperationResult> _DepositAsync(OperationContext context)
        {
            OperationResult result = null;
            await _Deposit(context, r => {
                result = r;
            });
            return result;
        }

        /// <summary>
        /// On success: soft currency monitoring, tracking, the random loot roll, the caller's
        /// callbacks and finally OnDeposit. A failure only reports to the caller.
        /// </summary>
        private void _DepositResult(OperationContext context, OperationResult result)
        {
            if (result.IsSuccess)
            {
                _Monitor(context);
                _TRACK_Deposit(context);
                RandomDeposit(context.RandomDeposit, context.Origin);

                context.RaiseResult(result);
                GameExt.SafeInvoke(OnDeposit, context);
            }
            else
            {
                context.RaiseResult(result);
            }
        }

        public void Deposit(OperationContext context)
        {
            if (context != null)
            {
                // The task is not awaited; the outcome reaches the caller only through the
                // context's callbacks.
                MoreAsync.FireAndForgetTask(_Deposit(context, result => _DepositResult(context, result)));
            }
        }

        /// <summary>
        /// Returns null for a null context; otherwise returns the result after the success or
        /// failure handling has run.
        /// </summary>
        public async Task<OperationResult> DepositAsync(OperationContext context)
        {
            if (context != null)
            {
                var result = await _DepositAsync(context);
                _DepositResult(context, result);
                return result;
            }
            return null;
        }
        #endregion _Deposit

        /// <summary>
        /// A hard-currency-only request always prompts. An OnlyIfError request is downgraded to
        /// None when some short token cannot be bought, since no prompt could cover it. Example:
        /// needing 5 of a non-buyable token while holding 3 makes the withdrawal fail without a
        /// prompt.
        /// </summary>
        private void _ValidateInteractionType(OperationContext context)
        {
            if (context.IsHardCurrency())
            {
                context.Interaction = OperationContext.EInteraction.Always;
            }
            else if (context.Interaction == OperationContext.EInteraction.OnlyIfError)
            {
                // Missing tokens that can't be bought can't be resolved through a prompt
                bool canBuyMissing = true;
                for (int i = 0, iEnd = context.Tokens.Count; i < iEnd; ++i)
                {
                    var entry = context.Tokens[i];
                    int amountRequested = entry.Amount;
                    int amountAvailable = GetToken(entry.Token);
                    if (amountRequested > amountAvailable && !entry.Token.CanBeBought)
                    {
                        canBuyMissing = false;
                        break;
                    }
                }

                if (!canBuyMissing)
                {
                    context.Interaction = OperationContext.EInteraction.None;
                }
            }
        }

        /// <summary>
        /// Soft currency bought with hard currency uses the player's progression scaling, falling
        /// back to the token's BuyQuantity; every other token uses BuyQuantity.
        /// </summary>
        private float _GetBuyQuantity(Token token) {
            if (token == Token.SCToken && token.BuyCurrency == Token.HCToken) {
                return Player.Progression?.SCScaling ?? token.BuyQuantity;
            }
            else return token.BuyQuantity;
        }

        /// <summary>
        /// Builds one row per input row in the token's buy currency, priced for the shortfall only;
        /// covered rows get a zero amount so both tables keep matching indices, which the resolvers
        /// rely on. Example: need 10, hold 4, BuyQuantity 2.5 gives GameExt.Multiply(6, 2.5) in the
        /// buy currency.
        /// </summary>
        private ITokenTable _CreateTableWithEquivalentPrices(ITokenTable input)
        {
            BaseTokenTable newOutput = new BaseTokenTable();

            for (int i = 0, iEnd = input.Count; i < iEnd; ++i)
            {
                var entry = input[i];
                int amountRequested = entry.Amount;
                int available = GetToken(entry.Token);

                if (amountRequested > available)
                {
                    newOutput.FastAdd(entry.Token.BuyCurrency, GameExt.Multiply(amountRequested - available, _GetBuyQuantity(entry.Token)));
                }
                else
                {
                    newOutput.FastAdd(entry.Token.BuyCurrency, 0);
                }
            }

            return newOutput;
        }

        /// <summary>
        /// Same pricing, and also collects only the shortfalls as tokens to buy; _WithdrawAsync
        /// adds these back when the prompt succeeds.
        /// </summary>
        private ITokenTable _CreateTableWithEquivalentPrices(ITokenTable input, out BaseTokenTable purchaseItems)
        {
            BaseTokenTable newOutput = new BaseTokenTable();
            purchaseItems = new BaseTokenTable();

            for (int i = 0, iEnd = input.Count; i < iEnd; ++i)
            {
                var entry = input[i];
                int amountRequested = entry.Amount;
                int available = GetToken(entry.Token);

                if (amountRequested > available)
                {
                    newOutput.FastAdd(entry.Token.BuyCurrency, GameExt.Multiply(amountRequested - available, _GetBuyQuantity(entry.Token)));
                    purchaseItems.FastAdd(entry.Token, amountRequested - available);
                }
                else
                {
                    newOutput.FastAdd(entry.Token.BuyCurrency, 0);
                }
            }

            return newOutput;
        }

        /// <summary>
        /// Negative amounts are clamped to zero unless allowNegativeValues is set, in which case a
        /// negative entry adds tokens. The fill percentage is refreshed afterwards.
        /// </summary>
        private void _RemoveTable(ITokenTable table, OperationContext.EReason reason, bool allowNegativeValues = false)
        {
            for (int i = 0, iEnd = table.Count; i < iEnd; ++i)
            {
                var entry = table[i];
                _AddToken(entry.Token, allowNegativeValues ? -entry.Amount : -Math.Max(0, entry.Amount), reason: reason);
            }
            UpdateStorageFill();
        }

        /// <summary>
        /// Mirror of _RemoveTable for additions; allowOverflow lets _SetToken keep amounts above
        /// the storage limit.
        /// </summary>
        private void _AddTable(ITokenTable table, OperationContext.EReason reason, bool allowNegativeValues = false, bool allowOverflow = false)
        {
            for (int i = 0, iEnd = table.Count; i < iEnd; ++i)
            {
                var entry = table[i];
                _AddToken(entry.Token, allowNegativeValues ? entry.Amount : Math.Max(0,entry.Amount), allowOverflow, reason);
            }
            UpdateStorageFill();
        }

        /// <summary>
        /// Integer percentage across all cached storages. Example: 150 of 400 gives 37. With no
        /// capacity cached, the previous value is kept.
        /// </summary>
        private void UpdateStorageFill()
        {
            int currents = _storageInfos.Sum(si => si.Value.current);
            int maximums = _storageInfos.Sum(si => si.Value.maximum);
            if (maximums > 0 )
            {
                __StorageFillState = (currents * 100) / maximums;
            }
        }

        /// <summary>
        /// Fails on the first row the inventory cannot cover. With validate set, the raised error
        /// carries the whole table, not only the short row.
        /// </summary>
        public bool CanWithdraw(ITokenTable tokenTable, bool validate = false)
        {
            for (int i = 0, iEnd = tokenTable.Count; i < iEnd; ++i)
            {
                var entry = tokenTable[i];
                int amountRequested = entry.Amount;
                int amountAvailable = GetToken(entry.Token);
                if (amountRequested > amountAvailable)
                {
                    if (validate)
                    {
                        RaiseGameError(new MissingRessourcesGameError(tokenTable));
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Averages a per-row coverage ratio, where covered rows and rows with no positive request
        /// count as 1. Example: need 10 hold 5 gives 0.5, need 4 hold 8 gives 1, so the result is
        /// 0.75. An empty table gives 1.
        /// </summary>
        public float CanWithdrawWithRate(ITokenTable tokenTable)
        {
            float result = 0f;
            for (int i = 0, iEnd = tokenTable.Count; i < iEnd; ++i)
            {
                var entry = tokenTable[i];
                int amountRequested = entry.Amount;
                int amountAvailable = GetToken(entry.Token);

                result += (amountRequested > 0 && amountAvailable < amountRequested) ? (float) amountAvailable / (float) amountRequested : 1f;
            }
            return tokenTable.Count > 0 ? result / tokenTable.Count : 1f;
        }

        #region _Withdraw
        /// <summary>
        /// Works through the cases in order: bad table, nothing to take, limits off, refund, no
        /// interaction, enough held, then the prompt. Only the prompt path waits for a resolver.
        /// </summary>
        private async Task<OperationResult> _WithdrawAsync(OperationContext context)
        {
            context.Type = OperationContext.EType.Withdrawal;

            if (context.Tokens == null || context.Tokens.Any(e => e.Token == null))
            {
                RaiseGameError(new Game.Utils.InternalGameError("Invalid token tables provided."));
                return new OperationResult(context, false);
            }

            /******** ALREADY PAID ********/
            if (context.Tokens.All(e => e.Amount <= 0))
            {
                // Nothing is taken, so validation alone decides.
                return new OperationResult(context, await context.Validate(), true);
            }

            /******** DO WE WANT TO CHECK INVENTORY LEVELS? ********/
            if (!context.CheckLimits)
            {
                // Removes the tokens without comparing them against held amounts.
                var result = await context.Validate();
                if (result)
                {
                    _RemoveTable(context.Tokens, context.Reason);
                }
                return new OperationResult(context, result, true);
            }

            /******** ARE WE PROCESSING A REFUND? ********/
            if (context.Reason == OperationContext.EReason.REFUND)
            {
                var result = await context.Validate();
                if (result)
                {
                    _RemoveTable(context.Tokens, context.Reason);
                }
                return new OperationResult(context, result, true);
            }
            /******** DO WE HAVE ENOUGH ITEMS ? ********/
            _ValidateInteractionType(context);

            // CanWithdraw raises the missing-resources error here, and validation is skipped when
            // it fails.
            if (context.Interaction == OperationContext.EInteraction.None)
            {
                bool result = CanWithdraw(context.Tokens, true) && await context.Validate();
                if (result)
                {
                    _RemoveTable(context.Tokens, context.Reason);
                }
                return new OperationResult(context, result, true);
            }

            if (context.Interaction == OperationContext.EInteraction.OnlyIfError && CanWithdraw(context.Tokens, false))
            {
                bool result = await context.Validate();
                if (result)
                {
                    _RemoveTable(context.Tokens, context.Reason);
                }
                return new OperationResult(context, result, true);
            }

            // Reached for Always, or for OnlyIfError with tokens short. The success action removes
            // the full request, adds back the bought shortfall and removes its price. Example:
            // need 10 wood, hold 4, 2 hard currency each: remove 10 (wood -6), add 6 (wood 0),
            // then remove 12 hard currency.
            BaseTokenTable toPurchaseTokens;
            var alternateTokens = _CreateTableWithEquivalentPrices(context.Tokens, out toPurchaseTokens);
            var successAction = new Action(() => {
                _RemoveTable(context.Tokens, context.Reason, true);
                _AddTable(toPurchaseTokens, context.Reason, true);
                _RemoveTable(alternateTokens, context.Reason);
            });

            // Persistent and purchase resolvers move tokens themselves while agreeing, so the
            // success action becomes a no-op to avoid charging twice. A null UniqueID makes
            // isPersistent false.
            bool isPersistent = !string.IsNullOrEmpty(context.UniqueID);
            bool isPurchase = context.UniqueID == OperationContext.DIRECT_PURCHASE_UNIQUE_ID;
            if (isPersistent | isPurchase)
                successAction = new Action(()=>{});

            // Without a subscriber no one can answer, so the withdrawal fails without validation.
            if (OnWithdrawalPrompt == null)
            {
                return new OperationResult(context, false);
            }

            {
                var result = new OperationResult(context);
                // Bridges the resolver's callback into this await. A subscriber must eventually
                // confirm or cancel, or the await never completes and the resolver's finalizer
                // logs an error.
                var tcs = new TaskCompletionSource<bool>();
                BaseResolver resolver;
                if (isPurchase)
                {
                    resolver = new PurchaseResolver(this, context, result, context.Tokens, alternateTokens, success => {
                        try
                        {
                            tcs.TrySetResult(success);
                        }
                        catch (Exception e)
                        {
                            tcs.SetException(e);
                        }
                    });
                }
                else if (isPersistent)
                {
                    resolver = new PersistentResolver(this, context, result, context.Tokens, alternateTokens, success => {
                        try
                        {
                            tcs.TrySetResult(success);
                        }
                        catch (Exception e)
                        {
                            tcs.SetException(e);
                        }
                    });
                }
                else
                {
                    resolver = new NormalResolver(this, context, result, context.Tokens, alternateTokens, success => {
                        try
                        {
                            tcs.TrySetResult(success);
                        }
                        catch (Exception e)
                        {
                            tcs.SetException(e);
                        }
                    });
                }
                // Subscribers receive the resolver and drive it through AgreeOn, Confirm and
                // Cancel.
                OnWithdrawalPrompt(resolver);

                await tcs.Task;

                if (tcs.Task.Result)
                {
                    // Even after the player accepts, validation can still veto before anything is
                    // removed.
                    var success = await context.Validate();
                    if (success)
                    {
                        successAction();
                    }
                    result.SetResult(success, true);
                }
                else
                {
                    result.SetResult(false);
                }

                return result;
            }
        }

        /// <summary>
        /// Same checks as _WithdrawAsync without the refund branch, but it never removes the
        /// requested tokens: on a successful prompt it only buys the shortfall. Example: need 10
        /// wood, hold 4, 2 hard currency each: add 6 wood and remove 12 hard currency, leaving 10
        /// wood held. It always uses NormalResolver.
        /// </summary>
        private async Task<OperationResult> _ValidateOrPurchaseAsync(OperationContext context)
        {
            context.Type = OperationContext.EType.Withdrawal;

            if (context.Tokens == null || context.Tokens.Any(e => e.Token == null))
            {
                RaiseGameError(new Game.Utils.InternalGameError("Invalid token tables provided."));
                return new OperationResult(context, false);
            }

            /******** ALREADY PAID ********/
            if (context.Tokens.All(e => e.Amount <= 0))
            {
                return new OperationResult(context, await context.Validate(), true);
            }

            /******** DO WE WANT TO CHECK INVENTORY LEVELS? ********/
            if (!context.CheckLimits)
            {
                var result = await context.Validate();
                return new OperationResult(context, result, true);
            }

            /******** DO WE HAVE ENOUGH ITEMS ? ********/
            _ValidateInteractionType(context);

            if (context.Interaction == OperationContext.EInteraction.None)
            {
                bool result = CanWithdraw(context.Tokens, true) && await context.Validate();
                return new OperationResult(context, result, true);
            }

            if (context.Interaction == OperationContext.EInteraction.OnlyIfError && CanWithdraw(context.Tokens, false))
            {
                bool result = await context.Validate();
                return new OperationResult(context, result, true);
            }

            BaseTokenTable toPurchaseTokend;
            var alternateTokens = _CreateTableWithEquivalentPrices(context.Tokens, out toPurchaseTokend);
            var successAction = new Action(() => {
                _AddTable(toPurchaseTokend, context.Reason, false);
                _RemoveTable(alternateTokens, context.Reason);
            });

            if (OnWithdrawalPrompt == null)
            {
                return new OperationResult(context, false);
            }

            {
                var result = new OperationResult(context);
                var tcs = new TaskCompletionSource<bool>();
                BaseResolver resolver = new NormalResolver(this, context, result, context.Tokens, alternateTokens, success => {
                    try
                    {
                        tcs.TrySetResult(success);
                    }
                    catch (Exception e)
                    {
                        tcs.TrySetException(e);
                    }
                });
                OnWithdrawalPrompt(resolver);

                await tcs.Task;

                if (tcs.Task.Result)
                {
                    var success = await context.Validate();
                    if (success)
                    {
                        successAction();
                    }
                    result.SetResult(success, true);
                }
                else
                {
                    result.SetResult(false);
                }

                return result;
            }
        }

        public delegate void ResolverHandler(IResolver resolver);

        public event ResolverHandler OnWithdrawalPrompt;

        /// <summary>
        /// Like _DepositResult without a loot roll, and OnWithdrawal is invoked directly rather
        /// than through GameExt.SafeInvoke.
        /// </summary>
        private void _WithdrawResult(OperationContext context, OperationResult result)
        {
            if (result.IsSuccess)
            {
                _Monitor(context);
                _TRACK_Withdrawal(context);

                context.RaiseResult(result);
                OnWithdrawal?.Invoke(context);
            }
            else
            {
                context.RaiseResult(result);
            }
        }

        public void Withdraw(OperationContext context)
        {
            if(context != null)
            {
                // The task is not awaited; results arrive through the context's callbacks.
                MoreAsync.FireAndForgetTask(WithdrawAsync(context));
            }
        }

        public async Task<OperationResult> WithdrawAsync(OperationContext context)
        {
            if (context != null)
            {
                var result = await _WithdrawAsync(context);
                _WithdrawResult(context, result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Builds an opposite operation from the processed context's Tokens, which hold the
        /// converted table for deposits, with no interaction and no limits. A context whose Type is
        /// still UNKNOWN is not refunded.
        /// </summary>
        public void Refund(OperationContext context)
        {
            OperationContext refundContext = new OperationContext(context.Tokens, OperationContext.EReason.REFUND, title: "", interaction: OperationContext.EInteraction.None, checkLimits: false);
            switch (context.Type)
            {
                case OperationContext.EType.Deposit:
                    Withdraw(refundContext);
                    break;
                case OperationContext.EType.Withdrawal:
                    Deposit(refundContext);
                    break;
            }
        }

        /// <summary>
        /// Refunds only operations that succeeded.
        /// </summary>
        public void Refund(OperationResult r)
        {
            if (r.IsSuccess && r.Context != null)
                Refund(r.Context);
        }

        /// <summary>
        /// Runs the validate-or-purchase flow, then reports through _ValidateOrPurchaseResult.
        /// </summary>
        private async Task ValidateOrPurchaseAsync(OperationContext context)
        {
            var result = await _ValidateOrPurchaseAsync(context);
            _ValidateOrPurchaseResult(context, result);
        }

        private void ValidateOrPurchase(OperationContext context)
        {
            if (context != null)
            {
                MoreAsync.FireAndForgetTask(ValidateOrPurchaseAsync(context));
            }
        }
        /// <summary>
        /// Success runs monitoring but no tracking before raising the callbacks and
        /// OnValidateOrPurchase.
        /// </summary>
        private void _ValidateOrPurchaseResult(OperationContext context, OperationResult result)
        {
            if (result.IsSuccess)
            {
                _Monitor(context);

                context.RaiseResult(result);
                OnValidateOrPurchase?.Invoke(context);
            }
            else
            {
                context.RaiseResult(result);
            }
        }

        /// <summary>
        /// Subtracts directly and announces it with a fresh OnlyIfError context whose Type stays
        /// UNKNOWN, so no monitoring or tracking follows. A null id is skipped.
        /// </summary>
        private void _SpecialWithdraw(string tokenId, int quantity)
        {
            if (tokenId != null)
            {
                var token = tokenId.ToToken();
                _AddToken(token, -quantity);
                OnWithdrawal?.Invoke(new OperationContext(new BaseTokenTable(token, quantity), interaction: OperationContext.EInteraction.OnlyIfError));
            }
        }

        /// <summary>
        /// Stores the pending inventory first, then withdraws up to two tokens; the second one is
        /// skipped when its id is null.
        /// </summary>
        private void _PersistentResolverWithdrawal(string pendingInventoryId, InventoryContainer inventory, string tokenOneId, int tokenOneQty, string tokenTwoId = null, int tokenTwoQty = 0)
        {
            _SetPendingInventory(pendingInventoryId, inventory);
            _SpecialWithdraw(tokenOneId, tokenOneQty);
            _SpecialWithdraw(tokenTwoId, tokenTwoQty);
        }

        /// <summary>
        /// Both sides are checked up front, raising their errors, before anything moves. The
        /// deposit of the sell currency is chained from the withdrawal's success callback with its
        /// own default limit check, and the amounts come from the caller unchanged.
        /// </summary>
        public void SellInventory(string withdrewTokenId, int amountWithdrew, int amountDeposited)
        {
            Token withdrewToken = withdrewTokenId.ToToken();
            if (withdrewToken == null)
            {
                // This should never happen - check if a token ID correctly points to a token
                RaiseGameError(new GameError());
                return;
            }

            Token depositedToken = withdrewToken.SellCurrency;
            if (depositedToken == null)
            {
                // This should never happen - check if every token is sold for at least one other
                RaiseGameError(new GameError());
                return;
            }
            BaseTokenTable tokensWithdrew = new BaseTokenTable();
            tokensWithdrew.FastAdd(withdrewToken, amountWithdrew);
            var depositedTokens = new BaseTokenTable();
            depositedTokens.FastAdd(depositedToken, amountDeposited);

            if (!CanWithdraw(tokensWithdrew, true))
            {
                return;
            }
            if (!CanDeposit(depositedTokens, true,null))
            {
                return;
            }
            
            // Withdrawal and deposit are separate operations and neither is tracked.
            OperationContext sellContext = new OperationContext(tokensWithdrew, reason: OperationContext.EReason.Market, origin: GetStorageForToken(withdrewToken)?.GameObject, tracked: false, callback: success => {
                if (success)
                {
                    Deposit(new OperationContext(depositedTokens, reason: OperationContext.EReason.Market, origin: base.GameObject, tracked: false));
                }
            });
            Withdraw(sellContext);
        }

        /// <summary>
        /// Pairs tokenIds and amounts by index, so amounts needs at least as many entries. The
        /// request goes through ValidateOrPurchase, which only buys what is missing and does not
        /// withdraw.
        /// </summary>
        public void PurchaseIfNeeded(List<string> tokenIds, List <int>amounts, OperationContext.EReason reason, SimpleOperationResultCallback callback, string trackLocation = null)
        {
            BaseTokenTable tokenTable = new BaseTokenTable();
            for(int i = 0; i < tokenIds.Count;i++)
            {
                tokenTable.Add(tokenIds[i].ToToken(), amounts[i], false);
            }
            var context = new OperationContext(tokenTable, reason: reason, interaction: OperationContext.EInteraction.OnlyIfError, checkLimits: true, trackLocation: trackLocation, callback: (success) => {
                callback?.Invoke(success);
            });
            ValidateOrPurchase(context);
        }

        /// <summary>
        /// Negative amounts are deposited as positive ones (-5 becomes 5), and limits are skipped.
        /// The true result means only that the deposit was queued.
        /// </summary>
        public bool SimpleDeposit(string tokenId, int amount, OperationContext.EReason reason)
        {
            var token = tokenId?.ToToken();
            if (token == null)
            {
                return false;
            }

            BaseTokenTable inputTokens = new BaseTokenTable(token, Math.Abs(amount));
            var context = new OperationContext(inputTokens, reason, allowConverters: false, checkLimits: false);

            Deposit(context);
            return true;
        }

        /// <summary>
        /// For monitored contexts, soft currency amounts are mirrored one-to-one into secondary XP,
        /// added on deposits and subtracted on withdrawals, and only once that token is unlocked.
        /// Example: depositing 250 soft currency adds 250 XP. Contexts with Type UNKNOWN change
        /// nothing.
        /// </summary>
        private void _Monitor(OperationContext opCtx)
        {
            if (opCtx.MonitorSoftCurrency)
            {
                int totalSoftCurrency = opCtx.Tokens.Where(e => e.Token.HardcodeType == Token.EHardcodeType.SoftCurrency).Sum(e => e.Amount);
                int xpToReward = (int) Math.Ceiling(1f * totalSoftCurrency);
                if (xpToReward > 0)
                {
                    if (Token.SecondaryXPToken?.IsUnlocked(World) ?? false)
                    {
                        if (opCtx.Type == OperationContext.EType.Deposit)
                        {
                            _AddToken(Token.SecondaryXPToken, xpToReward, reason: OperationContext.EReason.UNKNOWN);
                        }
                        else if (opCtx.Type == OperationContext.EType.Withdrawal)
                        {
                            _AddToken(Token.SecondaryXPToken, -xpToReward, reason: OperationContext.EReason.UNKNOWN);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Withdraws the cost first, with the IAP table as counterpart for tracking, then deposits
        /// the IAP content without limits only if the cost succeeded. Without a cost the item is
        /// always granted. The deposit's own result does not affect the return value.
        /// </summary>
        private async Task<bool> _ProcessIAP(List<SlimTokenTableEntry> iapTable_, List<SlimTokenTableEntry> costTable_ = null, GameItemData storeItemData = null)
        {
            var iapTable = iapTable_.ToBaseTable();
            var costTable = costTable_?.ToBaseTable();

            var canBuyItem = costTable == null || CanWithdraw(costTable);
            if (costTable != null)
            {
                var opContext = new OperationContext(costTable, OperationContext.EReason.UNKNOWN, origin: null, otherReason: storeItemData, trackName: OperationContext.TRACK_OFFLINE_PURCHASE);
                opContext.SetCounterpartTokens(iapTable);

                var result = await WithdrawAsync(opContext);
                canBuyItem = result.IsSuccess;
            }

            if (iapTable != null && canBuyItem)
            {
                var opContext = new OperationContext(iapTable, OperationContext.EReason.IAP, checkLimits: false);
                await DepositAsync(opContext);
            }

            return canBuyItem;
        }

        /// <summary>
        /// Converts to slim lists and back before processing.
        /// </summary>
        internal async Task<bool> ProcessIAP(BaseTokenTable iapTable, BaseTokenTable costTable = null, GameItemData storeItemData = null)
        {
            var iap = iapTable.ToSlim();
            var cost = costTable?.ToSlim();

            return await _ProcessIAP(iap, cost, storeItemData);
        }
        #endregion _Withdraw
    }
}
/*************** INVTENTORY OPERATIONS ***************/

/*************** RESOLVERS ***************/
namespace Game.Components.PlayerProfile
{
    using Game.Utils.TokenTables;

    public partial class InventoryComponent
    {
        /// <summary>
        /// Contract handed to prompt subscribers: rows are indexed 0 to Count-1, each with an
        /// original token and possibly an alternate priced in another token. AgreeOn commits one
        /// row, and Confirm or Cancel finishes the prompt once.
        /// </summary>
        public interface IResolver
        {
            OperationContext Context { get; }

            bool HasResult { get; }

            bool Result { get; }

            int Count { get; }

            EResolveMenu GetMenuType();

            bool CanDoTransaction();

            void Confirm();

            Task ConfirmAsync();

            void Cancel();

            Task CancelAsync();

            Token GetOriginalToken(int index, out int amountRequested, out int amountAvailable);

            bool HasAlternateToken(int index);

            Token GetAlternateToken(int index, out int amountRequested, out int amountAvailable, out EResolveState state);

            bool AgreeOn(int index);
        }

        /// <summary>
        /// Shared plumbing for resolvers: the callback fires at most once, _answer latches the
        /// first Confirm or Cancel, and shop requests can be batched into one error.
        /// </summary>
        public abstract class BaseResolver : IResolver
        {
            private InventoryComponent _inventory;
            private OperationContext _context;
            private OperationResult _result;
            private SimpleOperationResultCallback _callback;
            private Game.Utils.NeedShopGameError _queuedShop;
            /// <summary>
            /// Null until answered; later Confirm or Cancel calls are ignored once it has a value.
            /// </summary>
            private bool? _answer;

            protected bool HasCallback { get { return _callback != null; } }

            public InventoryComponent Inventory { get { return _inventory; } }

            public OperationContext Context { get { return _context; } }

            public bool HasResult { get { return _result.HasResult; } }

            public bool Result { get { return _result.IsSuccess; } }

            public abstract int Count { get; }

            protected BaseResolver(InventoryComponent inventory, OperationContext context, OperationResult result, SimpleOperationResultCallback callback)
            {
                _inventory = inventory;
                _context = context;
                _result = result;
                _callback = callback;

                GameDll.DEBUG_MonitorRef(this);
            }

            /// <summary>
            /// A resolver collected without ever answering still holds its callback, which this
            /// logs as an error.
            /// </summary>
            ~BaseResolver()
            {
                Ixtarex.Log.ErrorWhen(_callback != null, "Resolver never provided with a result.");
            }

            /// <summary>
            /// Starts batching shop requests into one error; a nested call reuses the open batch.
            /// </summary>
            protected void BeginShopQueue() => _queuedShop = _queuedShop ?? new Game.Utils.NeedShopGameError();

            /// <summary>
            /// Raises the batched shop error only when it collected at least one token, then closes
            /// the batch.
            /// </summary>
            protected void EndShopQueue()
            {
                if (_queuedShop != null && _queuedShop.MissingTokens.Any())
                {
                    Inventory.RaiseGameError(_queuedShop);
                }

                _queuedShop = null;
            }

            /// <summary>
            /// Raises a shop error immediately unless a batch is open, in which case the token is
            /// added to the batch.
            /// </summary>
            protected void OpenShop(Token token, int requested, int available)
            {
                if (_queuedShop == null)
                {
                    Inventory.RaiseGameError(new Game.Utils.NeedShopGameError(token, requested, available));
                }
                else
                {
                    _queuedShop.Add(token, requested, available);
                }
            }

            /// <summary>
            /// Clears the callback after invoking it, so HasCallback turns false and the finalizer
            /// stays quiet.
            /// </summary>
            protected void TriggerCallback(bool result)
            {
                _answer = result;
                _callback?.Invoke(result);
                _callback = null;
            }

            internal void SetCallback(SimpleOperationResultCallback callback)
            {
                _callback = callback;
            }

            /******** RESULTS ********/
            public abstract EResolveMenu GetMenuType();

            public abstract bool CanDoTransaction();

            /// <summary>
            /// Default confirm succeeds only when a callback is waiting and the transaction is
            /// possible; otherwise the answer is false.
            /// </summary>
            protected virtual void DoConfirm() => TriggerCallback(HasCallback && CanDoTransaction());

            protected virtual void DoCancel() => TriggerCallback(false);

            public void Confirm()
            {
                if (!_answer.HasValue)
                    DoConfirm();
            }

            /// <summary>
            /// After answering, waits on the context's task when one was supplied.
            /// </summary>
            public async Task ConfirmAsync()
            {
                Confirm();
                if (Context.Task != null)
                {
                    await Context.Task;
                }
            }

            public void Cancel()
            {
                if (!_answer.HasValue)
                    DoCancel();
            }

            public async Task CancelAsync()
            {
                Cancel();
                if (Context.Task != null)
                {
                    await Context.Task;
                }
            }

            /******** INVENTORY ********/
            public abstract Token GetOriginalToken(int index, out int amountRequested, out int amountAvailable);

            public abstract bool HasAlternateToken(int index);

            public abstract Token GetAlternateToken(int index, out int amountRequested, out int amountAvailable, out EResolveState state);

            public abstract bool AgreeOn(int index);
        }

        /******** PERSISTENT RESOLVER ********/
        public class PersistentResolver : BaseResolver
        {
            /// <summary>
            /// The same container stored in the component's pending map under UniqueID, so
            /// agreements survive across resolvers for one operation and are persisted through
            /// __Pendings.
            /// </summary>
            private InventoryContainer _pendingInventory;
            /// <summary>
            /// Wraps the inventory together with the pending container; GetOriginalToken reads
            /// availability through it instead of the inventory alone. The finalizer disposes it.
            /// </summary>
            private GroupInventory _opInventory;

            internal string PendingInventoryID { get { return Context.UniqueID; } }

            private ITokenTable _oriTokens;
            private ITokenTable _altTokens;

            public override int Count { get { return _oriTokens.Count; } }

            internal PersistentResolver(InventoryComponent inventory, OperationContext context, OperationResult result, ITokenTable originals, ITokenTable alternates, SimpleOperationResultCallback callback)
                : base(inventory, context, result, callback)
            {
                _pendingInventory = inventory._GetPendingInventory(PendingInventoryID, true, true);
                _opInventory = new GroupInventory(inventory, _pendingInventory);

                _oriTokens = originals;
                _altTokens = alternates;

                GameDll.DEBUG_MonitorRef(this);
            }

            ~PersistentResolver()
            {
                _opInventory?.Dispose();
            }

            /******** RESULTS ********/
            public override EResolveMenu GetMenuType() => EResolveMenu.Full;

            /// <summary>
            /// Every row not yet agreed on must be covered by the available amount; agreed rows
            /// pass regardless of quantities.
            /// </summary>
            public override bool CanDoTransaction()
            {
                for (int i = 0, iEnd = Count; i < iEnd; ++i)
                {
                    if (_GetState(i) != EResolveState.AgreedOn)
                    {
                        int amountRequested, amountAvailable;
                        GetOriginalToken(i, out amountRequested, out amountAvailable);
                        if (amountRequested > amountAvailable)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Agrees on every remaining row and stops at the first failure; rows committed before
            /// the failure stay committed in the pending inventory.
            /// </summary>
            public bool TryDoTransaction()
            {
                if (!CanDoTransaction())
                {
                    return false;
                }

                for (int i = 0, iEnd = Count; i < iEnd; ++i)
                {
                    // Skip ones already given (using the token through a chain - B gives missing order to A, C gives missing building to B, choose C only)
                    if (_GetState(i) != EResolveState.AgreedOn && !AgreeOn(i))
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// On success the pending entry is deleted and the callback gets true. On failure
            /// Cancel answers false and the pending tokens stay, so a later attempt with the same
            /// UniqueID sees those rows as agreed.
            /// </summary>
            protected override void DoConfirm()
            {
                if (HasCallback && TryDoTransaction())
                {
                    Inventory._SetPendingInventory(PendingInventoryID, null);
                    TriggerCallback(true);
                }
                else
                {
                    Cancel();
                }
            }

            /******** INVENTORY ********/
            private EResolveState _GetState(int index)
            {

                int requested;
                int available;
                var token = GetOriginalToken(index, out requested, out available);
                if (_pendingInventory.ContainsKey(token.Id))
                {
                    return EResolveState.AgreedOn;
                }

                return requested > available ? EResolveState.Required : EResolveState.NotRequired;
            }

            public override Token GetOriginalToken(int index, out int amountRequested, out int amountAvailable)
            {
                var tableEntry = _oriTokens[index];

                amountRequested = tableEntry.Amount;
                amountAvailable = _opInventory.GetToken(tableEntry.Token);
                return tableEntry.Token;
            }

            public override bool HasAlternateToken(int index)
            {
                return _altTokens[index].Token != null;
            }

            /// <summary>
            /// Alternate availability is read from the inventory itself, not the grouped view.
            /// </summary>
            public override Token GetAlternateToken(int index, out int amountRequested, out int amountAvailable, out EResolveState state)
            {
                var tableEntry = _altTokens[index];
                amountRequested = tableEntry.Amount;
                amountAvailable = Inventory.GetToken(tableEntry.Token);
                state = _GetState(index);
                return tableEntry.Token;
            }

            /// <summary>
            /// Commits one row by moving tokens into the pending inventory. Covered rows withdraw
            /// the originals. Short rows with an affordable alternate withdraw what is held plus
            /// the alternate price. Otherwise a shop is requested and false returned. Example: need
            /// 10 wood, hold 4, alternate 12 hard currency with 20 held: pending gets wood×10, and
            /// 4 wood and 12 hard currency are withdrawn.
            /// </summary>
            public override bool AgreeOn(int index)
            {
                int amountRequested, amountAvailable;
                var oriToken = GetOriginalToken(index, out amountRequested, out amountAvailable);
                int altAmountRequested, altAmountAvailable;
                EResolveState altState;
                var altToken = GetAlternateToken(index, out altAmountRequested, out altAmountAvailable, out altState);

                // Does the potential alternate state already present?
                if (altState == EResolveState.AgreedOn)
                {
                    return true;
                }

                // Is the original enough without the alternate? 
                if (amountRequested <= amountAvailable)
                {
                    _pendingInventory.Add(oriToken.Id, amountRequested);
                    Inventory._PersistentResolverWithdrawal(PendingInventoryID, _pendingInventory, oriToken.Id, amountRequested, tokenTwoQty: 0);
                    return true;
                }


                // Do we have an alternate and would it be enough?
                if (altToken != null)
                {
                    if (altAmountRequested <= altAmountAvailable)
                    {
                        _pendingInventory.Add(oriToken.Id, amountRequested);
                        Inventory._PersistentResolverWithdrawal(PendingInventoryID, _pendingInventory, oriToken.Id, amountAvailable, altToken.Id, altAmountRequested);
                        Inventory.TRACK_Resolver(this, oriToken, amountRequested - amountAvailable, altToken, altAmountRequested);

                        return true;
                    }

                    // If not possible to get enough alternate tokens, open the shop to let user buy alternate tokens.
                    else
                    {
                        OpenShop(altToken, altAmountRequested, altAmountAvailable);
                    }
                }
                // If there is no alt tokens, the user needs to buy original token.
                else if (oriToken.Type == Token.EType.Currency)
                {
                    // Without an alternate, only a currency token gets a shop request; other
                    // tokens just fail the row.
                    OpenShop(oriToken, amountRequested, amountAvailable);
                }

                return false;
            }
        }

        /******** PURCHASE RESOLVER ********/
        public class PurchaseResolver : BaseResolver
        {
            private ITokenTable _oriTokens;
            private ITokenTable _altTokens;

            /// <summary>
            /// Indices of rows agreed on during this prompt; nothing persists beyond the resolver.
            /// </summary>
            private HashSet<int> _agreements;

            public override int Count { get { return _oriTokens.Count; } }

            internal PurchaseResolver(InventoryComponent inventory, OperationContext context, OperationResult result, ITokenTable originals, ITokenTable alternates, SimpleOperationResultCallback callback)
                : base(inventory, context, result, callback)
            {
                _oriTokens = originals;
                _altTokens = alternates;

                _agreements = new HashSet<int>();

                GameDll.DEBUG_MonitorRef(this);
            }

            /******** RESULTS ********/
            public override EResolveMenu GetMenuType() => EResolveMenu.Purchase;

            public override bool CanDoTransaction()
            {
                for (int i = 0, iEnd = Count; i < iEnd; ++i)
                {
                    if (_GetState(i) != EResolveState.AgreedOn)
                    {
                        int amountRequested, amountAvailable;
                        GetOriginalToken(i, out amountRequested, out amountAvailable);
                        if (amountRequested > amountAvailable)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Once CanDoTransaction passes, every row not agreed on is already covered, so AgreeOn
            /// takes its covered branch; its result is therefore not checked and the method returns
            /// true.
            /// </summary>
            public bool TryDoTransaction()
            {
                if (!CanDoTransaction())
                {
                    return false;
                }

                for (int i = 0, iEnd = Count; i < iEnd; ++i)
                {
                    // Skip ones already given (using the token through a chain - B gives missing order to A, C gives missing building to B, choose C only)
                    if (_GetState(i) != EResolveState.AgreedOn)
                    {
                        AgreeOn(i);
                    }
                }

                return true;
            }

            protected override void DoConfirm()
            {
                if (HasCallback && TryDoTransaction())
                {
                    TriggerCallback(true);
                }
                else
                {
                    Cancel();
                }
            }

            /******** INVENTORY ********/
            private EResolveState _GetState(int index)
            {

                int requested;
                int available;
                GetOriginalToken(index, out requested, out available);
                if (_agreements.Contains(index))
                {
                    return EResolveState.AgreedOn;
                }

                return requested > available ? EResolveState.Required : EResolveState.NotRequired;
            }

            public override Token GetOriginalToken(int index, out int amountRequested, out int amountAvailable)
            {
                var tableEntry = _oriTokens[index];

                amountRequested = tableEntry.Amount;
                amountAvailable = Inventory.GetToken(tableEntry.Token);
                return tableEntry.Token;
            }

            public override bool HasAlternateToken(int index)
            {
                return _altTokens[index].Token != null;
            }

            public override Token GetAlternateToken(int index, out int amountRequested, out int amountAvailable, out EResolveState state)
            {
                var tableEntry = _altTokens[index];
                amountRequested = tableEntry.Amount;
                amountAvailable = Inventory.GetToken(tableEntry.Token);
                state = _GetState(index);
                return tableEntry.Token;
            }

            /// <summary>
            /// Covered rows are only marked agreed. A short row with an affordable alternate sets
            /// the alternate to its remainder and the original to exactly the requested amount.
            /// Example: need 10 wood, hold 4, price 12 with 20 held: hard currency becomes 8 and
            /// wood becomes 10. The withdrawal path using this resolver applies no further removal.
            /// </summary>
            public override bool AgreeOn(int index)
            {
                int amountRequested, amountAvailable;
                var oriToken = GetOriginalToken(index, out amountRequested, out amountAvailable);
                int altAmountRequested, altAmountAvailable;
                EResolveState altState;
                var altToken = GetAlternateToken(index, out altAmountRequested, out altAmountAvailable, out altState);

                // Does the potential alternate state already present?
                if (altState == EResolveState.AgreedOn)
                {
                    return true;
                }

                // Is the original enough without the alternate? 
                if (amountRequested <= amountAvailable)
                {
                    _agreements.Add(index);
                    return true;
                }


                // Do we have an alternate and would it be enough?
                if (altToken != null)
                {
                    if (altAmountRequested <= altAmountAvailable)
                    {
                        _agreements.Add(index);
                        // Direct sets with the default UNKNOWN reason and empty entries kept; they
                        // bypass validation and tracking other than TRACK_Resolver below.
                        Inventory._SetToken(altToken, altAmountAvailable - altAmountRequested);
                        Inventory._SetToken(oriToken, amountRequested);

                        // Track
                        Inventory.TRACK_Resolver(this, oriToken, amountRequested - amountAvailable, altToken, altAmountRequested);
                        return true;
                    }

                    // If not possible to get enough alternate tokens, open the shop to let user buy alternate tokens.
                    else
                    {
                        OpenShop(altToken, altAmountRequested, altAmountAvailable);
                    }
                }
                // If there is no alt tokens, the user needs to buy original token.
                else if (oriToken.Type == Token.EType.Currency)
                {
                    OpenShop(oriToken, amountRequested, amountAvailable);
                }

                return false;
            }
        }

        /******** NORMAL RESOLVER ********/
        public class NormalResolver : BaseResolver
        {
            /// <summary>
            /// An entry plus the amount available when the resolver was built.
            /// </summary>
            private class TokenData
            {
                public ITokenTableEntry entry;
                public int available;
            }

            /// <summary>
            /// Snapshot of one row taken at construction. agreedOn starts true when the alternate
            /// price is zero or less, which is how covered rows look in the price table.
            /// </summary>
            private class CachedData
            {
                public TokenData original = new TokenData();
                public TokenData alternate = new TokenData();
                public bool agreedOn;
                public int realIndex;
            }

            private List<CachedData> _tokens;
            private List<CachedData> _neededTokens;
            /// <summary>
            /// Alternate amounts promised so far across rows, so two rows paying in the same token
            /// cannot both use the full balance. Example: 20 hard currency, two rows each priced
            /// 12: the first agrees, and the second sees 8 left and requests the shop.
            /// </summary>
            private InventoryContainer _spentTokens;

            public override int Count { get { return _tokens.Count; } }
            public bool IsError { get { return Context.Interaction == OperationContext.EInteraction.OnlyIfError; } }

            public int NeededCount { get {return _neededTokens.Count; } }

            /// <summary>
            /// Takes availability snapshots and assumes alternates has at least as many rows as
            /// originals. Rows short at this moment are also listed in _neededTokens for
            /// GetNeededToken and tracking.
            /// </summary>
            internal NormalResolver(InventoryComponent inventory, OperationContext context, OperationResult result, ITokenTable originals, ITokenTable alternates, SimpleOperationResultCallback callback)
                : base(inventory, context, result, callback)
            {
                _tokens = new List<CachedData>(originals.Count);
                _neededTokens = new List<CachedData>(originals.Count);
                _spentTokens = new InventoryContainer();

                for (int i = 0, iEnd = originals.Count; i < iEnd; ++i)
                {
                    CachedData data = new CachedData();

                    var oriEntry = originals[i];
                    var altEntry = alternates[i];

                    data.original.entry = oriEntry;
                    data.original.available = inventory.GetToken(oriEntry.Token);
                    data.alternate.entry = altEntry;
                    data.alternate.available = inventory.GetToken(altEntry.Token);
                    data.agreedOn = altEntry.Amount <= 0;
                    data.realIndex = i;

                    _tokens.Add(data);

                    if(data.original.entry.Amount > data.original.available)
                    {
                        _neededTokens.Add(data);
                    }
                }
            }

            /// <summary>
            /// Zero when nothing of that token has been promised yet.
            /// </summary>
            private int _GetSpentAmount(Token token)
            {
                int result = 0;
                _spentTokens.TryGetValue(token?.Id, out result);
                return result;
            }

            /******** RESULTS ********/
            public override EResolveMenu GetMenuType()
            {
                if (Context.IsHardCurrency())
                {
                    return EResolveMenu.Confirm;
                }
                else
                {
                    if (Context.Reason == OperationContext.EReason.BuildingRepair)
                    {
                        return EResolveMenu.Repair;
                    }
                    return IsError ? EResolveMenu.MissingOnly : EResolveMenu.Full;
                }
            }

            /// <summary>
            /// Rows with an alternate must be agreed on, and rows without one must be covered by
            /// their snapshot. Nothing is spent here; the withdrawal path applies the changes after
            /// validation.
            /// </summary>
            public override bool CanDoTransaction()
            {
                bool agreedOnAllNecessaries = true;
                for (int i = 0, iEnd = _tokens.Count; i < iEnd; ++i)
                {
                    if (HasAlternateToken(i))
                    {
                        agreedOnAllNecessaries = agreedOnAllNecessaries && _tokens[i].agreedOn;
                    }
                    else
                    {
                        int amountRequested, amountAvailable;
                        GetOriginalToken(i, out amountRequested, out amountAvailable);
                        agreedOnAllNecessaries = agreedOnAllNecessaries && !(amountRequested > amountAvailable);
                    }
                }
                return agreedOnAllNecessaries;
            }

            /// <summary>
            /// Tracks the refill before answering true; when the callback is gone or rows are
            /// missing, it cancels instead.
            /// </summary>
            protected override void DoConfirm()
            {
                if (HasCallback && CanDoTransaction())
                {
                    Inventory.TRACK_Resolver(this);

                    TriggerCallback(true);
                }
                else
                {
                    Cancel();
                }
            }

            /******** INVENTORY ********/
            public override Token GetOriginalToken(int index, out int amountRequested, out int amountAvailable)
            {
                var data = _tokens[index];
                amountRequested = data.original.entry.Amount;
                amountAvailable = data.original.available;
                return data.original.entry.Token;
            }

            public override bool HasAlternateToken(int index)
            {
                return _tokens[index].alternate.entry.Token != null;
            }

            /// <summary>
            /// Availability excludes what other rows of this resolver have already promised in the
            /// same token.
            /// </summary>
            public override Token GetAlternateToken(int index, out int amountRequested, out int amountAvailable, out EResolveState state)
            {
                var data = _tokens[index];
                amountRequested = data.alternate.entry.Amount;
                amountAvailable = data.alternate.available - _GetSpentAmount(data.alternate.entry.Token);
                state = amountRequested <= 0 ? EResolveState.NotRequired : (data.agreedOn ? EResolveState.AgreedOn : EResolveState.Required);
                return data.alternate.entry.Token;
            }

            /// <summary>
            /// Only reserves the alternate in _spentTokens; no token leaves the inventory here.
            /// When the remaining alternate falls short, a shop is requested and the row stays
            /// unagreed. A row without an alternate can only trigger a shop for currency tokens,
            /// using the live amount.
            /// </summary>
            public override bool AgreeOn(int index)
            {
                var data = _tokens[index];

                if (data.agreedOn)
                {
                    return true;
                }
                var alternate = data.alternate;
                if (alternate.entry.Token != null)
                {
                    int availableLeft = alternate.available - _GetSpentAmount(alternate.entry.Token);
                    if (availableLeft < alternate.entry.Amount)
                    {
                        OpenShop(alternate.entry.Token, alternate.entry.Amount, availableLeft);
                    }
                    else
                    {
                        if (_spentTokens.ContainsKey(alternate.entry.Token.Id))
                        {
                            _spentTokens[alternate.entry.Token.Id] += alternate.entry.Amount;
                            data.agreedOn = true;
                        }
                        else
                        {
                            _spentTokens[alternate.entry.Token.Id] = alternate.entry.Amount;
                            data.agreedOn = true;
                        }
                    }
                }
                else if (data.original.entry.Token.Type == Token.EType.Currency)
                {
                    OpenShop(data.original.entry.Token, data.original.entry.Amount, Inventory.GetToken(data.original.entry.Token));
                }

                return data.agreedOn;
            }

            /// <summary>
            /// Index runs over short rows only and is mapped back to the full row index.
            /// </summary>
            public Token GetNeededToken(int index, out int amountRequested, out int amountAvailable)
            {
                var data = _neededTokens[index];
                return GetOriginalToken(data.realIndex, out amountRequested, out amountAvailable);
            }

            /// <summary>
            /// Returns the single alternate token shared by all rows that have one, or null when
            /// they differ or no row has one. Requests are summed, while availability comes from
            /// the last row, net of promised amounts. The state is Required when any row is
            /// Required and AgreedOn otherwise. Example: rows priced 5 and 7 in hard currency give
            /// 12 requested.
            /// </summary>
            public Token GetUniqueAlternateToken(out int amountRequested, out int amountAvailable, out EResolveState state)
            {
                Token token = null;
                amountRequested = amountAvailable = 0;
                state = EResolveState.AgreedOn;

                for (int i = 0, iEnd = Count; i < iEnd; ++i)
                {
                    if (HasAlternateToken(i))
                    {
                        int reqAmount, availAmount;
                        EResolveState itemState;
                        var alternate = GetAlternateToken(i, out reqAmount, out availAmount, out itemState);
                        if (token != null && token != alternate)
                        {
                            return null;
                        }

                        token = alternate;
                        amountRequested = amountRequested + reqAmount;
                        amountAvailable = availAmount;
                        state = state == EResolveState.AgreedOn && itemState == EResolveState.AgreedOn ? EResolveState.AgreedOn : (itemState == EResolveState.Required) ? EResolveState.Required : state;
                    }
                }

                return token;
            }

            /// <summary>
            /// Agrees on every row with an alternate and batches all resulting shop requests into
            /// one error.
            /// </summary>
            public void AgreeOnEverything()
            {
                BeginShopQueue();
                for (int i = 0, iEnd = Count; i < iEnd; ++i)
                {
                    if(HasAlternateToken(i))
                    {
                        AgreeOn(i);
                    }
                }
                EndShopQueue();
            }

            /// <summary>
            /// Only checks the total of the original amounts against held hard currency and
            /// requests the shop when short; it does not agree on any row.
            /// </summary>
            public void AgreeOnHardCurrency()
            {
                if (Context.IsHardCurrency())
                {
                    var available = Inventory.GetToken(Token.HCToken);
                    var requested = _tokens.Sum(cd => cd.original.entry.Amount);

                    if (available < requested)
                    {
                        OpenShop(Token.HCToken, requested, available);
                    }
                }
            }
        }
    }
}
/*************** RESOLVERS ***************/

/*************** ERRORS ***************/
namespace Game.Components.PlayerProfile
{
    using Game.Utils.TokenTables;

    public partial class InventoryComponent
    {
        #region _Errors
        /// <summary>
        /// Base for inventory errors, carrying the tokens involved and an optional origin object.
        /// </summary>
        public class InventoryOperationGameError : SimpleGameError
        {
            public ITokenTable Tokens { get; private set; }

            public GameObject Origin { get; private set; }

            protected InventoryOperationGameError(string errorMessageId, ITokenTable tokenTable, GameObject origin = null)
                : base(errorMessageId)
            {
                Tokens = tokenTable;
                Origin = origin;
            }
        }

        public class InventoryFullGameError : InventoryOperationGameError
        {
            private Building _storageData;

            /// <summary>
            /// The message is the localized name of the full storage building.
            /// </summary>
            public override string Message {get{ return StringID.LocString(_storageData.Name); } }
            public InventoryFullGameError(Components.Gameplay.Buildings.StorageComponent storage, ITokenTable tokenTable, GameObject origin = null) : this(storage?.Data, tokenTable, origin)
            {
            }

            public InventoryFullGameError(Building storageData, ITokenTable tokenTable, GameObject origin = null)
                : base("menu.storage_full", tokenTable, origin)
            {
                _storageData = storageData;
            }
        }

        /// <summary>
        /// The message names only the first token of the table.
        /// </summary>
        public class MissingRessourcesGameError : InventoryOperationGameError
        {
            public MissingRessourcesGameError(ITokenTable tokenTable, GameObject origin = null)
                : base("menu.NOT_ENOUGH_TOKEN".LocString(tokenTable.FirstOrDefault().Token.Name), tokenTable, origin)
            { }
        }
        #endregion _Errors
    }
}
/*************** Errors ***************/

/*************** TRACKING ***************/
namespace Game.Components.PlayerProfile
{
    using Game.Utils.TokenTables;

    public partial class InventoryComponent
    {
        #region _Track
        /// <summary>
        /// Skipped in headless worlds. Tool deposits are accumulated into the analytics component's
        /// global transaction table. Production deposits accumulate their original tokens above
        /// level 5, and at level 5 or below record a collect event per deposit. Incentivized-ad
        /// deposits record their own event.
        /// </summary>
        private void _TRACK_Deposit(OperationContext context)
        {
            if (!World.Headless)
            {
                var ddna = Ixtarex.DeltaDNA.Singleton<Ixtarex.DeltaDNA.DDNA>.Instance as GameDDNAComponent;
                foreach (var tokenTableEntry in context.Tokens)
                {
                    if (tokenTableEntry.Token.Type == Token.EType.Tool)
                    {
                        ddna.AddTokenInGlobalTransactionTokenTable(tokenTableEntry.Token, tokenTableEntry.Amount);
                    }
                }

                if (context.Reason == OperationContext.EReason.Production)
                {
                    if (Player.Level > 5)
                    {
                        foreach (var originalTokenTableEntry in context.OriginalTokens)
                        {
                            ddna.AddTokenInGlobalTransactionTokenTable(originalTokenTableEntry.Token, originalTokenTableEntry.Amount);
                        }
                    }
                    else
                    {
                        new Ixtarex.DeltaDNA.GameEvent("transaction")
                            .AddPlayerProgress(Player)
                            .AddTransaction("collect", context, context.TrackLocation)
                            .AddProduct("productsSpent")
                            .AddProduct("productsReceived", context.Tokens)
                            .Record();
                    }
                }
                else if (context.TrackName == OperationContext.TRACK_INCENTIVIZED_ADS)
                {
                    new Ixtarex.DeltaDNA.GameEvent("transaction")
                        .AddPlayerProgress(Player)
                        .AddProduct("productsReceived", context.Tokens)
                        .AddProduct("productsSpent")
                        .AddTransaction("ad_skiptimer", "watchIncentiveAd", "driveinTheatre")
                        .AddParam("abGroup", GameExt.GetGameCRM(World)?.ABGroups ?? "")
                        .Record();
                }
            }
        }

        /// <summary>
        /// Maximum capacity at the last storage-full event; events are recorded only when the
        /// capacity differs. Example: two full checks at capacity 100 give one event, and after an
        /// upgrade to 150 the next full check gives another. The value is shared across all
        /// storages.
        /// </summary>
        private int _lastStorageCapacity = 0;
        private void _TRACK_FullInventory(OperationContext context, Building building, StorageInformation storageInfo)
        {
            // A null context records nothing; SellInventory checks deposits with a null context.
            if (context != null)
            {
                // hacky, we're checking when storage becomes "full" from not full
                if (_lastStorageCapacity != storageInfo.maximum)
                {
                    new Ixtarex.DeltaDNA.GameEvent("storageFull")
                    .AddPlayerProgress(Player)
                    .AddTransaction(string.Empty, context, context.TrackLocation)
                    .AddParam("storageCapacity", storageInfo.maximum)
                    .AddParam("storageId", building.Id)
                    .Record();
                    _lastStorageCapacity = storageInfo.maximum;
                }
            }
        }

        /// <summary>
        /// Records only tracked withdrawals that spend hard currency alone or include soft
        /// currency, with the event layout chosen by TrackName.
        /// </summary>
        private void _TRACK_Withdrawal(OperationContext context)
        {
            // Track hard currency
            if (context.Tracked && (context.IsHardCurrency() || context.Tokens.Any(t => t.Token == Token.SCToken)))
            {
                if (context.TrackName == OperationContext.TRACK_BUILDING_PURCHASE || context.TrackName == OperationContext.TRACK_DECORATION_PURCHASE)
                {

                    new Ixtarex.DeltaDNA.GameEvent("transaction")
                        .AddPlayerProgress(Player)
                        .AddTransaction("purchase", context, "Shop")
                        .AddProduct("productsSpent", context.Tokens, true)
                        .AddProduct("productsReceived", context.Origin)
                        .Record();

                }
                else if (context.TrackName == OperationContext.TRACK_OFFLINE_PURCHASE)
                {
                    new Ixtarex.DeltaDNA.GameEvent("transaction")
                        .AddPlayerProgress(Player)
                        .AddTransaction("purchase", "IAP Purchase", "store")
                        .AddProduct("productsSpent", context.Tokens, true)
                        .AddProduct("productsReceived", context.CounterpartTokens)
                        .AddParam("productID", (context.OtherReason as GameItemData)?.Id ?? "")
                        .Record();
                }
                else if (context.TrackName == OperationContext.TRACK_PRODUCTION_SKIPTIMER && context.OtherReason as Token != null)
                {
                    new Ixtarex.DeltaDNA.GameEvent("transaction")
                        .AddPlayerProgress(Player)
                        .AddTransaction("purchase", context, context.TrackLocation)
                        .AddProduct("productsSpent", context.Tokens, true)
                        .AddProduct("productsReceived", context.OtherReason as Token, 1)
                        .Record();
                }
                else
                {
                    new Ixtarex.DeltaDNA.GameEvent("transaction")
                        .AddPlayerProgress(Player)
                        .AddTransaction("purchase", context, context.TrackLocation)
                        .AddProduct("productsSpent", context.Tokens, true)
                        .AddProduct("productsReceived", context.CounterpartTokens)
                        .Record();
                }
            }
        }

        /// <summary>
        /// Records a refill event only when the alternate paid was hard currency.
        /// </summary>
        internal void TRACK_Resolver(IResolver resolver, Token oriToken, int oriAmount, Token altToken, int altAmount)
        {
            // Track refils
            if (resolver != null && resolver.Context != null && resolver.Context.Tracked && altToken == Token.HCToken)
            {
                new Ixtarex.DeltaDNA.GameEvent("transaction")
                    .AddPlayerProgress(Player)
                    .AddTransaction("purchase", OperationContext.TRACK_RESOLVER, resolver.Context.TrackLocation)
                    .AddProduct("productsSpent", altToken, altAmount)
                    .AddProduct("productsReceived", oriToken, oriAmount)
                    .Record();
            }
        }

        /// <summary>
        /// Lists every row's alternate as spent and every short row's shortfall as received, and
        /// records the event only when at least one alternate is hard currency. Example: a short
        /// row needing 10 with 4 held reports 6 received.
        /// </summary>
        internal void TRACK_Resolver(NormalResolver resolver)
        {
            // Track refills
            if (resolver != null && resolver.Context != null)
            {
                BaseTokenTable alternativeTokens = new BaseTokenTable();
                BaseTokenTable neededTokens = new BaseTokenTable();
                bool hasAlternate = false;
                for (int i = 0, iEnd = resolver.Count; i < iEnd; ++i)
                {
                    if (resolver.HasAlternateToken(i))
                    {
                        int amountRequested;
                        int amountAvailable;
                        InventoryComponent.EResolveState state;
                        var token = resolver.GetAlternateToken(i, out amountRequested, out amountAvailable, out state);

                        hasAlternate = hasAlternate || token == Token.HCToken;

                        alternativeTokens.Add(token, amountRequested, false);
                    }
                }

                for (int i = 0, iEnd = resolver.NeededCount; i < iEnd; ++i)
                {
                    int neededAmount;
                    int amountAvailable;
                    var token = resolver.GetNeededToken(i, out neededAmount, out amountAvailable);

                    neededTokens.Add(token, (neededAmount - amountAvailable), false);
                }

                // Track analytics for instant purchase of items
                if (hasAlternate)
                {
                    new Ixtarex.DeltaDNA.GameEvent("transaction")
                        .AddPlayerProgress(Player)
                        .AddTransaction("purchase", OperationContext.TRACK_RESOLVER, resolver.Context.TrackLocation)
                        .AddProduct("productsSpent", alternativeTokens, false)
                        .AddProduct("productsReceived", neededTokens, false)
                        .Record();
                }
            }
        }
        #endregion _Track
    }
}
/*************** TRACKING ***************/

/*************** DEBUG ***************/
namespace Game.Components.PlayerProfile
{
    public partial class InventoryComponent
    {
        /// <summary>
        /// Lets other components wait for this inventory: OnPostStart raises the load, and OnStop
        /// clears the instance.
        /// </summary>
        public static SafeLoader<InventoryComponent> SafeLoader { get; } = new SafeLoader<InventoryComponent>();

        #region _DEBUG
        /// <summary>
        /// Prints quantities sorted by token id to the console.
        /// </summary>
        private void _DEBUG_PrintTokens(string label = null)
        {
            Console.WriteLine(label ?? "");
            foreach (var pair in _tokens.OrderBy(t => t.Key))
                Console.WriteLine($"   {pair.Key,-20} = {pair.Value}");
        }

        private void _DEBUG_PrintToken(string action)
        {
        }

        /// <summary>
        /// Flips the global storage flag, then rebuilds the cache so the capacities are read again.
        /// </summary>
        internal void DEBUG_SetInfiniteStorage(bool infinite)
        {
            if (!VisitedPlayer)
            {
                StorageComponent.dbg_infiniteStorage = infinite;
                ClearStorageCache();
            }
        }

        public void DEBUG_SetToken(string tokenId, int qty)
        {
            // Empty entries are not kept, so setting zero removes the token's entry.
            _SetToken(tokenId.ToToken(), qty, false);
        }

        /// <summary>
        /// Raises currency, assignable and transformed tokens to at least the given amounts without
        /// lowering any of them; other token types are untouched.
        /// </summary>
        public void DEBUG_AddResources(int currencyAmount, int assignableAmount, int finishedAmount)
        {
            foreach (var token in Tokens.Table)
            {
                switch (token.Type)
                {
                    case Token.EType.Currency:
                        _SetToken(token, Math.Max(GetToken(token), currencyAmount));
                        break;
                    case Token.EType.Assignable:
                        _SetToken(token, Math.Max(GetToken(token), assignableAmount));
                        break;
                    case Token.EType.Transformed:
                        _SetToken(token, Math.Max(GetToken(token), finishedAmount));
                        break;
                }
            }
        }

        /// <summary>
        /// Zeroes assignable and transformed tokens while leaving currencies intact.
        /// </summary>
        public void DEBUG_RemoveResources()
        {
            foreach (var token in Tokens.Table)
            {
                switch (token.Type)
                {
                    case Token.EType.Currency:
                        break;
                    case Token.EType.Assignable:
                        _SetToken(token, 0);
                        break;
                    case Token.EType.Transformed:
                        _SetToken(token, 0);
                        break;
                }
            }
        }
        #endregion _DEBUG
    }
}
/*************** DEBUG ***************/

/*************** DEBUG TOOLS ***************/
namespace Game.Components.PlayerProfile
{
    public partial class InventoryComponent
    {
        #region _DebugTools
        /// <summary>
        /// For each level crossed (3 to 5 covers levels 4 and 5), writes a zero entry for each
        /// newly available token the player lacks. It writes _tokens directly, so no OnTokenChanged
        /// event or template invalidation follows, and existing quantities are left alone.
        /// </summary>
        private void _OnPlayerLeveledUp(int previousLevel, int newLevel)
        {
            for (int level = previousLevel + 1; level <= newLevel; ++level)
            {
                var newTokens = Player.GetTokensForLevel(level);
                foreach (var newToken in newTokens)
                {
                    int refCount;
                    if (!_tokens.TryGetValue(newToken.Data.Id, out refCount))
                    {
                        _tokens[newToken.Data.Id] = 0; // Reserve thus unlock token.
                    }
                }
            }
        }
        #endregion _DebugTools
    }
}
/*************** DEBUG TOOLS ***************/

/*************** INIT ***************/
namespace Game.Components.PlayerProfile
{
    using Component = Ixtarex.Engine.Component;

    public partial class InventoryComponent
    {
        public override void OnPostStart()
        {
            base.OnPostStart();

            // Monitor player level ups
            PlayerProfileComponent.SafeLoader.OnClientLoad(playerCmp => {
                // Unsubscribing first keeps a single subscription if this runs more than once.
                playerCmp.OnPlayerLeveledUp -= _OnPlayerLeveledUp;
                playerCmp.OnPlayerLeveledUp += _OnPlayerLeveledUp;
            });

            // Rebuild the storage cache once the game data is loaded
            GameDllComponent.SafeLoader.OnLoad(gameComponent => {
                // Storage buildings depend on loaded game data, so the cache is rebuilt once it is
                // ready.
                ClearStorageCache();
            });

            SafeLoader.RaiseLoad(this);

            // Raised last, which rebuilds the anticheat mirror from the quantities loaded so far.
            OnTokenListChanged?.Invoke(this, EventArgs.Empty);
        }

        public override void OnStop()
        {
            SafeLoader.ClearInstance(this);
            base.OnStop();
        }
    }
}
/*************** INIT ***************/

/*************** ANTICHEAT ***************/
namespace Game.Components.PlayerProfile
{
    public partial class InventoryComponent
    {
        /// <summary>
        /// Scrambled mirror of every quantity, compared against the old value on each change.
        /// </summary>
        private Dictionary<string, ScrambledInt> _antiCheatContent = new Dictionary<string, ScrambledInt>();

        /// <summary>
        /// Subscribes the anticheat handlers before any token event can fire.
        /// </summary>
        public InventoryComponent() : base()
        {
            OnTokenChanged += _ANTICHEAT_TokenChanged;
            OnTokenListChanged += _ANTICHEAT_PopulateRefs;
        }

        /// <summary>
        /// Rebuilds the mirror from the current quantities, discarding previous values.
        /// </summary>
        private void _ANTICHEAT_PopulateRefs(object sender, EventArgs e)
        {
            _antiCheatContent.Clear();
            foreach (var kp in _tokens)
                _antiCheatContent.Add(kp.Key, new ScrambledInt(kp.Value));
        }

        /// <summary>
        /// Compares the mirror with the reported old quantity and reports a mismatch; a token seen
        /// for the first time is seeded with its old value, so it never mismatches. The logged
        /// delta is max(new, 0) minus old, or zero when old was negative. Example: 40 to 25 logs
        /// -15, and 10 to -3 logs -10. Visited players are skipped.
        /// </summary>
        private void _ANTICHEAT_TokenChanged(Token token, int oldQuantity, int newQuantity, OperationContext.EReason reason)
        {
            if (token == null || VisitedPlayer)
                return;

            ScrambledInt anticheatValue;
            if (!_antiCheatContent.TryGetValue(token.Id, out anticheatValue))
                _antiCheatContent[token.Id] = anticheatValue = new ScrambledInt(oldQuantity);

            if (anticheatValue.Value != oldQuantity)
            {
                string msg = string.Format("Token {0} was supposed to be {1}. It was {2}.", token.Id, anticheatValue.Value, oldQuantity);
                GameExt.GetCarWasherAT(World)?.Report(Portal.Common.ATPlatformType.ClientEvent, Portal.Common.ATEventType.InventoryMemManipulation, ServerTime.Now.ToUniversalTime(), 100, 1, msg);
            }

            int delta = oldQuantity < 0 ? 0 : GameMath.Max(newQuantity, 0) - oldQuantity;
            if (delta != 0)
            {
                GameExt.GetCarWasherAT(World)?.AddInvOperation(new CustomerCare.ATCarWasher.InvOperation(0, delta, token.ID, reason));
            }

            anticheatValue.Value = newQuantity;
        }
    }
}
/*************** ANTICHEAT ***************/

/*************** INVENTORY LIST ***************/
namespace Game.Components.PlayerProfile
{
    public partial class InventoryComponent : IInventory
    {
        /// <summary>
        /// Explicit IInventory implementation returning the component's world.
        /// </summary>
        World IInventory.World { get { return World; } }
    }
}
/*************** INVENTORY LIST ***************/

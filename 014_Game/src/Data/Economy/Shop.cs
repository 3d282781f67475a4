/*
 * Loads the "Shops" table lazily and builds selection dictionaries from it. Each Shop row holds
 * stack size limits, incentive settings, an item list, cost modifiers, refresh costs and limits,
 * and a refresh period that defaults to one day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data.Cells;
using Game.Data.Cars.Cells;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Economy
{
    public static class Shops
    {
        private static GameDataTableDict<string, Shop> _table = null;
        public static GameDataTableDict<string, Shop> Table
        {
            get { return _table ?? (_table = GameDatabase.FindDict<string, Shop>("Shops")); }
        }

        public static Dictionary<string, string> Choices
        {
            // Rebuilt on every access. Each key is "TableIndex.Id", for example "3.Parts", and
            // maps to the Id. ToDictionary throws if two rows produce the same key.
            get { return Table.ToDictionary(b => $"{b.TableIndex}.{b.Id}", b => b.Id); }
        }

        public static Dictionary<string, string> ChoicesWithEmpty
        {
            // Adds an empty-string key and value ahead of the Choices pairs and copies the result
            // into a new dictionary.
            get { return new Dictionary<string, string> { { String.Empty, String.Empty } }.Concat(Choices).ToDictionary(p => p.Key, p => p.Value); }
        }
    }

    public class Shop : BaseData, GenericElement<string>
    {
        /// <summary>
        /// A shared instance that keeps all the default values.
        /// </summary>
        public static readonly Shop Default = new Shop();

        public enum EUsage
        {
            None,
            CarProgression
        }

        public string ID { get; set; }
        public string Id { get { return ID; } }

        public EUsage Usage { get; set; } = EUsage.None;

        /// <summary>
        /// Stack sizes default to a minimum of 1 and to int.MaxValue, meaning no upper bound, as
        /// the maximum.
        /// </summary>
        public int MinStackSize { get; set; } = 1;
        public int MaxStackSize { get; set; } = int.MaxValue;
        public float IncentiveChance { get; set; }
        public int IncentiveThreshold { get; set; }

        public TimeCell RefreshGracePeriod { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);

        public ShopItemTable ItemTable { get; set; } = new ShopItemTable();
        public ShopCostModifierTable CostTable2 { get; set; } = new ShopCostModifierTable();

        public SelectorTokenTable RefreshCost { get; set; } = new SelectorTokenTable();
        public int MaxNumRefresh { get; set; }

        /// <summary>
        /// Defaults to one day, stored in a seconds-based cell.
        /// </summary>
        public TimeCell RefreshTime { get; set; } = new TimeCell(TimeSpan.FromDays(1), TimeCell.ESpanType.Seconds);

        public override string ToString() => "Shop: " + Id;
    }

    /// <summary>
    /// A shop entry gated by an unlock token and level, with its own cost offset and stack cap.
    /// </summary>
    public class ShopItem : BaseData, IUnlockable
    {
        public static readonly ShopItem Default = new ShopItem();
        public TokenCell UnlockTokenID { get; set; }
        public Token UnlockToken { get { return UnlockTokenID == null ? null : UnlockTokenID.Data; } }
        public int UnlockLevel { get; set; }

        public int CostOffset { get; set; }

        public int MaxStackSize { get; set; } = int.MaxValue;
    }

    public class ShopItemTable : DataList<ShopItem>
    {
        public ShopItemTable() { }
        public ShopItemTable(string tableName) : base(tableName) { }
    }

    public class ShopCostModifier : BaseData
    {
        /// <summary>
        /// A multiplier of 1.0 is the default.
        /// </summary>
        public float Multiplier { get; set; } = 1.0f;
        public override string ToString() => $"Shop Cost Modifier: {Multiplier}";
    }

    public class ShopCostModifierTable : DataList<ShopCostModifier>
    {
        public ShopCostModifierTable() { }
        public ShopCostModifierTable(string tableName) : base(tableName) { }
    }
}

using System;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine.TableLoader;

namespace Game.Data
{
    public class SkipCostTokenTableEntry : DataTokenTableEntry
    {
        public int TimeLeft { get; set; }
    }

    public class SkipCostTokenTable : DataTokenTable<SkipCostTokenTableEntry>
    {
        public SkipCostTokenTable() : base()
        {
        }

        public SkipCostTokenTable(string tableName)
            : base(tableName)
        {
        }

        /// <summary>
        /// Finds the entry with the largest TimeLeft at or below timeLeft and the one with the
        /// smallest TimeLeft above it. Entries with equal times keep the earlier one.
        /// </summary>
        private void _GetEntries(int timeLeft, out SkipCostTokenTableEntry lowerBoundEntry, out SkipCostTokenTableEntry upperBoundEntry)
        {
            lowerBoundEntry = null;
            upperBoundEntry = null;
            for (int i = 0, e = Count; i < e; ++i)
            {
                var entry = this[i];
                if (entry.TimeLeft <= timeLeft)
                {
                    if (lowerBoundEntry == null || lowerBoundEntry.TimeLeft < entry.TimeLeft)
                    {
                        lowerBoundEntry = entry;
                    }
                }
                if (timeLeft < entry.TimeLeft)
                {
                    if (upperBoundEntry == null || entry.TimeLeft < upperBoundEntry.TimeLeft)
                    {
                        upperBoundEntry = entry;
                    }
                }
            }
        }

        public ITokenTable GetLinearCost(TimeSpan timeLeft, ContextualValue ctxValue = null, bool setFree = false) { return GetLinearCost(timeLeft.SmartSeconds(), ctxValue, setFree); }

        public ITokenTable GetLinearCost(int timeLeft, ContextualValue ctxValue = null, bool setFree = false)
        {
            // With fewer than two entries nothing is interpolated. The table comes back as is, all
            // zeros, or worked out for ctxValue.
            if (Count < 2)
            {
                if (!setFree && ctxValue == null)
                {
                    return this;
                }
                if (setFree)
                {
                    var freeTable = new BaseTokenTable();
                    foreach (var entry in this)
                    {
                        freeTable.FastAdd(entry.Token, 0);
                    }
                    return freeTable;
                }
                if (ctxValue != null)
                {
                    var freeTable = new BaseTokenTable();
                    foreach (var entry in this)
                    {
                        freeTable.FastAdd(entry.Token, entry.CalcQuantity(ctxValue));
                    }
                    return freeTable;
                }
            }

            var costTable = new BaseTokenTable();
            SkipCostTokenTableEntry lowerBoundEntry, upperBoundEntry;
            _GetEntries(timeLeft, out lowerBoundEntry, out upperBoundEntry);
            if (lowerBoundEntry != null && upperBoundEntry != null)
            {
                var entryTimeDiff = upperBoundEntry.TimeLeft - lowerBoundEntry.TimeLeft;
                // Example: bounds of 60 and 180 with 90 left give 30/120 = 0.25. A single token
                // costing 10 and 50 then costs 20.
                var relTime = Math.Round((double)(timeLeft - lowerBoundEntry.TimeLeft) / (double)entryTimeDiff, 3);
                if (lowerBoundEntry.Token == upperBoundEntry.Token)
                {
                    var lowerBoundToken = lowerBoundEntry.CalcQuantity(ctxValue);
                    var upperBoundToken = upperBoundEntry.CalcQuantity(ctxValue);
                    var rawCost = Math.Round(((1.0 - relTime) * lowerBoundToken) + (relTime * upperBoundToken), 3);
                    // Rounding to 3 places first stops float noise such as 20.0000001 from being
                    // rounded up to 21.
                    var cost = (int)Math.Ceiling(rawCost);
                    costTable.FastAdd(lowerBoundEntry.Token, setFree ? 0 : cost);
                }
                else
                {
                    // With different tokens, each one's cost is weighted separately and rounded up
                    // on its own.
                    var rawLowerBoundCost = (1.0 - relTime) * lowerBoundEntry.CalcQuantity(ctxValue);
                    var rawUpperBoundCost = relTime * upperBoundEntry.CalcQuantity(ctxValue);
                    costTable.FastAdd(lowerBoundEntry.Token, setFree ? 0 : (int)Math.Ceiling(rawLowerBoundCost));
                    costTable.FastAdd(upperBoundEntry.Token, setFree ? 0 : (int)Math.Ceiling(rawUpperBoundCost));
                }
            }
            else if (lowerBoundEntry != null)
            {
                costTable.FastAdd(lowerBoundEntry.Token, setFree ? 0 : lowerBoundEntry.CalcQuantity(ctxValue));
            }
            else if (upperBoundEntry != null)
            {
                costTable.FastAdd(upperBoundEntry.Token, setFree ? 0 : upperBoundEntry.CalcQuantity(ctxValue));
            }
            return costTable;
        }

        /// <summary>
        /// Returns the entry with the largest TimeLeft at or below timeLeft. When none qualifies,
        /// the first entry is returned even though it is above timeLeft.
        /// </summary>
        public SkipCostTokenTableEntry GetNextEntry(int timeLeft)
        {
            if (Count == 0)
            {
                return null;
            }

            var bestEntry = this[0];
            for (int i = 1, e = Count; i < e; i++)
            {
                var entry = this[i];
                if (entry.TimeLeft <= timeLeft && entry.TimeLeft > bestEntry.TimeLeft)
                {
                    bestEntry = entry;
                }
            }
            return bestEntry;
        }
    }
}

/*
 * One production recipe: its time to produce, up to four ingredient token and amount slots, a skip
 * cost, the quantity produced and a reward table. TokenList gathers the filled ingredient slots
 * into a BaseTokenTable on first read and caches it. GetRewards resolves RewardTable against the
 * token and this recipe, and can optionally add the produced token.
 */
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using Newtonsoft.Json;
using Game.Data.Cells;
using Game.Utils.TokenTables;
using Ixtarex.Engine;

namespace Game.Data
{
    public class Recipe : BaseData, GenericElement<string>
    {
        public string ID { get; set; } = string.Empty;
        public string Id => ID;
        public TimeCell TimeToProduce { get; set; } = new TimeCell(TimeCell.ESpanType.Seconds);

        public TokenCell TokenID_1 { get; set; }
        public IntCell Amount_1 { get; set; }

        public TokenCell TokenID_2 { get; set; }
        public IntCell Amount_2 { get; set; }

        public TokenCell TokenID_3 { get; set; }
        public IntCell Amount_3 { get; set; }

        public TokenCell TokenID_4 { get; set; }
        public IntCell Amount_4 { get; set; }

        private BaseTokenTable _tokenList = null;
        /// <summary>
        /// Slots whose token is unset or unresolved are skipped. The result is cached, so later
        /// edits to the slots do not show here.
        /// </summary>
        public BaseTokenTable TokenList
        {
            get
            {
                if (_tokenList != null)
                    return _tokenList;

                var tokenList = new BaseTokenTable();
                if (TokenID_1?.Data != null)
                    tokenList.Add(TokenID_1.Data, Amount_1, false);

                if (TokenID_2?.Data != null)
                    tokenList.Add(TokenID_2.Data, Amount_2, false);

                if (TokenID_3?.Data != null)
                    tokenList.Add(TokenID_3.Data, Amount_3, false);

                if (TokenID_4?.Data != null)
                    tokenList.Add(TokenID_4.Data, Amount_4, false);

                return _tokenList = tokenList;
            }
        }

        public SkipCostTokenTable SkipCost { get; set; } = new SkipCostTokenTable();

        /// <summary>
        /// Defaults to 1; GetRewards inserts this amount of the produced token when asked to.
        /// </summary>
        public IntCell QuantityProduced { get; set; } = new IntCell(1);

        public TokenTable RewardTable { get; set; } = new TokenTable();

        public ITokenTable GetRewards(Token token, bool addToken = false)
        {
            var c = new ContextualValue(token, this);
            TokenTable columns = RewardTable;
            // The reward expressions are evaluated against a context built from the produced token
            // and this recipe.
            var rewards = new ResolvedTokenTable(columns, c);

            // Without addToken the resolved table is returned as is, with no copy made.
            if (!addToken)
                return rewards;

            // If we want to add the original token to the results, we have to cache the rewards and then add them
            var result = new BaseTokenTable();
            bool containsOriginalToken = false;

            for (int i = 0, count = rewards.Count; i < count; ++i)
            {
                var entry = rewards[i];
                result.FastAdd(entry.Token, entry.Amount);
                containsOriginalToken = containsOriginalToken || entry.Token == token;
            }

            // The produced token is inserted first, QuantityProduced of it, only when the rewards
            // do not already list it.
            if (!containsOriginalToken)
                result.FastInsert(token, QuantityProduced, 0);

            return result;
        }

        public static readonly Recipe Empty = new Recipe();
    }
}

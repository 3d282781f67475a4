/*
 * Snapshots a TokenTable by evaluating every entry's quantity against one ContextualValue at
 * construction, so later changes to the context are not picked up.
 */
using Game.Components.PlayerProfile;
using Game.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public class ResolvedTokenTable : List<ITokenTableEntry>, ITokenTable
    {
        public TokenTable Original { get; private set; }
        public ContextualValue Context { get; private set; }

        public ResolvedTokenTable(TokenTable original, ContextualValue ctxValue)
        {
            Original = original;
            Context = ctxValue;

            // Original must not be null here, even though Contains tolerates a null Original.
            foreach (var e in Original)
                Add(new Entry(e, Context));
        }

        public bool Contains(Token t) => Original?.Contains(t) ?? false;

        /// <summary>
        /// Unlike BaseTokenTable.ToSlim, keys come from the resolved Token's Id. An entry whose
        /// token did not resolve throws, and so do two entries for one token.
        /// </summary>
        public Dictionary<string, int> ToSlim() => new Dictionary<string, int>(this.ToDictionary(e => e.Token.Id, e => e.Amount));

        public class Entry : ITokenTableEntry
        {
            public BaseTokenTableEntry Original { get; private set; }

            public Token Token => Original.Token;
            public int Quantity { get; private set; } = 1;
            public int Amount => Quantity;

            public Entry(BaseTokenTableEntry e, ContextualValue ctxValue)
            {
                Original = e;
                Quantity = e.CalcQuantity(ctxValue);
            }

            public override string ToString() => string.Format("Token = {0}, Amount = {1}, Original = {2}", Token?.Id, Amount, Original?.Quantity);
        }
    }
}

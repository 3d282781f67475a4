/*
 * Collects, per token id, how much of each token was requested and how much was available, under
 * the "INSUFFICIENT_HARD_CURRENCY" error. Its Message puts a shop marker in front of the base
 * text. The constructors differ only in how the initial entries are supplied through Add.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Util;
using Game.UI;
using Game.Data;
using Game.Utils;
using Game.Components;
using Game.Data.Misc;
using Game.Data.Misc.Extensions;
using Game.Utils.TokenTables;

namespace Game.Utils
{
public class NeedShopGameError : DataGameError
{
    Dictionary<string, MissingToken> _tokens = new Dictionary<string, MissingToken>();

    public IEnumerable<MissingToken> MissingTokens => _tokens.Values;
    /// <summary>
    /// This is the entry the dictionary enumerates first, or null when empty. Token and
    /// MissingAmount read from it; for example, requested 50 and available 20 give 30, and with no
    /// entries MissingAmount is 0.
    /// </summary>
    public MissingToken FirstToken => _tokens.FirstOrDefault().Value;
    public Token Token => FirstToken?.token;
    public int MissingAmount => FirstToken == null ? 0 : FirstToken.requested - FirstToken.available;

    public override string Message => "[Buy Currency Shop HERE] " + base.Message;

    public NeedShopGameError(Utils.TokenTables.ITokenTable tokens, Components.PlayerProfile.InventoryComponent inv, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string caller = "") : base("INSUFFICIENT_HARD_CURRENCY".ToError(), file, line, caller)
    {
        // Each table entry's token and amount are added, with the available count taken from the
        // inventory's GetToken for that token.
        tokens.ForEach(e => Add(e.Token, e.Amount, inv.GetToken(e.Token)));
    }

    public NeedShopGameError(Token token, int requested, int available, [CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string caller = "") : base("INSUFFICIENT_HARD_CURRENCY".ToError(), file, line, caller)
    {
        Add(token, requested, available);
    }

    public NeedShopGameError([CallerFilePath] string file = "", [CallerLineNumber] int line = 0, [CallerMemberName] string caller = "") : base("INSUFFICIENT_HARD_CURRENCY".ToError(), file, line, caller)
    {
    }

    protected NeedShopGameError() { }

    /// <summary>
    /// Null tokens and tokens with a null Id are ignored. A repeated id adds to requested but keeps
    /// the first available count, so 10 then 5 requested with 3 available gives 15 - 3 = 12
    /// missing.
    /// </summary>
    public void Add(Token token, int requested, int available)
    {
        if (token?.Id != null)
        {
            MissingToken existingToken;
            if (_tokens.TryGetValue(token.Id, out existingToken))
            {
                existingToken.requested += requested;
            }
            else
            {
                _tokens.Add(token.Id, new MissingToken()
                {
                    token = token,
                    requested = requested,
                    available = available
                });
            }
        }
    }

    public class MissingToken
    {
        public Token token;
        public int requested;
        public int available;
    }
}
}

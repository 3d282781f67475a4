/*
 * Holds collections of token amounts that share the ITokenTable interface. UnresolvedTokenTable
 * keeps data entries as loaded. ResolvedTokenTable works out each entry's amount once from a
 * ContextualValue. BaseTokenTable is an editable list of plain token/amount pairs. The extension
 * methods work on any ITokenTable through enumeration alone: membership and totals, conversion to
 * and from id/amount pairs, token replacement and difficulty sums. Most matching is by Token
 * equality, not by entry identity. Duplicate tokens can sit side by side; only BaseTokenTable.Add
 * with allowDuplicates false folds an amount into the first matching entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Data.Extensions;
using Ixtarex.Util;

namespace Game.Utils.TokenTables
{
    /// <summary>
    /// Through the ITokenTableEntry view the table reports itself read-only, and most mutators
    /// throw. The inherited List&lt;EntryType&gt; methods still change it directly.
    /// </summary>
    public class UnresolvedTokenTable<EntryType> : List<EntryType> , ITokenTable
        where EntryType : DataTokenTableEntry
    {
        public UnresolvedTokenTable() { }
        public UnresolvedTokenTable(IEnumerable<EntryType> entries) : base(entries)
        {
            
        }

        #region Interface methods
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Boxes the list's struct enumerator and casts it to the entry-interface enumerator, so
        /// foreach over ITokenTable walks the same entries in the same order.
        /// </summary>
        IEnumerator<ITokenTableEntry> IEnumerable<ITokenTableEntry>.GetEnumerator() => (IEnumerator<ITokenTableEntry>)(object) GetEnumerator();
        void ICollection<ITokenTableEntry>.Add(ITokenTableEntry item) => throw new NotImplementedException();
        void ICollection<ITokenTableEntry>.Clear() => throw new NotImplementedException();
        /// <summary>
        /// Checks membership by token rather than by entry object.
        /// </summary>
        bool ICollection<ITokenTableEntry>.Contains(ITokenTableEntry item) => this.Contains(item.Token);
        bool ICollection<ITokenTableEntry>.Remove(ITokenTableEntry item) => throw new NotImplementedException();
        bool ICollection<ITokenTableEntry>.IsReadOnly => true;
        void ICollection<ITokenTableEntry>.CopyTo(ITokenTableEntry[] array, int arrayIndex) => throw new NotImplementedException();
        void IList<ITokenTableEntry>.Insert(int index, ITokenTableEntry item) => throw new NotImplementedException();
        void IList<ITokenTableEntry>.RemoveAt(int index) => throw new NotImplementedException();
        /// <summary>
        /// Returns the index of the first entry with the same token, or -1, even if amounts differ.
        /// </summary>
        int IList<ITokenTableEntry>.IndexOf(ITokenTableEntry item)
        {
            for (int i = 0, e = Count; i != e; ++i)
            {
                if (this[i].Token == item.Token)
                {
                    return i;
                }
            }
            return -1;
        }
        ITokenTableEntry IList<ITokenTableEntry>.this[int index]
        {
            get => (ITokenTableEntry)this[index];
            set => throw new NotImplementedException();
        }
        #endregion
    }

    public class UnresolvedTokenTable : UnresolvedTokenTable<DataTokenTableEntry>
    {
        public UnresolvedTokenTable() { }
        /// <summary>
        /// Copies the entries of the given data table; later changes to that table are not
        /// reflected.
        /// </summary>
        public UnresolvedTokenTable(TokenTable table) : base(table)
        {
            
        }
    }

    /// <summary>
    /// Pairs a data entry with an amount computed once. If the context changes later, the amount
    /// does not update.
    /// </summary>
    public class ResolvedTokenTableEntry<EntryType> : ITokenTableEntry
        where EntryType : DataTokenTableEntry
    {
        public EntryType Original { get; }
        public Token Token => Original?.Token;
        public int Amount { get; }

        public ResolvedTokenTableEntry(EntryType e, ContextualValue ctxValue)
        {
            Original = e;
            // A null entry gives a null Token and an Amount of 0 instead of throwing.
            Amount = Original?.CalcQuantity(ctxValue) ?? 0;
        }

        public override string ToString()
        {
            return $"Token = {Token?.Id}, Amount = {Amount}, Original = {Original}";
        }
    }

    public class ResolvedTokenTable : ResolvedTokenTable<DataTokenTableEntry>
    {
        public ResolvedTokenTable(TokenTable original, ContextualValue ctxValue) : base(original, ctxValue)
        {
        }
    }

    /// <summary>
    /// Takes a snapshot of the given entries, each resolved with the same context. Adding and
    /// inserting throw, but Clear, Remove and RemoveAt work, which is why IsReadOnly reports false.
    /// </summary>
    public class ResolvedTokenTable<EntryType> : ITokenTable
        where EntryType : DataTokenTableEntry
    {
        public int Count => _container.Count;
        private List<ResolvedTokenTableEntry<EntryType>> _container = new List<ResolvedTokenTableEntry<EntryType>>();

        public ResolvedTokenTable(IEnumerable<EntryType> entries, ContextualValue ctxValue)
        {
            foreach (var entry in entries)
            {
                _container.Add(new ResolvedTokenTableEntry<EntryType>(entry, ctxValue));
            }
        }

        #region Interface methods
        IEnumerator IEnumerable.GetEnumerator() => _container.GetEnumerator();
        IEnumerator<ITokenTableEntry> IEnumerable<ITokenTableEntry>.GetEnumerator() => (IEnumerator<ITokenTableEntry>)_container.GetEnumerator();
        void ICollection<ITokenTableEntry>.Add(ITokenTableEntry item) => throw new NotImplementedException();
        void ICollection<ITokenTableEntry>.Clear() => _container.Clear();
        bool ICollection<ITokenTableEntry>.Contains(ITokenTableEntry item) => _container.Any(e=>e.Token == item.Token);
        /// <summary>
        /// Removes every entry with the token, not just the first, and returns true if at least one
        /// was removed.
        /// </summary>
        bool ICollection<ITokenTableEntry>.Remove(ITokenTableEntry item) => _container.RemoveAll(e=>e.Token == item.Token) > 0;
        bool ICollection<ITokenTableEntry>.IsReadOnly => false;
        void ICollection<ITokenTableEntry>.CopyTo(ITokenTableEntry[] array, int arrayIndex) => throw new NotImplementedException();
        void IList<ITokenTableEntry>.Insert(int index, ITokenTableEntry item) => throw new NotImplementedException();
        void IList<ITokenTableEntry>.RemoveAt(int index) => _container.RemoveAt(index);
        int IList<ITokenTableEntry>.IndexOf(ITokenTableEntry item)
        {
            for (int i = 0, e = _container.Count; i != e; ++i)
            {
                if (_container[i].Token == item.Token)
                {
                    return i;
                }
            }
            return -1;
        }
        public ITokenTableEntry this[int index]
        {
            get => _container[index];
            set => throw new NotImplementedException();
        }
        #endregion
    }

    /// <summary>
    /// A plain id/amount pair. ToSlim produces it and ToBaseTable(List) turns it back into tokens.
    /// </summary>
    public class SlimTokenTableEntry
    {
        public string id;
        public int amount;
    }

    public static class TokenTablesExtensions
    {
        /// <summary>
        /// A null table counts as not containing the token.
        /// </summary>
        public static bool Contains(this ITokenTable self, Token t) => self?.Any(e=>e.Token == t) ?? false;
        /// <summary>
        /// Adds up amounts across duplicate entries, so Gold 5 and Gold 3 give 8. A null table
        /// gives 0.
        /// </summary>
        public static int CountOf(this ITokenTable self, Token t) => self?.Where(e=>e.Token == t).Sum(e=>e.Amount) ?? 0;
        /// <summary>
        /// Keeps order and duplicates and returns null for a null table. Each entry's Token is read
        /// for its Id.
        /// </summary>
        public static List<SlimTokenTableEntry> ToSlim(this ITokenTable self)
        {
            return self?.Select(e => new SlimTokenTableEntry()
            {
                id = e.Token.Id,
                amount = e.Amount,
            }).ToList();
        }

        /// <summary>
        /// Copies the entries into a new table without merging duplicates.
        /// </summary>
        public static BaseTokenTable ToBaseTable(this ITokenTable self)
        {
            return self == null
                ? null
                : new BaseTokenTable(self);
        }

        /// <summary>
        /// Filters a collection of token entries based on their type.
        /// </summary>
        /// <typeparam name="EntryType">The entry type to filter.</typeparam>
        /// <param name="self">The token table entries collection to unfold.</param>
        /// <returns>An <see cref="IEnumerable{EntryType}"/> with the entries that are of the given type.</returns>
        public static IEnumerable<EntryType> GetEntriesAs<EntryType>(this ITokenTable self) where EntryType : ITokenTableEntry
        {
            return self?.OfType<EntryType>() ?? System.Linq.Enumerable.Empty<EntryType>();
        }

        /// <summary>
        /// With any null argument the same table comes back unchanged. Otherwise a new table is
        /// built in the original order. Entries for `from` become `to` with the same amount, and
        /// nothing is merged, so Gold 5, Gems 2, Gold 3 with Gold→Coin gives Coin 5, Gems 2, Coin
        /// 3.
        /// </summary>
        public static ITokenTable ReplaceToken(this ITokenTable self, Token from, Token to)
        {
            if (self == null || from == null || to == null)
            {
                return self;
            }

            BaseTokenTable result = new BaseTokenTable();

            foreach (ITokenTableEntry orig in self)
            {
                if (orig.Token == from)
                {
                    result.FastAdd(to, orig.Amount);
                    continue;
                }

                result.FastAdd(orig);
            }

            return result;
        }
        
        /// <summary>
        /// The sum of per-entry difficulties; a null table gives 0.
        /// </summary>
        public static float GetOrderDifficulty(this ITokenTable self) => self?.Sum(GetOrderDifficulty) ?? 0f;
        /// <summary>
        /// Each entry's difficulty is computed by its token from that entry's amount.
        /// </summary>
        public static float GetOrderDifficulty(this ITokenTableEntry self) => self == null ? 0f : self.Token.CalcOrderDifficulty(self.Amount);
        /// <summary>
        /// Rebuilds a table from id/amount pairs. Duplicates are kept as separate entries, and a
        /// null list gives null rather than an empty table.
        /// </summary>
        public static BaseTokenTable ToBaseTable(this List<SlimTokenTableEntry> self)
        {
            BaseTokenTable result = null;
            if (self != null)
            {
                result = new BaseTokenTable();
                foreach (var elem in self)
                {
                    var token = elem.id.ToToken();
                    // Ids that do not convert to a token are dropped without error.
                    if (token != null)
                    {
                        result.Add(token, elem.amount, allowDuplicates: true);
                    }
                }
            }
            return result;
        }
    }
    
    /// <summary>
    /// The only entry type BaseTokenTable stores. Amount can be changed, which is how merging Add
    /// and Set update entries in place.
    /// </summary>
    public class BaseTokenTableEntry : ITokenTableEntry
    {
        public Token Token { get; }
        public virtual int Amount { get; set; }

        public BaseTokenTableEntry(Token t, int a)
        {
            Token = t;
            Amount = a;
        }

        public BaseTokenTableEntry(ITokenTableEntry other) : this(other.Token, other.Amount) { }
        /// <summary>
        /// The id is turned into a token through ToToken.
        /// </summary>
        public BaseTokenTableEntry(string id, int a) : this(id.ToToken(), a) { }

        public override string ToString()
        {
            return $"Token = {Token?.Id}, Amount = {Amount}";
        }
    }

    /// <summary>
    /// Stores entries in insertion order and allows duplicate tokens. All the constructors copy
    /// entries and never merge them.
    /// </summary>
    public class BaseTokenTable : ITokenTable
    {
        /// <summary>
        /// One instance shared by every caller, so anything added to it is seen everywhere Empty is
        /// used.
        /// </summary>
        public static readonly BaseTokenTable Empty = new BaseTokenTable();

        public int Count => _container.Count;
        /// <summary>
        /// Every entry here is a BaseTokenTableEntry, so Amount can be changed. The interface
        /// setters wrap incoming entries to keep this true.
        /// </summary>
        private List<BaseTokenTableEntry> _container = new List<BaseTokenTableEntry>();

        public BaseTokenTable() { }
        public BaseTokenTable(Token token, int amount)
        {
            if (token != null)
            {
                _AddEntry(token, amount);
            }
        }

        public BaseTokenTable(ITokenTableEntry entry)
        {
            if (entry != null)
            {
                _AddEntry(entry.Token, entry.Amount);
            }
        }

        /// <summary>
        /// Copies each entry's token and amount into a new entry, so later changes to the source do
        /// not affect this table.
        /// </summary>
        public BaseTokenTable(IEnumerable<ITokenTableEntry> entries)
        {
            if (entries != null)
            {
                entries.ForEach(e => _AddEntry(e.Token, e.Amount));
            }
        }

        /// <summary>
        /// Computes each data entry's quantity with the given context as it is added, with no
        /// merging.
        /// </summary>
        public BaseTokenTable(IEnumerable<DataTokenTableEntry> dataTable, ContextualValue ctxValue)
        {
            if (dataTable != null)
            {
                foreach (DataTokenTableEntry entry in dataTable)
                {
                    _AddEntry(entry.Token, entry.CalcQuantity(ctxValue));
                }
            }
        }

        // Add entry (no duplicate checking is done).
        private void _AddEntry<T>(T entry) where T : BaseTokenTableEntry => _container.Add(entry);
        /// <summary>
        /// Inserts at the given position; an index outside 0..Count throws.
        /// </summary>
        private void _InsertEntry<T>(T entry, int index) where T : BaseTokenTableEntry => _container.Insert(index, entry);
        private void _AddEntry(Token token, int amount) => this._AddEntry(new BaseTokenTableEntry(token, amount));
        private void _InsertEntry(Token token, int amount, int index) => this._InsertEntry(new BaseTokenTableEntry(token, amount), index);

        /// <summary>
        /// Adds a new entry. Allow duplicates means that the entry is added even if there's another entry with the same token.
        /// </summary>
        /// <typeparam name="T">Type of the entry being added.</typeparam>
        /// <param name="entry">The entry to add, if it's <c>null</c> it will be silently ignored.</param>
        /// <param name="allowDuplicates">Wether to allow duplicate entries, if this parameter is <c>false</c>, when an entry with the same token is found, its <i>Amount</i> is updated.</param>
        /// <returns>The current <i>Amount</i> of the token given by the entry being added."</returns>
        public int Add<T>(T entry, bool allowDuplicates = false) where T : BaseTokenTableEntry
        {
            // A null entry is ignored and reported as an amount of 0.
            if (entry == null)
            {
                return 0;
            }

            // Merging adds the amount to the first matching entry and returns the new total. For
            // example, if Gold is 5, Add(Gold, 3) makes it 8 and returns 8; with allowDuplicates
            // it appends a second Gold 3 and returns 3.
            if (!allowDuplicates)
            {
                BaseTokenTableEntry orig = this._container.FirstOrDefault(e => e.Token == entry.Token);
                if (orig != null)
                {
                    orig.Amount += entry.Amount;
                    return orig.Amount;
                }
            }

            // When no merge happens, the entry object itself is stored, so the caller's instance
            // becomes part of the table.
            this._AddEntry(entry);
            return entry.Amount;
        }

        public int Add(Token token, int amount, bool allowDuplicates = false) => this.Add(new BaseTokenTableEntry(token, amount), allowDuplicates);
        /// <summary>
        /// Copies token and amount into a new entry rather than storing the caller's object.
        /// </summary>
        public int Add(ITokenTableEntry entry, bool allowDuplicates = false) => this.Add(entry.Token, entry.Amount, allowDuplicates);

        public void Add(ITokenTable table, bool allowDuplicates = false)
        {
            if (table == null) return;
            // Each entry is added in turn, so without allowDuplicates every repeated token
            // collapses into its first entry.
            table.ForEach(e=> Add(e.Token, e.Amount, allowDuplicates));
        }

        // Faster Add without duplicate checking
        public int FastAdd(Token token, int amount) => Add(token, amount, allowDuplicates: true);
        /// <summary>
        /// Appends a copy without searching for an existing token.
        /// </summary>
        public int FastAdd(ITokenTableEntry entry) => Add(entry, allowDuplicates: true);
        public void FastAdd(ITokenTable table) => Add(table, allowDuplicates: true);

        /// <summary>
        /// Inserts a new entry at index, ahead of the entry currently there, with no duplicate
        /// check.
        /// </summary>
        public void FastInsert(Token token, int amount, int index) => _InsertEntry(token, amount, index);
        
        /// <summary>
        /// Sets the amount for the first entry matching the given token.
        /// </summary>
        /// <param name="token">The token to set. If is <c>null</c> nothing will be changed; if there are no entries with the given token, a new entry is added.</param>
        /// <param name="amount">The new amount.</param>
        public void Set(Token token, int amount)
        {
            // Only the first matching entry is overwritten; later duplicates keep their amounts. A
            // missing token is appended with this amount.
            if (token != null)
            {
                BaseTokenTableEntry orig = this._container.FirstOrDefault(e => e.Token == token);
                if (orig != null)
                {
                    orig.Amount = amount;
                }
                else
                {
                    this._AddEntry(token, amount);
                }
            }
        }

        /// <summary>
        /// Adds the entries in the input collection.
        /// </summary>
        /// <param name="entries">The list of entries to add. If it's <c>null</c> it will be silently ignored.</param>
        /// <param name="allowDuplicates">Wether to allow duplicate entries, if `false` this method will behave as if in each entry <see cref="Add{T}"/> was called.</param>
        public void Add(IEnumerable<ITokenTableEntry> entries, bool allowDuplicates = false)
        {
            // Same merging rules as Add(ITokenTable), applied to a plain sequence.
            if (entries == null) return;
            entries.ForEach(e=>Add(e.Token, e.Amount, allowDuplicates));
        }

        /// <summary>
        /// Remove entries that match a predicate "in place".
        /// </summary>
        /// <param name="pred">The predicate, if it's <c>null</c> nothing will be done.</param>
        public void RemoveIf(Predicate<ITokenTableEntry> pred)
        {
            if (pred != null)
            {
                // Walks from the end so that RemoveAt does not shift entries not yet visited.
                for (int i = _container.Count - 1; i >= 0; --i)
                {
                    if (pred(_container[i]))
                    {
                        _container.RemoveAt(i);
                    }
                }
            }
        }

        #region Interface methods
        IEnumerator IEnumerable.GetEnumerator() => _container.GetEnumerator();
        IEnumerator<ITokenTableEntry> IEnumerable<ITokenTableEntry>.GetEnumerator() => (IEnumerator<ITokenTableEntry>) _container.GetEnumerator();
        /// <summary>
        /// Wraps the item in a new entry, so the stored object is never the caller's.
        /// </summary>
        void ICollection<ITokenTableEntry>.Add(ITokenTableEntry item) => _container.Add(new BaseTokenTableEntry(item));
        void ICollection<ITokenTableEntry>.Clear() => _container.Clear();
        /// <summary>
        /// Public so callers can test by token; the amount is ignored.
        /// </summary>
        public bool Contains(ITokenTableEntry item) => _container.Any(e=>e.Token == item.Token);
        bool ICollection<ITokenTableEntry>.Remove(ITokenTableEntry item) => _container.RemoveAll(e=>e.Token == item.Token) > 0;
        bool ICollection<ITokenTableEntry>.IsReadOnly => false;
        void IList<ITokenTableEntry>.Insert(int index, ITokenTableEntry item) => _container.Insert(index, new BaseTokenTableEntry(item));
        public void RemoveAt(int index) => _container.RemoveAt(index);
        /// <summary>
        /// Copies the stored entries in order, starting at arrayIndex; the array must have room for
        /// Count entries.
        /// </summary>
        void ICollection<ITokenTableEntry>.CopyTo(ITokenTableEntry[] array, int arrayIndex) { foreach (var entry in _container) array[arrayIndex++] = entry; }
        int IList<ITokenTableEntry>.IndexOf(ITokenTableEntry item)
        {
            for (int i = 0, e = _container.Count; i != e; ++i)
            {
                if (_container[i].Token == item.Token)
                {
                    return i;
                }
            }
            return -1;
        }
        public ITokenTableEntry this[int index]
        {
            get => _container[index];
            // The assigned entry is copied into a new BaseTokenTableEntry, which keeps the stored
            // type editable.
            set => _container[index] = new BaseTokenTableEntry(value);
        }
        #endregion
    }
}

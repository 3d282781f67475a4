/*
 * Holds lists of token entries loaded from data tables. Each entry pairs a token cell with a
 * quantity text, which becomes an integer either by plain parsing or through a ContextualValue.
 * The table constructor reports entries whose token does not resolve but keeps them.
 * SelectBestEntry, ToSlim and the entries' own Amount read quantities through CalcQuantity. The
 * explicit ITokenTableEntry members show the same entries as a read-only list whose mutators do
 * nothing.
 */
using Game.Components.PlayerProfile;
using Game.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public class BaseTokenTable<T> : Data.Generic.DataList<T>, ITokenTable where T : BaseTokenTableEntry
    {
        public BaseTokenTable() : base() { }

        public BaseTokenTable(string tableName) : base(tableName)
        {
            // Bad rows are only reported. An entry whose Token is null stays in the table, so
            // callers reading Token must still handle null.
            for (int i = 0, sz = Count; i < sz; i++)
            {
                T x = this[i];
                if (x.Token == null)
                {
                    string message = string.Format("Token #{0} '{1}' is invalid in the table '{2}'.", i, x.TokenID, tableName);
                    GameDll.DEBUG_DataError(message);
                }
            }
        }

        public bool Contains(Token token)
        {
            foreach (var e in this)
            {
                if (e.Token == token)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the entry with the largest computed quantity that the inventory covers. For
        /// quantities 5, 20 and 50 with GetToken reporting 30, the 5 entry is taken, then the 20
        /// entry, and the 50 entry is skipped, so the result is the 20 entry. Because the test is
        /// &gt;=, a later entry with an equal quantity wins. A null inventory, or no entry the
        /// inventory covers, gives null.
        /// </summary>
        public T SelectBestEntry(IInventory inventory, ContextualValue ctxValue = null)
        {
            T bestEntry = default(T);
            int bestValue = int.MinValue;

            if (inventory != null)
            {
                foreach (var e in this)
                {
                    int amount = e.CalcQuantity(ctxValue);

                    if (amount >= bestValue && amount <= inventory.GetToken(e.Token))
                    {
                        bestValue = amount;
                        bestEntry = e;
                    }
                }
            }

            return bestEntry;
        }

        /// <summary>
        /// Runs the action on every entry at once rather than lazily, and returns the table itself
        /// so calls can be chained.
        /// </summary>
        public IEnumerable<T> ForEach(Action<T> action)
        {
            for (int i = 0, sz = Count; i < sz; i++)
                action(this[i]);

            return this;
        }

        /// <summary>
        /// Called on the table, this instance method is picked over the LINQ extension of the same
        /// name. It is lazy: the selector runs only while the result is enumerated, and Count is
        /// read when enumeration starts.
        /// </summary>
        public IEnumerable<U> Select<U>(Func<T, U> selector)
        {
            for (int i = 0, sz = Count; i < sz; i++)
                yield return selector(this[i]);
        }

        public IEnumerable<T>Where(Func<T, bool> predicate)
        {
            for (int i = 0, sz = Count; i < sz; i++)
            {
                if (predicate(this[i]))
                {
                    yield return this[i];
                }
            }
        }

        /// <summary>
        /// Keys come from the token cell's Value and values from the context-free Amount. Two
        /// entries with the same token id make ToDictionary throw.
        /// </summary>
        public Dictionary<string, int> ToSlim()
        {
            return new Dictionary<string, int>(this.ToDictionary(e => e.TokenID.Value, e => e.Amount));
        }

        /// <summary>
        /// IndexOf and Contains cast with as, so an item that is not a T is looked up as null.
        /// </summary>
        int IList<ITokenTableEntry>.IndexOf(ITokenTableEntry item) => this.IndexOf(item as T);
        /// <summary>
        /// Through this interface the list is read-only. Insert, RemoveAt, Add, Clear and the
        /// indexer setter do nothing, and Remove always returns false.
        /// </summary>
        void IList<ITokenTableEntry>.Insert(int index, ITokenTableEntry item) { }
        void IList<ITokenTableEntry>.RemoveAt(int index) { }

        int ICollection<ITokenTableEntry>.Count => Count;
        bool ICollection<ITokenTableEntry>.IsReadOnly => true;
        void ICollection<ITokenTableEntry>.Add(ITokenTableEntry item) { }
        void ICollection<ITokenTableEntry>.Clear() { }
        bool ICollection<ITokenTableEntry>.Contains(ITokenTableEntry item) => this.IndexOf(item as T) != -1;
        bool ICollection<ITokenTableEntry>.Remove(ITokenTableEntry item) { return false; }
        IEnumerator<ITokenTableEntry> IEnumerable<ITokenTableEntry>.GetEnumerator() => GetEnumerator();
        ITokenTableEntry IList<ITokenTableEntry>.this[int index] { get => this[index]; set { } }

        /// <summary>
        /// The cast succeeds only when the array passed in is really a T[] or an array of a type
        /// derived from T. A plain ITokenTableEntry[] throws InvalidCastException.
        /// </summary>
        void ICollection<ITokenTableEntry>.CopyTo(ITokenTableEntry[] array, int arrayIndex)
        {
            CopyTo((T[])(object)array, arrayIndex);
        }
    }

    public class BaseTokenTableEntry : Data.Generic.BaseData, ITokenTableEntry
    {
        public BaseTokenTableEntry()
        {
        }

        public BaseTokenTableEntry(string tokenId)
        {
            TokenID = new Cells.TokenCell(tokenId);
        }

        public Cells.TokenCell TokenID { get; set; }
        /// <summary>
        /// Kept as text so a ContextualValue can evaluate it. Without a context it must be a plain
        /// integer.
        /// </summary>
        public string Quantity { get; set; } = "1";
        public Token Token => TokenID?.Data;
        public int Amount => CalcQuantity(null);

        /// <summary>
        /// With a context, the double it yields is rounded up, so 2.1 becomes 3. Without one, the
        /// text is parsed as an integer, and anything unparseable, such as "2.5", yields 1.
        /// </summary>
        public int CalcQuantity(ContextualValue ctxValue)
        {
            if (ctxValue != null)
            {
                return (int)Math.Ceiling(ctxValue.GetDouble(Quantity));
            }
            else
            {
                int rc;
                if (int.TryParse(Quantity, out rc))
                    return rc;
                else
                    return 1;
            }
        }


        public override string ToString()
        {
            return string.Format("Token = {0}, Quantity = {1}, Calculated = {2}", Token?.Id, Quantity, Amount);
        }
    }

    public class CustomTokenTable<EntryType> : BaseTokenTable<EntryType> where EntryType : BaseTokenTableEntry
    {
        public CustomTokenTable() : base() { }

        public CustomTokenTable(string tableName) : base(tableName)
        {

        }
    }
}

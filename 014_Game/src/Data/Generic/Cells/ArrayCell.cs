/*
 * Base class for table cells that hold a delimited list. SetValue keeps the raw text, splits it on
 * commas, semicolons, line breaks and spaces, drops empty pieces, and passes the pieces to the
 * subclass's parse delegate to build the typed array. The cell then reads as that array through
 * Count, the indexer, enumeration and an implicit conversion.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using System.Diagnostics.CodeAnalysis;

using static Game.Utils.SmartTableLoader;

namespace Game.Data.Generic.Cells
{
    public abstract class ArrayCell<T> : ISmartCell, IEnumerable<T>
    {
        protected delegate T[] ParseArrayHandler(string[] values);

        #region Static

        /// <summary>
        /// For example "1, 2;;3" splits into "1", "2" and "3". Since spaces also divide, a single
        /// item can never contain a space.
        /// </summary>
        private static readonly char[] DIVIDERS = ",;\n\r ".ToCharArray();

        #endregion

        private ParseArrayHandler _handler = null;

        private T[] _array;

        public string Value { get; private set; }

        public T[] Array
        {
            get { return _array; }
        }

        public int Count
        {
            get { return _array.Length; }
        }

        protected ArrayCell(ParseArrayHandler handler)
            : this(string.Empty, handler)
        {
        }

        /// <summary>
        /// Parses the default at once, so the array is set before any read.
        /// </summary>
        protected ArrayCell(string defaultValue, ParseArrayHandler handler)
        {
            _handler = handler;
            SetValue(defaultValue);
        }

        protected ArrayCell(ArrayCell<T> other, ParseArrayHandler handler)
        {
            _handler = handler;
            // Shares the other cell's array instead of parsing again. The given handler is only
            // used by later SetValue calls.
            _array = other._array;
            Value = other.Value;
        }

        public void SetValue(object v)
        {
            // Expects a non-null v. Strings are kept as given, and any other value goes through
            // ToString before splitting.
            Value = v as string ?? v.ToString();
            _array = _handler(Value.Split(DIVIDERS, StringSplitOptions.RemoveEmptyEntries));
        }

        public IEnumerator<T> GetEnumerator() { return (_array as IEnumerable<T>).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string ToString() { return string.Format("{0} : [{1}] {{{2}}}", GetType().Name, this.Count, string.Join("; ", this.Array) ); }

        /// <summary>
        /// Lets a cell be passed wherever a T[] is expected, handing over the internal array
        /// itself.
        /// </summary>
        public static implicit operator T[](ArrayCell<T> self) { return self.Array; }

        public T this[int index]
        {
            get { return Array[index]; }
        }
    }
}

/*
 * Wraps a CharEnumerator to add an end-of-input flag and a conditional advance for scanning text
 * one character at a time. MoveNext sets the flag when the wrapped enumerator runs out, and Reset
 * clears it. Clone copies both the position and the flag, so a scan can run ahead on the copy and
 * then be dropped. MoveNext must be called once before Current or CheckCurrentAndMoveNextIfValid
 * is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Game.Utils.Calculator
{
    public class MyCharEnumerator : ICloneable, IDisposable, IEnumerator, IEnumerator<char>
    {
        public MyCharEnumerator(CharEnumerator enumerator)
        {
            _internal = enumerator;
        }
        /// <summary>
        /// Valid only after a successful MoveNext; CharEnumerator throws before the first move and
        /// after the end.
        /// </summary>
        public char Current => _internal.Current;

        object IEnumerator.Current => _internal.Current;

        public void Dispose()
        {
            _internal.Dispose();
        }

        /// <summary>
        /// Advances only when the current character appears in validCharacter; returns false when
        /// the end was already reached or on a mismatch.
        /// </summary>
        public bool CheckCurrentAndMoveNextIfValid(string validCharacter)
        {
            if (_hasEnded) return false;

            // Reads Current, so at least one MoveNext must come first.
            if (validCharacter.IndexOf(Current) < 0)
                return false;

            // Ignores MoveNext's result. Matching the last character still returns true, and Ended
            // becomes true; for example, "ab" at 'b' with valid "b" does this.
            MoveNext();
            return true;
        }

        public bool MoveNext()
        {
            bool result = _internal.MoveNext();
            if (!result) _hasEnded = true;
            return result;
        }

        public void Reset()
        {
            _internal.Reset();
            _hasEnded = false;
        }

        public object Clone()
        {
            // The cloned CharEnumerator keeps its own position from this point on.
            MyCharEnumerator copy = new MyCharEnumerator((CharEnumerator)_internal.Clone());
            copy._hasEnded = _hasEnded;
            return copy;
        }

        public bool Ended => _hasEnded;

        /// <summary>
        /// Disposed by Dispose.
        /// </summary>
        private CharEnumerator _internal;
        private bool _hasEnded = false;
    }
}

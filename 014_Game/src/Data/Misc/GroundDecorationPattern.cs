/*
 * Decoration patterns list module indices in two groups, A and B, and a pattern table collects
 * every distinct index each group refers to across all its rows. Lookup by position falls back to
 * a shared empty pattern instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils;
using Game.Utils.Extensions;

namespace Game.Data.Misc 
{
    public class GroundDecorationPattern : BaseData
    {
        public IntArrayCell ModulesA { get; set; } = new IntArrayCell();
        public IntArrayCell ModulesB { get; set; } = new IntArrayCell();

        #region Static

        public static readonly GroundDecorationPattern Empty = new GroundDecorationPattern();

        #endregion
    }

    public class GroundDecorationPatternTable : DataList<GroundDecorationPattern>
    {
        public GroundDecorationPatternTable() { }
        public GroundDecorationPatternTable(string tableName) : base(tableName) { }

        #region Private

        int[] _refsA;
        int[] _refsB;

        /// <summary>
        /// On first call, fills the cache field passed by ref with the distinct values getter
        /// yields over every row, then keeps returning that same array even if rows change; e.g.
        /// ModulesA of {1,2} and {2,3} gives 1, 2 and 3, in set order rather than sorted.
        /// </summary>
        int[] _GetRefs(ref int[] refs, Func<GroundDecorationPattern, IEnumerable<int>> getter)
        {
            if (refs == null)
            {                
                HashSet<int> set = new HashSet<int>();

                for (int i = 0, e = Count; i < e; ++i)
                {
                    set.AddRange(getter(this[i]));
                }

                refs = set.ToArray();
            }

            return refs;
        }

        #endregion

        #region Public

        public int[] RefsA => _GetRefs(ref _refsA, p => p.ModulesA);
        public int[] RefsB => _GetRefs(ref _refsB, p => p.ModulesB);

        public GroundDecorationPattern SafeGet(int index)
        {
            return this.TryGet(index, out GroundDecorationPattern p) ? p : GroundDecorationPattern.Empty;
        }

        #endregion

        #region Static

        public static readonly GroundDecorationPatternTable Empty = new GroundDecorationPatternTable();

        #endregion
    }
}

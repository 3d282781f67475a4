/*
 * An integer list cell. Each piece split out by ArrayCell is parsed with int.TryParse, and pieces
 * that fail are dropped without an error.
 */
using System.Linq;

namespace Game.Data.Generic.Cells
{
    public class IntArrayCell : ArrayCell<int>
    {
        #region Constructors

        public IntArrayCell()
            : base(ParseArray)
        {
        }

        public IntArrayCell(string defaultValue)
            : base(defaultValue, ParseArray)
        {
        }

        public IntArrayCell(IntArrayCell other)
            : base(other, ParseArray)
        {
        }

        #endregion

        #region Static Functions

        protected static int[] ParseArray(string[] values)
        {
            // For example "1,x,3" gives [1, 3]. Parsing uses the current culture's number format.
            return (from s in values
                   let parsed = (int?)(int.TryParse(s, out int i) ? i : (int?)null)
                   where parsed != null
                   select parsed.Value).ToArray();
        }


        #endregion
    }
}

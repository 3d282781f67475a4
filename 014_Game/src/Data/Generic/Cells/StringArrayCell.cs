/*
 * A string list cell that uses the split pieces as they are. An entry is the raw text between
 * dividers and cannot contain commas, semicolons, spaces or line breaks.
 */
namespace Game.Data.Generic.Cells
{
    public class StringArrayCell : ArrayCell<string>
    {
        #region Constructors

        public StringArrayCell()
            : base(ParseArray)
        {
        }

        public StringArrayCell(string defaultValue)
            : base(defaultValue, ParseArray)
        {
        }

        public StringArrayCell(StringArrayCell other)
            : base(other, ParseArray)
        {
        }

        #endregion

        #region Static Functions

        protected static string[] ParseArray(string[] values)
        {
            return values;
        }


        #endregion
    }
}

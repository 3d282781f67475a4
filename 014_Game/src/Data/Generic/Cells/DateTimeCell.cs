/*
 * A text cell that also parses its value into a UTC date, held in a ScrambledDateTime.
 * ServerTime.Epoch is used whenever no date can be read.
 */
using System;
using System.Globalization;

using Game.Utils;


namespace Game.Data.Generic.Cells
{
    public class DateTimeCell : BaseCell
    {
        #region Attributes

        private ScrambledDateTime _date = new ScrambledDateTime(ServerTime.Epoch);

        #endregion

        #region Properties

        public DateTime Date { get { return (DateTime)_date; } }

        #endregion

        #region Constructors

        public DateTimeCell() : this(String.Empty) { }
        /// <summary>
        /// The default text is stored by the base constructor without parsing, so Date reads Epoch
        /// until SetValue runs.
        /// </summary>
        public DateTimeCell(string defaultValue) : base(defaultValue) { }
        public DateTimeCell(DateTimeCell other) : base(other) { }

        #endregion

        #region BaseCell Functions

        public override void SetValue(object v)
        {
            // The text form is stored first, so Value still shows the input even when parsing
            // fails.
            base.SetValue(v);
            if (v is DateTime dt)
            {
                _date.Value = dt;
            }
            else
            {
                // Parses with the invariant culture. A value without an offset is taken as UTC,
                // and a value with an offset is converted to UTC. Spaces inside the text are
                // allowed.
                if (DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite, out dt))
                { 
                    _date.Value = dt;
                }
                else
                {
                    _date.Value = ServerTime.Epoch;
                }
            }
        }

        #endregion
    }
}

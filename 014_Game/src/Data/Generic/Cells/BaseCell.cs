/*
 * The simplest table cell. It holds the text form of whatever it is given, starting from an empty
 * string or a supplied default. Subclasses override SetValue to parse that text while keeping
 * Value up to date.
 */
using System;

using static Game.Utils.SmartTableLoader;


namespace Game.Data.Generic.Cells
{
    public class BaseCell : ISmartCell
    {

        #region Properties

        public string Value { get; private set; } = String.Empty;

        #endregion

        #region Constructors

        public BaseCell() { }

        /// <summary>
        /// Stores the default as it is, without calling SetValue, so any parsing a subclass does in
        /// SetValue is not run here.
        /// </summary>
        public BaseCell(string defaultValue)
        {
            Value = defaultValue;
        }

        public BaseCell(BaseCell other)
        {
            Value = other.Value;
        }

        #endregion

        #region SwitchableCell Functions

        public virtual void SetValue(object v)
        {
            // A null value gives a null Value, not an empty string.
            Value = v != null ? v.ToString() : null;
        }

        #endregion

        #region Object Functions

        public override string ToString() { return GetType().Name + " : '" + Value + "'"; }

        #endregion
    }
}

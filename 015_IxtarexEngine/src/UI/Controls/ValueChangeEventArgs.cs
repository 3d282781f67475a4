/*
 * Event data for a value change, naming the value by an id and carrying its previous and new
 * values as objects; the generic subclass adds typed copies.
 */
#region Framework usings
using System;
#endregion

namespace Ixtarex.Engine.UI.Controls
{
    public class ValueChangeEventArgs : EventArgs
    {
        public string ValueID { get; set; }
        public object PreviousValue { get; set; }
        public object NewValue { get; set; }
        public ValueChangeEventArgs(string valueID, object previousValue, object newValue) : this(valueID)
        {
            PreviousValue = previousValue;
            NewValue = newValue;
        }
        public ValueChangeEventArgs(string valueID)
        {
            ValueID = valueID;
        }
    }

    public class ValueChangeEventArgs<T> : ValueChangeEventArgs
    {
        public new T PreviousValue { get; set; }
        public new T NewValue { get; set; }
        public ValueChangeEventArgs(string valueID, T previousValue, T newValue) : base(valueID)
        {
            PreviousValue = previousValue;
            NewValue = newValue;
            // The typed properties hide the base ones, so both sets are filled for handlers that
            // see only ValueChangeEventArgs.
            base.PreviousValue = previousValue;
            base.NewValue = newValue;
        }
    }
}

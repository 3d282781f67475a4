/*
 * Holds a breakpoint keyed by block id, enabled by default with an empty condition. It raises
 * Changed whenever Enabled or Condition is set to a different value, and assigning the current
 * value raises nothing.
 */
using System;

namespace Ixtarex.Sequences
{
    public class Breakpoint
    {
        public Breakpoint(string blockId)
        {
            BlockId = blockId;
            enabled = true;
            condition = "";
        }

        public string BlockId { get; private set; }

        private bool enabled;
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value != enabled)
                {
                    enabled = value;
                    OnChanged();
                }
            }
        }

        private string condition;
        public string Condition
        {
            get { return condition; }
            set
            {
                if (value != condition)
                {
                    condition = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Compares by value over BlockId, Enabled and Condition rather than by reference. A null
        /// argument throws NullReferenceException on the first member access.
        /// </summary>
        public bool Compare(Breakpoint breakpoint)
        {
            return breakpoint.BlockId == this.BlockId
                && breakpoint.Enabled == this.Enabled
                && breakpoint.Condition == this.Condition;
        }

        public event EventHandler Changed;
        protected virtual void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }
}

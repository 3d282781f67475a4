/*
 * Joins a source Connection to a target Connection and raises Changed whenever Source, Target,
 * Priority or Text is set to a different value; Sequence subscribes to that event to pass link
 * changes on. Each instance gets a new GUID string at construction, and VariableName returns it.
 * Source and Target have internal setters, so only code in this assembly can move a link's ends.
 */
namespace Ixtarex.Sequences
{
    using System;

    public class Link
    {
        string guid;
        Connection source;
        Connection target;
        int priority;

        string text;

        /// <summary>
        /// The ends are assigned through the property setters, so OnChanged already runs here. No
        /// handler can be attached yet, but an override of the virtual OnChanged runs before a
        /// derived constructor body.
        /// </summary>
        public Link(Connection source, Connection target)
        {
            this.Source = source;
            this.Target = target;
            this.priority = 0;
            this.guid = Guid.NewGuid().ToString();
        }

        public Connection Source
        {
            get { return this.source; }
            internal set
            {
                // Assigning the current value again raises no Changed event.
                if (this.source != value)
                {
                    this.source = value;
                    this.OnChanged();
                }
            }
        }

        public Connection Target
        {
            get { return this.target; }
            internal set
            {
                if (this.target != value)
                {
                    this.target = value;
                    this.OnChanged();
                }
            }
        }

        public int Priority
        {
            get { return this.priority; }
            set
            {
                if (this.priority != value)
                {
                    this.priority = value;
                    this.OnChanged();
                }
            }
        }

        protected virtual void OnChanged()
        {
            if (this.Changed != null)
            {
                this.Changed(this, EventArgs.Empty);
            }
        }

        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                if (this.text != value)
                {
                    this.text = value;
                    this.OnChanged();
                }
            }
        }

        public event EventHandler Changed;
        
        public SerialHints SerialHints { get; set; }
        public string VariableName { get { return this.guid; } }
    }
}

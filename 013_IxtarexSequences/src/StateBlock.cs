/*
 * A state-machine node with one input and one output whose label is its State text. Every
 * assignment to State raises StateNameChanged and then the block's general change notification,
 * even when the text is the same. A state named exactly "Entry" or "Exit" (case-sensitive) counts
 * as the machine's entry or exit.
 */
using System;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	[SequenceBlockAttribute("State", "State machine")]
	public class StateBlock : Block
	{
		public event PropertyChangedEventHandler StateNameChanged;

	    public StateBlock () 
		{
            InConnection = AddInput ("in");
            OutConnection = AddOutput ("out");

            state = "";


		}
		

		/// <summary>
		/// The specific event fires before OnChanged, so its handlers run before the general change
		/// handlers.
		/// </summary>
		protected virtual void OnStateNameChanged(string oldValue, string newValue)
        {
            if (StateNameChanged != null)
                StateNameChanged(this, new PropertyChangedEventArgs(oldValue, newValue));

            OnChanged();
        }

        /// <summary>
        /// The displayed text is the state name itself, so renaming the state relabels the block.
        /// </summary>
        public override string Text
        {
            get
            {
                return State;
            }
        }

        [BlockProperty]
        public string State
        {
            get { return state; }
            set
            {
                String oldState = state;
                state = value;
                OnStateNameChanged(oldState, value);
            }
        }

        public Connection InConnection { get; private set; }
        public Connection OutConnection { get; private set; }


        /// <summary>
        /// Both checks go through Text, so an override of Text also changes what counts as entry or
        /// exit.
        /// </summary>
        public bool IsEntryOrExit
        {
            get { return IsEntry || IsExit; }
        }

        public bool IsEntry
        {
            get { return Text == "Entry"; }
        }

        public bool IsExit
        {
            get { return Text == "Exit"; }
        }
        private string state;

	}


}

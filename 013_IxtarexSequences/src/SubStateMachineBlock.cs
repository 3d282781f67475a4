/*
 * A state that also names another state machine to run, keeping the in/out connections and State
 * name of StateBlock. Changing SubStateMachine raises SubStateMachineNameChanged and then
 * OnChanged, but only when the name actually differs. The Sequence object is attached separately
 * through SetSubSequence; nothing here derives it from the name.
 */
using System;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	[SequenceBlockAttribute("Sub state", "State machine")]
	public class SubStateMachineBlock : StateBlock
	{
		public event PropertyChangedEventHandler SubStateMachineNameChanged;

	    public SubStateMachineBlock () 
		{

		}
		

		protected virtual void OnSubStateMachineNameChanged(string oldValue, string newValue)
        {
            if (SubStateMachineNameChanged != null)
                SubStateMachineNameChanged(this, new PropertyChangedEventArgs(oldValue, newValue));

            OnChanged();
        }

        [BlockProperty]
        public string SubStateMachine
        {
            get { return subStateMachine; }
            set
            {
                // The comparison skips notifications on repeated assignment of the same name.
                if(value != subStateMachine)
                {
                    String oldsub = subStateMachine;
                    subStateMachine = value;
                    OnSubStateMachineNameChanged(oldsub, value);
                }
            }
        }

        /// <summary>
        /// Setting the name does not update SubSequence, so whatever resolves the name must also
        /// call this.
        /// </summary>
        public void SetSubSequence(Sequence sequence)
        {
            SubSequence = sequence;
        }

        public Sequence SubSequence { get; private set; }

        private string subStateMachine;

	}
}

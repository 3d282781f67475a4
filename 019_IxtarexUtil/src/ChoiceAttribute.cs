using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Names the static member of the declaring type that lists the values the member may take.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ChoiceAttribute : Attribute
    {
        public ChoiceAttribute(string choicesPropertySource)
        {
            this.ChoicesPropertySource = choicesPropertySource;
        }

        public string ChoicesPropertySource
        {
            get;
            private set;
        }

        /// <summary>
        /// When true a value outside the listed choices may be entered.
        /// </summary>
        public bool Editable
        {
            get;
            set;
        }
    }
}

/*
 * Marks a property for ContextualValue.Push; a blank Name falls back to the property's own name.
 */
using System;

namespace Game.Utils
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ContextualValueAttribute : Attribute
    {
        public string Name
        {
            get;
            set;
        }

        public ContextualValueAttribute(string name)
        {
            Name = name;
        }
    }
}

/*
 * Property-only attribute carrying one read-only flag, Overridden, which is true unless false is
 * passed to the constructor.
 */
using System;

namespace Game.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class TemplateOverrideAttribute : Attribute
    {
        public bool Overridden { get; }
        
        public TemplateOverrideAttribute (bool overridden = true)
        {
            Overridden = overridden;
        }
    }
}

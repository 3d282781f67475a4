using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Mark an property or field as composable for the animation system
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
    public class ComposableAttribute : Attribute
    {
        /// <summary>
        /// Used by VerbAttribute.GetVerbs to pick out commands when composable ones are requested.
        /// </summary>
        public ComposableAttribute()
        {
        }
    }
}

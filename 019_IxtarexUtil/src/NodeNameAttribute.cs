using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Use NodeNameAttribute to assign a node name to a property, this node name will be used in scene UI and in the history panel.
    /// Only the first property of this type will be used, additional properties with this attribute will be ignored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NodeNameAttribute : Attribute
    {
        /// <summary>
        /// Only the first property carrying this marker on a type is used.
        /// </summary>
        public NodeNameAttribute()
        {
        }
    }
}

/*
 * Attribute that tags a class, field or property with a single layer string; only one is allowed
 * per target, and the string is fixed at construction.
 */
using System;

namespace Ixtarex.Util
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class EditorLayer : Attribute
    {
        public EditorLayer(string layer)
        {
            this.Layer = layer;
        }

        public string Layer
        {
            get;
            private set;
        }
    }
}

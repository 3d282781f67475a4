using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary>
    /// The runtime class of a display object, as the editor shows it.
    /// </summary>
    public class ClassType
    {
        public ClassType(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }

        public override string ToString()
        {
            return Type.Name;
        }
    }
}

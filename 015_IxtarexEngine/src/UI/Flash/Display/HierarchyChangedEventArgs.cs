using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
    /// <summary> Custom type to be used when raising hierarchy event </summary>
    public class HierarchyChangedEventArgs : EventArgs
    {
        /// <summary> The added or removed display object </summary>
        public DisplayObject DisplayObject { get; private set; }

        /// <summary> True if object is added, false if it's removed </summary>
        public bool Added { get; private set; }

        /// <summary> Constructs a new instance of HierarchyChangedEventArgs </summary>
        /// <param name="displayObject"> The added or removed display object </param>
        /// <param name="added"> True if object is added, false if it's removed </param>
        public HierarchyChangedEventArgs(DisplayObject displayObject, bool added)
        {
            // Added tells which event this is. The same args type serves both adding and removing.
            DisplayObject = displayObject;
            Added = added;
        }
    }
}

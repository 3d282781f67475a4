/*
 * Class attribute holding two hide flags; with no arguments a class is hidden in stop mode and
 * shown in play mode.
 */
using System;

namespace Ixtarex.Util
{
    [AttributeUsage(AttributeTargets.Class)]
    public class EditorModeAttribute : Attribute
    {
        public EditorModeAttribute(bool hiddenInStopMode = true, bool hiddenInPlayMode = false)
        {
            HiddenInStopMode = hiddenInStopMode;
            HiddenInPlayMode = hiddenInPlayMode;
        }

        public bool HiddenInStopMode { get; private set; }
        public bool HiddenInPlayMode { get; private set; }
    }
}

/*
 * Combinable bubble flags; for example Blinking | CanBeOpened equals 5.
 */
using System;

namespace Game.UI
{
    [Flags]
    public enum EBubbleHint
    {
        NONE = 0,
        Blinking = 1 << 0,
        Moving = 1 << 1,
        CanBeOpened = 1 << 2,
        CanBeDiscarded = 1 << 3
    }
}

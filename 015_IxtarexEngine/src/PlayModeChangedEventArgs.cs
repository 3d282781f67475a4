/*
 * Event data holding the play mode before and after a change; both are fixed at construction
 * because the setters are private.
 */
namespace Ixtarex.Engine
{
    using System;

    public class PlayModeChangedEventArgs : EventArgs
    {
        public PlayModeChangedEventArgs(PlayMode previousPlayMode, PlayMode playMode)
        {
            this.PreviousPlayMode = previousPlayMode;
            this.PlayMode = playMode;
        }

        public PlayMode PreviousPlayMode { get; private set; }
        public PlayMode PlayMode { get; private set; }
    }
}

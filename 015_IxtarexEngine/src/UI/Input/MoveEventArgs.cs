/*
 * Carries a touch position in local coordinates for move events; ContentPosition and Offset can be
 * set only within the assembly, after construction.
 */
using System;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Input
{
    public class MoveEventArgs : EventArgs
    {
        public Vector2 TouchLocalPos { get; internal set; }
        public Vector2 ContentPosition { get; internal set; }
        public Vector2 Offset { get; internal set; }
        public MoveEventArgs(Vector2 touchLocalPos)
        {
            TouchLocalPos = touchLocalPos;
        }
    }
}

/*
 * Event argument types for input. InputEvent carries local and stage positions plus the object
 * found under the input point. GestureEventArgs adds the gesture kind with duration, distance,
 * angle and swipe direction. TransformInputEventArgs adds the phase of a continuous transform.
 * Every field is readonly and set once in a constructor.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Input
{
    public class InputEvent : Flash.Events.Event
    {
        /// <summary>
        /// Target simply returns TopMostClip, so it is null whenever no object was found under the
        /// point.
        /// </summary>
        public object Target => TopMostClip;
        public readonly Vector2 LocalPos, StagePos;
        public readonly DisplayObject TopMostClip;

        public InputEvent(bool bubbles = true, bool cancelable = true, Vector2 localPos = default, Vector2 stagePos = default, DisplayObject topMostClip = null) : base(bubbles, cancelable)
        {
            LocalPos = localPos;
            StagePos = stagePos;
            TopMostClip = topMostClip;
        }
    }

    public class GestureEventArgs : InputEvent
    {
        public readonly EventType Type;
        public enum EventType
        {
            Tap,
            SingleTap,
            DoubleTap,
            Hold,
            Swipe
        }

        public readonly SwipeDirection Direction;
        public enum SwipeDirection
        {
            None,
            Up,
            Right,
            Down,
            Left
        }

        /// <summary>
        /// When the caller omits them, the numeric fields default to 0 and Direction to None.
        /// </summary>
        public readonly float Duration, Distance, Angle;

        public GestureEventArgs(EventType type, bool bubbles = true, bool cancelable = true, Vector2 localPos = default, Vector2 stagePos = default, DisplayObject topMostClip = null, float duration = 0, float distance = 0, float angle = 0, SwipeDirection direction = SwipeDirection.None) : base(bubbles, cancelable, localPos, stagePos, topMostClip)
        {
            Type = type;
            Duration = duration;
            Distance = distance;
            Angle = angle;
            Direction = direction;
        }
    }
    public class TransformInputEventArgs : InputEvent
    {
        public readonly EventType Type;
        public enum EventType
        {
            Begin,
            Update,
            Throw,
            End,
        }
        public TransformInputEventArgs(EventType type, bool bubbles = true, bool cancelable = true, Vector2 localPos = default, Vector2 stagePos = default, DisplayObject topMostClip = null) : base(bubbles, cancelable, localPos, stagePos, topMostClip)
        {
            Type = type;
        }
    }
}

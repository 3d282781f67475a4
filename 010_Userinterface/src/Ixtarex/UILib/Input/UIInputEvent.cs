using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.UILib.Input
{
	// Summary:
	//     Base class for all Engine input events.
    public class InputEvent : Event
    {
		// Summary:
		//     Local position of input relative to the Object on which the UI Event originated.
        public readonly Ixtarex.Engine.Vector2   LocalPos;
		
		// Summary:
		//     Position of input relative to the stage.
        public readonly Ixtarex.Engine.Vector2   StagePos;
		
		// Summary:
		//     Holds a reference to the Object on which this UI Event originated.
        public readonly DisplayObject            TopMostClip;

		// Summary:
		//     Constructs new UI event.
        public InputEvent(bool bubbles = true, bool cancelable = true, Ixtarex.Engine.Vector2 localPos = default(Ixtarex.Engine.Vector2), Ixtarex.Engine.Vector2 stagePos = default(Ixtarex.Engine.Vector2), DisplayObject topMostClip = null) : base(bubbles, cancelable)
        {
            LocalPos = localPos;
            StagePos = stagePos;
            TopMostClip = topMostClip;
            // Each constructor in the chain calls OnObjectCreated, so a derived event reports
            // itself once per level.
            Ixtarex.Engine.FlashEngine.Instance.OnObjectCreated(this);
        }
    }

	// Summary:
	//     Event holding arguments for Engine gesture event.
    public class GestureEventArgs : InputEvent
    {
		// Summary:
		//     Specifies types of Engine gesture events.
        public enum EventType
        {			
			// Summary:
			//     Performed when a touch occurs.
            Tap,
			
			// Summary:
			//     Performed when a single touch occurs.
            SingleTap,
			
			// Summary:
			//     Performed when two consecutive taps occur.
            DoubleTap,
			
			// Summary:
			//     Performed when a user taps and holds this UI gesture.
            Hold,
		
			// Summary:
			//     Performed when a user swipes this UI gesture.
           Swipe
        }

		// Summary:
		//     Specifies swipe directions.
        public enum SwipeDirection
        {
			// Summary:
			//     Swipe Direction not set.
            None,

			// Summary:
			//     Swipe Direction Up.
            Up,
			
			// Summary:
			//     Swipe Direction Right.
           Right,
           
		    // Summary:
			//     Swipe Direction Down.
            Down,
			
			// Summary:
			//     Swipe Direction Left.
            Left,
        }

		// Summary:
		//     Holds information for type of gesture event that occurs.
        public readonly EventType Type;

		// Summary:
		//     Holds information for direction of a swipe gesture event.
        public readonly SwipeDirection Direction;
		
		// Summary:
		//     Holds duration of a gesture event.
        public readonly float Duration;
		
		// Summary:
		//     Holds distance for a gesture event.
        public readonly float Distance;
        
		// Summary:
		//     Holds angle of a swipe gesture event.
        public readonly float Angle;

		// Summary:
		//     Constructs a UI Gesture event.
        public GestureEventArgs(EventType type, bool bubbles = true, bool cancelable = true, Ixtarex.Engine.Vector2 localPos = default(Ixtarex.Engine.Vector2), Ixtarex.Engine.Vector2 stagePos = default(Ixtarex.Engine.Vector2), DisplayObject topMostClip = null, float duration = 0f, float distance = 0f, float angle = 0f, SwipeDirection direction = SwipeDirection.None) :
            base(bubbles, cancelable, localPos, stagePos, topMostClip)
        {
            Type = type;
            Duration = duration;
            Distance = distance;
            Angle = angle;
            Direction = direction;
            Ixtarex.Engine.FlashEngine.Instance.OnObjectCreated(this);
        }
    }

	// Summary:
	//     Event holding arguments for Engine UI transformation.
    public class TransformInputEventArgs : InputEvent
    {
		// Summary:
		//     Specifies types of Engine input transformation.
        public enum EventType
        {			
			// Summary:
			//     Event is triggered on a touch begin.
            Begin,
			
			// Summary:
			//     Event is triggered  via enter frame.
            Update,
			
			// Summary:
			//     Event is triggered when the last touch is released.
            Throw,
			
			// Summary:
			//     Event is triggered when the last touch ends, unless the gesture was stopped.
            End
        }

		// Summary:
		//     Holds information on what type of transformation event has occured.
        public readonly EventType Type;

		// Summary:
		//     Constructs an input transformation event.
        public TransformInputEventArgs(EventType type, bool bubbles = true, bool cancelable = true, Ixtarex.Engine.Vector2 localPos = default(Ixtarex.Engine.Vector2), Ixtarex.Engine.Vector2 stagePos = default(Ixtarex.Engine.Vector2), DisplayObject topMostClip = null) :
            base(bubbles, cancelable, localPos, stagePos, topMostClip)
        {
            Type = type;
            Ixtarex.Engine.FlashEngine.Instance.OnObjectCreated(this);
        }
    }
}

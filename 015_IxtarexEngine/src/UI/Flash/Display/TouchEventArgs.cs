/*
 * Touch event holding a type, touch id, primary flag and local and stage positions, all fixed at
 * construction; defaults give touch id 0, not primary, bubbling and cancelable.
 */
using System;
using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class TouchEventArgs : Event
	{
		public enum TouchType
		{
			BEGIN,
			MOVE,
			END,
			OUT,
			OVER,
			TAP,
			HOLD
		};

		public readonly TouchType Type;
		public readonly int TouchID;
		public readonly bool PrimaryTouch;
		public readonly Vector2 LocalPos;
		public readonly Vector2 StagePos;

		/// <summary>
		/// Falls back to the raw StagePos when the target is not a DisplayObject or is not on a
		/// stage.
		/// </summary>
		public Vector2 GlobalPos => (Target as DisplayObject)?.Stage?.LocalToGlobal(StagePos) ?? StagePos;

		public TouchEventArgs(TouchType type, bool bubbles = true, bool cancelable = true, int touchID = 0, bool primaryTouch = false, Vector2 localPos = default, Vector2 stagePos = default) : base(bubbles, cancelable)
		{
			Type = type;
			TouchID = touchID;
			PrimaryTouch = primaryTouch;
			LocalPos = localPos;
			StagePos = stagePos;
		}
	}
}

/*
 * Mouse event built from a raw MouseEvent plus a caller-given type and positions; button, wheel
 * and screen point are copied from the raw event, while local and stage positions come from the
 * caller.
 */
using System;
using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class MouseEventArguments : Event
	{
		public enum MouseType
		{
			PRESS,
			MOVE,
			RELEASE,
			OUT,
			OVER,
			CLICK,
			HOLD,
			SCROLL,
		};

		public readonly InputManager.MouseButton Button;
		public readonly MouseType Type;
		public readonly float Wheel;
		public readonly Vector2 LocalPos;
		public readonly Vector2 StagePos;
		public readonly Vector2 ScreenPos;

		/// <summary>
		/// Converts StagePos through the target's stage; when the target is not a DisplayObject or
		/// has no stage, StagePos is returned unchanged.
		/// </summary>
		public Vector2 GlobalPos => (Target as DisplayObject)?.Stage?.LocalToGlobal(StagePos) ?? StagePos;

		public MouseEventArguments(MouseEvent mouseEvent, MouseType type, bool bubbles = true, bool cancelable = true, Vector2 localPos = default, Vector2 stagePos = default) : base(bubbles, cancelable)
		{
			Button = mouseEvent.button;
			Type = type;
			Wheel = mouseEvent.wheel;
			LocalPos = localPos;
			StagePos = stagePos;
			ScreenPos = new Vector2(mouseEvent.pointX, mouseEvent.pointY);
		}
	}
}

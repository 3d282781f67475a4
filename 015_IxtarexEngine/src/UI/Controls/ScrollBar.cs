using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
	/// <summary>
	/// A slider: dragging moves the handle along the slot, and Change reports the handle's place
	/// as a fraction of the slot's width, 0 at its left end and 1 at its right end. Subclasses
	/// create the slot and handle sprites.
	/// </summary>
	public class ScrollBar : Control
	{
		public delegate void ScrollBarChangeHandler(object sender, float newValue, float prevValue);

		public ScrollBarChangeHandler Change;

		protected Sprite handle;
		protected Sprite slot;

		private bool dragging;
		private int dragTouchID;

		public ScrollBar()
		{
			TouchBegin += OnTouchBegin;
			RemovedFromStage += OnRemovedFromStage;
		}

		private float HandleValue => slot.Width > 0 ? (handle.X - slot.X) / slot.Width : 0f;

		private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
		{
			if (dragging || Stage == null || handle == null || slot == null)
			{
				return;
			}
			dragging = true;
			dragTouchID = touchEvent.TouchID;
			MoveHandleTo(touchEvent.StagePos);
			// Followed on the stage, so the handle keeps following a finger that leaves the bar.
			Stage.CaptureTouchMove += OnStageTouchMove;
			Stage.CaptureTouchEnd += OnStageTouchEnd;
		}

		private void OnStageTouchMove(object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID == dragTouchID)
			{
				MoveHandleTo(touchEvent.StagePos);
			}
		}

		private void OnStageTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID == dragTouchID)
			{
				EndDrag();
			}
		}

		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			EndDrag();
		}

		private void EndDrag()
		{
			if (!dragging)
			{
				return;
			}
			dragging = false;
			Stage.CaptureTouchMove -= OnStageTouchMove;
			Stage.CaptureTouchEnd -= OnStageTouchEnd;
		}

		/// <summary>
		/// Puts the handle under the touch, kept within the slot.
		/// </summary>
		private void MoveHandleTo(Vector2 stagePos)
		{
			Vector2 local = GlobalToLocal(Stage.LocalToGlobal(stagePos));
			float prevValue = HandleValue;
			handle.X = Math.Max(slot.X, Math.Min(local.X, slot.X + slot.Width));
			float newValue = HandleValue;
			if (newValue != prevValue)
			{
				Change?.Invoke(this, newValue, prevValue);
			}
		}
	}
}

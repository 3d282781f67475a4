/*
 * Carries a drag-and-drop event's draggable source, droppable target, local position and payload,
 * all fixed at construction; only Accept can be changed afterwards, by any code holding the
 * arguments.
 */
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class DragEventArgs : EventArgs
	{
		public IDraggable Source { get; protected set; }
		public IDroppable Target { get; protected set; }
		public Vector2 LocalPos { get; protected set; }

		public bool Accept { get; set; }

		public object Data { get; protected set; }

		public DragEventArgs(IDraggable source, IDroppable target, Vector2 localPos, object data)
		{
			Source = source;
			Target = target;
			LocalPos = localPos;
			Data = data;
		}
	}
}

/*
 * Carries one scroll step of a list: the movement, the pointer position, and the view-to-content
 * ratio.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Controls {
	public class ScrollEventArgs : EventArgs {

		public Vector2 DeltaPos;
		public Vector2 StagePos;
		public float MaxPosition;
		public float Percent;

		public ScrollEventArgs (Vector2 deltaPos, Vector2 lastPos,  ScrollableListBase list) { 
			// Movement is reported as zero while the list sits at either end.
			DeltaPos = (list.AtBeginning || list.AtEnd) ? new Vector2(0,0) : deltaPos;
			StagePos = lastPos;
			// With a view of 300 and content of 1200, Percent is 0.25 and MaxPosition is 900.
			Percent = list.GetViewSize() / list.GetTotalSize();
			MaxPosition = list.GetTotalSize() - list.GetViewSize();
		}
	}
}

/*
 * Carries the child passed to a container's ChildAdded and ChildRemoved events.
 */
namespace Ixtarex.Engine.UI.Flash.Display {
	using System;

	public class DisplayListEventArgs : EventArgs {
		public DisplayObject Child { get; internal set; }

		public DisplayListEventArgs(DisplayObject child) {
			Child = child;
		}
	}
}

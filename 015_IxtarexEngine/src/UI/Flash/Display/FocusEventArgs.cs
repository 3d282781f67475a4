/*
 * Focus event with no data of its own; by default it bubbles and is not cancelable.
 */
using Ixtarex.Engine.UI.Flash.Events;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class FocusEventArgs : Event
	{
		public FocusEventArgs(bool bubbles = true, bool cancelable = false) : base(bubbles, cancelable)
		{
		}
	}
}

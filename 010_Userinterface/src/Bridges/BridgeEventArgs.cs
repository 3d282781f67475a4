using Ixtarex.Engine.UI.Flash.Events;

namespace UserInterface.Bridges
{
	/// <summary>
	/// This class is used to create arguments to call this bridge's events.
	/// </summary>
	public class BridgeEventArgs : Event
	{
		/// <summary>
		/// Defaults to bubbling and cancelable.
		/// </summary>
		public BridgeEventArgs(bool bubbles = true, bool cancelable = true)
			: base(bubbles, cancelable)
		{ }
	}
}

using System;

namespace Ixtarex.Engine.UI.Animation
{
	/// <summary>
	/// EventArgs used for the <see cref="TweenCancellationToken.CancellationEvent"/>.
	/// </summary>
	public class TweenCancellationEventArgs : EventArgs
	{
		/// <summary>
		/// If true, invokes the token as complete.
		/// </summary>
		public bool Complete { get; }

		/// <summary>
		/// Tween cancellation token arguments class.
		/// </summary>
		/// <param name="complete">If true, invokes the token as complete.</param>
		public TweenCancellationEventArgs(bool complete = false)
		{
			// When true, handlers finish their tweens at the end values instead of just stopping
			// them.
			Complete = complete;
		}
	}
}

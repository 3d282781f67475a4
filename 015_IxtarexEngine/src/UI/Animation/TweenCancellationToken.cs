using System;

namespace Ixtarex.Engine.UI.Animation
{
	/// <summary>
	/// Token used for Tween cancellation.
	/// </summary>
	public class TweenCancellationToken
	{
		/// <summary>
		/// Event triggered whenever the token is invoked.
		/// </summary>
		public event EventHandler<TweenCancellationEventArgs> CancellationEvent;

		/// <summary>
		/// True if the token has been invoked before.
		/// </summary>
		public bool HasBeenInvoked{ get; private set; }

		/// <summary>
		/// Checks if the token has been invoked. If false, it invokes the token, triggering the <see cref="CancellationEvent"/>.
		/// </summary>
		/// <param name="complete">Event property sent to the event handlers.</param>
		/// <exception cref="InvalidOperationException">Thrown if the token has been invoked before.</exception>
		public void Invoke(bool complete = false)
		{
			if (HasBeenInvoked == false)
			{
				// HasBeenInvoked is set only after the handlers return, so a handler that throws
				// leaves the token uninvoked and it can be invoked again.
				CancellationEvent?.Invoke(this, new TweenCancellationEventArgs(complete));
				HasBeenInvoked = true;
			}
			else
			{
				// A second Invoke without a Reset throws instead of silently doing nothing.
				throw new InvalidOperationException("The Tween cancellation token has already been invoked.");
			}
		}

		/// <summary>
		/// Resets the token so it can be used in other tweens.
		/// </summary>
		public void Reset()
		{
			// Tweens created while the token was invoked stay blank; a Reset does not restore
			// them.
			HasBeenInvoked = false;
		}
	}
}

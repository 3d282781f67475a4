using System;
using System.Collections.Generic;

using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Animation
{
	/// <summary>
	/// Animation controller.
	/// Handle multiple <see cref="TweenSequence"/> on a single controller.
	/// Can play, handle or kill a sequence at all times.
	/// </summary>
	/// <example>
	/// Animate animate = new Animate();
	/// 
	/// var token = new TweenCancellationToken();
	/// animate.AddSequence("label1", new TweenSequenceBuilder()
	///			.Append(new TweenLine(this, new[] {new TweenProperty("X", 150), new TweenProperty("Y", 150)}, 1, TweenEasing.Elastic.Out, 0))
	///			.Append(new TweenLine(myMovieClip, new[] { new TweenProperty("Width", 150), new TweenProperty("Height", 150) }, 10, TweenEasing.Cubic.Out, 0))
	///			.AlsoStoreIn(animate, "my_label")
	///			.Complete(new TweenCallback(OnComplete))
	///			.CancellationToken(token));
	///
	/// animate.Play("label1");
	///
	/// 
	/// private void OnComplete(object sender, TweenCallbackEventArgs e)
	/// {
	///		token.Cancel();
	/// }
	/// </example>
	public class Animate : IDictionary<object, TweenSequence>
	{
		/// <summary>
		/// The label maps to its sequence. Adding with an existing label replaces that sequence
		/// without stopping it.
		/// </summary>
		private Dictionary<object, TweenSequence> animations = new Dictionary<object, TweenSequence>();
		private TweenSequence currentSequence;
		/// <summary>
		/// The current label.
		/// <see cref="Play(object)"/>.
		/// <see cref="GoToAndStop(object, float)"/>.
		/// </summary>
		/// <value>The current label.</value>
		public object CurrentLabel { get { return currentLabel; } }
		private object currentLabel;
		/// <summary>
		/// The current Sequence.
		/// <see cref="Play(object)"/>.
		/// <see cref="GoToAndStop(object, float)"/>.
		/// <see cref="AddSequence(object, TweenSequence)"/>.
		/// <see cref="AddSequences(Dictionary{object, TweenSequence})"/>.
		/// </summary>
		/// <value>The current sequence.</value>
		public TweenSequence CurrentSequence { get { return currentSequence; } }

		/// <summary>
		/// Get or set the animation sequence with the specified key.
		/// </summary>
		/// <param name="key">The label's key.</param>
		public TweenSequence this [object key]
		{
			get
			{
				return animations[key];
			}
			set
			{
				AddSequence(key, value);
			}
		}
		private TweenCancellationToken cancellationToken;
		/// <summary>
		/// The cancellation token which will be triggered at will. These will in turn cancel the animation.
		/// </summary>
		/// <value>The cancellation token.</value>
		public TweenCancellationToken CancellationToken
		{
			get
			{
				return cancellationToken;
			}
			set
			{
				// The handler is moved from the old token to the new one so that only the current
				// token can kill this controller. The new token, including null, is also pushed to
				// every stored sequence.
				if (cancellationToken != null)
				{
					cancellationToken.CancellationEvent -= CancellationToken_CancellationEvent;
				}
				cancellationToken = value;
				if(cancellationToken != null)
				{
					cancellationToken.CancellationEvent += CancellationToken_CancellationEvent;
				}
				foreach (KeyValuePair<object, TweenSequence> sequence in animations)
				{
					sequence.Value.CancellationToken = cancellationToken;
				}
			}
		}

		/// <summary>
		/// Constructor of the Animate class instance.
		/// </summary>
		/// <param name="animationSequences">Animation sequences dictionary.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		public Animate(Dictionary<object, TweenSequence> animationSequences = null, TweenCancellationToken cancellationToken = null)
		{
			CancellationToken = cancellationToken;

			// If the token has already been invoked, the given sequences are dropped and the
			// controller starts out empty.
			if(cancellationToken == null || !cancellationToken.HasBeenInvoked)
			{
				if (animationSequences != null)
				{
					AddSequences(animationSequences);
				}
			}
			
			FlashEngine.Instance.OnObjectCreated(this);
		}
		/// <summary>
		/// Adds a dictionnary to the current sequences.
		/// </summary>
		/// <param name="animationSequences">Animation sequences.</param>
		public void AddSequences(Dictionary<object, TweenSequence> animationSequences)
		{
			foreach (KeyValuePair<object, TweenSequence> sequence in animationSequences)
			{
				AddSequence(sequence.Key, sequence.Value);
			}
		}
		/// <summary>
		/// Adds a single sequence to the current animations map.
		/// </summary>
		/// <param name="label">Label of the sequence.</param>
		/// <param name="sequence">The sequence.</param>
		public void AddSequence(object label, TweenSequence sequence)
		{
			animations[label] = sequence;
			if (cancellationToken != null)
			{
				sequence.CancellationToken = cancellationToken;
			}
		}

		/// <summary>
		/// Plays a sequence based on its label.
		/// </summary>
		/// <param name="label">Label of the sequence to play.</param>
		/// <param name="startTime">Start time of the sequence. Default is 0.</param>
		public TweenSequence Play(object label, float startTime = 0)
		{
			// After cancellation, playing returns null instead of throwing, even for unknown
			// labels.
			if(cancellationToken != null && cancellationToken.HasBeenInvoked)
			{
				return null;
			}

			if (!animations.ContainsKey(label))
			{
				throw new ArgumentException(string.Format("There is no animation labeled \"{0}\" in the actual Ixtarex.Engine.UI.Animation.Animate instance.", label));
			}
			// Only one sequence runs at a time, so the previous one is stopped before the switch,
			// even when it has the same label.
			if (currentSequence != null)
			{
				currentSequence.Stop();
			}

			currentLabel = label;
			currentSequence = animations[label];
			currentSequence.Play(startTime);
			return currentSequence;
		}
		/// <summary>
		/// Jump to the specified sequence based on its label. The sequence will be updated to time provided (or its duration) and STOP at this point.
		/// </summary>
		/// <param name="label">Label.</param>
		/// <param name="time">Time. <see cref="float.PositiveInfinity"/> by default, meaning the sequence's duration.</param>
		public TweenSequence GoToAndStop(object label, float time = float.PositiveInfinity)
		{
			if (cancellationToken != null && cancellationToken.HasBeenInvoked)
			{
				return null;
			}

			if (!animations.ContainsKey(label))
			{
				throw new ArgumentException(string.Format("There is no animation labeled \"{0}\" in the actual Ixtarex.Engine.UI.Animation.Animate instance.", label));
			}
			if (currentSequence != null)
			{
				currentSequence.Stop();
			}

			currentLabel = label;
			currentSequence = animations[label];
			// Infinity stands for "the end", so the sequence is placed at its Duration.
			if (float.IsPositiveInfinity(time))
			{
				time = currentSequence.Duration;
			}
			// Play sets the time, a single Update with null arguments applies the values at that
			// time, and Stop freezes the sequence there. If Update is left out, nothing is
			// applied.
			currentSequence.Play(time);
			currentSequence.Update(null, null);
			currentSequence.Stop();
			return currentSequence;
		}
		/// <summary>
		/// Stop the animation sequence. 
		/// </summary>
		public void Stop()
		{
			if (currentSequence != null)
			{
				currentSequence.Stop();
			}
		}
		/// <summary>
		/// Completely stops and destroy the current animation.
		/// </summary>
		/// <param name="complete">If set to <c>true</c> will trigger the method's callback.</param>
		public void Kill(bool complete = false)
		{
			// This is called by the cancellation event as well as directly. Running it a second
			// time only clears an empty map and unsubscribes again.
			if (animations == null)
			{
				return;
			}

			// Only the current sequence can fire its completion callback. All sequences are then
			// killed without callbacks.
			if (complete)
			{
				if (currentSequence != null)
				{
					currentSequence.Kill(true);
				}
			}

			foreach (KeyValuePair<object, TweenSequence> sequence in animations)
			{
				sequence.Value.Kill(false);
			}
			animations.Clear();
			currentSequence = null;
			currentLabel = null;

			// The token field is kept, so Play and GoToAndStop still return null while it stays
			// invoked.
			if (cancellationToken != null)
			{
				cancellationToken.CancellationEvent -= CancellationToken_CancellationEvent;
			}
		}

		/// <summary>
		/// Gets the <see cref="TweenSequence"/> associated with the specified label.
		/// </summary>
		/// <param name="label">Label.</param>
		public TweenSequence GetSequence(object label)
		{
			if(!animations.ContainsKey(label))
			{
				throw new ArgumentException(string.Format("There is no animation labeled \"{0}\" in the actual Ixtarex.Engine.UI.Animation.Animate instance.", label));
			}
			return animations[label];
		}

		private void CancellationToken_CancellationEvent(object sender, TweenCancellationEventArgs e)
		{
			Kill(e.Complete);
		}

		#region VSCrossPlateform IDictionnary implementation
		/// <summary>
		/// Goes through AddSequence, so an existing key is overwritten rather than throwing and the
		/// token is applied.
		/// </summary>
		public void Add(object key, TweenSequence value)
		{
			AddSequence(key, value);
		}

		public bool ContainsKey(object key)
		{
			return animations.ContainsKey(key);
		}

		/// <summary>
		/// Removing a sequence does not stop it, even if it is the current one.
		/// </summary>
		public bool Remove(object key)
		{
			return animations.Remove(key);
		}

		public bool TryGetValue(object key, out TweenSequence value)
		{
			return animations.TryGetValue(key, out value);
		}

		public ICollection<object> Keys
		{
			get
			{
				return animations.Keys;
			}
		}

		public ICollection<TweenSequence> Values
		{
			get
			{
				return animations.Values;
			}
		}

		public void Add(KeyValuePair<object, TweenSequence> item)
		{
			Add(item.Key, item.Value);
		}

		/// <summary>
		/// Clears the map only; unlike Kill, the sequences are not killed and currentSequence stays
		/// set.
		/// </summary>
		public void Clear()
		{
			animations.Clear();
		}

		public bool Contains(KeyValuePair<object, TweenSequence> item)
		{
			return ((ICollection<KeyValuePair<object, TweenSequence>>)animations).Contains(item);
		}

		public void CopyTo(KeyValuePair<object, TweenSequence>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<object, TweenSequence>>)animations).CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return animations.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return ((ICollection<KeyValuePair<object, TweenSequence>>)animations).IsReadOnly;
			}
		}

		public bool Remove(KeyValuePair<object, TweenSequence> item)
		{
			return ((ICollection<KeyValuePair<object, TweenSequence>>)animations).Remove(item);
		}

		public IEnumerator<KeyValuePair<object, TweenSequence>> GetEnumerator()
		{
			return animations.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return animations.GetEnumerator();
		}
		#endregion
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine.UI.Animation
{
	/// <summary>
	/// TweenSequence class for combining multiple tweens in a sequential order with delay.
	/// </summary>
	/// <seealso cref="System.Collections.Generic.IList{Ixtarex.Engine.UI.Animation.Tween}" />
	public class TweenSequence : IList<Tween>
	{
		private Ticker ticker = Ticker.Instance;

		private float duration;
		private float startTime;
		private float endTime;

		private bool loop;
		private bool firstUpdateApplied;
		private bool lastUpdateApplied;

		private TweenCancellationToken cancellationToken;

		private List<Tween> tweens;

		/// <summary>
		/// Total duration of the sequence.
		/// </summary>
		public float Duration
		{
			get { return duration; }
		}

		/// <summary>
		/// True if the sequence is looping. Else false.
		/// </summary>
		public bool Loop
		{
			get { return loop; }
			set { loop = value; }
		}

		/// <summary>
		/// Current playback position in the sequence, in seconds.
		/// </summary>
		public float CurrentTime
		{
			get
			{
				float time = ticker.GetElapsedTime() - startTime;

				if(time > duration)
				{
					time = duration;
				}

				return time;
			}
		}

		/// <summary>
		/// Cancelation token used for canceling the sequence.
		/// </summary>
		public TweenCancellationToken CancellationToken
		{
			get { return cancellationToken; }
			set
			{
				// The handler moves from the old token to the new one, so only one token can kill
				// the sequence.
				if(cancellationToken != null)
				{
					cancellationToken.CancellationEvent -= CancellationToken_CancellationEvent;
				}
				cancellationToken = value;
				if(cancellationToken != null)
				{
					cancellationToken.CancellationEvent += CancellationToken_CancellationEvent;
				}
			}
		}

		/// <summary>
		/// Delegate called when the sequence playback is started.
		/// </summary>
		public Action<object> OnStart { get; set; }

		/// <summary>
		/// Parameter sent to the <see cref="OnStart"/> delegate.
		/// </summary>
		public object OnStartParam { get; set; }

		/// <summary>
		/// Delegate called when the sequence playback is completed.
		/// </summary>
		public Action<object> OnComplete { get; set; }

		/// <summary>
		/// Parameter sent to the <see cref="OnComplete"/> delegate.
		/// </summary>
		public object OnCompleteParam { get; set; }

		/// <summary>
		/// Tween sequence constructor.
		/// </summary>
		/// <param name="tweens">Collection of tweens for the sequence.</param>
		/// <param name="cancellationToken">Cancellation token for the sequence.</param>
		public TweenSequence(IEnumerable<Tween> tweens = null, TweenCancellationToken cancellationToken = null)
		{
			// The token is attached even if it has already fired. In that case the tweens list
			// stays null and later list operations throw.
			CancellationToken = cancellationToken;

			if(cancellationToken == null || cancellationToken.HasBeenInvoked == false)
			{
				this.tweens = tweens != null ? tweens.ToList<Tween>() : new List<Tween>();
				InitializeTweens();
			}

			// Registration happens even for a sequence whose token had already fired.
			FlashEngine.Instance.OnObjectCreated(this);
		}

		/// <summary>
		/// Starts the sequence playback from <paramref name="time"/> position (in seconds).
		/// </summary>
		public void Play(float time = 0f)
		{
			if(cancellationToken != null && cancellationToken.HasBeenInvoked == true)
			{
				return;
			}

			StartInitialization(time);
			ticker.Tick -= Update;
			ticker.Tick += Update;
		}

		/// <summary>
		/// Static helper method. Creates a sequence of tweens on the <paramref name="targets"/> and adds starting delay between the sequence tweens.
		/// </summary>
		/// <param name="targets">Targets array for the sequence.</param>
		/// <param name="referenceTween">Reference tween that will be copied and applied on the targets.</param>
		/// <param name="delay">Delay between tweens in the sequence.</param>
		/// <param name="cancellationToken">Cancellation token for the sequence.</param>
		/// <returns>Returns a TweenSequence instance.</returns>
		public static TweenSequence Stagger(object[] targets, Tween referenceTween, float delay, TweenCancellationToken cancellationToken = null)
		{
			List<Tween> tweenList = new List<Tween>(targets.Length);
			for (int t = 0, c = targets.Length; t < c; t++)
			{
				float tweenDelay = delay;
				if (delay < 0)
				{
					// A negative delay reverses the order, so the last target starts first. For
					// example, with 3 targets and a delay of -0.5, the delays are 1.0, 0.5 and 0.
					tweenDelay = -delay * ((c - 1) - t);
				}
				else
				{
					tweenDelay = delay * t;
				}

				// Callbacks, Repeat and KeepAlive are not copied from the reference tween. The
				// tween is also not started, so the sequence drives it.
				Tween tween = new Tween(target: targets[t]) { Delay = tweenDelay,
															  Duration = referenceTween.Duration,
															  Ease = referenceTween.Ease,
															  FromValues = referenceTween.FromValues,
															  ToValues = referenceTween.ToValues,
															  Loop = referenceTween.Loop,
															  Yoyo = referenceTween.Yoyo,
															  LoopPoint = referenceTween.LoopPoint,
															  Reversed = referenceTween.Reversed };
				tweenList.Add(tween);
			}

			return new TweenSequence(tweenList, cancellationToken);
		}

		/// <summary>
		/// Adds a tween to the sequence.
		/// </summary>
		/// <param name="tween">Target tween to add.</param>
		public void Add(Tween tween)
		{
			if (tweens == null)
			{
				tweens = new List<Tween>();
			}
			tweens.Add(tween);

			InitializeTweens();
		}

		/// <summary>
		/// Adds a collection of tweens to the sequence.
		/// </summary>
		/// <param name="tweensToAdd">Collection of tweens to add.</param>
		public void Add(IEnumerable<Tween> tweensToAdd)
		{
			if (tweens == null)
			{
				tweens = new List<Tween>();
			}

			tweens.AddRange(tweensToAdd);

			InitializeTweens();
		}

		/// <summary>
		/// Removes a tween from the sequence.
		/// </summary>
		/// <param name="tween">The tween to remove.</param>
		public void Remove(Tween tween)
		{
			if (tweens == null)
			{
				return;
			}

			if (tweens.Contains(tween) == true)
			{
				tweens.Remove(tween);

				InitializeTweens();
			}
		}

		/// <summary>
		/// Removes a collection of tweens from the sequence.
		/// </summary>
		/// <param name="tweensToRemove">Collection of tweens to remove.</param>
		public void Remove(IEnumerable<Tween> tweensToRemove)
		{
			if (tweens == null)
			{
				return;
			}

			bool removed = false;

			foreach (Tween tween in tweensToRemove)
			{
				if (tweens.Contains(tween) == true)
				{
					removed = true;
					tweens.Remove(tween);
				}
			}

			if (removed == true)
			{
				InitializeTweens();
			}
		}

		/// <summary>
		/// Chains a tween after the existing ones in the sequence.
		/// </summary>
		/// <param name="tween">The tween to chain to the sequence.</param>
		public void Chain(Tween tween)
		{
			// Duration is the end of the latest tween, so the new tween starts when the sequence
			// currently finishes, plus its own delay.
			tween.Delay += this.Duration;

			this.Add(tween);
		}

        public void Chain(IEnumerable<Tween> tweens)
        {
	        float origDelayTotal = 0;
	        float origDelay = 0;

	        foreach (Tween tween in tweens)
	        {
		        origDelay = tween.Delay;
		        // Each tween starts after the previous ones in the list. For example, with a
		        // sequence duration of 2 and tweens (delay 0, length 1) and (delay 0.5, length 1),
		        // the new delays are 2 and 3.5.
		        tween.Delay += this.Duration + origDelayTotal;
		        origDelayTotal += origDelay + tween.Duration;
	        }
	        
	        // The same enumerable is iterated again here, so it must return the same tweens each
	        // time.
	        this.Add(tweens);
		}

		/// <summary>
		/// Upldates current tween sequence.
		/// </summary>
		public void Update(object sender = null, EventArgs e = null)
		{
			if (tweens == null)
			{
				return;
			}

			float time = ticker.GetElapsedTime() - startTime;
			// An empty sequence has a duration of 0, which makes ease infinite or NaN.
			float ease = time / duration;

			for (int t = 0, tc = tweens.Count; t < tc; t++)
			{
				Tween tween = tweens[t];
				// Tweens still inside their delay are not ticked. Their own negative time also
				// keeps them idle.
				if (time >= tween.Delay)
				{
					tween.Update();
				}
			}

			if (ease >= 0 && firstUpdateApplied == false)
            {
				firstUpdateApplied = true;
				OnStart?.Invoke(OnStartParam);
            }

			// Completion fires on the first tick past the end, and the loop or stop follows on the
			// next tick.
			if (ease >= 1)
			{
				if (lastUpdateApplied == false)
				{
					lastUpdateApplied = true;

					OnComplete?.Invoke(OnCompleteParam);
				}
				else
				{
					if (loop == true)
					{
						firstUpdateApplied = false;
						// The overshoot past the end is carried into the restart so looping keeps
						// its timing.
						this.StartInitialization(time - duration);
					}
					else
					{
						Stop();
					}
				}
			}
		}

		/// <summary>
		/// Stops the tween sequence.
		/// </summary>
		public void Stop()
		{
			ticker.Tick -= Update;
		}

		/// <summary>
		/// Kills the tween sequence.
		/// </summary>
		public void Kill(bool complete = false)
		{
			Stop();

			if (tweens != null)
			{
				foreach(Tween tween in tweens)
				{
					// Each tween is killed before the list is dropped. With complete true, each
					// tween jumps to its end values.
					tween.Kill(complete);
				}

				// The list is null after a Kill, so the IList members below throw until tweens are
				// added again.
				tweens = null;
			}

			if(complete == true)
			{
				OnComplete?.Invoke(OnCompleteParam);
			}

			OnStartParam = OnCompleteParam = null;
			OnStart = OnComplete = null;

			if(cancellationToken != null)
			{
				cancellationToken.CancellationEvent -= CancellationToken_CancellationEvent;
			}
		}

		#region OverloadOperators

		/// <summary>
		/// Overload for + operator with tween sequences. Example: sequence += tween;
		/// </summary>
		/// <param name="sequence">Sequence that will receive the tween.</param>
		/// <param name="tween">Tween to add to the sequence.</param>
		/// <returns>Returns the original sequence.</returns>
		public static TweenSequence operator +(TweenSequence sequence, Tween tween)
		{
			sequence.Add(tween);
			return sequence;
		}

		/// <summary>
		/// Overload for - operator with tween sequences. Example: sequence -= tween;
		/// </summary>
		/// <param name="sequence">Sequence that will lose the tween.</param>
		/// <param name="tween">Tween to remove from the sequence.</param>
		/// <returns>Returns the original sequence.</returns>
		public static TweenSequence operator -(TweenSequence sequence, Tween tween)
		{
			sequence.Remove(tween);
			return sequence;
		}

		/// <summary>
		/// Overload for + operator with tween sequences. Example: sequence += tweens;
		/// </summary>
		/// <param name="sequence">Sequence that will receive the tweens.</param>
		/// <param name="tweens">Collection of tweens to add to the sequence.</param>
		/// <returns>Returns the original sequence.</returns>
		public static TweenSequence operator +(TweenSequence sequence, IEnumerable<Tween> tweens)
		{
			sequence.Add(tweens);
			return sequence;
		}

		/// <summary>
		/// Overload for - operator with tween sequences. Example: sequence -= tweens;
		/// </summary>
		/// <param name="sequence">Sequence that will lose the tweens.</param>
		/// <param name="tweens">Collection of tweens to remove from the sequence.</param>
		/// <returns>Returns the original sequence.</returns>
		public static TweenSequence operator -(TweenSequence sequence, IEnumerable<Tween> tweens)
		{
			sequence.Remove(tweens);
			return sequence;
		}

		#endregion

		#region CopiedMethodsFromList
		public IEnumerator<Tween> GetEnumerator()
		{
			// These forward directly to the list and do not call InitializeTweens, so Duration and
			// the tween order go stale after a Remove through ICollection or setting an item by index.
			return tweens.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return tweens.GetEnumerator();
		}

		public int IndexOf(Tween item)
		{
			return tweens.IndexOf(item);
		}

		public void Insert(int index, Tween item)
		{
			tweens.Insert(index, item);
			InitializeTweens();
		}

		public void RemoveAt(int index)
		{
			tweens.RemoveAt(index);
			InitializeTweens();
		}

		public void Clear()
		{
			tweens.Clear();
			InitializeTweens();
		}

		public bool Contains(Tween item)
		{
			return tweens.Contains(item);
		}

		public void CopyTo(Tween[] array, int arrayIndex)
		{
			tweens.CopyTo(array, arrayIndex);
		}

		bool ICollection<Tween>.Remove(Tween item)
		{
			return tweens.Remove(item);
		}

		public int Count => tweens.Count;

		public bool IsReadOnly => false;

		public Tween this[int index] { get => tweens[index]; set => tweens[index] = value; }

		#endregion

		private void InitializeTweens()
		{
			duration = 0f;

			if (tweens == null || tweens.Count == 0)
			{
				return;
			}

			// Sorting by end time keeps the longest-running tween last, so its end time becomes
			// the sequence duration. List.Sort is not stable, so ties may swap.
			tweens.Sort(CompareTweenDuration);

			var lastTween = tweens[tweens.Count - 1];
			duration = lastTween.Delay + lastTween.Duration;

			for (int t = 0, c = tweens.Count; t < c; t++)
			{
				Tween tween = tweens[t];
				if (tween.cancellationToken == null)
				{
					// A tween's own token is kept. Only tweens without one share the sequence's
					// token.
					tween.cancellationToken = cancellationToken;
				}

                // The sequence controls the tweens' lifetime, so they must not kill themselves at
                // completion, or a looping sequence could not replay them.
                tween.keepAlive = true;
			}
		}

		private void StartInitialization(float time = 0f)
		{
			startTime = ticker.GetElapsedTime() - time;
			endTime = startTime + duration;

			if (time <= 0)
			{
				firstUpdateApplied = false;
			}

			if (time <= duration)
			{
				lastUpdateApplied = false;
			}

			foreach (var tween in tweens)
			{
				tween.ClearTargetValues();
				tween.firstUpdateApplied = tween.lastUpdateApplied = false;
				tween.immediateRender = true;
				// Each tween is seeked relative to the sequence position. For example, with a
				// delay of 1 and time 0, the tween waits 1 before it starts.
				tween.Seek(tween.Delay * -1 + time);

				// Tweens whose delay has already passed are drawn at once, so a seek into the
				// middle shows correct values immediately.
				if (ticker.GetElapsedTime() - startTime >= tween.Delay)
				{
					tween.Update();
				}
			}
		}

		private static int CompareTweenDuration(Tween tween1, Tween tween2)
		{
			float tween1Duration = tween1.Delay + tween1.Duration;
			float tween2Duration = tween2.Delay + tween2.Duration;

			if (tween1Duration > tween2Duration)
			{
				return 1;
			}
			else if (tween1Duration < tween2Duration)
			{
				return -1;
			}
			else
			{
				return 0;
			}
		}

		private void CancellationToken_CancellationEvent(object sender, TweenCancellationEventArgs e)
		{
			Kill(e.Complete);
		}
	}
}

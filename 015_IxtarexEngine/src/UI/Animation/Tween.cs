using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Runtime.CompilerServices;

using Ixtarex.Engine.UI.Animation.Interpolators;
using Ixtarex.Engine.UI.Animation.Plugin;
using Ixtarex.Util;


namespace Ixtarex.Engine.UI.Animation
{
	/// <summary>
	/// Tweening class. Works as an object wrapper around a range of values.
	/// </summary>
	public class Tween
	{
		#region EventHandlers

		/// <summary>
		/// Delegate type for detecting when the tween calculation is done.
		/// </summary>
		public delegate void CompleteDelegate(object sender);

		/// <summary>
		/// Delegate type that will be used when the tween completion can invoke a method.
		/// </summary>
		public delegate void DelayedDelegate(object param = null);

		/// <summary>
		/// Delegate type showcasing the method signature that time ease methods have to follow.
		/// </summary>
		public delegate double EaseDelegate(double t, double b, double c, double d);

		/// <summary>
		/// Event triggered when the tween calculation is done.
		/// </summary>
		public event CompleteDelegate Complete;

		#endregion

		private Ticker ticker = Ticker.Instance;
		private object target;
		private float duration;
		private float delay;
		private object fromValues;
		private object toValues;
		private bool loop;
		private bool yoyo;
		private float loopPoint;
		private int repeatCount;
		private int repeat = -1;
		internal bool immediateRender;
		private TweenProperties properties;
		private FieldOrPropertyInfo[] targetPropertyInfos;
		private object parameters;
		private Interpolator.InterpolateMethod[] interpolators;
		private EaseDelegate ease;

		private Action<object> onStart;
		private object onStartParam;

		private Action<object> onUpdate;
		private object onUpdateParam;

		private Action<object> onComplete;
		private object onCompleteParam;

		private float startTime = 0f;
		private float endTime = 0f;
		private float pausedTime = 0f;
		private bool isRunning = false;
		internal bool keepAlive = false;
		internal bool firstUpdateApplied = false;
		internal bool lastUpdateApplied = false;
		private bool paused = false;
		private bool reversed = false;
		private bool yoyoReversed = false;

		internal Dictionary<object, Dictionary<string, object>> from;
		internal Dictionary<object, Dictionary<string, object>> to;

		internal TweenCancellationToken cancellationToken;

		/// <summary>
		/// Tweening class constructor.
		/// </summary>
		public Tween(object target = null, float duration = 0, TweenProperties properties = null, object param = null, TweenCancellationToken cancellationToken = null)
		{
			// A token that has already fired leaves the tween blank: no target, values or ticker
			// subscription, and the engine is not notified.
			if (cancellationToken != null && cancellationToken.HasBeenInvoked == true)
			{
				return;
			}
			this.target = target;
			this.duration = duration;

			parameters = param;

			ease = DefaultEase;

			if (properties != null)
			{
				SetTweenProperties(properties);
			}

			this.cancellationToken = cancellationToken;

			if (cancellationToken != null)
			{
				cancellationToken.CancellationEvent += CancellationToken_CancellationEvent;
			}

			// Registration happens last, so only fully configured tweens are reported to the
			// engine.
			FlashEngine.Instance.OnObjectCreated(this);
		}

		/// <summary>
		/// A tween to the <paramref name="vars"/> values that starts after <paramref name="delay"/> ms, using <paramref name="ease"/>.
		/// </summary>
		public Tween(object target, float duration, object vars, float delay, EaseDelegate ease)
			: this(target, duration, new TweenProperties(vars, delay, ease))
		{
		}

		/// <summary>
		/// Tweens to <paramref name="properties"/> target values, using ease.
		/// </summary>
		/// <param name="target">The target to apply tween to.</param>
		/// <param name="duration">Tween duration (in miliseconds).</param>
		/// <param name="properties">TweenProperties instance with the target's properties in need of a tween.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween To(object target, float duration, TweenProperties properties, TweenCancellationToken cancellationToken = null)
		{		
			var tween = new Tween(target, duration, properties, null, cancellationToken);

			tween.Start();

			return tween;
		}

		/// <summary>
		/// Tweens to <paramref name="toValues"/> target values, using the ease of <paramref name="properties"/>.
		/// </summary>
		/// <param name="target">The target to apply tween to.</param>
		/// <param name="duration">Tween duration (in miliseconds).</param>
		/// <param name="properties">TweenProperties instance explaining how the tween should behave.</param>
		/// <param name="toValues">Tween to values property.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween To(object target, float duration, TweenProperties properties, object toValues, TweenCancellationToken cancellationToken = null)
		{
			var tween = new Tween(target, duration, properties, null, cancellationToken) { ToValues = toValues };

			tween.Start();

			return tween;	
		}

		/// <summary>
		/// Tweens to <paramref name="vars"/> target values, using default ease.
		/// </summary>
		/// <param name="target">The target to apply tween to.</param>
		/// <param name="duration">Tween duration (in miliseconds).</param>
		/// <param name="vars">TweenProperties instance, or anonymous class, with the target's properties in need of a tween and its final values.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween To(object target, float duration, object vars, TweenCancellationToken cancellationToken = null)
		{
			return Tween.To(target, duration, new TweenProperties(vars), cancellationToken);
		}

		/// <summary>
		/// Tweens to <paramref name="vars"/> target values, using default ease.
		/// </summary>
		/// <param name="target">The target to apply tween to.</param>
		/// <param name="duration">Tween duration (in miliseconds).</param>
		/// <param name="vars">TweenProperties instance, or anonymous class, with the target's properties in need of a tween and its final values.</param>
		/// <param name="delay">Delay (in miliseconds) for the tween start.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween To(object target, float duration, object vars, float delay, TweenCancellationToken cancellationToken = null)
		{
			return Tween.To(target, duration, new TweenProperties(vars, delay), cancellationToken);
		}

		/// <summary>
		/// Tweens to <paramref name="vars"/> target values, using <paramref name="ease"/> as calculation function.
		/// </summary>
		/// <param name="target">The target to apply tween to.</param>
		/// <param name="duration">Tween duration (in miliseconds).</param>
		/// <param name="vars">TweenProperties instance, or anonymous class, with the target's properties in need of a tween and its final values.</param>
		/// <param name="delay">Delay (in miliseconds) for the tween start.</param>
		/// <param name="ease">Tween calculation function to use.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween To(object target, float duration, object vars, float delay, EaseDelegate ease, TweenCancellationToken cancellationToken = null)
		{
			return Tween.To(target, duration, new TweenProperties(vars, delay, ease), cancellationToken);
		}

		/// <summary>
		/// Tweens from the values of <paramref name="properties"/> to the target's current values.
		/// </summary>
		/// <param name="target">The target to apply tween to.</param>
		/// <param name="duration">Tween duration (in miliseconds).</param>
		/// <param name="properties">TweenProperties instance explaining how the tween should behave.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween From(object target, float duration, TweenProperties properties, TweenCancellationToken cancellationToken = null)
		{
			var tween = new Tween(target, duration, properties, null, cancellationToken);

			// With no explicit start values, the given values become the start and the target's
			// current values become the end, because a null ToValues makes SetFromTo read them
			// from the target.
			if (properties.FromValues == null)
			{
				tween.FromValues = properties.ToValues;
				tween.ToValues = null;
			}

			tween.Start();

			return tween;
		}

		/// <summary>
		/// Tweens from <paramref name="fromValues"/> (as initial values), using the ease of <paramref name="properties"/>.
		/// </summary>
		/// <param name="target">The target to apply tween to.</param>
		/// <param name="duration">Tween duration (in milliseconds).</param>
		/// <param name="properties">TweenProperties instance explaining how the tween should behave.</param>
		/// <param name="fromValues">Tween from values property.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween From(object target, float duration, TweenProperties properties, object fromValues, TweenCancellationToken cancellationToken = null)
		{
			var tween = new Tween(target, duration, properties, null, cancellationToken) { FromValues = fromValues };

			tween.Start();

			return tween;
		}

		/// <summary>
		/// Tweens <paramref name="fromValues"/> to <paramref name="toValues"/>, using the ease of <paramref name="properties"/>.
		/// </summary>
		/// <param name="target">The target to apply tween to.</param>
		/// <param name="duration">Tween duration (in milliseconds).</param>
		/// <param name="properties">TweenProperties instance explaining how the tween should behave.</param>
		/// <param name="fromValues">Tween from values property.</param>
		/// <param name="toValues">Tween to values property.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween FromTo(object target, float duration, TweenProperties properties, object fromValues, object toValues, TweenCancellationToken cancellationToken = null)
		{
			var tween = new Tween(target, duration, properties, null, cancellationToken) { FromValues = fromValues, ToValues = toValues };

			tween.Start();

			return tween;
		}

		/// <summary>
		/// Executes <paramref name="delayed"/> method after a specified amount of miliseconds has passed.
		/// </summary>
		/// <param name="delay">Miliseconds to wait before executing the method.</param>
		/// <param name="delayed">Method to execute after the delay has passed.</param>
		/// <param name="param">Method parameters.</param>
		/// <param name="cancellationToken">Cancelation token used for canceling the tween.</param>
		/// <returns>Returns the created Tween.</returns>
		public static Tween DelayedCall(float delay, DelayedDelegate delayed, object param = null, TweenCancellationToken cancellationToken = null)
		{
			// The delegate itself is the target, and an empty object serves as the value set, so
			// SetFromTo finds no fields and only the delay and completion matter.
			Tween tween = new Tween(delayed, 0, new TweenProperties(new object(), delay), param, cancellationToken);

			tween.Start();

			return tween;
		}

		/// <summary>
		/// Quadratic ease-out method. Used as default.
		/// </summary>
		/// <param name="t">Elapsed time (in seconds).</param>
		/// <param name="b">Start value.</param>
		/// <param name="c">Values range (final-initial)</param>
		/// <param name="d">Duration (in seconds).</param>
		public static double DefaultEase(double t, double b, double c, double d)
		{
			// With b = 0 and c = 1 this is -s(s - 2). For example, s = 0.5 gives 0.75 and s = 1
			// gives 1. The b and c arguments are ignored, so callers must pass 0 and 1, as
			// InterpolateValues does.
			double u = -1;
			var s = t / d;
			t = s;
			return u * s * (t - 2);
		}

		/// <summary>
		/// PLays the tween. Can be started in a play position.
		/// </summary>
		/// <param name="time">Starting position (in seconds).</param>
		public void Play(float time = 0)
		{
			if (cancellationToken != null && cancellationToken.HasBeenInvoked == true)
			{
				return;
			}

			// Play resets the pause state, the yoyo direction and the repeat counter, so any
			// replay starts a fresh cycle. Resume restores yoyoReversed, the repeat counter and
			// the cached start and end values afterwards.
			paused = false;
			yoyoReversed = false;
			repeatCount = 0;

			// A negative time places startTime in the future. The tween then waits that long
			// before its ratio reaches 0.
			Seek(time);

			// Cached start and end values are dropped only for sides with no explicit values, so
			// those sides are re-read from the target on the next tick.
			ClearTargetValues();

			// Unsubscribing first keeps a repeated Play from attaching the handler twice.
			ticker.Tick -= OnTick;
			ticker.Tick += OnTick;

			isRunning = true;

			if (immediateRender == true)
			{
				OnTick();
			}
		}

		/// <summary>
		/// Starts the tween. Used after To/From/FromTo methods.
		/// </summary>
		public void Start()
		{
			immediateRender = true;
			// The delay is applied as a negative seek. immediateRender makes the first tick draw
			// the start values even while the tween is still inside its delay.
			Play(delay * -1);
		}

		/// <summary>
		/// Stops the tween and resets the playback position.
		/// </summary>
		public void Stop()
		{
			pausedTime = 0;
			ticker.Tick -= OnTick;
			isRunning = false;
		}

		/// <summary>
		/// Pauses the tween and stores the current playback position.
		/// </summary>
		public void Pause()
		{
			if (isRunning == false)
			{
				return;
			}

			// The offset is taken before unsubscribing, so Resume can seek back to the same point.
			pausedTime = ticker.GetElapsedTime() - startTime;
			ticker.Tick -= OnTick;
			isRunning = false;
			paused = true;
		}

		/// <summary>
		/// Resumes the tween from its last paused position.
		/// </summary>
		public void Resume()
		{
			if (paused == true)
			{
				var isYoyoReversed = yoyoReversed;
				var currentRepeatCount = repeatCount;
				var fromTargetValues = (target != null && from != null && from.ContainsKey(target) == true) ? from[target] : null;
				var toTargetValues = (target != null && to != null && to.ContainsKey(target) == true) ? to[target] : null;
				Play(pausedTime);
				yoyoReversed = isYoyoReversed;
				repeatCount = currentRepeatCount;
				if (fromTargetValues != null && from != null)
				{
					from[target] = fromTargetValues;
				}
				if (toTargetValues != null && to != null)
				{
					to[target] = toTargetValues;
				}
			}
		}

		/// <summary>
		/// Toggles tween reversed property.
		/// </summary>
		public void Reverse()
		{
			reversed = !reversed;
		}

		/// <summary>
		/// Updates the tween. This can be used externally to force a tween refresh call.
		/// </summary>
		public void Update()
		{
			OnTick();
		}

		/// <summary>
		/// Returns true if the tween is currently running.
		/// </summary>
		public bool IsRunning()
		{
			return isRunning;
		}

		/// <summary>
		/// Stops the tween and cleans all fields.
		/// </summary>
		/// <param name="complete">If false, the tween just stops and doesn't set complete or execute the delayed methods.</param>
		public void Kill(bool complete = false)
		{
			ticker.Tick -= OnTick;

			if (IsRunning() == true)
			{
				isRunning = false;

				if (complete == true && target != null)
				{
					// Only missing cache entries are rebuilt here, so existing start and end
					// values are kept and the target jumps straight to its end state.
					SetFromTo(setFrom: false, setTo: false);
					InterpolateValues(1.0f);

					// An exact type match is required; delegates of any other type are never
					// invoked here.
					if (target.GetType() == typeof(DelayedDelegate))
					{
						(target as DelayedDelegate).DynamicInvoke(parameters);
					}
				}
			}

			targetPropertyInfos = null;
			interpolators = null;
			// Everything is nulled so the tween holds no references to the target or the
			// callbacks. Later ticks then see a null target and stop.
			target = fromValues = toValues = onStartParam = onUpdateParam = onCompleteParam = null;
			from = to = null;

			onStart = onUpdate = onComplete = null;

			if (cancellationToken != null)
			{
				cancellationToken.CancellationEvent -= CancellationToken_CancellationEvent;
			}
		}

		/// <summary>
		/// Target to which the tween is applied.
		/// </summary>
		public object Target
		{
			get { return target; }
			set
			{
				if (cancellationToken != null && cancellationToken.HasBeenInvoked == true)
				{
					return;
				}
				target = value;
			}
		}

		/// <summary>
		/// Delay to start of the tween (in miliseconds).
		/// </summary>
		public float Delay
		{
			get { return delay; }
			set
			{
				delay = value;
			}
		}

		/// <summary>
		/// Duration of the tween (in miliseconds).
		/// </summary>
		public float Duration
		{
			get { return duration; }
			set
			{
				duration = value;
			}
		}

		/// <summary>
		/// Initial values of the tween.
		/// </summary>
		public object FromValues
		{
			get { return fromValues; }
			set
			{
				if (cancellationToken != null && cancellationToken.HasBeenInvoked == true)
				{
					return;
				}

				fromValues = value;

				// The cached start values for this target are dropped so the next SetFromTo
				// rebuilds them from the new value.
				if (from != null && from.ContainsKey(target) == true)
				{
					from.Remove(target);
				}
			}
		}

		/// <summary>
		/// Values to which the tween will advance.
		/// </summary>
		public object ToValues
		{
			get { return toValues; }
			set
			{
				if (cancellationToken != null && cancellationToken.HasBeenInvoked == true)
				{
					return;
				}

				toValues = value;

				if (to != null && to.ContainsKey(target) == true)
				{
					to.Remove(target);
				}
			}
		}

		/// <summary>
		/// Ease function which handles the values interpolation.
		/// </summary>
		public EaseDelegate Ease
		{
			get { return ease; }
			set
			{
				ease = value;
			}
		}

		/// <summary>
		/// Flag for indicating if the tween should loop.
		/// </summary>
		public bool Loop
		{
			get { return loop; }
			set
			{
				loop = value;
			}
		}

		/// <summary>
		/// Flag for indicating if the tween should revert the animation.
		/// </summary>
		public bool Yoyo
		{
			get { return yoyo; }
			set
			{
				yoyo = value;

				if (yoyo == false)
				{
					yoyoReversed = false;
				}
			}
		}

		/// <summary>
		/// Starting point for tween loop.
		/// </summary>
		public float LoopPoint
		{
			get { return loopPoint; }
			set
			{
				loopPoint = value;
			}
		}

		/// <summary>
		/// Flag indicating if the tween is paused.
		/// </summary>
		public bool Paused
		{
			get { return paused; }
			set
			{
				paused = value;
			}
		}

		/// <summary>
		/// Repeat count for the tween.
		/// </summary>
		public int Repeat
		{
			get { return repeat; }
			set
			{
				repeat = value;
			}
		}

		/// <summary>
		/// Flag for indicating if the tween is in reversal play.
		/// </summary>
		public bool Reversed
		{
			get { return reversed; }
			set
			{
				reversed = value;
			}
		}

		/// <summary>
		/// Tween progress ratio (0 - 1).
		/// </summary>
		public float ProgressRatio
		{
			get
			{
				// Both elapsed time and the window are measured in ticker time, so the ratio falls
				// below 0 during a delay and rises above 1 after the end.
				return (ticker.GetElapsedTime() - startTime) / (this.endTime - this.startTime);
			}
			set
			{
				this.Seek(value * (this.endTime - this.startTime));
			}
		}

		/// <summary>
		/// Delegate executed when the tween is started.
		/// </summary>
		public Action<object> OnStart
		{
			get { return onStart; }
			set
			{
				onStart = value;
			}
		}

		/// <summary>
		/// Parameter passed to the OnStart delegate method.
		/// </summary>
		public object OnStartParam
		{
			get { return onStartParam; }
			set
			{
				onStartParam = value;
			}
		}

		/// <summary>
		/// Delegate executed when the tween is updated.
		/// </summary>
		public Action<object> OnUpdate
		{
			get { return onUpdate; }
			set
			{
				onUpdate = value;
			}
		}

		/// <summary>
		/// Parameter passed to the OnUpdate delegate method.
		/// </summary>
		public object OnUpdateParam
		{
			get { return onUpdateParam; }
			set
			{
				onUpdateParam = value;
			}
		}

		/// <summary>
		/// Delegate executed when the tween is completed.
		/// </summary>
		public Action<object> OnComplete
		{
			get { return onComplete; }
			set
			{
				onComplete = value;
			}
		}

		/// <summary>
		/// Parameter passed to the OnComplete delegate method.
		/// </summary>
		public object OnCompleteParam
		{
			get { return onCompleteParam; }
			set
			{
				onCompleteParam = value;
			}
		}

		/// <summary>
		/// If true, the tween will never kill itself internaly.
		/// </summary>
		public bool KeepAlive
		{
			get { return keepAlive; }
			set { keepAlive = value; }
		}

		private void SetTweenProperties(TweenProperties tweenProperties)
		{
			properties = tweenProperties;

			if (properties.Ease != null)
			{
				ease = properties.Ease;
			}

			// These go through the property setters, which also clear any cached per-target
			// values.
			FromValues = properties.FromValues;
			ToValues = properties.ToValues;
			yoyo = properties.Yoyo;
			loop = properties.Loop;
			loopPoint = properties.LoopPoint;
			repeat = properties.Repeat;
			delay = properties.Delay;
			onStart = properties.OnStart;
			onStartParam = properties.OnStartParam;
			onUpdate = properties.OnUpdate;
			onUpdateParam = properties.OnUpdateParam;
			onComplete = properties.OnComplete;
			onCompleteParam = properties.OnCompleteParam;
		}

		internal void ClearTargetValues()
		{
			// A side with explicit values keeps its cache; only sides read from the target are
			// refreshed.
			if (fromValues == null && from != null && from.ContainsKey(target) == true)
			{
				from.Remove(target);
			}

			if (toValues == null && to != null && to.ContainsKey(target) == true)
			{
				to.Remove(target);
			}
		}

		internal void SetFromTo(bool setFrom = true, bool setTo = true)
		{
			if (target == null)
			{
				return;
			}

			// If no entry exists for this target, it is forced to rebuild regardless of what the
			// caller asked for.
			if (from == null || from.ContainsKey(target) == false)
			{
				setFrom = true;
			}

			if (to == null || to.ContainsKey(target) == false)
			{
				setTo = true;
			}

			if (from == null)
			{
				from = new Dictionary<object, Dictionary<string, object>>();
			}

			if (to == null)
			{
				to = new Dictionary<object, Dictionary<string, object>>();
			}

			// The fields of the value object, or of fromValues when there are no to-values, decide
			// which target members are tweened. If both are null, this line throws.
			FieldOrPropertyInfo[] fieldOrProperties = MoreReflection.GetFieldsOrProperties((toValues ?? fromValues).GetType(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).ToArray();
			FieldOrPropertyInfo field;
			FieldOrPropertyInfo toField;

			if (setFrom == true)
			{
				Dictionary<string, object> fromFields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				from[target] = fromFields;
			}

			if (setTo == true)
			{
				Dictionary<string, object> toFields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				to[target] = toFields;
			}

			targetPropertyInfos = new FieldOrPropertyInfo[fieldOrProperties.Length];
			interpolators = new Interpolator.InterpolateMethod[fieldOrProperties.Length];

			for (int i = 0, l = fieldOrProperties.Length; i < l; i++)
			{
				field = fieldOrProperties[i];

				if (TweenPlugin.IsPluginProperty(field.Name))
				{
					var plugin = TweenPlugin.GetPlugin(field.Name);
					toField = field;

					// Plugin properties compute their own start and end values and do their own
					// interpolation, so they store no interpolator.
					plugin.SetFromTo(target,
									 this,
									 FromValues?.Get(field.Name),
									 ToValues?.Get(field.Name),
									 out var tempFromValue,
									 out var tempToValue);

					if (setFrom == true || from[target].ContainsKey(field.Name) == false)
					{
						from[target][field.Name] = tempFromValue;
					}

					if (setTo == true || to[target].ContainsKey(field.Name) == false)
					{
						to[target][field.Name] = tempToValue;
					}

					interpolators[i] = null;
				}
				else
				{
					toField = MoreReflection.GetFieldOrProperty(target.GetType(), field.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
						?? MoreReflection.GetFieldsOrProperties(target.GetType(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).FirstOrDefault(p => string.Equals(p.Name, field.Name, StringComparison.OrdinalIgnoreCase));

					if (setFrom == true || from[target].ContainsKey(field.Name) == false)
					{
						if (fromValues != null)
						{
							// Values are converted to the runtime type of the target's current
							// value, so an int property given a double is stored as an int. A null
							// current value throws here.
							from[target][field.Name] = Convert.ChangeType(field.GetValue(fromValues), toField.GetValue(target).GetType());
						}
						else
						{
							from[target][field.Name] = toField.GetValue(target);
						}
					}

					if (setTo == true || to[target].ContainsKey(field.Name) == false)
					{
						if (toValues != null)
						{
							to[target][field.Name] = Convert.ChangeType(field.GetValue(toValues), toField.GetValue(target).GetType());
						}
						else
						{
							to[target][field.Name] = toField.GetValue(target);
						}
					}

					interpolators[i] = Interpolator.GetInterpolateMethod(toField.FieldOrPropertyType);
				}

				this.targetPropertyInfos[i] = toField;
			}
		}

		private void OnTick(object sender = null, EventArgs e = null)
		{
			if (target == null)
			{
				if (IsRunning() == true)
				{
					Stop();
				}

				if (keepAlive == false)
				{
					Kill();
				}

				return;
            }

			var durationValue = duration;

			// A zero duration is treated as 1 so the division cannot yield NaN or infinity. With a
			// duration of 0, a tick 0.5 after start gives a ratio of 0.5.
			if (duration == 0)
			{
				durationValue = 1;
			}

			var elapsedTime = ticker.GetElapsedTime();

			var time = (elapsedTime - startTime);

			double ease = time / durationValue;

			double timeRatio = ease;

			// A negative ratio means the tween is still in its delay. The tick is skipped unless
			// an immediate render is pending, in which case the start values are drawn once.
			if (timeRatio < 0)
			{
				if (immediateRender == true)
				{
					immediateRender = false;
					timeRatio = 0;
				}
				else
				{
					return;
				}
			}
			else if (immediateRender == true)
			{
				immediateRender = false;
			}

			if (timeRatio > 1)
			{
				timeRatio = 1;
			}

			if (from == null || from.ContainsKey(target) == false || to == null || to.ContainsKey(target) == false)
			{
				SetFromTo(false, false);
			}

			// The yoyo flip and the user reversal stack, so both together cancel out and play
			// forward.
			if (yoyoReversed == true)
			{
				timeRatio = 1 - timeRatio;
			}

			if (reversed == true)
			{
				timeRatio = 1 - timeRatio;
			}

			// While playing backwards with a loop point, the cycle ends early, at loopPoint before
			// the end. For example, with duration 10 and loopPoint 2, it ends once the ratio
			// reaches 0.8.
			if (yoyoReversed == true && loopPoint != 0 && ease >= 1.0f - loopPoint / durationValue)
			{
				ease = 1;
			}

			// The wrap happens one tick after completion, so the final frame and the Complete
			// callbacks always run first.
			if (ease >= 1.0f && lastUpdateApplied == true)
			{
				if (yoyo == true || loop == true)
				{
					repeatCount += 1;
				}

				if (yoyo == true)
				{
					yoyoReversed = !yoyoReversed;

					if (yoyoReversed == true)
					{
						// Carrying the overshoot past endTime into the next cycle keeps the timing
						// from drifting.
						Seek(elapsedTime - endTime);
					}
					else
					{
						float loopStartOffset = elapsedTime - (endTime - loopPoint);
						Seek(loopPoint + loopStartOffset);
					}
				}
				else if (loop == true)
				{
					immediateRender = true;
					Seek(elapsedTime - endTime + loopPoint);
				}
				else if (keepAlive == false)
				{
					Kill(complete: true);
				}
			}
			else
			{
				InterpolateValues(timeRatio);

				if (firstUpdateApplied == true && lastUpdateApplied == false)
				{
					onUpdate?.Invoke(onUpdateParam);
				}

				if (ease >= 0 && firstUpdateApplied == false)
				{
					firstUpdateApplied = true;
					onStart?.Invoke(onStartParam);
				}

				if (ease >= 1 && lastUpdateApplied == false)
				{
					lastUpdateApplied = true;
					Complete?.Invoke(this);
					onComplete?.Invoke(onCompleteParam);

					// The tween kills itself when it does not repeat, or when the Repeat limit is
					// reached. A Repeat of -1 means unlimited.
					if ((yoyo == true || loop == true) == false || (repeat != -1 && repeatCount >= repeat))
					{
						if (keepAlive == false)
						{
							// Only a delayed call is killed as complete, so its delegate runs once
							// the delay has elapsed.
							Kill(complete: target?.GetType() == typeof(DelayedDelegate));
						}
					}
				}
			}
		}

		internal void Seek(float time)
		{
			var elapsedTime = ticker.GetElapsedTime();

			// startTime is placed so that "now" corresponds to the given position. endTime follows
			// from the current duration.
			startTime = elapsedTime - time;
			endTime = startTime + duration;

			if (time <= 0)
			{
				firstUpdateApplied = false;
			}

			if (time <= duration)
			{
				lastUpdateApplied = false;
			}
		}

		private void CancellationToken_CancellationEvent(object sender, TweenCancellationEventArgs e)
		{
			Kill(e.Complete);
		}

		private void InterpolateValues(double timeRatio)
		{
			// The ease is sampled on a unit range, and the interpolators and plugins scale the
			// result to each property's own range.
			var currentTimeValue = ease(timeRatio, 0, 1, 1);

			// After a Kill, the property list is null and nothing is written.
			for (int i = 0, l = targetPropertyInfos?.Length ?? 0; i < l; i++)
			{
				var toField = targetPropertyInfos[i];
				var propertyName = toField.Name;

				var interpolationMethod = interpolators[i];

				var fromValue = from[target][propertyName];
				var toValue = to[target][propertyName];

				if (TweenPlugin.IsPluginProperty(toField.Name))
				{
					var plugin = TweenPlugin.GetPlugin(propertyName);
					plugin.SetValue(target, this, fromValue, toValue, currentTimeValue, timeRatio);
				}
				else
				{
					var result = interpolationMethod?.Invoke(fromValue, toValue, currentTimeValue);
					toField.SetValue(target, result);
				}
			}
		}
	}
}

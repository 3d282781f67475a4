using System;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Animation
{
	/// <summary>
	/// Properites class showcasing all available configurable values for Tweens.
	/// </summary>
	public class TweenProperties
	{
		private object toValues;
		private object fromValues;
		private float delay;
		private bool loop;
		private bool yoyo;
		private float loopPoint;
		/// <summary>
		/// A value of -1 means repeat without limit, matching the Repeat check in Tween.OnTick.
		/// </summary>
		private int repeat = -1;
		private Tween.EaseDelegate ease;

		private Action<object> onStart;
		private object onStartParam;
		private Action<object> onUpdate;
		private object onUpdateParam;
		private Action<object> onComplete;
		private object onCompleteParam;

		/// <summary>
		/// Tween properties constructor.
		/// </summary>
		/// <param name="toValues">The target properties and their final values.</param>
		public TweenProperties(object toValues = null)
		{
			// Only the end values are set here. A null start means the target's current values are
			// used.
			this.toValues = toValues;
		}

		/// <summary>
		/// Tween properties constructor.
		/// </summary>
		/// <param name="toValues"><see cref="TweenProperties.toValues"/></param>
		/// <param name="delay"><see cref="TweenProperties.delay"/></param>
		public TweenProperties(object toValues, float delay) : this(toValues)
		{
			// The delay uses the same time units as the ticker's elapsed time.
			this.delay = delay;
		}

		/// <summary>
		/// Tween properties constructor.
		/// </summary>
		/// <param name="toValues"><see cref="TweenProperties.toValues"/></param>
		/// <param name="delay"><see cref="TweenProperties.delay"/></param>
		/// <param name="ease"><see cref="TweenProperties.ease"/></param>
		public TweenProperties(object toValues, float delay, Tween.EaseDelegate ease) : this(toValues, delay)
		{
			// A null ease leaves the tween's default quadratic ease-out in place.
			this.ease = ease;
		}

		/// <summary>
		/// Tween properties constructor, without delay.
		/// </summary>
		public TweenProperties(object toValues, Tween.EaseDelegate easeMethod) : this(toValues, 0f, easeMethod)
		{
		}

		/// <summary>
		/// Tween delay upon tween starting.
		/// </summary>
		public float Delay
		{
			get { return delay; }
			set { delay = value; }
		}

		/// <summary>
		/// Starting target values for the Tween.
		/// </summary>
		public object FromValues
		{
			get { return fromValues; }
			set { fromValues = value; }
		}

		/// <summary>
		/// Final transition values for the Tween.
		/// </summary>
		public object ToValues
		{
			get { return toValues; }
			set { toValues = value; }
		}

		/// <summary>
		/// <see cref="Tween.Ease" />
		/// </summary>
		public Tween.EaseDelegate Ease
		{
			get { return ease; }
			set { ease = value; }
		}

		/// <summary>
		/// <see cref="Tween.Loop" />
		/// </summary>
		public bool Loop
		{
			get { return loop; }
			set { loop = value; }
		}

		/// <summary>
		/// <see cref="Tween.Yoyo" />
		/// </summary>
		public bool Yoyo
		{
			get { return yoyo; }
			set { yoyo = value; }
		}

		/// <summary>
		/// <see cref="Tween.LoopPoint" />
		/// </summary>
		public float LoopPoint
		{
			get { return loopPoint; }
			set { loopPoint = value; }
		}

		/// <summary>
		/// <see cref="Tween.Repeat" />
		/// </summary>
		public int Repeat
		{
			get { return repeat; }
			set { repeat = value; }
		}

		/// <summary>
		/// <see cref="Tween.OnStart" />
		/// </summary>
		public Action<object> OnStart
		{
			get { return onStart; }
			set { onStart = value; }
		}

		/// <summary>
		/// <see cref="Tween.OnStartParam" />
		/// </summary>
		public object OnStartParam
		{
			get { return onStartParam; }
			set { onStartParam = value; }
		}

		/// <summary>
		/// <see cref="Tween.OnUpdate" />
		/// </summary>
		public Action<object> OnUpdate
		{
			get { return onUpdate; }
			set { onUpdate = value; }
		}

		/// <summary>
		/// <see cref="Tween.OnUpdateParam" />
		/// </summary>
		public object OnUpdateParam
		{
			get { return onUpdateParam; }
			set { onUpdateParam = value; }
		}

		/// <summary>
		/// <see cref="Tween.OnComplete" />
		/// </summary>
		public Action<object> OnComplete
		{
			get { return onComplete; }
			set { onComplete = value; }
		}

		/// <summary>
		/// <see cref="Tween.OnCompleteParam" />
		/// </summary>
		public object OnCompleteParam
		{
			get { return onCompleteParam; }
			set { onCompleteParam = value; }
		}
	}
}

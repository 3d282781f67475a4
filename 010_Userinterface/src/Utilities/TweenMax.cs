/*
 * Runs property tweens on display objects from a shared ticker: To and From read a vars object by
 * reflection, record each start value and distance, apply the first values at once and register
 * the tween. While any tween is registered, UpdateAll runs on every ticker tick, flushes the
 * removal queue and calls Update on each tween. Update turns elapsed milliseconds or frames into
 * an eased ratio and writes interpolated values back to the target. Brightness, saturation and
 * contrast are merged into one ColorMatrixFilter, tint goes into a ColorTransform, and Bezier or
 * Physics2D paths overwrite X and Y after ordinary properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Math = System.Math;

namespace UserInterface.Utilities
{
	public class TweenMax : ITween
	{
		/// <summary>
		/// Equals int.MinValue; untagged tweens carry it, so KillAllByTag with no argument kills
		/// exactly those.
		/// </summary>
		public const int NO_TAG = -2147483648;

		internal static Ticker ticker = Ticker.Instance;
		/// <summary>
		/// Every live tween, shared by all instances and walked by UpdateAll each tick.
		/// </summary>
		private static List<ITween> tweens = new List<ITween>();
		/// <summary>
		/// Tweens queued for removal; they leave tweens only at the start of the next UpdateAll, so
		/// nothing shrinks the list while it is being iterated.
		/// </summary>
		private static List<ITween> targetsRemoved = new List<ITween>();
		/// <summary>
		/// True while UpdateAll is subscribed to ticker.Tick; keeps Add from subscribing twice.
		/// </summary>
		private static bool isRunning = false;

		public bool IsComplete;

		/// <summary>
		/// Milliseconds in time mode, frames when UseFrame is set; compared with CurrentTime in
		/// Update.
		/// </summary>
		public float Duration { get; set; } = 0;
		public float CurrentTime { get; private set; } = 0;
		public float Ratio { get; private set; } = 0;
		/// <summary>
		/// Remaining repeats: a positive count is decremented per cycle, a negative one never
		/// reaches 0 so the tween repeats until killed, and 0 lets it complete.
		/// </summary>
		public int Repeat { get; private set; } = 0;
		public int FrameCount { get; private set; } = 0;

		private int tagNum = NO_TAG;
		/// <summary>
		/// Number of finished cycles; odd values reverse Ratio when yoyo is on.
		/// </summary>
		private int repeatCount = 0;
		private long delay = 0;
		private bool isBackward = false;
		private bool useFrame = false;
		private bool useYoyo = false;
		private bool useColorMatrix = false;
		private bool useBezier = false;
		private bool usePhysics2d = false;

		private Ixtarex.Engine.UI.Animation.Tween.EaseDelegate ease;
		private float brightness = 0;
		private float contrast = 0;
		private float saturation = 0;
		
		/// <summary>
		/// Clock value (elapsed time or frame count) at which the current cycle began;
		/// startAndDelayTime adds the delay, and CurrentTime is measured from that point.
		/// </summary>
		private long startTime;
		private long startAndDelayTime;
		
		private float[] bezierProp;
		/// <summary>
		/// Indexed [axis, 0, point]: axis 0 is X and 1 is Y; points 0, 1 and 2 are start, control
		/// and end.
		/// </summary>
		private float[,,] beziers;
		
		/// <summary>
		/// Packed 0xRRGGBB colour from the Tint key; ChangeTintFactor splits it into the scaled
		/// channel values below.
		/// </summary>
		private int tintColor;
		private float tintR;
		private float tintG;
		private float tintB;

		/// <summary>
		/// 1 means no friction and selects the closed-form path in ChangePhysicsFactor.
		/// </summary>
		private float physicsFriction = 1;
		private float physicsTimeScale = 1;
		private Physics2DProp physicsX;
		private Physics2DProp physicsY;
		/// <summary>
		/// Count of friction steps already applied; ChangePhysicsFactor moves it forward or back to
		/// match the current time.
		/// </summary>
		private int step = 0;
		private int stepsPerTimeUnit = 0;

		/// <summary>
		/// Gate OnStart and OnUpdate; set in the in-progress branch of Update and reset by Start.
		/// </summary>
		private bool isStartFrame;
		private bool isUpdateFrame;

		public TweenDelegate OnStart = null;
		public object OnStartParam = null;

		public TweenDelegate OnUpdate = null;
		public object OnUpdateParam = null;

		public TweenDelegate OnComplete = null;
		public object OnCompleteParam = null;

		public TweenDelegate OnRepeat = null;
		public object OnRepeatParam = null;

		DisplayObject target;
		public DisplayObject Target { get => target; set => target = value; }
		/// <summary>
		/// One entry per tweened value, holding its start value and the signed distance to travel.
		/// </summary>
		private List<TweenPropertyInfo> list_tpi = new List<TweenPropertyInfo>();

		#region Strings

		/// <summary>
		/// Names of vars properties handled specially; any other name is looked up as a property of
		/// the target.
		/// </summary>
		const string str_useFrame = "UseFrame";
		const string str_delay = "Delay";

		const string str_onComplete = "OnComplete";
		const string str_onCompleteParam = "OnCompleteParam";

		const string str_onStart = "OnStart";
		const string str_onStartParam = "OnStartParam";

		const string str_onUpdate = "OnUpdate";
		const string str_onUpdateParam = "OnUpdateParam";

		const string str_onRepeat = "OnRepeat";
		const string str_onRepeatParam = "OnRepeatParam";

		const string str_ease = "Ease";
		const string str_brightness = "Brightness";
		const string str_saturation = "Saturation";
		const string str_contrast = "Contrast";
		const string str_repeat = "Repeat";
		const string str_useYoyo = "UseYoyo";

		const string str_tint = "Tint";

		const string str_bezier = "Bezier";

		const string str_physics2d = "Physics2D";
		const string str_angle = "Angle";
		const string str_velocity = "Velocity";
		const string str_gravity = "Gravity";
		const string str_acceleration = "Acceleration";
		const string str_friction = "Friction";
		const string str_aAngle = "AccelerationAngle";
		const string str_timeScale = "TimeScale";

		#endregion

		/// <summary>
		/// Flushes queued removals, then walks the list from the end, so tweens appended by
		/// callbacks during the walk wait until the next tick. A finished tween with no repeats
		/// left is queued for removal but still gets this Update, which fires OnComplete and
		/// returns; it leaves on the following tick, and once the list is empty the handler
		/// unsubscribes itself.
		/// </summary>
		private static void UpdateAll(object sender, EventArgs e)
		{
			int tCount = tweens.Count;
			if (tCount > 0)
			{
				foreach (ITween itr in targetsRemoved) tweens.Remove(itr);
				targetsRemoved.Clear();
			}

			tCount = tweens.Count;
			while (--tCount > -1)
			{
				ITween tween = tweens[tCount];
				if (tween.IsComplete && tween.Repeat == 0) Remove(tween);
				tween.Update();
			}
			if (tweens.Count == 0 && isRunning)
			{
				isRunning = false;
				ticker.Tick -= UpdateAll;
			}
		}

		/// <summary>
		/// Subscribes the shared handler when the first tween arrives after an idle period.
		/// </summary>
		internal static void Add(ITween tween)
		{
			tweens.Add(tween);
			if (!isRunning)
			{
				isRunning = true;
				ticker.Tick += UpdateAll;
			}
		}

		internal static void Remove(ITween tween)
		{
			targetsRemoved.Add(tween);
		}

		/// <summary>
		/// Clearing first avoids queuing a tween twice; tweens are not marked complete here, so
		/// they leave at the next tick without OnComplete.
		/// </summary>
		public static void KillAll()
		{
			targetsRemoved.Clear();
			targetsRemoved.AddRange(tweens);
		}

		/// <summary>
		/// Kill only queues each match, so the tweens list is not changed by this loop.
		/// </summary>
		public static void KillAllByTag(int tagNum = NO_TAG)
		{
			foreach (ITween tween in tweens)
				if (tween.TagNum == tagNum)
					tween.Kill();
		}

		bool ITween.IsComplete { get => IsComplete; set => IsComplete = value; }
		public int TagNum { get => tagNum; set => tagNum = value; }
		int ITween.Repeat { get => Repeat; set => Repeat = value; }

		/// <summary>
		/// InitProperties reads the target's current values, so target must be assigned before it;
		/// nothing moves until Start.
		/// </summary>
		public TweenMax(DisplayObject target, int duration, object vars, bool isBackward, int tagNum)
		{
			this.tagNum = tagNum;
			this.target = target;
			Duration = duration;
			InitProperties(vars, isBackward);
			FlashEngine.Instance.OnObjectCreated(this);
		}

		~TweenMax()
		{
			target = null;
		}

		/// <summary>
		/// Animates from the target's current values to those in vars.
		/// </summary>
		public static TweenMax To(DisplayObject target, int duration, object vars, int tagNum = NO_TAG)
		{
			TweenMax tweenMax = new TweenMax(target, duration, vars, false, tagNum);
			tweenMax.Start();
			return tweenMax;
		}

		/// <summary>
		/// Animates from the values in vars back to the target's current ones, so the target jumps
		/// to the vars values on the first Update unless a delay holds it.
		/// </summary>
		public static TweenMax From(DisplayObject target, int duration, object vars, int tagNum = NO_TAG)
		{
			TweenMax tweenMax = new TweenMax(target, duration, vars, true, tagNum);
			tweenMax.Start();
			return tweenMax;
		}

		/// <summary>
		/// Reads each public property of vars by reflection and dispatches on its name. UseFrame,
		/// Repeat and UseYoyo are cast directly and must already be bool or int, while Delay and
		/// colour values go through Convert and accept any numeric type.
		/// </summary>
		private void InitProperties(object vars, bool isBackward)
		{
			this.isBackward = isBackward;
			PropertyInfo[] varsProps = vars.GetType().GetProperties();
			object targetValue = null;
			object varsValue = null;
			object dist = null;
			object physicsVars = null;

			for (int i = 0; i < varsProps.Length; i++)
			{
				switch (varsProps[i].Name)
				{
					case str_useFrame:
						useFrame = (bool)varsProps[i].GetValue(vars);
						break;

					case str_delay:
						delay = Convert.ToInt32(varsProps[i].GetValue(vars));
						break;

					case str_onComplete:
						OnComplete = (TweenDelegate)varsProps[i].GetValue(vars);
						break;

					case str_onCompleteParam:
						OnCompleteParam = varsProps[i].GetValue(vars);
						break;

					case str_onStart:
						OnStart = (TweenDelegate)varsProps[i].GetValue(vars);
						break;

					case str_onStartParam:
						OnStartParam = varsProps[i].GetValue(vars);
						break;

					case str_onUpdate:
						OnUpdate = (TweenDelegate)varsProps[i].GetValue(vars);
						break;

					case str_onUpdateParam:
						OnUpdateParam = varsProps[i].GetValue(vars);
						break;

					case str_onRepeat:
						OnRepeat = (TweenDelegate)varsProps[i].GetValue(vars);
						break;

					case str_onRepeatParam:
						OnRepeatParam = varsProps[i].GetValue(vars);
						break;

					case str_ease:
						ease = (Ixtarex.Engine.UI.Animation.Tween.EaseDelegate)varsProps[i].GetValue(vars);
						break;

					case str_repeat:
						Repeat = (int)varsProps[i].GetValue(vars);
						break;

					case str_useYoyo:
						useYoyo = (bool)varsProps[i].GetValue(vars);
						break;

					case str_brightness:
						// Colour keys tween from 0 up to the given value.
						list_tpi.Add(new TweenPropertyInfo(varsProps[i], 0f, Convert.ToSingle(varsProps[i].GetValue(vars))));
						useColorMatrix = true;
						break;

					case str_saturation:
						list_tpi.Add(new TweenPropertyInfo(varsProps[i], 0f, Convert.ToSingle(varsProps[i].GetValue(vars))));
						useColorMatrix = true;
						break;

					case str_contrast:
						list_tpi.Add(new TweenPropertyInfo(varsProps[i], 0f, Convert.ToSingle(varsProps[i].GetValue(vars))));
						useColorMatrix = true;
						break;

					case str_tint:
						// Tint keeps its colour in tintColor; Update's tint branch reads only
						// that, not this entry's values.
						list_tpi.Add(new TweenPropertyInfo(varsProps[i], 0, tintColor = Convert.ToInt32(varsProps[i].GetValue(vars))));
						break;

					case str_bezier:
						// Four numbers: control point x, y, then end point x, y; the curve starts
						// at the target's current position.
						bezierProp = (float[])varsProps[i].GetValue(vars);
						useBezier = true;
						break;

					case str_physics2d:
						usePhysics2d = true;
						physicsVars = varsProps[i].GetValue(vars);
						break;

					default:
						// The target needs a public property of the same name. Example: X is 10
						// and vars gives 50, so the entry stores start 10 and distance 40.
						PropertyInfo ppi = target.GetType().GetProperty(varsProps[i].Name);
						targetValue = ppi.GetValue(target);
						varsValue = varsProps[i].GetValue(vars);
						if (ppi.PropertyType == typeof(int))
							dist = Convert.ToInt32(varsValue) - Convert.ToInt32(targetValue);
						else if (ppi.PropertyType == typeof(float))
							dist = Convert.ToSingle(varsValue) - Convert.ToSingle(targetValue);
						else if (ppi.PropertyType == typeof(double))
							dist = Convert.ToDouble(varsValue) - Convert.ToDouble(targetValue);
						list_tpi.Add(new TweenPropertyInfo(ppi, targetValue, dist));
						break;
				}
			}
			// Done after the loop so UseFrame, which fixes the physics step rate, is known
			// wherever it appears in vars.
			if (usePhysics2d) InitPhysics2dProp(physicsVars);
			if (useBezier) InitBezierProp(target.X, target.Y, new float[,] { { bezierProp[0], bezierProp[1] }, { bezierProp[2], bezierProp[3] } });

			// For From, the start moves to the far end and the distance is negated: start 10,
			// distance 40 becomes start 50, distance -40, ending at 10.
			if (isBackward)
			{
				foreach (TweenPropertyInfo tpi in list_tpi)
				{
					if (tpi.factor is int) { tpi.originalValue = ((int)tpi.originalValue + (int)tpi.factor); tpi.factor = (int)tpi.factor * -1; }
					else if (tpi.factor is float) { tpi.originalValue = ((float)tpi.originalValue + (float)tpi.factor); tpi.factor = (float)tpi.factor * -1; }
					else if (tpi.factor is double) { tpi.originalValue = ((double)tpi.originalValue + (double)tpi.factor); tpi.factor = (double)tpi.factor * -1; }
				}
			}
			ease = (ease == null) ? DefaultEase : ease;
		}

		/// <summary>
		/// Resets the clock and flags, applies the first values at once, then registers the tween
		/// so the ticker drives the rest.
		/// </summary>
		private void Start()
		{
			FrameCount = 0;
			startTime = (useFrame) ? FrameCount : ticker.GetElapsedTime();
			startAndDelayTime = startTime + delay;

			isStartFrame = false;
			isUpdateFrame = false;
			IsComplete = false;

			Update();
			Add(this);
		}

		public void Update()
		{
			// Completion is handled on the Update after the one that reached the end, so final
			// values are already written before OnRepeat or OnComplete. A repeat restarts the
			// clock but not the flag pair, so OnStart does not fire again.
			if (IsComplete)
			{
				if (Repeat != 0)
				{
					FrameCount = 0;
					repeatCount++;
					startTime = (useFrame) ? FrameCount : ticker.GetElapsedTime();
					startAndDelayTime = startTime + delay;
					IsComplete = false;
					if (Repeat > 0) Repeat--;
					OnRepeat?.Invoke(this, OnRepeatParam);
				}
				else
				{
					OnComplete?.Invoke(this, OnCompleteParam);
					return;
				}
			}

			// In frame mode the counter is incremented before use, so a cycle's first Update
			// already sees CurrentTime of 1 minus the delay.
			long ct = (!useFrame) ? ticker.GetElapsedTime() : ++FrameCount;
			CurrentTime = ct - startAndDelayTime;
			// Example in time mode: Duration 400, delay 100, started at 1000 ms; at 1300 ms
			// CurrentTime is 200 and the default ease gives Ratio 0.75.
			if (CurrentTime >= Duration)
			{
				IsComplete = true;
				CurrentTime = Duration;
				Ratio = 1;
			}
			else if (CurrentTime <= 0)
			{
				Ratio = 0;
				// During a delay nothing is written and no callback fires; with no delay the start
				// values are applied at Ratio 0.
				if (delay > 0) return;
			}
			else
			{
				// The first in-progress Update sets both flags, the next clears isStartFrame, and
				// isUpdateFrame then stays set, including on the completing Update.
				if (!isStartFrame && !isUpdateFrame) isStartFrame = isUpdateFrame = true;
				else if (isStartFrame && isUpdateFrame) isStartFrame = false;
				Ratio = (float)ease(CurrentTime, 0, 1, Duration);
			}

			// Odd cycles play backwards, so with one repeat the target returns to its start.
			if (useYoyo && repeatCount % 2 == 1) Ratio = 1 - Ratio;

			foreach (TweenPropertyInfo tpi in list_tpi)
			{
				PropertyInfo ppi = tpi.pi;
				switch (ppi.Name)
				{
					case str_brightness:
						brightness = (float)tpi.originalValue + (float)tpi.factor * Ratio;
						continue;

					case str_saturation:
						saturation = (float)tpi.originalValue + (float)tpi.factor * Ratio;
						continue;

					case str_contrast:
						contrast = (float)tpi.originalValue + (float)tpi.factor * Ratio;
						continue;

					case str_tint:
						ChangeTintFactor(Ratio);
						Tint(target, tintR, tintG, tintB);
						continue;

					default:
						// Int values are truncated by the cast: start 10, distance 5, Ratio 0.5
						// gives 12.
						if (ppi.PropertyType == typeof(int))
						{
							ppi.SetValue(target, (int)((int)tpi.originalValue + (int)tpi.factor * Ratio));
							continue;
						}
						// Leaves the switch for the float and double cases below; a property of
						// any other type is set to the stored distance value unchanged.
						break;
				}

				if (ppi.PropertyType == typeof(float))
					ppi.SetValue(target, (float)tpi.originalValue + (float)tpi.factor * Ratio);
				else if (ppi.PropertyType == typeof(double))
					ppi.SetValue(target, (double)tpi.originalValue + (double)tpi.factor * Ratio);
				else ppi.SetValue(target, tpi.factor);
			}

			// Bezier and physics overwrite any X or Y written in the loop, and callbacks run last
			// so they see the new state.
			if (useColorMatrix) SetColorMatrix(target, brightness, contrast, saturation);
			if (useBezier) ChangeBezierFactor(Ratio);
			if (usePhysics2d) ChangePhysicsFactor(Ratio);
			if (isStartFrame) OnStart?.Invoke(this, OnStartParam);
			if (isUpdateFrame) OnUpdate?.Invoke(this, OnUpdateParam);
		}

		/// <summary>
		/// Scales each channel of tintColor by n: 0xFF8000 at 0.5 gives 127.5, 64 and 0.
		/// </summary>
		private void ChangeTintFactor(float n)
		{
			tintR = ((tintColor >> 16) & 0xFF) * n;
			tintG = ((tintColor >> 8) & 0xFF) * n;
			tintB = ((tintColor) & 0xFF) * n;
		}

		/// <summary>
		/// Quadratic Bezier written as start + n·(2(1−n)(control−start) + n(end−start)), which
		/// expands to (1−n)²·start + 2n(1−n)·control + n²·end; n of exactly 1 snaps to the stored
		/// end point.
		/// </summary>
		private void ChangeBezierFactor(float n)
		{
			if (n == 1)
			{
				target.X = beziers[0, 0, 2];
				target.Y = beziers[1, 0, 2];
				return;
			}
			target.X = beziers[0, 0, 0] + n * (2 * (1 - n) * (beziers[0, 0, 1] - beziers[0, 0, 0]) + n * (beziers[0, 0, 2] - beziers[0, 0, 0]));
			target.Y = beziers[1, 0, 0] + n * (2 * (1 - n) * (beziers[1, 0, 1] - beziers[1, 0, 0]) + n * (beziers[1, 0, 2] - beziers[1, 0, 0]));
		}

		/// <summary>
		/// Position comes from elapsed time, not from the eased ratio. Milliseconds are multiplied by
		/// 0.001 and TimeScale, so 1000 ms at scale 1 gives 1; frames are multiplied by TimeScale only.
		/// </summary>
		private void ChangePhysicsFactor(float n)
		{
			// From tweens run the motion backwards from its end.
			float time = (isBackward) ? Duration - CurrentTime : CurrentTime;
			time *= ((useFrame) ? 1f : 0.001f) * physicsTimeScale;

			// Without friction the position is closed-form: start + velocity·t +
			// acceleration·t²/2.
			if (physicsFriction == 1)
			{
				float halfTsquared = time * time * 0.5f;
				target.X = physicsX.start + (physicsX.velocity * time + physicsX.acceleration * halfTsquared);
				target.Y = physicsY.start + (physicsY.velocity * time + physicsY.acceleration * halfTsquared);
				return;
			}

			// With friction, motion advances in whole steps and rest interpolates inside the
			// current one: 0.51 s at 30 steps per second is 15.3 steps, so with 10 applied diff is
			// 5 and rest 0.3.
			int diff = (int)(time * stepsPerTimeUnit - step);
			float rest = time * stepsPerTimeUnit % 1;

			if (diff >= 0)
			{
				int i = diff;
				while (i-- > 0)
				{
					physicsX.v += physicsX.a;
					physicsY.v += physicsY.a;

					physicsX.v *= physicsFriction;
					physicsY.v *= physicsFriction;

					physicsX.value += physicsX.v;
					physicsY.value += physicsY.v;
				}
			}
			else
			{
				// Going back in time undoes each step's three operations in reverse order.
				int i = -diff;
				while (i-- > 0)
				{
					physicsX.value -= physicsX.v;
					physicsY.value -= physicsY.v;

					physicsX.v /= physicsFriction;
					physicsY.v /= physicsFriction;

					physicsX.v -= physicsX.a;
					physicsY.v -= physicsY.a;
				}
			}

			target.X = physicsX.value + physicsX.v * rest;
			target.Y = physicsY.value + physicsY.v * rest;
			step += diff;
		}

		/// <summary>
		/// Marks the tween done and queues it; if UpdateAll has not reached it yet this tick, it
		/// still gets one Update, which fires OnComplete.
		/// </summary>
		public void Kill()
		{
			IsComplete = true;
			Repeat = 0;
			Remove(this);
		}

		protected void InitBezierProp(float startX, float startY, float[,] beziers)
		{

			// For From, the path runs from the given end point, through the same control point, to
			// the target's current position.
			if (isBackward)
			{
				startX = bezierProp[2];
				startY = bezierProp[3];
				beziers[0, 0] = bezierProp[0];
				beziers[0, 1] = bezierProp[1];
				beziers[1, 0] = target.X;
				beziers[1, 1] = target.Y;
			}

			float[,] _temp = new float[2, 3];
			_temp[0, 0] = startX;
			_temp[1, 0] = startY;
			_temp[0, 1] = beziers[0, 0];
			_temp[1, 1] = beziers[0, 1];
			_temp[0, 2] = beziers[1, 0];
			_temp[1, 2] = beziers[1, 1];
			this.beziers = new float[2, 1, 3]
			{
				{
					{ _temp[0, 0], _temp[0, 1], _temp[0, 2] }
				},
				{
					{ _temp[1, 0], _temp[1, 1], _temp[1, 2] }
				}
			};
		}

		/// <summary>
		/// Reads the Physics2D object's keys, which are angles in degrees, speed, acceleration,
		/// friction and time scale, and builds per-axis start, velocity and acceleration from them.
		/// </summary>
		private void InitPhysics2dProp(object vars)
		{
			float angle = 0;
			float velocity = 0;
			float acceleration = 0;
			float aAngle = float.NaN;
			float gravity = float.NaN;

			PropertyInfo[] varsProps = vars.GetType().GetProperties();
			for (int i = 0; i < varsProps.Length; i++)
			{
				switch (varsProps[i].Name)
				{
					case str_angle:
						angle = Convert.ToSingle(varsProps[i].GetValue(vars));
						break;

					case str_velocity:
						velocity = Convert.ToSingle(varsProps[i].GetValue(vars));
						break;

					case str_acceleration:
						acceleration = Convert.ToSingle(varsProps[i].GetValue(vars));
						break;

					case str_gravity:
						gravity = Convert.ToSingle(varsProps[i].GetValue(vars));
						break;

					case str_friction:
						// Stored as the fraction kept per step: Friction 0.1 gives 0.9, and
						// leaving it out keeps 1, which means no friction.
						physicsFriction = 1 - Convert.ToSingle(varsProps[i].GetValue(vars));
						break;

					case str_aAngle:
						aAngle = Convert.ToSingle(varsProps[i].GetValue(vars));
						break;

					case str_timeScale:
						physicsTimeScale = Convert.ToSingle(varsProps[i].GetValue(vars));
						break;
				}
			}

			// Acceleration points along the launch angle unless AccelerationAngle is given.
			aAngle = (float.IsNaN(aAngle)) ? angle : aAngle;

			// Gravity replaces any acceleration and fixes its angle at 90 degrees, so it acts only
			// on Y.
			if (!float.IsNaN(gravity))
			{
				acceleration = gravity;
				aAngle = 90;
			}

			angle = Matrix.Deg2Rad(angle);
			aAngle = Matrix.Deg2Rad(aAngle);

			// 30 steps per second in time mode, one per frame in frame mode.
			stepsPerTimeUnit = (useFrame) ? 1 : 30;

			physicsX = new Physics2DProp(target.X, (float)Math.Cos(angle) * velocity, (float)Math.Cos(aAngle) * acceleration, stepsPerTimeUnit);
			physicsY = new Physics2DProp(target.Y, (float)Math.Sin(angle) * velocity, (float)Math.Sin(aAngle) * acceleration, stepsPerTimeUnit);
		}

		/// <summary>
		/// Quadratic ease-out that ignores b and c and returns 0 to 1, which matches Update passing
		/// 0 and 1; half the duration gives 0.75.
		/// </summary>
		protected static double DefaultEase(double t, double b, double c, double d)
		{ t /= d; return -1 * t * (t - 2); }

		/**
		* Mixes a matrix result from several set<Feature> methods.
		*/
		internal static void SetColorMatrix(DisplayObject target, float brightness = 0, float contrast = 0, float saturation = 0)
		{
			// Starts from the identity 4×5 matrix and applies saturation, then brightness, then
			// contrast, each multiplied onto the result so far.
			var _colorMatrixFilter = GetColorMatrixFilter(target);
			float[] rawMatrix = new float[]{
				1,0,0,0,0,
				0,1,0,0,0,
				0,0,1,0,0,
				0,0,0,1,0
			};

			rawMatrix = SetSaturation(rawMatrix, saturation);
			rawMatrix = SetBrightness(rawMatrix, brightness);
			rawMatrix = SetContrast(rawMatrix, contrast);

			CopyRawToCMF(rawMatrix, _colorMatrixFilter);

			// The existing filter is reused and appended only when absent; Filters receives a new
			// array in both cases.
			target.Filters = (target.Filters.Contains(_colorMatrixFilter)) ? target.Filters.ToArray() : target.Filters.Concat(new Filter[] { _colorMatrixFilter }).ToArray();
		}

		/// <summary>
		/// Passes the 4×4 part to Matrix column by column (indices 0, 5, 10, 15 first) and the
		/// fifth column as the Vector4 offsets.
		/// </summary>
		internal static void CopyRawToCMF(float[] rawMatrix, ColorMatrixFilter colorMatrixFilter)
		{
			Matrix m = new Matrix(rawMatrix[0], rawMatrix[5], rawMatrix[10], rawMatrix[15],
								rawMatrix[1], rawMatrix[6], rawMatrix[11], rawMatrix[16],
								rawMatrix[2], rawMatrix[7], rawMatrix[12], rawMatrix[17],
								rawMatrix[3], rawMatrix[8], rawMatrix[13], rawMatrix[18]);
			Vector4 off = new Vector4(rawMatrix[4], rawMatrix[9], rawMatrix[14], rawMatrix[19]);
			colorMatrixFilter.Matrix = m;
			colorMatrixFilter.Matrix4 = off;
		}

		/// <summary>
		/// Returns the last ColorMatrixFilter in the target's filters, or a new filter not yet
		/// attached.
		/// </summary>
		internal static ColorMatrixFilter GetColorMatrixFilter(DisplayObject target)
		{
			ColorMatrixFilter cmf = null;
			if (target != null)
			{
				foreach (Filter _filter in target.Filters)
				{
					if (_filter is ColorMatrixFilter)
					{
						cmf = _filter as ColorMatrixFilter;
					}
				}
			}
			return (cmf == null) ? new ColorMatrixFilter() : cmf;
		}

		/// <summary>
		/// Factor 0 gives the identity; −1 makes every row the luminance weights 0.212671, 0.71516
		/// and 0.072169, which turns the image grey.
		/// </summary>
		internal static float[] SetSaturation(float[] sourceMatrix, float factor)
		{
			factor++;
			float invSatFact = 1 - factor;
			float invSatFactR = invSatFact * .212671f;
			float invSatFactG = invSatFact * .71516f;
			float invSatFactB = invSatFact * .072169f;
			float[] satMat = new float[]
			{
				invSatFactR + factor, invSatFactG            , invSatFactB            , 0, 0,
				invSatFactR           , invSatFactG + factor , invSatFactB            , 0, 0,
				invSatFactR           , invSatFactG            , invSatFactB + factor , 0, 0,
				0            , 0             , 0             , 1, 0
			};
			return MixMatrix(satMat, sourceMatrix);
		}

		internal static float[] SetBrightness(float[] sourceMatrix, float factor)
		{
			// These three steps cancel out, so the offset added to each channel equals the
			// original factor: 0.2 adds 0.2.
			factor++;
			factor = (factor * 100) - 100;
			factor *= .01f;
			float[] brightMat = new float[]
			{
				1 , 0, 0, 0, factor,
				0, 1, 0, 0, factor,
				0, 0, 1, 0, factor,
				0, 0, 0, 1, 0
			};
			return MixMatrix(brightMat, sourceMatrix);
		}

		internal static float[] SetContrast(float[] sourceMatrix, float factor)
		{
			// Scale is factor plus 1.01, and the intercept is (1 − scale)·128·0.001: factor 0.5
			// gives scale 1.51 and intercept −0.06528.
			factor++;
			factor += .01f;
			float intercept = (1 - factor) * 128;
			intercept *= .001f;

			float[] contrastMat = new float[]
			{
				factor , 0, 0, 0, intercept,
				0, factor, 0, 0, intercept,
				0, 0, factor, 0, intercept,
				0, 0, 0, 1, 0
			};
			return MixMatrix(contrastMat, sourceMatrix);
		}

		/// <summary>
		/// Treats both 4×5 arrays as affine matrices with an implicit last row of 0, 0, 0, 0, 1 and
		/// returns matrix1 × matrix2, so matrix1 acts after matrix2; the offset column adds
		/// matrix1's own offset.
		/// </summary>
		internal static float[] MixMatrix(float[] matrix1, float[] matrix2)
		{
			float[] mergedMatrix = new float[20];
			int count = 0;
			float offSet = 0;
			for (int i = 0; i < 4; ++i)
			{
				for (int j = 0; j < 5; ++j)
				{
					offSet = (j == 4) ? matrix1[count + 4] : 0.0f;
					mergedMatrix[count + j] = matrix1[count] * matrix2[j]
											+ matrix1[count + 1] * matrix2[j + 5]
											+ matrix1[count + 2] * matrix2[j + 10]
											+ matrix1[count + 3] * matrix2[j + 15]
											+ offSet;
				}
				count += 5;
			}
			return mergedMatrix;
		}

		/// <summary>
		/// Keeps every multiplier at 1 and adds the channel values as truncated offsets, with no
		/// alpha offset.
		/// </summary>
		internal static void Tint(DisplayObject target, float r, float g, float b)
		{
			float mul = 1;
			Advanced(target, mul, (int)r, mul, (int)g, mul, (int)b, mul, 0);
		}

		/// <summary>
		/// Replaces the target's whole ColorTransform with the given multiplier and offset pairs.
		/// </summary>
		internal static void Advanced(DisplayObject target, float redMultiplier, int redOffset,
											float greenMultiplier, int greenOffset,
											float blueMultiplier, int blueOffset,
											float alphaMultiplier, int alphaOffset)
		{
			ColorTransform ct = new ColorTransform(new Vector2(redMultiplier, redOffset),
													new Vector2(greenMultiplier, greenOffset),
													new Vector2(blueMultiplier, blueOffset),
													new Vector2(alphaMultiplier, alphaOffset));
			target.ColorTransform = ct;
		}
	}
}

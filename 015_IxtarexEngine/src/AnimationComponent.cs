/*
 * Plays animation tracks over time. While started, AnimationComponent adds each frame's delta to
 * Time and passes Time times TimeSpeed to every AnimationTrack. Each track evaluates its curve,
 * maps the 0–1 result into its Values range and writes the float to every property its
 * PropertyName resolves to. Property references are resolved lazily: changing PropertyName marks
 * the track dirty, and the next Update or AddAutoKey resolves them again. AddAutoKey works the
 * other way round: it reads a property's current value, normalises it into the range, and adds a
 * curve key at the current Time.
 */
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
	// Animates a component property using a curve.
	[Component("Animation/Animation", false)]
	[Scriptable]
	public partial class AnimationComponent : Component
	{
		#region MANAGED

		/// <summary>
		/// Defaults: normal speed, no tracks, not started; Time keeps its default value until Start
		/// or Stop sets it.
		/// </summary>
		public AnimationComponent()
		{
			TimeSpeed = 1.0f;
			Tracks = new List<AnimationTrack>();
			started = false;
		}

		[Verb(ShowInContext = false)]
		public void Start()
		{
			Time = Time.Zero;
			started = true;
		}

		[Verb(ShowInContext = false)]
		public void Stop()
		{
			Time = Time.Zero;
			started = false;
			// Evaluates all tracks at time zero so the target properties go back to their start
			// values, even though the component is no longer started.
			UpdateTracks(Time.Zero);
		}

		private bool started;

		public override void OnStart()
		{
			Start();
		}

		public override void OnStop()
		{
			Stop();
		}

		public override void OnEditorUpdate()
		{
			// In the editor with the world not running, OnUpdate still runs, so a started
			// animation can be previewed.
			if (World.IsRunning == false)
			{
				OnUpdate();
			}
		}

		public override void OnUpdate()
		{
			// Null entries are replaced before UpdateTracks runs, because that method calls Update
			// on every element without a null check.
			for (int i = 0; i < Tracks.Count; ++i)
			{
				if (Tracks[i] == null)
				{
					Tracks[i] = new AnimationTrack();
				}
			}

            if (started)
            {
                // if the scene is playing, use it's time, otherwise use the application time
                if (World.PlayMode == PlayMode.Playing)
                {
                    // Time builds up unscaled; TimeSpeed is applied only when the tracks are
                    // evaluated.
                    Time += World.DeltaTime;
                }
                else
                {
                    Time += GameApplication.Instance.ApplicationDeltaTime;
                }
                UpdateTracks(Time);
            }
		}

        private void UpdateTracks(Time time)
        {
            foreach (var track in Tracks)
            {
                // For example, with TimeSpeed 2 and Time 1.5 s, each track is evaluated at 3 s.
                track.Update(this, time * TimeSpeed);
            }
        }

		public void AddAutoKey()
		{
			foreach (var track in Tracks)
			{
				// The key goes at the current Time as it is, without the TimeSpeed factor that
				// UpdateTracks applies.
				track.AddAutoKey(this, Time);
			}
		}

		/// <summary>
		/// Uses the largest curve argument of any track. An empty track list yields zero.
		/// </summary>
		public Time Length => Tracks.Count == 0 ? Time.Zero : Time.FromSeconds(Tracks.Max(t => t.Curve.ArgumentRange.Max));

		[TemplateIgnore(true)]
		public Time Time { get; set; }

		public float TimeSpeed { get; set; }

		[AllowNull(false)]
		public List<AnimationTrack> Tracks { get; set; }

		#endregion
	}

	// Animation over a property of type float
	public class AnimationTrack
	{
		public AnimationTrack()
		{
			// propertyName starts null, so setting "" counts as a change and sets dirty; the first
			// Update therefore resolves "".
			PropertyName = "";
			// Default curve from (0,0) to (1,1). Together with Values 0..1, a new track maps 0–1 s
			// to values 0–1.
			Curve = new Curve
			{
				{ Vector2.Zero, CurveInterpolation.Cubic },
				{ Vector2.One, CurveInterpolation.Cubic },
			};
			Values = new Range<float>(0.0f, 1.0f);
			properties = null;
		}

		public void Update(AnimationComponent component, Time time)
		{
			var seconds = time.Seconds;
			// ParsePropertyName checks dirty again itself, so this test only saves the call.
			if (dirty)
				ParsePropertyName(component);
            // If resolution produced null, nothing is written, but end detection below still runs.
            if (properties != null)
            {
                var lerp = Curve.Evaluate(seconds);
                // For example, with Values 10..20 and a curve result of 0.25, every property is
                // set to 12.5.
                var value = GameMath.Lerp(Values.Min, Values.Max, lerp);
                foreach (var prop in properties)
                    prop.SetValue(value);
            }

			if (Loop == false)
			{
				var trackEndTime = Length.Seconds;
				// Fires only on the frame where time passes the last key. For example, with the
				// end at 2 s, a previous time of 1.9 and a current time of 2.1, Ended is raised
				// once. A looping track never raises it.
				if (lastTime < trackEndTime && trackEndTime < seconds)
				{
					Ended?.Invoke(this);
				}
			}

			// Remembers the scaled time of this frame for the next frame's crossing test. Stop
			// evaluating at zero resets it, so a new run can raise Ended again.
			lastTime = seconds;
		}

		private Curve curve;

		private float lastTime;

		public event System.Action<AnimationTrack> Ended;

		/// <summary>
		/// Stays null until the first resolution, and again if CreatePropertyReferences returns
		/// null.
		/// </summary>
		private IEnumerable<PropertyReference> properties;


		private string propertyName;

		private bool dirty;
		private void ParsePropertyName(AnimationComponent component)
		{
			if (!dirty) return;
			// Cleared before resolving, so a name is resolved once per change and not on every
			// frame.
			dirty = false;
			properties = component.CreatePropertyReferences(PropertyName);
		}

		public void AddAutoKey(AnimationComponent component, Time time)
		{
			if (dirty)
				ParsePropertyName(component);
			if (properties != null)
			{
				// Only the first resolved property is sampled, and its value is unboxed as a
				// float.
				var value = (float)properties.First().GetValue();
				// Inverse of the Lerp in Update. For example, a value of 15 with Values 10..20
				// gives 0.5, keyed at time.Seconds.
				var lerp = (value - Values.Min) / (Values.Max - Values.Min);
				Curve.Add(new Vector2(time.Seconds, lerp), CurveInterpolation.Cubic);
			}
		}

        // Target property name
        public string PropertyName
        {
            get
            {
                return propertyName;
            }
            set
            {
                // Assigning the same name again leaves dirty unchanged, so it does not cause
                // another resolution.
                if (propertyName != value)
                {
                    propertyName = value;
                    dirty = true;
                }
            }
        }

		// Should this track repeat after end
		public bool Loop
		{
			get
			{
				// Loop is stored in the curve's after-end wrap mode. Setting it false selects
				// Clamp, which holds the last value.
				return Curve.AfterWrapMode == CurveWrapMode.Loop;
			}
			set
			{
				Curve.AfterWrapMode = value ? CurveWrapMode.Loop : CurveWrapMode.Clamp;
			}
		}

		public Time Length
		{
			get
			{
				var keyCount = Curve.KeyCount;
				// With no keys the length is zero, so Ended fires on the first frame with a
				// positive time, provided the previous time was negative.
				if (keyCount <= 0)
				{
					return Time.Zero;
				}
				else
				{
					// Uses the X coordinate, in seconds, of the key at the highest index.
					return Time.FromSeconds(Curve.GetKey(keyCount - 1).Value.X);
				}
			}
		}

		public Curve Curve
		{
			get
			{
				return curve;
			}

			set
			{
				curve = value;
				// Null is replaced by the default two-key curve, so Update, Loop and Length can
				// always use Curve.
				if (curve == null)
				{
					curve = new Curve
					{
						{ Vector2.Zero, CurveInterpolation.Cubic },
						{ Vector2.One, CurveInterpolation.Cubic },
					};
				}
			}
		}

		/// <summary>
		/// Output range: curve result 0 maps to Min and curve result 1 maps to Max.
		/// </summary>
		public Range<float> Values { get; set; }
	}
}

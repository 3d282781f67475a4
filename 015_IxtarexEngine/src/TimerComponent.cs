/*
 * Accumulates time while active and raises Tick each time the stored time passes Interval,
 * optionally stopping after MaxCount ticks; it runs in play or as an editor preview while the
 * world is stopped.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Sequences;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	[Component("Gameplay/Timer", false)]
	public class TimerComponent : Component
	{
		public event Action Tick;
		public Time Interval { get; set; } = Time.FromSeconds(1.0f);
		Time elapsedTime = Time.Zero;

		int maxCount = 0;

		public override void OnUpdate()
		{
			Update(World.DeltaTime);
		}

		public override void OnEditorUpdate()
		{
			if (EditorPreview && World.PlayMode == PlayMode.Stopped)
			{
				Update(GameApplication.Instance.ApplicationDeltaTime);
			}
		}

		protected virtual void OnTick()
		{
			// With MaxCount 0 the count stays at 0 and the timer never stops on its own.
			if (Count < MaxCount)
			{
				Count++;
			}
			if (Tick != null)
			{
				Tick();
			}
		}

		public override void OnDeactivate()
		{
			if (ResetOnDisable)
			{
				Reset();
			}
		}

		void Update(Time time)
		{
			if (TimerEnabled)
			{
				elapsedTime += time;

				// At most one tick per update and the excess carries over: with Interval 1s, 0.9s
				// stored plus a 0.3s delta gives a tick and leaves 0.2s.
				if (Interval > Time.Zero && elapsedTime > Interval)
				{
					elapsedTime -= Interval;
					OnTick();
				}
			}
			else
			{
				// MaxCount has been reached, so the component disables itself and discards any
				// partial time.
				Enabled = false;
				elapsedTime = Time.Zero;
			}
		}

		[Scriptable]
		public void Toggle()
		{
			Enabled = !Enabled;
		}

		[Scriptable]
		public void Reset()
		{
			elapsedTime = Time.Zero;
			Count = 0;
		}

		bool TimerEnabled
		{
			get
			{
				return MaxCount == 0 || Count < MaxCount;
			}
		}

		public bool ResetOnDisable { get; set; }

		public int Count { get; private set; }

		public int MaxCount
		{
			get
			{
				return maxCount;
			}
			set
			{
				maxCount = value;
				if (Count > maxCount)
				{
					Count = maxCount;
				}
			}
		}

		[TemplateIgnore(true)]
		public bool EditorPreview { get; set; }
	}
}

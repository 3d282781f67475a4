/*
 * Shows a running clock in a child TextBase, advanced each frame by the world's delta time scaled
 * by TimeModifier. A negative modifier counts down, while the refresh counter always grows by the
 * absolute amount. The label is reformatted only after more than a second has accumulated, and on
 * ResumeTimer. StartTimer and StopTimer both reset the clock to zero; Start then resumes it and
 * Stop pauses it.
 */
using System;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Controls
{
	public class TimerText : Ixtarex.Engine.UI.Controls.Control, Ixtarex.Aspects.IFastAccess
	{
		private TextBase tf_timer;
		private Ixtarex.Engine.Time elapsedTime;
		private Ixtarex.Engine.Time oneSecond = Ixtarex.Engine.Time.FromSeconds(1);
		public bool IsPaused { get; private set; }
		public Ixtarex.Engine.Time Timer { get; set; }
		public float TimeModifier { get; set; } = 1;
		public bool IsRewinding
		{
			get { return TimeModifier < 0; }
			set
			{
				// Flips the sign only when the requested state differs, so 2 becomes -2; a
				// modifier of zero reads as not rewinding and stays zero.
				if (value != IsRewinding) TimeModifier *= -1;
			}
		}
		public TextBase Textfield { get { return tf_timer; } }

		public TimerText()
		{
			tf_timer = new TextBase();
			tf_timer.Name = "tf_timer";
			tf_timer.Text = "00:00:00";
			tf_timer.Height = 34;
			this.AddChild(tf_timer);
			this.Timer = Ixtarex.Engine.Time.Zero;
			this.elapsedTime = Ixtarex.Engine.Time.Zero;
		}

		public override Rectangle UpdateLocalBounds()
		{
			return tf_timer.GetBounds(this);
		}

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			// Set every frame so Advance keeps being called even while paused.
			this.NeedsAdvance = true;
			if (!IsPaused)
			{
				this.Timer += this.Stage.World.DeltaTime * TimeModifier;
				this.elapsedTime += this.Stage.World.DeltaTime * Math.Abs(TimeModifier);
				// Elapsed time must strictly exceed one second, and resetting to zero drops any
				// remainder: 1.02 s accumulated refreshes the label and discards 0.02 s.
				if (elapsedTime > oneSecond) ////Avoid textfield recalculation on weak devices
				{
					tf_timer.Text = Utilities.TextUtilities.FormatTime(this.Timer, true);
					this.elapsedTime = Ixtarex.Engine.Time.Zero;
				}
			}
		}

		public void StartTimer()
		{
			this.Timer = Ixtarex.Engine.Time.Zero;
			this.elapsedTime = Ixtarex.Engine.Time.Zero;
			ResumeTimer();
		}
		public void StopTimer()
		{
			this.Timer = Ixtarex.Engine.Time.Zero;
			this.elapsedTime = Ixtarex.Engine.Time.Zero;
			PauseTimer();
		}
		public void PauseTimer()
		{
			if (IsPaused) return;
			IsPaused = true;
		}
		public void ResumeTimer()
		{
			// Redraws the label before the paused check, so calling this while running just
			// refreshes it; IsPaused starts false, so a new timer runs from construction.
			tf_timer.Text = Utilities.TextUtilities.FormatTime(this.Timer, true);
			if (!IsPaused) return;
			IsPaused = false;
		}
	}
}

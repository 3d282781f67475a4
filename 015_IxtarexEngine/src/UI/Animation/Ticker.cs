using System;

using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Animation
{
	/// <summary>
	/// Ticker.
	/// Its a singleton. Is update every frame
	/// </summary>
	public class Ticker
	{
		public delegate void TickEventHandler(object sender, EventArgs e);
		public event TickEventHandler Tick;

		private Timer timer;
		private readonly FlashEngine engine = FlashEngine.Instance;
		private double fps;

		/// <summary>
		/// These totals are sums of the timer's reported steps in milliseconds.
		/// </summary>
		private long elapsedMilliseconds; 
		private long lastDeltaTimeMs;

		private const double defaultFPS = 60f;

		private static Ticker instance; 
		public static Ticker Instance
		{ 
			// This lazy creation is not locked, so the first access should come from a single
			// thread.
			get { 
				// An application ended disposes its flash engine, and the ticker's timer with it: the next
				// application's engine gets a ticker of its own.
				if (instance == null || instance.engine != FlashEngine.Instance)
				{
					instance = new Ticker();
				}
				return instance; 
			} 
		} 

		/// <summary>
		/// The Ticker elapsed time since the last tick. Measured in milliseconds
		/// </summary>
		public long Dt { get { return lastDeltaTimeMs; } }

		/// <summary>
		/// Frames Per Second. Default is 60. note that it may be superior on quicker devices. Animations should act accordingly to deltatime.
		/// </summary>
		public double Fps {
			get
			{
				return this.fps;
			}
			set
			{
				this.fps = value;
				// The interval is truncated to whole ms, so at 60 fps it is 16 ms, not 16.67. An
				// fps of zero gives an infinite interval before the cast.
				this.timer.Interval = (long)(1000 / this.fps);
			}
		}

		private Ticker(double fps = defaultFPS)
		{
			// The timer must exist before Fps is set, since the setter writes timer.Interval.
			this.timer = new Timer((long)(1000 / fps));
			this.timer.UseGameTime = true;
			this.Fps = fps;

			this.elapsedMilliseconds = 0;
			this.lastDeltaTimeMs = 0;

			timer.Tick += TickHandler;
			timer.Start();
		}

		/// <summary>
		/// Gets the elapsed time since start measured in milliseconds.
		/// </summary>
		public long GetElapsedTime()
		{
			return elapsedMilliseconds;
		}

		private void TickHandler(object sender, EventArgs e)
		{
			// Dt is replaced on each tick, while the total keeps adding. Tick fires after both are
			// updated.
			this.lastDeltaTimeMs = timer.ElapsedMillisecondsSinceLastTick;
			this.elapsedMilliseconds += timer.ElapsedMillisecondsSinceLastTick;

			if (Tick != null)
				Tick(this, e);
		}
	}
}

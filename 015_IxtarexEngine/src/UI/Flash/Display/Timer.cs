/*
 * Raises Tick once the accumulated time reaches Interval milliseconds, using either summed
 * game-time deltas or a wall-clock Stopwatch. Each instance registers itself with FlashEngine on
 * construction. Update only counts while the stopwatch is running, so Start must be called first.
 */
using System;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public class Timer
    {
        public long Interval { get; set; } // in ms
        public bool UseGameTime { get; set; }

        float elapsedMillisecondsSinceLastTick = 0;
        public long ElapsedMillisecondsSinceLastTick { get { return (long)elapsedMillisecondsSinceLastTick; } }
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

        public event EventHandler Tick;

        public Timer(long intervalMS)
        {
            Interval = intervalMS;
            FlashEngine.Instance.RegisterTimer(this);
            FlashEngine.Instance.OnObjectCreated(this);
        }

        public void Start()
        {
            // Start resumes the stopwatch rather than resetting it, so in wall-clock mode time
            // from before a Stop still counts.
            sw.Start();
            elapsedMillisecondsSinceLastTick = 0;
        }

        public void Stop()
        {
            sw.Stop();
        }

        public void Restart()
        {
            sw.Restart();
            elapsedMillisecondsSinceLastTick = 0;
        }

        internal void Update(Time deltaTime)
        {
            if (sw.IsRunning)
            {
                if (UseGameTime)
                {
                    // For example, with Interval 100 and 16 ms deltas, Tick fires on the seventh
                    // update at 112, and the extra 12 ms is discarded by the reset.
                    elapsedMillisecondsSinceLastTick += deltaTime.Milliseconds;
                }
                else
                {
                    elapsedMillisecondsSinceLastTick = sw.ElapsedMilliseconds;
                }

                if (elapsedMillisecondsSinceLastTick >= Interval)
                {
                    if (Tick != null)
                    {
                        Tick(this, new EventArgs());
                    }

                    // Restarts only if the Tick handler did not call Stop, so a handler can end
                    // the timer from inside Tick.
                    if (sw.IsRunning)
                    {
                        Restart();
                    }
                }
            }
        }
    }
}

/*
 * Turns the varying elapsed times passed to Update into a count of fixed-length steps to run.
 * Running totals of elapsed time and counted steps carry leftover fractions into later calls.
 * Changing the step length, directly or through FrameRate, restarts both totals through Reset.
 */
namespace Ixtarex.Util
{
    public class FrameRegulator
    {
        public float WantedDeltaTime
        {
            get { return wantedDeltaTime; }
            set
            {
                if (wantedDeltaTime != value)
                {
                    if (value <= 0)
                        throw new System.ArgumentOutOfRangeException();
                    wantedDeltaTime = value;
                    Reset();
                }
            }
        }

        public float FrameRate
        {
            get { return 1 / WantedDeltaTime; }
            set
            {
                if (value <= 0)
                    throw new System.ArgumentOutOfRangeException();
                WantedDeltaTime = 1 / value;
            }
        }

        public float DeltaTime
        {
            get { return deltaTime; }
        }

        public int MaxFramesPerUpdate { get; set; } =  4;

        public int TotalFrames { get; private set; }

        public float TotalTime { get; private set; }

        private float wantedDeltaTime = 1 / 20.0f;
        private float deltaTime = 1 / 20.0f;

        public void Reset()
        {
            TotalFrames = 0;
            TotalTime = 0;
        }

        public int Update(float dt)
        {
            TotalTime += dt;
            // This counts the whole steps due since the last counted one. With a 0.05 step and
            // 0.12 elapsed from zero, (0.12 - 0) / 0.05 = 2.4 truncates to 2, leaving 0.02 for the
            // next call.
            int frames = (int)((TotalTime - TotalFrames * WantedDeltaTime) / WantedDeltaTime);
            TotalFrames += frames;
            // A single due step comes back as two half steps (DeltaTime 0.025 for a 0.05 step),
            // while TotalFrames still grows by only one.
            if (frames == 1)
            {
                // two cycles between updates.
                frames = 2;
                deltaTime = WantedDeltaTime / 2f;
            }
            else
            {
                deltaTime = WantedDeltaTime;
            }
            // Past the cap, the remaining backlog is dropped, and the totals restart so later
            // calls do not try to catch up.
            if (frames > MaxFramesPerUpdate)
            {
                frames = MaxFramesPerUpdate;
                Reset();
            }
            return frames;
        }
    }
}

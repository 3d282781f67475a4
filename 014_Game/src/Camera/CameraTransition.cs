/*
 * Animates one float value over time along a cubic Bézier curve whose X axis is time and whose Y
 * axis is the value. A caller starts a transition, advances it with Run once per tick, and reads
 * CurrentValue, or CurrentValueOrDefault to get a fallback once nothing is running. A transition
 * started as non-interruptible locks out new starts and soft resets until it ends or is
 * force-reset. Reverse flips a running curve so the value heads back toward its start, continuing
 * from the value it has now.
 */
using Ixtarex.Engine;

namespace Game.Camera
{
    public class CameraTransition
    {
        public float CurrentValue { get; private set; } = 0;
        /// <summary>
        /// Returns def both before any start and after the transition ends, because ending clears
        /// Curve.
        /// </summary>
        public float CurrentValueOrDefault(float def)
        {
            if (Curve == null || !Running) return def;
            return CurrentValue;
        }
        public float CurrentTime { get; private set; } = 0;
        public float Duration { get; private set; } = 0;

        public bool IsRunning { get => Curve != null && Running; }
        protected bool Running = false;

        public bool Interruptible { get; private set; } = true;
        protected CubicBezier Curve;

        public CameraTransition()
        {
        }

        //helper that makes p1 and p2 relative to interval start/end -> the curve goes from curVal to targetVal
        public void StartTransition(float curVal, float targetVal, float duration, Vector2 p1, Vector2 p2, bool interruptible = true)
        {
            // p1 and p2 are normalized: X is a fraction of duration and Y a fraction of the value
            // range. For curVal 10, targetVal 20, duration 2 and p1 (0.25, 0.5), P1 becomes (0.5,
            // 15).
            if (IsRunning && !Interruptible) return; //running transition can't be interrupted

            Interruptible = interruptible;
            CurrentTime = 0;
            CurrentValue = curVal;
            Duration = duration;
            Running = true;

            this.Curve = new CubicBezier();
            this.Curve.P0 = new Vector2(0, curVal);
            this.Curve.P1 = new Vector2(p1.X * duration, curVal + p1.Y * (targetVal - curVal));
            this.Curve.P2 = new Vector2(p2.X * duration, curVal + p2.Y * (targetVal - curVal));
            this.Curve.P3 = new Vector2(duration, targetVal);
        }

        public void StartTransition(CubicBezier curve, bool interruptible = true)
        {
            if (IsRunning && !Interruptible) return; //running transition can't be interrupted

            Interruptible = interruptible;
            Curve = curve;
            // Duration is the X of the curve's end point, so the curve's X axis must be in the
            // same time units that Run adds up from dt.
            Duration = curve.P3.X;
            Running = true;
        }

        public void Reset(bool force = true)
        {
            // With the default force = true, a non-interruptible transition is still cleared.
            if (!force && IsRunning && !Interruptible) return; //running transition can't be interrupted

            Running = false;
            Curve = null;
            Interruptible = true;
        }

        public void Run(float dt)
        {
            if (Curve == null || !Running) return;
            CurrentTime += dt;

            // When time reaches Duration, the transition ends through Reset. CurrentValue keeps
            // its last sample from before the end, and is not snapped to P3.Y.
            if (CurrentTime >= Duration)
            {
                Reset();
            }
            else
                CurrentValue = Curve.GetY(CurrentTime);
        }

        public void Reverse()
        {
            if (Curve == null || !IsRunning) return;

            Vector2 p0 = Curve.P0,
            p1 = Curve.P1,
            p2 = Curve.P2,
            p3 = Curve.P3;

            float startVal = p0.Y, targetVal = p3.Y, d = 0.01f;
            // Equal start and end values would divide by zero below, so there is nothing to
            // mirror.
            if (startVal == targetVal) return;

            float curveP1, curveP2, time;
            // The control points are stored as fractions of the range, then rebuilt from the
            // swapped end. For start 0, target 10 and P1.Y 2, the fraction is 0.2 and the new P1.Y
            // is 10 + 0.2 * (0 - 10) = 8.
            curveP1 = ((Curve.P1.Y - startVal) / (targetVal - startVal));
            curveP2 = ((Curve.P2.Y - startVal) / (targetVal - startVal));

            p0.Y = p3.Y; p3.Y = startVal;
            p1.Y = targetVal + curveP1 * (startVal - targetVal);
            p2.Y = targetVal + curveP2 * (startVal - targetVal);
            Curve.P0 = p0;
            Curve.P1 = p1;
            Curve.P2 = p2;
            Curve.P3 = p3;

            float currentVal = CurrentValue;
            // Scans the new curve in steps of 0.01 for the first time at which it reaches the
            // current value. If no sample matches, CurrentTime is left unchanged.
            for (time = 0.0f; time < Duration; time += d)
            {
                currentVal = Curve.GetY(time);
                if (startVal > targetVal && currentVal >= this.CurrentValue)
                {
                    CurrentTime = time;
                    // A dt of 0 does not advance time, so this only resamples CurrentValue at the
                    // time just found, which is below Duration.
                    Run(0f);
                    return;
                }
                else if (startVal <= targetVal && currentVal <= this.CurrentValue)
                {
                    CurrentTime = time;
                    Run(0f);
                    return;
                }
            }
        }
    }
}

/*
 * Follows one touch from press to release, then keeps a smoothed position gliding with inertia
 * until it settles. StartTrackingInput records the touch ID, hooks the stage's capture events and
 * adds Update to the Ticker. Move events only store the raw position, and each tick Update pulls X
 * and Y toward it. When the touch ends, the stage handlers are removed but ticking continues, so
 * velocity decays by Friction until it falls below the minimum displacement and StopUpdate raises
 * End. Down, Move, Up and End report each stage, and Transfer hands a live touch from one instance
 * to another.
 */
using System;

using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;


namespace Ixtarex.UILib.Input
{
    internal class UITouch : UIInputHandler
    {
        /// <summary>
        /// Starts idle: ID -1 matches no touch until tracking begins.
        /// </summary>
        internal UITouch(InteractiveObject target = null)
            : base(target)
        {
            X = Y = vx = vy = 0.0f;
            ID = -1;

            isTrackingInput = false;
        }

        public override void Kill()
        {
            // Removes the stage and Ticker handlers first, so a killed instance gets no further
            // ticks or touch events.
            Deactivate();

            base.Kill();
        }

        /// <summary>
        /// Resets to idle without raising Up or End, unlike the path through StopUpdate.
        /// </summary>
        internal void Deactivate()
        {
            ID = -1;
            IsDown = false;

            isTrackingInput = false;

            vx = vy = 0.0f;

            StopTickUpdate();

            if (stage != null)
            {
                stage.CaptureTouchMove -= Stage_CaptureTouchMove;
                stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;

                stage.CaptureTouchOver -= Stage_CapturedTouch;
                stage.CaptureTouchTap -= Stage_CapturedTouch;
                stage.CaptureTouchHold -= Stage_CapturedTouch;
            }
        }

        /// <summary>
        /// touchEvent must not be null, because its TouchID is read. The stage is taken from the
        /// target on the first call, which throws if the target is not on a stage.
        /// </summary>
        internal void StartTrackingInput(object sender = null, TouchEventArgs touchEvent = null)
        {
            //	Mostly for abusive call from Transfer
            if (isTrackingInput == true)
                return;

            IsDown = true;

            isTrackingInput = true;

            // Later move and end events whose TouchID differs from this are ignored.
            ID = touchEvent.TouchID;

            position = GetTouchPosition(touchEvent);


            if (stage == null)
            {
                if (target.Stage == null)
                    throw new NullReferenceException(string.Format("Target.Stage is null in {0}.", GetType()));

                stage = target.Stage;
            }

            stage.CaptureTouchMove += Stage_CaptureTouchMove;
            stage.CaptureTouchEnd += Stage_CaptureTouchEnd;

            stage.CaptureTouchOver += Stage_CapturedTouch;
            stage.CaptureTouchTap += Stage_CapturedTouch;
            stage.CaptureTouchHold += Stage_CapturedTouch;

            if (isUpdating == false)
                StartTickUpdate();

            // Resets the clock so the first dt in Update is measured from the press, not from an
            // older tick.
            previousUpdateTime = Ticker.Instance.GetElapsedTime();

            // Clears velocity so inertia left over from an earlier throw does not carry into the
            // new press.
            avgVx = avgVy = vx = vy = 0.0f;

            X = position.X;
            Y = position.Y;

            if (Down != null)
                Down(this, touchEvent);

            // Runs one step at once so Move fires in the same frame as Down; since X and Y equal
            // position here, vx and vy come out 0.
            Update();
        }

        /// <summary>
        /// Over, Tap and Hold change no state; they are only stopped from propagating when the flag
        /// is set.
        /// </summary>
        private void Stage_CapturedTouch(object sender, TouchEventArgs touchEvent)
        {
            if (StopTouchEventsPropagation == true)
                touchEvent.StopPropaggation();
        }

        private void Stage_CaptureTouchMove(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.TouchID != ID)
                return;

            position = GetTouchPosition(touchEvent);

            if (StopTouchEventsPropagation == true)
                touchEvent.StopPropaggation();
        }

        private void Stage_CaptureTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.TouchID != ID)
                return;

            position = GetTouchPosition(touchEvent);

            // Removes the stage handlers but leaves the Ticker running, so Update switches to its
            // inertia branch.
            StopTrackingInput(sender, touchEvent);

            if (touchEvent == null)
                touchEvent = new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, ID, false, Vector2.Zero, position);

            if (Up != null)
                Up(this, touchEvent);

            if (StopTouchEventsPropagation == true)
                touchEvent.StopPropaggation();
        }

        internal override void DereferenceTarget()
        {
            StopTrackingInput();

            base.DereferenceTarget();
        }

        /// <summary>
        /// Takes over another touch's state. isTrackingInput is cleared first so that the
        /// early-return guard in StartTrackingInput does not skip the restart.
        /// </summary>
        internal void Transfer(UITouch touch)
        {
            ID = touch.ID;
            IsDown = touch.IsDown;

            isTrackingInput = false;

            if (stage != null)
            {
                stage.CaptureTouchMove -= Stage_CaptureTouchMove;
                stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;

                stage.CaptureTouchOver -= Stage_CapturedTouch;
                stage.CaptureTouchTap -= Stage_CapturedTouch;
                stage.CaptureTouchHold -= Stage_CapturedTouch;
            }

            StopTickUpdate();

            //	Special case as StartTrackingInput resets values. So call it manually before transferring the others.
            if (touch.isTrackingInput == true && touch.isTrackingInput != isTrackingInput)
                StartTrackingInput(touch, new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true, touch.ID, false, Vector2.Zero, touch.position));
            else
            {
                // Keeps dt continuous with the source's last tick instead of restarting the clock.
                previousUpdateTime = touch.previousUpdateTime;
                if (touch.isUpdating == true)
                StartTickUpdate();
            }

            // Runs after any StartTrackingInput call above, so these copied values overwrite the
            // zeroed velocities it set.
            X = touch.X;
            Y = touch.Y;
            position = touch.position;

            vx = touch.vx;
            vy = touch.vy;
            avgVx = touch.avgVx;
            avgVy = touch.avgVy;
        }

        /// <summary>
        /// Ends the press only; ticking and inertia are left to Update and StopUpdate.
        /// </summary>
        private void StopTrackingInput(object sender = null, TouchEventArgs touchEvent = null)
        {
            if (stage != null)
            {
                stage.CaptureTouchMove -= Stage_CaptureTouchMove;
                stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;

                stage.CaptureTouchOver -= Stage_CapturedTouch;
                stage.CaptureTouchTap -= Stage_CapturedTouch;
                stage.CaptureTouchHold -= Stage_CapturedTouch;
            }

            isTrackingInput = false;

            IsDown = false;
        }

        /// <summary>
        /// Runs on each Ticker tick. Smoothing and Friction are defined per reference interval and
        /// raised to the power dt over that interval, so the motion does not depend on frame rate.
        /// Example: with Friction 0.9 and dt equal to two reference intervals, the factor is 0.81.
        /// </summary>
        private void Update(object sender = null, EventArgs e = null)
        {
            float currentTime = Ticker.Instance.GetElapsedTime();
            float dt = currentTime - previousUpdateTime;

            if (dt == 0.0f) dt = 1.0e-10f;

            previousUpdateTime = currentTime;

            float smoothingFactor = (float)Math.Pow(Smoothing, dt / GlobalConfiguration.referenceUpdateInterval);
            float frictionFactor = (float)Math.Pow(Friction, dt / GlobalConfiguration.referenceUpdateInterval);

            // For a very small dt the factor nears 1; capping it keeps every tick shrinking the
            // velocity so the glide can end.
            if (frictionFactor >= 1.0f) frictionFactor = 0.999f;

            if (isTrackingInput)
            {
                float oldvx = vx;
                float oldvy = vy;

                // Velocity is the gap between the raw touch position and the smoothed X,Y.
                // Example: a gap of 10 with a factor of 0.5 moves X by 5 this tick. With Smoothing
                // left at 0 the factor is 0, which is outside the range, so X jumps straight to
                // position.
                vx = position.X - X;
                vy = position.Y - Y;

                if (smoothingFactor > 0.0f && smoothingFactor < 1.0f)
                {
                    vx *= smoothingFactor;
                    vy *= smoothingFactor;
                }

                // The mean of this and the previous step becomes the launch velocity once the
                // touch is released.
                avgVx = (vx + oldvx) * 0.5f;
                avgVy = (vy + oldvy) * 0.5f;
            }
            else
            {
                // Decays geometrically. Example: with a factor of 0.9 per tick, 10 becomes 9, then
                // 8.1.
                avgVx *= frictionFactor;
                avgVy *= frictionFactor;

                vx = avgVx;
                vy = avgVy;
            }

            // Move reports the raw position, while X and Y hold the smoothed one.
            X += vx;
            Y += vy;

            // This paragraph had to be moved before the test on velocity, or else we would have to wait for
            // at least two frames to have the actual current position
            if (Move != null)
                Move(this, new TouchEventArgs(TouchEventArgs.TouchType.MOVE, true, true, ID, false, Vector2.Zero, position));

            if (isTrackingInput == false)
            {
                // Both components must fall below the threshold before the glide stops and End
                // fires.
                if (Math.Abs(avgVx) < GlobalConfiguration.minimumDisplacement && Math.Abs(avgVy) < GlobalConfiguration.minimumDisplacement)
                    StopUpdate();
            }
        }

        /// <summary>
        /// The normal end of a glide: it removes all handlers and then raises End.
        /// </summary>
        private void StopUpdate()
        {
            if (stage != null)
            {
                stage.CaptureTouchMove -= Stage_CaptureTouchMove;
                stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;

                stage.CaptureTouchOver -= Stage_CapturedTouch;
                stage.CaptureTouchTap -= Stage_CapturedTouch;
                stage.CaptureTouchHold -= Stage_CapturedTouch;
            }

            StopTickUpdate();

            if (End != null)
                End(this, new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, ID, false, Vector2.Zero, position));
        }

        private void StartTickUpdate()
        {
            // Guards against adding Update twice, which would make it run twice per tick.
            if (isUpdating == true)
                return;

            Ticker.Instance.Tick += new Ticker.TickEventHandler(Update);

            isUpdating = true;
        }

        private void StopTickUpdate()
        {
            // A new delegate built from the same instance and method compares equal to the one
            // added, so the removal finds it.
            Ticker.Instance.Tick -= new Ticker.TickEventHandler(Update);

            isUpdating = false;
        }

        public delegate void TouchEventHandler(object sender, TouchEventArgs e);
        public event TouchEventHandler Down;
        public event TouchEventHandler Move;
        public event TouchEventHandler Up;
        public event TouchEventHandler End;

        public bool IsDown { get; set; }

        /// <summary>
        /// Reports whether Update is hooked to the Ticker. Setting true does nothing; setting false
        /// calls Deactivate.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return isUpdating;
            }

            set
            {
                if (value == false)
                    Deactivate();
            }
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Smoothing { get; set; }

        private float previousUpdateTime;

        private bool isTrackingInput = false;
        private bool isUpdating = false;

        /// <summary>
        /// Allowed range is [0, 1): 0 stops the glide at once, and values close to 1 let it run
        /// long.
        /// </summary>
        public float Friction
        {
            get
            {
                return friction;
            }

            set
            {
                if (value < 0.0f)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Please Keep Friction above or equal to 0 (stops instantly) and below 1 (neverending throw) (trying to set it to {0})", value));
                }
                else if (value >= 1.0f)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Please Keep Friction above or equal to 0 (stops instantly) and below 1 (neverending throw) (trying to set it to {0})", value));
                }

                friction = value;
            }
        }

        public int ID { get; set; }

        /// <summary>
        /// The raw last touch position, which X and Y follow.
        /// </summary>
        private Vector2 position = Vector2.Zero;

        private float friction = 0.0f;

        /// <summary>
        /// Displacement per tick, not per second.
        /// </summary>
        float vx = 0.0f;
        float vy = 0.0f;
        float avgVx = 0.0f;
        float avgVy = 0.0f;
    }
}

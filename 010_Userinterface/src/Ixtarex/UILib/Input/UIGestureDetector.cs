/*
 * Tracks up to two touches on a target display object and turns them into pan, rotate and scale
 * data plus re-raised tap, hold and swipe gestures. A TouchBegin on the target is routed to one of
 * two UITouch trackers. Their Down and End events set up the shared vectors and start or stop a
 * per-tick update hooked to the animation Ticker. Each tick moves the stored translation point to
 * the tracked point (the first touch, or the midpoint of both), refreshes the vector between the
 * touches and fires Update. Stop halts the ticks and suppresses Throw and End until the next touch
 * begins.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.UILib.UIMath;

namespace Ixtarex.UILib.Input
{
    public class UIGestureDetector : UIInputHandler
    {
        // Public properties
        public UIGestureConfiguration GestureConfiguration
        {
            get { return gestureTracker.Configuration; }
            set { gestureTracker.Configuration = value; }
        }
        public float Smoothing
        {
            get { return smoothing; }
            // The chained assignment keeps the detector and both touch trackers on the same
            // smoothing value.
            set {smoothing = firstTouch.Smoothing = secondTouch.Smoothing = value; }
        }
        public float Friction
        {
            get { return friction; }
            set 
            {
                // Friction must lie in [0, 1). Both checks run before any field is written, so a
                // rejected value leaves the detector and both touches unchanged.
                if (value < 0f) throw new ArgumentOutOfRangeException(string.Format("Please Keep Friction above or equal to 0 (stops instantly) and below 1 (neverending throw) (trying to set it to {0})", value));
                if (value >= 1f) throw new ArgumentOutOfRangeException(string.Format("Please Keep Friction above or equal to 0 (stops instantly) and below 1 (neverending throw) (trying to set it to {0})", value));
                friction = firstTouch.Friction = secondTouch.Friction = value;
            }
        }

        public override bool StopTouchEventsPropagation
        {
            get
            {
                return base.StopTouchEventsPropagation;
            }
            set
            {
                // The flag is pushed to the base handler, both touch trackers and the gesture
                // tracker. The constructor reassigns it so that the inherited value reaches all of
                // them.
                base.StopTouchEventsPropagation = firstTouch.StopTouchEventsPropagation = secondTouch.StopTouchEventsPropagation = gestureTracker.StopTouchEventsPropagation = value;
            }
        }

        #region Transform gesture shortcuts
        // Deltas of transformations since last event
        public float Dx { get { return translationVector.Dx; } }
        public float Dy { get { return translationVector.Dy; } }
        /// <summary>
        /// This is the signed angle change between the last two ticks, in degrees. For example, a
        /// previous angle of 3.0 rad and a current angle of -3.0 rad differ by -6.0, which
        /// WrapAngle turns into about +0.283 rad (about 16.2°) instead of a near full turn.
        /// </summary>
        public float DRotation { get { return secondTouch.IsActive ? WrapAngle(transformVector.Angle - previousTransformVector.Angle) * 180f / (float)Math.PI : 0f; } }

        /// <summary>
        /// Only one 2π correction is applied, so the result lands in [-π, π] only when the input
        /// lies within (-3π, 3π).
        /// </summary>
        private static float WrapAngle(float a)
        {
            if (a > (float)Math.PI) a -= 2f * (float)Math.PI;
            else if (a < -(float)Math.PI) a += 2f * (float)Math.PI;
            return a;
        }
        /// <summary>
        /// This is the relative change in touch distance since the last tick. For example, going
        /// from 100 to 110 gives 0.1. The zero check matters because a first touch alone collapses
        /// the vector to a point.
        /// </summary>
        public float DScale { get { return secondTouch.IsActive && previousTransformVector.Magnitude != 0f ? (transformVector.Magnitude / previousTransformVector.Magnitude) - 1f : 0f; } }
        
        // Current value of transformations
		public float X { get {
			// The stored stage-space translation point is converted into the target's local
			// coordinates.
			Ixtarex.Engine.Vector2 localPos = GetTranslationPosition(target);
			return localPos.X;
		} }
        public float Y { get {
			Ixtarex.Engine.Vector2 localPos = GetTranslationPosition(target);
			return localPos.Y;
		} }
        public float Rotation { get { return secondTouch.IsActive ? transformVector.Angle * 180f / (float)Math.PI : 0f; } }
        /// <summary>
        /// Scale is measured against the distance captured when the second touch went down. A start
        /// distance of 100 and a current distance of 150 give 1.5.
        /// </summary>
        public float Scale { get { return secondTouch.IsActive ? transformVector.Magnitude / transformStartVector.Magnitude : 1f; } }
        public float TouchsDistance { get { return secondTouch.IsActive ? transformVector.Magnitude : 0f; } }

        public float BeginX { get { return GetTranslationBeginPosition(target).X; } }
        public float BeginY { get { return GetTranslationBeginPosition(target).Y; } }

        #endregion

        public Ixtarex.Engine.Vector2 FirstTouchPosition { get { return GetPositionInCoordinateSpace(new Ixtarex.Engine.Vector2(firstTouch.X, firstTouch.Y), firstTouch.GetCoordSpace(), target); } }
        public Ixtarex.Engine.Vector2 SecondTouchPosition { get { return GetPositionInCoordinateSpace(new Ixtarex.Engine.Vector2(secondTouch.X, secondTouch.Y), secondTouch.GetCoordSpace(), target); } }

        /// <summary>
        /// A second touch that is down counts as two, whatever the state of the first.
        /// </summary>
        public int UsedTouchsCount { get { return secondTouch.IsDown ? 2 : firstTouch.IsDown ? 1 : 0; } }
        
        // Events    
        public event TransformEventHandler Begin;
        public event TransformEventHandler Update;
        public event TransformEventHandler Throw;
        public event TransformEventHandler End;
        
        public event GestureEventHandler Tap;
        public event GestureEventHandler SingleTap;
        public event GestureEventHandler DoubleTap;
        public event GestureEventHandler Hold;
        public event GestureEventHandler Swipe;
        
        /// <summary>
        /// These are the two touch slots. When the first touch ends while the second is active, the
        /// second is moved into the first slot, so firstTouch always holds the remaining finger.
        /// </summary>
        UITouch firstTouch = new UITouch(null);
        UITouch secondTouch = new UITouch(null);

        /// <summary>
        /// This point is kept in the stage's local space, because GetTranslationPosition converts
        /// it through the stage.
        /// </summary>
        Ixtarex.Engine.Vector2 ptTranslationPosition = new Ixtarex.Engine.Vector2();
        Ixtarex.Engine.Vector2 ptTranslationBeginPosition = new Ixtarex.Engine.Vector2();

        /// <summary>
        /// Holds the per-tick translation step, which Dx and Dy read.
        /// </summary>
        UIVector translationVector = new UIVector(0f, 0f, 0f, 0f);
        /// <summary>
        /// This is the baseline for Scale, captured when the second touch goes down.
        /// </summary>
        UIVector transformStartVector = new UIVector(0f, 0f, 0f, 0f);
        /// <summary>
        /// Runs from the first touch to the second. Its angle, magnitude and midpoint drive the
        /// rotation, scale and two-finger translation.
        /// </summary>
        UIVector transformVector = new UIVector(0f, 0f, 0f, 0f);
        /// <summary>
        /// Holds the transform vector from the previous tick, for the DRotation and DScale deltas.
        /// </summary>
        UIVector previousTransformVector = new UIVector(0f, 0f, 0f, 0f);

        UIGestureTracker gestureTracker = new UIGestureTracker(null);

        /// <summary>
        /// True while subscribed to the Ticker. It stops a second subscription and a repeated Begin
        /// within one gesture.
        /// </summary>
        bool isUpdating = false;
        /// <summary>
        /// Set by Stop and cleared on the next TouchBegin. While set, Throw and End are not raised.
        /// </summary>
        bool isStopped = false;

        float smoothing = 1f;
        float friction = 0f;

        #region Constructors

        /// <summary>
        /// The target is set before the handlers are wired. Reassigning Smoothing and Friction
        /// pushes the default values (1 and 0) into both touch trackers.
        /// </summary>
        public UIGestureDetector(Ixtarex.Engine.UI.Flash.Display.InteractiveObject target) : base(null)
        {
            SetTarget(target);

            Smoothing = smoothing;
            Friction = friction;


            firstTouch.Down += OnTouchDown;
            firstTouch.Move += OnTouchMove;
            firstTouch.Up += OnTouchUp;
            firstTouch.End += OnTouchEnd;
            secondTouch.Down += OnTouchDown;
            secondTouch.Move += OnTouchMove;
            secondTouch.Up += OnTouchUp;
            secondTouch.End += OnTouchEnd;

            gestureTracker.Tap += GestureTrackerHandler;
            gestureTracker.SingleTap += GestureTrackerHandler;
            gestureTracker.DoubleTap += GestureTrackerHandler;
            gestureTracker.Hold += GestureTrackerHandler;
            gestureTracker.Swipe += GestureTrackerHandler;

            StopTouchEventsPropagation = stopTouchEventsPropagation;
        }

        #endregion

        /// <summary>
        /// The gesture tracker and both touches share the target. TouchBegin is hooked only when a
        /// non-null target is given.
        /// </summary>
        internal override void SetTarget(InteractiveObject value)
        {
            base.SetTarget(value);

            gestureTracker.Target = target;
            firstTouch.Target = target;
            secondTouch.Target = target;

            if (value != null)
                InitializeInputHandlers();
        }

        /// <summary>
        /// Without a stage, the raw stored point is used for both the local and the stage position,
        /// and no top-most clip is looked up.
        /// </summary>
        TransformInputEventArgs GetEventArgs(TransformInputEventArgs.EventType eventType)
        {
            DisplayObject topMostClip = null;
            stage = GetStage();
            if (stage != null)
            {
                topMostClip = GetObjectUnderPoint(ptTranslationPosition);
            }
            TransformInputEventArgs e = new TransformInputEventArgs(eventType, true, true, stage != null ? GetTranslationPosition(target) : ptTranslationPosition, stage != null ? GetTranslationPosition(stage) : ptTranslationPosition, topMostClip);

            return e;
        }

        #region Private stuff

        /// <summary>
        /// A touch whose ID already owns a slot restarts that slot. Otherwise it takes the first
        /// free slot. A third touch, while both slots are active with other IDs, is ignored.
        /// </summary>
        private void Target_TouchBegin(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            isStopped = false;
            if (!firstTouch.IsActive || firstTouch.ID == touchEvent.TouchID)
            {
                firstTouch.StartTrackingInput(sender, touchEvent);
            }
            else if (!secondTouch.IsActive || secondTouch.ID == touchEvent.TouchID)
            {
                secondTouch.StartTrackingInput(sender, touchEvent);
            }
        }

        /// <summary>
        /// The first touch collapses the transform vector to a single point. The second touch
        /// stretches that vector to itself, records the Scale baseline and moves the translation
        /// point to the midpoint. Moving the point means the next tick measures no sudden jump.
        /// Begin fires only if no update loop is running yet.
        /// </summary>
        private void OnTouchDown(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs e)
        {
            UITouch t = sender as UITouch;
            if (t == firstTouch)
            {
                transformVector.SetBegin(firstTouch.X, firstTouch.Y);
                transformVector.SetEnd(firstTouch.X, firstTouch.Y);
                previousTransformVector.Copy(transformVector);

                ptTranslationPosition.X = firstTouch.X;
                ptTranslationPosition.Y = firstTouch.Y;
                ptTranslationBeginPosition = ptTranslationPosition;
            }
            else if (t == secondTouch)
            {
                transformVector.SetEnd(secondTouch.X, secondTouch.Y);
                transformStartVector.Copy(transformVector);
                previousTransformVector.Copy(transformVector);

                ptTranslationPosition.X = transformVector.MiddleX;
                ptTranslationPosition.Y = transformVector.MiddleY;
            }
            else
            {
                return;
            }

            if (!isUpdating)
            {
                if (Begin != null) Begin(this, GetEventArgs(TransformInputEventArgs.EventType.Begin));
                StartUpdate();
            }
        }

        private void OnTouchMove(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs e)
        {
        }

        /// <summary>
        /// Throw is raised only once neither touch is down and Stop has not been called.
        /// </summary>
        private void OnTouchUp(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs e)
        {
            if (!firstTouch.IsDown && !secondTouch.IsDown && !isStopped)
            {
                if (Throw != null) Throw(this, GetEventArgs(TransformInputEventArgs.EventType.Throw));
            }
        }

        /// <summary>
        /// When the second touch ends, the translation point snaps back to the first touch, so the
        /// switch from midpoint to single point causes no jump. The loop stops only when the last
        /// remaining touch ends.
        /// </summary>
        private void OnTouchEnd(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs e)
        {
            UITouch t = sender as UITouch;
            if (t == secondTouch)
            {
                secondTouch.Deactivate();

                ptTranslationPosition.X = firstTouch.X;
                ptTranslationPosition.Y = firstTouch.Y;
            }
            else if (t == firstTouch)
            {
                if (secondTouch.IsActive)
                {
                    firstTouch.Transfer(secondTouch);
                    secondTouch.Deactivate();

                    ptTranslationPosition.X = firstTouch.X;
                    ptTranslationPosition.Y = firstTouch.Y;
                }
                else
                {
                    firstTouch.Deactivate();
                    StopUpdate();
                }
            }
        }

        #endregion

        // From Engine.InputHandler
        internal override void InitializeInputHandlers()
        {
            base.InitializeInputHandlers();
            target.TouchBegin += Target_TouchBegin;
        }

        // From Engine.InputHandler
        internal override void DereferenceTarget()
        {
            // TouchBegin and the Ticker are both unhooked, so a detached detector gets no further
            // callbacks.
            if (target != null)
            {
                target.TouchBegin -= Target_TouchBegin;
            }
            Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick -= UpdateTransform;
            isUpdating = false;
            base.DereferenceTarget();
        }
        
        // Called only when gesture begins
        private void StartUpdate()
        {
            // The guard prevents hooking the Ticker twice.
            if (isUpdating) return;

            isUpdating = true;

            stage = GetStage();
            Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick += UpdateTransform;
            // Running one tick at once means the first Update follows Begin within the same
            // touch-down call.
            UpdateTransform();
        }

        // Called only when last touch disappears
        private void StopUpdate()
        {
            // End is skipped when the gesture was halted by Stop.
            Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick -= UpdateTransform;
            isUpdating = false;
            if (!isStopped)
                if (End != null) End(this, GetEventArgs(TransformInputEventArgs.EventType.End));
        }

        /// <summary>
        /// In the two-touch case, the midpoint is read before the transform vector is refreshed
        /// below, so translation follows the vector from the previous tick or touch-down. The
        /// stored point is then advanced by the step, so the next tick measures only new movement.
        /// </summary>
        private void UpdateTransform(object sender = null, EventArgs e = null)
        {
            if (!isUpdating) return;

            bool doubleTouch = secondTouch.IsActive;

            float touchX = firstTouch.X;
            float touchY = firstTouch.Y;

            if (doubleTouch)
            {
                touchX = transformVector.MiddleX;
                touchY = transformVector.MiddleY;
            }

            //
            // Translation
            translationVector.SetEnd(touchX - ptTranslationPosition.X, touchY - ptTranslationPosition.Y);
            ptTranslationPosition.X += translationVector.Dx;
            ptTranslationPosition.Y += translationVector.Dy;

            //
            // Scale and Rotation
            // ---- previous state of transformations
            previousTransformVector.Copy(transformVector);

            // This runs even with one touch. The rotation and scale getters ignore the vector
            // unless the second touch is active.
            transformVector.SetBegin(firstTouch.X, firstTouch.Y);
            transformVector.SetEnd(secondTouch.X, secondTouch.Y);

            if (Update != null) Update(this, GetEventArgs(TransformInputEventArgs.EventType.Update));
        }

        /// <summary>
        /// Each tracker gesture type is mapped to the matching public event, which is re-raised
        /// with this detector as sender. Types without subscribers are dropped.
        /// </summary>
        private void GestureTrackerHandler(object sender, GestureEventArgs e)
        {
            GestureEventHandler handler = null;

            switch (e.Type)
            {
                case GestureEventArgs.EventType.DoubleTap: handler = DoubleTap; break;
                case GestureEventArgs.EventType.Hold: handler = Hold; break;
                case GestureEventArgs.EventType.SingleTap: handler = SingleTap; break;
                case GestureEventArgs.EventType.Swipe: handler = Swipe; break;
                case GestureEventArgs.EventType.Tap: handler = Tap; break;
            }

            if (handler == null) return;
            handler(this, e);
        }

        /// <summary>
        /// The Ticker is unhooked without raising End. The touches stay tracked, and Throw and End
        /// stay silent until a new TouchBegin clears the flag.
        /// </summary>
        public void Stop()
        {
            Ixtarex.Engine.UI.Animation.Ticker.Instance.Tick -= UpdateTransform;
            isUpdating = false;
            isStopped = true;
        }

        /// <summary>
        /// StopUpdate runs first so that End can still be raised while the touches exist. Each
        /// tracker is then unhooked, killed and nulled.
        /// </summary>
        public override void Kill()
        {
            if (isUpdating) StopUpdate();
            if (firstTouch != null)
            {
                firstTouch.Down -= OnTouchDown;
                firstTouch.Move -= OnTouchMove;
                firstTouch.Up -= OnTouchUp;
                firstTouch.End -= OnTouchEnd;
                firstTouch.Kill();
                firstTouch = null;
            }
            if (secondTouch != null)
            {
                secondTouch.Down -= OnTouchDown;
                secondTouch.Move -= OnTouchMove;
                secondTouch.Up -= OnTouchUp;
                secondTouch.End -= OnTouchEnd;
                secondTouch.Kill();
                secondTouch = null;
            }
            if (gestureTracker != null)
            {
                gestureTracker.Tap -= GestureTrackerHandler;
                gestureTracker.DoubleTap -= GestureTrackerHandler;
                gestureTracker.Hold -= GestureTrackerHandler;
                gestureTracker.Swipe -= GestureTrackerHandler;
                gestureTracker.Kill();
                gestureTracker = null;
            }
            base.Kill();
        }

        /// <summary>
        /// With no scope, the point is returned in global coordinates. Otherwise it is converted
        /// into the scope's local space.
        /// </summary>
        public Ixtarex.Engine.Vector2 GetTranslationPosition(DisplayObject scope = null)
        {
            Ixtarex.Engine.Vector2 r = GetStage().LocalToGlobal(ptTranslationPosition);
            if (scope == null) return r;
            return scope.GlobalToLocal(r);
        }

        /// <summary>
        /// This is the same conversion applied to the point recorded when the first touch went
        /// down.
        /// </summary>
        public Ixtarex.Engine.Vector2 GetTranslationBeginPosition(DisplayObject scope = null)
        {
            Ixtarex.Engine.Vector2 r = GetStage().LocalToGlobal(ptTranslationBeginPosition);
            if (scope == null) return r;
            return scope.GlobalToLocal(r);
        }

    }
}

/*
 * Turns one or two touches on a target into a continuous stream of translate, rotate and scale
 * events, and forwards discrete gestures. Target_TouchBegin gives each new touch the first free of
 * two Touch slots. A touch going down raises Begin and subscribes UpdateTransform to the Ticker;
 * on each tick that method moves the tracked translation point, keeps the current and previous
 * line between the fingers, and raises Update. Lifting all fingers raises Throw, and ending the
 * last touch stops ticking and raises End once, guarded by isStopped. A GestureTracker detects
 * taps, holds and swipes, and its events are re-raised here.
 */
using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Input
{

    public class GestureDetector : InputHandler
    {
        /// <summary>
        /// firstTouch always holds the primary finger. When it ends while secondTouch is still
        /// active, secondTouch's state is moved into it and the second slot is freed.
        /// </summary>
        private Touch firstTouch = new Touch(null);
        private Touch secondTouch = new Touch(null);

        /// <summary>
        /// Detects taps, holds and swipes; its events reach subscribers through
        /// GestureTrackerHandler.
        /// </summary>
        private GestureTracker gestureTracker = new GestureTracker(null);

        /// <summary>
        /// Current translation point in this handler's coordinate space: the first finger's
        /// position with one touch, and the midpoint between the fingers with two.
        /// GetTranslationPosition converts it to other spaces.
        /// </summary>
        private Vector2 ptTranslationPosition;
        /// <summary>
        /// Set when the first touch goes down; BeginX and BeginY are derived from it.
        /// </summary>
        private Vector2 ptTranslationBeginPosition;
        /// <summary>
        /// Movement of the translation point during the last tick, exposed through Dx and Dy.
        /// </summary>
        private Line2D translationLine;

        /// <summary>
        /// Line between the two fingers captured when the second touch went down; it is the
        /// reference that Scale divides by.
        /// </summary>
        private Line2D transformStartLine;
        /// <summary>
        /// transformLine is the current line from the first to the second finger, and
        /// previousTransformLine is its value from the previous tick. DeltaRotation and DeltaScale
        /// compare the two.
        /// </summary>
        private Line2D transformLine;
        private Line2D previousTransformLine;

        /// <summary>
        /// isUpdating is true while UpdateTransform is subscribed to the Ticker. isStopped makes
        /// End fire once per gesture and suppresses Throw after Stop; it is cleared on each
        /// TouchBegin.
        /// </summary>
        private bool isUpdating = false;
        private bool isStopped = false;

        private float smoothing = 1f;
        private float friction;

        public GestureConfiguration GestureConfiguration
        {
            get { return gestureTracker.Configuration; }
            set { gestureTracker.Configuration = value; }
        }

        public float Smoothing
        {
            get
            { return smoothing; }
            // Pushes the value into both touches so they apply the same smoothing.
            set
            { smoothing = firstTouch.Smoothing = secondTouch.Smoothing = value; }
        }

        public float Friction
        {
            get { return friction; }
            // Only 0 <= value < 1 is accepted. For example, 0.5 is stored and copied into both
            // touches, while 1 or -0.1 throw before any state changes.
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Please Keep Friction above or equal to 0 (stops instantly) and below 1 (neverending throw) (trying to set it to {0})", value));
                }
                if (value >= 1)
                {
                    throw new ArgumentOutOfRangeException(string.Format("Please Keep Friction above or equal to 0 (stops instantly) and below 1 (neverending throw) (trying to set it to {0})", value));
                }
                friction = firstTouch.Friction = secondTouch.Friction = value;
            }
        }

        public override bool StopTouchEventsPropagation
        {
            get { return base.StopTouchEventsPropagation; }
            // Mirrors the flag onto both touches and the tracker. The null checks matter after
            // Kill, which sets those fields to null.
            set
            {
                base.StopTouchEventsPropagation = value;
                if (firstTouch != null)
                {
                    firstTouch.StopTouchEventsPropagation = value;
                }
                if (secondTouch != null)
                {
                    secondTouch.StopTouchEventsPropagation = value;
                }
                if (gestureTracker != null)
                {
                    gestureTracker.StopTouchEventsPropagation = value;
                }
            }
        }

        /// <summary>
        /// Uses the same mirroring as StopTouchEventsPropagation; LockYAxis below does the same for
        /// the Y axis.
        /// </summary>
        public override bool LockXAxis
        {
            get { return base.LockXAxis; }
            set
            {
                base.LockXAxis = value;
                if (firstTouch != null)
                {
                    firstTouch.LockXAxis = value;
                }
                if (secondTouch != null)
                {
                    secondTouch.LockXAxis = value;
                }
                if (gestureTracker != null)
                {
                    gestureTracker.LockXAxis = value;
                }
            }
        }

        public override bool LockYAxis
        {
            get { return base.LockYAxis; }
            set
            {
                base.LockYAxis = value;
                if (firstTouch != null)
                {
                    firstTouch.LockYAxis = value;
                }
                if (secondTouch != null)
                {
                    secondTouch.LockYAxis = value;
                }
                if (gestureTracker != null)
                {
                    gestureTracker.LockYAxis = value;
                }
            }
        }

        /// <summary>
        /// Dx and Dy give the movement of the translation point during the last tick, not since the
        /// gesture began.
        /// </summary>
        [Browsable(false)]
        public float Dx
        {
            get { return translationLine.Dx; }
        }
        [Browsable(false)]
        public float Dy
        {
            get { return translationLine.Dy; }
        }

        /// <summary>
        /// Takes the change in angle between consecutive ticks, wraps it into -π..π so that
        /// crossing the ±π boundary is not read as a near-full turn, and converts it to degrees.
        /// For example, previous 3.0 rad and current -3.0 rad give -6.0; adding 2π gives about
        /// 0.283 rad, or about 16.2°. Returns 0 with one touch.
        /// </summary>
        [Browsable(false)]
        public float DeltaRotation
        {
            get
            {
                if (!secondTouch.IsActive)
                {
                    return 0;
                }
                float delta = transformLine.Angle - previousTransformLine.Angle;
                if (delta > Math.PI) delta -= 2 * (float)Math.PI;
                else if (delta < -Math.PI) delta += 2 * (float)Math.PI;
                return delta * 180 / (float)Math.PI;
            }
        }
        /// <summary>
        /// Relative change in the distance between the fingers since the last tick; going from 100
        /// px to 120 px gives 0.2. Returns 0 with one touch, or when the previous distance was
        /// zero, which avoids dividing by zero.
        /// </summary>
        [Browsable(false)]
        public float DeltaScale
        {
            get
            {
                if (!secondTouch.IsActive || previousTransformLine.Magnitude == 0)
                {
                    return 0;
                }
                return transformLine.Magnitude / previousTransformLine.Magnitude - 1;
            }
        }

        /// <summary>
        /// X and Y give the current translation point in the target's local space.
        /// </summary>
        [Browsable(false)]
        public float X
        {
            get
            {
                return GetTranslationPosition(target).X;
            }
        }
        [Browsable(false)]
        public float Y
        {
            get
            {
                return GetTranslationPosition(target).Y;
            }
        }
        /// <summary>
        /// Absolute angle, in degrees, of the line from the first to the second finger, not
        /// relative to the gesture's start. Returns 0 with one touch.
        /// </summary>
        [Browsable(false)]
        public float Rotation
        {
            get
            {
                if (!secondTouch.IsActive)
                {
                    return 0;
                }
                return transformLine.Angle * 180 / (float)Math.PI;
            }
        }
        /// <summary>
        /// Current distance between the fingers divided by their distance when the second touch
        /// went down, so 150 px over 100 px gives 1.5. Returns 1 with one touch.
        /// </summary>
        [Browsable(false)]
        public float Scale
        {
            get
            {
                if (!secondTouch.IsActive)
                {
                    return 1;
                }
                return (transformLine.Magnitude / transformStartLine.Magnitude);
            }
        }
        [Browsable(false)]
        public float TouchsDistance
        {
            get
            {
                if (!secondTouch.IsActive)
                {
                    return 0;
                }
                return (transformLine.Magnitude);
            }
        }

        [Browsable(false)]
        public float BeginX
        {
            get
            {
                return GetTranslationBeginPosition(target).X;
            }
        }
        [Browsable(false)]
        public float BeginY
        {
            get
            {
                return GetTranslationBeginPosition(target).Y;
            }
        }

        /// <summary>
        /// Converts each touch's position from the touch's own coordinate space into the target's
        /// space.
        /// </summary>
        [Browsable(false)]
        public Vector2 FirstTouchPosition
        {
            get
            {
                return GetPositionInCoordinateSpace(new Vector2(firstTouch.X, firstTouch.Y), firstTouch.GetCoordSpace(), target);
            }
        }
        [Browsable(false)]
        public Vector2 SecondTouchPosition
        {
            get
            {
                return GetPositionInCoordinateSpace(new Vector2(secondTouch.X, secondTouch.Y), secondTouch.GetCoordSpace(), target);
            }
        }

        /// <summary>
        /// Returns 2 whenever the second slot is down, without checking the first; returns 1 if
        /// only the first slot is down.
        /// </summary>
        [Browsable(false)]
        public int UsedTouchsCount
        {
            get
            {
                if (secondTouch != null && secondTouch.IsDown)
                {
                    return 2;
                }
                else if (firstTouch != null && firstTouch.IsDown)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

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
        /// Passes null to the base constructor, then SetTarget hands the target to the tracker and
        /// both touches. Assigning Smoothing and Friction to their own fields pushes the initial
        /// values (1 and 0) into both touches.
        /// </summary>
        public GestureDetector(InteractiveObject target) : base(null)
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

            // Re-applies the base flag through the overriding setter, so the touches and the
            // tracker start with the same propagation setting.
            StopTouchEventsPropagation = base.stopTouchEventsPropagation;

            GameApplication.Instance.AppFocusGained += OnAppFocusGained;
        }

        /// <summary>
        /// On regaining focus, acts as if the first touch ended. If a second finger is active, it
        /// becomes primary and the translation point resets to it. Otherwise tracking stops and End
        /// is raised if the gesture had not already stopped.
        /// </summary>
        void OnAppFocusGained()
        {
            if (secondTouch.IsActive)
            {
                firstTouch.TransferFrom(secondTouch);
                secondTouch.Deactivate();
                ptTranslationPosition = firstTouch.Position;
            }
            else
            {
                firstTouch.Deactivate();
                StopUpdate();
            }
        }

        internal override void SetTarget(InteractiveObject value)
        {
            base.SetTarget(value);
            if(gestureTracker != null)
            {
                gestureTracker.Target = target; 
            }
            if(firstTouch != null)
            {
                firstTouch.Target = target; 
            }
            if(secondTouch != null)
            {
                secondTouch.Target = target;
            }
        }

        /// <summary>
        /// The local position is the translation point in the target's space and the stage position
        /// is the same point in the stage's space. The object under the point is looked up only
        /// when a stage is found; otherwise it is null.
        /// </summary>
        TransformInputEventArgs GetEventArgs(TransformInputEventArgs.EventType eventType)
        {
            DisplayObject topMostClip = null;
            stage = GetStage();
            if (stage != null)
            {
                topMostClip = GetObjectUnderPoint(ptTranslationPosition);
            }

            return new TransformInputEventArgs(eventType, true, true, GetTranslationPosition(target), GetTranslationPosition(GetStage()), topMostClip);
        }

        /// <summary>
        /// Fills the first free slot, or the slot already tracking the same touch ID; a third
        /// simultaneous touch is ignored. Clearing isStopped lets End and Throw fire again for a
        /// new gesture after Stop.
        /// </summary>
        private void Target_TouchBegin(object sender, TouchEventArgs touchEvent)
        {
            isStopped = false;

            if (!firstTouch.IsDown || firstTouch.ID == touchEvent.TouchID)
            {
                firstTouch.StartTrackingInput(sender, touchEvent);
            }
            else if (!secondTouch.IsDown || secondTouch.ID == touchEvent.TouchID)
            {
                secondTouch.StartTrackingInput(sender, touchEvent);
            }
        }

        void OnTouchDown(object sender, TouchEventArgs e)
        {
            Touch touch = sender as Touch;

            // For the first touch, both ends of transformLine sit on the finger and the previous
            // line matches, so no rotation or scale delta appears. The translation point and the
            // begin point reset to the finger. A second slot that is still active but no longer
            // down is stopped.
            if (touch == firstTouch)
            {
                transformLine.Start = firstTouch.Position;
                transformLine.End = firstTouch.Position;
                previousTransformLine.Copy(transformLine);
                ptTranslationPosition = firstTouch.Position;
                ptTranslationBeginPosition = ptTranslationPosition;
                if (!secondTouch.IsDown && secondTouch.IsActive)
                {
                    secondTouch.StopUpdate();
                }
            }
            else if (touch == secondTouch)
            {
                // For the second touch, the line now spans both fingers. It is captured as Scale's
                // reference and copied to the previous line so the first deltas are zero, and the
                // translation point moves to the midpoint.
                transformLine.End = secondTouch.Position;
                transformStartLine.Copy(transformLine);
                previousTransformLine.Copy(transformLine);
                ptTranslationPosition = transformLine.Middle;
            }
            else
            {
                //invalid touch
                return;
            }

            // Begin fires only for the touch that starts a gesture, not for a finger joining one
            // already running. StartUpdate comes after Begin, so the first Update follows Begin.
            if (!isUpdating)
            {
                Begin?.Invoke(this, GetEventArgs(TransformInputEventArgs.EventType.Begin));
                StartUpdate();
            }
        }

        void OnTouchMove(object sender, TouchEventArgs e)
        {

        }

        /// <summary>
        /// Throw fires only when neither slot is down and the gesture has not been stopped. Ticking
        /// is not stopped here.
        /// </summary>
        void OnTouchUp(object sender, TouchEventArgs e)
        {
            if (!firstTouch.IsDown && !secondTouch.IsDown && !isStopped)
            {
                Throw?.Invoke(this, GetEventArgs(TransformInputEventArgs.EventType.Throw));
            }
        }


        void OnTouchEnd(object sender, TouchEventArgs e)
        {
            Touch touch = sender as Touch;

            // When the second finger ends, the gesture continues with the first. The translation
            // point resets to that finger; otherwise the next tick would count the jump from the
            // midpoint to the finger as translation.
            if (touch == secondTouch)
            {
                secondTouch.Deactivate();
                ptTranslationPosition = firstTouch.Position;
            }
            else if (touch == firstTouch)
            {
                // If the first finger ends while the second is active, the second's state moves
                // into the first slot, so the first slot stays primary. Otherwise the gesture is
                // over.
                if (secondTouch.IsActive)
                {
                    firstTouch.TransferFrom(secondTouch);
                    secondTouch.Deactivate();
                    ptTranslationPosition = firstTouch.Position;
                }
                else
                {
                    firstTouch.Deactivate();
                    StopUpdate();
                }
            }
        }

        internal override void InitializeInputHandlers()
        {
            base.InitializeInputHandlers();

            target.TouchBegin += Target_TouchBegin;
        }

        /// <summary>
        /// Also calls Stop, which sets isStopped, so a gesture in progress is abandoned without
        /// raising End.
        /// </summary>
        internal override void RemoveInputHandlers()
        {
            base.RemoveInputHandlers();

            target.TouchBegin -= Target_TouchBegin;
            Stop();
        }

        /// <summary>
        /// Unsubscribes from the Ticker and clears isUpdating, so a later StartUpdate subscribes
        /// again.
        /// </summary>
        internal override void DereferenceTarget()
        {
            if (target != null)
            {
                target.TouchBegin -= Target_TouchBegin;
            }

            Ticker.Instance.Tick -= UpdateTransform;

            isUpdating = false;

            base.DereferenceTarget();
        }

        /// <summary>
        /// The guard prevents a second subscription, which would run UpdateTransform twice per
        /// tick. The direct call produces an Update immediately instead of waiting for the next
        /// tick.
        /// </summary>
        void StartUpdate()
        {
            if (isUpdating)
            {
                return;
            }
            isUpdating = true;

            stage = GetStage();

            Ticker.Instance.Tick += UpdateTransform;

            UpdateTransform();
        }

        /// <summary>
        /// Always unsubscribes, but raises End only the first time after a gesture starts, because
        /// isStopped stays true until the next TouchBegin.
        /// </summary>
        void StopUpdate()
        {
            Ticker.Instance.Tick -= UpdateTransform;

            isUpdating = false;

            if (!isStopped)
            {
                isStopped = true;
                End?.Invoke(this, GetEventArgs(TransformInputEventArgs.EventType.End));
            }
        }

        /// <summary>
        /// The optional parameters let this method serve both as the Ticker handler and as a direct
        /// call from StartUpdate.
        /// </summary>
        void UpdateTransform(object sender = null, EventArgs e = null)
        {
            if (!isUpdating)
            {
                return;
            }

            bool isSecondTouchActive = secondTouch.IsActive;
            Vector2 pt = firstTouch.Position;

            // With two fingers, the translation follows the midpoint of transformLine as it stood
            // before this tick's refresh below.
            if (isSecondTouchActive)
            {
                pt = transformLine.Middle;
            }
            // translationLine.End receives the offset from the last tracked point to the current
            // one, and the tracked point then moves by the line's Dx and Dy.
            translationLine.End = new Vector2(pt.X - ptTranslationPosition.X, pt.Y - ptTranslationPosition.Y);
            ptTranslationPosition.X += translationLine.Dx;
            ptTranslationPosition.Y += translationLine.Dy;
            // The previous line is copied before transformLine is refreshed, so DeltaRotation and
            // DeltaScale compare this tick with the last. transformLine is refreshed even with one
            // finger; the rotation and scale properties check secondTouch.IsActive before reading
            // it.
            previousTransformLine.Copy(transformLine);
            transformLine.Start = firstTouch.Position;
            transformLine.End = secondTouch.Position;

            Update?.Invoke(this, GetEventArgs(TransformInputEventArgs.EventType.Update));
        }

        /// <summary>
        /// Re-raises each tracker gesture through the matching event, with this detector as sender;
        /// types with no matching case are dropped.
        /// </summary>
        void GestureTrackerHandler(object sender, GestureEventArgs e)
        {
            GestureEventHandler temp = null;
            switch (e.Type)
            {
                case GestureEventArgs.EventType.DoubleTap:
                    temp = DoubleTap;
                    break;
                case GestureEventArgs.EventType.Hold:
                    temp = Hold;
                    break;
                case GestureEventArgs.EventType.SingleTap:
                    temp = SingleTap;
                    break;
                case GestureEventArgs.EventType.Swipe:
                    temp = Swipe;
                    break;
                case GestureEventArgs.EventType.Tap:
                    temp = Tap;
                    break;
                default:
                    break;
            }
            if (temp != null)
            {
                temp(this, e);
            }
        }

        /// <summary>
        /// Unsubscribes, marks the gesture stopped so neither End nor Throw is raised for it, and
        /// tells both touches to stop tracking. The null-conditional calls let Stop run after Kill.
        /// </summary>
        public void Stop()
        {
            Ticker.Instance.Tick -= UpdateTransform;
            isUpdating = false;
            isStopped = true;
            secondTouch?.StopTrackingInput(null, null);
            firstTouch?.StopTrackingInput(null, null);
        }

        /// <summary>
        /// Detaches, kills and clears the touches and the tracker, then calls StopUpdate, which
        /// raises End if a gesture was still running, and finally removes the focus handler.
        /// </summary>
        public override void Kill()
        {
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

            StopUpdate();

            GameApplication.Instance.AppFocusGained -= OnAppFocusGained;

            base.Kill();
        }

        /// <summary>
        /// ptTranslationPosition is in this handler's coordinate space. It is converted to global
        /// coordinates, then into scope's local space; a null scope returns the global point.
        /// </summary>
        public Vector2 GetTranslationPosition(DisplayObject scope = null)
        {
            Vector2 position = GetCoordSpace().LocalToGlobal(ptTranslationPosition);
            if (scope == null) return position;
            return scope.GlobalToLocal(position);
        }

        public Vector2 GetTranslationBeginPosition(DisplayObject scope = null)
        {
            Vector2 position = GetCoordSpace().LocalToGlobal(ptTranslationBeginPosition);
            if (scope == null) return position;
            return scope.GlobalToLocal(position);
        }

        /// <summary>
        /// The prediction and its duration come from the first touch only, converted the same way
        /// as GetTranslationPosition.
        /// </summary>
        public Vector2 GetPredictedEndPosition(DisplayObject scope, out float duration)
        {
            Vector2 position = firstTouch.GetPredictedEndPosition(out duration);
            position = GetCoordSpace().LocalToGlobal(position);
            if (scope == null)
            {
                return position;
            }
            return scope.GlobalToLocal(position);
        }
    }
}

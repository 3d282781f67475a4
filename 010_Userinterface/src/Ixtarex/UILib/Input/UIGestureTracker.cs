/*
 * Recognizes tap, single tap, double tap, hold and swipe gestures from one touch on a display
 * object. A touch-begin on the target records the start point and time, then subscribes to the
 * stage's capture events and to the ticker. Moves and the release update a gesture vector and the
 * largest displacement. Each move, tick and release runs CheckIfGestureOccured, which compares
 * motion and timing against the configuration thresholds and raises events through
 * DispatchGesture. A released tap is kept as a candidate, so a second tap can pair with it into a
 * double tap, or it becomes a single tap on a later check; subscriptions are dropped once no
 * further gesture is possible.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.UILib.UIMath;
using static Ixtarex.Engine.UI.Flash.Display.TouchEventArgs;

namespace Ixtarex.UILib.Input
{
    internal class UIGestureTracker : UIInputHandler
    {
        public UIGestureConfiguration Configuration
        {
            get { return config; }
            set { config = value; }
        }


        /// <summary>
        /// Each of these is raised from DispatchGesture with this tracker as sender and a
        /// GestureEventArgs built from the current gesture vector.
        /// </summary>
        public event GestureEventHandler Tap;
        public event GestureEventHandler SingleTap;
        public event GestureEventHandler DoubleTap;
        public event GestureEventHandler Swipe;
        public event GestureEventHandler Hold;

        /// <summary>
        /// The last released tap still waiting to be paired. Position is in the space returned by
        /// GetTouchPosition, StartTime is that tap's touch-begin time, Duration is its press
        /// length, and IsValid false means no tap is pending.
        /// </summary>
        private struct TapCandidate
        {
            internal Engine.Vector2 Position;
            internal float Duration;
            internal float StartTime;
            internal bool IsValid;
        }

        /// <summary>
        /// Reset to zero on each touch-begin; the tap and hold checks compare it against their
        /// displacement maximums.
        /// </summary>
        private float greatestDisplacement = 0f;

        /// <summary>
        /// Begins at the touch-begin point and ends at the latest point, both in the space returned
        /// by GetTouchPosition, so Magnitude and Angle describe the whole drag.
        /// </summary>
        private UIVector gestureVector = new UIVector(0, 0, 0, 0);
        private float startTime = 0;
        /// <summary>
        /// Set from the touch that started the gesture; move and end events carrying any other ID
        /// are ignored.
        /// </summary>
        private int touchID = -1;

        private float previousX = 0;
        private float previousY = 0;

        /// <summary>
        /// Guards both the stage subscriptions and touch-begin, so a second finger cannot restart a
        /// gesture in progress.
        /// </summary>
        private bool isTrackingInputs = false;
        private bool isUpdating = false;

        private InteractiveObject currentTouchTarget = null;
        private bool hasDispatchedHold = false;
        /// <summary>
        /// True from touch-begin until release; hold only fires while it is set, and while set it
        /// keeps tracking alive until Hold.DurationMin has passed.
        /// </summary>
        private bool isTouchDown = false;

        private TapCandidate tapCandidate = new TapCandidate();
        private UIGestureConfiguration config = new UIGestureConfiguration();

        /// <summary>
        /// The base constructor calls SetTarget, which for a non-null target runs the override of
        /// InitializeInputHandlers below.
        /// </summary>
        public UIGestureTracker(InteractiveObject target = null)
            : base(target)
        {
            
        }

        /// <summary>
        /// Only TouchBegin is subscribed on the target; stage handlers are added per touch in
        /// StartTrackingInput and removed again afterwards.
        /// </summary>
        internal override void InitializeInputHandlers()
        {
            base.InitializeInputHandlers();

            if (target != null)
            {
                // Add target handlers.
                
                target.TouchBegin += Target_TouchBegin;
            }
        }

        public override void Kill()
        {
            // Must run before base.Kill, because DereferenceTarget clears the stage reference that
            // StopTrackingInput needs to unsubscribe.
            StopTrackingInput();
            StopTickerUpdate();

            base.Kill();
        }

        /// <summary>
        /// Event handler for when the target is touched.
        /// </summary>
        private void Target_TouchBegin(Object sender, TouchEventArgs touchEvent)
        {
            if (isTrackingInputs)
            {
                return;
            }
            // Remembered so a touch-out can be sent to the touched object when propagation is
            // stopped.
            currentTouchTarget = (InteractiveObject)touchEvent.Target;

            // Get touch position.
            Engine.Vector2 pos = GetTouchPosition(touchEvent);
            // Begin and end are set to the same point, so the gesture starts with a magnitude of
            // zero.
            gestureVector.SetBegin(pos.X, pos.Y);
            gestureVector.SetEnd(pos.X, pos.Y);

            // Every duration check (swipe, tap, hold) is measured from this time.
            startTime = Ticker.Instance.GetElapsedTime();

            hasDispatchedHold = false;
            greatestDisplacement = 0f;

            // Save the current point.
            previousX = pos.X;
            previousY = pos.Y;
            touchID = touchEvent.TouchID;
            isTouchDown = true;

            // Add stage handler.
            StartTrackingInput();
        }

        /// <summary>
        /// Initializes stage event handlers to track touch inputs.
        /// </summary>
        private void StartTrackingInput()
        {
            if (isTrackingInputs)
            {
                return;
            }
            isTrackingInputs = true;
            if (stage == null)
            {
                // GetStage throws NullReferenceException when neither a cached stage nor the
                // target's stage exists.
                stage = GetStage();
            }
            stage.CaptureTouchMove += Stage_CaptureTouchMove;
            stage.CaptureTouchEnd += Stage_CaptureTouchEnd;
            // Over, hold and tap are subscribed only so Stage_CapturedTouch can stop their
            // propagation while a gesture is tracked.
            stage.CaptureTouchOver += Stage_CapturedTouch;
            stage.CaptureTouchHold += Stage_CapturedTouch;
            stage.CaptureTouchTap += Stage_CapturedTouch;
            // The ticker lets hold and single tap fire on frames with no touch event.
            StartTickerUpdate();
        }

        /// <summary>
        /// Removes stage event handlers used to track the touch inputs.
        /// </summary>
        private void StopTrackingInput()
        {
            if (stage != null)
            {
                stage.CaptureTouchMove -= Stage_CaptureTouchMove;
                stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;
                stage.CaptureTouchOver -= Stage_CapturedTouch;
                stage.CaptureTouchHold -= Stage_CapturedTouch;
                stage.CaptureTouchTap -= Stage_CapturedTouch;
            }

            // Stage handlers and these flags are reset, but the ticker is left running, so a
            // pending tap can still turn into a single tap after release.
            currentTouchTarget = null;
            isTouchDown = false;
            isTrackingInputs = false;
        }

        private void StartTickerUpdate()
        {
            if (isUpdating)
            {
                return;
            }
            isUpdating = true;
            Ticker.Instance.Tick += TickerUpdate;
        }

        private void StopTickerUpdate()
        {
            // Called from Kill and whenever CheckIfGestureOccured finds no further gesture
            // possible.
            isUpdating = false;
            Ticker.Instance.Tick -= TickerUpdate;
        }

        /// <summary>
        /// Event handler for the stage's CaptureTouchMove event.
        /// Used to track the current gesture and stop touch propagation if required.
        /// </summary>
        private void Stage_CaptureTouchMove(Object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.TouchID != touchID)
            {
                return;
            }

            // Get touch position.
            Engine.Vector2 pos = GetTouchPosition(touchEvent);

            // Update gesture vector with current position.
            gestureVector.SetEnd(pos.X, pos.Y);
            // Tracks the farthest the finger has been from its start, so a drag of 30 units that
            // returns to within 2 units of the start still counts as 30 for the tap and hold
            // checks.
            greatestDisplacement = Math.Max(greatestDisplacement, Math.Abs(gestureVector.Magnitude));

            previousX = gestureVector.EndX;
            previousY = gestureVector.EndY;

            // Dispatch gesture events.
            CheckIfGestureOccured(touchEvent);

            // Stop event propagation if required.
            if (StopTouchEventsPropagation)
            {
                touchEvent.StopPropaggation();

                if (currentTouchTarget != null)
                {
                    // The touch-out is sent only once per touch, because currentTouchTarget is
                    // cleared right after.
                    currentTouchTarget.DispatchTouchOut(new TouchEventArgs(TouchEventArgs.TouchType.OUT,
                                                                                                true, true,
                                                                                                touchEvent.TouchID,
                                                                                                touchEvent.PrimaryTouch,
                                                                                                new Engine.Vector2(0f, 0f),
                                                                                                new Engine.Vector2(0f, 0f)));
                    currentTouchTarget = null;
                }
            }
        }

        /// <summary>
        /// With no touch event, CheckIfGestureOccured takes its non-release branch, checking only
        /// hold and single tap.
        /// </summary>
        private void TickerUpdate(Object sender, EventArgs e)
        {
            CheckIfGestureOccured();
        }

        /// <summary>
        /// Event handler for the stage's CaptureTouchEnd event.
        /// Used to track the the gesture and stop touch propagation if required.
        /// </summary>
        private void Stage_CaptureTouchEnd(Object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.TouchID != touchID)
            {
                return;
            }

            // Get touch position.
            Engine.Vector2 pos = GetTouchPosition(touchEvent);

            // Update gesture vector with current position.
            gestureVector.SetEnd(pos.X, pos.Y);
            // At release the value compared is the length of the final step from the last recorded
            // point; for example, previous (10,0) and release (13,4) give 5.
            greatestDisplacement = Math.Max(greatestDisplacement, Math.Abs(UIVector.GetMagnitude(gestureVector.EndX - previousX,
                                                                                         gestureVector.EndY - previousY)));

            previousX = gestureVector.EndX;
            previousY = gestureVector.EndY;

            // isTouchDown is cleared and the stage handlers removed before the check, so the
            // release is evaluated as finger-up; the ticker keeps running until
            // CheckIfGestureOccured stops it.
            isTouchDown = false;
            StopTrackingInput();

            // Dispatch gesture events.
            CheckIfGestureOccured(touchEvent);

            // Stop event propagation if required.
            if (StopTouchEventsPropagation)
            {
                touchEvent.StopPropaggation();
            }
        }

        /// <summary>
        /// Event handler for when stage CaptureTouch events occur.
        /// Used to stop propagation of touch events, if required, and stop the component tracking touch inputs.
        /// </summary>
        private void Stage_CapturedTouch(Object sender, TouchEventArgs touchEvent)
        {
            // Stop event propagation if required.
            if (StopTouchEventsPropagation)
            {
                // Same propagation handling as in Stage_CaptureTouchMove, applied to the over,
                // hold and tap capture events.
                touchEvent.StopPropaggation();

                if (currentTouchTarget != null)
                {
                    currentTouchTarget.DispatchTouchOut(new TouchEventArgs(TouchEventArgs.TouchType.OUT,
                                                                                                true, true,
                                                                                                touchEvent.TouchID,
                                                                                                touchEvent.PrimaryTouch,
                                                                                                new Engine.Vector2(0f, 0f),
                                                                                                new Engine.Vector2(0f, 0f)));
                    currentTouchTarget = null;
                }
            }
        }

        /// <summary>
        /// Builds the event arguments from the gesture end point: it is converted from coordSpace
        /// to target space, then from target to stage for stagePos. Elapsed time, magnitude and
        /// swipe direction are adjusted per event type before the matching event is raised.
        /// </summary>
        private void DispatchGesture(GestureEventArgs.EventType type, TouchEventArgs touchEvent)
        {
            Engine.Vector2 pos = new Engine.Vector2(gestureVector.EndX, gestureVector.EndY);
            pos = GetPositionInCoordinateSpace(pos, coordSpace, target);

            Engine.Vector2 stagePos = GetPositionInCoordinateSpace(pos, target, stage);
            DisplayObject objectUnderPoint = GetObjectUnderPoint(pos);

            float currentTime = Ticker.Instance.GetElapsedTime();
            float elapsedTime = currentTime - startTime;
            float mag = gestureVector.Magnitude;
            // Radians to degrees; for example, an angle of π/2 becomes 90.
            float angle = gestureVector.Angle * 180f / (float)Math.PI;

            GestureEventArgs.SwipeDirection dir = GestureEventArgs.SwipeDirection.None;

            if (type == GestureEventArgs.EventType.SingleTap)
            {
                // A single tap reports how long the earlier tap was pressed, not the time since
                // the current touch began.
                elapsedTime = tapCandidate.Duration;
            }
            else if (type == GestureEventArgs.EventType.DoubleTap)
            {
                // A double tap reports the time since the first tap's touch-begin and the distance
                // between the first tap and the current end point.
                elapsedTime = currentTime - tapCandidate.StartTime;
                mag = Math.Abs(UIVector.GetMagnitude(gestureVector.EndX - tapCandidate.Position.X,
                                                        gestureVector.EndY - tapCandidate.Position.Y));
            }
            else if (type == GestureEventArgs.EventType.Swipe)
            {
                // Angles near -90 map to Up, near 0 to Right, near 90 to Down, and near 180 or
                // -180 to Left; the local names hold these reference angles.
                float up = -90f;
                float right = 90f;
                float down = 180f;
                float left = 0f;

                // Half the configured range on each side; with AngleRange 90, an angle of 30 falls
                // in -45..45 and gives Right. The checks run in order, so at exactly 45 the Right
                // range wins over Down.
                float error = config.Swipe.AngleRange * 0.5f;

                if (angle >= up - error && angle <= up + error)
                {
                    dir = GestureEventArgs.SwipeDirection.Up;
                }
                else if (angle >= left - error && angle <= left + error)
                {
                    dir = GestureEventArgs.SwipeDirection.Right;
                }
                else if (angle >= right - error && angle <= right + error)
                {
                    dir = GestureEventArgs.SwipeDirection.Down;
                }
                else if (angle >= down - error && angle <= down + error)
                {
                    dir = GestureEventArgs.SwipeDirection.Left;
                }
                else if (angle >= down * -1f - error && angle <= down * -1f + error)
                {
                    dir = GestureEventArgs.SwipeDirection.Left;
                }
            }

            GestureEventArgs e = new GestureEventArgs(type, true, true, pos, stagePos, objectUnderPoint, elapsedTime, mag, angle, dir);
            // Only the event matching the type is raised, and the null-conditional call skips it
            // when nothing is subscribed.
            switch (type)
            {
                case GestureEventArgs.EventType.Tap:
                    Tap?.Invoke(this, e);
                    break;

                case GestureEventArgs.EventType.SingleTap:
                    SingleTap?.Invoke(this, e);
                    break;

                case GestureEventArgs.EventType.DoubleTap:
                    DoubleTap?.Invoke(this, e);
                    break;

                case GestureEventArgs.EventType.Hold:
                    Hold?.Invoke(this, e);
                    break;

                case GestureEventArgs.EventType.Swipe:
                    Swipe?.Invoke(this, e);
                    break;
            }
        }

        /// <summary>
        /// Called with the touch event on move or release and with none from the ticker. Returns
        /// whether a gesture was captured, which also decides whether tracking continues; callers
        /// in this class ignore the return value.
        /// </summary>
        private bool CheckIfGestureOccured(TouchEventArgs touchEvent = null)
        {
            float currentTime = Ticker.Instance.GetElapsedTime();
            float elapsedTime = currentTime - startTime;
            // Only an END event takes the release branch; moves and ticks check hold and single
            // tap.
            bool isTouchup = touchEvent != null && touchEvent.Type == TouchType.END;
            bool dispatchedEvents = false;

            bool targetEventCaptured = false;

            if (isTouchup)
            {
                // The release point, in the same space as the gesture vector and the tap
                // candidate.
                Engine.Vector2 stagePos = GetTouchPosition(touchEvent);

                // Check swipe

                if (config.Swipe.DisplacementMin <= gestureVector.Magnitude && gestureVector.Magnitude <= config.Swipe.DisplacementMax &&
                    config.Swipe.DurationMin <= elapsedTime && elapsedTime <= config.Swipe.DurationMax)
                {
                    // A swipe needs both the start-to-end distance and the duration inside their
                    // ranges. The tap check below is independent, so one release can raise both
                    // swipe and tap if the ranges overlap.
                    DispatchGesture(GestureEventArgs.EventType.Swipe, touchEvent);
                    targetEventCaptured = true;
                }

                // Check tap
                if (elapsedTime <= config.Tap.DurationMax && greatestDisplacement <= config.Tap.DisplacementMax)
                {
                    // Tap fires on every qualifying release, before deciding whether it pairs into
                    // a double tap.
                    DispatchGesture(GestureEventArgs.EventType.Tap, touchEvent);

                    // Check double tap
                    bool pairTap = false;
                    if (tapCandidate.IsValid)
                    {
                        float displacement = Math.Abs(UIVector.GetMagnitude(stagePos.X - tapCandidate.Position.X,
                                                                                    stagePos.Y - tapCandidate.Position.Y));

                        // The window runs from the first tap's touch-begin. With DurationMax 0.3
                        // and a first tap beginning at 1.0, a release at 1.25 pairs, while a
                        // release at 1.4 does not and becomes the new candidate.
                        if (currentTime - tapCandidate.StartTime <= config.DoubleTap.DurationMax &&
                            displacement <= config.DoubleTap.DisplacementMax)
                        {
                            pairTap = true;
                            DispatchGesture(GestureEventArgs.EventType.DoubleTap, touchEvent);
                            tapCandidate.IsValid = false;
                            targetEventCaptured = true;
                        }
                        else
                        {
                            pairTap = false;
                        }
                    }

                    if (!pairTap)
                    {
                        // An unpaired tap replaces any older candidate; if a swipe was also
                        // captured on this release, the candidate is cleared again below.
                        tapCandidate = new TapCandidate
                        {
                            IsValid = true,
                            Position = stagePos,
                            StartTime = startTime,
                            Duration = elapsedTime
                        };
                    }
                }
                else
                {
                    // A release that is not a tap discards any pending tap, so no single or double
                    // tap follows.
                    tapCandidate.IsValid = false;
                }
            }
            else
            {
                // Check hold
                if (!hasDispatchedHold && (currentTime - startTime) >= config.Hold.DurationMin && greatestDisplacement <= config.Hold.DisplacementMax && isTouchDown)
                {
                    // Fires at most once per touch, only while the finger is down, once
                    // Hold.DurationMin has passed and the displacement stayed within
                    // Hold.DisplacementMax.
                    DispatchGesture(GestureEventArgs.EventType.Hold, touchEvent);
                    hasDispatchedHold = true;
                    targetEventCaptured = true;
                }

                // Check single tap
                if (tapCandidate.IsValid)
                {
                    // After release the gesture end stays at the release point, so ticks mostly
                    // trigger through time expiry; a new press that moves away triggers through
                    // distance.
                    float displacement = Math.Abs(UIVector.GetMagnitude(gestureVector.EndX - tapCandidate.Position.X,
                                                                                gestureVector.EndY - tapCandidate.Position.Y));

                    if (currentTime - tapCandidate.StartTime > config.DoubleTap.DurationMax ||
                        displacement > config.DoubleTap.DisplacementMax)
                    {
                        DispatchGesture(GestureEventArgs.EventType.SingleTap, touchEvent);
                        tapCandidate.IsValid = false;
                        // A single tap raised during a new press does not count as captured, so
                        // that press keeps being tracked.
                        targetEventCaptured = targetEventCaptured || !isTouchDown;
                    }
                }
            }

            // If an event was captured, disable tap candidate, because
            // no event will occur after the current one.
            if (targetEventCaptured)
            {
                // Clears the candidate, so no single tap can follow a captured swipe, double tap
                // or hold.
                tapCandidate.IsValid = false;
            }

            // Stop tracking the input if a gesture was captured or no further gestures are possible.
            dispatchedEvents = !targetEventCaptured &&
                               (((currentTime - startTime) < config.Hold.DurationMin && isTouchDown) ||
                                tapCandidate.IsValid);

            // Tracking continues only when nothing was captured and either the finger is still
            // down before Hold.DurationMin, or a tap is pending. Otherwise everything is
            // unsubscribed, so a release after a hold, or after a still-down touch outlives
            // Hold.DurationMin with no pending tap, produces no swipe or tap.
            if (!dispatchedEvents)
            {
                StopTrackingInput();
                StopTickerUpdate();
            }

            return targetEventCaptured;
        }
    }
}

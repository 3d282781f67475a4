/*
 * Recognizes tap, single tap, double tap, swipe and hold gestures from one touch on the target and
 * raises each one as an event. A touch begin on the target records the start point, start time and
 * touch ID, then subscribes to stage capture events and to the ticker. Moves and the end extend a
 * line from the start point and keep the greatest displacement seen. Each move, end and tick calls
 * CheckIfGestureOccured, which compares duration and displacement with the configuration and calls
 * DispatchGesture for each match. It unsubscribes everything once no further gesture is possible.
 * A tap is kept as a candidate, so a second tap can turn it into a double tap, or the ticker can
 * report it as a single tap once the double tap window has passed.
 */
using System;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Animation;

namespace Ixtarex.Engine.UI.Input
{
	internal class GestureTracker : InputHandler
	{
		public GestureConfiguration Configuration
		{
			get { return config; }
			set { config = value; }
		}

		public event GestureEventHandler Tap;
		public event GestureEventHandler SingleTap;
		public event GestureEventHandler DoubleTap;
		public event GestureEventHandler Swipe;
		public event GestureEventHandler Hold;

		/// <summary>
		/// Runs from the touch begin position to the latest touch position, in the space
		/// GetTouchPosition returns. Its magnitude and angle drive swipe detection and the event
		/// data.
		/// </summary>
		Line2D gestureLine;
		float startTime;
		/// <summary>
		/// The largest distance from the start seen during this touch. A finger that wanders off
		/// and comes back still fails the tap and hold displacement limits.
		/// </summary>
		float greatestDisplacement;
		Vector2 previousPosition;

		/// <summary>
		/// Stays -1 until the first touch. Moves and ends carrying any other ID are ignored, so
		/// only the finger that began the gesture shapes it.
		/// </summary>
		int touchID = -1;
		/// <summary>
		/// Guards against a second touch starting a gesture while one is already in progress.
		/// </summary>
		bool isTrackingInputs = false;
		/// <summary>
		/// Keeps the ticker subscription single, because StartTickerUpdate can be reached more than
		/// once.
		/// </summary>
		bool isUpdating = false;
		InteractiveObject currentTouchTarget;
		GestureConfiguration config = new GestureConfiguration();

		/// <summary>
		/// The last tap, waiting for a possible second tap. The default struct has IsValid false,
		/// so no candidate exists until a tap is stored.
		/// </summary>
		TapCandidate tapCandidate;
		/// <summary>
		/// Limits Hold to one dispatch per touch. It is reset on each touch begin.
		/// </summary>
		bool hasDispatchedHold;
		/// <summary>
		/// Set from touch begin until the end or StopTrackingInput. Hold requires it, and it keeps
		/// tracking alive in CheckIfGestureOccured.
		/// </summary>
		bool isTouchDown;

		public GestureTracker (InteractiveObject target = null) : base (target)
		{}

        internal override void InitializeInputHandlers()
        {
            base.InitializeInputHandlers();
            // The base class calls this only once the target is on the stage. From then on, a
            // touch begin on the target starts a gesture.
            if (target != null)
            {
                target.TouchBegin += Target_TouchBegin;
            }
        }

        internal override void RemoveInputHandlers()
        {
            base.RemoveInputHandlers();
            if (target != null)
            {
                target.TouchBegin -= Target_TouchBegin;
            }
            // Also drops the stage and ticker subscriptions, so no gesture keeps running after the
            // target leaves the stage or is released.
            StopTrackingInput();
            StopTickerUpdate();
        }
		
		public override void Kill ()
		{
			StopTrackingInput ();
			StopTickerUpdate ();
			
			base.Kill ();
		}
		
		private void Target_TouchBegin (object sender, TouchEventArgs touchEvent)
		{
			// A second finger touching down during a gesture is ignored.
			if (isTrackingInputs) {
				return;
			}
			
			currentTouchTarget = (InteractiveObject)touchEvent.Target;
			Vector2 position = GetTouchPosition (touchEvent);
			
			// Start and end begin at the same point, so the magnitude starts at zero.
			gestureLine.Start = position;
			gestureLine.End = position;
			
			// Ticker elapsed time is the clock for every duration checked against the
			// configuration.
			startTime = Ticker.Instance.GetElapsedTime ();
			hasDispatchedHold = false;
			
			greatestDisplacement = 0;
			previousPosition = position;
			
			touchID = touchEvent.TouchID;
			isTouchDown = true;
			
			StartTrackingInput ();
		}
		
		private void StartTrackingInput ()
		{
			if (isTrackingInputs) {
				return;
			}
			
			isTrackingInputs = true;
			
			// GetStage falls back to the target's stage when the cached stage has been cleared.
			if (stage == null) {
				stage = GetStage ();
			}

			// We listen to capture events in order to receive events that might otherwise be stopped
			stage.CaptureTouchMove += Stage_CaptureTouchMove;
			stage.CaptureTouchEnd += Stage_CaptureTouchEnd;
			
			// Over, hold and tap captures are only routed to Stage_CapturedTouch. That handler can
			// stop them from reaching other objects while the gesture is tracked.
			stage.CaptureTouchOver += Stage_CapturedTouch;
			stage.CaptureTouchHold += Stage_CapturedTouch;
			stage.CaptureTouchTap += Stage_CapturedTouch;
			
			// The ticker lets hold and single tap fire while no touch events arrive.
			StartTickerUpdate ();
		}
		
		/// <summary>
		/// Leaves the ticker running, so a pending tap candidate can still become a single tap
		/// after release. CheckIfGestureOccured stops both once nothing more can happen.
		/// </summary>
		private void StopTrackingInput ()
		{
			if (stage != null) {
				stage.CaptureTouchMove -= Stage_CaptureTouchMove;
				stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;
				
				stage.CaptureTouchOver -= Stage_CapturedTouch;
				stage.CaptureTouchHold -= Stage_CapturedTouch;
				stage.CaptureTouchTap -= Stage_CapturedTouch;
			}
			
			currentTouchTarget = null;
			isTouchDown = false;
			isTrackingInputs = false;
		}
		
		private void StartTickerUpdate ()
		{
			if (isUpdating) {
				return;
			}

			isUpdating = true;
			
			// We're using the ticker to check the gesture events independently from touch events
			Ticker.Instance.Tick += TickerUpdate;
		}
		
		private void StopTickerUpdate ()
		{
			isUpdating = false;
			Ticker.Instance.Tick -= TickerUpdate;
		}

		private void Stage_CaptureTouchMove (object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != touchID) {
				return;
			}

			Vector2 position = GetTouchPosition (touchEvent);

			gestureLine.End = position;
			// Magnitude is measured from the start point, so this keeps the farthest distance from
			// where the touch began.
			greatestDisplacement = Math.Max (greatestDisplacement, Math.Abs (gestureLine.Magnitude));
			previousPosition = gestureLine.End;

			// The event here is a move, not an end, so only the hold and single tap checks run.
			CheckIfGestureOccured (touchEvent);

			// The touch target gets one OUT event and is then cleared, so later moves do not send
			// it again.
			if (StopTouchEventsPropagation) {
				touchEvent.StopPropaggation ();

				if (currentTouchTarget != null) {
					currentTouchTarget.DispatchTouchOut (new TouchEventArgs (TouchEventArgs.TouchType.OUT, true, true, touchEvent.TouchID, touchEvent.PrimaryTouch, new Vector2 (), new Vector2 ()));
					currentTouchTarget = null;
				}
			}
		}
		
		
		private void TickerUpdate (object sender, EventArgs e)
		{
			CheckIfGestureOccured ();
		}

		private void Stage_CaptureTouchEnd (object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != touchID)
            {
				return;
			}

			InteractiveObject interactiveTarget = null;

			if (isTrackingInputs)
            {
				Vector2 position = GetTouchPosition (touchEvent);

				gestureLine.End = position;
				// Unlike a move, this measures the last step from previousPosition, not the
				// distance from the start point.
				greatestDisplacement = Math.Max (greatestDisplacement, Math.Abs (Line2D.GetMagnitude (gestureLine.End.X - previousPosition.X, gestureLine.End.Y - previousPosition.Y)));
				previousPosition = gestureLine.End;

				isTouchDown = false;
				// Captured before StopTrackingInput clears currentTouchTarget, so the OUT event
				// below can still reach it.
				interactiveTarget = currentTouchTarget;

				// Tracking stops first, so isTouchDown is false and the check that follows cannot
				// raise Hold. The ticker stays on for a pending tap candidate.
				StopTrackingInput ();
				CheckIfGestureOccured (touchEvent);
			}


			// This runs for a matching ID even when no longer tracking, so the end event is still
			// stopped.
			if (StopTouchEventsPropagation) {
				touchEvent.StopPropaggation ();

				if (interactiveTarget != null) {
					interactiveTarget.DispatchTouchOut (new TouchEventArgs (TouchEventArgs.TouchType.OUT, true, true, touchEvent.TouchID, touchEvent.PrimaryTouch, new Vector2 (), new Vector2 ()));
					interactiveTarget = null;
				}
			}
		}
		
		private void Stage_CapturedTouch (object sender, TouchEventArgs touchEvent)
		{
			if (StopTouchEventsPropagation) {
				touchEvent.StopPropaggation ();

				if (currentTouchTarget != null) {
					currentTouchTarget.DispatchTouchOut (new TouchEventArgs (TouchEventArgs.TouchType.OUT, true, true, touchEvent.TouchID, touchEvent.PrimaryTouch, new Vector2 (), new Vector2 ()));
					currentTouchTarget = null;
				}
			}
		}
		
		private void DispatchGesture (GestureEventArgs.EventType type, TouchEventArgs touchEvent)
		{			
			// The end point is moved from coordSpace into the target's space for the event
			// position, then into stage space for the global position.
			Vector2 position = gestureLine.End;
			position = GetPositionInCoordinateSpace (position, coordSpace, target);

			Vector2 globalPosition = GetPositionInCoordinateSpace (position, target, stage);
			DisplayObject displayObject = GetObjectUnderPoint (position);

			float currentTime = Ticker.Instance.GetElapsedTime ();
			float duration = currentTime - startTime;
			float displacement = gestureLine.Magnitude;
			// The angle is converted from radians to degrees. The swipe bands below compare it
			// with -90 for up, 90 for down, 0 for right and ±180 for left.
			float angle = gestureLine.Angle * 180 / (float)Math.PI;
			GestureEventArgs.SwipeDirection swipeDirection = GestureEventArgs.SwipeDirection.None;

			// SingleTap reports how long the first tap lasted. DoubleTap reports the time from the
			// first tap's start to now and the distance between the two taps.
			if (type == GestureEventArgs.EventType.SingleTap) {
				duration = tapCandidate.Duration;
			} else if (type == GestureEventArgs.EventType.DoubleTap) {
				duration = currentTime - tapCandidate.StartTime;
				displacement = Math.Abs (Line2D.GetMagnitude (gestureLine.End.X - tapCandidate.Position.X, gestureLine.End.Y - tapCandidate.Position.Y));
			}
			
			// For example, an AngleRange of 60 gives halfRange 30. Then -100 lies in -120..-60 and
			// is Up, 170 lies in 150..210 and is Left, and -170 matches Left through the -180
			// band. An angle of 45 matches no band and stays None.
			if (type == GestureEventArgs.EventType.Swipe) {
				float upAngle = -90;
				float downAngle = 90;
				float leftAngle = 180;
				float rightAngle = 0;
				float halfRange = config.Swipe.AngleRange * 0.5f;

				if (angle >= upAngle - halfRange && angle <= upAngle + halfRange) {
					swipeDirection = GestureEventArgs.SwipeDirection.Up;
				} else if (angle >= rightAngle - halfRange && angle <= rightAngle + halfRange) {
					swipeDirection = GestureEventArgs.SwipeDirection.Right;
				} else if (angle >= downAngle - halfRange && angle <= downAngle + halfRange) {
					swipeDirection = GestureEventArgs.SwipeDirection.Down;
				} else if (angle >= leftAngle - halfRange && angle <= leftAngle + halfRange) {
					swipeDirection = GestureEventArgs.SwipeDirection.Left;
				} else if (angle >= leftAngle * -1 - halfRange && angle <= leftAngle * -1 + halfRange) {
					swipeDirection = GestureEventArgs.SwipeDirection.Left;
				} 
			}
            GestureEventArgs gestureEvent = new GestureEventArgs(type, true, true, position, globalPosition, displayObject, duration, displacement, angle, swipeDirection);

            switch (type)
            {
                case GestureEventArgs.EventType.Tap:
                    Tap?.Invoke(this, gestureEvent);
                    break;

                case GestureEventArgs.EventType.SingleTap:
                    SingleTap?.Invoke(this, gestureEvent);
                    break;

                case GestureEventArgs.EventType.DoubleTap:
                    DoubleTap?.Invoke(this, gestureEvent);
                    break;

                case GestureEventArgs.EventType.Hold:
                    Hold?.Invoke(this, gestureEvent);
                    break;

                case GestureEventArgs.EventType.Swipe:
                    Swipe?.Invoke(this, gestureEvent);
                    break;
            }
		}

		/// <summary>
		/// A null touchEvent, as from the ticker, is never treated as an end. Returns true when a
		/// swipe, double tap, hold or single tap was raised in this pass.
		/// </summary>
		bool CheckIfGestureOccured (TouchEventArgs touchEvent = null)
		{
			float currentTime = Ticker.Instance.GetElapsedTime ();
			float duration = currentTime - startTime;
			
			bool isTouchEnd = touchEvent != null && 
				touchEvent.Type == TouchEventArgs.TouchType.END;
			
			bool isEventHandled = false;
			
			if (isTouchEnd) {
				Vector2 position = GetTouchPosition (touchEvent);

				// Swipe needs the straight start-to-end distance and the duration to fall inside
				// the configured windows. The tap check below is independent, so one release can
				// raise both.
				if (config.Swipe.DisplacementMin <= gestureLine.Magnitude && gestureLine.Magnitude <= config.Swipe.DisplacementMax &&
					config.Swipe.DurationMin <= duration && duration <= config.Swipe.DurationMax) {
					
					DispatchGesture (GestureEventArgs.EventType.Swipe, touchEvent);

					isEventHandled = true;
				}
				
				// For example, with Tap.DurationMax 0.3 and DisplacementMax 10, a release at 0.2
				// that never moved more than 5 from the start is a tap.
				if (duration <= config.Tap.DurationMax && greatestDisplacement <= config.Tap.DisplacementMax) {

					DispatchGesture (GestureEventArgs.EventType.Tap, touchEvent);
				
					bool hasDispatchedDoubleTap = false;
					// For example, if the first tap began at 1.0 and this one ends at 1.35 with
					// DoubleTap.DurationMax 0.4, then 0.35 ≤ 0.4 and a DoubleTap follows the Tap.
					// Otherwise this tap replaces the candidate.
					if (tapCandidate.IsValid) {
						float displacement = Math.Abs (Line2D.GetMagnitude (position.X - tapCandidate.Position.X, position.Y - tapCandidate.Position.Y));
						float timeSinceCandidate = currentTime - tapCandidate.StartTime;

						if (timeSinceCandidate <= config.DoubleTap.DurationMax && displacement <= config.DoubleTap.DisplacementMax) {
							hasDispatchedDoubleTap = true;

							DispatchGesture (GestureEventArgs.EventType.DoubleTap, touchEvent);

							tapCandidate.IsValid = false;
							isEventHandled = true;
						} else {
							hasDispatchedDoubleTap = false;
						}
					}
					
					if (!hasDispatchedDoubleTap) {
						tapCandidate = new TapCandidate {
							IsValid = true,
							Position = position,
							StartTime = startTime,
							Duration = duration
						};
					}
				} else {
					// A touch that ran too long or moved too far cancels any pending candidate, so
					// no single tap follows it.
					tapCandidate.IsValid = false;
				}
			} else {
				// Runs on moves and ticks. Hold fires once the finger has stayed down for
				// Hold.DurationMin without ever moving past Hold.DisplacementMax.
				if (!hasDispatchedHold) {
					if (duration >= config.Hold.DurationMin) {
						if (greatestDisplacement <= config.Hold.DisplacementMax && isTouchDown) {

							DispatchGesture (GestureEventArgs.EventType.Hold, touchEvent);

							hasDispatchedHold = true;
							isEventHandled = true;
						}
					}
				}
				
				// The candidate becomes a SingleTap once its double tap window has passed, or once
				// the current point is too far from it for a double tap.
				if (tapCandidate.IsValid) {
					float displacement = Math.Abs (Line2D.GetMagnitude (gestureLine.End.X - tapCandidate.Position.X, gestureLine.End.Y - tapCandidate.Position.Y));
					
					if (currentTime - tapCandidate.StartTime > config.DoubleTap.DurationMax ||
						displacement > config.DoubleTap.DisplacementMax) {
						
						DispatchGesture (GestureEventArgs.EventType.SingleTap, touchEvent);

						tapCandidate.IsValid = false;
						
						isEventHandled = true;
					}
				}
			}
			
			// Any gesture handled in this pass clears the candidate. That includes a candidate
			// just stored by a tap that also matched as a swipe, so no single or double tap
			// follows it.
			if (isEventHandled) {
				tapCandidate.IsValid = false;
			}

			// Tracking continues only when nothing was handled and either the finger is still down
			// inside the hold or swipe time window, or a candidate is waiting. After a plain tap
			// release, isTouchDown is false but the candidate keeps the ticker on until the single
			// tap fires.
			bool shouldContinue = !isEventHandled && ((isTouchDown && (duration < config.Hold.DurationMin || duration < config.Swipe.DurationMax)) || tapCandidate.IsValid);
			
			if (!shouldContinue) {
				StopTrackingInput ();
				StopTickerUpdate ();
			}

            return isEventHandled;
		}

		/// <summary>
		/// A struct, so assigning tapCandidate.IsValid changes the field in place.
		/// </summary>
		struct TapCandidate
		{
			internal Vector2 Position;
			internal float Duration;
			/// <summary>
			/// The touch begin time of the tap, not its release time. The double tap window is
			/// measured from here.
			/// </summary>
			internal float StartTime;
			internal bool IsValid;
		}
	}
}

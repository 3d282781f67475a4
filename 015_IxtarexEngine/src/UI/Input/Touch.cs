/*
 * Follows one touch's position on the target and keeps moving it after release as a throw slowed
 * by Friction. StartTrackingInput takes a BEGIN event, records its ID and subscribes to stage
 * capture events and the ticker. Moves and the end only update the raw position. Update runs on
 * each tick: while tracking, it eases X and Y toward the raw position using Smoothing and records
 * the speed. After release it applies the stored speed, decays it by Friction, and calls
 * StopUpdate, which raises End, once the per-tick step is below the minimum displacement.
 * TransferFrom copies another Touch's state so tracking continues in this instance.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Input
{
	internal class Touch : InputHandler
	{
		public bool IsDown { get; set; }
		/// <summary>
		/// Reports whether the ticker update is subscribed. Setting false deactivates the touch;
		/// setting true has no effect.
		/// </summary>
		public bool IsActive { 
			get { return isUpdating; } 
			set {
				if (!value) {
					Deactivate ();
				}
			}
		}

		public float X { get; set; }
		public float Y { get; set; }
		
		public Vector2 Position
		{
			get { return new Vector2 (X, Y); }
		}

		public float Smoothing { get; set; }

		/// <summary>
		/// The fraction of speed kept per reference update interval, in [0, 1). For example, 0.9
		/// keeps 90% of the speed each interval, and 0 stops the throw after one step.
		/// </summary>
		public float Friction {
			get { return friction;}
			set { 
				if (value < 0) {
					throw new ArgumentOutOfRangeException (string.Format ("Please Keep Friction above or equal to 0 (stops instantly) and below 1 (neverending throw) (trying to set it to {0})", value));
				}
				if (value >= 1) {
					throw new ArgumentOutOfRangeException (string.Format ("Please Keep Friction above or equal to 0 (stops instantly) and below 1 (neverending throw) (trying to set it to {0})", value));
				}
				
				friction = value;
			}
		}

		public int ID { get; set; }
		

		public event TouchEventHandler Down;
		public event TouchEventHandler Move;
		public event TouchEventHandler Up;
		public event TouchEventHandler End;
		
		bool isTrackingInput;
		bool isUpdating;

		/// <summary>
		/// The raw latest touch position. X and Y are the smoothed or thrown values shown to
		/// listeners.
		/// </summary>
		Vector2 position;

		float previousUpdateTime;
		float friction;
		
		/// <summary>
		/// The distance applied to X and Y in the last Update. Update stops the throw once both
		/// fall below the minimum displacement.
		/// </summary>
		float vx;
		float vy;
		
		/// <summary>
		/// Velocity per unit of ticker time. It is measured while tracking and decays by Friction
		/// after release.
		/// </summary>
		float speedX;
		float speedY;
		
		internal Touch (InteractiveObject target = null) : base(target)
		{
			X = 0;
			Y = 0;

			vx = vy = 0;
			ID = -1;
			isTrackingInput = false;
		}
		
		public override void Kill ()
		{
			Deactivate ();
			
			base.Kill ();
		}
		
		/// <summary>
		/// Gets the predicted end position. Only of use when .IsDown is false.
		/// </summary>
		/// <returns>The predicted end position.</returns>
		/// <param name="duration">Duration.</param>
		public Vector2 GetPredictedEndPosition(out float duration) {
			// Simulates the release decay one reference interval at a time. For example, with
			// speed 100, an interval of 0.1 and Friction 0.5, the steps are 10, 5, 2.5, and so on,
			// until a step falls below the minimum displacement. Their sum is added to X and Y.
			Vector2 predictedPosition = new Vector2 (X, Y);

			float v = Math.Min (Friction, 0.999f);

			float ssX = speedX;
			float ssY = speedY;

			float svx = ssX * GlobalConfiguration.referenceUpdateInterval;
			float svy = ssY * GlobalConfiguration.referenceUpdateInterval;
			
			float vxTotal = 0;
			float vyTotal = 0;

            if (v >= 1)
            {
                v = 0.999f;
            }

            duration = 0;

			while (Math.Abs (svx) >= GlobalConfiguration.minimumDisplacement || Math.Abs (svy) >= GlobalConfiguration.minimumDisplacement) {
				ssX *= v;
				ssY *= v;

				vxTotal += svx;
				vyTotal += svy;

				duration += GlobalConfiguration.referenceUpdateInterval;

				svx = ssX * GlobalConfiguration.referenceUpdateInterval;
				svy = ssY * GlobalConfiguration.referenceUpdateInterval;
			}

			predictedPosition.X += vxTotal;
			predictedPosition.Y += vyTotal;

			return predictedPosition;
		}

		internal void Deactivate ()
		{
			ID = -1;
			IsDown = false;
			isTrackingInput = false;
			vx = vy = 0;
			
			StopTickUpdate ();

			if (stage != null) {
				stage.CaptureTouchMove -= Stage_CaptureTouchMove;
				stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;
				
				stage.CaptureTouchOver -= Stage_CapturedTouch;
				stage.CaptureTouchTap -= Stage_CapturedTouch;
				stage.CaptureTouchHold -= Stage_CapturedTouch;
			}
		}
		
		internal override void InitializeInputHandlers ()
		{
			base.InitializeInputHandlers ();
		}
		
		internal override void RemoveInputHandlers ()
		{
			base.RemoveInputHandlers();
			StopTrackingInput(null, null);
			StopTickUpdate ();
		}
		
		internal void StartTrackingInput (object sender = null, TouchEventArgs touchEvent = null)
		{
			if (isTrackingInput) {
				return;
			}

			IsDown = true;
			isTrackingInput = true;
			// The ID and position come from the event, so a BEGIN event must be passed here.
			ID = touchEvent.TouchID;
			position = GetTouchPosition (touchEvent);
			
			// Throws when neither a cached stage nor the target's stage exists, since the capture
			// subscriptions below need one.
			if (stage == null) {
                if (target.Stage == null)
                {
                    throw new NullReferenceException(string.Format("Target.Stage is null in {0}.", GetType()));
                }
                stage = target.Stage;
			}

			stage.CaptureTouchMove += Stage_CaptureTouchMove;
			stage.CaptureTouchEnd += Stage_CaptureTouchEnd;
			
			stage.CaptureTouchOver += Stage_CapturedTouch;
			stage.CaptureTouchTap += Stage_CapturedTouch;
			stage.CaptureTouchHold += Stage_CapturedTouch;
			
			if (!isUpdating) {
				StartTickUpdate ();
			}
			
			previousUpdateTime = Ticker.Instance.GetElapsedTime ();
			
			// Velocity is reset and X and Y jump to the touch point, so smoothing starts from
			// where the finger landed.
			vx = vy = 0;
			X = LockXAxis ? 0 : position.X;
			Y = LockYAxis ? 0 : position.Y;
			
			if (Down != null) {
				Down (this, touchEvent);
			}
			
			// Runs once immediately, so Move fires on touch down without waiting for a tick.
			Update ();
		}
		
		/// <summary>
		/// Stops following input but leaves the ticker on, so Update continues the throw from the
		/// last measured speed.
		/// </summary>
		internal void StopTrackingInput (object sender = null, TouchEventArgs touchEvent = null)
		{
			if (stage != null) {
				stage.CaptureTouchMove -= Stage_CaptureTouchMove;
				stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;
				
				stage.CaptureTouchOver -= Stage_CapturedTouch;
				stage.CaptureTouchTap -= Stage_CapturedTouch;
				stage.CaptureTouchHold -= Stage_CapturedTouch;
			}
			
			isTrackingInput = false;
			IsDown = false;
		}

		private void Stage_CapturedTouch (object sender, TouchEventArgs touchEvent)
		{
			if (StopTouchEventsPropagation) {
				touchEvent.StopPropaggation ();
			}
		}

		internal override void DereferenceTarget ()
		{
			// Runs before the base clears the stage, so the capture handlers can still be removed
			// from it.
			StopTrackingInput (null, null);
			base.DereferenceTarget ();
		}

		internal void TransferFrom (Touch touch)
		{
			ID = touch.ID;
			IsDown = touch.IsDown;
			
			if (stage != null) {
				stage.CaptureTouchMove -= Stage_CaptureTouchMove;
				stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;
				
				stage.CaptureTouchOver -= Stage_CapturedTouch;
				stage.CaptureTouchTap -= Stage_CapturedTouch;
				stage.CaptureTouchHold -= Stage_CapturedTouch;
			}
			
			StopTickUpdate ();
			isTrackingInput = false;
			
			// Re-runs StartTrackingInput when the source was tracking, which subscribes to the stage
			// again under the transferred ID.
			if (touch.isTrackingInput && touch.isTrackingInput != isTrackingInput) {
				// A BEGIN event built from the source's ID and position starts tracking here.
				// Otherwise the ticker is resumed if the source was still throwing.
				StartTrackingInput (touch, new TouchEventArgs(TouchEventArgs.TouchType.BEGIN, true, true, touch.ID, false, new Vector2 (), touch.position));
			} else if (touch.isUpdating) {
				StartTickUpdate ();
			}
			
			LockXAxis = touch.LockXAxis;
			LockYAxis = touch.LockYAxis;
			
			// Copied after tracking restarts, so these values replace those StartTrackingInput set
			// from the synthesized event.
			X = LockXAxis ? 0 : touch.X;
			Y = LockYAxis ? 0 : touch.Y;
			
			position = touch.position;
			vx = touch.vx;
			vy = touch.vy;
			speedX = touch.speedX;
			speedY = touch.speedY;
		}
		
		void Update (object sender = null, EventArgs e = null)
		{
			float currentTime = Ticker.Instance.GetElapsedTime ();
			
			float diff = currentTime - previousUpdateTime;
			
			// Keeps the speed division below from dividing by zero when two updates share a
			// timestamp.
			if (diff == 0) {
				diff = 0.0000000001f;
			}
			
			previousUpdateTime = currentTime;
			

			// Friction is raised to the number of reference intervals that elapsed, so decay does
			// not depend on tick rate. For example, Friction 0.9 over two intervals gives 0.81.
			float v = Math.Min ((float)Math.Pow (Friction, diff / GlobalConfiguration.referenceUpdateInterval), 0.999f);

			// If touch is still updating, go
			if (isTrackingInput) {
				
				// Smoothing is scaled the same way. A value outside (0, 1) skips smoothing, so X
				// and Y jump straight to the touch position.
				float sv = (float)Math.Pow (Smoothing, diff / GlobalConfiguration.referenceUpdateInterval);
				
				vx = position.X - X;
				vy = position.Y - Y;

				// Speed is taken from the full gap before smoothing, so a throw starts at the
				// finger's real speed.
				speedX = vx / diff;
				speedY = vy / diff;
				
				if (sv > 0 && sv < 1) {
					vx *= sv;
					vy *= sv;
				}
			} 
			// Else, do the throw/slide
			else
			{
				vx = speedX * diff;
				vy = speedY * diff;

				speedX *= v;
				speedY *= v;
			}
			
			X += vx;
			Y += vy;
			
			if (Move != null) {
				Move (this, new TouchEventArgs(TouchEventArgs.TouchType.MOVE, true, true, ID, false, new Vector2 (), position));
			}
			

			// Only a released touch stops, and only once both axes move less than the minimum
			// displacement in a tick.
			if (!isTrackingInput && Math.Abs (vx) < GlobalConfiguration.minimumDisplacement && Math.Abs (vy) < GlobalConfiguration.minimumDisplacement) {
                StopUpdate ();
			}
		}

		/// <summary>
		/// Stops updating this Touch object
		/// </summary>
		internal void StopUpdate() {

			if (stage != null) {
				stage.CaptureTouchMove -= Stage_CaptureTouchMove;
				stage.CaptureTouchEnd -= Stage_CaptureTouchEnd;
				
				stage.CaptureTouchOver -= Stage_CapturedTouch;
				stage.CaptureTouchTap -= Stage_CapturedTouch;
				stage.CaptureTouchHold -= Stage_CapturedTouch;
			}

			StopTickUpdate ();

		    // End is raised once the throw has settled, not when the finger lifts. Up marks the
		    // lift.
		    End?.Invoke(this, new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, ID, false, new Vector2(), position));
		}
		
		void StartTickUpdate ()
		{
			if (isUpdating) {
				return;
			}

			Ticker.Instance.Tick += Update;
			isUpdating = true;
		}
		
		void StopTickUpdate ()
		{
			Ticker.Instance.Tick -= Update;
			isUpdating = false;
		}

		private void Stage_CaptureTouchMove (object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != ID) {
				return;
			}

			// Only the raw position is stored. Update moves X and Y on the next tick.
			position = GetTouchPosition (touchEvent);

			if (StopTouchEventsPropagation) {
				touchEvent.StopPropaggation ();
			}
		}

		private void Stage_CaptureTouchEnd (object sender, TouchEventArgs touchEvent)
		{
			if (touchEvent.TouchID != ID) {
				return;
			}

			position = GetTouchPosition (touchEvent);

			// Tracking stops before Up is raised, so the throw begins on the following ticks.
			StopTrackingInput (sender, touchEvent);

			if (touchEvent == null) {
				touchEvent = new TouchEventArgs(TouchEventArgs.TouchType.END, true, true, ID, false, new Vector2 (), position);
			}

			if (StopTouchEventsPropagation) {
				touchEvent.StopPropaggation ();
			}

			Up?.Invoke(this, touchEvent);

            if (StopTouchEventsPropagation)
            {
                touchEvent.StopPropaggation();
            }
        }

		public delegate void TouchEventHandler(object sender, TouchEventArgs e);
	}
}

/*
 * Base class for input handlers bound to an InteractiveObject target. It follows the target on and
 * off the stage, caches the stage and a coordinate space (the target's parent), and calls
 * InitializeInputHandlers when the target is on the stage. It calls RemoveInputHandlers when the
 * target leaves the stage or is dereferenced. Subclasses override these two hooks to subscribe and
 * unsubscribe. It also turns stage positions into the handler's coordinate space and applies the
 * axis locks.
 */
using System;
using Ixtarex.Engine.UI.Flash.Display;
using System.ComponentModel;

namespace Ixtarex.Engine.UI.Input
{
	public class InputHandler
	{
        [Browsable(false)]
		public InteractiveObject Target { get { return target; } set { SetTarget (value); } }

		public virtual bool StopTouchEventsPropagation {
			get { return stopTouchEventsPropagation; }
			set { stopTouchEventsPropagation = value; }
		}
        
		public virtual bool LockXAxis { get; set; }
		
		public virtual bool LockYAxis { get; set; }
		
		/// <summary>
		/// True by default, so subclasses stop the touch events they capture unless this is turned
		/// off.
		/// </summary>
		protected bool stopTouchEventsPropagation = true;

		internal Stage stage;
		internal DisplayObject coordSpace;
		internal InteractiveObject target;

		public InputHandler (InteractiveObject target = null)
		{
			SetTarget (target);

			FlashEngine.Instance.OnObjectCreated (this);
		}
		
		internal virtual void SetTarget (InteractiveObject value)
		{
			// Casting to object compares references directly, bypassing any overloaded equality.
			if ((object)target == (object)value) {
				return;
			}

			if (target != null) {
				DereferenceTarget ();
			}

			target = value;

			if (target != null) {
				// A target not yet on the stage waits for AddedToStage. That handler and
				// Target_RemovedFromStage swap subscriptions, so only one of the two stage events
				// is watched at a time.
				if (target.Stage != null) {
					stage = target.Stage;
					target.RemovedFromStage += Target_RemovedFromStage;

					coordSpace = target.Parent;

					InitializeInputHandlers ();
				} 
				else {
					target.AddedToStage += Target_AddedToStage;
				}
			}
		}
		
		internal virtual void DereferenceTarget ()
		{
			// Runs while target and stage are still set, so subclasses can unsubscribe from them.
			RemoveInputHandlers ();
			if (target != null) {
				target.RemovedFromStage -= Target_RemovedFromStage;
				target.AddedToStage -= Target_AddedToStage;

				target = null;
			}

			coordSpace = null;
			stage = null;
		}
		
		internal virtual void Target_AddedToStage (object sender, EventArgs e)
		{
			target.AddedToStage -= Target_AddedToStage;
			target.RemovedFromStage += Target_RemovedFromStage;
			
			if (target.Stage != null) {
				stage = target.Stage;
			}

			coordSpace = target.Parent;

			InitializeInputHandlers ();
		}

		internal virtual void Target_RemovedFromStage (object sender, EventArgs e)
		{
			target.RemovedFromStage -= Target_RemovedFromStage;
			target.AddedToStage += Target_AddedToStage;

			RemoveInputHandlers ();
			coordSpace = null;
			stage = null;
		}

		public virtual void Kill ()
		{
			DereferenceTarget ();
		}

		internal Vector2 GetPositionInCoordinateSpace(Vector2 position, DisplayObject from, DisplayObject to = null) {

			// The same object, or both null, returns the position unchanged. A null destination
			// returns global coordinates.
			if ((object)from != (object)to)
			{
				position = from.LocalToGlobal (position);

				if (to != null)
				{
					position = to.GlobalToLocal (position);
				}
			}

			return position;
		}
		
		internal Vector2 GetTouchPosition (TouchEventArgs touchEvent)
		{
			Vector2 position = touchEvent.StagePos;

			DisplayObject coordinateSpace = GetCoordSpace ();
			Stage stage = GetStage ();

			if (coordinateSpace != null && stage != null) {
				position = GetPositionInCoordinateSpace (position, stage, coordinateSpace);
			}
			
			// The locks zero an axis after conversion, so a locked axis always reads 0.
			if (LockXAxis)
			{
				position.X = 0;
			}

			if (LockYAxis)
			{
				position.Y = 0;
			}
			
			return position;
		}

		internal DisplayObject GetObjectUnderPoint(Vector2 position) {
			return GetStage().GetObjectUnderPoint (GetCoordSpace().LocalToGlobal (position));
		}
		
		internal virtual void InitializeInputHandlers ()
		{
		}
		
		internal virtual void RemoveInputHandlers ()
		{
		}

		/// <summary>
		/// Falls back to the target and caches it. After that, the target stays the coordinate
		/// space until coordSpace is cleared.
		/// </summary>
		internal DisplayObject GetCoordSpace()
		{
			if (coordSpace != null)
			{
				return coordSpace;
			}
			
			if (target != null)
			{
				coordSpace = target;
				
				return coordSpace;
			}
			
			return stage;
		}

		internal Stage GetStage()
		{
			if (stage != null)
			{
				return stage;
			}

			if (target != null && target.Stage != null)
			{
				stage = target.Stage;
				return stage;
			}

			return null;
		}
	}
}

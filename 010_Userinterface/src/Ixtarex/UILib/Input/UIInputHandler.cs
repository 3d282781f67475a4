using System;
using Ixtarex.Engine.UI.Flash.Display;


namespace Ixtarex.UILib.Input
{
    /// <summary>
    /// Base for handlers bound to one target. It keeps the target, its stage and the coordinate
    /// space used for positions, and kills itself when the target leaves the stage.
    /// </summary>
    public class UIInputHandler
    {
        public Engine.UI.Flash.Display.InteractiveObject Target
        {
            get
            {
                return target;
            }
            set
            {
                SetTarget(value);
            }
        }
        /// <summary>
        /// Used to toggle stop touch events propagation.
        /// </summary>
        public virtual bool StopTouchEventsPropagation
        {
            get { return stopTouchEventsPropagation; }
            set { stopTouchEventsPropagation = value; }
        }

        internal Stage stage;
        internal DisplayObject coordSpace;
        internal InteractiveObject target;

        /// <summary>
        /// Propagation is stopped by default.
        /// </summary>
        protected bool stopTouchEventsPropagation = true;

        public UIInputHandler(InteractiveObject target = null)
        {
            SetTarget(target);
            // Registers the handler with the engine.
            Engine.FlashEngine.Instance.OnObjectCreated(this);
        }

        /// <summary>
        /// Called when a new value is set to 'target'.
        /// </summary>
        internal virtual void SetTarget(InteractiveObject value)
        {
            // Setting the same target again is ignored, so handlers are not subscribed twice.
            if (target == value)
            {
                return;
            }

            if (target != null)
            {
                // Remove old handlers.
                DereferenceTarget();
            }
                
            target = value;
            if (value != null)
            {
                // The stage field is left as is when the new target is off-stage. GetStage
                // resolves it later.
                if (value.Stage != null)
                {
                    stage = value.Stage;
                }

                // Add target handlers.
                value.RemovedFromStage += Target_RemovedFromStage;

                // Positions default to the parent of the target. A target with no parent falls
                // back to the target itself in GetCoordSpace.
                coordSpace = value.Parent;

                // Runs only for a non-null target, because the base implementation throws on null.
                InitializeInputHandlers();
            }
        }

        /// <summary>
        /// Remove any references to 'stage' and 'target'.
        /// </summary>
        internal virtual void DereferenceTarget()
        {
            if (target != null)
            {
                // Remove target handlers.
                target.RemovedFromStage -= Target_RemovedFromStage;

                // Only RemovedFromStage is removed here. Subclasses that subscribe to more events
                // on the target have to remove them themselves.
                target = null;
            }

            coordSpace = null;
            stage = null;
        }

        /// <summary>
        /// Event handler for when the target is removed from the stage (kill the instance)
        /// </summary>
        internal virtual void Target_RemovedFromStage(Object sender, EventArgs e)
        {
            // Removal from the stage ends the handler for good. Attaching it again means setting
            // Target again.
            Kill();
        }

        /// <summary>
        /// Remove references to 'stage', 'target' and the event listeners used by the component.
        /// </summary>
        public virtual void Kill()
        {
            DereferenceTarget();
        }

        /// <summary>
        /// Transforms a position vector from one coordinate space to another.
        /// </summary>
        /// <param name="position"> Vector in 'from' coordinate space. </param>
        /// <param name="from"> Origin coordinate space. </param>
        /// <param name="to"> Target coordinate space, if null the stage will be used. </param>
        /// <returns> Vector in 'to' coordinate space. </returns>
        internal Engine.Vector2 GetPositionInCoordinateSpace(Engine.Vector2 position, DisplayObject from, DisplayObject to = null)
        {
            // Identical spaces skip the transform. A null from throws unless to is also null.
            if (from != to)
            {
                position = from.LocalToGlobal(position);

                if (to != null)
                {
                    position = to.GlobalToLocal(position);
                }
            }

            return position;
        }

        /// <summary>
        /// Returns the touch position in the display object's coordinate space.
        /// (Default coordinate space is 'target')
        /// </summary>
        internal Engine.Vector2 GetTouchPosition(TouchEventArgs touchEvent)
        {
            Engine.Vector2 pos = touchEvent.StagePos;

            DisplayObject space = GetCoordSpace();
            Stage stage = GetStage();

            // When no space or stage is found the stage position is returned unchanged. GetStage
            // throws instead of returning null when the target is not on a stage.
            if (space != null && stage != null)
            {
                pos = GetPositionInCoordinateSpace(pos, stage, space);
            }
            
            return pos;
        }

        /// <summary>
        /// Returns the Flash.Display object at a point relative to the current coordinate space.
        /// (Default coordinate space is 'target')
        /// </summary>
        internal DisplayObject GetObjectUnderPoint(Engine.Vector2 position)
        {
            // position must be in GetCoordSpace. Both calls throw if no stage can be found.
            return GetStage().GetObjectUnderPoint(GetCoordSpace().LocalToGlobal(position));
        }

        internal virtual void InitializeInputHandlers()
        {
            if (target == null)
            {
                throw new NullReferenceException("Target is null in InputHandler");
            }
        }

        /// <summary>
        /// Returns the coordinate space of the instance. ('coordSpace' or 'target' are returned or stage if everything else fails)
        /// </summary>
        internal DisplayObject GetCoordSpace()
        {
            if (coordSpace != null)
            {
                return coordSpace;
            }
            else if (target != null)
            {
                // The target is cached as coordSpace, so later calls keep using it even if the
                // target gains a parent.
                coordSpace = target;
                return coordSpace;
            }
            else
            {
                // This may be null when there is neither a target nor a stage.
                return stage;
            }
        }

        /// <summary>
        /// Returns the current stage reference or if available a new stage reference from 'target'.
        /// If target is invalid too, a NullReferenceExcveption is thrown.
        /// </summary>
        /// <returns> Valid stage reference. </returns>
        internal Stage GetStage()
        {
            if (stage != null)
            {
                return stage;
            }
            else if (target != null && target.Stage != null)
            {
                stage = target.Stage;
                return stage;
            }
            else
            {
                throw new NullReferenceException("Stage is null in InputHandler.");
            }
        }
    }
}

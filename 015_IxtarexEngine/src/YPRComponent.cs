/*
 * Keeps yaw, pitch and roll angles and writes their combined quaternion to a target's local or
 * world rotation. Each angle setter applies at once when AutoApply is on and no batch is open.
 * BeginChanges/EndChanges defer that work so several angles produce a single Apply. The changed
 * flag records pending edits, so an Apply skipped while batching or while AutoApply is off can run
 * later.
 */
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Component( "Gameplay/Yaw Pitch Roll Rotation" )]
    public class YPRComponent: Component, IFastAccess
    {
        private Angle yaw;
        private Angle pitch;
        private Angle roll;
        private bool autoApply = true;
        private bool changed;

        private bool batching;

        public GameObject Target { get; set; }

        /// <summary>
        /// Falls back to the component's own GameObject when Target is null.
        /// </summary>
        public GameObject EffectiveTarget { get { return Target ?? GameObject; } }

        public Angle Yaw
        {
            get { return yaw; }
            set { SetAndApply( ref yaw, value ); }
        }

        public Angle Pitch
        {
            get { return pitch; }
            set { SetAndApply( ref pitch, value ); }
        }

        public Angle Roll
        {
            get { return roll; }
            set { SetAndApply( ref roll, value ); }
        }

        public bool ApplyToWorldRotation { get; set; }

        public bool AutoApply
        {
            get { return autoApply; }
            set
            {
                // Only the transition to true can flush pending changes.
                if( autoApply == value )
                    return;

                autoApply = value;

                if( autoApply && changed )
                    Apply();
            }
        }

        public void Apply()
        {
            // The stored angles are used, so a manual call also writes values set while AutoApply
            // was off.
            var rotation = Quaternion.FromYawPitchRoll( Yaw, Pitch, Roll );

            var target = EffectiveTarget;

            if( ApplyToWorldRotation )
                target.WorldRotation = rotation;
            else
                target.LocalRotation = rotation;

            // Cleared so EndChanges and AutoApply do not apply again without a new edit.
            changed = false;
        }

        public void SetYawPitchRoll( Angle yaw, Angle pitch, Angle roll )
        {
            // Batching means setting three new angles produces one Apply instead of three.
            BeginChanges();

            Yaw = yaw;
            Pitch = pitch;
            Roll = roll;

            EndChanges();
        }

        public void SetYawPitch( Angle yaw, Angle pitch )
        {
            BeginChanges();

            Yaw = yaw;
            Pitch = pitch;

            EndChanges();
        }

        private void SetAndApply( ref Angle variable, Angle value )
        {
            // An equal value leaves changed untouched, so setting the same angles triggers no
            // Apply.
            if( variable == value )
                return;

            variable = value;
            changed = true;

            if( !batching && autoApply )
                Apply();
        }

        /// <summary>
        /// Batches do not nest: the first EndChanges ends batching for every open caller.
        /// </summary>
        public void BeginChanges()
        {
            batching = true;
        }

        public void EndChanges()
        {
            // Without a matching BeginChanges, this does nothing, even when changes are pending.
            if( !batching )
                return;

            if( changed && autoApply )
                Apply();

            batching = false;
        }
    }
}

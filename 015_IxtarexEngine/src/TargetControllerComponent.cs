/*
 * Each frame, both in play and in the editor, turns the owning object's local rotation to face
 * Target's world position, and does nothing when no Target is set.
 */
namespace Ixtarex.Engine
{
    [Engine.Component("Graphics/Target Controller")]
    public class TargetControllerComponent : Engine.Component
    {
        public TargetControllerComponent() { }

        public GameObject Target { get; set; }

        public override void OnEditorUpdate()
        {
            Update();
        }

        public override void OnUpdate()
        {
            Update();
        }

        public void Update()
        {
            if (Target == null)
                return;

            LookAt(Target.WorldPosition);
        }

        private void LookAt(Vector3 point)
        {
            Vector3 diff = point - this.GameObject.WorldPosition;
            // Yaw is measured from -Z toward +X, so a target straight along -Z gives yaw 0; pitch
            // is the elevation angle over the horizontal distance.
            Angle yaw = GameMath.Atan2(diff.X, -diff.Z);
            float horizontalDistance = GameMath.Sqrt(diff.X * diff.X + diff.Z * diff.Z);
            Angle pitch = GameMath.Atan2(diff.Y, horizontalDistance);
            Quaternion q = Quaternion.FromYawPitch(yaw, pitch);
            this.GameObject.LocalRotation = q;
        }
    }
}

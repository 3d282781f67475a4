/*
 * Spins the object about Axis at AngularVelocity. During updates it uses the world's delta time.
 * In the editor it uses the application's delta time, but only when EditorPreview is on and play
 * mode is Stopped.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Templates;
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;

    [Component("Gameplay/Rotator", false)]
    public class RotatorComponent : Component, IFastAccess
    {
        public override void OnUpdate()
        {
            Update(World.DeltaTime);
        }

        public override void OnEditorUpdate()
        {
            if (EditorPreview && World.PlayMode == PlayMode.Stopped)
                Update(GameApplication.Instance.ApplicationDeltaTime);
        }

        private void Update(Time time)
        {
            // A zero time step or a zero axis leaves the rotation untouched.
            if (time != Time.Zero)
            {
                if (!Axis.IsZero)
                {
                    // Normalizing the axis keeps its length from scaling the speed. With the
                    // default quarter turn per second, a 0.5 second step rotates 45 degrees about
                    // Up.
                    Quaternion rotation = Quaternion.FromAngleAxis(AngularVelocity * time.Seconds, Axis.GetNormalized());
                    GameObject.LocalRotation = rotation * GameObject.LocalRotation;
                }
            }
        }

        /// <summary>
        /// Tau * 0.25 is a quarter turn, so the default is 90 degrees per second.
        /// </summary>
        public Angle AngularVelocity { get; set; } = Angle.Tau * 0.25f;

        public Vector3 Axis { get; set; } = Vector3.Up;
        
        [TemplateIgnore(true)]
        public bool EditorPreview { get; set; }
    }
}

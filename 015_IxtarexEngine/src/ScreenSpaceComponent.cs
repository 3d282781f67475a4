namespace Ixtarex.Engine
{
    /// <summary>
    /// Component that constantly rotates and translates the GameObject to keep it facing and centered oriented towards the screen.
    /// </summary>
    [Component("Graphics/ScreenSpaceComponent", false)]
    public class ScreenSpaceComponent : Component
    {
        /// <summary>
        /// Both values are taken once at construction; originalTranslation is not read anywhere in
        /// this class.
        /// </summary>
        private Vector3 originalTranslation;
        private Quaternion originalRotation;

        // This property sets additional orientation to the rotation produced by this component.
        public Angle Orientation { get; set; } = Angle.Zero;

        // Sets wether or not the camera is centered being oriented to.
        public bool CenterOriented { get; set; } = true;

        public ScreenSpaceComponent()
        {
            originalTranslation = GameObject.WorldPosition;
            originalRotation = GameObject.WorldRotation;
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            CameraComponent cam = renderInfo.Camera;
            if (cam != null)
            {
                // The extra Orientation roll is about the front axis, so it spins the object in
                // the screen plane.
                Quaternion orientationQuat = Quaternion.FromAngleAxis(Orientation, Vector3.Front);

                if (CenterOriented)
                {
                    Vector3 dirToCam = GameObject.WorldPosition - cam.GameObject.WorldPosition;

                    float dot1 = dirToCam.Dot(cam.GameObject.Right);
                    // Angle of the camera-to-object direction in the camera's right/up plane; for
                    // example, an object straight above the centre gives dot1 = 0 with a positive
                    // up component, which is 90 degrees.
                    Angle angleX = GameMath.Atan2(dirToCam.Dot(cam.GameObject.Up), dot1);

                    // Rolling by the negated angle keeps the object turned towards the screen
                    // centre as it moves around it.
                    orientationQuat *= Quaternion.FromAngleAxis(-angleX, Vector3.Front);
                }

                // Camera rotation is applied each frame on top of the stored starting rotation, so
                // the object follows the camera instead of adding up turns from earlier frames.
                GameObject.WorldRotation = originalRotation * cam.GameObject.WorldRotation * orientationQuat;
            }
        }
    }
}

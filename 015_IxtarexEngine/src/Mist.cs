/*
 * Draws an animated mist overlay as a single-pass post process by blitting the source through a
 * material that samples a Perlin texture. Two ambient clocks advance with frame time. For each
 * camera, a stored position, yaw and pitch are compared with the current ones, so moving or
 * turning the camera scrolls the mist forward and sideways. The material reloads itself when its
 * data changes, and the effect stays off while Color's alpha is zero, as it is by default.
 */
#pragma warning disable 1591
namespace Ixtarex.Engine
{
    using System.Collections.Generic;
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;

    [KeepInHeadlessModeAttribute(false)]  
    [ComponentAttribute("Graphics/Post Process/Mist", false)]
    [ScriptableAttribute]
    public class Mist : Component, IPostProcess, System.IDisposable
    {
        protected override void OnCreate()
        {
            UpdateMaterial();
            perlinTexture = Texture.FromFile("3d/VFX/Perlin4.tga", Texture.CreateOptions.CreateMipmaps);
        }

        /// <summary>
        /// Unsubscribes and disposes any previous material before loading, so a DataChanged reload
        /// does not stack handlers or keep the old material alive.
        /// </summary>
        private void UpdateMaterial()
        {
            DisposeMaterial();
            mistMaterial = Material.FromFile("Mist.bdae", "Default");
            mistMaterial.DataChanged += material_DataChanged;
        }

        private void material_DataChanged() => UpdateMaterial();

        public override void OnEditorUpdate()
        {
            // Uses world delta time while playing and application delta time otherwise, so the
            // mist keeps drifting in the editor too.
            ambientMistTime += GetTime() * AmbientSpeed;
            ambientPanMistTime += GetTime() * AmbientPanSpeed;
        }

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            UpdateMist(renderInfo);
            mistMaterial.GetParameter("perlinTexture").SetValue(perlinTexture);
            target.BlitTexture(source.ColorTexture, mistMaterial, BlitTextureOptions.None);
        }

        public string RenderLayer => "";

        private void UpdateMist(RenderInfo renderInfo)
        {
            var camera = renderInfo.Camera;
            var rotation = camera.GameObject.WorldRotation;
            rotation.ToYawPitch(out var yaw, out var pitch);

            var position = camera.GameObject.WorldPosition;

            // State is kept per camera so that several cameras scroll independently. A new entry
            // takes the current yaw and pitch, so the first frame adds no rotation pan.
            if (!cameraInfo.TryGetValue(camera, out var camInfo))
            {
                camInfo = new MistCameraInfo { Yaw = yaw, Pitch = pitch };
                cameraInfo.Add(camera, camInfo);
            }

            var camForwardTime = camInfo.ForwardTime;
            var camPanTime     = camInfo.PanTime;

            var front = camera.GameObject.Front;
            var up    = camera.GameObject.Up;
            var right = camera.GameObject.Right;

            var direction = position - camInfo.Position;

            // Forward time grows by the forward component times (ForwardSpeed − MoveSpeed) plus
            // the distance times MoveSpeed. With the defaults 1.0 and 0.5, moving d forward adds
            // d, sideways adds 0.5d and backward adds 0.
            camForwardTime += direction.Dot(front) * (ForwardSpeed - MoveSpeed);
            camForwardTime += direction.Length * MoveSpeed;

            camPanTime.X += right.Dot(direction)  * PanSpeed.X;
            camPanTime.Y -= up.Dot(direction)     * PanSpeed.Y;
            // Angle deltas are wrapped to −π..π so that crossing the ±π seam doesn't jump. Turning
            // by a full horizontal FOV shifts the pan by 1, scaled by cos(pitch) so that yaw
            // counts less when looking up or down.
            camPanTime.X += GameMath.Cos(pitch) * ((yaw   - camInfo.Yaw)   .Normalize(AngleNormalizeMode.MinusPiToPi).Radians) / camera.HorizontalFov.Radians;
            camPanTime.Y -=                       ((pitch - camInfo.Pitch) .Normalize(AngleNormalizeMode.MinusPiToPi).Radians) / camera.VerticalFov  .Radians;

            mistMaterial.GetParameter("mistBaseTime").SetValue(ambientMistTime.Seconds + camForwardTime);
            mistMaterial.GetParameter("mistPanTime").SetValue( new Vector2(0f, ambientPanMistTime.Seconds) + camPanTime);

            mistMaterial.GetParameter("mistColor").SetValue(Color);
            mistMaterial.GetParameter("mistIntensity").SetValue(Intensity);

            // MistCameraInfo is a class, so writing back to camInfo updates the dictionary entry
            // that the next frame reads.
            camInfo.Position    = position;
            camInfo.Yaw         = yaw;
            camInfo.Pitch       = pitch;
            camInfo.ForwardTime = camForwardTime;
            camInfo.PanTime     = camPanTime;
        }

        private Time GetTime()
        {
            if (World.PlayMode == PlayMode.Playing)
            {
                return World.DeltaTime;
            }
            else
            {
                return GameApplication.Instance.ApplicationDeltaTime;
            }
        }

        public virtual bool PostProcessEnabled => mistMaterial != null && perlinTexture != null && Color.A > 0f;
        public virtual int  PostProcessPassCount => 1;

        public virtual void DisposeMaterial()
        {
            if (mistMaterial != null)
            {
                mistMaterial.DataChanged -= material_DataChanged;
                mistMaterial.Dispose();
                mistMaterial = null;
            }
        }

        /// <summary>
        /// The material and the Perlin texture are both released on the render context with the
        /// Send option.
        /// </summary>
        public virtual void Dispose()
           => GameApplication.Instance.RenderContext.Run(() =>
                                                         {
                                                             DisposeMaterial();
                                                             perlinTexture?.Dispose();
                                                             perlinTexture = null;
                                                         }, SynchronizationContextRunOption.Send);

        private Time ambientMistTime;
        private Time ambientPanMistTime;
        private Texture perlinTexture;
        private Material mistMaterial;

        [FastAccess] public float   AmbientSpeed     { get; set; } = 1.25f;
        [FastAccess] public float   AmbientPanSpeed  { get; set; } = 0.01f;
        [FastAccess] public float   ForwardSpeed     { get; set; } = 1.0f;
        [FastAccess] public float   MoveSpeed        { get; set; } = 0.5f;
        [FastAccess] public Vector2 PanSpeed         { get; set; } = new Vector2(0.04f, 0.1f);
        [FastAccess] public Vector2 RotationSpeed    { get; set; } = new Vector2(1.0f, 1.0f);
        [FastAccess] public Color   Color            { get; set; } = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        [FastAccess] public float   Intensity        { get; set; } = 1f;

        /// <summary>
        /// Holds the last-seen camera pose and the forward and pan offsets accumulated from its
        /// movement.
        /// </summary>
        class MistCameraInfo
        {
            public Vector3 Position;
            public Angle   Yaw;
            public Angle   Pitch;
            public float   ForwardTime;
            public Vector2 PanTime;
        }

        private Dictionary<CameraComponent, MistCameraInfo> cameraInfo = new Dictionary<CameraComponent, MistCameraInfo>();
    }
}
#pragma warning restore 1591

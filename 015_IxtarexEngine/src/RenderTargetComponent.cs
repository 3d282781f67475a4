using Ixtarex.Collections;
using System.Linq;

namespace Ixtarex.Engine
{
    [Component("Graphics/Render Target")]
    public class RenderTargetComponent : Component
    {
        /// <summary>
        /// Name of the memory texture to render to
        /// </summary>
        public string OutputTextureName { get; set; }

        private RenderTarget target;

        /// <summary>
        /// Render target texture width
        /// </summary>
        public int Width { get; set; } = 256;

        /// <summary>
        /// Rendertarget texture height
        /// </summary>
        public int Height { get; set; } = 256;

        /// <summary>
        /// Whether to render with post process
        /// </summary>
        public bool PostProcessEnabled { get; set; } = false;

        /// <summary>
        /// Called when it is attached to a GameObject.
        /// </summary>
        protected override void OnCreate()
        {
            if (string.IsNullOrWhiteSpace(OutputTextureName))
            {
                // When no name is set, the texture is named after the component Path.
                OutputTextureName = Path;
            }
        }

        /// <summary>
        /// Update loop
        /// </summary>
        public override void OnPostUpdate()
        {
            // In play mode this renders from the post-update loop, and when stopped it renders
            // from the editor loop, so exactly one of the two renders each frame.
            if (World.PlayMode != PlayMode.Stopped)
            {
                Render();
            }
        }

        /// <summary>
        /// Update loop
        /// </summary>
        public override void OnEditorUpdate()
        {
            if (World.PlayMode == PlayMode.Stopped)
            {
                Render();
            }
        }

        private void Render()
        {
            UdpateTarget();

            var camera = GameObject.GetComponent<CameraComponent>();
            var filter = RenderFilter.Scene3D;
            if (PostProcessEnabled)
            {
                filter |= RenderFilter.PostProcess;
            }

            // Without a camera on the same GameObject, or with a zero size, nothing is rendered.
            if (camera != null && target != null)
            {
                World.RenderAsync(target, camera, filter);
            }
        }

        private void UdpateTarget()
        {
            // The target is rebuilt when the size or the texture name changes. An unchanged target
            // is reused each frame.
            if (target != null && target.Width == Width && target.Height == Height && target.ColorTexture.Name == OutputTextureName)
            {
                return;
            }

            // The old target is disposed before it is replaced, so its texture is released rather
            // than left behind.
            target?.Dispose();
            target = null;

            // A target is made only when both sides are non-zero, so a size like 0x256 does not
            // reach the RenderTarget constructor.
            if (Width != 0 && Height != 0)
            {
                target = new RenderTarget(
                    Width,
                    Height,
                    PostProcessManager.RenderTargetPixelFormat,
                    DepthFormat.Depth24Stencil8,
                    RenderTargetOptions.None,
                    OutputTextureName);
            }
        }

        /// <summary>
        /// Called when removed from a GameObject.
        /// </summary>
        protected override void OnDestroy()
        {
            target?.Dispose();
            target = null;
        }
    }
}

/*
 * Binds a render target to a render layer. When the layer begins, the graphics system is switched
 * to RenderTarget with the chosen thread mode and either a full clear or no clear, and when the
 * layer ends the target is unset. The component reports a matching layer only while RenderTarget
 * is set. A pass state is created lazily for subclasses that want to begin with one.
 */
using System;

using System.IO;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Component("Graphics/Render Layer Pass", true)]
    [KeepInHeadlessMode(false)]
    public class RenderLayerPassComponent: Component, IRenderLayerable
    {
        public GraphicsSystem.ThreadMode ThreadMode { get; set; } = GraphicsSystem.ThreadMode.Parallel;
        public RenderTarget RenderTarget { get; set; }
        private GraphicsSystem.RenderPassState renderPassState;
        /// <summary>
        /// Starts at int.MinValue, the lowest value the RenderLayer setter allows.
        /// </summary>
        private int renderLayer = int.MinValue;
        public bool ClearBuffers { get; set; } = true;

        protected override void OnCreate()
        {
        }

        protected override void OnDestroy()
        {
            renderPassState.Dispose();
        }
        public int RenderLayer
        {
            get => renderLayer;
            // Clamped to int.MinValue..-16385, so a pass layer stays below the subpass range;
            // setting 0 stores -16385, while -20000 is kept unchanged.
            set => renderLayer = GameMath.Clamp(value, int.MinValue, -16385);
        }

        protected GraphicsSystem.RenderPassState GetRenderPassState()
        {
            // A zero handle means the state has not been created yet; it is created on the first
            // call, reused on later calls, and then copied from the current graphics state for
            // RenderTarget.
            if (renderPassState.Handle == IntPtr.Zero)
            {
                renderPassState.Create();
            }

            return GameApplication.Instance.GetSystem<GraphicsSystem>().CopyCurrentRenderPassState(renderPassState, RenderTarget);
        }

        protected void BeginPass(GraphicsSystem.RenderPassState state)
        {
            GameApplication.Instance.GetSystem<GraphicsSystem>().SetRenderTarget(RenderTarget, ThreadMode, state, ClearBuffers ? ClearBufferBit.All : ClearBufferBit.None);
        }

        protected virtual void BeginPass()
        {
            GameApplication.Instance.GetSystem<GraphicsSystem>().SetRenderTarget(RenderTarget, ThreadMode, ClearBuffers ? ClearBufferBit.All : ClearBufferBit.None);
        }

        protected virtual void EndPass()
        {
            GameApplication.Instance.GetSystem<GraphicsSystem>().UnsetRenderTarget();
        }

        bool IRenderLayerable.HasEffectiveRenderLayer(int renderLayer)
        {
            // A pass with no RenderTarget never reports a matching layer, whatever its layer
            // number.
            return RenderTarget != null && this.renderLayer == renderLayer;
        }

        internal override void OnBeginRenderLayer(RenderInfo renderInfo)
        {
            // Calls the overload without a pass state; since it is virtual, a subclass can
            // override it to call BeginPass(GetRenderPassState()) instead.
            BeginPass();
        }

        internal override void OnEndRenderLayer(RenderInfo renderInfo)
        {
            EndPass();
        }
    }
}

/*
 * Base for components that run a subpass inside the current render pass on a given render layer.
 * The pass state is created with the component and disposed with it. When the layer begins, the
 * current pass state is copied into it and a subpass is begun with the ClearBuffers bits, and when
 * the layer ends the subpass is closed.
 */
using System.IO;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Component("Graphics/Render Layer Subpass", true)]
    [KeepInHeadlessMode(false)]
    public abstract class RenderLayerSubpassComponent: Component, IRenderLayerable
    {
        private GraphicsSystem.RenderPassState renderPassState;
        /// <summary>
        /// Defaults to the lowest value the RenderLayer setter allows.
        /// </summary>
        private int renderLayer = -16382;

        protected override void OnCreate()
        {
            renderPassState.Create();
        }

        protected override void OnDestroy()
        {
            renderPassState.Dispose();
        }
        public int RenderLayer
        {
            get => renderLayer;
            // The range -16382..9999 lies wholly above the pass range, which ends at -16385; for
            // example, -20000 becomes -16382 and 12000 becomes 9999.
            set => renderLayer = GameMath.Clamp(value, -16382, 9999);
        }

        public ClearBufferBit ClearBuffers { get; set; }

        protected virtual void BeginPass(GraphicsSystem.RenderPassState state)
        {
            GameApplication.Instance.GetSystem<GraphicsSystem>().BeginSubpass(state, ClearBuffers);
        }

        protected virtual void EndPass()
        {
            GameApplication.Instance.GetSystem<GraphicsSystem>().EndSubpass();
        }

        bool IRenderLayerable.HasEffectiveRenderLayer(int renderLayer)
        {
            // Unlike the pass component, matching depends on the layer number alone.
            return this.renderLayer == renderLayer;
        }

        internal override void OnBeginRenderLayer(RenderInfo renderInfo)
        {
            // Copies with a null target, where the pass component passes its own RenderTarget.
            BeginPass(GameApplication.Instance.GetSystem<GraphicsSystem>().CopyCurrentRenderPassState(renderPassState, null));
        }

        internal override void OnEndRenderLayer(RenderInfo renderInfo)
        {
            EndPass();
        }
    }
}

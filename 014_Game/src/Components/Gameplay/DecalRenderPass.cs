/*
 * Draws a decal projection onto the car paint. Before the pass it points every paint material slot
 * at the projector material, using a technique chosen from the Flipped, Cutout, SeeThrough and
 * LayerMap flags, and loads the projector's texture. Afterwards it restores the paint materials
 * from the projector's stored list. Init must supply the projector before any pass runs.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Game.Components.PlayerProfile.CustomizationComponent;
using static Ixtarex.Engine.GraphicsSystem;

namespace Game.Components.Gameplay
{
    public class DecalRenderPass : RenderLayerPassComponent
    {
        private DecalProjector _projector;
        public Livery Livery { get; set; }
        public bool Mirror { get; set; }
        public bool Flipped { get; set; }
        public bool Cutout { get; set; }
        public bool SeeThrough { get; set; }
        public bool LayerMap { get; set; }
        /// <summary>
        /// Cleared at the end of every pass, so a caller can set it and poll until one render has
        /// completed.
        /// </summary>
        public bool WaitForRender { get; set; } = false;
        public bool IsEmpty { get; set; }

        public void Init(DecalProjector projector)
        {
            // Marks the pass to run in parallel thread mode; set here, so it takes effect only
            // once Init is called.
            ThreadMode = ThreadMode.Parallel;
            _projector = projector;
        }

        protected override void BeginPass()
        {
            Material currentMaterial = _projector.ProjectorMaterial;
            currentMaterial.CurrentTechnique = _projector.FindProjectorTechnique(Flipped, Cutout, SeeThrough, LayerMap);

            for (int i = 0; i < _projector.CarPaintMaterial.Count; i++)
            {
                _projector.CarPaint.SetMaterial(i, currentMaterial.Handle);
            }

            // Texture source priority is IsEmpty, then Livery, then Mirror; when none is set, no
            // texture call is made.
            if (IsEmpty)
            {
                _projector.SetEmptyTexture();
            }
            else if (Livery != null)
            {
                _projector.SetFromLivery(Livery);
            }
            else if (Mirror)
            {
                _projector.SetMirror();
            }

            base.BeginPass();
        }

        protected override void EndPass()
        {
            base.EndPass();
            if(Mirror)
            {
                _projector.ResetMirror();
            }
            // Restores each paint slot from CarPaintMaterial, undoing the swap made in BeginPass.
            for(int i=0;i<_projector.CarPaintMaterial.Count;i++)
            {
                _projector.CarPaint.SetMaterial(i, _projector.CarPaintMaterial[i].Handle);
            }
            WaitForRender = false;
        }
    }
}

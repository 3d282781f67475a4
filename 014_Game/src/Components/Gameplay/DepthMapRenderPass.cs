/*
 * Renders the decal projector's depth. Before the pass it switches every car paint and car body
 * material slot to the projector material with the depth technique, then applies the livery or
 * mirror setup. After the pass it resets the mirror and restores both material sets from the
 * projector's stored lists. Init must provide the projector first.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using static Game.Components.PlayerProfile.CustomizationComponent;
using static Ixtarex.Engine.GraphicsSystem;


namespace Game.Components.Gameplay
{
    public class DepthMapRenderPass : RenderLayerPassComponent
    {
        private DecalProjector _projector;
        public Livery Livery { get; set; }
        public bool Mirror { get; set; }

        public void Init(DecalProjector projector)
        {
            _projector = projector;
        }

        protected override void BeginPass()
        {
            Material currentMaterial = _projector.ProjectorMaterial;
            currentMaterial.CurrentTechnique = _projector.ProjectorDepthTechnique;

            for (int i = 0; i < _projector.CarPaintMaterial.Count; i++)
            {
                _projector.CarPaint.SetMaterial(i, currentMaterial.Handle);
            }

            // Unlike the decal pass, body slots are swapped as well, so they are also drawn with
            // the depth technique.
            for (int i = 0; i < _projector.CarBodyMaterial.Count; i++)
            {
                _projector.CarBody.SetMaterial(i, currentMaterial.Handle);
            }

            // Livery takes priority over Mirror, and there is no empty-texture case in this pass.
            if(Livery != null)
            {
                _projector.SetFromLivery(Livery);
            }
            else if(Mirror)
            {
                _projector.SetMirror();
            }

            base.BeginPass();
        }

        protected override void EndPass()
        {
            base.EndPass();
            if (Mirror)
            {
                _projector.ResetMirror();
            }
            for (int i = 0; i < _projector.CarPaintMaterial.Count; i++)
            {
                _projector.CarPaint.SetMaterial(i, _projector.CarPaintMaterial[i].Handle);
            }
            // Restores each body slot from CarBodyMaterial, matching the second swap in BeginPass.
            for (int i = 0; i < _projector.CarBodyMaterial.Count; i++)
            {
                _projector.CarBody.SetMaterial(i, _projector.CarBodyMaterial[i].Handle);
            }
        }
    }
}

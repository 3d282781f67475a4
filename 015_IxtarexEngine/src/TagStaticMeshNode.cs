/*
 * A tag component that marks qualifying mesh components on its GameObject as static and
 * instanciable for static instancing, and undoes this on deactivation. Activation, deactivation
 * and changes to Enabled all route through SetIsStatic, which updates each mesh, rewires event
 * handlers, and asks the World to rebuild its static instancing nodes. Later render-layer,
 * material and child-hierarchy changes also trigger that rebuild.
 */
using System;
using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    [Component("Graphics/Shadow/Tag Static Mesh Node", false)]
    [KeepInHeadlessMode(false)]
    public class TagStaticMeshNode : TagComponent
    {
        /// <summary>
        /// Public and replaceable, so other code can change which meshes qualify; the default
        /// requires a Collada node, no skinning and an active world renderer.
        /// </summary>
        public static Func<MeshComponent, bool> ValidateIsStatic = (mc) => defaultValidate(mc);

        void SetIsStatic(bool enable)
        {
            // Turning static on is ignored while static instancing is globally off; turning it off
            // always proceeds.
            if (!InstancingSystem.StaticEnabled && enable)
                return;


            foreach (var meshComponent in GameObject.AllComponents.OfType<MeshComponent>())
            {
                if (ValidateIsStatic(meshComponent))
                {

                    // While dynamic instancing is on, meshes stay instanciable even when enable is
                    // false; otherwise the flag follows enable.
                    if (InstancingSystem.DynamicEnabled)
                    {
                        meshComponent.SetIsInstanciable(InstancingSystem.DynamicEnabled);
                    }
                    else
                    {
                        meshComponent.SetIsInstanciable(enable);

                    }


                    meshComponent.IsStatic = enable;
                    World.RefreshNodeState(meshComponent.SceneNode);
                }
            }
            // Removing before adding keeps at most one subscription per handler when SetIsStatic
            // runs repeatedly.
            foreach (var item in GameObject.AllComponents.OfType<MaterialComponent>())
            {
                UnsubscribeEventsOfMeshComponent(item);
                SubscribeEventsOfMeshComponent(item);
            }
            UnsubscribeEventsOfGameobject(GameObject);
            SubscribeEventsOfGameobject(GameObject);
            foreach (GameObject item in GameObject.AllChildren)
            {
                UnsubscribeEventsOfGameobject(item);
                SubscribeEventsOfGameobject(item);
            }
            World.ReconstructStaticInstancingNodes();

        }

        private void UnsubscribeEventsOfGameobject(GameObject go)
        {
            go.RenderLayerChanged -= Instancing_OnParameterChanged;
            go.AnyChildGameObjectAdded -= Go_AnyChildGameObjectAdded;
            go.AnyChildGameObjectRemoved -= Go_AnyChildGameObjectAdded;
        }

        private void SubscribeEventsOfGameobject(GameObject go)
        {
            go.RenderLayerChanged += Instancing_OnParameterChanged;
            go.AnyChildGameObjectAdded += Go_AnyChildGameObjectAdded;
            // Removal uses the same handler as addition, since either change requires a rebuild.
            go.AnyChildGameObjectRemoved += Go_AnyChildGameObjectAdded;
        }

        private void UnsubscribeEventsOfMeshComponent(MaterialComponent mc)
        {
            mc.OnStatusChanged -= Instancing_OnParameterChanged;
            mc.ParameterChanged -= Instancing_OnParameterChanged;
        }
        private void SubscribeEventsOfMeshComponent(MaterialComponent mc)
        {
            mc.OnStatusChanged += Instancing_OnParameterChanged;
            mc.ParameterChanged += Instancing_OnParameterChanged;
        }

        private void Go_AnyChildGameObjectAdded(object sender, GameObjectListItemArgs e)
        {
            World.ReconstructStaticInstancingNodes();
        }

        private void Instancing_OnParameterChanged(object sender, EventArgs e)
        {
            World.ReconstructStaticInstancingNodes();
        }



        private static bool defaultValidate(MeshComponent mc)
        {
            return mc.IsColladaNode() && !mc.Skinned && InstancingSystem.UseWorldRenderer;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Activation before creation is skipped; OnDeactivate has no such guard.
            if (Created)
                SetIsStatic(true);
        }
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            SetIsStatic(false);
        }

        protected override void OnChanged()
        {
            base.OnChanged();
            // Passes Enabled, so toggling it switches static state on or off.
            if (Created)
                SetIsStatic(Enabled);
        }
    }
}

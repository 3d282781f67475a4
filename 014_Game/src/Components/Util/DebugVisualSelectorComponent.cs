/*
 * On activation, finds the parent's mesh and materials under "Visual" and picks which visual
 * shows: either the mesh is hidden and this debug object stays enabled, or this object disables
 * itself.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.Util
{
    [Component("Util/", true)]
    [KeepInHeadlessMode(false)]
    public class DebugVisualSelectorComponent : GameComponent
    {
        public override void OnActivate()
        {
            base.OnActivate();

            var goParent = GameObject.Parent;
            var goMatObject = goParent?.FindObject("Visual/Materials");
            var goMeshObject = goParent?.FindObject("Visual/Box001");
            var matC = goMatObject?.GetComponent<MaterialComponent>();
            var meshC = goMeshObject?.GetComponent<MeshComponent>();

            // While ALWAYS_USE_DEBUG_VISUAL is true the lookups do not matter and this branch is
            // always taken; otherwise it needs a mesh plus a materials component with no
            // "DiffuseSampler" value.
            if (ALWAYS_USE_DEBUG_VISUAL || ((meshC != null && (matC != null && matC.GetPropertyValue("DiffuseSampler") == null)))) //light version does not provided diffuse sampler
            {
                if (meshC != null)
                    meshC.Enabled = false;
            }
            else
            {
                GameObject.Enabled = false;
            }
        }

        static bool ALWAYS_USE_DEBUG_VISUAL = true;
    }
}

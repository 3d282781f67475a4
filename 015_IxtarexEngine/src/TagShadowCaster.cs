/*
 * Switches CastShadow on the GameObject's MeshComponents to follow this tag: on when it is
 * activated after creation, off on any deactivation, and equal to Enabled when it changes after
 * creation. Meshes that the ValidateCastShadow filter rejects are left untouched.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [Component("Graphics/Shadow/Tag Shadow Caster", false)]
    [KeepInHeadlessMode(false)]
    public class TagShadowCaster : TagComponent
    {
        private void SetCastShadow(bool enable)
        {
            foreach (var meshComponent in GameObject.AllComponents.OfType<MeshComponent>())
            {
                if (ValidateCastShadow(meshComponent))
                    meshComponent.CastShadow = enable;
            }
        }

        private static bool defaultValidate(MeshComponent mc)
        {
            return true;
        }
 
        /// <summary>
        /// A static field shared by every instance; the default accepts each mesh, and replacing it
        /// changes the filter everywhere.
        /// </summary>
        public static Func<MeshComponent, bool> ValidateCastShadow = defaultValidate;

        public override void OnActivate()
        {
            base.OnActivate();
            // Activation before creation changes no mesh.
            if (Created)
            {
                SetCastShadow(true);
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            SetCastShadow(false);
        }

        protected override void OnChanged()
        {
            base.OnChanged();
            if (Created)
            {
                SetCastShadow(Enabled);
            }
        }
    }
}

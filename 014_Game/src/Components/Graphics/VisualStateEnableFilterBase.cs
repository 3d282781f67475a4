/*
 * Base for components that react to a VisualStateOwnerComponent's filter changes. On start it
 * takes the first owner found toward the root and subscribes to its change delegate. It then calls
 * OnVisualFilterChanged once with None as the previous value, so subclasses start in sync. The
 * subscription is removed on stop, on destroy, and in the finalizer.
 */
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Game.Utils.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Graphics
{
    [Component("VisualFilters/", true)]
    [KeepInHeadlessMode(false)]
    public class VisualStateEnableFilterBase : Component
    {
        private VisualStateOwnerComponent _owner = null;
        
        ~VisualStateEnableFilterBase()
        {
            StopListener();
        }

        
        protected override void OnDestroy()
        {
            StopListener();
            base.OnDestroy();
        }

        public override void OnStart()
        {
            base.OnStart();
            _owner = GameObject.FindComponents<VisualStateOwnerComponent>(GameExt.FindDirection.Root)
                               .FirstOrDefault();

            if (_owner != null)
            {
                _owner.OnActiveVisualFilterHandler += OnVisualFilterChanged;
                // sync current state at the beginning
                OnVisualFilterChanged(VisualStateOwnerComponent.VisualFilter.None, _owner.CurrentActiveVisualFilters);
            }
        }

        public override void OnStop()
        {
            StopListener();
            base.OnStop();
        }

        private void StopListener()
        {
            if (_owner != null)
            {
                _owner.OnActiveVisualFilterHandler -= OnVisualFilterChanged;
                // Clearing the owner turns later calls from stop, destroy and the finalizer into
                // no-ops.
                _owner = null;
            }
        }

        protected virtual void OnVisualFilterChanged(VisualStateOwnerComponent.VisualFilter prev, VisualStateOwnerComponent.VisualFilter current)
        {
            
        }

        /// <summary>
        /// Subclasses call this after changing GameObject.Enabled, so that every mesh found toward
        /// the leaves renders exactly when this object is enabled.
        /// </summary>
        protected void UpdateRenderableRecursive()
        {
            IEnumerable<MeshComponent> gfxtoToggle
                = GameObject.FindComponents<MeshComponent>(GameExt.FindDirection.Leaf);

            foreach( MeshComponent gfx in gfxtoToggle )
            {
                gfx.SetRenderable(
                    GameObject.Enabled
                    );
            }
        }
    }//!class
}//!

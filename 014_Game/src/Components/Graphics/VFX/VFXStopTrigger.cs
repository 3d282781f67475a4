/*
 * Removes effects spawned by a VFXStartTrigger when a matching object enters or leaves this zone.
 * Each entry names the start trigger, the VfxId and the target path. OnEntered and OnExited filter
 * on TargetPath and on the OnEnter or OnExist flag, and RemoveVfx delegates to the start trigger,
 * which rebuilds its VfxId-path key.
 */
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Components.Graphics.VFX
{
    [Component("Graphics/VFXStopTrigger")]
    [KeepInHeadlessMode]
    public class VFXStopTrigger : TriggerZoneRadiusComponent
    {
        public class VfxTriggered 
        {
            public bool OnEnter { get; set; } = true;
            public bool OnExist { get; set; } = false;
            public string VfxId { get; set; } = string.Empty;
            public string TargetPath { get; set; } = string.Empty;

            /// <summary>
            /// Entries left null are skipped, so they have no effect.
            /// </summary>
            public VFXStartTrigger VfxStartTrigger { get; set; } = null;
        }

        private VFXManager _vfxManager = null;
        public List<VfxTriggered> vfxList { get; set; } = new List<VfxTriggered>();

        public override void OnStart()
        {
            base.OnStart();

            _vfxManager = World.GetGlobalComponent<VFXManager>();

            Entered += OnEntered;
            Exited += OnExited;
        }

        public override void OnStop()
        {
            Entered -= OnEntered;
            Exited -= OnExited;
            _vfxManager = null;

            base.OnStop();
        }

        public void RefreshTargets()
        {
            refreshTargets();
        }

        private void OnEntered(object sender, TriggerZoneEventArgs e)
        {
            foreach (VfxTriggered vfx in vfxList)
            {
                if (vfx.OnEnter == true && vfx.TargetPath == e.GameObject.Path)
                {
                    RemoveVfx(vfx, e.GameObject);
                }
            }
        }

        private void OnExited(object sender, TriggerZoneEventArgs e)
        {
            foreach (VfxTriggered vfx in vfxList)
            {
                if (vfx.OnExist == true && vfx.TargetPath == e.GameObject.Path)
                {
                    RemoveVfx(vfx, e.GameObject);
                }
            }
        }

        /// <summary>
        /// Only effects the start trigger still tracks can be removed; non-looping DestroyAtTheEnd
        /// effects were never stored and are not found.
        /// </summary>
        private void RemoveVfx(VfxTriggered vfx, GameObject target)
        {
            if (vfx.VfxStartTrigger != null)
            {
                vfx.VfxStartTrigger.RemoveVfx(vfx.VfxId, target.Path);
            }
        }
    }
}

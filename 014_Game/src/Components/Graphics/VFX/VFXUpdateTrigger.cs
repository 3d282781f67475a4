/*
 * Changes properties of an effect already spawned by a VFXStartTrigger when a matching object
 * enters or leaves this zone. Each entry names the start trigger, VfxId and target path, plus a
 * value and a Change flag for each property. The handlers filter by TargetPath and by the OnEnter
 * or OnExist flag. UpdateVfx then fetches the effect through GetVfx and applies only the
 * properties whose flag is set, mostly through VFXManager.UpdateVfx.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils.Extensions;
using Ixtarex.Templates;

namespace Game.Components.Graphics.VFX
{
    [Component("Graphics/VFXUpdateTrigger")]
    [KeepInHeadlessMode]
    public class VFXUpdateTrigger : TriggerZoneRadiusComponent
    {
        public class VfxTriggered
        {
            public bool OnEnter { get; set; } = true;
            public bool OnExist { get; set; } = false;
            public string VfxId { get; set; } = string.Empty;
            public string TargetPath { get; set; } = string.Empty;

            public string VfxClipName { get; set; } = string.Empty;
            /// <summary>
            /// Each Change flag gates the value just above it; values whose flag is false are
            /// ignored, so an entry with no flags set does nothing.
            /// </summary>
            public bool ChangeVfxClipName { get; set; } = false;

            public String AttachedGameObjectPath { get; set; } = string.Empty;
            public bool ChangeAttachedGameObjectPath { get; set; } = false;

            public bool Attached { get; set; } = true;
            public bool ChangeAttached { get; set; } = false;

            public Vector3 Offset { get; set; }
            public bool ChangeOffset { get; set; } = false;

            public Vector3 PositionToSpawn { get; set; }
            public bool ChangePositionToSpawn { get; set; } = false;

            public Quaternion Rotation { get; set; } = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(0), Angle.FromDegrees(0));
            public bool ChangeRotation { get; set; } = false;

            public float Scale { get; set; } = 1f;
            public bool ChangeScale { get; set; } = false;

            public bool Loop { get; set; } = true;
            public bool ChangeLoop { get; set; } = false;

            public VFXManager.Vfx.vfxDestroyOption DestroyOption { get; set; } = VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd;
            public bool ChangeDestroyAtTheEnd { get; set; } = false;

            /// <summary>
            /// Required: when this is null, UpdateVfx returns before doing anything.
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

        /// <summary>
        /// The changes run in a fixed order, so their effects combine. When both
        /// ChangeAttachedGameObjectPath and ChangeAttached are set, the detach runs second and
        /// moves the effect back under World.Root. ChangePositionToSpawn is applied after any
        /// reparenting.
        /// </summary>
        private void UpdateVfx(VfxTriggered vfx, TriggerZoneEventArgs e)
        {
            GameObject vfxGo = null;
            if (vfx.VfxStartTrigger == null)
            {
                return;
            }
            // The key is VfxId plus the entering object's path, the same pair SpawnVfx used. When
            // no tracked effect matches, vfxGo stays null and the entry is skipped.
            vfx.VfxStartTrigger.GetVfx(vfx.VfxId, e.GameObject.Path, ref vfxGo);
            if (vfxGo != null)
            {
                if (vfx.ChangeVfxClipName == true)
                {
                    _vfxManager.UpdateVfx(vfxGo, vfxClipName: vfx.VfxClipName);
                }

                if (vfx.ChangeAttachedGameObjectPath == true)
                {
                    // Unlike the detach below, reparenting does not save and restore the world
                    // position. If the path finds nothing, the parent is left unchanged.
                    GameObject target = World.Root.FindObject(vfx.AttachedGameObjectPath);
                    if (target != null)
                    {
                        vfxGo.Parent = target;
                    }
                }

                // The Attached value itself is never read: setting this flag always detaches to
                // the world root, keeping the effect's own world position.
                if (vfx.ChangeAttached == true)
                {
                    Vector3 worldPos = vfxGo.WorldPosition;
                    vfxGo.Parent = World.Root;
                    vfxGo.WorldPosition = worldPos;
                }

                if (vfx.ChangeOffset == true)
                {
                    _vfxManager.UpdateVfx(vfxGo, offset: vfx.Offset);
                }

                if (vfx.ChangePositionToSpawn == true)
                {
                    // Sets the world position directly, whatever parent the effect has at this
                    // point.
                    vfxGo.WorldPosition = vfx.PositionToSpawn;
                }

                if (vfx.ChangeRotation == true)
                {
                    _vfxManager.UpdateVfx(vfxGo, rotation: vfx.Rotation);
                }

                if (vfx.ChangeScale == true)
                {
                    _vfxManager.UpdateVfx(vfxGo, scale: vfx.Scale);
                }

                if (vfx.ChangeLoop == true)
                {
                    _vfxManager.UpdateVfx(vfxGo, loop: vfx.Loop);
                }

                if (vfx.ChangeDestroyAtTheEnd == true)
                {
                    _vfxManager.UpdateVfx(vfxGo, destroyOption: vfx.DestroyOption);
                }
            }
        }

        /// <summary>
        /// Runs every matching entry in list order, so later entries for the same effect override
        /// earlier ones on shared properties.
        /// </summary>
        private void OnEntered(object sender, TriggerZoneEventArgs e)
        {
            foreach (VfxTriggered vfx in vfxList)
            {
                if (vfx.OnEnter == true && vfx.TargetPath == e.GameObject.Path)
                {
                    UpdateVfx(vfx, e);
                }
            }
        }

        private void OnExited(object sender, TriggerZoneEventArgs e)
        {
            foreach (VfxTriggered vfx in vfxList)
            {
                if (vfx.OnExist == true && vfx.TargetPath == e.GameObject.Path)
                {
                    UpdateVfx(vfx, e);
                }
            }
        }
    }
}

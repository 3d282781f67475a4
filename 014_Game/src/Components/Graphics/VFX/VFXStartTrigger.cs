/*
 * Spawns configured visual effects when a tracked object enters or leaves a radius trigger zone,
 * and keeps the long-lived ones so other components can find or remove them. OnStart preloads
 * every entry's asset through the global VFXManager and subscribes the zone handlers. The handlers
 * pass each entry whose flag matches the event to SpawnVfx, which records effects in _activeVfx
 * under the key VfxId-targetPath. VFXStopTrigger and VFXUpdateTrigger reach those records through
 * RemoveVfx and GetVfx. OnStop unsubscribes, unspawns what is still tracked and clears the table.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Utils.Extensions;

namespace Game.Components.Graphics.VFX
{
    [Component("Graphics/VFXStartTrigger")]
    [KeepInHeadlessMode]
    public class VFXStartTrigger : TriggerZoneRadiusComponent
    {
        /// <summary>
        /// One configured effect, which fires only for the object whose Path equals TargetPath.
        /// OnEnter and OnExist choose which zone events spawn it, and both may be set.
        /// </summary>
        public class VfxTriggered
        {
            public bool OnEnter { get; set; } = true;
            public bool OnExist { get; set; } = false;
            public string VfxId { get; set; } = string.Empty;
            [FileName("Vfx", "*.bdae;*.tx")]
            public string VfxPath { get; set; } = string.Empty;
            public string VfxClipName { get; set; } = string.Empty;
            public string TargetPath { get; set; } = string.Empty;

            /// <summary>
            /// When empty, the effect spawns at PositionToSpawn; otherwise it spawns relative to
            /// the object found at this path, and nothing spawns if that lookup fails.
            /// </summary>
            public string AttachedGameObjectPath { get; set; } = string.Empty;

            /// <summary>
            /// Only read when AttachedGameObjectPath is set: true spawns the effect on that object
            /// with Offset, while false spawns it once at the object's current world position plus
            /// Offset.
            /// </summary>
            public bool Attached { get; set; } = true;

            public Vector3 Offset { get; set; }

            public Vector3 PositionToSpawn { get; set; }


            public Quaternion Rotation { get; set; } = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(0), Angle.FromDegrees(0));

            public float Scale { get; set; } = 1f;

            public bool Loop { get; set; } = true;

            public VFXManager.Vfx.vfxDestroyOption DestroyOption { get; set; } = VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd;
        }

        /// <summary>
        /// Pairs a spawned effect with its configuration; the field is public so it can be passed
        /// by ref to UnSpawn.
        /// </summary>
        private class ActiveVfx
        {
            public GameObject _vfxGo;

            public VfxTriggered VfxTriggered { get; set; }

            public ActiveVfx(GameObject vfx, VfxTriggered vfxTriggered)
            {
                _vfxGo = vfx;
                VfxTriggered = vfxTriggered;
            }
        }

        private VFXManager _vfxManager = null;
        public List<VfxTriggered> vfxList { get; set; } = new List<VfxTriggered>();
        /// <summary>
        /// Spawned effects keyed by VfxId + "-" + target path, e.g. "spark-Level/Player". There is
        /// at most one entry per key, so a second trigger for the same pair spawns nothing while
        /// the first is tracked.
        /// </summary>
        private Dictionary<string, ActiveVfx> _activeVfx = new Dictionary<string, ActiveVfx>();

        public override void OnStart()
        {
            base.OnStart();

            _vfxManager = World.GetGlobalComponent<VFXManager>();
            if (_vfxManager != null)
            {
                foreach (VfxTriggered vfx in vfxList)
                {
                    // Loads with manual unload so the assets stay available for spawns during
                    // later zone events. If no manager exists, nothing is loaded and the handlers
                    // below do nothing.
                    _vfxManager.LoadVfx(vfx.VfxPath, vfx.VfxClipName, CreateOptions.ResourcesManualUnload);
                }
            }

            Entered += OnEntered;
            Exited += OnExited;
        }

        public override void OnStop()
        {
            Entered -= OnEntered;
            Exited -= OnExited;

            // Only entries with a live game object are unspawned; the whole table is then cleared.
            foreach (KeyValuePair<string, ActiveVfx> vfx in _activeVfx)
            {
                if (vfx.Value._vfxGo != null)
                {
                    _vfxManager.UnSpawn(ref vfx.Value._vfxGo);
                }
            }
            _activeVfx.Clear();

            base.OnStop();
        }

        public void RefreshTargets()
        {
            refreshTargets();
        }

        /// <summary>
        /// Builds the same key as SpawnVfx and ignores an unknown key; the entry is removed only
        /// after its effect is unspawned.
        /// </summary>
        public void RemoveVfx(string vfxId, string gameObjectPath)
        {
            if (_vfxManager != null)
            {
                string key = vfxId + "-" + gameObjectPath;
                ActiveVfx vfx = null;
                _activeVfx.TryGetValue(key, out vfx);
                if (vfx != null && vfx._vfxGo != null)
                {
                    _vfxManager.UnSpawn(ref vfx._vfxGo);
                    _activeVfx.Remove(key);
                }
            }
        }

        /// <summary>
        /// Leaves vfx untouched when no tracked effect matches, so callers should pass null and
        /// test the result.
        /// </summary>
        public void GetVfx(string vfxId, string gameObjectPath, ref GameObject vfx)
        {
            if (_vfxManager != null)
            {
                string key = vfxId + "-" + gameObjectPath;
                ActiveVfx vfxGo = null;
                _activeVfx.TryGetValue(key, out vfxGo);
                if (vfxGo != null && vfxGo._vfxGo != null)
                {
                    vfx = vfxGo._vfxGo;
                }
            }
        }

        private void OnEntered(object sender, TriggerZoneEventArgs e)
        {
            if (_vfxManager != null)
            {
                foreach (VfxTriggered vfx in vfxList)
                {
                    if (vfx.OnEnter == true)
                    {
                        SpawnVfx(vfx, e.GameObject);
                    }
                }
            }
        }

        private void OnExited(object sender, TriggerZoneEventArgs e)
        {
            if (_vfxManager != null)
            {
                foreach (VfxTriggered vfx in vfxList)
                {
                    if (vfx.OnExist == true)
                    {
                        SpawnVfx(vfx, e.GameObject);
                    }
                }
            }
        }

        private void SpawnVfx(VfxTriggered vfx, GameObject target)
        {
            if (_vfxManager != null)
            {
                GameObject vfxGo = null;

                string key = vfx.VfxId + "-" + target.Path;
                // The ContainsKey check keeps Dictionary.Add below from throwing on a duplicate
                // key.
                if (vfx.TargetPath == target.Path && _activeVfx.ContainsKey(key) == false)
                {
                    if (vfx.AttachedGameObjectPath.Length == 0)
                    {
                        vfxGo = _vfxManager.SpawnVFXAtPosition(vfx.PositionToSpawn, vfx.VfxPath, vfx.VfxClipName, vfx.Scale, true, vfx.Loop, vfx.Rotation, vfx.DestroyOption);
                    }
                    else
                    {
                        GameObject vfxCasterObj = GameObject.FindObject(vfx.AttachedGameObjectPath);
                        if (vfxCasterObj != null)
                        {
                            if (vfx.Attached == true)
                            {
                                vfxGo = _vfxManager.SpawnVFXOnObject(vfxCasterObj, vfx.VfxPath, vfx.VfxClipName, vfx.Scale, true, vfx.Loop, vfx.Offset, vfx.Rotation, vfx.DestroyOption);
                            }
                            else
                            {
                                vfxGo = _vfxManager.SpawnVFXAtPosition(vfxCasterObj.WorldPosition + vfx.Offset, vfx.VfxPath, vfx.VfxClipName, vfx.Scale, true, vfx.Loop, vfx.Rotation, vfx.DestroyOption);
                            }
                        }
                    }
                }
                // Non-looping effects with DestroyAtTheEnd are left to the manager and never
                // tracked, so they cannot be removed or updated through this component.
                if (vfxGo != null && (vfx.Loop == true || vfx.DestroyOption != VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd))
                {
                    _activeVfx.Add(key, new ActiveVfx(vfxGo, vfx));
                }
            }
        }
    }
}

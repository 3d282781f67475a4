using System;
using System.Linq;

using Ixtarex.Aspects;

using Ixtarex.Engine;
using Ixtarex.Util;

using Game.Utils.Extensions;

namespace Game.Components.Graphics.VFX
{
    /// <summary>
    /// Component used to spawn a VFX on a gameObject
    /// </summary>
    [Component("Graphics/VFXPlayer")]
    [KeepInHeadlessMode(false)]
    class VFXPlayerComponent : Component, IFastAccess
    {
        /// <summary>
        /// VFXManager getter, used to access VFXManager methods
        /// </summary>
        private VFXManager VfxManager
        {
            // Reads the manager from the World on every access, so the guards below depend on the
            // current World returning one.
            get { return this.World.GetVfxMgr(); }
        }

        private string vfxPath;
        /// <summary>
        /// Vfx path getter/setter
        /// </summary>
        [FileName("Vfx", "*.bdae;*.tx")]
        public string VfxPath
        {
            get { return this.vfxPath; }
            set {
                // The old path is checked here, not the new value: an existing effect is unspawned
                // only when a non-empty path was set before.
                if(VfxPath!=null && VfxPath.Count() > 0)
                {
                    if (vfx != null)
                    {
                        VfxManager.UnSpawn(ref vfx);
                    }
                }
                vfxPath = value;
                // Setting the path respawns at once; with an empty or null path nothing is spawned
                // and any current effect stays in place.
                LoadAndSpawn();
            }
        }

        /// <summary>
        /// attached gameobject path.
        /// </summary>
        public string AttachedGameObjectPath { get; set; } = string.Empty;

        private Quaternion _rotation = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(0), Angle.FromDegrees(0));
        /// <summary>
        /// Rotation of the spawned VFX. This variable will be applied to the already spawned VFX.
        /// </summary>
        public Quaternion Rotation
        {
            get { return this._rotation; }
            // Each property setter stores the value first and then pushes it to the spawned
            // effect, so changes made before spawning are still used by the next spawn.
            set { this._rotation = value;this.VfxManager?.UpdateVfx(this.vfx, rotation: this._rotation); }
        }
        /// <summary>
        /// GameObject of the spawned VFX
        /// </summary>
        public GameObject vfx = null;

        private float _scale = 1f;
        /// <summary>
        /// Scale of the spawned VFX. This variable will be applied to the already spawned VFX.
        /// </summary>
        public float Scale
        {
            get { return this._scale; }
            // Scale goes as the second positional argument; the other setters pass null there to
            // leave the scale unchanged.
            set { this._scale = value; this.VfxManager?.UpdateVfx(this.vfx, _scale); }
        }

        private bool _loop = true;
        /// <summary>
        /// The boolean that controls whether the spawned VFX should be looping or not. This variable will be applied to the already spawned VFX.
        /// </summary>
        public bool Loop
        {
            get { return this._loop; }
            set { this._loop = value; this.VfxManager?.UpdateVfx(this.vfx, null, loop: this._loop); }
        }

        private Vector3 _offset = new Vector3();
        /// <summary>
        /// Offset of the spawned VFX. This variable will be applied to the already spawned VFX.
        /// </summary>
        public Vector3 Offset
        {
            get { return this._offset; }
            set { this._offset = value; this.VfxManager?.UpdateVfx(this.vfx, null, offset: this._offset); }
        }

        private VFXManager.Vfx.vfxDestroyOption _destroyOption = VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd;
        /// <summary>
        /// Detroy option of the spawned VFX. This variable will be applied to the already spawned VFX.
        /// </summary>
        public VFXManager.Vfx.vfxDestroyOption DestroyOption
        {
            get { return this._destroyOption; }
            // The null arguments leave scale, loop, offset and rotation as they are and change
            // only the destroy option.
            set { this._destroyOption = value; this.VfxManager?.UpdateVfx(this.vfx, null, null,null, this._destroyOption); }
        }
        
        private String _vfxClipName = "";
        /// <summary>
        /// VFX clip name to start. This variable will be applied to the already spawned VFX.
        /// </summary>
        public String VfxClipName
        {
            get { return _vfxClipName; }
            set { _vfxClipName = value; this.VfxManager?.UpdateVfx(vfx, null, null, null,null, null, _vfxClipName); }
        }

        /// <summary>
        /// The boolean that controls whether the VFX should be played or not at creation
        /// </summary>
        public bool AutoStart { get; set; }

        private float _speedVfx = 1f;
        /// <summary>
        /// VFX play rate
        /// </summary>
        public float SpeedVfx
        {
            get { return this._speedVfx; }
            set { this._speedVfx = value; this.VfxManager?.UpdateVfx(this.vfx, null, null, null, null, null, null,this._speedVfx); }
        }

        private GameObject AttachedGameObject { get; set; }

        /// <summary>
        /// Used to load and spawn the VFX
        /// </summary>
        private void LoadAndSpawn()
        {
            if(this.VfxManager != null && this.VfxPath != null)
            {
                if (this.VfxPath.Count() > 0)
                {
                    if (vfx != null)
                    {
                        VfxManager.UnSpawn(ref vfx);
                    }
                    this.VfxManager.LoadVfx(this.VfxPath, "");
                    // A null or empty path falls back to the owning object; any other path is
                    // looked up with FindObject.
                    if (string.IsNullOrEmpty(AttachedGameObjectPath))
                    {
                        AttachedGameObject = GameObject;
                    }
                    else
                    {
                        AttachedGameObject = this.World.Root.FindObject(AttachedGameObjectPath);
                    }
                    // The fifth argument is passed as false here and in Cache, so spawning never
                    // plays by itself; playback comes only from AutoStart or Play.
                    vfx = this.VfxManager.SpawnVFXOnObject(AttachedGameObject, this.VfxPath, this.VfxClipName, Scale, false, Loop, Offset, Rotation, DestroyOption);
                    // A failed spawn leaves vfx null, so AutoStart is skipped and a later Play
                    // will try to spawn again through Cache.
                    if (vfx != null)
                    {
                        if (this.AutoStart)
                        {
                            this.Play();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the component has started.
        /// Used to load and spawn a VFX
        /// </summary>
        public override void OnStart()
        {
            LoadAndSpawn();
        }

        /// <summary>
        /// Used to instantiate a vfx that can be played via script.
        /// </summary>
        [Verb]
        public void Cache()
        {
            // Unlike LoadAndSpawn, this does not call LoadVfx and ignores AutoStart: it only
            // spawns the effect ready for a later Play.
            if (Enabled)
                if (this.VfxManager != null && this.VfxPath != null)
                    if (this.VfxPath.Count() > 0)
                    {
                        if (vfx != null)
                        {
                            VfxManager.UnSpawn(ref vfx);
                        }
                        if (string.IsNullOrEmpty(AttachedGameObjectPath))
                        {
                            AttachedGameObject = GameObject;
                        }
                        else
                        {
                            AttachedGameObject = this.World.Root.FindObject(AttachedGameObjectPath);
                        }
                        vfx = this.VfxManager.SpawnVFXOnObject(AttachedGameObject, this.VfxPath, this.VfxClipName, Scale, false, Loop, Offset, Rotation, DestroyOption);
                    }
        }

        /// <summary>
        /// Plays the currently loaded vfx
        /// </summary>
        [Verb]
        public void Play()
        {
            if (Enabled)
                if (this.VfxManager != null && this.VfxPath != null)
                    if (this.VfxPath.Count() > 0)
                    {
                        // Play spawns on demand, so it works without Cache or OnStart having run;
                        // if Cache also fails, PlayVfx still receives a null reference.
                        if (vfx == null)
                        {
                            Cache();
                        }
                        // Passed by reference because the manager may replace or clear the field,
                        // for example when the effect is destroyed at the end.
                        this.VfxManager.PlayVfx(ref this.vfx);
                    }
        }

        /// <summary>
        /// Stops the currently loaded vfx
        /// </summary>
        [Verb]
        public void Stop()
        {
            // Stop is allowed while the component is disabled, so deactivation can still stop a
            // playing effect.
            if (vfx != null)
                if (this.VfxManager != null)
                {
                    this.VfxManager.StopVfx(ref this.vfx);
                }
        }

        /// <summary>
        /// Called when the GameObject is deactivated.
        /// Stops VFX on deactivation
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // The base handler runs first, then the effect is stopped; it is stopped, not
            // unspawned, so a later Play reuses the same object.
            Stop();
        }
    }
}

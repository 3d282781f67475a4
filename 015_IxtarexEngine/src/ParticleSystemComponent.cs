/*
 * Wraps a native particle system as a scene node component, with most properties and lifecycle
 * hooks forwarding to cdecl exports of the nativeengine library through the pointer read from
 * INativeReference.Self. The managed state it keeps is a lazily built material list, an
 * editor-mode flag, and a hierarchical animation culler it may attach to its own game object.
 * OverrideMaterial writes a replacement material to the native side and to the cached list, then
 * raises OnMaterialsChanged. On activation it adds the culler when the global switch is on and the
 * object has none; deactivation and destruction remove and dispose it. The IFastAccess members
 * read and write fields and properties by integer token, and GetFastAccessToken turns a type and
 * member name into such a token, sending unknown names to the base class.
 */
#pragma warning disable 1591
#pragma warning disable 108
#pragma warning disable 114

namespace Ixtarex.Engine
{
    /// <summary>
    /// Registers the component under this path, marks it with KeepInHeadlessMode(false), and
    /// declares LightManagerComponent as a required system.
    /// </summary>
    [global::Ixtarex.Engine.ComponentAttribute("Graphics/Particles/ParticleSystem", true)]
    [global::Ixtarex.Engine.KeepInHeadlessModeAttribute(false)]
    [global::Ixtarex.Engine.RequiredSystemAttribute(typeof(global::Ixtarex.Engine.LightManagerComponent))]
    public class ParticleSystemComponent : global::Ixtarex.Engine.SceneNodeComponent, global::Ixtarex.Engine.IMaterialProvider, global::Ixtarex.Engine.IBounded, global::Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Lazily filled cache of the native materials, built on the first read of Materials and
        /// kept in step by OverrideMaterial; null until then.
        /// </summary>
        private global::System.Collections.Generic.List<global::Ixtarex.Engine.Material> materials;
        public event global::System.EventHandler OnMaterialsChanged;
        /// <summary>
        /// Managed-only flag; it has no native counterpart here, and changing it through the
        /// property resets the native simulation.
        /// </summary>
        private bool updateInEditorMode = false;
        /// <summary>
        /// Culler this component added to its own game object in OnActivate, kept so OnDeactivate
        /// and OnDestroy can remove and dispose exactly that instance; null when none is attached.
        /// </summary>
        private global::Ixtarex.Engine.AnimationHierarchicalCullerComponent animHierarchicalCullerComp;
        /// <summary>
        /// Name-to-token table shared by all instances, created on the first call to
        /// GetFastAccessToken.
        /// </summary>
        private static global::System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        // Constructor for the native code
        public ParticleSystemComponent(System.IntPtr sceneNode) : base(sceneNode)
        {
        }
        /// <summary>
        /// Every export below takes the native object pointer as its first argument and uses the
        /// cdecl convention, so the signatures must match the native side exactly.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr ParticleSystemComponent_Construct();

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float ParticleSystemComponent_GetBirthRate(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetBirthRate(System.IntPtr self, float value);

        /// <summary>
        /// Marshalling the bool as U1 reads a single byte, not the four-byte default used for Win32
        /// BOOL.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool ParticleSystemComponent_GetBirthEnabled(System.IntPtr self);

        /// <summary>
        /// The same one-byte marshalling applies to the bool argument, so native code receives 0 or
        /// 1 in a byte.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetBirthEnabled(System.IntPtr self, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool value);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern uint ParticleSystemComponent_GetMaximumParticles(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int ParticleSystemComponent_GetParticlesCount(System.IntPtr self);

        /// <summary>
        /// The setter takes an unsigned count, so a negative maximum cannot be passed from managed
        /// code.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetMaximumParticles(System.IntPtr self, uint value);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float ParticleSystemComponent_GetLifetime(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetLifetime(System.IntPtr self, float value);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float ParticleSystemComponent_GetTimeScale(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetTimeScale(System.IntPtr self, float value);

        /// <summary>
        /// The schedule is passed and returned by value, so its managed layout must match the
        /// native one.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern global::Ixtarex.Engine.ParticleAnimationSchedule ParticleSystemComponent_GetAnimationSchedule(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetAnimationSchedule(System.IntPtr self, global::Ixtarex.Engine.ParticleAnimationSchedule value);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
        private static extern bool ParticleSystemComponent_GetHasParticlesAlive(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern int ParticleSystemComponent_GetMaterialCount_private(System.IntPtr self);

        /// <summary>
        /// Returns a raw handle for the material at the given index; GetMaterials wraps each one
        /// with Material.FromHandle.
        /// </summary>
        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern System.IntPtr ParticleSystemComponent_GetMaterial_private(System.IntPtr self, int @bufferIndex);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_SetMaterial_private(System.IntPtr self, int @bufferIndex, System.IntPtr @handle);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_Warmup_private(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_OnPostUpdate_private(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_OnRender_private(System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_Update_private(System.IntPtr self, float @dt);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void ParticleSystemComponent_Reset_private(System.IntPtr self);
        /// <summary>
        /// Iterates lazily: the count is read once when enumeration starts, and each handle is
        /// fetched and wrapped only as the caller advances. If the count is zero, the sequence is
        /// empty.
        /// </summary>
        private global::System.Collections.Generic.IEnumerable<global::Ixtarex.Engine.Material> GetMaterials()
        {
            int count = this.GetMaterialCount_private();
            for (int i = 0; i < count; ++i)
            {
                System.IntPtr handle = this.GetMaterial_private(i);
                yield return global::Ixtarex.Engine.Material.FromHandle(handle, false);
            }
        }
        /// <summary>
        /// The first read copies every native material into the list, so later reads cost nothing,
        /// but a material changed on the native side by some other route is not seen until the
        /// cache is refreshed.
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<global::Ixtarex.Engine.Material> Materials
        {
            get
            {
                if (this.materials == null)
                {
                    this.materials = new global::System.Collections.Generic.List<Material>(this.GetMaterials());
                }
                return this.materials;
            }
        }
        /// <summary>
        /// Replaces the first material whose name matches ordinally, or the first material of all
        /// when name is null or empty. With keepOriginalParameters set, the passed material itself
        /// is overwritten with the old material's values before use. If nothing matches, nothing is
        /// written and no event is raised.
        /// </summary>
        public void OverrideMaterial(string name, global::Ixtarex.Engine.Material material, bool keepOriginalParameters)
        {
            // Counts positions in step with the enumeration, because the native setter and the
            // cache both address materials by index.
            int idx = 0;
            foreach (global::Ixtarex.Engine.Material mat in this.Materials)
            {
                if (string.IsNullOrEmpty(name) || string.CompareOrdinal(mat.Name, name) == 0)
                {
                    if (keepOriginalParameters)
                    {
                        material.CopyFrom(mat);
                    }
                    // The native side is updated first; the cache entry below is replaced with a
                    // fresh wrapper around the same handle.
                    this.SetMaterial_private(idx, material.Handle);
                    if (this.materials != null)
                    {
                        this.materials[idx] = global::Ixtarex.Engine.Material.FromHandle(material.Handle, false);
                    }
                    // Subscribers are notified only after both the native slot and the cache hold
                    // the new material.
                    if (this.OnMaterialsChanged != null)
                    {
                        this.OnMaterialsChanged(this, global::System.EventArgs.Empty);
                    }
                    // Only one material is replaced per call, and leaving at once also keeps the
                    // enumerator from moving on over the list that was just written.
                    break;
                }
                ++idx;
            }
        }
        /// <summary>
        /// Each access is a native call with no managed caching, so the value read is whatever the
        /// native system currently holds.
        /// </summary>
        public float BirthRate
        {
            get
            {
                return ParticleSystemComponent_GetBirthRate(((INativeReference)this).Self);
            }
            set
            {
                ParticleSystemComponent_SetBirthRate(((INativeReference)this).Self, value);
            }
        }
        public bool BirthEnabled
        {
            get
            {
                return ParticleSystemComponent_GetBirthEnabled(((INativeReference)this).Self);
            }
            set
            {
                ParticleSystemComponent_SetBirthEnabled(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Read and written directly on the native object; no managed check is made on the value.
        /// </summary>
        public uint MaximumParticles
        {
            get
            {
                return ParticleSystemComponent_GetMaximumParticles(((INativeReference)this).Self);
            }
            set
            {
                ParticleSystemComponent_SetMaximumParticles(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Read-only live count from the native system, shown to property browsers even though it
        /// cannot be set.
        /// </summary>
        [global::System.ComponentModel.Browsable(true)]
        public int ParticlesCount
        {
            get
            {
                return ParticleSystemComponent_GetParticlesCount(((INativeReference)this).Self);
            }
        }
        public float Lifetime
        {
            get
            {
                return ParticleSystemComponent_GetLifetime(((INativeReference)this).Self);
            }
            set
            {
                ParticleSystemComponent_SetLifetime(((INativeReference)this).Self, value);
            }
        }
        public float TimeScale
        {
            get
            {
                return ParticleSystemComponent_GetTimeScale(((INativeReference)this).Self);
            }
            set
            {
                ParticleSystemComponent_SetTimeScale(((INativeReference)this).Self, value);
            }
        }
        public global::Ixtarex.Engine.ParticleAnimationSchedule AnimationSchedule
        {
            get
            {
                return ParticleSystemComponent_GetAnimationSchedule(((INativeReference)this).Self);
            }
            set
            {
                ParticleSystemComponent_SetAnimationSchedule(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Read-only native query; GetFastValue exposes it under token 14, and SetFastValue ignores
        /// that token.
        /// </summary>
        public bool HasParticlesAlive
        {
            get
            {
                return ParticleSystemComponent_GetHasParticlesAlive(((INativeReference)this).Self);
            }
        }
        /// <summary>
        /// Advances the native simulation by dt, passed through unchanged.
        /// </summary>
        public void Update(float dt)
        {
            this.Update_private(dt);
        }
        protected int GetMaterialCount_private()
        {
            return ParticleSystemComponent_GetMaterialCount_private(((INativeReference)this).Self);
        }
        protected System.IntPtr GetMaterial_private(int @bufferIndex)
        {
            return ParticleSystemComponent_GetMaterial_private(((INativeReference)this).Self, @bufferIndex);
        }
        protected void SetMaterial_private(int @bufferIndex, System.IntPtr @handle)
        {
            ParticleSystemComponent_SetMaterial_private(((INativeReference)this).Self, @bufferIndex, @handle);
        }
        /// <summary>
        /// The base setup runs before warmup so the component is fully created when the native
        /// system pre-simulates.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            this.Warmup_private();
        }
        protected void Warmup_private()
        {
            ParticleSystemComponent_Warmup_private(((INativeReference)this).Self);
        }
        /// <summary>
        /// Public entry point that performs the same native reset used when UpdateInEditorMode
        /// changes.
        /// </summary>
        public void Restart()
        {
            this.Reset_private();
        }
        /// <summary>
        /// Changing the flag resets the simulation first, then stores the new value; setting the
        /// current value again does nothing, so it does not reset.
        /// </summary>
        public bool UpdateInEditorMode
        {
            get
            {
                return this.updateInEditorMode;
            }
            set
            {
                if (this.updateInEditorMode != value)
                {
                    this.Reset_private();
                    this.updateInEditorMode = value;
                }
            }
        }
        /// <summary>
        /// Removes and disposes a culler this component added before the base teardown runs; a
        /// culler added by anything else is left alone.
        /// </summary>
        protected override void OnDestroy()
        {
            if (this.animHierarchicalCullerComp != null)
            {
                this.GameObject.RemoveComponent(this.animHierarchicalCullerComp);
                this.animHierarchicalCullerComp.Dispose();
                this.animHierarchicalCullerComp = null;
            }
            base.OnDestroy();
        }
        /// <summary>
        /// Activation runs first; the culler is added only when the global switch is on and the
        /// game object has no culler of that type yet.
        /// </summary>
        public override void OnActivate()
        {
            this.Activate_private();
            if (global::Ixtarex.Engine.AnimationHierarchicalCullerComponent.AnimationHierarchicalCullerEnabled &&
                this.GameObject.GetComponent<global::Ixtarex.Engine.AnimationHierarchicalCullerComponent>() == null)
            {
                // A missing or destroyed culler is replaced by a new one, marked with CanSave set
                // to false.
                if (this.animHierarchicalCullerComp == null || (this.animHierarchicalCullerComp != null && this.animHierarchicalCullerComp.Destroyed))
                {
                    this.animHierarchicalCullerComp = this.GameObject.AddComponent<global::Ixtarex.Engine.AnimationHierarchicalCullerComponent>();
                    this.animHierarchicalCullerComp.CanSave = false;
                }
                else if (this.animHierarchicalCullerComp != null)
                {
                    // A live culler still held in the field is attached again rather than creating
                    // a second one.
                    this.GameObject.AddComponent<global::Ixtarex.Engine.AnimationHierarchicalCullerComponent>(this.animHierarchicalCullerComp);
                }
            }
        }
        /// <summary>
        /// The culler is removed and disposed before deactivation and the field cleared, so the
        /// next OnActivate creates a new one.
        /// </summary>
        public override void OnDeactivate()
        {
            if (this.animHierarchicalCullerComp != null)
            {
                this.GameObject.RemoveComponent(this.animHierarchicalCullerComp);
                this.animHierarchicalCullerComp.Dispose();
                this.animHierarchicalCullerComp = null;
            }
            this.Deactivate_private();
        }
        protected void OnPostUpdate_private()
        {
            ParticleSystemComponent_OnPostUpdate_private(((INativeReference)this).Self);
        }
        /// <summary>
        /// Each post-update tick forwards straight to the native hook with no managed work.
        /// </summary>
        public override void OnPostUpdate()
        {
            this.OnPostUpdate_private();
        }
        protected void OnRender_private()
        {
            ParticleSystemComponent_OnRender_private(((INativeReference)this).Self);
        }
        /// <summary>
        /// Skips the native render call once the component is destroyed; renderInfo is not used.
        /// </summary>
        public override void OnRender(global::Ixtarex.Engine.RenderInfo renderInfo)
        {
            if (!this.Destroyed)
            {
                this.OnRender_private();
            }
        }
        protected void Update_private(float @dt)
        {
            ParticleSystemComponent_Update_private(((INativeReference)this).Self, @dt);
        }
        protected void Reset_private()
        {
            ParticleSystemComponent_Reset_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Creates the native object and binds it to this wrapper through InitSelf, passing true.
        /// </summary>
        protected override void ConstructNative()
        {
            this.InitSelf(ParticleSystemComponent_Construct(), true);
        }

        /// <summary>
        /// Level 0 addresses this class, and a higher level is passed to the base with one less, so
        /// each class in the chain strips one level. The switch matches the bare ids 1 to 14 from
        /// GetFastAccessToken; any other id, including negative ones turned into large values by
        /// the uint cast, throws FastAccessException.
        /// </summary>
        void global::Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }
            switch ((uint)token)
            {
                // Materials, ParticlesCount and HasParticlesAlive have no setter, so writes to
                // these tokens are ignored without error.
                case 5U:
                case 10U:
                case 14U:
                {
                    return;
                }
                // Tokens 1 to 4 write the backing fields directly, with no side effects: token 3
                // stores the flag without the reset that token 6 performs through the property.
                case 1U:
                {
                    // The value is cast to List of Material, so any other type throws
                    // InvalidCastException.
                    this.materials = (global::System.Collections.Generic.List<global::Ixtarex.Engine.Material>)value;
                    return;
                }
                case 2U:
                {
                    // Assigns the whole delegate, replacing every current subscriber rather than
                    // adding one.
                    this.OnMaterialsChanged = (global::System.EventHandler)value;
                    return;
                }
                case 3U:
                {
                    this.updateInEditorMode = (bool)value;
                    return;
                }
                case 4U:
                {
                    this.animHierarchicalCullerComp = (global::Ixtarex.Engine.AnimationHierarchicalCullerComponent)value;
                    return;
                }
                // Goes through the property, so the native simulation is reset when the value
                // changes.
                case 6U:
                {
                    this.UpdateInEditorMode = (bool)value;
                    return;
                }
                case 7U:
                {
                    this.BirthRate = (float)value;
                    return;
                }
                case 8U:
                {
                    this.BirthEnabled = (bool)value;
                    return;
                }
                case 9U:
                {
                    // An unboxing cast, so the boxed value must be exactly a uint; a boxed int
                    // throws.
                    this.MaximumParticles = (uint)value;
                    return;
                }
                case 11U:
                {
                    this.Lifetime = (float)value;
                    return;
                }
                case 12U:
                {
                    this.TimeScale = (float)value;
                    return;
                }
                case 13U:
                {
                    this.AnimationSchedule = (global::Ixtarex.Engine.ParticleAnimationSchedule)value;
                    return;
                }
            }
            throw new global::Ixtarex.Aspects.FastAccessException(token);
        }

        /// <summary>
        /// Mirrors SetFastValue for reads: level 0 is handled here, a higher level is passed to the
        /// base with one less, and unknown ids throw FastAccessException.
        /// </summary>
        object global::Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            switch ((uint)token)
            {
                // Returns the raw cache, which is null until Materials has been read once; token 5
                // builds it.
                case 1U:
                {
                    return this.materials;
                }
                case 2U:
                {
                    return this.OnMaterialsChanged;
                }
                case 3U:
                {
                    return this.updateInEditorMode;
                }
                case 4U:
                {
                    return this.animHierarchicalCullerComp;
                }
                case 5U:
                {
                    // Reading this token fills the material cache if it is still empty.
                    return this.Materials;
                }
                case 6U:
                {
                    return this.UpdateInEditorMode;
                }
                case 7U:
                {
                    // Property tokens return the boxed value from a live native call.
                    return this.BirthRate;
                }
                case 8U:
                {
                    return this.BirthEnabled;
                }
                case 9U:
                {
                    return this.MaximumParticles;
                }
                case 10U:
                {
                    return this.ParticlesCount;
                }
                case 11U:
                {
                    return this.Lifetime;
                }
                case 12U:
                {
                    return this.TimeScale;
                }
                case 13U:
                {
                    return this.AnimationSchedule;
                }
                case 14U:
                {
                    return this.HasParticlesAlive;
                }
            }
            throw new global::Ixtarex.Aspects.FastAccessException(token);
        }
        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads cannot both build the
        /// table.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        new protected static int GetFastAccessToken(global::Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // Built once with capacity 14, one slot for each entry below.
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new global::System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int>(14)
                {
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "materials"),1},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "OnMaterialsChanged"),2},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "updateInEditorMode"),3},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "animHierarchicalCullerComp"),4},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "Materials"),5},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "UpdateInEditorMode"),6},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "BirthRate"),7},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "BirthEnabled"),8},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "MaximumParticles"),9},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "ParticlesCount"),10},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "Lifetime"),11},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "TimeScale"),12},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "AnimationSchedule"),13},
                {new global::Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.ParticleSystemComponent", "HasParticlesAlive"),14}
                };
            }
            int mappedId;
            // Names not found here belong to a base class, so the lookup moves up one level.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out mappedId))
            {
                return global::Ixtarex.Engine.SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
            }
            // The level goes in bits 24 and up, and the id in the low bits. For example, BirthRate
            // at level 1 gives 7 | (1 << 24) = 16777223.
            return mappedId | (level << 24);
        }
    }
}
#pragma warning restore 1591

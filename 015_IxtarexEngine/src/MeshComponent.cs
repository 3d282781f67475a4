/*
 * Wraps a native mesh scene-node component so managed code can set up how it renders (shadows,
 * instancing, culling, skinning, bounds, technique modifiers) and can read or rewrite its geometry
 * part by part. Nearly every member forwards to a Cdecl export of the nativeengine library,
 * passing the component's native Self pointer. Managed arrays are pinned with PinnedPointer so
 * native code can copy into or out of them for the length of one call. Two managed caches sit in
 * front of native state: the material list, which is rebuilt lazily, dropped by SetMaterial and
 * patched in place by OverrideMaterial; and the part list, which InitParts fills once on first
 * part access. The nested MeshPartInternal holds the owning component and a buffer index, and
 * routes its per-part vertex, index, material and skinning calls back through the component's
 * protected wrappers. Whole-mesh helpers walk parts in index order and pack their data into one
 * contiguous array.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Reflection;
using Ixtarex.Templates;
using Ixtarex.Util;
using glitch.scene;
using glitch.video;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Handles displaying a mesh.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Geometry/Mesh")]
    
    [RequiredSystem(typeof(LightManagerComponent))]
    public class MeshComponent : SceneNodeComponent, IMaterialProvider, IBounded, IUngroupableComponent
    {
        /// <summary>
        /// Per-runtime-type cache of whether new instances join the shared before-render group.
        /// ConcurrentDictionary lets components be constructed on several threads, and the
        /// reflection check runs only once for each Type.
        /// </summary>
        private static ConcurrentDictionary<Type, bool> useMeshBeforeRenderComponentGroup = new ConcurrentDictionary<Type, bool>();
        /// <summary>
        /// MethodInfo of Component.OnBeforeRender, used as the key passed to World.GetGroup, so
        /// every qualifying mesh receives the same group object.
        /// </summary>
        private static MethodInfo meshOnBeforeRenderMethod = typeof(Component).GetMethod("OnBeforeRender");
        /// <summary>
        /// True when the runtime type's public OnBeforeRender is declared by MeshComponent itself,
        /// meaning the type inherits MeshComponent's native-forwarding override unchanged. Example:
        /// MeshComponent gives true. A subclass that overrides OnBeforeRender gives false, because
        /// DeclaringType is that subclass. A subclass that does not override gives true.
        /// </summary>
        private static Func<Type, bool> shouldBeInMeshOnBeforeRenderComponentGroup = type => type.GetMethod("OnBeforeRender").DeclaringType == typeof(MeshComponent);

        /// <summary>
        /// Stays null for skinned meshes and for types that override OnBeforeRender below
        /// MeshComponent. Otherwise it holds the group obtained in the constructor, and
        /// IsGroupMember compares against it.
        /// </summary>
        private ComponentGroup BeforeRenderComponentGroup = null;

        /// <summary>
        /// Parameterless path that hands a zero scene-node pointer to the main constructor.
        /// </summary>
        public MeshComponent() : this(IntPtr.Zero)
        {
        }

        public MeshComponent(IntPtr sceneNode) : base(sceneNode)
        {
            // The shadow defaults go through the property setters, so they reach native code at
            // once. Assigning ReceiveShadow also toggles the ShadowMap technique modifier when a
            // ShadowMapComponent exists in the world.
            CastShadow = MeshComponent.CastShadowDefaultValue;
            ReceiveShadow = true;

            // Skinned is evaluated first, so a skinned mesh never triggers the type lookup.
            // GetOrAdd runs the reflection predicate only the first time a given concrete Type is
            // seen, and reuses the stored answer after that.
            if (!Skinned && useMeshBeforeRenderComponentGroup.GetOrAdd(GetType(), shouldBeInMeshOnBeforeRenderComponentGroup))
            {
                BeforeRenderComponentGroup = World.GetGroup(meshOnBeforeRenderMethod);
            }
        }

        public virtual bool IsGroupMember(ComponentGroup group)
        {
            return BeforeRenderComponentGroup == null || BeforeRenderComponentGroup != group;
        }

        public event Action<Component, ComponentGroup> GroupMembershipChanged
        {
            add { }
            remove {  }
        }


        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MeshComponent_Construct();
        /// <summary>
        /// Creates the native object and registers it through InitSelf. Every wrapper below reads
        /// that pointer back through INativeReference.Self, so none of them may run before
        /// construction has completed.
        /// </summary>
        protected override void ConstructNative()
        {
            InitSelf(MeshComponent_Construct());
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_BindToNewSceneNodeCube_private(IntPtr self, IntPtr gameObject);
        /// <summary>
        /// Binds a native cube to the given game object using this component's native pointer. The
        /// sphere variant below differs only in the shape it binds.
        /// </summary>
        protected void BindToNewSceneNodeCube_private(IntPtr gameObject)
        {
            MeshComponent_BindToNewSceneNodeCube_private(((INativeReference)this).Self, gameObject);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_BindToNewSceneNodeSphere_private(IntPtr self, IntPtr gameObject);
        protected void BindToNewSceneNodeSphere_private(IntPtr gameObject)
        {
            MeshComponent_BindToNewSceneNodeSphere_private(((INativeReference)this).Self, gameObject);
        }

        public string DataID
        {
            get
            {
                var self = ((INativeReference)this).Self;
                string empty = null;
                var emptyHandle = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(empty);
                empty = ((emptyHandle == IntPtr.Zero) ? empty : Marshal.PtrToStringAnsi(emptyHandle));
                // The pointer returned for the data identifier is converted to a managed string by
                // the UTF-8 marshaler. The temporary handle allocated above is released before the
                // string is returned.
                var result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(MeshComponent_GetDataID(self));
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(emptyHandle);
                return result;
            }
        }
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MeshComponent_GetDataID(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetStaticallyBatchable(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool batchSkinnedMesh);
        /// <summary>
        /// The native side decides whether the mesh can be batched statically. batchSkinnedMesh is
        /// forwarded as a one-byte boolean, as is every bool that crosses this boundary under
        /// UnmanagedType.U1.
        /// </summary>
        public bool GetStaticallyBatchable(bool batchSkinnedMesh)
        {
            return MeshComponent_GetStaticallyBatchable(((INativeReference)this).Self, batchSkinnedMesh);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetCastShadow_private(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetCastShadow_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);
        /// <summary>
        /// Static and mutable, and read only by the constructor. Changing it affects components
        /// created afterwards, not ones that already exist.
        /// </summary>
        public static bool CastShadowDefaultValue = false;
        /// <summary>
        /// Has no managed backing field. Each get and set is a native round trip through the
        /// protected _private pair below.
        /// </summary>
        public bool CastShadow
        {
            get
            {
                return GetCastShadow_private();
            }
            set
            {
                SetCastShadow_private(value);
            }
        }
        protected bool GetCastShadow_private()
        {
            return MeshComponent_GetCastShadow_private(((INativeReference)this).Self);
        }
        protected void SetCastShadow_private([MarshalAs(UnmanagedType.U1)] bool value)
        {
            MeshComponent_SetCastShadow_private(((INativeReference)this).Self, value);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetReceiveShadow_private(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetReceiveShadow_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);
        /// <summary>
        /// Looks up the world-global ShadowMapComponent. When it is null, ReceiveShadow stores the
        /// flag natively and leaves the ShadowMap technique modifier untouched.
        /// </summary>
        private Component GetShadowMapComponent()
        {
            return World.GetGlobalComponent<ShadowMapComponent>();
        }
        public bool ReceiveShadow
        {
            get
            {
                return GetReceiveShadow_private();
            }
            set
            {
                // The ShadowMap modifier is enabled only when a shadow map component exists, is
                // active, and value is true. Example: if the component is present but inactive and
                // value is true, the modifier is disabled while the native receive flag is still
                // set to true.
                var shadowComponent = GetShadowMapComponent();
                if (shadowComponent != null)
                {
                    SetTechniqueModifierEnable("ShadowMap", shadowComponent.Active && value);
                }

                // The native receive flag is written after the modifier, whether or not a shadow
                // map component was found.
                SetReceiveShadow_private(value);
            }
        }
        protected bool GetReceiveShadow_private()
        {
            return MeshComponent_GetReceiveShadow_private(((INativeReference)this).Self);
        }
        protected void SetReceiveShadow_private([MarshalAs(UnmanagedType.U1)] bool value)
        {
            MeshComponent_SetReceiveShadow_private(((INativeReference)this).Self, value);
        }

        /// <summary>
        /// Plain managed flag with no native counterpart. The VisibleIf condition on
        /// InstancingCount refers to it.
        /// </summary>
        [TemplateIgnore(true), Category("Render States")]
		public bool Advanced { get; set; }

        /// <summary>
        /// The getter returns the managed copy, not GetInstanceCount_private. The setter calls
        /// native code only when the value changes. Because the field starts at 0, assigning 0 to a
        /// new component sends nothing to native.
        /// </summary>
        [Category("Render States"), VisibleIf("Advanced"), Description("If instancing is enabled, the shader must be written accordingly.")]
		public uint InstancingCount
        {
            get
            {
                return instancingCount;
            }
            set
            {
                if (instancingCount != value)
                {
                    instancingCount = value;
                    SetInstanceCount_private(instancingCount);
                }
            }
        }
        /// <summary>
        /// Sets the Instancing technique modifier and the native instanciable flag from the same
        /// value. InstancingCount is left unchanged.
        /// </summary>
        public void SetIsInstanciable(bool value)
        {
            SetTechniqueModifierEnable("Instancing", value);
            SetIsInstanciable_private(value);
        }

        /// <summary>
        /// Managed mirror of the instance count, written only by the InstancingCount setter.
        /// </summary>
        private uint instancingCount;
        /// <summary>
        /// Lazily built wrapper list. A null value means it must be rebuilt from native on the next
        /// Materials access.
        /// </summary>
        private List<Material> materials;

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MeshComponent_GetInstanceCount_private(IntPtr self);
        protected uint GetInstanceCount_private()
        {
            return MeshComponent_GetInstanceCount_private(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_SetInstanceCount_private(IntPtr self, uint count);
        protected bool SetInstanceCount_private(uint count)
        {
            return MeshComponent_SetInstanceCount_private(((INativeReference)this).Self, count);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetIsInstanciable_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);
        protected void SetIsInstanciable_private([MarshalAs(UnmanagedType.U1)] bool value)
        {
            MeshComponent_SetIsInstanciable_private(((INativeReference)this).Self, value);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetIsInstanciable_private(IntPtr self);
        protected bool GetIsInstanciable_private()
        {
            return MeshComponent_GetIsInstanciable_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Deferred iterator. The native material count is read when enumeration starts, and each
        /// element is a new wrapper created from that buffer's handle.
        /// </summary>
        private IEnumerable<Material> GetMaterials()
        {
            var materialCount = GetMaterialCount_private();
            for (int i = 0; i < materialCount; i++)
            {
                var handle = GetMaterial_private(i);
                yield return Material.FromHandle(handle, false);
            }
        }
        /// <summary>
        /// The first access materializes the iterator with ToList. Later accesses return that same
        /// list object until ClearMaterialCache sets the field back to null, so callers hold the
        /// cached list itself, not a copy.
        /// </summary>
        public IEnumerable<Material> Materials
        {
            get
            {
                if (materials == null)
                {
                    materials = GetMaterials().ToList();
                }
                return materials;
            }
        }
        /// <summary>
        /// Queries the native material count directly and never builds or consults the cached list.
        /// </summary>
        public int MaterialCount
        {
            get
            {
                return GetMaterialCount_private();
            }
        }
        public event EventHandler OnMaterialsChanged;
        /// <summary>
        /// Dropping the cache forces the next Materials read to rebuild from native. The event is
        /// optional so that batched changes can notify once.
        /// </summary>
        public void ClearMaterialCache(bool sendMaterialChangedEvent = true)
        {
            materials = null;
            if (sendMaterialChangedEvent)
            {
                SendMaterialsChanged();
            }
        }

        /// <summary>
        /// Raises OnMaterialsChanged with this component as sender. With no subscribers, nothing
        /// happens.
        /// </summary>
        protected void SendMaterialsChanged()
        {
            if (OnMaterialsChanged != null)
            {
                OnMaterialsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Order matters here. The native material is set first. Hardware skinning is then set up
        /// again for that one buffer, but only while Active; inactive components get it for all
        /// parts in OnActivate. Finally the cache is cleared, so listeners reading Materials see
        /// the new handle.
        /// </summary>
        public void SetMaterial(int bufferIndex, IntPtr handle, bool sendMaterialChangedEvent = true)
        {
            SetMaterial_private(bufferIndex, handle);

            if(Active)
                SetupHardwareSkinning_private(bufferIndex);

            ClearMaterialCache(sendMaterialChangedEvent);
        }

        /// <summary>
        /// Replaces at most one material: the first one whose name matches, in buffer order.
        /// Iterating Materials fills the cache, so index tracks the buffer index of each cached
        /// entry.
        /// </summary>
        public void OverrideMaterial(string name, Material material, bool keepOriginalParameters)
        {
            int index = 0;
            foreach (var mat in Materials)
            {
                // A null or empty name matches the first material. Otherwise names are compared
                // ordinally, so case and culture are ignored neither way. Example: with materials
                // named "Body" and "body", passing "body" hits index 1.
                if (string.IsNullOrEmpty(name) || string.CompareOrdinal(mat.Name, name) == 0)
                {
                    if (keepOriginalParameters)
                    {
                        // CopyFrom writes the replaced material's parameters into the material the
                        // caller passed in, mutating it before its handle is assigned.
                        material.CopyFrom(mat);
                    }
                    SetMaterial_private(index, material.Handle);

                    if (Active)
                        SetupHardwareSkinning_private(index);
                    // The cache is patched in place instead of being cleared, so the other cached
                    // wrappers survive.
                    if (materials != null)
                    {
                        materials[index] = Material.FromHandle(material.Handle, false);
                    }
                    SendMaterialsChanged();
                    // Leaving right after the indexer write also ends the foreach over the list
                    // that was just modified. List<T> would reject the next enumeration step after
                    // such a write.
                    break;
                }

                index++;
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetPartCount(IntPtr self);
        /// <summary>
        /// Part count straight from the native export. PartCount and InitParts use the separate
        /// _private export.
        /// </summary>
        public int GetPartCount()
        {
            return MeshComponent_GetPartCount(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MeshComponent_GetGeometryName(IntPtr self);
        /// <summary>
        /// Converts the native geometry name pointer with the UTF-8 marshaler. No native buffer is
        /// allocated on the managed side, so nothing is released afterwards.
        /// </summary>
        public string GetGeometryName()
        {
            var self = ((INativeReference)this).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(MeshComponent_GetGeometryName(self));
        }

        /// <summary>
        /// Combines the triangle count with the world bounding box corners, so two meshes with the
        /// same triangle total and the same world bounds produce the same value. The HashSum result
        /// is narrowed with an int cast.
        /// </summary>
        public int GetGeometryHash()
        {
            var box = WorldBoundingBox;
            return (int)HashSum.FromObjects(GetAllTrianglesCount(), box.MinEdge, box.MaxEdge);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_InitCustomMesh_private(IntPtr self);
        /// <summary>
        /// A nonzero result is what InitParts treats as permission to create and enumerate custom
        /// parts.
        /// </summary>
        protected int InitCustomMesh_private()
        {
            return MeshComponent_InitCustomMesh_private(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_CreateMeshPart_private(IntPtr self, PrimitiveType primitive, int vertexCount, int indexCount, GlitchVertexDescriptor vertexDescriptor, IntPtr material, [MarshalAs(UnmanagedType.U1)] bool dynamicVertex, [MarshalAs(UnmanagedType.U1)] bool dynamicIndex);
        /// <summary>
        /// Returns the buffer index of the newly created part. AddPart wraps this index in a
        /// MeshPart. A null material reaches here as IntPtr.Zero.
        /// </summary>
        protected int CreateMeshPart_private(PrimitiveType primitive, int vertexCount, int indexCount, GlitchVertexDescriptor vertexDescriptor, IntPtr material, [MarshalAs(UnmanagedType.U1)] bool dynamicVertex, [MarshalAs(UnmanagedType.U1)] bool dynamicIndex)
        {
            return MeshComponent_CreateMeshPart_private(((INativeReference)this).Self, primitive, vertexCount, indexCount, vertexDescriptor, material, dynamicVertex, dynamicIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_ResizeMeshPart(IntPtr self, int bufferIndex, int newVertexCount, int newIndexCount, [MarshalAs(UnmanagedType.U1)] bool initVertex, [MarshalAs(UnmanagedType.U1)] bool initIndex);
        /// <summary>
        /// Resizes one part's vertex and index storage in native code. The init flags are forwarded
        /// unchanged, and the boolean result comes straight from native.
        /// </summary>
        public bool ResizeMeshPart(int bufferIndex, int newVertexCount, int newIndexCount, [MarshalAs(UnmanagedType.U1)] bool initVertex, [MarshalAs(UnmanagedType.U1)] bool initIndex)
        {
            return MeshComponent_ResizeMeshPart(((INativeReference)this).Self, bufferIndex, newVertexCount, newIndexCount, initVertex, initIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_Clear_private(IntPtr self);
        /// <summary>
        /// Clears native geometry. ClearParts pairs this call with emptying the managed part list.
        /// </summary>
        protected void Clear_private()
        {
            MeshComponent_Clear_private(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetPrimitiveCount_private(IntPtr self, int bufferIndex);
        protected int GetPrimitiveCount_private(int bufferIndex)
        {
            return MeshComponent_GetPrimitiveCount_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetPrimitiveCount_private(IntPtr self, int bufferIndex, int value);
        /// <summary>
        /// Sets the number of primitives drawn for a part. The whole-mesh index helpers derive each
        /// part's index count from this value.
        /// </summary>
        protected void SetPrimitiveCount_private(int bufferIndex, int value)
        {
            MeshComponent_SetPrimitiveCount_private(((INativeReference)this).Self, bufferIndex, value);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern PrimitiveType MeshComponent_GetPrimitiveType_private(IntPtr self, int bufferIndex);
        protected PrimitiveType GetPrimitiveType_private(int bufferIndex)
        {
            return MeshComponent_GetPrimitiveType_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetPartCount_private(IntPtr self);
        protected int GetPartCount_private()
        {
            // Used by InitParts, PartCount and the whole-mesh loops, so all of them agree on the
            // native part count.
            return MeshComponent_GetPartCount_private(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetVertexCount_private(IntPtr self, int bufferIndex);
        protected int GetVertexCount_private(int bufferIndex)
        {
            return MeshComponent_GetVertexCount_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetVertexData_private(IntPtr self, int bufferIndex, IntPtr destBuffer);

        /// <summary>
        /// Copies a part's complete vertex data into destBuffer. The caller must size the buffer to
        /// vertex count times GetGlitchVertexSize_private, as GetVertices does.
        /// </summary>
        protected int GetVertexData_private(int bufferIndex, IntPtr destBuffer)
        {
            return MeshComponent_GetVertexData_private(((INativeReference)this).Self, bufferIndex, destBuffer);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetVertexData_private0(IntPtr self, int bufferIndex, glitch.video.E_VERTEX_ATTRIBUTE attribute, IntPtr destBuffer, int count, int valueSize);
        /// <summary>
        /// Reads one attribute stream of a part: count values of valueSize bytes each are written
        /// into destBuffer.
        /// </summary>
        protected int GetVertexData_private(int bufferIndex, E_VERTEX_ATTRIBUTE attribute, IntPtr destBuffer, int count, int valueSize)
        {
            return MeshComponent_GetVertexData_private0(((INativeReference)this).Self, bufferIndex, attribute, destBuffer, count, valueSize);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_SetVertexData_private(IntPtr self, int bufferIndex, glitch.video.E_VERTEX_ATTRIBUTE attribute, IntPtr sourceBuffer, int count, int valueSize, MeshVertexOptions options);
        /// <summary>
        /// Writes one whole attribute stream, count values of valueSize bytes, from sourceBuffer
        /// into the part.
        /// </summary>
        protected int SetVertexData_private(int bufferIndex, E_VERTEX_ATTRIBUTE attribute, IntPtr sourceBuffer, int count, int valueSize, MeshVertexOptions options)
        {
            return MeshComponent_SetVertexData_private(((INativeReference)this).Self, bufferIndex, attribute, sourceBuffer, count, valueSize, options);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_SetVertexData_private0(IntPtr self, int bufferIndex, glitch.video.E_VERTEX_ATTRIBUTE attribute, int vertexCount, int vertexSize, int destOffset, IntPtr sourceBuffer, int sourceOffset, MeshVertexOptions options);
        /// <summary>
        /// Range write for one attribute: vertexCount vertices taken from sourceOffset in the
        /// source and placed at destOffset in the part.
        /// </summary>
        protected int SetVertexData_private(int bufferIndex, E_VERTEX_ATTRIBUTE attribute, int vertexCount, int vertexSize, int destOffset, IntPtr sourceBuffer, int sourceOffset, MeshVertexOptions options)
        {
            return MeshComponent_SetVertexData_private0(((INativeReference)this).Self, bufferIndex, attribute, vertexCount, vertexSize, destOffset, sourceBuffer, sourceOffset, options);
        }
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_SetVertexData_private1(IntPtr self, int bufferIndex, glitch.video.E_VERTEX_ATTRIBUTE attribute, int blockCount, int vertexCount, int vertexSize, IntPtr destOffset, IntPtr sourceBuffer, IntPtr sourceOffset, MeshVertexOptions options);
        /// <summary>
        /// Multi-block write for one attribute. destOffset and sourceOffset are pointers to pinned
        /// int arrays holding blockCount entries each.
        /// </summary>
        protected int SetVertexData_private(int bufferIndex, E_VERTEX_ATTRIBUTE attribute, int blockCount, int vertexCount, int vertexSize, IntPtr destOffset, IntPtr sourceBuffer, IntPtr sourceOffset, MeshVertexOptions options)
        {
            return MeshComponent_SetVertexData_private1(((INativeReference)this).Self, bufferIndex, attribute, blockCount, vertexCount, vertexSize, destOffset, sourceBuffer, sourceOffset, options);
        }
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetVertexData_private2(IntPtr self, int bufferIndex, IntPtr data, int dataSize, MeshVertexOptions options);
        /// <summary>
        /// Replaces a part's raw vertex bytes. dataSize is a byte count, not a vertex count.
        /// </summary>
        protected void SetVertexData_private(int bufferIndex, IntPtr data, int dataSize, MeshVertexOptions options)
        {
            MeshComponent_SetVertexData_private2(((INativeReference)this).Self, bufferIndex, data, dataSize, options);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetVertexData_private3(IntPtr self, int bufferIndex, int blockCount, int vertexCount, IntPtr destOffset, IntPtr sourceBuffer, IntPtr sourceOffset, int vertexSize, MeshVertexOptions options);
        /// <summary>
        /// Multi-block raw copy across whole vertices, with offset arrays passed as pointers like
        /// the attribute variant above.
        /// </summary>
        protected void SetVertexData_private(int bufferIndex, int blockCount, int vertexCount, IntPtr destOffset, IntPtr sourceBuffer, IntPtr sourceOffset, int vertexSize, MeshVertexOptions options)
        {
            MeshComponent_SetVertexData_private3(((INativeReference)this).Self, bufferIndex, blockCount, vertexCount, destOffset, sourceBuffer, sourceOffset, vertexSize, options);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetVertexData_private4(IntPtr self, int bufferIndex, int vertexCount, int destOffset, IntPtr sourceBuffer, int sourceOffset, int vertexSize, MeshVertexOptions options);
        /// <summary>
        /// Single-range raw copy of vertexCount whole vertices of vertexSize bytes.
        /// </summary>
        protected void SetVertexData_private(int bufferIndex, int vertexCount, int destOffset, IntPtr sourceBuffer, int sourceOffset, int vertexSize, MeshVertexOptions options)
        {
            MeshComponent_SetVertexData_private4(((INativeReference)this).Self, bufferIndex, vertexCount, destOffset, sourceBuffer, sourceOffset, vertexSize, options);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_BindVertexBuffer_private(IntPtr self, int bufferIndex);
        /// <summary>
        /// Binds a single part's vertex buffer. The public helpers below bind or unbind either one
        /// index or every part.
        /// </summary>
        protected void BindVertexBuffer_private(int bufferIndex)
        {
            MeshComponent_BindVertexBuffer_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_BindAllVertexBuffers(IntPtr self);
        public void BindAllVertexBuffers()
        {
            MeshComponent_BindAllVertexBuffers(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_UnbindVertexBuffer(IntPtr self, int bufferIndex);
        public void UnbindVertexBuffer(int bufferIndex)
        {
            MeshComponent_UnbindVertexBuffer(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_UnbindAllVertexBuffers(IntPtr self);
        public void UnbindAllVertexBuffers()
        {
            MeshComponent_UnbindAllVertexBuffers(((INativeReference)this).Self);
        }
        
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetIndexCount_private(IntPtr self, int bufferIndex);
        /// <summary>
        /// Native index count of one part. GetIndices uses it to size the array it returns.
        /// </summary>
        protected int GetIndexCount_private(int bufferIndex)
        {
            return MeshComponent_GetIndexCount_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetIndexData_private(IntPtr self, int bufferIndex, IntPtr destBuffer, int count, int valueSize, MeshIndexOptions options);
        /// <summary>
        /// Reads count indices of valueSize bytes each. GetIndices calls it with 2-byte and 4-byte
        /// sizes to fill ushort or int arrays.
        /// </summary>
        protected int GetIndexData_private(int bufferIndex, IntPtr destBuffer, int count, int valueSize, MeshIndexOptions options)
        {
            return MeshComponent_GetIndexData_private(((INativeReference)this).Self, bufferIndex, destBuffer, count, valueSize, options);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_SetIndexData_private(IntPtr self, int bufferIndex, IntPtr sourceBuffer, int count, int valueSize, MeshIndexOptions options);
        /// <summary>
        /// Writes count indices of valueSize bytes. The part-level SetIndices overloads always pass
        /// sizeof(ushort).
        /// </summary>
        protected int SetIndexData_private(int bufferIndex, IntPtr sourceBuffer, int count, int valueSize, MeshIndexOptions options)
        {
            return MeshComponent_SetIndexData_private(((INativeReference)this).Self, bufferIndex, sourceBuffer, count, valueSize, options);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_BindIndexBuffer_private(IntPtr self, int bufferIndex);
        protected void BindIndexBuffer_private(int bufferIndex)
        {
            MeshComponent_BindIndexBuffer_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_BindAllIndexBuffers(IntPtr self);
        public void BindAllIndexBuffers()
        {
            MeshComponent_BindAllIndexBuffers(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_UnbindIndexBuffer(IntPtr self, int bufferIndex);
        public void UnbindIndexBuffer(int bufferIndex)
        {
            MeshComponent_UnbindIndexBuffer(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_UnbindAllIndexBuffers(IntPtr self);
        public void UnbindAllIndexBuffers()
        {
            MeshComponent_UnbindAllIndexBuffers(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_SetIndexData_private0(IntPtr self, int bufferIndex, int blockCount, int indexCount, IntPtr destOffset, IntPtr sourceBuffer, IntPtr sourceOffset, int indexSize, MeshIndexOptions options);
        /// <summary>
        /// Multi-block index copy; offsets are pointers to pinned int arrays.
        /// </summary>
        protected int SetIndexData_private(int bufferIndex, int blockCount, int indexCount, IntPtr destOffset, IntPtr sourceBuffer, IntPtr sourceOffset, int indexSize, MeshIndexOptions options)
        {
            return MeshComponent_SetIndexData_private0(((INativeReference)this).Self, bufferIndex, blockCount, indexCount, destOffset, sourceBuffer, sourceOffset, indexSize, options);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_SetIndexData_private1(IntPtr self, int bufferIndex, int indexCount, int destOffset, IntPtr sourceBuffer, int sourceOffset, int indexSize, MeshIndexOptions options);
        /// <summary>
        /// Single-range index copy from sourceOffset to destOffset.
        /// </summary>
        protected int SetIndexData_private(int bufferIndex, int indexCount, int destOffset, IntPtr sourceBuffer, int sourceOffset, int indexSize, MeshIndexOptions options)
        {
            return MeshComponent_SetIndexData_private1(((INativeReference)this).Self, bufferIndex, indexCount, destOffset, sourceBuffer, sourceOffset, indexSize, options);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_IsVertexAttributeShared_private(IntPtr self, E_VERTEX_ATTRIBUTE attribute1, E_VERTEX_ATTRIBUTE attribute2);
        /// <summary>
        /// Asks native whether two attributes share storage. The public wrapper casts
        /// VertexAttributes to E_VERTEX_ATTRIBUTE, which relies on the two enums having the same
        /// numeric values.
        /// </summary>
        protected bool IsVertexAttributeShared_private(E_VERTEX_ATTRIBUTE attribute1, E_VERTEX_ATTRIBUTE attribute2)
        {
            return MeshComponent_IsVertexAttributeShared_private(((INativeReference)this).Self, attribute1, attribute2);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_UnsharedVertexAttribute_private(IntPtr self, E_VERTEX_ATTRIBUTE attribute);
        protected void UnsharedVertexAttribute_private(E_VERTEX_ATTRIBUTE attribute)
        {
            MeshComponent_UnsharedVertexAttribute_private(((INativeReference)this).Self, attribute);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetMaterialCount_private(IntPtr self);
        /// <summary>
        /// Source of the material count for the iterator and MaterialCount.
        /// </summary>
        protected int GetMaterialCount_private()
        {
            return MeshComponent_GetMaterialCount_private(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MeshComponent_GetMaterial_private(IntPtr self, int bufferIndex);
        /// <summary>
        /// Returns the raw native material handle for a buffer index. Wrappers are built from it
        /// with Material.FromHandle.
        /// </summary>
        protected IntPtr GetMaterial_private(int bufferIndex)
        {
            return MeshComponent_GetMaterial_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetMaterial_private(IntPtr self, int bufferIndex, IntPtr handle);
        /// <summary>
        /// Writes only the native material. Callers handle skinning setup and cache invalidation
        /// themselves, as SetMaterial and OverrideMaterial do.
        /// </summary>
        protected void SetMaterial_private(int bufferIndex, IntPtr handle)
        {
            MeshComponent_SetMaterial_private(((INativeReference)this).Self, bufferIndex, handle);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern GlitchVertexDescriptor MeshComponent_GetGlitchVertexDescriptor_private(IntPtr self, int bufferIndex);
        protected GlitchVertexDescriptor GetGlitchVertexDescriptor_private(int bufferIndex)
        {
            return MeshComponent_GetGlitchVertexDescriptor_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MeshComponent_GetGlitchVertexSize_private(IntPtr self, int bufferIndex);
        /// <summary>
        /// Whole-vertex size in bytes. GetVertices multiplies it by the vertex count to size its
        /// byte buffer.
        /// </summary>
        protected uint GetGlitchVertexSize_private(int bufferIndex)
        {
            return MeshComponent_GetGlitchVertexSize_private(((INativeReference)this).Self, bufferIndex);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MeshComponent_GetGlitchStrideSize_private(IntPtr self, int bufferIndex, E_VERTEX_ATTRIBUTE attribute);
        /// <summary>
        /// Per-attribute stride in bytes, used by the attribute form of GetVertices.
        /// </summary>
        protected uint GetGlitchStrideSize_private(int bufferIndex, E_VERTEX_ATTRIBUTE attribute)
        {
            return MeshComponent_GetGlitchStrideSize_private(((INativeReference)this).Self, bufferIndex, attribute);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetRenderable_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool b);
        protected void SetRenderable_private([MarshalAs(UnmanagedType.U1)] bool b)
        {
            MeshComponent_SetRenderable_private(((INativeReference)this).Self, b);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_UpdateBoundingBox(IntPtr self);
        /// <summary>
        /// Asks native to recompute the bounds. SetBoundingBox below supplies them explicitly
        /// instead.
        /// </summary>
        public void UpdateBoundingBox()
        {
            MeshComponent_UpdateBoundingBox(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetBoundingBox(IntPtr self, IntPtr box);
        /// <summary>
        /// Passes the address of the by-value copy of box, which lives in this frame. The pointer
        /// is valid only for the duration of the native call.
        /// </summary>
        public unsafe void SetBoundingBox(AxisBox3 box)
        {
            MeshComponent_SetBoundingBox(((INativeReference)this).Self, new IntPtr(&box));
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetAllowImplicitBoundingBoxUpdate(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetAllowImplicitBoundingBoxUpdate(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool allow);
        /// <summary>
        /// Native flag controlling implicit bounding box updates. It has no managed copy, so get
        /// and set are both native round trips.
        /// </summary>
        public bool AllowImplicitBoundingBoxUpdate
        {
            get
            {
                return MeshComponent_GetAllowImplicitBoundingBoxUpdate(((INativeReference)this).Self);
            }
            set
            {
                MeshComponent_SetAllowImplicitBoundingBoxUpdate(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetTechniqueModifierEnable(IntPtr self, string techniqueModifier, [MarshalAs(UnmanagedType.U1)] bool enable);
        /// <summary>
        /// The name goes through the UTF-8 marshaler and is read back as an ANSI string before the
        /// call. When the marshaler returns IntPtr.Zero, the original string is passed as is. The
        /// temporary native buffer is released after the native call returns.
        /// </summary>
        public void SetTechniqueModifierEnable(string techniqueModifier, [MarshalAs(UnmanagedType.U1)] bool enable)
        {
            var self = ((INativeReference)this).Self;
            var techniqueModifierHandle = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(techniqueModifier);
            techniqueModifier = ((techniqueModifierHandle == IntPtr.Zero) ? techniqueModifier : Marshal.PtrToStringAnsi(techniqueModifierHandle));
            MeshComponent_SetTechniqueModifierEnable(self, techniqueModifier, enable);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(techniqueModifierHandle);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetTexCoordScaleOffset(IntPtr self, int partIdx, int unit, Vector4 scaleOffset);
        /// <summary>
        /// Sets a Vector4 scale/offset for one texture unit of one part. It is passed by value;
        /// GetTexCoordScaleOffset reads it back.
        /// </summary>
        public void SetTexCoordScaleOffset(int partIdx, int unit, Vector4 scaleOffset)
        {
            MeshComponent_SetTexCoordScaleOffset(((INativeReference)this).Self, partIdx, unit, scaleOffset);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern Vector4 MeshComponent_GetTexCoordScaleOffset(IntPtr self, int partIdx, int unit);
        public Vector4 GetTexCoordScaleOffset(int partIdx, int unit)
        {
            return MeshComponent_GetTexCoordScaleOffset(((INativeReference)this).Self, partIdx, unit);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetSkinned(IntPtr self);
        /// <summary>
        /// Read by the constructor, where a true value keeps the component out of the before-render
        /// group.
        /// </summary>
        public bool Skinned
        {
            get
            {
                return MeshComponent_GetSkinned(((INativeReference)this).Self);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_GetBoneCount(IntPtr self);
        public int GetBoneCount()
        {
            return MeshComponent_GetBoneCount(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_AttachSkeleton(IntPtr self, IntPtr skeletonRoot);
        /// <summary>
        /// Forwards the skeleton root pointer as is. The ByUID variant below takes the same
        /// argument type and differs only in its native entry point.
        /// </summary>
        public void AttachSkeleton(IntPtr skeletonRoot)
        {
            MeshComponent_AttachSkeleton(((INativeReference)this).Self, skeletonRoot);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_AttachSkeletonByUID(IntPtr self, IntPtr skeletonRoot);
        public void AttachSkeletonByUID(IntPtr skeletonRoot)
        {
            MeshComponent_AttachSkeletonByUID(((INativeReference)this).Self, skeletonRoot);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetSkinningEnabled(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool enable);
        /// <summary>
        /// Native skinning toggle for this component. EnableHardwareSkinning below is a separate,
        /// static setting.
        /// </summary>
        public void SetSkinningEnabled([MarshalAs(UnmanagedType.U1)] bool enable)
        {
            MeshComponent_SetSkinningEnabled(((INativeReference)this).Self, enable);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MeshComponent_GetVertexBufferHandlePtr_private(IntPtr self, int partIdx);
        protected IntPtr GetVertexBufferHandlePtr_private(int partIdx)
        {
            return MeshComponent_GetVertexBufferHandlePtr_private(((INativeReference)this).Self, partIdx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MeshComponent_GetIndexBufferHandlePtr_private(IntPtr self, int partIdx);
        protected IntPtr GetIndexBufferHandlePtr_private(int partIdx)
        {
            return MeshComponent_GetIndexBufferHandlePtr_private(((INativeReference)this).Self, partIdx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MeshComponent_GetVertexBufferSize_private(IntPtr self, int partIdx);
        protected uint GetVertexBufferSize_private(int partIdx)
        {
            return MeshComponent_GetVertexBufferSize_private(((INativeReference)this).Self, partIdx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MeshComponent_GetVertexBufferStride_private(IntPtr self, int partIdx);
        protected uint GetVertexBufferStride_private(int partIdx)
        {
            return MeshComponent_GetVertexBufferStride_private(((INativeReference)this).Self, partIdx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MeshComponent_GetIndexBufferSize_private(IntPtr self, int partIdx);
        protected uint GetIndexBufferSize_private(int partIdx)
        {
            return MeshComponent_GetIndexBufferSize_private(((INativeReference)this).Self, partIdx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint MeshComponent_GetVertexAttributesMask_private(IntPtr self, int partIdx);
        protected uint GetVertexAttributesMask_private(int partIdx)
        {
            return MeshComponent_GetVertexAttributesMask_private(((INativeReference)this).Self, partIdx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetEnableHardwareSkinning();
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetEnableHardwareSkinning([MarshalAs(UnmanagedType.U1)] bool enable);
        /// <summary>
        /// Static and not tied to an instance: it reads and writes one setting in the native
        /// library shared by every mesh.
        /// </summary>
        public static bool EnableHardwareSkinning
        {
            get
            {
                return MeshComponent_GetEnableHardwareSkinning();
            }
            set
            {
                MeshComponent_SetEnableHardwareSkinning(value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetTransformSceneNodePulseDirty(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool dirty);
        /// <summary>
        /// Thin wrappers over the native transform dirty flags. Set-pulse, the two getters and
        /// never-dirty each map to their own export.
        /// </summary>
        public void SetTransformSceneNodePulseDirty([MarshalAs(UnmanagedType.U1)] bool dirty)
        {
            MeshComponent_SetTransformSceneNodePulseDirty(((INativeReference)this).Self, dirty);
        }
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetTransformSceneNodePulseDirty(IntPtr self);
        public bool GetTransformSceneNodePulseDirty()
        {
            return MeshComponent_GetTransformSceneNodePulseDirty(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetTransformSceneNodeDirty(IntPtr self);
        public bool GetTransformSceneNodeDirty()
        {
            return MeshComponent_GetTransformSceneNodeDirty(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetTransformSceneNodeIsNeverDirty(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool isNeverDirty);
        public void SetTransformSceneNodeIsNeverDirty([MarshalAs(UnmanagedType.U1)] bool isNeverDirty)
        {
            MeshComponent_SetTransformSceneNodeIsNeverDirty(((INativeReference)this).Self, isNeverDirty);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetTransformSceneNodeActive(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool active);
        /// <summary>
        /// Turns native transform tracking on or off for this component's scene node.
        /// </summary>
        public void SetTransformSceneNodeActive([MarshalAs(UnmanagedType.U1)] bool active)
        {
            MeshComponent_SetTransformSceneNodeActive(((INativeReference)this).Self, active);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_UpdateCachedTransformation(IntPtr self);
        /// <summary>
        /// Makes native code refresh its cached transformation.
        /// </summary>
        public void UpdateCachedTransformation()
        {
            MeshComponent_UpdateCachedTransformation(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetAutomaticCulling(IntPtr self, E_CULLING_TYPE cullingType);
        /// <summary>
        /// Sets the native automatic culling mode; GetAutomaticCulling returns what native
        /// currently holds.
        /// </summary>
        public void SetAutomaticCulling(E_CULLING_TYPE cullingType)
        {
            MeshComponent_SetAutomaticCulling(((INativeReference)this).Self, cullingType);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern E_CULLING_TYPE MeshComponent_GetAutomaticCulling(IntPtr self);
        public E_CULLING_TYPE GetAutomaticCulling()
        {
            return MeshComponent_GetAutomaticCulling(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetupHardwareSkinning_private(IntPtr self, int meshBufferIdx);
        /// <summary>
        /// Prepares hardware skinning for one buffer. It is called after material changes while
        /// Active, and for every part in OnActivate.
        /// </summary>
        protected void SetupHardwareSkinning_private(int meshBufferIdx)
        {
            MeshComponent_SetupHardwareSkinning_private(((INativeReference)this).Self, meshBufferIdx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetSkinningMode_private(IntPtr self, int meshBufferIdx, SkinningMode mode);
        /// <summary>
        /// Per-buffer skinning mode, exposed to callers through MeshPartInternal.SkinningMode.
        /// </summary>
        protected void SetSkinningMode_private(int meshBufferIdx, SkinningMode mode)
        {
            MeshComponent_SetSkinningMode_private(((INativeReference)this).Self, meshBufferIdx, mode);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern SkinningMode MeshComponent_GetSkinningMode_private(IntPtr self, int meshBufferIdx);
        protected SkinningMode GetSkinningMode_private(int meshBufferIdx)
        {
            return MeshComponent_GetSkinningMode_private(((INativeReference)this).Self, meshBufferIdx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_Warmup_private(IntPtr self);
        protected void Warmup_private()
        {
            MeshComponent_Warmup_private(((INativeReference)this).Self);
        }
        /// <summary>
        /// Native warmup runs before the base start logic.
        /// </summary>
        public override void OnStart()
        {
            Warmup_private();
            base.OnStart();
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_OnBeforeRender_private(IntPtr self);
        protected void OnBeforeRender_private()
        {
            MeshComponent_OnBeforeRender_private(((INativeReference)this).Self);
        }
        /// <summary>
        /// Calls base first, then reapplies the ShadowMap modifier from the current ReceiveShadow,
        /// because the shadow map component's Active state may have changed since the flag was set.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            var shadowComponent = GetShadowMapComponent();
            if (shadowComponent != null)
            {
                SetTechniqueModifierEnable("ShadowMap", shadowComponent.Active && ReceiveShadow);
            }

            // Skinning setup for all parts runs only once the component is Created. GetPartCount
            // is re-queried on each iteration.
            if(Created)
            {
                for(int i = 0; i < GetPartCount(); i++)
                {
                    SetupHardwareSkinning_private(i);
                }
            }

        }

        /// <summary>
        /// Forwards to native. renderInfo is not used. Subclasses that override this method are
        /// left out of the shared group by the constructor check.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            OnBeforeRender_private();
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetBoundingBox_private(IntPtr self, IntPtr boundingBox);
        /// <summary>
        /// Same stack-address scheme as SetBoundingBox, through a separate protected export.
        /// </summary>
        protected unsafe void SetBoundingBox_private(AxisBox3 boundingBox)
        {
            MeshComponent_SetBoundingBox_private(((INativeReference)this).Self, new IntPtr(&boundingBox));
        }

        /// <summary>
        /// Managed wrappers for parts. Null until InitParts runs; it is never reset to null
        /// afterwards.
        /// </summary>
        private List<MeshPart> parts;
        /// <summary>
        /// Set once by InitParts from InitCustomMesh_private. Both AddPart overloads throw while it
        /// is false.
        /// </summary>
        private bool canPart;

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MeshComponent_ActiveDriverBinding(IntPtr self, int index, [MarshalAs(UnmanagedType.U1)] bool state, [MarshalAs(UnmanagedType.U1)] bool onlyIfbatched);
        /// <summary>
        /// Forwards a part index with the state and onlyIfbatched flags, and returns native's int
        /// result unchanged.
        /// </summary>
        public int ActiveDriverBinding(int index, [MarshalAs(UnmanagedType.U1)] bool state, [MarshalAs(UnmanagedType.U1)] bool onlyIfbatched) 
        { 
            return MeshComponent_ActiveDriverBinding(((INativeReference)this).Self, index, state, onlyIfbatched);
        }

        /// <summary>
        /// Runs its body only while parts is null, so the native custom-mesh initialization happens
        /// at most once per component. When canPart is false, the list stays empty but non-null,
        /// and later calls do nothing.
        /// </summary>
        private void InitParts()
        {
            if (parts == null)
            {
                parts = new List<MeshPart>();
                canPart = InitCustomMesh_private() != 0;
                if (canPart)
                {
                    var partCount = GetPartCount_private();
                    for (int i = 0; i < partCount; i++)
                    {
                        // Existing native parts are wrapped at the indices they already have, so
                        // part i in the list matches native buffer i.
                        parts.Add(new MeshPart(this, i));
                    }
                }
            }
        }
        /// <summary>
        /// InitParts runs first so existing parts are wrapped before the new one is appended,
        /// keeping the list ordered by buffer index. The DynamicVertex and DynamicIndex flags are
        /// split into two booleans for native code.
        /// </summary>
        public MeshPart AddPart(PrimitiveType primitiveType, GlitchVertexDescriptor gvd, int vertexCount, int indexCount = 0, Material material = null, MeshOptions options = MeshOptions.None)
        {
            InitParts();
            if (canPart)
            {
                var bufferIndex = CreateMeshPart_private(primitiveType, vertexCount, indexCount, gvd, material == null ? IntPtr.Zero : material.Handle, (options & MeshOptions.DynamicVertex) != 0, (options & MeshOptions.DynamicIndex) != 0);
                var meshPart = new MeshPart(this, bufferIndex);
                parts.Add(meshPart);
                return meshPart;
            }
            else
            {
                // Thrown when InitCustomMesh_private reported zero, so no native buffer is
                // created.
                throw new Exception("Incompatible scene node type for part creation.");
            }
        }

        /// <summary>
        /// Indexes the managed list, so an out-of-range index throws ArgumentOutOfRangeException;
        /// TryGetPart is the non-throwing form.
        /// </summary>
        public MeshPart GetPart(int index)
        {
            InitParts();
            return parts[index];
        }

        public bool TryGetPart(int index, out MeshPart part)
        {
            InitParts();
            // Negative or too-large indices return false with part set to null, instead of
            // throwing.
            if (index >= 0 && index < parts.Count)
            {
                part = parts[index];
                return true;
            }
            part = null;
            return false;
        }

        public void ClearParts()
        {
            // InitParts runs before the native clear, so the custom-mesh initialization has
            // happened and the list exists; the list is then emptied to match native.
            InitParts();
            Clear_private();
            if (parts != null)
            {
                parts.Clear();
            }
        }

        public void SetRenderable(bool b)
        {
            // Public pass-through that turns native rendering of the mesh on or off.
            SetRenderable_private(b);
        }

        /// <summary>
        /// Read from native each time; it is not the count of the managed list.
        /// </summary>
        public int PartCount { get { return GetPartCount_private(); } }

        public IEnumerable<MeshPart> Parts
        {
            get
            {
                // Returns the live managed list, not a copy. Parts added later appear in an
                // enumeration a caller already holds.
                InitParts();
                return parts ?? Enumerable.Empty<MeshPart>();
            }
        }

        /// <summary>
        /// Builds the vertex descriptor from T's layout with VertexDescriptor.FromType, so callers
        /// need not pass one. Unlike the descriptor overload, it raises OnMaterialsChanged after
        /// adding the part.
        /// </summary>
        public MeshPart<T> AddPart<T>(PrimitiveType primitiveType, int vertexCount, int indexCount = 0, Material material = null, MeshOptions options = MeshOptions.None) where T : struct
        {
            InitParts();
            if (canPart)
            {
                var bufferIndex = CreateMeshPart_private(primitiveType, vertexCount, indexCount, VertexDescriptor.FromType(typeof(T)).GlitchDescriptor, material == null ? IntPtr.Zero : material.Handle, (options & MeshOptions.DynamicVertex) != 0, (options & MeshOptions.DynamicIndex) != 0);
                MeshPart<T> meshPart = new MeshPart<T>(this, bufferIndex);

                parts.Add(meshPart);
                SendMaterialsChanged();

                return meshPart;
            }
            else
            {
                throw new Exception("Incompatible scene node type for part creation.");
            }
        }

        public int GetAllVertexCount(VertexAttributes attribute = VertexAttributes.Position)
        {
            // Counts vertices only in parts whose attribute mask contains attribute, with Position
            // as the default. Example: parts with 4 and 6 positioned vertices give 10.
            return Parts.Where(p => p.HasAttribute(attribute)).Sum(p => p.VertexCount);
        }

        /// <summary>
        /// Packs one attribute from every part into a single array, in part order.
        /// </summary>
        public T[] GetAllVertexData<T>(VertexAttributes attribute)
        {
            var result = new T[GetAllVertexCount(attribute)];

            // Returning early also keeps result[0] below from being read on an empty array.
            if (result.Length == 0)
                return result;

            var partCount = GetPartCount_private();

            // The element size comes from a default T instance. T must match the native
            // attribute's value layout, since native code copies size bytes per vertex.
            var size = Marshal.SizeOf(result[0]);
            using (var pinnedPointer = new PinnedPointer(result))
            {
                var currentResultPointer = (IntPtr)pinnedPointer;

                for (int partIndex = 0; partIndex < partCount; partIndex++)
                {
                    var attributes = new VertexAttributesCollection(GetVertexAttributesMask_private(partIndex));
                    if (!attributes.Contains(attribute))
                        continue;

                    var alignedVertexCount = GetVertexCount_private(partIndex);

                    GetVertexData_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute, currentResultPointer, alignedVertexCount, size);
                    // Advances by that part's bytes. Example: parts of 4 and 6 vertices with a
                    // 12-byte Vector3 mean part 0 fills bytes 0 to 47 and part 1 starts at byte
                    // 48.
                    currentResultPointer += alignedVertexCount * size;
                }
            }
            return result;
        }

        /// <summary>
        /// Inverse of GetAllVertexData. data must be non-empty, because data[0] gives the element
        /// size, and it must hold the packed values of every part that has the attribute, in part
        /// order.
        /// </summary>
        public void SetAllVertexData<T>(VertexAttributes attribute, T[] data, MeshVertexOptions options = MeshVertexOptions.None)
        {
            var vertexCount = GetAllVertexCount();
            var partCount = GetPartCount_private();
            var size = Marshal.SizeOf(data[0]);
            using (var pinnedPointer = new PinnedPointer(data))
            {
                var currentDataPointer = (IntPtr)pinnedPointer;

                for (int partIndex = 0; partIndex < partCount; partIndex++)
                {
                    var attributes = new VertexAttributesCollection(GetVertexAttributesMask_private(partIndex));
                    // Parts without the attribute consume nothing from data; the pointer advances
                    // only for parts that are written.
                    if (!attributes.Contains(attribute))
                        continue;

                    var alignedVertexCount = GetVertexCount_private(partIndex);

                    SetVertexData_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute, currentDataPointer, alignedVertexCount, size, options);
                    currentDataPointer += alignedVertexCount * size;
                }
            }
        }

        public int GetAllIndicesCount()
        {
            // A strip of n primitives needs Size() plus n minus 1 indices, while a list needs n
            // times Size(). Example: with Size() of 3, five triangles take 7 indices as a strip
            // and 15 as a list.
            return Parts.Sum(p => PrimitiveTypeExtensions.IsStrip(p.PrimitiveType) ? p.PrimitiveType.Size() + p.PrimitiveCount - 1 : p.PrimitiveCount * p.PrimitiveType.Size());
        }

        public unsafe ushort[] GetAllIndices()
        {
            // Indices are ushort, so each value is in the range 0 to 65535.
            var result = new ushort[GetAllIndicesCount()];

            var partCount = GetPartCount_private();
            var size = sizeof(ushort);

            using (var pinnedPointer = new PinnedPointer(result))
            {
                var currentPointer = (IntPtr)pinnedPointer;

                for (int partIndex = 0; partIndex < partCount; partIndex++)
                {
                    var primitiveType = GetPrimitiveType_private(partIndex);
                    var primitiveCount = GetPrimitiveCount_private(partIndex);

                    // Recomputes each part's count from native type and primitive count with the
                    // same formula as GetAllIndicesCount, so the per-part slices add up to the
                    // array length.
                    var alignedIndexCount = PrimitiveTypeExtensions.IsStrip(primitiveType) ? primitiveCount - 1 + primitiveType.Size() : primitiveCount * primitiveType.Size();

                    // Each part's slice is read with MeshIndexOptions.None and placed directly
                    // after the previous part's slice.
                    GetIndexData_private(partIndex, currentPointer, alignedIndexCount, size, MeshIndexOptions.None);
                    currentPointer += alignedIndexCount * size;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of GetAllIndices. indices must be laid out with each part's slice in part order,
        /// sized by the same strip/list formula.
        /// </summary>
        public unsafe void SetAllIndices(ushort[] indices, MeshIndexOptions options = MeshIndexOptions.None)
        {
            var vertexCount = GetAllIndicesCount();
            var partCount = GetPartCount_private();
            var size = sizeof(ushort);

            using (var pinnedPointer = new PinnedPointer(indices))
            {
                var currentPointer = (IntPtr)pinnedPointer;

                for (int partIndex = 0; partIndex < partCount; partIndex++)
                {
                    var primitiveType = GetPrimitiveType_private(partIndex);
                    var primitiveCount = GetPrimitiveCount_private(partIndex);

                    var alignedIndexCount = PrimitiveTypeExtensions.IsStrip(primitiveType) ? primitiveCount - 1 + primitiveType.Size() : primitiveCount * primitiveType.Size();

                    SetIndexData_private(partIndex, currentPointer, alignedIndexCount, size, options);
                    currentPointer += alignedIndexCount * size;
                }
            }
        }

        public Vector3[] GetAllVertexPositions()
        {
            // Convenience wrapper: positions are read as Vector3. Color0 below is read as Color32.
            return GetAllVertexData<Vector3>(VertexAttributes.Position);
        }

        public Color32[] GetAllVertexColors()
        {
            return GetAllVertexData<Color32>(VertexAttributes.Color0);
        }

        public void SetAllVertexColors(Color32[] colors, MeshVertexOptions options = MeshVertexOptions.None)
        {
            SetAllVertexData(VertexAttributes.Color0, colors, options);
        }

        public Vector3[] GetAllTriangles()
        {
            // Sized for three positions per triangle across the triangle-type parts. Each part's
            // array is copied in turn at the running offset.
            var result = new Vector3[GetAllTrianglesCount() * 3];

            var currentPosition = 0;
            foreach (var p in Parts)
            {
                var triangles = p.GetTriangles();
                triangles.CopyTo(result, currentPosition);
                currentPosition += triangles.Length;
            }

            return result;
        }

        public Vector2[] GetAllTrianglesTexCoord0()
        {
            // Same packing as GetAllTriangles, using the Texture0 stream as Vector2.
            var result = new Vector2[GetAllTrianglesCount() * 3];

            var currentPosition = 0;
            foreach (var p in Parts)
            {
                var triangles = p.GetTrianglesTexCoord0();
                triangles.CopyTo(result, currentPosition);
                currentPosition += triangles.Length;
            }

            return result;
        }

        private int GetAllTrianglesCount()
        {
            // Sums primitive counts of triangle-type parts only. Other primitive types count as
            // zero.
            return Parts.Where(p => p.PrimitiveType.IsTriangle()).Sum(p => p.PrimitiveCount);
        }

        public void UnsharedVertexAttribute(VertexAttributes vertexAttributes)
        {
            // Casts the public enum to the native one; the numeric values must line up.
            UnsharedVertexAttribute_private((E_VERTEX_ATTRIBUTE)vertexAttributes);
        }

        public bool IsVertexAttributeShared(VertexAttributes vertexAttributes1, VertexAttributes vertexAttributes2)
        {
            return IsVertexAttributeShared_private((E_VERTEX_ATTRIBUTE)vertexAttributes1, (E_VERTEX_ATTRIBUTE)vertexAttributes2);
        }

        /// <summary>
        /// Native static flag with no managed copy, read and written on every access.
        /// </summary>
        public bool IsStatic
        {
            get
            {
                return MeshComponent_GetIsStatic(((INativeReference)this).Self);
            }
            set
            {
                MeshComponent_SetIsStatic(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MeshComponent_GetIsStatic(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MeshComponent_SetIsStatic(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// Per-part handle. It holds only the owning component and a buffer index, so every
        /// operation goes back through the component's protected native wrappers, and the index
        /// must stay valid in native.
        /// </summary>
        public abstract class MeshPartInternal
        {
            private MeshComponent meshComponent;
            private int partIndex;
            /// <summary>
            /// Cached wrapper for this part's material, filled on first Material read or on
            /// assignment.
            /// </summary>
            private Material material;

            /// <summary>
            /// vertexType defaults to null. The typed SetVertices overloads compare the array's
            /// element type against it.
            /// </summary>
            internal MeshPartInternal(MeshComponent meshComponent, int partIndex, Type vertexType = null)
            {
                this.meshComponent = meshComponent;
                this.partIndex = partIndex;
                VertexType = vertexType;
            }

            public void SetVertices<T>(T[] vertices, MeshVertexOptions options = MeshVertexOptions.None) where T : struct
            {
                // The element type must equal VertexType exactly. When VertexType is null, every
                // typed array fails this check, because an array's element type is never null.
                if (vertices.GetType().GetElementType() != VertexType)
                {
                    throw new Exception("Incompatible vertex type in SubMesh.SetVertex().");
                }
                if (vertices.Length == 0)
                    return;

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    // Byte size equals length times the marshalled size of the first element.
                    // Example: 4 vertices of a 32-byte struct send 128 bytes and replace the
                    // part's whole vertex data.
                    var dataSize = vertices.Length * Marshal.SizeOf(vertices.GetValue(0));
                    meshComponent.SetVertexData_private(partIndex, (IntPtr)pinnedPointer, dataSize, options);
                }
            }

            /// <summary>
            /// Writes one attribute stream without checking the element type. vertices.Length is
            /// passed as the value count.
            /// </summary>
            public void SetVertices<T>(VertexAttributes attribute, T[] vertices, MeshVertexOptions options = MeshVertexOptions.None) where T : struct
            {
                if (vertices.Length == 0)
                    return;

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    var valueSize = Marshal.SizeOf(vertices.GetValue(0));
                    meshComponent.SetVertexData_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute, (IntPtr)pinnedPointer, vertices.Length, valueSize, options);
                }
            }

            public void BindVertexBuffer()
            {
                meshComponent.BindVertexBuffer_private(partIndex);
            }

            public T[] GetVertices<T>(VertexAttributes attribute) where T : struct
            {
                // Sized from the native vertex count, and an empty result is returned without a
                // native call. T must match the attribute's value layout.
                var result = new T[meshComponent.GetVertexCount_private(partIndex)];

                if (result.Length == 0)
                    return result;

                using (var pinnedPointer = new PinnedPointer(result))
                {
                    var valueSize = Marshal.SizeOf(result.GetValue(0));
                    meshComponent.GetVertexData_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute, (IntPtr)pinnedPointer, result.Length, valueSize);
                }
                return result;
            }

            public void SetIndices(int[] indices, MeshIndexOptions options = MeshIndexOptions.Translate)
            {
                // The checked cast throws OverflowException for any value below 0 or above 65535,
                // before anything is written to native.
                var shortIndices = indices.Select(x => checked((ushort)x)).ToArray();
                SetIndices(shortIndices, options);
            }

            public void BindIndexBuffer()
            {
                meshComponent.BindIndexBuffer_private(partIndex);
            }

            /// <summary>
            /// Always sends 2-byte indices. The default Translate option is forwarded to native as
            /// is.
            /// </summary>
            public void SetIndices(ushort[] indices, MeshIndexOptions options = MeshIndexOptions.Translate)
            {
                using (var pinnedPointer = new PinnedPointer(indices))
                {
                    meshComponent.SetIndexData_private(partIndex, (IntPtr)pinnedPointer, indices.Length, sizeof(ushort), options);
                }
            }

            /// <summary>
            /// Only ushort and int are supported. Any other T throws NotSupportedException after
            /// the index count has been queried.
            /// </summary>
            public T[] GetIndices<T>(MeshIndexOptions options = MeshIndexOptions.Translate)
            {
                var indexCount = meshComponent.GetIndexCount_private(partIndex);

                if (typeof(T) == typeof(ushort))
                {
                    var shortIndices = new ushort[indexCount];
                    using (var pinnedPointer = new PinnedPointer(shortIndices))
                    {
                        meshComponent.GetIndexData_private(partIndex, (IntPtr)pinnedPointer, shortIndices.Length, sizeof(ushort), options);
                    }
                    // The cast through object is needed because a concrete array cannot be
                    // converted directly to a generic T[].
                    return (T[])(object)shortIndices;
                }

                if (typeof(T) == typeof(int))
                {
                    var intIndices = new int[indexCount];
                    using (var pinnedPointer = new PinnedPointer(intIndices))
                    {
                        meshComponent.GetIndexData_private(partIndex, (IntPtr)pinnedPointer, intIndices.Length, sizeof(int), options);
                    }
                    return (T[])(object)intIndices;
                }

                throw new NotSupportedException("Index type '" + typeof(T).Name + "' not supported");
            }

            /// <summary>
            /// Set only by the constructor; it is the vertex type checked by the typed SetVertices
            /// overloads.
            /// </summary>
            public Type VertexType { get; private set; }

            public PrimitiveType PrimitiveType
            {
                get
                {
                    return meshComponent.GetPrimitiveType_private(partIndex);
                }
            }

            /// <summary>
            /// Reads and writes the native primitive count. Changing it also changes what the
            /// whole-mesh index helpers compute for this part.
            /// </summary>
            public int PrimitiveCount
            {
                get
                {
                    return meshComponent.GetPrimitiveCount_private(partIndex);
                }
                set
                {
                    meshComponent.SetPrimitiveCount_private(partIndex, value);
                }
            }

            public int VertexCount
            {
                get
                {
                    return meshComponent.GetVertexCount_private(partIndex);
                }
            }

            public int IndexCount
            {
                get
                {
                    return meshComponent.GetIndexCount_private(partIndex);
                }
            }

            public bool HasAttribute(VertexAttributes attribute)
            {
                return Attributes.Contains(attribute);
            }

            /// <summary>
            /// Builds a new collection from the native attribute mask on every access.
            /// </summary>
            public VertexAttributesCollection Attributes
            {
                get
                {
                    return new VertexAttributesCollection(meshComponent.GetVertexAttributesMask_private(partIndex));
                }
            }

            public Material Material
            {
                get
                {
                    // The wrapper is created from the native handle on first read and reused
                    // afterwards, until the setter replaces it.
                    if (material == null)
                    {
                        var handle = meshComponent.GetMaterial_private(partIndex);
                        material = Material.FromHandle(handle, false);
                    }
                    return material;
                }
                set
                {
                    // Assigns only when there is no cached wrapper yet or the handle differs, so
                    // assigning the same material again does nothing. The assignment goes through
                    // SetMaterial with the event on, which clears the component's material cache.
                    if (material == null && value != null || material != null && material.Handle != value.Handle)
                    {
                        material = value;
                        meshComponent.SetMaterial(partIndex, material.Handle, true);
                    }
                }
            }

            public Vector3[] GetTriangles()
            {
                var primitiveType = PrimitiveType;
                // Non-triangle parts give an empty array, which contributes nothing when
                // GetAllTriangles concatenates the parts.
                if (!PrimitiveTypeExtensions.IsTriangle(primitiveType))
                    return new Vector3[0];

                var vertices = GetVertices<Vector3>(VertexAttributes.Position);
                // Indexed parts are expanded to PrimitiveCount times 3 positions by looking up
                // each translated index. Non-indexed parts return the raw position stream.
                if (PrimitiveTypeExtensions.IsIndexed(primitiveType))
                {
                    var triangles = new Vector3[PrimitiveCount * 3];
                    var indices = GetIndices<ushort>(MeshIndexOptions.Translate);
                    for (int i = 0; i < triangles.Length; i++)
                    {
                        triangles[i] = vertices[indices[i]];
                    }
                    return triangles;
                }
                return vertices;
            }

            /// <summary>
            /// Same expansion as GetTriangles, applied to the Texture0 coordinates.
            /// </summary>
            public Vector2[] GetTrianglesTexCoord0()
            {
                var primitiveType = PrimitiveType;
                if (!PrimitiveTypeExtensions.IsTriangle(primitiveType))
                    return new Vector2[0];

                var texCoords = GetVertices<Vector2>(VertexAttributes.Texture0);
                if (PrimitiveTypeExtensions.IsIndexed(primitiveType))
                {
                    var triangles = new Vector2[PrimitiveCount * 3];
                    var indices = GetIndices<ushort>(MeshIndexOptions.Translate);
                    for (int i = 0; i < triangles.Length; i++)
                    {
                        triangles[i] = texCoords[indices[i]];
                    }
                    return triangles;
                }
                return texCoords;
            }

            public int ActiveMeshDriverBinding(bool state, bool onlyIfBatched)
            {
                // Returns -1 when there is no owning component; otherwise native's result.
                if (meshComponent != null)
                {
                    return meshComponent.ActiveDriverBinding(partIndex, state, onlyIfBatched);
                }
                return -1;
            }

            /// <summary>
            /// A new snapshot of buffer sizes, stride and native buffer handles on every read;
            /// later native changes do not update it.
            /// </summary>
            public MeshStatistics Statistics
            {
                get
                {
                    return new MeshStatistics
                    {
                        VertexSizeInBytes = meshComponent.GetVertexBufferSize_private(partIndex),
                        IndexSizeInBytes = meshComponent.GetIndexBufferSize_private(partIndex),
                        VertexStride = meshComponent.GetVertexBufferStride_private(partIndex),
                        VertexHandle = meshComponent.GetVertexBufferHandlePtr_private(partIndex),
                        IndexHandle = meshComponent.GetIndexBufferHandlePtr_private(partIndex)
                    };
                }
            }

            /// <summary>
            /// Per-part skinning mode, read from and written to native on each access.
            /// </summary>
            public SkinningMode SkinningMode
            {
                get
                {
                    return meshComponent.GetSkinningMode_private(partIndex);
                }
                set
                {
                    meshComponent.SetSkinningMode_private(partIndex, value);
                }
            }

            /// <summary>
            /// Reflects whether the owning component is Destroyed. After that, calls through this
            /// part still reach the component's native pointer.
            /// </summary>
            public bool MeshDestroyed
            {
                get
                {
                    return meshComponent.Destroyed;
                }
            }

            /// <summary>
            /// Forwards to the component with this part's index.
            /// </summary>
            public bool ResizeMeshPart(int newVertexCount, int newIndexCount, bool initVertex, bool initIndex)
            {
                return meshComponent.ResizeMeshPart(partIndex, newVertexCount, newIndexCount, initVertex, initIndex);
            }

            public void SetVertices<T>(T[] vertices, int vertexCount, int sourceOffset, int destOffset, MeshVertexOptions options = MeshVertexOptions.None) where T : struct
            {
                if (vertices.GetType().GetElementType() != VertexType)
                {
                    throw new Exception("Incompatible vertex type in SubMesh.SetVertex().");
                }
                if (vertices.Length == 0)
                    return;

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    // Size comes from Marshal.SizeOf(typeof(T)). vertexCount whole vertices are
                    // copied from sourceOffset to destOffset.
                    var vertexSize = Marshal.SizeOf(typeof(T));
                    meshComponent.SetVertexData_private(partIndex, vertexCount, destOffset, (IntPtr)pinnedPointer, sourceOffset, vertexSize, options);
                }
            }

            public void SetVertices<T>(T[] vertices, int blockCount, int vertexCount, int[] sourceOffset, int[] destOffset, MeshVertexOptions options = MeshVertexOptions.None) where T : struct
            {
                if (vertices.GetType().GetElementType() != VertexType)
                {
                    throw new Exception("Incompatible vertex type in SubMesh.SetVertex().");
                }
                if (vertices.Length == 0)
                    return;

                // The vertex array and both offset arrays stay pinned until the native call
                // returns. blockCount tells native how many offset pairs to read.
                using (var verticesPointer = new PinnedPointer(vertices))
                using (var sourceOffsetPointer = new PinnedPointer(sourceOffset))
                using (var destOffsetPointer = new PinnedPointer(destOffset))
                {
                    var vertexSize = Marshal.SizeOf(typeof(T));
                    meshComponent.SetVertexData_private(partIndex, blockCount, vertexCount, (IntPtr)destOffsetPointer, (IntPtr)verticesPointer, (IntPtr)sourceOffsetPointer, vertexSize, options);
                }
            }

            /// <summary>
            /// Raw bytes replace the whole vertex buffer, with vertices.Length passed as the byte
            /// count.
            /// </summary>
            public void SetVertices(byte[] vertices, MeshVertexOptions options = MeshVertexOptions.None)
            {
                if (vertices.Length == 0)
                    return;

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    meshComponent.SetVertexData_private(partIndex, (IntPtr)pinnedPointer, vertices.Length, options);
                }
            }

            public void SetVertices(byte[] vertices, int vertexCount, int vertexSize, int sourceOffset, int destOffset, MeshVertexOptions options = MeshVertexOptions.None)
            {
                // Requires vertexSize times vertexCount to fit in the array. Example: 4 vertices
                // of 32 bytes need at least 128 bytes. An empty array with a zero count passes and
                // returns without a call.
                if (vertexSize * vertexCount > vertices.Length)
                {
                    throw new Exception("Array Size Out Of Bounds in SubMesh.SetVertices().");
                }
                if (vertices.Length == 0)
                    return;

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    meshComponent.SetVertexData_private(partIndex, vertexCount, destOffset, (IntPtr)pinnedPointer, sourceOffset, vertexSize, options);
                }
            }

            public void SetVertices(byte[] vertices, int blockCount, int vertexCount, int vertexSize, int[] sourceOffset, int[] destOffset, MeshVertexOptions options = MeshVertexOptions.None)
            {
                // Same size check as the single-range byte overload, followed by a multi-block
                // copy with pinned offset arrays.
                if (vertexSize * vertexCount > vertices.Length)
                {
                    throw new Exception("Array Size Out Of Bounds in SubMesh.SetVertices().");
                }
                if (vertices.Length == 0)
                    return;

                using (var verticesPointer = new PinnedPointer(vertices))
                using (var sourceOffsetPointer = new PinnedPointer(sourceOffset))
                using (var destOffsetPointer = new PinnedPointer(destOffset))
                {
                    meshComponent.SetVertexData_private(partIndex, blockCount, vertexCount, (IntPtr)destOffsetPointer, (IntPtr)verticesPointer, (IntPtr)sourceOffsetPointer, vertexSize, options);
                }
            }

            public void GetVertices(out byte[] vertices, out int vertexCount, out int vertexSize)
            {
                // Fills a new buffer with the part's complete vertex data and returns the count
                // and per-vertex size. Example: 10 vertices of 24 bytes give a 240-byte array.
                vertexCount = meshComponent.GetVertexCount_private(partIndex);
                vertexSize = (int)meshComponent.GetGlitchVertexSize_private(partIndex);
                vertices = new byte[vertexCount * vertexSize];

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    meshComponent.GetVertexData_private(partIndex, (IntPtr)pinnedPointer);
                }
            }

            /// <summary>
            /// Writes one attribute from raw bytes; vertexSize is the size of each value.
            /// </summary>
            public void SetVertices(VertexAttributes attribute, byte[] vertices, int vertexCount, int vertexSize, MeshVertexOptions options = MeshVertexOptions.None)
            {
                if (vertices.Length == 0)
                    return;

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    meshComponent.SetVertexData_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute, (IntPtr)pinnedPointer, vertexCount, vertexSize, options);
                }
            }

            /// <summary>
            /// Range write for one attribute from raw bytes, copying from sourceOffset to
            /// destOffset.
            /// </summary>
            public void SetVertices(VertexAttributes attribute, byte[] vertices, int vertexCount, int vertexSize, int sourceOffset, int destOffset, MeshVertexOptions options = MeshVertexOptions.None)
            {
                if (vertices.Length == 0)
                    return;

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    meshComponent.SetVertexData_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute, vertexCount, vertexSize, destOffset, (IntPtr)pinnedPointer, sourceOffset, options);
                }
            }

            /// <summary>
            /// Multi-block attribute write from raw bytes, with pinned offset arrays.
            /// </summary>
            public void SetVertices(VertexAttributes attribute, byte[] vertices, int blockCount, int vertexCount, int vertexSize, int[] sourceOffset, int[] destOffset, MeshVertexOptions options = MeshVertexOptions.None)
            {
                if (vertices.Length == 0)
                    return;

                using (var verticesPointer = new PinnedPointer(vertices))
                using (var sourceOffsetPointer = new PinnedPointer(sourceOffset))
                using (var destOffsetPointer = new PinnedPointer(destOffset))
                {
                    meshComponent.SetVertexData_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute, blockCount, vertexCount, vertexSize, (IntPtr)destOffsetPointer, (IntPtr)verticesPointer, (IntPtr)sourceOffsetPointer, options);
                }
            }

            public void GetVertices(VertexAttributes attribute, out byte[] vertices, out int vertexCount, out int vertexSize)
            {
                vertexCount = meshComponent.GetVertexCount_private(partIndex);
                // Uses the attribute's own stride, not the whole-vertex size, so the buffer holds
                // only that stream.
                vertexSize = (int)meshComponent.GetGlitchStrideSize_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute);
                vertices = new byte[vertexCount * vertexSize];

                using (var pinnedPointer = new PinnedPointer(vertices))
                {
                    meshComponent.GetVertexData_private(partIndex, (E_VERTEX_ATTRIBUTE)attribute, (IntPtr)pinnedPointer, vertexCount, vertexSize);
                }
            }

            public void SetIndices(int[] indices, int indexCount, int sourceOffset, int destOffset, MeshIndexOptions options = MeshIndexOptions.Translate)
            {
                // Narrowed with a checked cast like the plain int overload, then passed to the
                // ushort range copy.
                var shortIndices = indices.Select(x => checked((ushort)x)).ToArray();
                SetIndices(shortIndices, indexCount, sourceOffset, destOffset, options);
            }

            public void SetIndices(int[] indices, int blockCount, int indexCount, int[] sourceOffset, int[] destOffset, MeshIndexOptions options = MeshIndexOptions.Translate)
            {
                // Narrowed the same way, then passed to the ushort multi-block copy.
                var shortIndices = indices.Select(x => checked((ushort)x)).ToArray();
                SetIndices(shortIndices, blockCount, indexCount, sourceOffset, destOffset, options);
            }

            public void SetIndices(ushort[] indices, int indexCount, int sourceOffset, int destOffset, MeshIndexOptions options = MeshIndexOptions.Translate)
            {
                using (var pinnedPointer = new PinnedPointer(indices))
                {
                    // Always sends 2-byte indices, copying indexCount of them from sourceOffset to
                    // destOffset.
                    meshComponent.SetIndexData_private(partIndex, indexCount, destOffset, (IntPtr)pinnedPointer, sourceOffset, sizeof(ushort), options);
                }
            }

            public void SetIndices(ushort[] indices, int blockCount, int indexCount, int[] sourceOffset, int[] destOffset, MeshIndexOptions options = MeshIndexOptions.Translate)
            {
                using (var indicesPointer = new PinnedPointer(indices))
                using (var sourceOffsetPointer = new PinnedPointer(sourceOffset))
                using (var destOffsetPointer = new PinnedPointer(destOffset))
                {
                    // Pins the indices together with both offset arrays for the native multi-block
                    // copy.
                    meshComponent.SetIndexData_private(partIndex, blockCount, indexCount, (IntPtr)destOffsetPointer, (IntPtr)indicesPointer, (IntPtr)sourceOffsetPointer, sizeof(ushort), options);
                }
            }

            public GlitchVertexDescriptor GlitchVertexDescriptor
            {
                get
                {
                    // Native descriptor of this part's vertex layout, fetched on each read.
                    return meshComponent.GetGlitchVertexDescriptor_private(partIndex);
                }
            }

            public uint GlitchVertexSize
            {
                get
                {
                    // Whole-vertex size in bytes, the same value GetVertices uses to size its byte
                    // buffer.
                    return meshComponent.GetGlitchVertexSize_private(partIndex);
                }
            }
        }
    }
}

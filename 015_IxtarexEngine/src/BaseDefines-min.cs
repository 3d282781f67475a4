// Automatically generated BaseDefines content - do not modify

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Flash;

namespace Ixtarex.Engine
{
    // CinematicDefines.h
    public delegate void AnimatorEventHandler(object sender, AnimatorEventArgs e);
    
    // AntialiasingSetting.h
    public enum AntialiasingSetting
    {
        /// <summary>
        /// Values run from 0 in declaration order, so None is also default(AntialiasingSetting).
        /// </summary>
        None = 0,
        Multisample2x = 1,
        Multisample4x = 2,
        Multisample4xr = 3,
        Multisample8x = 4,
        Multisample16x = 5,
    }
    
    // glitchAudioEnums.h
    public enum AudioTrackStatus
    {
        /// <summary>
        /// Numbering starts at 1, so default(AudioTrackStatus), which is 0, matches none of the
        /// three names.
        /// </summary>
        NOT_READY = 1,
        READY = 2,
        END_OF_STREAM = 3,
    }
    
    // BillboardOrientation.h
    public enum BillboardOrientation
    {
        None = 0,
        TowardCamera = 1,
        ParallelToCameraAxis = 2,
    }
    
    // BitmapData.h
    public enum BitmapDataWrapMode
    {
        /// <summary>
        /// Default and Repeat share the value 0, so they compare equal and a stored 0 cannot tell
        /// which name was written; ToString on 0 may print either.
        /// </summary>
        Default = 0,
        Repeat = 0,
        Clamp = 1,
    }
    
    // glitchRenderMisc.h
    public enum Blend
    {
        Zero = 0,
        One = 1,
        SourceColor = 2,
        InverseSourceColor = 3,
        SourceAlpha = 4,
        InverseSourceAlpha = 5,
        DestColor = 6,
        InverseDestColor = 7,
        DestAlpha = 8,
        InverseDestAlpha = 9,
        ConstantColor = 10,
        InverseConstantColor = 11,
        ConstantAlpha = 12,
        InverseConstantAlpha = 13,
        SourceAlphaSaturate = 14,
    }
    
    // Renderer.h
    public enum BlendFunction
    {
        Add = 0,
        Subtract = 1,
        ReverseSubtract = 2,
        Min = 3,
        Max = 4,
    }
    
    // CTextureAsset.h
    public enum BlitTextureOptions
    {
        /// <summary>
        /// Each option is a distinct power of two, so options combine with bitwise OR. The enum has
        /// no Flags attribute, so ToString on a combination prints a number.
        /// </summary>
        None = 0,
        Flush = 1,
        Parallel = 2,
        NoClearColor = 4,
        NoClearDepth = 8,
        NoClearStencil = 16,
        /// <summary>
        /// NoClear is its own bit, 32, not the union of the three single-buffer options:
        /// NoClearColor | NoClearDepth | NoClearStencil is 4 | 8 | 16 = 28.
        /// </summary>
        NoClear = 32,
        /// <summary>Draws the source through the given material instead of copying it.</summary>
        Render = 64,
        /// <summary>Blends the drawn source over the target by alpha instead of replacing it.</summary>
        Alpha = 128,
    }
    
    // BloomSampling.h
    public enum BloomSampling
    {
        DualLinear3 = 0,
        DualLinear5 = 1,
        DualLinear7 = 2,
        DualLinearAuto = 3,
    }
    
    // BlurPass.h
    public enum BlurAxis
    {
        Horizontal = 0,
        Vertical = 1,
    }
    
    // World.h
    public struct Bound
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }
    
    /// <summary>
    /// Takes the argument struct by value, so a handler that changes its fields changes only its
    /// own copy.
    /// </summary>
    public delegate void ChildItemDelegate(GameObjectListItemArgs e);
    
    // glitchRenderMisc.h
    public enum ClearBufferBit
    {
        /// <summary>
        /// All is 7, the OR of Color (1), Depth (2) and Stencil (4), so a test such as (bits &amp;
        /// ClearBufferBit.Depth) != 0 is also true for All.
        /// </summary>
        None = 0,
        Color = 1,
        Depth = 2,
        Stencil = 4,
        All = 7,
    }
    
    // CollisionLayers.h
    public enum CollisionLayer
    {
        /// <summary>
        /// These are layer indices, not bit masks. GameFirst (9) to GameLast (15) spans seven
        /// layers, and Count (16) is one past the last index.
        /// </summary>
        None = 0,
        Static = 1,
        Dynamic = 2,
        Keyframe = 3,
        Debris = 4,
        QueryStatic = 5,
        QueryDynamic = 6,
        Editor = 7,
        EditorOverlay = 8,
        GameFirst = 9,
        GameLast = 15,
        Count = 16,
    }
    
    // CollisionLayers.h
    public enum CollisionMask
    {
        /// <summary>
        /// Each named bit is 1 shifted left by the matching CollisionLayer index: Static 1 → 2,
        /// Dynamic 2 → 4, Keyframe 3 → 8, Debris 4 → 16, Editor 7 → 128, EditorOverlay 8 → 256.
        /// Layers 5, 6 and 9 to 15 have no named bit here.
        /// </summary>
        None = 0,
        Static = 2,
        Dynamic = 4,
        Keyframe = 8,
        Debris = 16,
        Editor = 128,
        EditorOverlay = 256,
        /// <summary>
        /// All is -1, with every one of the 32 bits set.
        /// </summary>
        All = -1,
        /// <summary>
        /// DefaultQuery is -385, which is ~384 = ~(128 | 256). It keeps every bit except Editor and
        /// EditorOverlay, so it still covers the unnamed bits of the query and game layers.
        /// </summary>
        DefaultQuery = -385,
    }
    
    // glitchRenderMisc.h
    public enum CompareFunction
    {
        Never = 0,
        Less = 1,
        Equals = 2,
        LessOrEqual = 3,
        Greater = 4,
        NotEqual = 5,
        GreaterOrEqual = 6,
        Always = 7,
    }
    
    // Component.h
    public enum ComponentEventType
    {
        Create = 0,
        Start = 1,
        PostStart = 2,
        Activate = 3,
        Deactivate = 4,
        Update = 5,
        EditorUpdate = 6,
        ConstantUpdate = 7,
        PhysicsUpdate = 8,
        PostUpdate = 9,
        BeforeRender = 10,
        Render = 11,
        PostRender = 12,
        BeginRenderLayer = 13,
        EndRenderLayer = 14,
        Stop = 15,
        Destroy = 16,
        Deserialize = 17,
        Serialize = 18,
        Other = 19,
    }
    
    // Component.h
    public enum ComponentFailMode
    {
        /// <summary>
        /// Ignore is 0, so a default-initialised ComponentFailMode is Ignore.
        /// </summary>
        Ignore = 0,
        Disable = 1,
        Throw = 2,
        Destroy = 3,
    }
    
    // GameObject.h
    public enum ComponentGroupOptions
    {
        /// <summary>
        /// None and Default are both 0 and compare equal. The other options are single bits that
        /// combine with OR, even without a Flags attribute.
        /// </summary>
        None = 0,
        IncludeInactives = 1,
        Ordered = 2,
        Permanent = 4,
        Default = 0,
    }
    
    public delegate void ComponentItemDelegate(ComponentListItemArgs e);
    
    // Component.h
    public struct ComponentListItemArgs
    {
        /// <summary>
        /// Holds references to a component and its game object plus an index; copying the struct
        /// copies the references, not the objects.
        /// </summary>
        public Component Component;
        public GameObject GameObject;
        public int Index;
    }
    
    // Component.h
    public enum ComponentSystemCreationMode
    {
        Always = 0,
        Required = 1,
        Accessed = 2,
        Manual = 3,
    }
    
    // Query.h
    public enum ConnectivityStatus
    {
        /// <summary>
        /// SUCCESS is 0, so a default-initialised ConnectivityStatus reads as SUCCESS rather than
        /// FAIL.
        /// </summary>
        SUCCESS = 0,
        FAIL = 1,
    }
    
    // Query.h
    public enum ConnectivityType
    {
        LOGIN_TRACKER = 0,
        SINGLE_PLAYER_DISCONECTS = 1,
        MULTIPLAYER_DISCONNECTS = 2,
        CHAT = 3,
        SHOP = 4,
        MATCHMAKING = 5,
        MATCHMAKING_TIME = 6,
        CUSTOM_1 = 7,
        CUSTOM_2 = 8,
    }
    
    // GameObject.h
    [Flags]
    public enum CreateOptions
    {
        /// <summary>
        /// Disabled to CreateDefaultTransform are written as decimal powers of two (bits 0 to 9),
        /// and the rest continue as shifts up to bit 26. That gives 27 independent options combined
        /// with OR, with None as the empty set.
        /// </summary>
        None = 0,
        Disabled = 1,
        EditorOnly = 2,
        Headless = 4,
        ForcePooled = 8,
        ForceUnpooled = 16,
        SuspendCreate = 32,
        RenameDuplicate = 64,
        Unordered = 128,
        SupportExternalReference = 256,
        CreateDefaultTransform = 512,
        Synchronous = 1 << 10,
        DelayedActivation = 1 << 11,
        DontInitializeObjectNow = 1 << 12,
        DontDestroy = 1 << 13,
        ResourcesManualUnload = 1 << 14,
        Unlocked = 1 << 15,
        Local = 1 << 16,
        CDIsLocalEnabled = 1 << 17,
        CDIsEditorCreated = 1 << 18,
        SyncWithEmitter = 1 << 19,
        REPLICATION_OMIT = 1 << 20,
        KEEP_GAMEOBJECT_DATA = 1 << 21,
        IncludeHidden = 1 << 22,
        DontUpdateBoundingBox = 1 << 23,
        World = 1 << 24,
        Untemplated = 1 << 25,
        NotSerialized = 1 << 26,
    }
    
    // glitchRenderMisc.h
    public enum CullMode
    {
        /// <summary>
        /// CullBoth is 3, numerically CullClockwise | CullCounterClockwise (1 | 2), though the enum
        /// is not marked Flags.
        /// </summary>
        CullNothing = 0,
        CullClockwise = 1,
        CullCounterClockwise = 2,
        CullBoth = 3,
    }
    
    // ColladaMesh.h
    public enum CullingType
    {
        NoCulling = 0,
        Automatic = 1,
        ViewFrustumNoNearPlane = 2,
    }
    
    // Curves.h
    public enum CurveInterpolation
    {
        Step = 0,
        Linear = 1,
        SmoothStep = 2,
        SmootherStep = 3,
        Cubic = 4,
    }
    
    // Curves.h
    public enum CurveWrapMode
    {
        Clamp = 0,
        Loop = 1,
        Mirror = 2,
    }
    
    // Enums.h
    public enum DefaultMaterialType
    {
        /// <summary>
        /// Numbering skips 2 and 7 to 14, so casting an int from those gaps yields an unnamed
        /// value; Enum.IsDefined can check a cast before use.
        /// </summary>
        Color = 0,
        ColorBlend = 1,
        ColorNoDepth = 3,
        ColorBlendNoDepth = 4,
        Textured = 5,
        TexturedBlend = 6,
        MultiTexturedBlend = 15,
        LitLightMap = 16,
    }
    
    // glitchRenderMisc.h
    public enum DepthFormat
    {
        /// <summary>
        /// Values are not in declaration order: Depth32 (123) comes after Depth24Stencil8 (125).
        /// None of them is 0, so default(DepthFormat) is not None (131) and matches no name.
        /// </summary>
        Depth16 = 120,
        Depth24 = 122,
        Depth24Stencil8 = 125,
        Depth32 = 123,
        Depth32f = 124,
        Depth32fStencil8 = 127,
        None = 131,
    }
    
    // DrawLayer.h
    public enum DrawLayerFilter
    {
        /// <summary>
        /// Meshes (3) is SolidMeshes | TransparentMeshes (1 | 2) and ParticleSystems (12) is 4 | 8.
        /// All (15) is Meshes | ParticleSystems, which leaves out ShadowCasters (16). No member is
        /// 0.
        /// </summary>
        SolidMeshes = 1,
        TransparentMeshes = 2,
        Meshes = 3,
        SolidParticleSystems = 4,
        TransparentParticleSystems = 8,
        ParticleSystems = 12,
        ShadowCasters = 16,
        All = 15,
    }
    
    // DrawLayer.h
    public enum DrawLayerOptions
    {
        /// <summary>
        /// Default is 0, so default(DrawLayerOptions) has the NoSorting bit clear.
        /// </summary>
        NoSorting = 1,
        Default = 0,
    }
    
    // Movie_internal.h
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct EmbeddedMovieClipData
    {
        /// <summary>
        /// Sequential layout makes the marshaller copy fields in declaration order, and each LPStr
        /// string becomes a pointer to a null-terminated ANSI string. Reordering fields changes the
        /// native layout.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.LPStr)]
        public string m_className;
        [MarshalAsAttribute(UnmanagedType.LPStr)]
        public string m_mcName;
        public float m_x;
        public float m_y;
        public float m_width;
        public float m_height;
        public int m_uid;
        public int m_mode;
    }
    
    // CameraPhysicalProperties.h
    public enum ExposureModes
    {
        Auto = 0,
        AutoLocked = 1,
        Manual = 2,
    }
    
    // PostProcess.h
    [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi, Size = 96)]
    internal struct FilterData
    {
        /// <summary>
        /// Explicit layout overlays drop_shadow, glow and color at offset 0, so they share storage
        /// and writing one overwrites the others; blur at 80 and id at 92 sit outside that overlap.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public FilterData.DropShadowParams drop_shadow;
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public FilterData.GlowParams glow;
        [System.Runtime.InteropServices.FieldOffsetAttribute(0)]
        public FilterData.ColorMatrixParams color;
        /// <summary>
        /// blur holds three 4-byte fields, so it ends at 92 where id starts; id ends at 96, the
        /// declared Size.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffsetAttribute(80)]
        public FilterData.BlurParams blur;
        [System.Runtime.InteropServices.FieldOffsetAttribute(92)]
        public int id;
        
        // PostProcess.h
        public struct BlurParams
        {
            public float blur_x;
            public float blur_y;
            public int passes;
        }
        
        // PostProcess.h
        public struct ColorMatrixParams
        {
            public Ixtarex.Engine.UI.Flash.Geom.Matrix matrix;
            public Vector4 matrix2;
        }
        
        // PostProcess.h
        public struct DropShadowParams
        {
            public Color32 drop_shadow_color;
            public float angle;
            public float distance;
            /// <summary>
            /// U1 marshals each bool as a single byte rather than the 4-byte default used for bool
            /// in platform interop.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool inner_shadow;
            [MarshalAs(UnmanagedType.U1)]
            public bool knockout;
            [MarshalAs(UnmanagedType.U1)]
            public bool composite_source;
            public int mode;
            public float strength;
        }
        
        // PostProcess.h
        public struct GlowParams
        {
            public Color32 glow_color;
            [MarshalAs(UnmanagedType.U1)]
            public bool inner_glow;
            [MarshalAs(UnmanagedType.U1)]
            public bool knockout;
            [MarshalAs(UnmanagedType.U1)]
            public bool composite_source;
            public float strength;
        }
    }
    
    // Movie_internal.h
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FrameLabel
    {
        public int frame;
        [MarshalAsAttribute(UnmanagedType.LPStr)]
        public string name;
    }
    
    // FrameStats.h
    public struct FrameStats
    {
        public int DrawCalls;
        public int Triangles;
        public int FPS;
    }
    
    public struct GameObjectListItemArgs
    {
        public GameObject GameObject;
        public GameObject Parent;
        public int Index;
    }
    
    // glitchMaterialData.h
    public enum GlitchRemoveUnusedFilter
    {
        /// <summary>
        /// Shader and Material are bits 0 and 1. All is int.MaxValue (0x7FFFFFFF, every bit but the
        /// sign bit), and Rest is 0x7FFFFFFC, which is All with those two bits cleared.
        /// </summary>
        Shader = 1,
        Material = 2,
        All = 2147483647,
        Rest = 2147483644,
    }
    
    // glitchMaterialData.h
    public unsafe struct GlitchTechniqueAttributeDescriptor
    {
        /// <summary>
        /// Fixed buffers are stored inline, giving a fixed size: 4 bytes of Count, 2048 of Name and
        /// six 32-entry uint arrays of 128 bytes each, 2820 bytes in all. Their elements can only
        /// be indexed in unsafe code.
        /// </summary>
        public uint Count;
        /// <summary>
        /// Name is a single 2048-byte buffer rather than one per entry, while NameLength keeps a
        /// separate length for each of the 32 slots.
        /// </summary>
        public fixed sbyte Name[2048];
        public fixed uint NameLength[32];
        public fixed uint Type[32];
        public fixed uint ValueType[32];
        public fixed uint ValueTypeSize[32];
        public fixed uint ArraySize[32];
        public fixed uint Index[32];
    }
    
    // glitchMaterialData.h
    public unsafe struct GlitchVertexDescriptor
    {
        /// <summary>
        /// Five uint counters plus six inline 32-entry uint arrays make 20 + 6 × 128 = 788 bytes.
        /// </summary>
        public uint VertexSize;
        public uint Attributes;
        public uint AllAttributes;
        public uint TextureCount;
        public uint FieldCount;
        public fixed uint FieldAttributes[32];
        public fixed uint FieldAttributesReverseMap[32];
        public fixed uint FieldOffsets[32];
        public fixed uint FieldTypes[32];
        public fixed uint FieldArraySizes[32];
        public fixed uint FieldTypesSizes[32];
    }
    
    // GridFieldBounds.h
    public struct GridFieldBounds
    {
        public int MinX;
        public int MinY;
        public int MaxX;
        public int MaxY;
    }
    
    // Animator.h
    public interface IAnimator
    {
        GameObject GameObject { get; }
        string GetClipName(int idx);
        int GetClipIndex(string name);
        int ClipCount { get; }
        int CurrentClip { get; set; }
        Dictionary<string, int> CurrentClip_Values { get; }
        float CurrentClipLength { get; }
        float GetClipStartTime(int idx);
        float GetClipEndTime(int idx);
        float TimeMS { get; set; }
        float TimeMSMin { get; }
        float Time { get; set; }
        bool Loop { get; set; }
        float TimeScale { get; set; }
        float GetClipLength(int clip);
        bool HasAnimationTrackOfType(glitch.collada.SChannel.Type type);
    }
    
    // IAudio.h
    public interface IAudio
    {
        /// <summary>
        /// Returns an IAudioCapture, which extends IDisposable, so the result can be held in a
        /// using block.
        /// </summary>
        IAudioCapture Capture(System.IO.FileStream ouputStream, WavWriter.AudioFormat audioFormat);
    }
    
    // IAudioCapture.h
    public interface IAudioCapture : IDisposable
    {
        WavWriter.AudioFormat AudioFormat { get; set; }
        void Start();
        void Stop();
        void Update();
        void Beep(float frequency, Time length);
    }
    
    // IAudioTrack.h
    public interface IAudioTrack
    {
        bool Load();
        void Unload();
        void Start();
        void Pause();
        /// <summary>
        /// The position and status come back through out parameters beside the bool result. C#
        /// requires an implementation to assign both outs even when it returns false.
        /// </summary>
        bool GetCursorPosition(out double outCursorPosition, out AudioTrackStatus outStatus);
    }
    
    // IBakeable.h
    public interface IBakeable
    {
        bool IsDirty
        {
            get;
        }
        void Bake();
        bool UseBaseFileName { get; set; }
    }
    
    // GameInput.h
    public interface IBindableInput
    {
        void Commit();
        /// <summary>
        /// Returns an Action&lt;float&gt; that callers keep and invoke with new values for the
        /// named input, as GameInputPreset.BindDevice does for each binding.
        /// </summary>
        Action<float> GetValueSetter(string valueName);
    }
    
    // Bounded.h
    public interface IBounded
    {
        AxisBox3 LocalBoundingBox { get; }
        AxisBox3 WorldBoundingBox { get; }
        SceneNodeCullMode CullMode { get; set; }
    }
    
    // ICinematicPlayable.h
    public interface ICinematicPlayable
    {
        bool Active { get; }
        void BeginPlay();
        void Play(float absoluteTime, float relativeTime);
        void EndPlay();
    }
    
    // ICollisionHandler.h
    public interface IColladaNodeComponent
    {
        void BindToNode(IntPtr node);
    }
    
    // ICollisionHandler.h
    public interface ICollider
    {
        CollisionLayer CollisionLayer { get; set; }
        GameObject GameObject { get; }
    }
    
    // ICollisionHandler.h
    public interface ICollisionHandler
    {
        /// <summary>
        /// Each query takes a CollisionMask, the bit form of CollisionLayer, so
        /// CollisionMask.DefaultQuery tests every layer except the two editor ones.
        /// </summary>
        CollisionResult CollideClosestWithLine(Line3 line, CollisionMask layerMask);
        bool CollideAnyWithLine(Line3 line, CollisionMask layerMask);
        IEnumerable<CollisionResult> CollideAllWithLine(Line3 line, CollisionMask layerMask);
        IEnumerable<ICollider> CollideWithCollider(ICollider collider);
        CollisionResult CollideClosestWithCollider(ICollider collider, Vector3 displacement);
    }
    
    // IColorAdjuster.h
    public interface IColorAdjuster
    {
        ColorAdjustParameters ApplyColorAdjustParameters(ColorAdjustParameters previous);
    }
    
    // Component.h
    public interface IComponentCollectionObserver
    {
        void OnItemAdded(ObservableComponentCollection sender, Component item, int index);
        void OnItemRemoved(ObservableComponentCollection sender, Component item, int index);
        void OnBeforeItemAdded(ObservableComponentCollection sender, Component item, int index);
        void OnBeforeItemRemoved(ObservableComponentCollection sender, Component item, int index);
    }
    
    // IDataProvider.h
    public interface IDataProvider
    {
        void Set(string key, Newtonsoft.Json.Linq.JToken value);
        /// <summary>
        /// defaultValue is optional and falls back to default(T): null for reference types and zero
        /// for numeric types.
        /// </summary>
        T Get<T>(string key, T defaultValue = default);
        bool HasMember(string key);
        bool Remove(string key);
        bool Load();
        bool Save();
    }
    
    // IDefaultMaterialProvider.h
    public interface IDefaultMaterialProvider
    {
        Ixtarex.Templates.TObject ReadDefaultMaterial(ColladaMaterial material);
    }
    
    // IDeferredRenderer.h
    public interface IDeferredRenderer
    {
        PixelFormat[] Formats { get; }
        IPostProcess Compositor { get; }
    }
    
    // IEngineFriendComponent.h
    public interface IEngineFriendComponent
    {
        void Detach();
        void Attach();
    }
    
    // System_internal.h
    public interface IEngineFriendObject
    {
        void DetachComponent(Component component);
        void AttachComponent(Component component);
    }
}

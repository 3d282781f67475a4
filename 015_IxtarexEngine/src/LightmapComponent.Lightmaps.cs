/*
 * Manages the native counterpart of a lightmap component and loads baked lightmaps at runtime. The
 * constructor creates a native object. Its handle, read through INativeReference.Self, is passed
 * to every native wrapper, and Dispose releases it through CloseHandle. At runtime, LoadLightmaps
 * reads the mesh table from the baked file. It then loads the textures for each texture index on
 * worker tasks and can pack textures of equal width into texture arrays. DoAssignLightmaps then
 * sends each mesh part its textures between the Begin and End native calls. Loading and assignment
 * run after a scene loads and when the component is activated, and deactivation disposes the
 * loaded textures.
 */
namespace Ixtarex.Engine {

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using Ixtarex.Collections;
    using Ixtarex.Engine;
    using Ixtarex.Templates;
    using Ixtarex.Util;

    [ComponentAttribute("Graphics/Lightmap/Lightmap",false)]
    [KeepInHeadlessModeAttribute(false)]
    public partial class LightmapComponent : Component,IBakeable,System.IDisposable,INativeReference {

        /// <summary>
        /// Handle of the native object. It is zero once CloseHandle has released it, and from then
        /// on INativeReference.Self throws ObjectDisposedException, which makes every native
        /// wrapper throw.
        /// </summary>
        [TemplateIgnoreAttribute(true)]
        private IntPtr self;

        /// <summary>
        /// Set by Dispose2 so that a second Dispose neither raises Disposing nor closes the handle
        /// again.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Path exactly as last given to LightmapFilePath, and empty until then. ReadLightmapFile,
        /// LoadLightmaps and DoAssignLightmaps read this field directly, not the property, so they
        /// see no baked-data fallback.
        /// </summary>
        private string lightmapFilePath = string.Empty;

        /// <summary>
        /// One entry per texture index of the lightmap file, in index order, so that
        /// DoAssignLightmaps can index it by InstanceInfo.TextureIdx. LoadLightmaps fills it and
        /// UnassignLightmaps disposes and empties it.
        /// </summary>
        private List<LightmapTextures> lightmapTextures = new List<LightmapTextures>();

        /// <summary>
        /// Whether this instance owns the native object. When false, CloseHandle leaves the native
        /// object alone and InitSelf suppresses finalization.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// The native object is created here, before OnCreate, so the handle is already valid when
        /// OnCreate sets the owner and the path.
        /// </summary>
        public LightmapComponent() {
            ConstructNative();
        }

        /// <summary>
        /// Shared by all instances. When true, only a low-end irradiance image is loaded per
        /// texture index, and no directional textures or directional arrays are created.
        /// </summary>
        public static System.Boolean LowEndMode { get; set; } = false;

        /// <summary>
        /// Asks for packing into Texture2DArray objects. LoadLightmaps honors it only when
        /// Texture2DArray.Enabled is also true.
        /// </summary>
        [Category("045.Misc")]
        public System.Boolean UseTextureArray { get; set; }

        [FileName("Lightmap File",@"*.Lightmap")]
        [Category("050.Baker")]
        public virtual System.String LightmapFilePath {
            // Returns the stored path when it is non-empty, and otherwise the path that
            // BakeableExtension computes for this component, without storing it.
            get {
                if (!string.IsNullOrEmpty(lightmapFilePath)) return lightmapFilePath;
                else return BakeableExtension.GetBakedDataPath(this);
            }
            // Stores the value as given, then sends its absolute form to the native side. That
            // call reads Self, so setting the path after disposal throws ObjectDisposedException.
            set {
                lightmapFilePath = value;
                SetOutputFilePath_private(GameApplication.GetAbsolutePath(lightmapFilePath));
            }
        }

        [Browsable(false)]
        public System.Boolean UseBaseFileName { get; set; }

        public virtual System.Boolean IsDirty { get { return false; } }

        public virtual void Bake() {
        }

        /// <summary>
        /// Parses the file at lightmapFilePath and returns its texture count. It returns -1 when
        /// the file is missing, when the leading code differs from fileCode, or when the version is
        /// newer than fileVersion, and meshInfos stays null on each of these returns. The layout is
        /// the code, the version, a texture count (absent in version 1), the mesh count, and then
        /// each MeshInfo. A version 1 file with instances using TextureIdx 0, 3 and 1 yields 4. A
        /// file with no meshes yields 0 in version 1, which LoadLightmaps treats as nothing to
        /// load.
        /// </summary>
        public Int32 ReadLightmapFile(out MeshInfo[] meshInfos) {
            meshInfos = null;

            string filePath = lightmapFilePath;
            if (!TalrolinStream.Exists(filePath)) return -1;

            // The whole file is read into memory before parsing. A truncated file makes
            // BinaryReader throw EndOfStreamException instead of returning -1.
            var data = AssetStream.ReadAllBytes(filePath, false);
            using (var msStreamIn = new MemoryStream(data)) {
                using (var reader = new BinaryReader(msStreamIn)) {
                    if (reader.ReadInt32() != fileCode) return -1;
                    int version = reader.ReadInt32();
                    if (version > fileVersion) return -1; // Cannot handle future versions
                    int textureCount = 0;
                    // Version 2 files store the count explicitly. For version 1 the count is
                    // derived after the mesh table has been read, as the largest TextureIdx plus
                    // one.
                    if (version != 1) textureCount = reader.ReadInt32();

                    int meshInfosCount = reader.ReadInt32();
                    meshInfos = new MeshInfo[meshInfosCount];
                    for (int i = 0; i < meshInfosCount; i++) {
                        meshInfos[i] = MeshInfo.Read(reader);
                    }

                    if (version == 1) {
                        foreach (var meshInfo in meshInfos) {
                            foreach (var instInfo in meshInfo.InstanceInfos) {
                                if (textureCount < instInfo.TextureIdx + 1) {
                                    textureCount = (instInfo.TextureIdx + 1);
                                }
                            }
                        }
                    }
                    return textureCount;
                }
            }
        }

        /// <summary>
        /// Resolves a mesh path against the world. Every segment except the last names a child
        /// GameObject, walked down from World.Root, and the last segment names a component on the
        /// object reached. Backslash, slash and colon all separate segments, and empty segments are
        /// skipped, so "A//B:Mesh" and "A/B/Mesh" resolve alike. The method returns null if a child
        /// is missing or no component has that name, and the first component with a matching name
        /// wins.
        /// </summary>
        private Component FindComponent_Quick(string path) {
            GameObject go = World.Root;

            var sections = path.Split(seps);
            // n stops one short of the end because the last segment is compared with component
            // names, not child names.
            for (int i = 0, n = sections.Length - 1; i < n; i++) {
                if (!string.IsNullOrEmpty(sections[i])) {
                    go = go.GetChildByName(sections[i], false);
                    if (go == null) return null;
                }
            }
            foreach (var component in go.Components) {
                if (component.Name == sections.Last()) return component;
            }

            return null;
        }

        /// <summary>
        /// Returns the mesh table with lightmapTextures filled, or null when the file is missing or
        /// ReadLightmapFile yields 0 or -1. Existing textures are disposed first, so repeated loads
        /// do not keep the previous set alive, and a failed load leaves the list empty.
        /// </summary>
        private MeshInfo[] LoadLightmaps() {
            string filePath = lightmapFilePath;
            if (!TalrolinStream.Exists(filePath)) return null;

            UnassignLightmaps();

            int textureCount = ReadLightmapFile(out MeshInfo[] meshInfos);
            if (textureCount <= 0) return null;

            // Texture arrays need both the per-component setting and global support. The create
            // options chosen here apply to every image loaded below, and the read-only and array
            // flags are added only in array mode.
            bool useTextureArray = UseTextureArray && Texture2DArray.Enabled;
            var textureFlags = useTextureArray ? Texture.CreateOptions.Texture2D_ReadOnly | Texture.CreateOptions.ArrayTexture : Texture.CreateOptions.None;

            // One task per texture index loads that index's images in parallel. textureIdx copies
            // the loop variable so that each closure keeps its own index.
            var tasks = new List<Task<LightmapTextures>>(textureCount);
            for (int i = 0; i < textureCount; i++) {
                int textureIdx = i;
                var Task = World.RunTask(() => {
                    Texture2D irradiance = null;
                    Texture2D directional = null;
                    string irradianceFilename = null;
                    string directionalFilename = null;
                    // File names are the lightmap path plus a per-index suffix. For path
                    // level.Lightmap and index 2 they are level.Lightmap_2.tga and
                    // level.Lightmap_2.dirirr.tga, or level.Lightmap_2.lowend.tga alone in
                    // LowEndMode.
                    if (LowEndMode) {
                        irradianceFilename = filePath + string.Format("_{0}.lowend.tga", textureIdx);
                    }
                    else {
                        irradianceFilename = filePath + string.Format("_{0}.tga", textureIdx);
                        directionalFilename = filePath + string.Format("_{0}.dirirr.tga", textureIdx);
                    }

                    try {
                        // Irradiance is loaded with SRGB added and directional without it. Both
                        // use LinearMipNone filtering.
                        irradiance = Texture.FromFile(irradianceFilename, textureFlags | Texture.CreateOptions.SRGB) as Texture2D;
                        if (irradiance != null) {
                            irradiance.Filter = TextureFilter.LinearMipNone;
                        }
                        directional = directionalFilename != null ? Texture.FromFile(directionalFilename, textureFlags) as Texture2D : null;
                        if (directional != null) {
                            directional.Filter = TextureFilter.LinearMipNone;
                        }
                    }
                    catch (FileNotFoundException) { }

                    return new LightmapTextures(irradiance, directional);
                });

                tasks.Add(Task);
            }

            // Results are collected in task order, not completion order, so lightmapTextures[i]
            // always holds texture index i even when later tasks finish first.
            lightmapTextures.Capacity = textureCount;
            foreach (var task in tasks) {
                task.WaitAndWork(WaitAndWorkOptions.ExecuteNativeTasks);
                lightmapTextures.Add(task.Result);
            }

            // Groups texture indices by irradiance width, one array per distinct width. For
            // example, widths 512, 1024 and 512 give the groups {0, 2} and {1}. Each group's
            // images are copied into consecutive layers, the standalone textures are disposed, and
            // each entry then refers to the shared array, with TextureArrayIdx holding its layer.
            if (useTextureArray) {
                var textureArraysMap = new Dictionary<int, List<int>>();
                for (int i = 0; i < lightmapTextures.Count; i++) {
                    int width = lightmapTextures[i].Irradiance.Width;

                    if (!textureArraysMap.TryGetValue(width, out var list)) {
                        list = new List<int>();
                        textureArraysMap.Add(width, list);
                    }
                    list.Add(i);
                }

                int arrayIdx = 0;
                foreach (var textureArray in textureArraysMap.Values) {
                    var firstTexture = lightmapTextures[textureArray.First()];
                    // Arrays are named with a running index (lmIrrTextureArray0,
                    // lmIrrTextureArray1 and so on) in the order the width groups are enumerated.
                    // The layer count equals the number of textures in the group.
                    var irrArrayTexture = new Texture2DArray($"lmIrrTextureArray{arrayIdx}", textureArray.Count, (Texture2D)firstTexture.Irradiance, true);
                    irrArrayTexture.Filter = TextureFilter.LinearMipNone;
                    Texture2DArray dirArrayTexture = null;
                    // In LowEndMode no directional array is built, and the directional entries
                    // stay null.
                    if (!LowEndMode) {
                        dirArrayTexture = new Texture2DArray($"lmDirTextureArray{arrayIdx}", textureArray.Count, (Texture2D)firstTexture.Directional, true);
                        dirArrayTexture.Filter = TextureFilter.LinearMipNone;
                    }

                    // Assign loaded texture arrays
                    int layer = 0;
                    foreach (var textureIdx in textureArray) {
                        var tex = lightmapTextures[textureIdx];
                        irrArrayTexture.LoadSubTexture(tex.Irradiance, layer);
                        // Once its pixels are copied into the layer, the standalone texture is
                        // disposed and replaced by the array, so several entries now reference the
                        // same array object.
                        tex.Irradiance?.Dispose();
                        tex.Irradiance = irrArrayTexture;
                        if (dirArrayTexture != null) {
                            dirArrayTexture.LoadSubTexture(tex.Directional, layer);
                            tex.Directional?.Dispose();
                            tex.Directional = dirArrayTexture;
                        }
                        tex.TextureArrayIdx = layer;

                        // Layers restart at 0 for each width group. With group {0, 2}, texture 0
                        // gets layer 0 and texture 2 gets layer 1.
                        layer++;
                    }

                    arrayIdx++;
                }
            }
            return meshInfos;
        }

        /// <summary>
        /// Sends every mesh part its lightmap to the native side inside one Begin/End batch. The
        /// finally block makes End run even when a lookup or a native call throws. Paths that
        /// resolve to no component are skipped. InstanceInfo.TextureIdx indexes lightmapTextures,
        /// so this must run after LoadLightmaps has filled it from the same table. A null table
        /// returns before Begin.
        /// </summary>
        private void DoAssignLightmaps(MeshInfo[] meshInfos) {
            if (meshInfos == null) return;

            string filePath = lightmapFilePath;
            BeginAssignLightmap_private(filePath);

            try {
                foreach (var meshInfo in meshInfos) {
                    Component component = FindComponent_Quick(meshInfo.Path);
                    if (component != null) {
                        var mesh = component as MeshComponent;
                        foreach (var renderDataInfo in meshInfo.InstanceInfos) {
                            var textures = lightmapTextures[renderDataInfo.TextureIdx];
                            // A missing texture is passed as IntPtr.Zero. In array mode both
                            // handles belong to the shared arrays and the last argument picks the
                            // layer. Outside array mode that argument is 0.
                            AssignLightmap_private(((INativeReference)mesh).Self, renderDataInfo.Part, textures.Irradiance != null ? textures.Irradiance.Handle : IntPtr.Zero, textures.Directional != null ? textures.Directional.Handle : IntPtr.Zero, renderDataInfo.UVOffset, renderDataInfo.UVCount, textures.TextureArrayIdx);
                        }
                    }
                }
            }
            finally {
                EndAssignLightmap_private();
            }
        }

        /// <summary>
        /// Does nothing while the component is inactive. Otherwise it releases the current
        /// textures, reloads the file and assigns the result.
        /// </summary>
        public void AssignLightmaps() {
            if (Active) {
                UnassignLightmaps();
                DoAssignLightmaps(LoadLightmaps());
            }
        }

        /// <summary>
        /// Disposes every loaded texture set, skipping null entries, and empties the list. It makes
        /// no native call.
        /// </summary>
        public void UnassignLightmaps() {
            lightmapTextures.ForEach(x => x?.Dispose());
            lightmapTextures.Clear();
        }

        /// <summary>
        /// If the component is inactive, only the release takes effect, because AssignLightmaps
        /// skips loading.
        /// </summary>
        public void ReassignLightmaps() {
            UnassignLightmaps();
            AssignLightmaps();
        }

        /// <summary>
        /// Links the native object to the native handle of the owning GameObject and stores the
        /// baked-data path when no path was set, which also sends it to the native side. Storing it
        /// matters because the loading methods read the field, not the property. The method then
        /// subscribes to scene loads so that lightmaps load with the scene.
        /// </summary>
        protected override void OnCreate() {
            Owner_private = ((INativeReference)GameObject).Self;
            if (string.IsNullOrEmpty(lightmapFilePath)) {
                LightmapFilePath = BakeableExtension.GetBakedDataPath(this);
            }

            World.LoadedScene += World_LoadedScene;
        }

        /// <summary>
        /// Removes the handler added in OnCreate, so a destroyed component stops reacting to scene
        /// loads.
        /// </summary>
        protected override void OnDestroy() {
            World.LoadedScene -= World_LoadedScene;
        }

        /// <summary>
        /// Runs on every scene load while the component is active. LoadLightmaps releases any
        /// earlier textures itself, so repeated loads replace the set.
        /// </summary>
        public void World_LoadedScene(object sender, EventArgs e) {
            if (Active) {
                var meshInfos = LoadLightmaps();
                DoAssignLightmaps(meshInfos);
            }
        }

        /// <summary>
        /// Loads only after creation and outside the Loading play mode. The work runs through
        /// World.RenderContext with the Send option.
        /// </summary>
        public override void OnActivate() {
            if (Created && World.PlayMode != PlayMode.Loading) {
                World.RenderContext.Run(() => {
                    var meshInfos = LoadLightmaps();
                    DoAssignLightmaps(meshInfos);
                }, SynchronizationContextRunOption.Send);
            }
        }

        public override void OnDeactivate() {
            // Textures are released only once OnCreate has run.
            if (Created) UnassignLightmaps();
        }

        /// <summary>
        /// Raised once, by Dispose2 during explicit disposal and before the native handle is
        /// closed, so handlers can still reach native state.
        /// </summary>
        protected event Action Disposing;

        [TemplateIgnoreAttribute(true)]
        IntPtr INativeReference.Self {
            get {
                // Every native wrapper reads the handle here, so all of them fail the same way
                // after CloseHandle has zeroed it.
                if (self == IntPtr.Zero) {
                    throw new ObjectDisposedException("Object " + GetType().Name + $" is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Records the native handle and whether this instance owns it. With autoDestroy false the
        /// finalizer is suppressed and CloseHandle will never destroy the native object.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy) System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys the native object only when this instance owns it, then zeroes the handle so a
        /// second call does nothing. An unowned handle stays set.
        /// </summary>
        private void CloseHandle() {
            if (self != IntPtr.Zero && autoDestroy) {
                LightmapComponent_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Raises Disposing, releases the handle and suppresses finalization, so the finalizer's
        /// warning appears only for instances that were never disposed.
        /// </summary>
        void IDisposable.Dispose() {
            Dispose2(true);
            System.GC.SuppressFinalize(this);
        }

        public void Dispose() {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The body runs at most once. The disposing flag controls only whether Disposing is
        /// raised. An override that does not call this base leaves the handle open.
        /// </summary>
        protected virtual void Dispose2(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    Disposing?.Invoke();
                }

                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only when neither Dispose nor InitSelf with autoDestroy false has suppressed
        /// finalization. It writes a warning to the console.
        /// </summary>
        ~LightmapComponent() {
            System.Console.WriteLine($"WARNING: Object of type {nameof(LightmapComponent)} was not disposed");
        }

        /// <summary>
        /// Virtual so that a subclass can supply a different native object. The base version
        /// creates one that this instance owns.
        /// </summary>
        protected virtual void ConstructNative() {
            InitSelf(LightmapComponent_Construct(), true);
        }

        /// <summary>
        /// The string is passed through the UTF-8 marshaler and read back with PtrToStringAnsi
        /// before the native call, and the temporary buffer is freed afterwards. If the marshaler
        /// returns a null pointer, the string is passed on unchanged. Every wrapper below that
        /// takes a string follows this pattern.
        /// </summary>
        protected void SetOutputFilePath_private(System.String outputFilePath) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr outputFilePathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(outputFilePath);
            outputFilePath = outputFilePathPtr == IntPtr.Zero ? outputFilePath : Marshal.PtrToStringAnsi(outputFilePathPtr);
            LightmapComponent_SetOutputFilePath_private(self, outputFilePath);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(outputFilePathPtr);
        }

        /// <summary>
        /// The native call returns a raw pointer, which is decoded as UTF-8 by the same marshaler.
        /// </summary>
        public System.String GetCacheDirPath() {
            IntPtr self = ((INativeReference)this).Self;
            return (System.String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(LightmapComponent_GetCacheDirPath(self));
        }

        /// <summary>
        /// Opens the assignment batch that EndAssignLightmap_private closes. DoAssignLightmaps
        /// passes the field value, not the property.
        /// </summary>
        protected void BeginAssignLightmap_private(System.String lightmapFilePath) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr lightmapFilePathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(lightmapFilePath);
            lightmapFilePath = lightmapFilePathPtr == IntPtr.Zero ? lightmapFilePath : Marshal.PtrToStringAnsi(lightmapFilePathPtr);
            LightmapComponent_BeginAssignLightmap_private(self, lightmapFilePath);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(lightmapFilePathPtr);
        }

        /// <summary>
        /// snc is the mesh component's native handle, and renderData is the part index taken from
        /// InstanceInfo.Part, as DoAssignLightmaps supplies them.
        /// </summary>
        protected void AssignLightmap_private(System.IntPtr snc, System.Int32 renderData, System.IntPtr irradiance, System.IntPtr directional, System.Int32 uvOffset, System.Int32 uvCount, System.Int32 textureIdx) {
            LightmapComponent_AssignLightmap_private(((INativeReference)this).Self, snc, renderData, irradiance, directional, uvOffset, uvCount, textureIdx);
        }

        protected void EndAssignLightmap_private() {
            LightmapComponent_EndAssignLightmap_private(((INativeReference)this).Self);
        }

        protected void ResetPrecompute_private(Ixtarex.Engine.LightmapComponent.BuildExecutorType buildExecutor) {
            LightmapComponent_ResetPrecompute_private(((INativeReference)this).Self, buildExecutor);
        }

        protected void ClearCache_private() {
            LightmapComponent_ClearCache_private(((INativeReference)this).Self);
        }

        protected System.Boolean ValidateLicense_private() {
            return LightmapComponent_ValidateLicense_private(((INativeReference)this).Self);
        }

        protected System.Boolean ValidateMesh_private(System.IntPtr meshComponent, System.String path, System.Int32 strictnessLevel, System.Boolean breakChartOnMaterialBoundary) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr pathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            path = pathPtr == IntPtr.Zero ? path : Marshal.PtrToStringAnsi(pathPtr);
            var ret__0BC83EBD_ = LightmapComponent_ValidateMesh_private(self, meshComponent, path, strictnessLevel, breakChartOnMaterialBoundary);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pathPtr);
            return ret__0BC83EBD_;
        }

        public System.Boolean GetSkipMeshWithBadUV() {
            return LightmapComponent_GetSkipMeshWithBadUV(((INativeReference)this).Self);
        }

        public void SetSkipMeshWithBadUV(System.Boolean value) {
            LightmapComponent_SetSkipMeshWithBadUV(((INativeReference)this).Self, value);
        }

        protected System.Int32 CreateInstances_private(System.IntPtr meshComponent, System.String path, System.Single outputPixelSize, System.Single emissiveOutputPixelSize, System.Single clusterSize) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr pathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            path = pathPtr == IntPtr.Zero ? path : Marshal.PtrToStringAnsi(pathPtr);
            var ret__0EE7C552_ = LightmapComponent_CreateInstances_private(self, meshComponent, path, outputPixelSize, emissiveOutputPixelSize, clusterSize);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pathPtr);
            return ret__0EE7C552_;
        }

        protected void CreatePrecomputedInstance_private(System.IntPtr meshComponent, System.Int32 partIdx, System.String path, System.Int32 systemIdx) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr pathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            path = pathPtr == IntPtr.Zero ? path : Marshal.PtrToStringAnsi(pathPtr);
            LightmapComponent_CreatePrecomputedInstance_private(self, meshComponent, partIdx, path, systemIdx);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pathPtr);
        }

        protected void PackGeometry_private(System.Int32 geometryIdx) {
            LightmapComponent_PackGeometry_private(((INativeReference)this).Self, geometryIdx);
        }

        protected System.Int32 CreateSystems_private(System.Int32 targetNumPixels, System.Single maxDistanceInPixelUnits, System.Single clusterSize, System.Int32 irradianceBudget, System.Int32 irradianceQuality, System.Single backFaceTolerance, System.Int32 environmentResolution, System.Int32 samplesPerCluster) {
            return LightmapComponent_CreateSystems_private(((INativeReference)this).Self, targetNumPixels, maxDistanceInPixelUnits, clusterSize, irradianceBudget, irradianceQuality, backFaceTolerance, environmentResolution, samplesPerCluster);
        }

        protected void CreatePrecomputedSystems_private(System.Int32 systemCount) {
            LightmapComponent_CreatePrecomputedSystems_private(((INativeReference)this).Self, systemCount);
        }

        protected void CreateProbeSet_private(System.IntPtr positions, System.Int32 count, System.Int32 environmentResolution) {
            LightmapComponent_CreateProbeSet_private(((INativeReference)this).Self, positions, count, environmentResolution);
        }

        protected System.Boolean PackSystems_private() {
            return LightmapComponent_PackSystems_private(((INativeReference)this).Self);
        }

        protected System.Boolean CalculateSystemsDependencies_private(System.Single rayOriginsPerPixelArea) {
            return LightmapComponent_CalculateSystemsDependencies_private(((INativeReference)this).Self, rayOriginsPerPixelArea);
        }

        protected System.Boolean ClusterSystems_private() {
            return LightmapComponent_ClusterSystems_private(((INativeReference)this).Self);
        }

        protected System.Boolean LightPrecomputeSystems_private() {
            return LightmapComponent_LightPrecomputeSystems_private(((INativeReference)this).Self);
        }

        protected void CreateRayOriginPositions_private() {
            LightmapComponent_CreateRayOriginPositions_private(((INativeReference)this).Self);
        }

        protected System.Int32 GetInstanceCount_private() {
            return LightmapComponent_GetInstanceCount_private(((INativeReference)this).Self);
        }

        protected System.String GetInstancePath_private(System.Int32 instIdx) {
            IntPtr self = ((INativeReference)this).Self;
            return (System.String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(LightmapComponent_GetInstancePath_private(self, instIdx));
        }

        protected System.Int32 GetInstanceBakeSystem_private(System.Int32 instIdx) {
            return LightmapComponent_GetInstanceBakeSystem_private(((INativeReference)this).Self, instIdx);
        }

        protected System.Int32 GetInstancePartIdx_private(System.Int32 instIdx) {
            return LightmapComponent_GetInstancePartIdx_private(((INativeReference)this).Self, instIdx);
        }

        protected System.Int32 GetInstanceVertexCount_private(System.Int32 instIdx) {
            return LightmapComponent_GetInstanceVertexCount_private(((INativeReference)this).Self, instIdx);
        }

        protected System.Int32 GetInstanceSystemIdx_private(System.Int32 instIdx) {
            return LightmapComponent_GetInstanceSystemIdx_private(((INativeReference)this).Self, instIdx);
        }

        protected System.Int32 GetInstanceChartCount_private(System.Int32 instIdx) {
            return LightmapComponent_GetInstanceChartCount_private(((INativeReference)this).Self, instIdx);
        }

        /// <summary>
        /// The native function writes the rectangle through a pointer to this zero-initialized
        /// stack local, so AxisBox2 must have the same layout on both sides.
        /// </summary>
        protected unsafe AxisBox2 GetInstanceChartPackedBoundingRect_private(System.Int32 instIdx, System.Int32 chartIdx) {
            IntPtr self = ((INativeReference)this).Self;
            AxisBox2 packedBoundingRect;
            packedBoundingRect = new AxisBox2();
            IntPtr packedBoundingRectPtr = (IntPtr)(&packedBoundingRect);
            LightmapComponent_GetInstanceChartPackedBoundingRect_private(self, instIdx, chartIdx, packedBoundingRectPtr);
            return packedBoundingRect;
        }

        /// <summary>
        /// The pointer refers to this method's copy of the argument, so the native side reads it
        /// and cannot change the caller's value.
        /// </summary>
        protected unsafe void SetInstanceChartPackedBoundingRect_private(System.Int32 instIdx, System.Int32 chartIdx, AxisBox2 packedBoundingRect) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr packedBoundingRectPtr = (IntPtr)(&packedBoundingRect);
            LightmapComponent_SetInstanceChartPackedBoundingRect_private(self, instIdx, chartIdx, packedBoundingRectPtr);
        }

        protected System.Int32 GetSystemCount_private() {
            return LightmapComponent_GetSystemCount_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// The position is returned the same way as the chart rectangle, through a pointer to a
        /// zeroed local.
        /// </summary>
        protected unsafe Vector3 GetInstancePosition_private(System.IntPtr meshComponent, System.Int32 partIdx) {
            IntPtr self = ((INativeReference)this).Self;
            Vector3 ret;
            ret = new Vector3();
            IntPtr retPtr = (IntPtr)(&ret);
            LightmapComponent_GetInstancePosition_private(self, meshComponent, partIdx, retPtr);
            return ret;
        }

        protected void ResetBake_private(Ixtarex.Engine.LightmapComponent.BuildExecutorType buildExecutor) {
            LightmapComponent_ResetBake_private(((INativeReference)this).Self, buildExecutor);
        }

        protected void CreateAtlasMeshes_private(System.Boolean breakChartOnMaterialBoundary) {
            LightmapComponent_CreateAtlasMeshes_private(((INativeReference)this).Self, breakChartOnMaterialBoundary);
        }

        protected System.Int32 CreateBakeSystem_private(System.Int32 size, System.Boolean inputOnly, System.Single pushOff, System.Single aoDistance, System.Int32 aoQuality, System.Single aoCullingThreshold, System.Int32 maxAntialiasingSamples, System.Int32 maxLightSamples, System.Int32 postProcessingFilterSize, System.Single backFaceTolerance, System.Int32 finalGatherQuality, System.Boolean finalGatherPostFiltering) {
            return LightmapComponent_CreateBakeSystem_private(((INativeReference)this).Self, size, inputOnly, pushOff, aoDistance, aoQuality, aoCullingThreshold, maxAntialiasingSamples, maxLightSamples, postProcessingFilterSize, backFaceTolerance, finalGatherQuality, finalGatherPostFiltering);
        }

        /// <summary>
        /// The color is passed by pointer to the parameter copy, which stays valid only for the
        /// duration of the call.
        /// </summary>
        protected unsafe void AssignInstancesToBakeSystem_private(System.IntPtr meshComponent, System.Int32 bakeSystemIdx, System.Single weight, Color transparencyColor) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr transparencyColorPtr = (IntPtr)(&transparencyColor);
            LightmapComponent_AssignInstancesToBakeSystem_private(self, meshComponent, bakeSystemIdx, weight, transparencyColorPtr);
        }

        protected void SplitBakeSystem_private(System.Int32 bakeSystemIdx, System.Int32 targetCount) {
            LightmapComponent_SplitBakeSystem_private(((INativeReference)this).Self, bakeSystemIdx, targetCount);
        }

        protected System.Int32 GetBakeSystemCount_private() {
            return LightmapComponent_GetBakeSystemCount_private(((INativeReference)this).Self);
        }

        protected void PackBakeSystemCharts_private(System.Int32 bakeSystemIdx, System.Int32 padding, System.Boolean detectChartsWithCylindricalShape) {
            LightmapComponent_PackBakeSystemCharts_private(((INativeReference)this).Self, bakeSystemIdx, padding, detectChartsWithCylindricalShape);
        }

        protected void AssignBakeUVs_private() {
            LightmapComponent_AssignBakeUVs_private(((INativeReference)this).Self);
        }

        protected void RestoreUVs_private() {
            LightmapComponent_RestoreUVs_private(((INativeReference)this).Self);
        }

        protected void GenerateBakeInputTextures_private(System.Int32 bakeSystemIdx, System.Single emissivityScale) {
            LightmapComponent_GenerateBakeInputTextures_private(((INativeReference)this).Self, bakeSystemIdx, emissivityScale);
        }

        protected void CreateBakeInputSystems_private(System.String outputPrefix) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr outputPrefixPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(outputPrefix);
            outputPrefix = outputPrefixPtr == IntPtr.Zero ? outputPrefix : Marshal.PtrToStringAnsi(outputPrefixPtr);
            LightmapComponent_CreateBakeInputSystems_private(self, outputPrefix);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(outputPrefixPtr);
        }

        protected void AddBakeLight_private(System.IntPtr lc, System.Int32 hashCode) {
            LightmapComponent_AddBakeLight_private(((INativeReference)this).Self, lc, hashCode);
        }

        public unsafe void SetEnvironmentMap(System.IntPtr texture, Color envColor, System.Single intensity, System.Int32 resolution) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr envColorPtr = (IntPtr)(&envColor);
            LightmapComponent_SetEnvironmentMap(self, texture, envColorPtr, intensity, resolution);
        }

        protected void UpdateVisibilityBuffers_private() {
            LightmapComponent_UpdateVisibilityBuffers_private(((INativeReference)this).Self);
        }

        protected void RunEnlightenSolver_private() {
            LightmapComponent_RunEnlightenSolver_private(((INativeReference)this).Self);
        }

        protected void BakeIndirect_private() {
            LightmapComponent_BakeIndirect_private(((INativeReference)this).Self);
        }

        protected void BakeDirect_private() {
            LightmapComponent_BakeDirect_private(((INativeReference)this).Self);
        }

        protected void BakeFinalGather_private() {
            LightmapComponent_BakeFinalGather_private(((INativeReference)this).Self);
        }

        protected void BakeAO_private() {
            LightmapComponent_BakeAO_private(((INativeReference)this).Self);
        }

        protected void BakeVisibility_private() {
            LightmapComponent_BakeVisibility_private(((INativeReference)this).Self);
        }

        protected void BakeProbeSetDirect_private() {
            LightmapComponent_BakeProbeSetDirect_private(((INativeReference)this).Self);
        }

        protected void BakeProbeSetIndirect_private() {
            LightmapComponent_BakeProbeSetIndirect_private(((INativeReference)this).Self);
        }

        protected void WriteLightmapUV_private() {
            LightmapComponent_WriteLightmapUV_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Both structs and both strings are prepared before the call, and the two temporary string
        /// buffers are freed only after it returns.
        /// </summary>
        protected unsafe void ComposeLightmapImages_private(System.String lightmapFolder, System.String outputPath, System.Single direct, System.Single indirect, System.Boolean finalGather, System.Single ambientOcclusion, Vector3 dominantLightDirection, Color dominantLightIntensity) {
            IntPtr self = ((INativeReference)this).Self;
            IntPtr dominantLightDirectionPtr = (IntPtr)(&dominantLightDirection);
            IntPtr dominantLightIntensityPtr = (IntPtr)(&dominantLightIntensity);
            IntPtr lightmapFolderPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(lightmapFolder);
            lightmapFolder = lightmapFolderPtr == IntPtr.Zero ? lightmapFolder : Marshal.PtrToStringAnsi(lightmapFolderPtr);
            IntPtr outputPathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(outputPath);
            outputPath = outputPathPtr == IntPtr.Zero ? outputPath : Marshal.PtrToStringAnsi(outputPathPtr);
            LightmapComponent_ComposeLightmapImages_private(self, lightmapFolder, outputPath, direct, indirect, finalGather, ambientOcclusion, dominantLightDirectionPtr, dominantLightIntensityPtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(lightmapFolderPtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(outputPathPtr);
        }

        protected System.Boolean ComposeProbeSetOutputs_private(System.Single direct, System.Single indirect, System.IntPtr coefficients) {
            return LightmapComponent_ComposeProbeSetOutputs_private(((INativeReference)this).Self, direct, indirect, coefficients);
        }

        protected void ResetRuntime_private() {
            LightmapComponent_ResetRuntime_private(((INativeReference)this).Self);
        }

        protected System.Boolean LoadRadiosityData_private(System.Boolean useTextureArray) {
            return LightmapComponent_LoadRadiosityData_private(((INativeReference)this).Self, useTextureArray);
        }

        protected void AssignRuntimeLightmaps_private() {
            LightmapComponent_AssignRuntimeLightmaps_private(((INativeReference)this).Self);
        }

        protected void GenerateRuntimeInputTextures_private(System.Int32 systemIdx, System.Single emissivityScale) {
            LightmapComponent_GenerateRuntimeInputTextures_private(((INativeReference)this).Self, systemIdx, emissivityScale);
        }

        public void AddRuntimeLight(System.IntPtr lc, System.Int32 hashCode) {
            LightmapComponent_AddRuntimeLight(((INativeReference)this).Self, lc, hashCode);
        }

        protected void UpdateInputLighting_private(System.Int32 systemIdx) {
            LightmapComponent_UpdateInputLighting_private(((INativeReference)this).Self, systemIdx);
        }

        protected void SolveRadiosity_private(System.Int32 systemIdx, System.Single indirectScale) {
            LightmapComponent_SolveRadiosity_private(((INativeReference)this).Self, systemIdx, indirectScale);
        }

        public void SwapRuntimeOutput() {
            LightmapComponent_SwapRuntimeOutput(((INativeReference)this).Self);
        }

        /// <summary>
        /// Write-only. Each assignment forwards the handle to the native side. OnCreate sets it to
        /// the GameObject's native handle.
        /// </summary>
        protected IntPtr Owner_private {
            set {
                LightmapComponent_SetOwner_private(((INativeReference)this).Self, value);
            }
        }

        /// <summary>
        /// Expected as the first Int32 of a lightmap file. ReadLightmapFile rejects any file whose
        /// first four bytes differ.
        /// </summary>
        private static readonly int fileCode = FileUtils.FourCC("LMMI");

        /// <summary>
        /// Highest version ReadLightmapFile accepts. Version 1 differs from version 2 only in
        /// omitting the stored texture count.
        /// </summary>
        private static readonly int fileVersion = 2;

        /// <summary>
        /// Separators used by FindComponent_Quick to split mesh paths.
        /// </summary>
        public static readonly char[] seps = new char[] { '\\', '/', ':' };

        /// <summary>
        /// Passed to the native reset calls as its underlying int value.
        /// </summary>
        public enum BuildExecutorType : int {

            Local = 0,

            FASTBuild = 1,

            SNDBS = 2,
        }

        /// <summary>
        /// One lightmapped part of a mesh: the part index, the texture index into lightmapTextures,
        /// and a UV range. It is serialized as four Int32 values (16 bytes) in declaration order,
        /// and Read must keep the same order as Write.
        /// </summary>
        public struct InstanceInfo {

            public Int32 Part;

            public Int32 TextureIdx;

            public Int32 UVOffset;

            public Int32 UVCount;

            public void Write(BinaryWriter writer) {
                writer.Write(Part);
                writer.Write(TextureIdx);
                writer.Write(UVOffset);
                writer.Write(UVCount);
            }

            public static InstanceInfo Read(BinaryReader reader) {
                InstanceInfo ret;
                ret.Part = reader.ReadInt32();
                ret.TextureIdx = reader.ReadInt32();
                ret.UVOffset = reader.ReadInt32();
                ret.UVCount = reader.ReadInt32();
                return ret;
            }
        }

        /// <summary>
        /// A mesh path with its lightmapped parts. It is serialized as a length-prefixed
        /// BinaryWriter string, an Int32 count and that many InstanceInfo records.
        /// </summary>
        public class MeshInfo {

            private List<InstanceInfo> instanceInfos = new List<InstanceInfo>();

            public MeshInfo(string path) {
                this.Path = path;
            }

            public string Path {
                get;
            }

            public List<InstanceInfo> InstanceInfos {
                get {
                    return instanceInfos;
                }
            }

            public void Write(BinaryWriter writer) {
                writer.Write(Path);

                writer.Write(InstanceInfos.Count);
                InstanceInfos.ForEach(x => x.Write(writer));
            }

            public static MeshInfo Read(BinaryReader reader) {
                var outMeshInfo = new MeshInfo(reader.ReadString());

                var instanceInfosCount = reader.ReadInt32();
                // The list is pre-sized from the stored count. A negative count in a damaged file
                // makes the Capacity setter throw ArgumentOutOfRangeException.
                outMeshInfo.InstanceInfos.Capacity = instanceInfosCount;
                for (int i = 0; i < instanceInfosCount; i++) {
                    outMeshInfo.InstanceInfos.Add(InstanceInfo.Read(reader));
                }
                return outMeshInfo;
            }
        }

        /// <summary>
        /// The textures for one texture index: either standalone images, or after packing the
        /// shared arrays, with the layer held in TextureArrayIdx.
        /// </summary>
        private class LightmapTextures : IDisposable {

            public LightmapTextures(Texture irradiance, Texture directional) {
                this.Irradiance = irradiance;
                this.Directional = directional;
            }

            /// <summary>
            /// Disposes and clears each texture, so a second call does nothing.
            /// </summary>
            public void Dispose() {
                if (Irradiance != null) {
                    Irradiance.Dispose();
                    Irradiance = null;
                }
                if (Directional != null) {
                    Directional.Dispose();
                    Directional = null;
                }
            }

            public Texture Irradiance { get; set; }

            public Texture Directional { get; set; }

            /// <summary>
            /// Layer within the shared array. It stays 0 when texture arrays are not used.
            /// </summary>
            public int TextureArrayIdx { get; set; }
        }
    }

}

/*
 * Wraps a native visibility database in a managed component. Each call fetches the native handle
 * through INativeReference.Self and forwards to a nativeengine export, marshaling strings and
 * passing struct arguments by address. Each render, OnRender takes a detection point from the
 * camera or a matching VisibleSetDetector and passes it to SetView. UpdateDynamics then marks the
 * bounded components of each active VisibleSetDynamicCull visible or hidden by testing their boxes
 * against ObjectInfo entries in two XZ culling grids. Collada scene roots are bound to the
 * database under a text id built from file name and rounded transform.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Visibility/Manager", true)]
    [SuppressMessage("ReSharper", "ForCanBeConvertedToForeach")]
    public unsafe partial class PvsManager : Component, IDisposable, INativeReference
    {
        /// <summary>
        /// Starts as an empty dictionary, so CurrentModuleHash yields HashSum.Default until other
        /// code replaces it through the private setter.
        /// </summary>
        public IReadOnlyDictionary<string, string> MetaData { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// The "ModuleHash" entry must hold a decimal int; with invariant culture, int.Parse throws
        /// on anything else, such as "abc" or a value above 2147483647, instead of falling back to
        /// the default.
        /// </summary>
        public HashSum CurrentModuleHash => MetaData.ContainsKey("ModuleHash") ? new HashSum(int.Parse(MetaData["ModuleHash"], CultureInfo.InvariantCulture)) : HashSum.Default;

        public enum VisibleSetObjectType { Static, Dynamic, Character, Metadata }

        /// <summary>
        /// One volume of the loaded database, held on the managed side so IsDynamicVisible can test
        /// boxes without a native call.
        /// </summary>
        public class ObjectInfo : IEquatable<ObjectInfo>
        {
            public ObjectInfo(VisibleSetObjectType objectType, Vector3 axisBoxP1, Vector3 axisBoxP2, ushort index)
            {
                Index = index;
                Type = objectType;
                Box = AxisBox3.FromPoints(axisBoxP1, axisBoxP2);
            }

            /// <summary>
            /// Equals(obj) binds to object.Equals, which ObjectInfo does not override, so two
            /// instances are equal only when they are the same reference, even if type, box and
            /// index match.
            /// </summary>
            bool IEquatable<ObjectInfo>.Equals(ObjectInfo obj)
            {
                return Equals(obj);
            }

            /// <summary>
            /// Read by IsDynamicVisible: an overlapping entry lets a tested box through only while
            /// this flag is true.
            /// </summary>
            public bool Visible { get; set; }

            /// <summary>
            /// A ushort, so at most 65536 distinct indices.
            /// </summary>
            public ushort Index { get; set; }

            public VisibleSetObjectType Type { get; private set; }

            public AxisBox3 Box { get; private set; }
        }

        /// <summary>
        /// Buckets of ObjectInfo keyed by XZ cell; GetGrid sends Character lookups to characterGrid
        /// and every other type to dynamicGrid.
        /// </summary>
        private CullingGrid dynamicGrid, characterGrid;
        private const float charactersCellSize = 2f;
        private const float dynamicsCellSize = 4f;

        /// <summary>
        /// Ownership flag: CloseHandle calls PvsManager_Destruct only while this is true, and
        /// InitHandle clears it.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// UpdateDynamics skips all work while this is null.
        /// </summary>
        private System.Collections.Generic.List<ObjectInfo> objects;

        /// <summary>
        /// Native instance pointer; while it is zero, INativeReference.Self throws
        /// ObjectDisposedException.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;
        /// <summary>
        /// Set by Dispose2 so a second dispose neither raises Disposing again nor touches the
        /// handle.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Every import takes the native instance first and uses cdecl; callers obtain it through
        /// INativeReference.Self, so a zero handle fails in managed code before any native call.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "PvsManager_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_Destruct(IntPtr self);

        /// <summary>
        /// The bool result is marshaled as a single byte.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "PvsManager_LoadDatabase_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PvsManager_LoadDatabase_private(IntPtr self, string fileName);

        [DllImport("nativeengine", EntryPoint = "PvsManager_UnloadDatabase_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_UnloadDatabase_private(IntPtr self);

        /// <summary>
        /// Both vectors are passed as addresses of Vector3 values on the caller's stack, valid only
        /// for the duration of the call.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "PvsManager_SetView", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_SetView(IntPtr self, IntPtr position, IntPtr fromDirection);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetTotalObjectsCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PvsManager_GetTotalObjectsCount(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetVisibleObjectsCountFrom", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PvsManager_GetVisibleObjectsCountFrom(IntPtr self, IntPtr position);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetTotalNodesCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PvsManager_GetTotalNodesCount(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetVisibleNodesCountFrom", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PvsManager_GetVisibleNodesCountFrom(IntPtr self, IntPtr position);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetTotalPolygonsCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PvsManager_GetTotalPolygonsCount(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetVisiblePolygonsCountFrom", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PvsManager_GetVisiblePolygonsCountFrom(IntPtr self, IntPtr position);

        /// <summary>
        /// The native side writes the box into the memory at ret.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "PvsManager_GetViewBox_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_GetViewBox_private(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetMode_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int PvsManager_GetMode_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "PvsManager_SetMode_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_SetMode_private(IntPtr self, int mode);

        [DllImport("nativeengine", EntryPoint = "PvsManager_BindColladaRoot_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_BindColladaRoot_private(IntPtr self, IntPtr rootSceneNodeHandle, string colladaId);

        [DllImport("nativeengine", EntryPoint = "PvsManager_IsSceneNodeVisible_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PvsManager_IsSceneNodeVisible_private(IntPtr self, IntPtr sceneNode, int part);

        [DllImport("nativeengine", EntryPoint = "PvsManager_SetPvsHandles", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_SetPvsHandles(IntPtr self, IntPtr meshComponentPtr, IntPtr batchMeshPtr, IntPtr segmentHandles, int count);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetObjectColladaId_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PvsManager_GetObjectColladaId_private(IntPtr self, int pvsObjectId);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetObjectNodeId_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PvsManager_GetObjectNodeId_private(IntPtr self, int pvsObjectId);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetAllObjectsVisibility_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_GetAllObjectsVisibility_private(IntPtr self, IntPtr array);

        [DllImport("nativeengine", EntryPoint = "PvsManager_GetAllObjectsInformation_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void PvsManager_GetAllObjectsInformation_private(IntPtr self, IntPtr objectType, IntPtr axisBoxVecs);

        /// <summary>
        /// World.InitPvsManager must set the handle before the next line, because the Mode setter
        /// goes through Self, which throws while the handle is zero; the manager then starts in
        /// VisibilityMode.Hide.
        /// </summary>
        public PvsManager()
        {
            World.InitPvsManager(this);
            Mode = VisibilityMode.Hide;
        }

        /// <summary>
        /// Native load first, then UpdateObjectsInfo so the managed object data follows the new
        /// database.
        /// </summary>
        public void LoadDatabase(string fileName)
        {
            LoadDatabase_private(fileName);
            UpdateObjectsInfo();
        }

        /// <summary>
        /// Same order as LoadDatabase: native unload first, then UpdateObjectsInfo.
        /// </summary>
        public void UnloadDatabase()
        {
            UnloadDatabase_private();
            UpdateObjectsInfo();
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            // Without a camera the world origin is used.
            Vector3 detectPos = renderInfo.Camera?.GameObject.WorldPosition ?? Vector3.Zero;
            // The first active detector whose editor-only flag matches the kind of view being
            // rendered overrides the camera position, so editor and game views can each use their
            // own detector.
            VisibleSetDetector detector = World.EnumerateActiveComponents<VisibleSetDetector>().FirstOrDefault(d => d.IsEditorOnly() == renderInfo.IsEditorView);
            if (detector != null)
            {
                detectPos = detector.DetectionPosition;
            }

            // Vector3.Up is always passed as the direction.
            SetView(detectPos, Vector3.Up);
            UpdateDynamics();

            // Either the manager's own flag or the chosen detector's flag draws the native view
            // box as a green outline.
            if (ShowViewBox || detector?.ShowViewBox == true)
            {
                AxisBox3 viewBox = ViewBox;
                DrawDebug.DrawAABB(viewBox.MinEdge, viewBox.MaxEdge, Color.Green);
            }
        }

        /// <summary>
        /// Binds each newly added Collada root, so roots created after BindSceneColladaRoots also
        /// reach the database.
        /// </summary>
        private void World_AnyObjectAdded(GameObjectListItemArgs e)
        {
            if (e.GameObject.IsColladaRoot())
            {
                this.BindColladaRoot(e.GameObject);
            }
        }

        /// <summary>
        /// Adopts a handle created elsewhere without owning it: autoDestroy is false, so Dispose
        /// never destroys it, and the finalizer is suppressed.
        /// </summary>
        internal void InitHandle(IntPtr handle)
        {
            InitSelf(handle, false);
        }

        /// <summary>
        /// Non-root objects are ignored. A root is bound under an id from GetColladaId, which reads
        /// its current transform, so binding before the object is placed gives a different id.
        /// </summary>
        public void BindColladaRoot(GameObject gameObject)
        {
            if (gameObject.IsColladaRoot())
                this.BindColladaRoot_private(((INativeReference)gameObject).Self, GetColladaId(gameObject));
        }

        /// <summary>
        /// Binds every Collada root found under enabled VisibleSetFilter components; roots outside
        /// any enabled filter stay unbound.
        /// </summary>
        public void BindSceneColladaRoots()
        {
            foreach (GameObject gameObject in FindColladaRoots(World))
            {
                BindColladaRoot(gameObject);
            }
        }

        /// <summary>
        /// After refreshing object visibility, every bounded component of each active
        /// VisibleSetDynamicCull gets DynamicVisible or DynamicHidden from IsDynamicVisible, using
        /// the cull's own type.
        /// </summary>
        public void UpdateDynamics()
        {
            if (objects == null)
                return;

            UpdateObjectsVisibility();

            foreach (VisibleSetDynamicCull cull in World.EnumerateActiveComponents<VisibleSetDynamicCull>())
            {
                var components = cull.ActiveBoundedComponents;
                for (int j = 0; j < components.Count; j++)
                {
                    IBounded bounded = components[j];
                    AxisBox3 boundingBox = bounded.WorldBoundingBox;
                    bool visibility = true;

                    // Always overwrites the initial true.
                    visibility = IsDynamicVisible(boundingBox, cull.Type);

                    bounded.CullMode = visibility ? SceneNodeCullMode.DynamicVisible : SceneNodeCullMode.DynamicHidden;
                }
            }
        }

        /// <summary>
        /// Always tests part 0 of the mesh's scene node.
        /// </summary>
        public bool IsNodeVisible(MeshComponent mesh)
        {
            return IsSceneNodeVisible_private(mesh.SceneNode, 0);
        }

        /// <summary>
        /// Cells are chosen from the box's XZ footprint, but each entry test uses the full 3D
        /// boxes. Returns true at the first overlapping visible entry, false if it overlaps only
        /// hidden entries, and true if it overlaps none, so objects outside every volume are never
        /// hidden. Example: touching one hidden and one visible entry gives true; touching only a
        /// hidden one gives false.
        /// </summary>
        public bool IsDynamicVisible(AxisBox3 box, VisibleSetObjectType type)
        {
            var min = new Vector2(box.MinEdge.X, box.MinEdge.Z);
            var max = new Vector2(box.MaxEdge.X, box.MaxEdge.Z);
            var rectangle = AxisBox2.FromOrderedPoints(min, max);

            var grid = GetGrid(type);

            var visible = false;
            CullingGrid.Key key0, key1;
            // Edge keys of the cells covering the rectangle; the loops visit every cell between
            // key0 and key1 inclusive.
            CullingGrid.Key.GetRangeEdgeKeys(rectangle, grid.CellSize, out key0, out key1);
            CullingGrid.Key key;
            var maxX = key1.X;
            var maxY = key1.Y;
            var lowY = key0.Y;
            for (var i = key0.X; i <= maxX; i++)
            {
                key.X = i;
                for (var j = lowY; j <= maxY; j++)
                {
                    key.Y = j;
                    var list = grid.GetValues(key);
                    // A cell without entries returns null and is skipped.
                    if (list != null)
                    {
                        for (var k = 0; k < list.Count; k++)
                        {
                            var info = list[k];
                            var intersects = info.Box.Intersects(box);
                            // Remembers any overlap, even with a hidden entry, for the decision
                            // after the loops.
                            visible |= intersects;
                            if (info.Visible && intersects)
                                return true;
                        }
                    }
                }
            }
            // Reached only when no overlapping entry was visible: overlap with hidden entries
            // means hidden, no overlap at all means visible.
            return visible ? false : true;
        }

        /// <summary>
        /// Point version of the same rule, always on the dynamic grid and only in the point's own
        /// cell: an empty cell, no containing entry or a containing visible entry gives true, and
        /// containment only in hidden entries gives false.
        /// </summary>
        public bool IsDynamicVisible(Vector3 point)
        {
            var pos = new Vector2(point.X, point.Z);

            var grid = GetGrid(VisibleSetObjectType.Dynamic);

            var visible = false;
            var key = new CullingGrid.Key(pos, grid.CellSize);
            var list = grid.GetValues(key);
            if (list == null) return true;
            for (int k = 0, n = list.Count; k < n; k++)
            {
                var info = list[k];
                var contains = info.Box.Contains(point);
                visible |= contains;
                if (info.Visible && contains)
                    return true;
            }

            return visible ? false : true;
        }

        /// <summary>
        /// Rounds each transform component to three decimals with invariant culture, so the id is
        /// the same under every locale and transforms differing by under about 0.0005 per component
        /// share an id. Example: "a.dae" at (1, 2.5, -3), identity rotation, unit scale gives
        /// "a.dae:V1:Px1.000,Py2.500,Pz-3.000,Rx0.000,Ry0.000,Rz0.000,Rw1.000,Sx1.000,Sy1.000,Sz1.000".
        /// </summary>
        public static string GetColladaId(GameObject gameObject)
        {
            var file = gameObject.GetColladaFileName();
            var pos = gameObject.WorldPosition;
            var rot = gameObject.WorldRotation;
            var scale = gameObject.AppliedScale;
            string hash = FormattableString.Invariant($"{file}:V1:Px{pos.X:0.000},Py{pos.Y:0.000},Pz{pos.Z:0.000},Rx{rot.X:0.000},Ry{rot.Y:0.000},Rz{rot.Z:0.000},Rw{rot.W:0.000},Sx{scale.X:0.000},Sy{scale.Y:0.000},Sz{scale.Z:0.000}");

            return hash;
        }

        /// <summary>
        /// Deferred LINQ: each enumeration walks all components under the world root again, keeps
        /// the enabled VisibleSetFilter instances and yields the Collada roots among their game
        /// objects' children.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<GameObject> FindColladaRoots(World world)
        {
            return world.Root.AllComponents
                .OfType<VisibleSetFilter>()
                .Where(v => v.Enabled)
                .SelectMany(r =>
                    r.GameObject.AllChildren.Where(c => c.IsColladaRoot()));
        }

        /// <summary>
        /// Static, Dynamic and Metadata all share dynamicGrid; only Character has its own grid.
        /// </summary>
        private CullingGrid GetGrid(VisibleSetObjectType type)
        {
            if (type == VisibleSetObjectType.Character)
            {
                return characterGrid;
            }

            return dynamicGrid;
        }

        /// <summary>
        /// Each read is a native call, so take a local copy when using both edges, as OnRender
        /// does.
        /// </summary>
        [Browsable(false)]
        public AxisBox3 ViewBox => GetViewBox_private();

        public bool ShowViewBox { get; set; }

        /// <summary>
        /// Held only on the native side as an int; every get or set is a native call.
        /// </summary>
        public VisibilityMode Mode { get => (VisibilityMode)Mode_private; set => Mode_private = (int)value; }

        /// <summary>
        /// Gate for every native call: a zero handle throws ObjectDisposedException, whether it was
        /// destroyed or never set.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        /// <summary>
        /// Raised only from an explicit Dispose, before the handle is closed.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// With autoDestroy false the finalizer is suppressed, so a borrowed handle never triggers
        /// the not-disposed warning.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys only an owned, non-zero handle and zeroes it afterwards, so later calls fail in
        /// Self rather than reaching a destroyed instance; a borrowed handle stays set.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                PvsManager_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Suppressing the finalizer means a disposed instance never prints the warning.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The disposed guard makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
                Disposing?.Invoke();

            CloseHandle();
            disposed = true;
        }

        /// <summary>
        /// Only writes a warning; it neither calls Dispose2 nor releases the native instance.
        /// </summary>
        ~PvsManager()
        {
            Console.WriteLine("WARNING: Object of type PvsManager was not disposed");
        }

        /// <summary>
        /// The name is converted by UTF8StringMarshaler and read back with PtrToStringAnsi, so the
        /// string handed to the import is built from the UTF-8 bytes; a zero pointer keeps the
        /// original name. The temporary native copy is freed after the call.
        /// </summary>
        protected bool LoadDatabase_private(string fileName)
        {
            IntPtr handle = ((INativeReference)this).Self;
            IntPtr nativeName = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fileName);
            fileName = nativeName == IntPtr.Zero ? fileName : Marshal.PtrToStringAnsi(nativeName);
            bool result = PvsManager_LoadDatabase_private(handle, fileName);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeName);
            return result;
        }

        protected void UnloadDatabase_private()
        {
            PvsManager_UnloadDatabase_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Both vectors are parameters, so the addresses passed are of local copies.
        /// </summary>
        public void SetView(Vector3 position, Vector3 fromDirection)
        {
            IntPtr handle = ((INativeReference)this).Self;
            PvsManager_SetView(handle, (IntPtr)(&position), (IntPtr)(&fromDirection));
        }

        public int GetTotalObjectsCount()
        {
            return PvsManager_GetTotalObjectsCount(((INativeReference)this).Self);
        }

        /// <summary>
        /// Like the other count queries, passes the address of a local copy of position.
        /// </summary>
        public int GetVisibleObjectsCountFrom(Vector3 position)
        {
            IntPtr handle = ((INativeReference)this).Self;
            return PvsManager_GetVisibleObjectsCountFrom(handle, (IntPtr)(&position));
        }

        public int GetTotalNodesCount()
        {
            return PvsManager_GetTotalNodesCount(((INativeReference)this).Self);
        }

        public int GetVisibleNodesCountFrom(Vector3 position)
        {
            IntPtr handle = ((INativeReference)this).Self;
            return PvsManager_GetVisibleNodesCountFrom(handle, (IntPtr)(&position));
        }

        public int GetTotalPolygonsCount()
        {
            return PvsManager_GetTotalPolygonsCount(((INativeReference)this).Self);
        }

        public int GetVisiblePolygonsCountFrom(Vector3 position)
        {
            IntPtr handle = ((INativeReference)this).Self;
            return PvsManager_GetVisiblePolygonsCountFrom(handle, (IntPtr)(&position));
        }

        /// <summary>
        /// Starts as default and is filled by the native call through its address.
        /// </summary>
        protected AxisBox3 GetViewBox_private()
        {
            IntPtr handle = ((INativeReference)this).Self;
            AxisBox3 result = default(AxisBox3);
            PvsManager_GetViewBox_private(handle, (IntPtr)(&result));
            return result;
        }

        /// <summary>
        /// Same UTF-8 round trip and cleanup as LoadDatabase_private.
        /// </summary>
        protected void BindColladaRoot_private(IntPtr rootSceneNodeHandle, string colladaId)
        {
            IntPtr handle = ((INativeReference)this).Self;
            IntPtr nativeId = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(colladaId);
            colladaId = nativeId == IntPtr.Zero ? colladaId : Marshal.PtrToStringAnsi(nativeId);
            PvsManager_BindColladaRoot_private(handle, rootSceneNodeHandle, colladaId);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeId);
        }

        protected bool IsSceneNodeVisible_private(IntPtr sceneNode, int part)
        {
            return PvsManager_IsSceneNodeVisible_private(((INativeReference)this).Self, sceneNode, part);
        }

        public void SetPvsHandles(IntPtr meshComponentPtr, IntPtr batchMeshPtr, IntPtr segmentHandles, int count)
        {
            PvsManager_SetPvsHandles(((INativeReference)this).Self, meshComponentPtr, batchMeshPtr, segmentHandles, count);
        }

        protected IntPtr GetObjectColladaId_private(int pvsObjectId)
        {
            return PvsManager_GetObjectColladaId_private(((INativeReference)this).Self, pvsObjectId);
        }

        protected IntPtr GetObjectNodeId_private(int pvsObjectId)
        {
            return PvsManager_GetObjectNodeId_private(((INativeReference)this).Self, pvsObjectId);
        }

        protected void GetAllObjectsVisibility_private(IntPtr array)
        {
            PvsManager_GetAllObjectsVisibility_private(((INativeReference)this).Self, array);
        }

        protected void GetAllObjectsInformation_private(IntPtr objectType, IntPtr axisBoxVecs)
        {
            PvsManager_GetAllObjectsInformation_private(((INativeReference)this).Self, objectType, axisBoxVecs);
        }

        /// <summary>
        /// Raw int behind Mode, converted to and from VisibilityMode by casts.
        /// </summary>
        protected int Mode_private
        {
            get => PvsManager_GetMode_private(((INativeReference)this).Self);
            set => PvsManager_SetMode_private(((INativeReference)this).Self, value);
        }
    }
}

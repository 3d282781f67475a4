/*
 * Provides the base of a retained display tree: each object keeps its own scale, rotation,
 * translation, pivot, color transform, mask, filters and bounds, and combines them with its parent
 * chain on demand. The local matrix is rebuilt lazily from the position parameters, and the world
 * matrix is cached with a version number that children compare against their parent's to detect
 * stale results. Any visual change calls InvalidateCache, which walks up through every ancestor so
 * cached bitmaps and bounds along the chain are rebuilt. Rendering runs in two passes: Display
 * walks the tree with no render handle and queues callbacks, then DisplayRender replays them
 * against a real handle, emitting blend, mask and filter commands and drawing content. The rest
 * covers capture-then-bubble event dispatch, registration with the stage for per-frame advancing,
 * template save and load, and creating containers from template files through a type-name map
 * built once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.Concurrent;
using System.Reflection;
using Newtonsoft.Json;

using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Flash.Display {
    /// <summary>
    /// Abstract node of the display tree; every visual object and container derives from it, and
    /// derived types supply content through UpdateLocalBounds, DoDisplay and the other virtual
    /// hooks further down.
    /// </summary>
    [FastAccess]
    public abstract class DisplayObject : EventDispatcher, ITemplatable, IFastAccess {
        /// <summary>
        /// Bit flags kept in the flags field; CanSave is the only bit defined here, and the field
        /// starts with it set, so objects are saved by default.
        /// </summary>
        [Flags]
        public enum FlagsType : byte {
            CanSave = 2
        }

        /**********************************************************
         **   DERIVATION VIRTUAL FUNCTIONS
         **********************************************************/

        private static ConcurrentDictionary<Type, bool> implementsAdvanceCache = new ConcurrentDictionary<Type, bool>();
        /// <summary>
        /// Decides once per runtime type whether Advance is overridden: GetMethod finds the most
        /// derived public Advance, and GetBaseDefinition returns the declaration in DisplayObject;
        /// the two declaring types differ only when a subclass overrides it. For a subclass that
        /// overrides Advance the result is true; for a type that inherits it unchanged, both are
        /// DisplayObject and the result is false.
        /// </summary>
        private static bool AddToImplementsAdvanceCache(Type type) {
            var method = type.GetMethod("Advance");
            return method != null && method.GetBaseDefinition().DeclaringType != method.DeclaringType;
        }

        /**********************************************************
         **   PARENT / STAGE LINKS
         **********************************************************/
        public ClassType ClassType => new ClassType(GetType());

        /// <summary>
        /// Set only by the container code through the internal Parent setter.
        /// </summary>
        private DisplayObjectContainer parent;
        /// <summary>
        /// Source data for Matrix; rotation is held here in radians while the public rotation
        /// properties speak degrees.
        /// </summary>
        private PositionParams posParams = new PositionParams();
        private ColorTransform colorTransform = ColorTransform.Identity;
        /// <summary>
        /// Changing the parent invalidates all three world caches, because each was built from the
        /// old parent's world matrix.
        /// </summary>
        public DisplayObjectContainer Parent {
            get { return parent; }
            internal set {
                parentWorldMatrixCache.Invalidate();
                worldMatrixCache.Invalidate();
                worldMatrixInverseCache.Invalidate();
                parent = value;
            }
        }

        /// <summary>
        /// Cached local matrix; it is valid only while matrixIsDirty is false, and every transform
        /// setter sets that flag instead of rebuilding here.
        /// </summary>
        private Matrix matrix = Matrix.Identity;

        [Browsable(false)]
        public Matrix Matrix {
            get {
                // Rebuilds lazily from scale, rotation and translation. When a pivot is set, the
                // result is wrapped between translations by the negated and positive pixel pivot,
                // so scale and rotation act about that point. The pivot is converted from
                // LocalBounds at rebuild time, so a normalized pivot follows bound changes only
                // when something marks the matrix dirty.
                if (matrixIsDirty) {
                    matrix = Matrix.ScaleRotationTranslationMatrix(posParams.Scale, posParams.Rotation, posParams.Translation);
                    if (pivotType != PivotType.None) {
                        var realPivot = new Vector3(GetPivot(PivotType.Pixel), 0);
                        matrix = Matrix.TranslationMatrix(-realPivot) * matrix * Matrix.TranslationMatrix(realPivot);
                    }
                    matrixIsDirty = false;
                }
                return matrix;
            }
            // Decomposes the given matrix back into posParams so the individual properties read it
            // back, then drops any pivot, since a pivot cannot be recovered from a single matrix.
            // If matrixIsDirty is still set from an earlier change, the next read rebuilds from
            // the decomposed values rather than returning value unchanged.
            set {
                value.ToParams(out posParams.Scale, out posParams.Rotation, out posParams.Translation);
                matrix = value;
                worldMatrixCache.Invalidate();
                pivotType = PivotType.None;
                InvalidateCache();
            }
        }
        [property: Category("Color Effect")]
        public ColorTransform ColorTransform {
            get { return colorTransform; }
            // Alpha lives inside this transform, so assigning a new ColorTransform also replaces
            // Alpha.
            set { colorTransform = value; InvalidateCache(); }
        }

        /// <summary>
        /// Value type, so assigning one cache to another copies the matrix together with its
        /// VersionID. VersionID goes up on every Matrix assignment (Invalidate does not change it),
        /// which lets a child compare its stored copy of the parent cache with the parent's current
        /// one. Default starts at -1 and dirty, meaning nothing has been computed yet.
        /// </summary>
        protected internal struct MatrixCache {
            private Matrix matrix;
            public int VersionID { get; private set; }
            public bool IsDirty { get; private set; }
            public static MatrixCache Default() { return new MatrixCache { matrix = Matrix.Identity, VersionID = -1, IsDirty = true }; }
            public Matrix Matrix {
                get { return matrix; }
                set { matrix = value; IsDirty = false; ++VersionID; }
            }
            public void Invalidate() { IsDirty = true; }
        }
        /// <summary>
        /// This object's world matrix, built as the local Matrix times the parent's world matrix.
        /// </summary>
        private MatrixCache worldMatrixCache = MatrixCache.Default();
        /// <summary>
        /// Copy of the parent's world cache taken at the last recompute; its VersionID is what gets
        /// compared against the parent's current VersionID.
        /// </summary>
        private MatrixCache parentWorldMatrixCache = MatrixCache.Default();
        /// <summary>
        /// Inverse of the world matrix, filled lazily by AbsoluteMatrixInverseCache and invalidated
        /// whenever the world matrix is recomputed.
        /// </summary>
        MatrixCache worldMatrixInverseCache = MatrixCache.Default();

        /// <summary>
        /// Reference type, so the component setters such as X can write into
        /// posParams.Translation[0] in place. Scale starts at one on every axis.
        /// </summary>
        private class PositionParams {
            public Vector3 Rotation;
            public Vector3 Translation;

            public Vector3 Scale = new Vector3(1, 1, 1);

            public PositionParams() { }
        }

        private Stage stage = null;
        /// <summary>
        /// SetStage runs only on a real change, so added and removed notifications are not repeated
        /// for the same stage.
        /// </summary>
        public Stage Stage {
            get { return stage; }
            internal set { if (value != stage) SetStage(value); }
        }

        public event EventHandler AddedToStage;
        public event EventHandler RemovedFromStage;
        internal EventHandler internalEnterFrame;
        /// <summary>
        /// Subscribing switches NeedsAdvance on, and unsubscribing leaves it on only while handlers
        /// remain. The handlers themselves are raised from Advance.
        /// </summary>
        public event EventHandler EnterFrame {
            add { internalEnterFrame += value; NeedsAdvance = true; }
            remove { internalEnterFrame -= value; NeedsAdvance = internalEnterFrame != null; }
        }

        /**********************************************************
         **   VISIBILITY
         **********************************************************/

        public event EventHandler VisibilityChanged;

        /**********************************************************
         **   BASE
         **********************************************************/

        public int ID { get; internal set; }

        public int Depth { get; internal set; }

        public int ClipDepth { get; internal set; }

        /// <summary>
        /// Read by DisplayObjectOrderComparer as this object's rank at its own level of the tree;
        /// -1 until set elsewhere.
        /// </summary>
        internal int cachedIndex = -1;

        [Category("000.Component")]
        public string Name { get; set; }

        /**********************************************************
         **   PROPERTIES
         **********************************************************/

        [Category("Display")]
        public float Alpha {
            get { return colorTransform.Alpha; }
            set { colorTransform.Alpha = value; InvalidateCache(); }
        }

        [Category("Display")]
        public float AbsoluteAlpha {
            // Product of the color transforms from this object up to the root, so a
            // half-transparent parent halves a child's effective alpha.
            get { return GetAbsoluteColorTransform().Alpha; }
        }

        private bool visible;
        [Category("Display")]
        public bool Visible {
            get { return visible; }
            // The early return means VisibilityChanged fires only on a real change. Visibility
            // also invalidates the render caches and the matrices, so ancestors' cached bitmaps
            // and bounds are refreshed.
            set {
                if (value == visible) {
                    return;
                }
                visible = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
                VisibilityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [Category("Display")]
        public bool AbsoluteVisible {
            get { return GetAbsoluteVisible(); }
        }

        [Browsable(false)]
        public virtual float Width {
            // The absolute value of the scale keeps a mirrored object's width positive: bounds
            // width 100 with ScaleX -0.5 gives 50.
            get { return LocalBounds.Width * Math.Abs(ScaleX); }
            // Sets the scale that yields the requested width: bounds width 100 and value 250 give
            // ScaleX 2.5. The new scale takes the sign of value, so an earlier negative scale is
            // not kept. Nothing happens while the current width is zero, which covers both empty
            // bounds and a zero scale.
            set {
                if (Width > 0)
                    ScaleX = value / LocalBounds.Width;
            }
        }

        [Browsable(false)]
        public virtual float Height {
            // Same rule as Width on the Y axis, also using the absolute value of the scale.
            get { return LocalBounds.Height * Math.Abs(ScaleY); }
            set {
                if (Height > 0)
                    ScaleY = value / LocalBounds.Height;
            }
        }

        [Category("Size")]
        public Vector2 Size {
            // Composed from Width and Height, so it carries their rules: the setter changes ScaleX
            // and ScaleY, and each axis is skipped while its current size is zero.
            get { return new Vector2(Width, Height); }
            set {
                Width = value.X;
                Height = value.Y;
            }
        }

        [Browsable(false)]
        public float X {
            // Every transform setter from here on follows the same steps: write into posParams,
            // invalidate render caches up the parent chain, mark the local matrix dirty, and mark
            // the world cache dirty. Children notice the new world matrix through the version
            // comparison rather than a direct call.
            get { return posParams.Translation[0]; }
            set {
                posParams.Translation[0] = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Browsable(false)]
        public float Y {
            get { return posParams.Translation[1]; }
            set {
                posParams.Translation[1] = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Browsable(false)]
        public float Z {
            get { return posParams.Translation[2]; }
            set {
                posParams.Translation[2] = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Browsable(false)]
        public float ScaleX {
            get { return posParams.Scale[0]; }
            set {
                posParams.Scale[0] = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Browsable(false)]
        public float ScaleY {
            get { return posParams.Scale[1]; }
            set {
                posParams.Scale[1] = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Browsable(false)]
        public float ScaleZ {
            get { return posParams.Scale[2]; }
            set {
                posParams.Scale[2] = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Browsable(false)]
        public float RotationX {
            // Rotation is held in radians, so each rotation getter converts to degrees and each
            // setter converts back.
            get { return Matrix.Rad2Deg(posParams.Rotation[0]); }
            set {
                posParams.Rotation[0] = Matrix.Deg2Rad(value);
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Browsable(false)]
        public float RotationY {
            get { return Matrix.Rad2Deg(posParams.Rotation[1]); }
            set {
                posParams.Rotation[1] = Matrix.Deg2Rad(value);
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Browsable(false)]
        public float RotationZ {
            get { return Matrix.Rad2Deg(posParams.Rotation[2]); }
            set {
                posParams.Rotation[2] = Matrix.Deg2Rad(value);
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Category("Transform")]
        public Vector3 Translation {
            // Replaces the whole vector at once; the single-axis properties above change one
            // component each.
            get { return posParams.Translation; }
            set {
                posParams.Translation = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Category("Transform")]
        public Vector3 Scale {
            get { return posParams.Scale; }
            set {
                posParams.Scale = value;
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Category("Transform")]
        public Vector3 Rotation {
            // Converts all three angles between degrees and the stored radians, in the same way as
            // the single-axis rotation properties.
            get { return Matrix.Rad2Deg(posParams.Rotation); }
            set {
                posParams.Rotation = Matrix.Deg2Rad(value);
                InvalidateCache();
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        /// <summary>
        /// pivot is held in the unit named by pivotType; None means no pivot, and then the matrix
        /// is plain scale-rotation-translation.
        /// </summary>
        private Vector2 pivot;
        private PivotType pivotType;

        [Category("Transform")]
        public Vector2 Pivot {
            // Converted from the stored unit through GetPivot, which returns zero when no pivot is
            // set or the bounds are empty.
            get { return GetPivot(PivotType.Pixel); }
            // Stores a pixel pivot, replacing any normalized pivot; the matrix picks it up on its
            // next rebuild.
            set {
                InvalidateCache();
                pivot = value;
                pivotType = PivotType.Pixel;
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Category("Transform")]
        public Vector2 NormalizedPivot {
            get { return GetPivot(PivotType.Normalized); }
            // Stores a normalized pivot, where 0 to 1 spans the local bounds; it is turned into
            // pixels from LocalBounds each time the matrix is rebuilt.
            set {
                InvalidateCache();
                pivot = value;
                pivotType = PivotType.Normalized;
                matrixIsDirty = true;
                worldMatrixCache.Invalidate();
            }
        }

        [Category("AbsoluteTransform")]
        [Browsable(false)]
        public Vector3 AbsoluteTranslation {
            // The absolute properties go through GetAbsoluteMatrix, so reading them refreshes
            // stale world matrices along the parent chain first.
            get { return GetAbsoluteMatrix().GetTranslation(); }
        }

        [Browsable(false)]
        [Category("AbsoluteTransform")]
        public Vector3 AbsoluteScale {
            get { return GetAbsoluteMatrix().GetScale(); }
        }

        [Category("AbsoluteTransform")]
        [Browsable(false)]
        public Vector3 AbsoluteRotation {
            get { return Matrix.Rad2Deg(GetAbsoluteMatrix().GetRotation()); }
        }

        [Category("Display")]
        public Rectangle LocalViewport {
            // Gives an empty rectangle when off stage; otherwise it maps the stage's global
            // viewport into this object's space through the inverted world matrix.
            get {
                if (this.Stage == null) {
                    return new Rectangle();
                }
                return GlobalToLocal(this.Stage.GlobalViewport);
            }
        }

        private DisplayObject mask = null;

        [Category("Display")]
        public DisplayObject Mask {
            get { return mask; }
            // Goes through SetMask so the isMask flag moves from the old mask object to the new
            // one.
            set { SetMask(value); }
        }

        /// <summary>
        /// Read by Display to decide whether this object is drawn from bitmapCache;
        /// UpdateBitmapCache turns it off for the duration of its own drawing.
        /// </summary>
        [Category("Display")]
        public bool CacheAsBitmap { get; set; }
        BitmapData bitmapCache = null;

        [Category("Display")]
        public BlendMode BlendMode { get; set; }

        /// <summary>
        /// Never null in normal use; the constructor-time value is an empty array, and Display and
        /// DisplayRender skip filtering when it is empty.
        /// </summary>
        protected Filter[] filters = new Filter[0];

        [Browsable(false)]
        [AllowNull(false)]
        [Category("Filters")]
        public virtual Filter[] Filters {
            // Both accessors make shallow copies of the array, so swapping an element of the
            // returned array does not change this object, although the Filter objects themselves
            // are shared. Assigning null throws from Clone, so an empty array is how filters are
            // cleared.
            get { return (Filter[])filters.Clone(); }
            set { filters = (Filter[])value.Clone(); }
        }

        /**********************************************************
         **   METHODS
         **********************************************************/

        private bool needsAdvance;
        [Browsable(false)]
        public bool NeedsAdvance {
            get { return needsAdvance; }
            // Calls UpdateAdvancing only on a real change, so the stage is not notified again with
            // the same status.
            set {
                if (needsAdvance != value) {
                    needsAdvance = value;
                    UpdateAdvancing();
                }
            }
        }

        /// <summary>
        /// Fixed at construction from the per-type cache; true only for types that override
        /// Advance.
        /// </summary>
        internal readonly bool ImplementsAdvance;
        public bool Advancing { get; private set; }
        /// <summary>
        /// The stage that was last told about this object's advancing status; kept so the right
        /// stage can be told to drop it after the object moves.
        /// </summary>
        private Stage advancingStage;


        /**********************************************************
         **   CONSTRUCTOR
         **********************************************************/

        public DisplayObject() {
            // -1 for ID and Depth marks them as not yet assigned by the owning container. Setting
            // Visible to true goes through the setter because the field starts false, so caches
            // are invalidated immediately.
            ID = -1;
            Depth = -1;
            Visible = true;
            Alpha = 1;
            Name = "";

            AddedByPlaylist = true;
            // Both bound flags start set so the first read of LocalBounds or WorldBounds computes
            // them.
            boundChanged = true;
            worldBoundChanged = true;
            // The engine is notified before ImplementsAdvance is assigned on the next line, so
            // code run from that notification sees it as false.
            FlashEngine.Instance.OnObjectCreated(this);

            ImplementsAdvance = implementsAdvanceCache.GetOrAdd(GetType(), AddToImplementsAdvanceCache);
        }

        /// <summary>
        /// Releases the cached bitmap too, since it is owned only by this object.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            bitmapCache?.Dispose();
        }

        /// <summary>
        /// Refreshes the ancestors first through the recursive call, then recomputes this object
        /// only if it is dirty, has never recorded a parent version (-1), or the parent's VersionID
        /// has moved on. For example, if the parent is at version 5 and the stored copy says 4, the
        /// world matrix becomes Matrix times the parent's matrix and this cache's own VersionID
        /// rises, which in turn flags this object's children.
        /// </summary>
        protected internal MatrixCache GetAbsoluteMatrixCache() {
            var parentMatrixCache = Parent != null ? Parent.GetAbsoluteMatrixCache() : MatrixCache.Default();

            if (worldMatrixCache.IsDirty
                || parentWorldMatrixCache.VersionID == -1
                || parentMatrixCache.VersionID != parentWorldMatrixCache.VersionID) {
                parentWorldMatrixCache = parentMatrixCache;
                worldMatrixCache.Matrix = Matrix * parentMatrixCache.Matrix;
                worldMatrixInverseCache.Invalidate();
            }

            return worldMatrixCache;
        }

        public Matrix GetAbsoluteMatrix() {
            return GetAbsoluteMatrixCache().Matrix;
        }

        /// <summary>
        /// Multiplies in order from this object towards the root, the same order Display uses when
        /// it combines this.colorTransform with the incoming transform.
        /// </summary>
        public ColorTransform GetAbsoluteColorTransform() {
            ColorTransform matrix = ColorTransform.Identity;
            for (DisplayObject o = this; o != null; o = o.Parent)
                matrix *= o.ColorTransform;
            return matrix;
        }

        /// <summary>
        /// Returns local bounds untouched for the object itself; for any other target it maps the
        /// bounds to global space and then into the target's space through the inverse of the
        /// target's world matrix.
        /// </summary>
        public Rectangle GetBounds(DisplayObject targetCoordinateSpace) {
            Rectangle result = LocalBounds;
            if (targetCoordinateSpace == this) {
                return result;
            }

            Rectangle rect = GetAbsoluteMatrix() * result;
            return targetCoordinateSpace.GetAbsoluteMatrix().Inverse() * rect;
        }

        public Vector2 LocalToGlobal(Vector2 point) {
            return GetAbsoluteMatrix() * point;
        }

        public Vector3 LocalToGlobal(Vector3 pos) {
            return GetAbsoluteMatrix() * pos;
        }
        /// <summary>
        /// A ray that misses the plane gives (0, 0), which is also a valid point; callers that must
        /// tell a miss from a hit should use TryGetLocalPos.
        /// </summary>
        public Vector2 GlobalToLocal(Line3 ray) {
            // needs to update world Matrix for Adobe Prefab sample.
            // should be an edge case and normally not be a problem otherwise.
            GetAbsoluteMatrixCache();
            Vector2 localPos;
            if (TryGetLocalPos(ray, out localPos)) {
                return localPos;
            } else {
                return new Vector2(0, 0);
            }
        }

        public Vector2 GlobalToLocal(Vector2 point) {
            // Inverts the world matrix on every call rather than using the cached inverse kept for
            // picking.
            return GetAbsoluteMatrix().Inverse() * point;
        }

        public Vector3 GlobalToLocal(Vector3 pos) {
            return GetAbsoluteMatrix().Inverse() * pos;
        }

        public Rectangle LocalToGlobal(Rectangle rect) {
            return GetAbsoluteMatrix() * rect;
        }

        public Rectangle GlobalToLocal(Rectangle rect) {
            return GetAbsoluteMatrix().Inverse() * rect;
        }

        /// <summary>
        /// The stage is never a child of anything, and any object reports itself a child of its own
        /// Stage without walking. Otherwise the walk starts at the parent and stops before the
        /// stage: with A under B under the stage, A.IsChildOf(B) is true and B.IsChildOf(A) is
        /// false.
        /// </summary>
        public bool IsChildOf(DisplayObjectContainer container) {
            if (this == Stage) {
                return false;
            }
            if (container == Stage) {
                return true;
            }

            for (DisplayObjectContainer p = Parent; p != null && p != Stage; p = p.Parent) {
                if (p == container) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches only the exact runtime type or, for an interface, an implementer, so asking for
        /// a base class does not match its subclasses; the generic overload below does match them.
        /// The object itself and the stage are never returned.
        /// </summary>
        public DisplayObjectContainer GetParentOfType(Type type) {
            for (DisplayObjectContainer p = Parent; p != null && p != Stage; p = p.Parent) {
                Type pType = p.GetType();
                if (pType == type) {
                    return p;
                }
                else if (type.IsInterface && pType.ImplementsInterface(type)) {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses an is test, so the nearest ancestor of T or of any subclass of T is returned.
        /// </summary>
        public T GetParentOfType<T>() where T : DisplayObjectContainer {
            for (DisplayObjectContainer p = Parent; p != null && p != Stage; p = p.Parent) {
                if (p is T) {
                    return (p as T);
                }
            }
            return null;
        }

        /// <summary>
        /// Length of each comparer's ancestry buffers.
        /// </summary>
        private const int MaxDepth = 128;

        /// <summary>
        /// Orders objects by tree position. The two index buffers are fields reused by every
        /// Compare, so a single instance can serve only one sort at a time.
        /// </summary>
        public class DisplayObjectOrderComparer : IComparer<DisplayObject> {
            int indicesCount1;
            int[] indices1;

            int indicesCount2;
            int[] indices2;

            public DisplayObjectOrderComparer() {
                indices1 = new int[MaxDepth];
                indices2 = new int[MaxDepth];
            }

            /// <summary>
            /// Records the cachedIndex of each object from itself to its root, then compares the
            /// two paths from the root end downwards. The first level that differs decides the
            /// result. If one path runs out first, that object is an ancestor of the other and
            /// sorts before it. Example: paths [0,2,1] and [0,3] read from the root differ at the
            /// second level, 2 - 3 = -1, so x comes first.
            /// </summary>
            public int Compare(DisplayObject x, DisplayObject y) {
                if (x == y) {
                    return 0;
                }

                indicesCount1 = 0;
                for (DisplayObject i = x; i != null; i = i.Parent) {
                    indices1[indicesCount1] = i.cachedIndex;
                    indicesCount1++;
                }
                indicesCount2 = 0;
                for (DisplayObject i = y; i != null; i = i.Parent) {
                    indices2[indicesCount2] = i.cachedIndex;
                    indicesCount2++;
                }

                int p = indicesCount1 - 1;
                int q = indicesCount2 - 1;
                while (p >= 0 && q >= 0) {
                    int v = indices1[p] - indices2[q];
                    if (v != 0) {
                        return v;
                    }

                    p--;
                    q--;
                }

                // Also reached when both paths are equal in length and value, in which case x is
                // reported first.
                if (p == -1) {
                    return -1;
                }

                if (q == -1) {
                    return 1;
                }

                throw new AssertException("This case should be covered by trivial.");
            }
        }

        private enum PivotType { None, Normalized, Pixel };

        /// <summary>
        /// Converts the stored pivot into the requested unit using the local bounds. With bounds at
        /// X 10, Y 20, width 100 and height 50, normalized (0.5, 0.5) becomes pixel (60, 45), and
        /// pixel (60, 45) becomes normalized (0.5, 0.5). With no pivot, or a zero width or height,
        /// the result is zero.
        /// </summary>
        private Vector2 GetPivot(PivotType destType) {
            if (destType == pivotType) {
                return pivot;
            }

            Rectangle rect = LocalBounds;
            if (pivotType != PivotType.None && rect.Width > 0 && rect.Height > 0) {
                if (destType == PivotType.Normalized) {
                    return new Vector2((pivot.X - rect.X) / rect.Width,
                                       (pivot.Y - rect.Y) / rect.Height);
                }
                else if (destType == PivotType.Pixel) {
                    return new Vector2(rect.X + pivot.X * rect.Width,
                                       rect.Y + pivot.Y * rect.Height);
                }
            }
            return Vector2.Zero;
        }

        internal event EventHandler CacheInvalidated;
        /// <summary>
        /// Recurses to the root so every ancestor drops its cached bitmap and bounds, and
        /// CacheInvalidated is raised at each level. It does not mark matrices dirty; the setters
        /// do that themselves.
        /// </summary>
        internal void InvalidateCache() {
            bitmapContentChanged = true;
            boundChanged = true;
            worldBoundChanged = true;
            CacheInvalidated?.Invoke(this, EventArgs.Empty);
            if (Parent != null)
                Parent.InvalidateCache();
        }
        /// <summary>
        /// Reports false if any object from here to the root is off stage, fully transparent,
        /// hidden, or has zero width or height. Width and Height come from LocalBounds, so an
        /// ancestor with empty bounds also hides this object.
        /// </summary>
        internal bool GetAbsoluteVisible() {
            for (DisplayObject o = this; o != null; o = o.Parent) {
                if (o.Stage == null || o.Alpha == 0 || !o.Visible || o.Width == 0 || o.Height == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// EnterFrame handlers run only when this base implementation executes. The per-frame calls
        /// come through the stage only while Advancing is true.
        /// </summary>
        public virtual void Advance(ref TimeSpan dt) {
            internalEnterFrame?.Invoke(this, EventArgs.Empty);
        }

        private bool bitmapContentChanged = false;
        private bool boundChanged = false;
        private bool worldBoundChanged = false;

        /// <summary>
        /// Redraws only after InvalidateCache has flagged a change. The bitmap size is the local
        /// bounds truncated to whole pixels, and the bitmap is reallocated only when that size
        /// differs. CacheAsBitmap is switched off while drawing, because Display would otherwise
        /// queue this object as a bitmap again instead of drawing its content. The translation
        /// moves the bounds' top-left corner to pixel (0, 0): bounds at X -20, Y 5 are shifted by
        /// (20, -5).
        /// </summary>
        private void UpdateBitmapCache(IntPtr renderHandler) {
            if (bitmapContentChanged) {
                // Update cache
                Rectangle localBounds = LocalBounds;

                int cacheWidth = (int)localBounds.Width;
                int cacheHeight = (int)localBounds.Height;

                if (bitmapCache == null || bitmapCache.Width != cacheWidth || bitmapCache.Height != cacheHeight) {
                    if (bitmapCache != null) {
                        bitmapCache.Dispose();
                    }
                    bitmapCache = new BitmapData(cacheWidth, cacheHeight, true, BitmapDataWrapMode.Clamp);
                }
                CacheAsBitmap = false;
                bitmapCache.Clear();
                Matrix translationMatrix = Matrix.TranslationMatrix(new Vector3(-LocalBounds.X, -LocalBounds.Y, 0));
                bitmapCache.Draw(this, translationMatrix);
                bitmapCache.RenderList(renderHandler);
                // The bitmap has just been rendered here, so it is taken off the engine's dirty
                // list.
                FlashEngine.Instance.RemoveDirtyBitmapData(bitmapCache);
                CacheAsBitmap = true;
                bitmapContentChanged = false;
                // Drawing under the offset matrix can leave world caches built from that matrix,
                // so they are rebuilt from the parent's cache; this needs a non-null Parent.
                UpdateWorldMatrices();
            }
        }

        /// <summary>
        /// Skips objects with invalid bounds. The leading translation puts back the bounds offset
        /// that UpdateBitmapCache removed, and the color transform is reset to Identity for the
        /// bitmap draw. With a cached mask, the bitmap is drawn through the mask's bitmap as an
        /// alpha mask; an object that is itself a mask is not drawn directly.
        /// </summary>
        private void DisplayBitmapCache(IntPtr renderHandler, DisplayParams displayParams) {
            if (!LocalBounds.IsValid) {
                return;
            }
            UpdateBitmapCache(renderHandler);
            displayParams.matrix = Matrix.TranslationMatrix(new Vector3(LocalBounds.X, LocalBounds.Y, 0))
                                   * Matrix * displayParams.matrix;
            displayParams.colorTransform = ColorTransform.Identity;
            if (Mask != null && Mask.CacheAsBitmap) {
                bitmapCache.DisplayAlphaMask(renderHandler, displayParams, Mask.bitmapCache, Mask.GetAbsoluteMatrix());
            }
            else if (!isMask) {
                bitmapCache.Display(renderHandler, displayParams);
            }
        }

        /// <summary>
        /// First pass, run with no render handle: it works out world matrices and queues callbacks
        /// that DisplayRender runs later. A cached-as-bitmap object queues a single callback and
        /// stops there, so DoDisplay is not called for it in this pass.
        /// </summary>
        internal void Display(DisplayParams displayParams) {
            if (CacheAsBitmap) {
                displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
                return;
            }

            // The world matrix is rebuilt when this object is dirty, when an ancestor rebuilt its
            // own this pass (the incoming flag), or when the parent's world version no longer
            // matches the stored copy. The flag is passed on so children rebuild as well.
            bool matrixHasChanged =
                worldMatrixCache.IsDirty ||
                displayParams.matrixHasChanged ||
                (Parent != null && !(Parent.AbsoluteMatrixCache.VersionID == parentWorldMatrixCache.VersionID));

            if (matrixHasChanged) {
                parentWorldMatrixCache.Matrix = displayParams.matrix;
                worldMatrixCache.Matrix = Matrix * displayParams.matrix;
                worldMatrixInverseCache.Invalidate();
            }

            ColorTransform colorTransform = this.colorTransform * displayParams.colorTransform;
            DisplayParams newDisplayParams = new DisplayParams(
                worldMatrixCache.Matrix,
                colorTransform,
                displayParams.blendMode,
                matrixHasChanged,
                displayParams.displayCallbackList,
                DisplayMode.Normal
            );

            int numFilters = filters.Length;
            // Filters are applied by bracketing whatever DoDisplay queues between BeginFiltering
            // and EndFiltering callbacks; a type that handles its own filters skips this bracket.
            if (numFilters != 0 && !HandlesOwnFilters()) {
                Rectangle localBounds = LocalBounds;

                DisplayParams filterParams = new DisplayParams(
                    Matrix.Identity,
                    ColorTransform.Identity,
                    BlendMode.Normal,
                    false,
                    displayParams.displayCallbackList,
                    DisplayMode.BeginFiltering
                );
                displayParams.displayCallbackList.Add(new DisplayCallback(this, filterParams));

                DoDisplay(IntPtr.Zero, newDisplayParams);

                filterParams.displayMode = DisplayMode.EndFiltering;
                displayParams.displayCallbackList.Add(new DisplayCallback(this, filterParams));
            }
            else {
                DoDisplay(IntPtr.Zero, newDisplayParams);
            }
        }

        /// <summary>
        /// Second pass, with the real render handle. Command modes such as blend, mask and filter
        /// begin or end each issue one engine call and return; only Normal mode, or a cached
        /// bitmap, draws content.
        /// </summary>
        internal void DisplayRender(IntPtr renderHandler, DisplayParams displayParams) {
            if (displayParams.displayMode == DisplayMode.SetBlendMode) {
                FlashEngine.Instance.SetBlendMode(renderHandler, displayParams.blendMode.ToInt());
                return;
            }

            if (displayParams.displayMode == DisplayMode.DisableMask) {
                FlashEngine.Instance.DisableMask(renderHandler);
                return;
            }

            if (displayParams.displayMode == DisplayMode.BeginSubmitMask) {
                FlashEngine.Instance.BeginSubmitMask(renderHandler);
                return;
            }

            if (displayParams.displayMode == DisplayMode.EndSubmitMask) {
                FlashEngine.Instance.EndSubmitMask(renderHandler);
                return;
            }

            if (displayParams.displayMode == DisplayMode.BeginFiltering) {
                int numFilters = filters.Length;

                // The same check as in Display, so begin and end commands stay paired with what
                // was queued.
                if (numFilters != 0 && !HandlesOwnFilters()) {
                    foreach (Filter filter in filters) {
                        byte[] paramsByteArray = filter.ToByteArray();
                        BlurFilter blurFilter = filter as BlurFilter;
                        byte[] blurParamsByteArray = (blurFilter == null) ? null : blurFilter.BlurParamsToByteArray();

                        // fixed pins each byte array so the native pointers stay valid during
                        // AddFilter. For a filter that is not a blur, the blur array is null, and
                        // fixed then yields a null pointer.
                        unsafe {
                            fixed (byte* pFilterParams = paramsByteArray) {
                                fixed (byte* pBlurParams = blurParamsByteArray) {
                                    IntPtr filterParams = (IntPtr)pFilterParams;
                                    IntPtr blurParams = (IntPtr)pBlurParams;

                                    FlashEngine.Instance.AddFilter(
                                        renderHandler,
                                        filterParams,
                                        blurParams,
                                        (int)filter.ID);
                                }
                            }
                        }
                    }

                    // The filter region is the object's bounds in global space; EndFiltering
                    // computes the same rectangle again.
                    var bounds = AbsoluteBounds;
                    FlashEngine.Instance.BeginFilter(
                        renderHandler,
                        bounds.X,
                        bounds.Y,
                        bounds.Right,
                        bounds.Bottom);
                }
                return;
            }

            if (displayParams.displayMode == DisplayMode.EndFiltering) {
                {
                    var bounds = AbsoluteBounds;
                    FlashEngine.Instance.EndFilter(
                        renderHandler,
                        bounds.X,
                        bounds.Y,
                        bounds.Right,
                        bounds.Bottom);
                }
                return;
            }

            if (displayParams.displayMode == DisplayMode.DoHitShape) {
                DoHitShape(renderHandler, displayParams);
                return;
            }

            if (CacheAsBitmap) {
                DisplayBitmapCache(renderHandler, displayParams);
            }
            else if (displayParams.displayMode == DisplayMode.Normal) {
                DisplayParams newDisplayParams = new DisplayParams(
                    displayParams.matrix,
                    displayParams.colorTransform,
                    displayParams.blendMode,
                    displayParams.matrixHasChanged,
                    displayParams.displayCallbackList,
                    displayParams.displayMode
                );

                DoDisplay(renderHandler, newDisplayParams);
            }
        }

        /// <summary>
        /// Hooks for derived types: the defaults render nothing and do no hit-shape work.
        /// </summary>
        internal virtual bool PreRender() { return true; }
        internal virtual void DoHitShape(IntPtr renderHandler, DisplayParams displayParams) { }
        internal virtual void DoDisplay(IntPtr renderHandler, DisplayParams displayParams) { }

        /// <summary>
        /// Reads worldMatrixCache without refreshing it, which is why GlobalToLocal refreshes
        /// first. It builds the object's plane from the world position of its origin and its
        /// transformed Z axis, intersects the ray with that plane, and maps the hit back into local
        /// space through the cached inverse. A NaN intersection, such as a ray parallel to the
        /// plane, or a NaN local position returns false. The local Z is dropped.
        /// </summary>
        internal bool TryGetLocalPos(Line3 ray, out Vector2 localPos) {

            localPos = new Vector2();

            Matrix matrix = worldMatrixCache.Matrix;

            Vector3 point = matrix * new Vector3(0, 0, 0);
            Vector3 normal = matrix.TransformNoTranslate(new Vector3(0, 0, 1));

            normal.Normalize();

            Plane plane = Plane.FromPointNormal(point, normal);

            var hitPoint = plane.IntersectWithLine(ray);

            if (hitPoint.IsNaN) {
                return false;
            }

            var pos = AbsoluteMatrixInverseCache * hitPoint;

            if (pos.IsNaN) {
                return false;
            }

            localPos.X = pos.X;
            localPos.Y = pos.Y;

            return true;
        }

        /// <summary>
        /// Returns whatever was last computed, possibly stale.
        /// </summary>
        protected internal MatrixCache AbsoluteMatrixCache {
            get {
                // World matrix valid state is updated in GetAbsoluteMatrix / GetAbsoluteMatrixCache
                return worldMatrixCache;
            }
        }

        // cached for efficient use in picking functions
        private Matrix AbsoluteMatrixInverseCache {
            // The inverse is recomputed only after the world matrix changed, since each recompute
            // invalidates it.
            get {
                if (worldMatrixInverseCache.IsDirty) {
                    worldMatrixInverseCache.Matrix = worldMatrixCache.Matrix.Inverse();
                }

                return worldMatrixInverseCache.Matrix;
            }
        }

        /// <summary>
        /// Defaults for picking: a plain display object returns no hit and does not take touch
        /// events.
        /// </summary>
        internal virtual DisplayObject GetTopMost(Vector2 localPos) {
            return null;
        }

        internal virtual bool CanHandleTouchEvents() {
            return false;
        }

        private Rectangle boundCache;

        [Browsable(false)]
        [Category("Size")]
        public Rectangle LocalBounds {
            // Calls UpdateLocalBounds only after an invalidation, and flags the world bounds only
            // when the new rectangle actually differs from the cached one.
            get {
                if (boundChanged) {
                    Rectangle newBound = UpdateLocalBounds();
                    if (newBound != boundCache) {
                        worldBoundChanged = true;
                        boundCache = newBound;
                    }
                    boundChanged = false;
                }
                return boundCache;
            }
        }

        private Rectangle worldBoundCache;
        public Rectangle WorldBounds {
            // Maps the local bounds through the local Matrix only, so the rectangle is in the
            // parent's coordinate space; AbsoluteBounds gives global space. Invalid bounds are
            // passed through unchanged.
            get {
                if (worldBoundChanged) {
                    if (LocalBounds.IsValid) {
                        worldBoundCache = Matrix * LocalBounds;
                    }
                    else {
                        worldBoundCache = LocalBounds;
                    }
                    worldBoundChanged = false;
                }
                return worldBoundCache;
            }
        }

        /// <summary>
        /// Requires a parent, since it reads Parent's cache directly; it copies that cache and
        /// rebuilds this world matrix and its inverse flag from it.
        /// </summary>
        internal virtual void UpdateWorldMatrices() {
            parentWorldMatrixCache = Parent.AbsoluteMatrixCache;
            worldMatrixCache.Matrix = Matrix * parentWorldMatrixCache.Matrix;
            worldMatrixInverseCache.Invalidate();
        }

        public Rectangle AbsoluteBounds {
            get {
                return LocalToGlobal(LocalBounds);
            }
        }

        /// <summary>
        /// Derived types return their content's rectangle; the default is empty, so a plain object
        /// has zero width and height.
        /// </summary>
        public virtual Rectangle UpdateLocalBounds() {
            return new Rectangle();
        }

        /// <summary>
        /// Collects this object and every ancestor that listens for the capture function, then
        /// calls them from the root down, stopping once the event is consumed. The target phase
        /// then dispatches the bubble function here, and the DispatchEvent override carries it up
        /// the parent chain. An event with Bubbles false gets neither the capture calls nor the
        /// target dispatch.
        /// </summary>
        internal void DispatchCaptureEvent(FunctionDelegate captureFunc, FunctionDelegate bubbleFunc, object sender, Event e) {
            e.Phase = EventPhase.Capturing;
            e.Target = this;

            List<DisplayObject> candidates = new List<DisplayObject>();
            for (DisplayObject d = this; d != null; d = d.Parent) {
                if (d.HasListener(captureFunc)) {
                    candidates.Add(d);
                }
            }

            for (int i = candidates.Count - 1; i >= 0; i--) {
                if (e.Bubbles && !e.Consumed) {
                    candidates[i].DispatchEvent(captureFunc, sender, e);
                }
            }

            if (e.Bubbles) {
                e.Phase = EventPhase.Target;
                DispatchEvent(bubbleFunc, sender, e);
            }
        }

        internal override void DispatchEvent(FunctionDelegate func, object sender, Event e) {
            base.DispatchEvent(func, sender, e);

            // Each level forwards to its parent, so one call bubbles to the root unless the phase
            // is Capturing (each capture candidate is called on its own) or the event does not bubble.
            if (e.Phase != EventPhase.Capturing && e.Bubbles && Parent != null) {
                e.Phase = EventPhase.Bubbling;
                Parent.DispatchEvent(func, sender, e);
            }
        }

        /// <summary>
        /// On add, the stage is stored before AddedToStage fires, so handlers can already read it.
        /// On removal, the event and the hierarchy notice happen while the old stage is still set,
        /// and only then is it cleared. Either way, advancing is re-evaluated afterwards for the
        /// new stage.
        /// </summary>
        internal virtual void SetStage(Stage value) {
            if (value != null) {
                worldMatrixCache.Invalidate();
                stage = value;
                AddedToStage?.Invoke(this, new EventArgs());

                stage.OnHierarchyChanged(this, true);

            } else {
                RemovedFromStage?.Invoke(this, new EventArgs());

                stage.OnHierarchyChanged(this, false);

                stage = null;
            }
            UpdateAdvancing();
        }

        /// <summary>
        /// An object advances only if its type overrides Advance, it is on a stage, and something
        /// has asked for advancing. An EnterFrame subscription alone is not enough on a type
        /// without an override.
        /// </summary>
        private void UpdateAdvancing() {
            var oldAdvance = Advancing;
            Advancing = ImplementsAdvance && Stage != null && NeedsAdvance;
            if (Advancing != oldAdvance) {
                OnAdvancingChanged();
            }
        }

        /// <summary>
        /// When the stage has changed, the previous stage is first told to drop this object, then
        /// the current stage, if any, gets the new status. For example, on leaving the stage,
        /// Advancing becomes false and the stage becomes null: the old stage is told false,
        /// advancingStage becomes null, and the second call does nothing.
        /// </summary>
        private void OnAdvancingChanged() {
            if (Stage != advancingStage) {
                advancingStage?.OnDisplayObjectAdvancingStatusChanged(this, false);
                advancingStage = Stage;
            }
            advancingStage?.OnDisplayObjectAdvancingStatusChanged(this, Advancing);
        }

        /// <summary>
        /// The old mask is cleared before the new one is flagged, so setting the same mask again
        /// leaves it flagged.
        /// </summary>
        internal void SetMask(DisplayObject newMask) {
            if (mask != null) {
                mask.isMask = false;
            }
            if (newMask != null) {
                newMask.isMask = true;
            }
            mask = newMask;
            InvalidateCache();
        }

        internal bool IsMask { get { return isMask; } }
        internal bool AddedByPlaylist { get; set; }

        private bool matrixIsDirty = false;
        private bool isMask = false;

        internal virtual bool HandlesOwnFilters() {
            return false;
        }
        /// <summary>
        /// Empty hook for derived types.
        /// </summary>
        public virtual void InnerPropertyChanged(object innerObject) {

        }

        /// <summary>
        /// The default template is the shared per-type template from GetDefaultTemplate.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(false)]
        Ixtarex.Templates.TObject ITemplatable.DefaultTemplate { get => GetDefaultTemplate(); }

        [Browsable(false)]
        public Ixtarex.Templates.TObject Template { get => ((ITemplatable)this).Template; }
        [Browsable(false)]
        [TemplateIgnore(true)]
        Ixtarex.Templates.TObject ITemplatable.Template { get; set; }
        [Browsable(false)]
        [TemplateIgnore(true)]
        Ixtarex.Templates.ITemplateConverter ITemplatable.TemplateConverter { get; set; }
        [Browsable(false)]
        [TemplateIgnore(true)]
        string ITemplatable.TemplateLayer { get; set; }

        /// <summary>
        /// Starts with CanSave set, so objects are saved unless a type turns it off.
        /// </summary>
        private FlagsType flags = FlagsType.CanSave;
        /// <summary>
        /// Clearing uses the byte complement of the flag as a mask: with flags 2, clearing CanSave
        /// (2) computes 2 &amp; 253 = 0.
        /// </summary>
        public void SetFlag(FlagsType flag, bool value) {
            if (value) {
                flags |= flag;
            } else {
                flags &= (FlagsType)((byte)(~flag));
            }
        }

        public bool GetFlag(FlagsType flag) {
            return (flags & flag) != 0;
        }


        // If certain types (eg, DropDownWindow) consist entirely of a tree structure internally,
        // you probably want to disable their external saving to save time.
        [TemplateIgnore(true)]
        [Browsable(false)]
        public bool CanSave {
            get { return GetFlag(FlagsType.CanSave); }
            set { SetFlag(FlagsType.CanSave, value); }
        }

        /// <summary>
        /// Allocated on the first override and dropped back to null when the last one is removed,
        /// so objects without overrides keep no set.
        /// </summary>
        private HashSet<TName> overrides = null;
        public void SetTemplateOverride(TName name, bool value = true) {
            if (value) {
                if (overrides == null) {
                    overrides = new HashSet<TName>();
                }
                overrides.Add(name);
            } else if (overrides != null) {
                overrides.Remove(name);
                if (overrides.Count == 0) {
                    overrides = null;
                }
            }
        }

        public bool GetTemplateOverride(TName name) {
            // The null case covers objects that never had, or no longer have, any override.
            if (overrides == null || overrides.Count == 0) {
                return false;
            }
            return overrides.Contains(name);
        }

        public IEnumerable<TName> GetTemplateOverrides() {
            // Never returns null, so callers can enumerate the result directly.
            return overrides ?? Enumerable.Empty<TName>();
        }

        /// <summary>
        /// Only containers have template children, and among them only named children with CanSave
        /// set; a non-container yields nothing.
        /// </summary>
        IEnumerable<string> ITemplatable.GetTemplateChildren() {
            if (this is DisplayObjectContainer) {
                var thisAsContainer = this as DisplayObjectContainer;
                foreach (var child in thisAsContainer.Children) {
                    if (child.Name.Length > 0 && child.CanSave) {
                        yield return child.Name;
                    }
                }
                yield break;
            }
        }
        ITemplatable ITemplatable.GetTemplateChild(string name) {
            if (this is DisplayObjectContainer) {
                var thisAsContainer = this as DisplayObjectContainer;
                return thisAsContainer.GetChildByName(name);
            }
            return null;
        }
        ITemplatable ITemplatable.GetTemplateParent() {
            return Parent;
        }
        /// <summary>
        /// Does nothing unless this is a container and child is a display object. The replacement
        /// is added through AddChild, not put back at the old index. The field is updated only when
        /// its type is a strict subclass of DisplayObject, so a field declared exactly as
        /// DisplayObject is left unchanged.
        /// </summary>
        void ITemplatable.SetTemplateChild(string name, ITemplatable child) {
            var thisChild = child as DisplayObject;
            if (this is DisplayObjectContainer && thisChild != null) {
                var container = this as DisplayObjectContainer;
                // If there is an existing child by the given name, we remove it.
                int oldIndex = container.GetChildIndex(container.GetChildByName(name));
                if (oldIndex >= 0) {
                    container.RemoveChildAt(oldIndex);
                }
                // Then, we add the new child.
                container.AddChild(thisChild);
                // Finally, update the field point for projects that use Templates & UI Assets together.
                // This could theoretically fail if the passed in child's type does not perfectly match the field's type.
                var thisContainerFieldInfo = container.GetType().GetField(name,
                    BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                if (thisContainerFieldInfo != null && thisContainerFieldInfo.FieldType.IsSubclassOf(typeof(DisplayObject))) {
                    thisContainerFieldInfo.SetValue(container, thisChild);
                }
            }
        }
        /// <summary>
        /// Deliberately empty for display objects.
        /// </summary>
        void ITemplatable.SetUntemplated(bool enable) { }

        /// <summary>
        /// Cached per runtime type, so the first instance that asks creates the template from
        /// itself and later instances of that type share it.
        /// </summary>
        internal TObject GetDefaultTemplate() {
            TObject template;
            Type type = GetType();
            if (!defaultTemplates.TryGetValue(type, out template)) {
                // Default template should not be applied after creation.
                template = TemplateActivator.CreateTemplate(this) as TObject;
                defaultTemplates.Add(type, template);
            }
            return template;
        }

        private static Dictionary<Type, TObject> defaultTemplates = new Dictionary<Type, TObject>();

        /// <summary>
        /// Static field initializers run before this body, so mapping exists even though it is
        /// declared later. Every type in the component assemblies that is assignable to
        /// DisplayObject is registered under its short name. When names repeat, the first type
        /// found wins.
        /// </summary>
        static DisplayObject() {
            foreach (var assembly in ComponentAssemblies.Assemblies) {
                foreach (var type in assembly.GetTypes()) {
                    if (typeof(DisplayObject).IsAssignableFrom(type) && !mapping.ContainsKey(type.Name)) {
                        mapping.Add(type.Name, type);
                    }
                }
            }
        }

        /// <summary>
        /// Maps short type names to types; CreateFromFile hands it to the template type resolver.
        /// </summary>
        private static Dictionary<string, Type> mapping = new Dictionary<string, Type>();

        /**********************************************************
         **   FAST ACCESS
         **********************************************************/

        // DisplayObject has no fast tokens of its own: its token lookup finds none, so its members
        // are reached through reflection, and a token addressed to its level is an error.
        void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);
        object IFastAccess.GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);

        protected void SetFastValueAtLevel(int token, int level, object value) {
            throw new FastAccessException(token);
        }

        protected object GetFastValueAtLevel(int token, int level) {
            throw new FastAccessException(token);
        }

        /// <summary>
        /// Puts the level into the top byte and leaves the low 24 bits zero, since this level has
        /// no tokens of its own: level 2 gives 2 &lt;&lt; 24 = 33554432. The key is not used here.
        /// </summary>
        protected static int GetFastTokenAtLevel(FastTokenKey fastTokenKey, int level) {
            return level << 24;
        }

        /**********************************************************
         **   CREATION
         **********************************************************/

        public static DisplayObjectContainer CreateFromFile(string filename) {
            // The reader is disposed once the default template has been read; the rest works on
            // the template object in memory.
            TObject template = null;
            using (TemplateReader reader = TemplateReader.FromFile(filename)) {
                template = reader.ReadDefaultTemplate();
            }

            // Create the context for the template we'll apply:
            TemplateContext context = new TemplateContext(defaultBase: true);
            // The converter and the name-to-type resolver let names in the file be turned into the
            // registered DisplayObject types.
            context.AddConverter(new UITemplateConverter());
            context.AddTypeResolver(new DictionaryTemplateTypeResolver(mapping));

            DisplayObjectContainer container = template.ToObject<DisplayObjectContainer>(context);
            ((ITemplatable)container).UnbindTemplate();
            return container;
        }

        public static T Create<T>(params object[] arguments) where T : DisplayObjectContainer {
            // With a UIAsset attribute the object is loaded from the named file and arguments are
            // ignored. The direct cast throws InvalidCastException if the file's root is not a T.
            // Without the attribute, the activator receives the arguments, and the as cast yields
            // null for a mismatched type.
            var attribute = typeof(T).GetCustomAttribute(typeof(UIAssetAttribute)) as UIAssetAttribute;
            if (attribute != null) {
                return (T)DisplayObject.CreateFromFile(attribute.Filename);
            }
            else {
                return Util.SuperActivator.CreateInstance(typeof(T), arguments) as T;
            }
        }

        public static DisplayObjectContainer Create(Type type, params object[] arguments) {
            // Same choice as the generic overload, except that the activator path uses as, so a
            // type that is not a container yields null instead of throwing.
            var attribute = type.GetCustomAttribute(typeof(UIAssetAttribute)) as UIAssetAttribute;
            if (attribute != null) {
                return DisplayObject.CreateFromFile(attribute.Filename);
            }
            else {
                return Util.SuperActivator.CreateInstance(type, arguments) as DisplayObjectContainer;
            }
        }
    }
}

/*
 * Wraps a native scene-node user-data object from the nativeengine library, holding its pointer in
 * self and calling one P/Invoke import per operation. Every public method and property reads the
 * pointer through INativeReference.Self, which throws ObjectDisposedException once self is zero.
 * ConstructNative creates an owned object that Dispose destroys. FromHandle wraps an existing
 * pointer that is never destroyed and is excluded from finalization. The native object keeps an
 * ordered integer layer list. RenderLayers turns it into comma-separated World.RenderLayer names
 * with offsets, and parses such text back through MathExpression.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Debug = System.Diagnostics.Debug;

namespace Ixtarex.Engine {
    public class SceneNodeUserData : IDisposable, INativeReference {
        [Ixtarex.Templates.TemplateIgnore(true)]
        private System.IntPtr self;
        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self { 
            get { 
                if (self == System.IntPtr.Zero) {
                    throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self; 
            } 
        }
        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern void SceneNodeUserData_Destruct(System.IntPtr self);

        protected event System.Action Disposing;

        /// <summary>
        /// With autoDestroy false the wrapper only borrows the pointer: CloseHandle will not
        /// destruct it, and the finalizer is suppressed so no leak warning is printed for it.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
            self = _self;
            this.autoDestroy = autoDestroy;

            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // Only owned, non-zero handles are destructed. A borrowed handle keeps its value after
            // Dispose, so calls through it still reach the native object.
            if (self != IntPtr.Zero && autoDestroy)
            {
                SceneNodeUserData_Destruct(self);
                // Zeroing the pointer makes later method calls throw ObjectDisposedException and
                // keeps a second CloseHandle from destructing twice.
                self = IntPtr.Zero;
            }
        }

        private bool disposed = false;

        /// <summary>
        /// Disposing handlers run before the native object is released, so they can still use it.
        /// The finalizer is then suppressed so the warning never prints.
        /// </summary>
        void IDisposable.Dispose() {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose() {
            (this as IDisposable).Dispose();
        }

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops. Handlers are raised only when
        /// disposing is true, while CloseHandle runs either way.
        /// </summary>
        protected virtual void Dispose2(bool disposing) {
            if (!this.disposed) {
                if (disposing) {
                    // Copying the event to a local keeps the null check and the invocation on the
                    // same delegate.
                    var h = this.Disposing;
                    if (h != null)
                        h();
                }

                CloseHandle();

                this.disposed = true;
            }
        }

        /// <summary>
        /// The finalizer only prints a warning. It does not call Dispose2, so an owned native
        /// object is not released here.
        /// </summary>
        ~SceneNodeUserData()
        {
            Console.WriteLine("WARNING: Object of type SceneNodeUserData was not disposed");
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr SceneNodeUserData_Construct(System.IntPtr sceneNode);

        /// <summary>
        /// Creates a native object bound to the given scene node pointer and takes ownership of it,
        /// since InitSelf defaults autoDestroy to true.
        /// </summary>
        protected virtual void ConstructNative(IntPtr sceneNode) {
            InitSelf(SceneNodeUserData_Construct(sceneNode));
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr SceneNodeUserData_Get(System.IntPtr self);

        public IntPtr Get() {
            return SceneNodeUserData_Get(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern Int32 SceneNodeUserData_GetLayerCount(System.IntPtr self);

        public Int32 GetLayerCount() {
            return SceneNodeUserData_GetLayerCount(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern Int32 SceneNodeUserData_GetLayer(System.IntPtr self, Int32 layerIndex);

        public Int32 GetLayer(Int32 layerIndex) {
            return SceneNodeUserData_GetLayer(((INativeReference)this).Self, layerIndex);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SceneNodeUserData_HasLayer(System.IntPtr self, Int32 layer);

        public bool HasLayer(Int32 layer) {
            return SceneNodeUserData_HasLayer(((INativeReference)this).Self, layer);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SceneNodeUserData_AddLayer(System.IntPtr self, Int32 layer);

        public bool AddLayer(Int32 layer) {
            return SceneNodeUserData_AddLayer(((INativeReference)this).Self, layer);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern void SceneNodeUserData_RemoveLayer(System.IntPtr self, Int32 layer);

        public void RemoveLayer(Int32 layer) {
            SceneNodeUserData_RemoveLayer(((INativeReference)this).Self, layer);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SceneNodeUserData_SetLayer(System.IntPtr self, Int32 layerIndex, Int32 layer);

        public bool SetLayer(Int32 layerIndex, Int32 layer) {
            return SceneNodeUserData_SetLayer(((INativeReference)this).Self, layerIndex, layer);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern void SceneNodeUserData_ClearLayers(System.IntPtr self);

        public void ClearLayers() {
            SceneNodeUserData_ClearLayers(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern void SceneNodeUserData_CopyLayers(System.IntPtr self, System.IntPtr handle);

        public void CopyLayers(IntPtr handle) {
            SceneNodeUserData_CopyLayers(((INativeReference)this).Self, handle);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern void SceneNodeUserData_SetCullMode(System.IntPtr self, SceneNodeCullMode value);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern SceneNodeCullMode SceneNodeUserData_GetCullMode(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern void SceneNodeUserData_SetUsageType(System.IntPtr self, SceneNodeUsageType value);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern SceneNodeUsageType SceneNodeUserData_GetUsageType(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SceneNodeUserData_HasPvs(System.IntPtr self);

        public bool HasPvs() {
            return SceneNodeUserData_HasPvs(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern void SceneNodeUserData_SetDeferred(System.IntPtr self, Int32 part, [MarshalAs(UnmanagedType.U1)] bool value);

        public void SetDeferred(Int32 part, [MarshalAs(UnmanagedType.U1)] bool value) {
            SceneNodeUserData_SetDeferred(((INativeReference)this).Self, part, value);
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SceneNodeUserData_GetDeferred(System.IntPtr self, Int32 part);

        public bool GetDeferred(Int32 part) {
            return SceneNodeUserData_GetDeferred(((INativeReference)this).Self, part);
        }

        public SceneNodeCullMode CullMode {
            get {
                SceneNodeCullMode returnValue = (SceneNodeCullMode)SceneNodeUserData_GetCullMode(((INativeReference)this).Self);
                return returnValue;
            }
            set {
                SceneNodeUserData_SetCullMode(((INativeReference)this).Self, value);
            }
        }
        public SceneNodeUsageType UsageType {
            get {
                SceneNodeUsageType returnValue = (SceneNodeUsageType)SceneNodeUserData_GetUsageType(((INativeReference)this).Self);
                return returnValue;
            }
            set {
                SceneNodeUserData_SetUsageType(((INativeReference)this).Self, value);
            }
        }

        private bool autoDestroy = true;

        private SceneNodeUserData(IntPtr self) {
            InitSelf(self, false);
        }

        /// <summary>
        /// Each call returns a new non-owning wrapper, so disposing it leaves the native object
        /// alive.
        /// </summary>
        public static SceneNodeUserData FromHandle(IntPtr handle) {
            return new SceneNodeUserData(handle);
        }

        public void SetPrimaryRenderLayer(World.RenderLayer renderLayer) {
            SetPrimaryRenderLayer((int)renderLayer);
        }

        /// <summary>
        /// Index 0 counts as the primary layer. An empty list gets the value appended, otherwise
        /// slot 0 is overwritten and the rest kept: layers [5, 7] with 3 become [3, 7]. The bool
        /// results of AddLayer and SetLayer are ignored.
        /// </summary>
        public void SetPrimaryRenderLayer(Int32 renderLayer) {
            if (GetLayerCount() == 0) {
                AddLayer(renderLayer);
                return;
            }
            SetLayer(0, renderLayer);
        }

        /// <summary>
        /// Named-constant callback for MathExpression. The name is matched against
        /// World.RenderLayer ignoring case and yields the member's integer value. An unmatched name
        /// yields 0 and false.
        /// </summary>
        public static bool GetRenderLayerValue(string alias, out float value)
        {
            if (Enum.TryParse(alias, true, out World.RenderLayer renderLayer)) {
                value = (int)renderLayer;
                return true;
            } else {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// Picks the greatest enum member whose value is at or below renderLayer, starting from
        /// PostProcessSetup. If no member above PostProcessSetup qualifies, the result stays
        /// PostProcessSetup, even when renderLayer is below it.
        /// </summary>
        private static World.RenderLayer GetRenderLayerAlias(Int32 renderLayer)
        {
            World.RenderLayer alias = World.RenderLayer.PostProcessSetup;
            foreach (var layer in Enum.GetValues(typeof(World.RenderLayer)))
            {
                // Both tests compare numeric values, so enumeration order does not matter. A value
                // three above member M, with no member between, gives M.
                if (renderLayer >= (int)layer && alias < (World.RenderLayer)layer)
                {
                    alias = (World.RenderLayer)layer;
                }
            }
            return alias;
        }

        public string RenderLayers {
            get {
                var s = string.Empty;
                for (int i = 0, c = GetLayerCount(); i < c; i++) {
                    var layer = GetLayer(i);
                    var alias = GetRenderLayerAlias(layer);
                    // delta is negative only when the result stayed at PostProcessSetup for a
                    // value below it.
                    var delta = layer - (int)alias;

                    // Each entry is written as "Name", "Name + n" or "Name - n". These are forms
                    // the setter can evaluate back to the same integer.
                    s += alias.ToString() + (delta == 0 ? "" : (delta > 0 ? " + " + $"{System.Math.Abs(delta)}" : " - " + $"{System.Math.Abs(delta)}"));
                    s += ", ";
                }
                // Strips the trailing ", " left by the loop; an empty layer list gives an empty
                // string.
                return s.TrimEnd(new char[]{',', ' '});
            }
            set {
                // Clearing first makes assignment replace the whole list; assigning null just
                // leaves it empty.
                ClearLayers();
                var strs = value?.Split(new char[]{','});
                if (strs != null) {
                    foreach (var str in strs) {
                        // Each comma-separated part is evaluated as an expression, with names
                        // resolved by GetRenderLayerValue. Parts that fail to parse are skipped
                        // silently. Rounding goes away from zero, so 2.5 adds 3 and -2.5 adds -3.
                        if (MathExpression.ParseAndEvaluate(str, new MathExpression.GetNamedConstantValueDelegate(GetRenderLayerValue), out float v)) {
                            AddLayer((int)System.Math.Round(v, 0, MidpointRounding.AwayFromZero));
                        }
                    }
                }
            }
        }
    }
}

/*
 * Groups the mesh components of game objects tagged with this batcher's label into sets keyed by
 * sorted render layers and split by whether they cast shadows, then has a native batcher bake each
 * set. Add and Remove edit those sets and set Dirty, and Remove also queues meshes whose native
 * bindings must be reset. On a dirty frame, OnBeforeRender copies the sets and the removal queue
 * into arrays, and OnRender consumes those arrays, resets the removed bindings and bakes each
 * group. The native object is created in the constructor and destroyed through Dispose, and every
 * native call goes through Self, which throws once the handle is zero.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.ComponentModel;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A component that embeds a CPU-friendly batcher.
    /// </summary>
    [Component("Graphics/Batching/Run-Time Batcher", false)]
    [HelpURL("https://wiki.example/display/PHANTOM/Run+Time+Batching")]
    [KeepInHeadlessMode(false)]
    [RequiredSystem(typeof(BatchSystemComponent))]
    public class RunTimeBatcherComponent : Component, IDisposable, INativeReference
    {
        /// <summary>
        /// Chooses the buffer count passed to the native bake: Fixed gives 1 and Animable gives 2.
        /// </summary>
        public enum BatchContent
        {
            Fixed, Animable
        }

        /// <summary>
        /// If all mesh in this batch are not animated or transformed, choose <see cref="BatchContent.Fixed"/>.
        /// In case of doubt, choose <see cref="BatchContent.Animable"/>.
        /// </summary>
        [Description("If all game objects in this batch are not animated or transformed, choose Fixed. In case of doubt, choose Animatable.")]
        public BatchContent Content { get; set; } = BatchContent.Animable;

        /// <summary>
        /// A label that define this batch belongs to all mesh (and their children hierarchy).
        /// </summary>
        [Choice("Labels", Editable = true)]
        [Description("Batch all Game Object that match this Label.")]
        public string Label { get => label; set { label = value; World.EnumerateActiveComponents<BatchSystemComponent>(ComponentGroupOptions.None).FirstOrDefault()?.AddLabel(value); } }

        /// <summary>
        /// Offers the choices for the Label property: each label maps to itself. It uses the labels
        /// of the first active BatchSystemComponent, or scans the world when none is active.
        /// </summary>
        [TemplateIgnore(true)]
        Dictionary<string, string> Labels
        {
            get
            {
                var batchSystem = World.EnumerateActiveComponents<BatchSystemComponent>(ComponentGroupOptions.None).FirstOrDefault();
                if (batchSystem == null)
                    return BatchSystemComponent.ScanLabels(World);
                else
                {
                    var result = new Dictionary<string, string>();
                    foreach (var label in batchSystem.Labels)
                        result.Add(label, label);
                    return result;
                }
            }
        }

        /// <summary>
        /// Show how the mesh are batched.
        /// </summary>
        [Description("Show batches by tinting all batches with a different color. NOTE: Due to the current implementation, multiple batches may share the same color.")]
        [Category("Debugging")]
        public bool ShowBatch { get => TintBatch_private; set => TintBatch_private = value; }

        /// <summary>
        /// The number of batch that doesn't cast shadow.
        /// </summary>
        [Description("The number of batch that doesn't cast shadow.")]
        [Category("Debugging")]
        [Browsable(false)]
        public int StandardBatchCount { get => GetStandardBatchCount_private(); }

        /// <summary>
        /// The number of batch that are shadow caster.
        /// </summary>
        [Description("The number of batch that are shadow caster.")]
        [Category("Debugging")]
        [Browsable(false)]
        public int ShadowBatchCount { get => GetShadowBatchCount_private(); }

        /// <summary>
        /// The number of batch in this batcher.
        /// </summary>
        [Description("The number of batch in this batcher.")]
        [Category("Debugging")]
        [Browsable(true)]
        public int BatchCount => StandardBatchCount + ShadowBatchCount;

        /// <summary>
        /// The video memory used for batches that doesn't cast shadow.
        /// </summary>
        [Description("The video memory used for batches that doesn't cast shadow.")]
        [Category("Debugging")]
        [Browsable(false)]
        public string StandardVRAMUsage { get => ValueToString(GetStandardVRAMUsage_private()); }

        /// <summary>
        /// The video memory used for batches that are shadow casters.
        /// </summary>
        [Description("The video memory used for batches that are shadow casters.")]
        [Category("Debugging")]
        [Browsable(false)]
        public string ShadowVRAMUsage { get => ValueToString(GetShadowVRAMUsage_private()); }

        /// <summary>
        /// The video memory used by this batcher.
        /// </summary>
        [Description("The video memory used by this batcher.")]
        [Category("Debugging")]
        [Browsable(true)]
        public string VRAMUsage { get => ValueToString(GetStandardVRAMUsage_private() + GetShadowVRAMUsage_private()); }

        /// <summary>
        /// Force the batcher to bake batches.
        /// </summary>
        [Description("Force the batcher to bake batches.")]
        [Category("Debugging")]
        [Browsable(true)]
        [Verb(ShowInContext = true)]
        public void ForceBake() { Dirty = true; AskTint = TintBatch_private; }

        /// <summary>
        /// Keyed by a render-layer array and compared with RenderLayersComparer rather than by
        /// array reference. Item1 holds shadow-casting meshes and Item2 holds non-casting meshes.
        /// </summary>
        Dictionary<int [], Tuple <HashSet<MeshComponent>, HashSet<MeshComponent>>> MeshComponentsByRenderLayers = new Dictionary<int[], Tuple<HashSet<MeshComponent>, HashSet<MeshComponent>>>(new RenderLayersComparer());
        /// <summary>
        /// Meshes removed since the last bake; their native bindings are reset on the next dirty
        /// render.
        /// </summary>
        HashSet<MeshComponent> MeshComponentsToRemove = new HashSet<MeshComponent>();
        /// <summary>
        /// Backing field for Label. The setter also registers each new value with the active batch
        /// system.
        /// </summary>
        string label = "Default";
        /// <summary>
        /// Set by any change to the mesh sets and cleared in OnRender once the bake has run.
        /// </summary>
        bool Dirty { get; set; }
        /// <summary>
        /// Holds the tint state captured by ForceBake; when true, tinting is switched back on after
        /// the bake.
        /// </summary>
        bool AskTint { get; set; }
        /// <summary>
        /// Snapshot built in OnBeforeRender and consumed in OnRender, then set back to null.
        /// </summary>
        Tuple<int[], Tuple<MeshComponent[], MeshComponent[]>>[] BakedMeshComponentsByRenderLayers;
        /// <summary>
        /// Snapshot of MeshComponentsToRemove taken in OnBeforeRender and set to null once OnRender
        /// has used it.
        /// </summary>
        MeshComponent[] BakedMeshComponentsToRemove;
        /// <summary>
        /// When false, CloseHandle leaves the native object alone and finalization is suppressed.
        /// </summary>
        private bool autoDestroy = true;
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;

        /// <summary>
        /// Bakes one render-layer group into either the shadow batch or the standard batch. The
        /// mesh handles are passed as the address of a pinned IntPtr array.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_Bake_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RunTimeBatcherComponent_Bake_private(IntPtr self, int renderLayerCount, int[] renderLayers, int meshComponentsCount, IntPtr meshComponentsHandle, int bufferCount, bool castShadow);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RunTimeBatcherComponent_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr RunTimeBatcherComponent_Construct();

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_SetOwner_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RunTimeBatcherComponent_SetOwner_private(IntPtr self, IntPtr go);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_GetStandardBatchCount_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RunTimeBatcherComponent_GetStandardBatchCount_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_GetStandardVRAMUsage_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RunTimeBatcherComponent_GetStandardVRAMUsage_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_GetShadowBatchCount_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RunTimeBatcherComponent_GetShadowBatchCount_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_GetShadowVRAMUsage_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int RunTimeBatcherComponent_GetShadowVRAMUsage_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_SetTintBatch_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RunTimeBatcherComponent_SetTintBatch_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_GetTintBatch_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool RunTimeBatcherComponent_GetTintBatch_private(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "RunTimeBatcherComponent_ResetBindings_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void RunTimeBatcherComponent_ResetBindings_private(IntPtr self, int meshComponentCount, IntPtr meshComponentHandles);

        /// <summary>
        /// Constructor to .NET wrapper. Can't be called directly  from user script.
        /// </summary>
        public RunTimeBatcherComponent()
        {
            // Has to run before Owner_private is set, because that setter reads Self, which throws
            // while the handle is still zero.
            ConstructNative();
            Owner_private = ((INativeReference)GameObject).Self;
        }

        public override void OnActivate() 
        {
            base.OnActivate();
            // Only tagged objects carrying this batcher's label are registered.
            // GetMeshComponentListFor then walks up to an ancestor carrying this batcher's label
            // and throws if none is found.
            var mcc = World.GetGroup<TagBatchableComponent>(ComponentGroupOptions.None);
            foreach(var i in mcc.Components)
            {
                // Each component in the group is read as a TagBatchableComponent; only those whose
                // label equals this batcher's are added.
                var bx = i as TagBatchableComponent;
                if (bx.Label == Label)
                    Add(bx.GameObject);
            }
            // Set even when nothing matched, so the next render still runs a bake pass.
            Dirty = true;
        }

        public override void OnDeactivate() 
        {
            base.OnDeactivate();
            foreach (var meshComponentsWithRenderLayers in MeshComponentsByRenderLayers)
            {
                void Unbatch(HashSet<MeshComponent> meshComponents, bool castShadow)
                {
                    // Destroyed meshes are left out before their handles are read. The array is
                    // pinned only for the duration of the native call.
                    var meshComponentHandles = meshComponents.Where(m => !m.Destroyed).Select(m => ((INativeReference)m).Self).ToArray();
                    var meshComponentHandle = GCHandle.Alloc(meshComponentHandles, GCHandleType.Pinned);
                    ResetBindings_private(meshComponentHandles.Length, meshComponentHandle.AddrOfPinnedObject());
                    meshComponentHandle.Free();
                    // Called once per hash set, so each render-layer group is rebaked empty twice,
                    // once for the shadow batch and once for the standard batch.
                    Bake_private(meshComponentsWithRenderLayers.Key.Count(), meshComponentsWithRenderLayers.Key, 0, IntPtr.Zero, 0, castShadow);
                }
                Unbatch(meshComponentsWithRenderLayers.Value.Item1, true);
                Unbatch(meshComponentsWithRenderLayers.Value.Item2, false);
            }            
        }

        public override void OnBeforeRender(RenderInfo renderInfo) 
        {
            //
            // This code is to fix a thread concurrency problem in editor.
            // When we bake batches we didn't lock anything that the main thread would
            // have the GameObjects we bake, it create a crash.
            // 
            base.OnBeforeRender(renderInfo);
            // Copies are taken here so that OnRender works from fixed arrays instead of the live
            // sets that Add and Remove change.
            if (Dirty)
            {
                // One entry per render-layer group, each keeping the layer key with the shadow and
                // standard mesh arrays.
                BakedMeshComponentsByRenderLayers = new Tuple<int[], Tuple<MeshComponent[], MeshComponent[]>>[MeshComponentsByRenderLayers.Count];
                {
                    var index = 0;
                    foreach(var meshComponentsWithRenderLayers in MeshComponentsByRenderLayers)
                        BakedMeshComponentsByRenderLayers[index++] = new Tuple<int[], Tuple<MeshComponent[], MeshComponent[]>>(meshComponentsWithRenderLayers.Key, new Tuple<MeshComponent[], MeshComponent[]>(meshComponentsWithRenderLayers.Value.Item1.ToArray(), meshComponentsWithRenderLayers.Value.Item2.ToArray()));
                }
                // The queue is cleared after it is copied, so a removal made later is held for the
                // next dirty frame.
                BakedMeshComponentsToRemove = MeshComponentsToRemove.ToArray();
                MeshComponentsToRemove.Clear();
            }
            
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            base.OnRender(renderInfo);
            if (Dirty)
            {
                // Cleared before baking. A change made during this call sets Dirty again and
                // causes another bake on a later frame.
                Dirty = false;
                // Relies on the snapshot OnBeforeRender filled in the same dirty frame. Bindings
                // of removed meshes are reset before the remaining groups are rebaked.
                var meshComponentHandles = BakedMeshComponentsToRemove.Select(m => ((INativeReference)m).Self).ToArray();
                var meshComponentHandle = GCHandle.Alloc(meshComponentHandles, GCHandleType.Pinned);
                ResetBindings_private(meshComponentHandles.Length, meshComponentHandle.AddrOfPinnedObject());
                meshComponentHandle.Free();
                BakedMeshComponentsToRemove = null;
                foreach(var meshComponentsWithRenderLayers in BakedMeshComponentsByRenderLayers)
                {
                    void Batch(MeshComponent[] meshComponents, bool castShadow)
                    {
                        var batchHandles = meshComponents.Select(m => ((INativeReference)m).Self).ToArray();
                        var batchHandle = GCHandle.Alloc(batchHandles, GCHandleType.Pinned);
                        // For example, a Fixed batcher with three meshes in a group passes a count
                        // of 3, the pinned handle address and a buffer count of 1.
                        Bake_private(meshComponentsWithRenderLayers.Item1.Count(), meshComponentsWithRenderLayers.Item1, batchHandles.Length, batchHandle.AddrOfPinnedObject(), Content == BatchContent.Fixed ? 1 : 2, castShadow);
                        batchHandle.Free();
                    }
                    Batch(meshComponentsWithRenderLayers.Item2.Item1, true);
                    Batch(meshComponentsWithRenderLayers.Item2.Item2, false);
                }
                // Dropped so that the mesh components are no longer held once they have been
                // baked.
                BakedMeshComponentsByRenderLayers = null;
                // Restores tinting that ForceBake captured, since the rebake happens after that
                // flag was read.
                if (AskTint)
                    TintBatch_private = true;
            }
        }            

        /// <summary>
        /// Return a MeshComponent list wich belong to batch's label name.
        /// </summary>
        Tuple<HashSet<MeshComponent>, HashSet<MeshComponent>> GetMeshComponentListFor(GameObject go)
        {
            // Walks from the given object up through its parents until one carries a
            // TagBatchableComponent with this batcher's label. It throws at the root if none is
            // found.
            bool found = false;
            do
                {
                    foreach (var tbc in go.AllComponents.OfType<TagBatchableComponent>())
                    {
                        if (tbc.Label == Label)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (go.Parent == null)
                            throw new AssertException("This should not happens, there a bug in the logic.");
                        go = go.Parent;
                    }
                }
                while (!found);
            // With no scene-node user data the key is a one-element array holding 0.
            var renderLayers = new int[1];
            var userData = go.GetEffectiveSceneNodeUserData();
            if (userData != null)
            {
                renderLayers = new int[userData.GetLayerCount()];
                for (int i = 0, l = userData.GetLayerCount(); i < l; ++i)
                    renderLayers[i] = userData.GetLayer(i);
                // Sorted so the same layers listed in a different order produce the same key
                // content. For example, layers 3 and 1 give the key {1, 3}.
                Array.Sort(renderLayers);
            }
            Tuple<HashSet<MeshComponent>, HashSet<MeshComponent>> meshComponentsByCastShadow;
            // Creates an empty shadow/standard pair the first time a layer combination is seen, so
            // the caller always gets sets it can edit.
            if (!MeshComponentsByRenderLayers.TryGetValue(renderLayers, out meshComponentsByCastShadow))
            {
                meshComponentsByCastShadow = new Tuple<HashSet<MeshComponent>, HashSet<MeshComponent>>(new HashSet<MeshComponent>(), new HashSet<MeshComponent>());
                MeshComponentsByRenderLayers.Add(renderLayers, meshComponentsByCastShadow);
            }
            return meshComponentsByCastShadow;
        }

        /// <summary>
        /// Adds every MeshComponent of the object, with no recursion into children. It does nothing
        /// when the object has no mesh, so no labeled ancestor is needed in that case.
        /// </summary>
        public void Add(GameObject go)
        {
            var meshComponents = go.AllComponents.OfType<MeshComponent>();
            if (meshComponents.Any())
            {
                // The set pair is chosen by the render layers of the labeled ancestor, not those
                // of the object itself.
                var meshComponentsByCastShadow = GetMeshComponentListFor(go);
                foreach (var meshComponent in meshComponents)
                {
                    if (meshComponent == null)
                        continue;
                    // The set is chosen by CastShadow at the time of adding. Remove uses the
                    // current value of CastShadow, so both calls must agree on it.
                    if (meshComponent.CastShadow)
                        meshComponentsByCastShadow.Item1.Add(meshComponent);
                    else
                        meshComponentsByCastShadow.Item2.Add(meshComponent);
                    // Set only when a non-null mesh is processed. Adding a mesh that is already
                    // present still marks the batcher dirty.
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// Mirror of Add(GameObject). It also queues each mesh so OnRender resets its native
        /// binding even if the mesh was not in a set.
        /// </summary>
        public void Remove(GameObject go)
        {
            var meshComponents = go.AllComponents.OfType<MeshComponent>();
            if (meshComponents.Any())
            {
                var meshComponentsByCastShadow = GetMeshComponentListFor(go);
                foreach (var meshComponent in meshComponents)
                {
                    if (meshComponent == null)
                        continue;
                    if (meshComponent.CastShadow)
                        meshComponentsByCastShadow.Item1.Remove(meshComponent);
                    else
                        meshComponentsByCastShadow.Item2.Remove(meshComponent);
                    // Queued whether or not the set contained the mesh, because the binding reset
                    // happens separately from the set update.
                    MeshComponentsToRemove.Add(meshComponent);
                    Dirty = true;
                }
            }
        }

        public void Add(Component component)
        {
            // The lookup runs before the type check. Any component, even one that is not a mesh,
            // needs a labeled ancestor, and the lookup may create an empty group entry.
            var meshComponentsByCastShadow = GetMeshComponentListFor(component.GameObject);
            var meshComponent = component as MeshComponent;
            if (meshComponent != null)
            {
                if (meshComponent.CastShadow)
                    meshComponentsByCastShadow.Item1.Add(meshComponent);
                else
                    meshComponentsByCastShadow.Item2.Add(meshComponent);
                Dirty = true;
            }
        }

        public void Remove(Component component)
        {
            // As in Add(Component), the group lookup and its ancestor walk happen before checking
            // that the component is a mesh.
            var meshComponentsByCastShadow = GetMeshComponentListFor(component.GameObject);
            var meshComponent = component as MeshComponent;
            if (meshComponent != null)
            {
                if (meshComponent.CastShadow)
                    meshComponentsByCastShadow.Item1.Remove(meshComponent);
                else
                    meshComponentsByCastShadow.Item2.Remove(meshComponent);
                MeshComponentsToRemove.Add(meshComponent);
                Dirty = true;
            }
        }

        /// <summary>
        /// Formats a byte-like count with a suffix, keeping two decimals through integer division
        /// before the float divide. For example, 1234567 gives 1234567/10000 = 123, then 1.23
        /// followed by M. The thresholds are strict, so 1000 prints unchanged.
        /// </summary>
        string ValueToString(int value)
        {
            if (value > 1000000000)
                return StringConvert.ToString(value / 10000000 / 100f) + "G";
            if (value > 1000000)
                return StringConvert.ToString(value / 10000 / 100f) + "M";
            if (value > 1000)
                return StringConvert.ToString(value / 10 / 100f) + "K";
            return StringConvert.ToString(value);          
        }

        /// <summary>
        /// Adds this component's native handle to the bake call. Passing zero meshes with
        /// IntPtr.Zero, as OnDeactivate does, rebakes the group empty.
        /// </summary>
        protected void Bake_private(int renderLayerCount, int[] renderLayers, int meshComponentsCount, IntPtr meshComponentsHandle, int bufferCount, bool castShadow)
        {
            RunTimeBatcherComponent_Bake_private(((INativeReference)this).Self, renderLayerCount, renderLayers, meshComponentsCount, meshComponentsHandle, bufferCount, castShadow);
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // Every native wrapper below reads the handle through this property, so all of
                // them throw ObjectDisposedException after CloseHandle.
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        /// <summary>
        /// Raised from Dispose2 only on explicit disposal, before the native object is destroyed.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Stores the native handle. With autoDestroy false, the finalizer is suppressed and
        /// CloseHandle never destroys the native object.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Zeroes the handle after destroying it, so a second call does nothing and later Self
        /// reads throw.
        /// </summary>
        void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                RunTimeBatcherComponent_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Suppresses the finalizer after disposal, so its warning is printed only for objects that
        /// were never disposed.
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
        /// The disposed flag makes repeated calls do nothing. Disposing handlers run only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    var handler = Disposing;
                    if (handler != null)
                        handler();
                }
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Only writes a warning; it does not call Dispose2 or destroy the native object.
        /// </summary>
        ~RunTimeBatcherComponent()
        {
            Console.WriteLine("WARNING: Object of type RunTimeBatcherComponent was not disposed");
        }

        /// <summary>
        /// Virtual, so a subclass can construct its native object differently; it is called from
        /// the base constructor.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(RunTimeBatcherComponent_Construct(), true);
        }

        /// <summary>
        /// Like the three getters below, this returns the native value as is; the public properties
        /// add the standard and shadow figures together.
        /// </summary>
        protected int GetStandardBatchCount_private()
        {
            return RunTimeBatcherComponent_GetStandardBatchCount_private(((INativeReference)this).Self);
        }

        protected int GetStandardVRAMUsage_private()
        {
            return RunTimeBatcherComponent_GetStandardVRAMUsage_private(((INativeReference)this).Self);
        }

        protected int GetShadowBatchCount_private()
        {
            return RunTimeBatcherComponent_GetShadowBatchCount_private(((INativeReference)this).Self);
        }

        protected int GetShadowVRAMUsage_private()
        {
            return RunTimeBatcherComponent_GetShadowVRAMUsage_private(((INativeReference)this).Self);
        }

        protected void ResetBindings_private(int meshComponentCount, IntPtr meshComponentHandles)
        {
            RunTimeBatcherComponent_ResetBindings_private(((INativeReference)this).Self, meshComponentCount, meshComponentHandles);
        }

        /// <summary>
        /// Write-only. It hands the owning game object's native handle to the native batcher.
        /// </summary>
        protected IntPtr Owner_private
        {
            set => RunTimeBatcherComponent_SetOwner_private(((INativeReference)this).Self, value);
        }

        /// <summary>
        /// Read and written straight from the native object; ShowBatch and ForceBake both go
        /// through this property.
        /// </summary>
        protected bool TintBatch_private
        {
            get => RunTimeBatcherComponent_GetTintBatch_private(((INativeReference)this).Self);
            set => RunTimeBatcherComponent_SetTintBatch_private(((INativeReference)this).Self, value);
        }
    }
}

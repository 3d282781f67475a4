/*
 * Keeps the irradiance parameters on scene materials in step with the loaded irradiance data.
 * Added, removed and material-changed components are queued under a lock and applied at the start
 * of OnRender. Each applied component is grouped into a SamplePoint keyed by the game object its
 * irradiance is read at. Each SamplePoint recomputes when that object moves, or on every frame in
 * the editor. It blends the module's interpolated point with the first influencing
 * IIrradianceProvider, applies the saturation and scale adjustments, and writes coefficients,
 * dominant direction and intensity into every registered material.
 */
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Engine.Irradiance;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/IrradianceManager", true)]
    public class IrradianceManagerComponent : ComponentSystem<IMaterialProvider>
    {
        private string moduleFileName;

        // Properties
        [Category("Bake")]
        public IrradianceVoxelizerInput VoxelizerInput { get; set; }

        [Category("Bake")]
        public float VoxelizerCellSize
        {
            get => this.voxelizerCellSize;
            // Clamped to a floor of 0.1, so setting 0.05 stores 0.1 while 2 stays 2.
            set => this.voxelizerCellSize = GameMath.Max(value, 0.1f);
        }

        [Category("Bake")]
        public IrradianceBaker Baker { get; set; }
                
        [Category("Bake")]
        public GameObject GlobalProbePosition { get; set; }

        [Category("Bake"), FileName("Equirectangular Panorama", "*.dds;*.exr")]
        public string GlobalProbePanoramaPath { get; set; }

        private class SamplePoint
        {
            /// <summary>
            /// The order passed to GetDiffuse when turning the dominant direction into an
            /// intensity.
            /// </summary>
            private const int order = 3;
            private const int channels = 3;

            /// <summary>
            /// Holds one material provider and three parameter handles for each of its materials.
            /// </summary>
            public class Entry
            {
                public Entry(Component component)
                {
                    this.MaterialProvider = (IMaterialProvider)component;
                    this.UpdateParameters();
                }

                public void UpdateParameters()
                {
                    // The array is reallocated only when the material count changes. Slots go in
                    // triples: irradiance array, dominant direction, dominant intensity. With two
                    // materials there are 6 slots, and the second material uses slots 3 to 5.
                    if (this.Parameters == null || this.Parameters.Length != this.MaterialProvider.Materials.Count() * 3)
                        this.Parameters = new IMaterialParameter[this.MaterialProvider.Materials.Count() * 3];

                    int i = 0;
                    foreach (var mat in this.MaterialProvider.Materials)
                    {
                        this.Parameters[i] = mat.GetParameter("irradianceArray");
                        this.Parameters[i + 1] = mat.GetParameter("irradianceDomLightDir");
                        this.Parameters[i + 2] = mat.GetParameter("irradianceDomLightIntensity");

                        i += 3;
                    }
                }

                /// <summary>
                /// Every material of the provider gets the same values. The intensity is scaled by
                /// DominantMultiplier, so a colour of (0.5, 0.5, 0.5) with a multiplier of 2 is
                /// written as (1, 1, 1).
                /// </summary>
                public void SetParametersValue(float[] foldedParameters, Vector3 dir, Color intensity, float DominantMultiplier)
                {
                    for (int i = 0; i < this.Parameters.Length; i += 3)
                    {
                        this.Parameters[i].SetValue(foldedParameters);
                        this.Parameters[i + 1].SetValue(dir);
                        this.Parameters[i + 2].SetValue(intensity.ToVector3() * DominantMultiplier);
                    }
                }

                public IMaterialProvider MaterialProvider
                {
                    get; private set;
                }

                public IMaterialParameter[] Parameters
                {
                    get; private set;
                }
            }

            public SamplePoint(GameObject gameObject, IrradianceManagerComponent manager)
            {
                this.GameObject = gameObject;
                this.Manager = manager;
            }

            public GameObject GameObject { get; private set; }
            public Vector3 Position { get; set; } = Vector3.NaN;

            public IrradianceManagerComponent Manager { get; set; }

            /// <summary>
            /// Reading this property stores the current world position as a side effect. Repeated
            /// reads after one move therefore return true only once.
            /// </summary>
            public bool HasChanged
            {
                get
                {
                    Vector3 wp = this.GameObject.WorldPosition;

                    // The squared-distance threshold of 0.0001 means a move of 0.01 units or less
                    // is ignored. For example, a 0.005 move gives 0.000025 and counts as no
                    // change. A NaN cached position always counts as changed.
                    if (this.Position.IsNaN || wp.DistanceSq(this.Position) > 0.0001f)
                    {
                        this.Position = wp;
                        return true;
                    }

                    return false;
                }
            }

            List<Entry> Entries  = new List<Entry>();
            /// <summary>
            /// Buffer of 27 floats (3 × 3 × 3), the same length
            /// IrradianceProbeComponent.Coefficients accepts. GetFoldedParameters fills it.
            /// </summary>
            float[] FoldedParameters = new float[27];
            /// <summary>
            /// Direction and intensity keep these initial values, NaN and black, until the first
            /// Update computes real ones. Entries added before then receive them.
            /// </summary>
            Vector3 Direction = Vector3.NaN;
            Color Intensity = Color.Black;

            public void Update()
            {
                // HasChanged is evaluated first so the cached position is refreshed even in the
                // editor. Otherwise it could stay NaN and the next lookup would use NaN.
                if (this.HasChanged || MainLoop.IsEditor)
                {
                    IrradiancePoint irrPoint = this.Manager.GetInterpolatedIrradiancePoint(this.Position);
                    irrPoint.GetFoldedParameters(irrPoint.Order, FoldedParameters);

                    Direction = irrPoint.ExtractDominantLightDirection();
                    // The intensity is the diffuse response toward the dominant direction for a
                    // white light.
                    Intensity = irrPoint.GetDiffuse(Direction, Color.White, order);

                    foreach (var entry in Entries)
                    {
                        entry.SetParametersValue(FoldedParameters, Direction, Intensity, Manager.DominantMultiplier);
                    }
                }
            }

            /// <summary>
            /// Called after a material change. It rebuilds the parameter handles of the matching
            /// entry and pushes the last computed values, so new materials do not wait for a move.
            /// </summary>
            public void UpdateEntryParameters(Component component)
            {
                foreach (var entry in Entries)
                {
                    if (entry.MaterialProvider == component)
                    {
                        entry.UpdateParameters();
                        entry.SetParametersValue(FoldedParameters, Direction, Intensity, Manager.DominantMultiplier);
                        break;
                    }
                }
            }

            public void AddIrradianceComponent(Component component)
            {
                var entry = new Entry(component);
                // The new entry gets the cached values at once, rather than waiting for the point
                // to move.
                entry.SetParametersValue(FoldedParameters, Direction, Intensity, Manager.DominantMultiplier);
                this.Entries.Add(entry);
            }

            /// <summary>
            /// Returns whether any entries remain. The manager drops the whole sample point when
            /// this is false.
            /// </summary>
            public bool RemoveIrradianceComponent(Component component)
            {
                for (int i = 0; i < this.Entries.Count; i++)
                {
                    if (component == this.Entries.ElementAt(i).MaterialProvider)
                    {
                        Entries.RemoveAt(i);
                        break;
                    }
                }
                return this.Entries.Any();
            }
        }

        /// <summary>
        /// Sample points keyed by the game object their irradiance is read at. Several components
        /// resolving to one object share one point.
        /// </summary>
        private Dictionary<GameObject, SamplePoint> samplePoints = new Dictionary<GameObject, SamplePoint>();
        /// <summary>
        /// Maps each registered component to its sample point, so Update and Remove requests can
        /// find it without re-resolving the object.
        /// </summary>
        private Dictionary<Component, SamplePoint> irradianceComponents = new Dictionary<Component, SamplePoint>();
        private float voxelizerCellSize = 1f;
        private float colorSaturation = 1f;
        private float intensityScale = 1f;

        /// <summary>
        /// A deferred request, applied when OnRender drains the queue.
        /// </summary>
        private struct ComponentQueueItem
        {
            public enum ActionType
            {
                Add, Remove, Update
            }
            public ActionType Action;
            public Component Component;
        }

        private Queue<ComponentQueueItem> componentQueue = new Queue<ComponentQueueItem>();

        public IrradianceManagerComponent()
        {
            this.Manager = new IrradianceManager();
        }

        /// <summary>Multiplier applied to the dominant light intensity passed to materials.</summary>
        public float DominantMultiplier { get; set; } = 1f;

        /// <summary>
        /// Registration is deferred to the queue rather than done here. The dictionaries are only
        /// changed inside ProcessProviderQueue.
        /// </summary>
        protected override void OnComponentAdded(Component component, ComponentGroup group)
        {
            base.OnComponentAdded(component, group);

            lock (this.componentQueue)
            {
                this.componentQueue.Enqueue(new ComponentQueueItem() { Action = ComponentQueueItem.ActionType.Add, Component = component });
            }
        }

        protected override void OnComponentRemoved(Component component, ComponentGroup group)
        {
            base.OnComponentRemoved(component, group);

            lock (this.componentQueue)
            {
                this.componentQueue.Enqueue(new ComponentQueueItem() { Action = ComponentQueueItem.ActionType.Remove, Component = component });
            }
        }

        [FileName("Irradiance Modules", "*.irr", MustExist = false, AuthorizeAllFiles = false)]
        public virtual string ModuleFileName
        {
            get => this.moduleFileName;
            set
            {
                // Null, empty, non-".irr" or unchanged names are ignored, so the current module
                // stays loaded.
                if (!string.IsNullOrEmpty(value) && value.EndsWith(".irr") && this.moduleFileName != value)
                {
                    this.moduleFileName = value;
                    this.UpdateModule();
                }
            }
        }

        /// <summary>
        /// The current module is always unloaded first. A new one is loaded only if the file
        /// exists, so a missing file leaves no module loaded.
        /// </summary>
        public void UpdateModule()
        {
            this.Manager.UnloadModule();

            if (!string.IsNullOrEmpty(this.moduleFileName) && TalrolinStream.Exists(this.moduleFileName))
            {
                this.Manager.LoadModule(this.moduleFileName);
            }

            // Resetting cached positions makes every sample point recompute against the new data
            // on the next render.
            this.ClearIrradianceCache();
        }

        /// <summary>
        /// Applied in GetInterpolatedIrradiancePoint. Changing it does not reset cached positions,
        /// so outside the editor existing sample points pick it up only when they move or the cache
        /// is cleared.
        /// </summary>
        [Category("Adjustment")]
        public float ColorSaturation
        {
            get => this.colorSaturation;
            set
            {
                if (value != colorSaturation)
                {
                    this.colorSaturation = value;
                }
            }
        }

        [Category("Adjustment")]
        public float IntensityScale
        {
            get => this.intensityScale;
            set
            {
                if (value != this.intensityScale)
                {
                    this.intensityScale = value;
                }
            }
        }

        /// <summary>
        /// Walks from the component's object up through its parents. The first enabled
        /// IrradianceSamplePositionComponent found supplies its TrackedGameObject; if none is
        /// found, the component's own object is used.
        /// </summary>
        private static GameObject GetSamplePointGameObject(Component component)
        {
            for (var p = component.GameObject; p != null; p = p.Parent)
            {
                var sp = p.GetComponent<IrradianceSamplePositionComponent>();
                if (sp != null && sp.Enabled)
                {
                    return sp.TrackedGameObject;
                }
            }

            return component.GameObject;
        }

        /// <summary>
        /// Items are applied in arrival order under the same lock used for enqueueing. An Add
        /// followed by a Remove for one component therefore nets to nothing.
        /// </summary>
        private void ProcessProviderQueue()
        {
            lock (this.componentQueue)
            {
                while (this.componentQueue.Count != 0)
                {
                    ComponentQueueItem item = this.componentQueue.Dequeue();

                    switch (item.Action)
                    {
                        case ComponentQueueItem.ActionType.Add: this.AddIrradianceComponent(item.Component); break;
                        case ComponentQueueItem.ActionType.Remove: this.RemoveIrradianceComponent(item.Component); break;
                        case ComponentQueueItem.ActionType.Update: this.UpdateIrradianceComponent(item.Component); break;
                        default: break;
                    }
                }
            }
        }

        private void AddIrradianceComponent(Component component)
        {
            // Components not yet created, or already destroyed by the time the queue is drained,
            // are skipped.
            if (component.Created && !component.Destroyed)
            {
                // Only providers with at least one material that supports irradiance are
                // registered or subscribed.
                if (((IMaterialProvider)component).Materials.Any(m => IrradianceManager.SupportsIrradiance(m)))
                {
                    SamplePoint sp = null;
                    // An already registered component keeps its existing sample point.
                    if (!this.irradianceComponents.TryGetValue(component, out sp))
                    {
                        GameObject go = IrradianceManagerComponent.GetSamplePointGameObject(component);

                        if (!this.samplePoints.TryGetValue(go, out sp))
                        {
                            sp = new SamplePoint(go, this);
                            this.samplePoints.Add(go, sp);
                        }

                        sp.AddIrradianceComponent(component);
                        this.irradianceComponents.Add(component, sp);
                    }

                    ((IMaterialProvider)component).OnMaterialsChanged += this.IrradianceManagerComponent_OnMaterialsChanged;
                }
            }
        }

        private void UpdateIrradianceComponent(Component component)
        {
            SamplePoint sp = null;
            if (this.irradianceComponents.TryGetValue(component, out sp))
            {
                sp.UpdateEntryParameters(component);
            }
        }

        /// <summary>
        /// Unsubscribes and unregisters only components that were registered. When the last entry
        /// leaves a sample point, that point is removed too.
        /// </summary>
        private void RemoveIrradianceComponent(Component component)
        {
            SamplePoint sp = null;
            if (this.irradianceComponents.TryGetValue(component, out sp))
            {
                ((IMaterialProvider)(component)).OnMaterialsChanged -= IrradianceManagerComponent_OnMaterialsChanged;

                if (!sp.RemoveIrradianceComponent(component))
                {
                    this.samplePoints.Remove(sp.GameObject);
                }
                this.irradianceComponents.Remove(component);
            }
        }

        /// <summary>
        /// Material changes are queued as Update requests, so the handles are rebuilt on the next
        /// render rather than inside the event.
        /// </summary>
        private void IrradianceManagerComponent_OnMaterialsChanged(object sender, EventArgs e)
        {
            lock (this.componentQueue)
            {
                this.componentQueue.Enqueue(new ComponentQueueItem() { Action = ComponentQueueItem.ActionType.Update, Component = (Component)sender });
            }
        }

        public IrradianceManager Manager { get; private set; }

        /// <summary>
        /// Setting a position to NaN forces HasChanged to be true on the next Update of that point.
        /// </summary>
        public void ClearIrradianceCache()
        {
            foreach (var sampPoint in this.samplePoints.Values)
            {
                sampPoint.Position = Vector3.NaN;
            }
        }

        /// <summary>
        /// Starts from the module's interpolated point at the position. The position is passed to
        /// GetInterpolatedPoint even when it is NaN.
        /// </summary>
        public IrradiancePoint GetInterpolatedIrradiancePoint(Vector3 position)
        {
            var irrPoint = this.Manager.GetInterpolatedPoint(position);

            foreach (var p in this.World.EnumerateActiveComponents<IIrradianceProvider>())
            {
                float inflFactorOutside;
                // Only the first active provider that reports influence is blended in, because of
                // the break below; later providers are not consulted.
                if (p.GetInfluenceWeight(position, out inflFactorOutside))
                {
                    // The blend weight comes from the provider. For IrradianceProbeComponent it is
                    // one minus its volume's outer influence.
                    irrPoint = irrPoint.Lerp(p.GetIrradiancePoint(position), inflFactorOutside);
                    break;
                }
            }

            // Saturation is applied before scale, and each is skipped at its neutral value of 1.
            if (this.ColorSaturation != 1f)
                irrPoint.InPlaceSaturate(this.ColorSaturation);

            if (this.IntensityScale != 1f)
                irrPoint.InPlaceScale(this.IntensityScale);

            return irrPoint;
        }

        public override void OnRender(RenderInfo renderInfo)
        {
            // Nothing is processed while the world is loading, so queued requests wait until
            // loading ends.
            if (this.World.PlayMode == PlayMode.Loading)
                return;

            // The queue is drained before the updates so sample points created this frame are
            // updated in the same pass.
            this.ProcessProviderQueue();

            foreach (var x in this.samplePoints.Values)
            {
                x.Update();
            }
        }
    }
}

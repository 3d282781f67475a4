/*
 * Collects the scene's lights each frame into fixed-size arrays that are published as global
 * material parameters, and can also keep one mesh-based light volume per light for deferred
 * lighting. Before each render it ranks active dynamic lights relative to the camera, excluding
 * its own fallback lights. It writes up to LightCount of them into parallel arrays and uploads the
 * arrays. If no such light exists, it creates and enables a hidden group of up to three
 * directional lights and uses those instead. Arrays and parameters are sized once in OnCreate from
 * MaxLightCount, which is why that value is frozen afterwards. When UseLightVolumes is on, the
 * first render creates a container and registers light component groups, so add/remove callbacks
 * keep a light-to-volume dictionary that is updated with the camera matrices.
 */
using Ixtarex.Collections;
using Ixtarex.Engine.utils;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The attributes register this system under an editor path and mark it with the Required
    /// creation mode; deriving from ComponentSystem gives it the render and component-group
    /// callbacks overridden below.
    /// </summary>
    [Component("Graphics/LightManager", editformat: true)]
    [ComponentSystem(ComponentSystemCreationMode.Required)]
    public class LightManagerComponent : ComponentSystem
    {
        /// <summary>
        /// Default capacity of every light array, also used as the starting value of lightCount.
        /// </summary>
        private static readonly int DefaultMaxLightCount = 4;
        /// <summary>
        /// Length of every CPU light array and every global parameter array; it only has effect if
        /// set before OnCreate allocates them.
        /// </summary>
        private int maxLightCount = LightManagerComponent.DefaultMaxLightCount;
        [Browsable(false)]
        public int MaxLightCount
        {
            get { return maxLightCount; }
            // Before creation, any value below 1 is raised to 1, so 0 or -3 both become 1; after
            // creation the arrays already have their final length, so a change is rejected with an
            // exception.
            set
            {
                if (!Created)
                {
                    maxLightCount = Math.Max(1, value);
                }
                else
                {
                    throw new InvalidOperationException("Cannot change max light count after the component has been created. You must manually override the property in template.");
                }
            }
        }

        /// <summary>
        /// Number of leading array slots filled each frame; it can be lowered later, but never
        /// above the allocated MaxLightCount.
        /// </summary>
        private int lightCount = LightManagerComponent.DefaultMaxLightCount;
        public int LightCount
        {
            get { return lightCount; }
            set
            {
                // The value is clamped to [0, MaxLightCount]; with a maximum of 4, setting 7
                // stores 4 and setting -1 stores 0.
                int count = GameMath.Clamp(value, 0, MaxLightCount);
                if (lightCount != count)
                {
                    // On a real change every type slot is zeroed, so slots past the new count
                    // don't keep an old nonzero type; types is still null before OnCreate, hence
                    // the null-conditional call.
                    float[] typeArray = types;
                    typeArray?.Populate(0.0f);

                    lightCount = count;
                }
            }
        }

        protected override void OnCreate()
        {
            // LightCount may have been clamped against an older, larger MaxLightCount; for
            // example, LightCount 4 followed by MaxLightCount 2 leaves lightCount at 4 until this
            // line reduces it to 2.
            lightCount = Math.Min(lightCount, maxLightCount);
            InitParameters();

            base.OnCreate();
        }

        #region Rendering

        /// <summary>
        /// Handles to the global material parameters, one per light attribute, each declared as an
        /// array of MaxLightCount elements.
        /// </summary>
        private IMaterialParameter typeParameter;
        private IMaterialParameter positionParameter;
        private IMaterialParameter directionParameter;
        private IMaterialParameter colorParameter;
        private IMaterialParameter intensityParameter;
        private IMaterialParameter pointRadiusParameter;
        private IMaterialParameter coneParameter;
        private IMaterialParameter falloffRadiusParameter;
        private IMaterialParameter specularAmountParameter;

        /// <summary>
        /// CPU-side parallel arrays: slot i of every array describes the same light, and
        /// ApplyLightParameters copies each array whole into its matching parameter.
        /// </summary>
        private float[] types;
        private Vector3[] positions;
        private Vector3[] directions;
        private Vector3[] colors;
        private float[] intensities;
        private float[] pointRadii;
        private Vector2[] cones;
        private float[] falloffRadii;
        private float[] specularAmounts;

        /// <summary>
        /// For each attribute, it reuses or adds the named global parameter with MaxLightCount
        /// elements and allocates a CPU array of the same length, so parameter and array lengths
        /// always agree.
        /// </summary>
        private void InitParameters()
        {
            typeParameter = GetOrAddGlobalParameter("lightType", typeof(float), MaxLightCount);
            types = new float[MaxLightCount];
            positionParameter = GetOrAddGlobalParameter("lightPosition", typeof(Vector3), MaxLightCount);
            positions = new Vector3[MaxLightCount];
            directionParameter = GetOrAddGlobalParameter("lightDirection", typeof(Vector3), MaxLightCount);
            directions = new Vector3[MaxLightCount];
            colorParameter = GetOrAddGlobalParameter("lightColor", typeof(Vector3), MaxLightCount);
            colors = new Vector3[MaxLightCount];
            intensityParameter = GetOrAddGlobalParameter("lightIntensity", typeof(float), MaxLightCount);
            intensities = new float[MaxLightCount];
            pointRadiusParameter = GetOrAddGlobalParameter("lightPointRadius", typeof(float), MaxLightCount);
            pointRadii = new float[MaxLightCount];
            coneParameter = GetOrAddGlobalParameter("lightCone", typeof(Vector2), MaxLightCount);
            cones = new Vector2[MaxLightCount];
            falloffRadiusParameter = GetOrAddGlobalParameter("lightFalloffRadius", typeof(float), MaxLightCount);
            falloffRadii = new float[MaxLightCount];
            specularAmountParameter = GetOrAddGlobalParameter("specularAmount", typeof(float), MaxLightCount);
            specularAmounts = new float[MaxLightCount];

            // Zero out light types so that GPU does not try to use old data
            float[] typeArray = types;
            typeArray?.Populate(0.0f);
        }

        /// <summary>
        /// A new parameter is added only when the lookup returns an invalid handle, so repeated
        /// calls with the same name return the existing parameter; type and count matter only when
        /// one is added.
        /// </summary>
        private static IMaterialParameter GetOrAddGlobalParameter(string name, Type type, int count = 1)
        {
            IMaterialParameter parameter = Material.GetGlobalParameter(name);
            if (!parameter.IsValid)
            {
                parameter = Material.AddGlobalParameter(name, type, count);
            }

            return parameter;
        }

        /// <summary>
        /// Fills slot index for one light and returns whether the slot now holds a usable light.
        /// Type codes are 1 point, 2 spot, 3 directional and 4 linear. A null light, an intensity
        /// of 0 or less, or an unrecognised subclass sets type 0 and returns false, and the other
        /// fields of that slot keep whatever they held before.
        /// </summary>
        private bool UpdateLightParameters(LightComponent light, int index)
        {
            if (light != null && light.LightIntensity > 0.0f)
            {
                // Shared fields are written first; some are overwritten per type, for example the
                // linear branch replaces position and direction.
                positions[index] = light.GameObject.WorldPosition;
                colors[index] = light.LightColor.ToLinearGamma().ToVector3();
                intensities[index] = light.LightIntensity;
                // Light direction is the object's negative Up axis, normalized, so every light
                // type shines along its own -Up.
                directions[index] = Vector3.Normalize(-light.GameObject.Up);
                specularAmounts[index] = light.SpecularAmount;

                if (light is DirectionalLightComponent)
                {
                    types[index] = 3;
                    // An infinite falloff radius marks a directional light as unbounded in range.
                    falloffRadii[index] = float.PositiveInfinity;
                }
                else if (light is PointLightComponent pl)
                {
                    types[index] = 1;
                    pointRadii[index] = pl.PointRadius;
                    falloffRadii[index] = pl.LightRadius;
                }
                else if (light is SpotLightComponent sl)
                {
                    types[index] = 2;
                    // The cone is stored as the cosines of the half angles, inner first; with
                    // inner 60° and outer 90° this gives about (0.866, 0.707).
                    cones[index] = new Vector2(GameMath.Cos(sl.InnerConeAngle / 2.0f), GameMath.Cos(sl.OuterConeAngle / 2.0f));
                    falloffRadii[index] = sl.LightRadius;
                }
                else if (light is LinearLightComponent ll)
                {
                    types[index] = 4;
                    // The endpoints are given in the light's object space and converted to world
                    // space; direction then holds the unnormalized segment from start to end, so
                    // its length equals the tube length.
                    Vector3 start = ll.GameObject.ObjectToWorld(ll.StartPosition);
                    Vector3 end = ll.GameObject.ObjectToWorld(ll.EndPosition);
                    positions[index] = start;
                    directions[index] = end - start;
                    pointRadii[index] = ll.TubeRadius;
                    falloffRadii[index] = ll.LightRadius;
                }
                else
                {
                    types[index] = 0;
                    return false;
                }

                return true;
            }
            else
            {
                types[index] = 0;
                return false;
            }
        }

        /// <summary>
        /// Compacts accepted lights into slots 0, 1, 2… in enumeration order, and a rejected light
        /// does not use up a slot. Example with LightCount 4 and lights [A valid, B intensity 0, C
        /// valid]: A goes to slot 0, B is tried at slot 1 and rejected (type 0), C goes to slot 1,
        /// and the trailing loop clears slots 2 and 3.
        /// </summary>
        private void UpdateAllLightParameters(IEnumerable<LightComponent> lights)
        {
            int index = 0;
            foreach (LightComponent light in lights)
            {
                if (UpdateLightParameters(light, index))
                {
                    // The pre-increment stops the loop as soon as the accepted lights have filled
                    // LightCount slots, so any further lights are never examined.
                    if (++index >= LightCount)
                    {
                        break;
                    }
                }
            }

            // Unused slots below LightCount are marked type 0; slots at or above LightCount are
            // not touched here.
            while (index < LightCount)
            {
                UpdateLightParameters(null, index++);
            }
        }

        /// <summary>
        /// Holder for the fallback lights, null until the first frame in which no dynamic light is
        /// found, then kept for reuse.
        /// </summary>
        private GameObject defaultLightingGameObject { get; set; }

        /// <summary>
        /// Rotates the new object so that its -Up axis, the direction UpdateLightParameters reads,
        /// points along the given direction; the light is dynamic and shadowless.
        /// </summary>
        private static void SetupDefaultDirectionalLight(GameObject parent, string name, Vector3 direction, Color color, float intensity)
        {
            GameObject gameObject = parent.AddGameObject(null, name);
            DirectionalLightComponent light = gameObject.AddComponent<DirectionalLightComponent>();
            gameObject.Rotate(Quaternion.FromToRotation(-Vector3.Up, direction), GameObject.Space.World);
            light.LightUsage = LightComponent.Usage.Dynamic;
            light.LightIntensity = intensity;
            light.LightColor = color;
            light.ShadowMode = LightComponent.EShadowMode.NoShadow;
        }

        /// <summary>
        /// Builds the fallback group only once, and lightCount at that moment decides how many
        /// lights it holds: 0 gives none, 1 gives one, 2 gives two, 3 or more give three with
        /// intensities 1, 0.5 and 0.25. Later LightCount changes do not change that number.
        /// </summary>
        private void SetupDefaultLighting()
        {
            if (defaultLightingGameObject == null)
            {
                defaultLightingGameObject = this.GameObject.AddGameObject(null, "LightManager.DefaultLighting");
                // The holder is marked as not savable, unlike ordinary scene objects.
                defaultLightingGameObject.CanSave = false;

                // Create default directional lights
                if (lightCount > 0)
                {
                    SetupDefaultDirectionalLight(defaultLightingGameObject, "directional0", Vector3.Normalize(new Vector3(0.38f, -0.73f, -0.56f)), Color.White, 1.0f);
                }

                if (lightCount > 1)
                {
                    SetupDefaultDirectionalLight(defaultLightingGameObject, "directional1", Vector3.Normalize(new Vector3(-0.53f, -0.6f, -0.61f)), Color.White, 0.5f);
                }

                if (lightCount > 2)
                {
                    SetupDefaultDirectionalLight(defaultLightingGameObject, "directional2", Vector3.Normalize(new Vector3(0.0f, 0.48f, 0.88f)), Color.White, 0.25f);
                }
            }
        }

        /// <summary>
        /// Walks from the light's own object up through its parents and returns true if the
        /// fallback holder is among them; this runs per light per frame inside SelectLights, so
        /// cost grows with hierarchy depth.
        /// </summary>
        private bool IsDefaultLight(LightComponent light)
        {
            if (defaultLightingGameObject != null)
            {
                for (GameObject gameObject = light.GameObject; gameObject != null; gameObject = gameObject.Parent)
                {
                    if (gameObject == defaultLightingGameObject)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Every array is uploaded in full, including slots at or beyond LightCount, whose types
        /// were zeroed when the count last changed.
        /// </summary>
        private void ApplyLightParameters()
        {
            typeParameter.SetValue(types);
            positionParameter.SetValue(positions);
            directionParameter.SetValue(directions);
            colorParameter.SetValue(colors);
            intensityParameter.SetValue(intensities);
            pointRadiusParameter.SetValue(pointRadii);
            coneParameter.SetValue(cones);
            falloffRadiusParameter.SetValue(falloffRadii);
            specularAmountParameter.SetValue(specularAmounts);
        }

        /// <summary>
        /// Keeps only dynamic lights outside the fallback group. The comparator is negated because
        /// LightComparator orders ascending, so priority and higher contribution come first.
        /// LightCount is passed to PartialSort as the number of leading elements wanted.
        /// </summary>
        private IEnumerable<LightComponent> SelectLights(Vector3 position)
        {
            return this.World.EnumerateActiveComponents<LightComponent>()
                .Where(l => l.LightUsage == LightComponent.Usage.Dynamic && !IsDefaultLight(l))
                .PartialSort(LightCount, (a, b) => -LightComparator(position, a, b));
        }

        /// <summary>
        /// A light with priority always outranks one without; otherwise, including two priority
        /// lights, Contribution at the position decides. Contributions 0.2 and 0.8 compare as -1
        /// here, and after the negation in SelectLights the 0.8 light is ranked first.
        /// </summary>
        private int LightComparator(Vector3 position, LightComponent a, LightComponent b)
        {
            if (a.HasPriority && !b.HasPriority)
            {
                return 1;
            }

            if (!a.HasPriority && b.HasPriority)
            {
                return -1;
            }

            float ac = a.Contribution(position);
            float bc = b.Contribution(position);
            return ac.CompareTo(bc);
        }

        /// <summary>
        /// Per-frame entry point. It fills and uploads the light arrays, then updates light
        /// volumes, all relative to the current camera.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            // Default to no lights at all
            types[0] = 0;

            // Without a camera the method ends after zeroing slot 0 in the CPU array; nothing is
            // uploaded and volumes are not updated this frame.
            var camera = renderInfo.Camera;
            if (camera != null)
            {
                // Lights are ranked by their contribution at the camera's world position.
                IEnumerable<LightComponent> lights = SelectLights(camera.GameObject.WorldPosition);

                // Any() enumerates the query once, and UpdateAllLightParameters enumerates it
                // again.
                if (lights.Any())
                {
                    // Disable default lighting

                    if (defaultLightingGameObject != null)
                    {
                        // The fallback group is only disabled, not destroyed, so a later frame
                        // without dynamic lights can enable it again.
                        defaultLightingGameObject.Enabled = false;
                    }
                }
                else
                {
                    // Create default lighting

                    SetupDefaultLighting();
                    // The group is enabled before its active components are read, and its lights
                    // are used directly, without the dynamic-usage filter or the ranking.
                    defaultLightingGameObject.Enabled = true;

                    lights = defaultLightingGameObject.AllActiveComponents.OfType<LightComponent>();
                }

                // Order matters: arrays are filled, then uploaded, then the volumes are updated
                // with the same camera.
                UpdateAllLightParameters(lights);
                ApplyLightParameters();
                UpdateLightVolumes(renderInfo);
            }
        }

        #endregion

        #region Light Volumes

        /// <summary>
        /// Maps each tracked light to its volume; it is created together with
        /// LightVolumesGameObject on the first UpdateLightVolumes call with UseLightVolumes on, and
        /// is null before that.
        /// </summary>
        private Dictionary<LightComponent, LightVolumeComponent> lightVolumes;
        /// <summary>
        /// Default layer is one above the Default render layer.
        /// </summary>
        private int lightVolumeRenderLayer = EnumExtensions.ToInt(Ixtarex.Engine.World.RenderLayer.Default) + 1;
        /// <summary>
        /// Passed to each light's GetThresholdRadius to bound the size of its volume mesh.
        /// </summary>
        private float lightVolumeRadiusThreshold = 0.05f;

        private GameObject LightVolumesGameObject { get; set; }

        [Category("LightVolume")]
        public int LightVolumeRenderLayer
        {
            get { return lightVolumeRenderLayer; }
            set
            {
                if (lightVolumeRenderLayer != value)
                {
                    lightVolumeRenderLayer = value;
                    // Applies immediately only if the container already exists; otherwise
                    // UpdateLightVolumes applies the stored value when it creates the container.
                    LightVolumesGameObject?.SceneNodeUserData.SetPrimaryRenderLayer(lightVolumeRenderLayer);
                }
            }
        }

        [Category("LightVolume")]
        public float LightVolumeRadiusThreshold
        {
            get { return lightVolumeRadiusThreshold; }
            set
            {
                if (LightVolumeRadiusThreshold != value)
                {
                    lightVolumeRadiusThreshold = value;
                }
            }
        }

        /// <summary>
        /// Read every frame. Turning it off after the container exists only stops per-frame
        /// updates; volumes, groups and the dictionary remain.
        /// </summary>
        public bool UseLightVolumes { get; set; }

        /// <summary>
        /// Creates a child named after the light's path and attaches the volume subclass for its
        /// type. A type outside the four cases leaves an empty child and no dictionary entry. The
        /// container and dictionary must already exist, and Dictionary.Add throws if the light is
        /// already present.
        /// </summary>
        private void AddLightVolume(LightComponent light)
        {
            if (light != null)
            {
                GameObject volumeObject = LightVolumesGameObject.AddGameObject(null, null);
                volumeObject.Name = light.Path;

                LightVolumeComponent volume = null;
                switch (light.GetLightType())
                {
                    case LightComponent.LightType.Point:
                        volume = volumeObject.AddComponent<PointLightVolumeComponent>();
                        break;
                    case LightComponent.LightType.Directional:
                        volume = volumeObject.AddComponent<DirectionalLightVolumeComponent>();
                        break;
                    case LightComponent.LightType.Linear:
                        volume = volumeObject.AddComponent<LinearLightVolumeComponent>();
                        break;
                    case LightComponent.LightType.Spot:
                        volume = volumeObject.AddComponent<SpotLightVolumeComponent>();
                        break;
                }

                if (volume != null)
                {
                    volume.Light = light;
                    lightVolumes.Add(light, volume);
                }
            }
        }

        /// <summary>
        /// Destroys the volume's whole object and drops the entry; lights without a volume are
        /// ignored.
        /// </summary>
        private void RemoveLightVolume(LightComponent light)
        {
            if (light != null && lightVolumes.TryGetValue(light, out LightVolumeComponent volume))
            {
                volume.GameObject.Destroy();
                lightVolumes.Remove(light);
            }
        }

        /// <summary>
        /// The as-cast gives null for non-light components, and AddLightVolume ignores null.
        /// </summary>
        protected override void OnComponentAdded(Component component, ComponentGroup group)
        {
            AddLightVolume(component as LightComponent);
        }

        protected override void OnComponentRemoved(Component component, ComponentGroup group)
        {
            RemoveLightVolume(component as LightComponent);
        }

        /// <summary>
        /// Does nothing unless UseLightVolumes is on. On the first call it builds the container and
        /// the dictionary before registering the four light groups, because OnComponentAdded writes
        /// into that dictionary.
        /// </summary>
        private void UpdateLightVolumes(RenderInfo renderInfo)
        {
            if (!UseLightVolumes)
            {
                return;
            }

            if (LightVolumesGameObject == null)
            {
                LightVolumesGameObject = this.GameObject.AddGameObject(null, "LightManager.LightVolumes");
                LightVolumesGameObject.SceneNodeUserData.SetPrimaryRenderLayer(LightVolumeRenderLayer);
                LightVolumesGameObject.CanSave = false;
                lightVolumes = new Dictionary<LightComponent, LightVolumeComponent>();

                this.AddGroup<DirectionalLightComponent>();
                this.AddGroup<PointLightComponent>();
                this.AddGroup<SpotLightComponent>();
                this.AddGroup<LinearLightComponent>();
            }

            // The camera is non-null here because OnBeforeRender only calls this after checking
            // it.
            Matrix4 view = renderInfo.Camera.View;
            Matrix4 proj = renderInfo.Camera.Projection;
            // Every volume receives the same view, projection and threshold; the dictionary is
            // enumerated, so it must not change during Update.
            foreach (KeyValuePair<LightComponent, LightVolumeComponent> entry in lightVolumes)
            {
                entry.Value.Update(view, proj, LightVolumeRadiusThreshold);
            }
        }

        /// <summary>
        /// Base class for one light's screen-space volume. Each instance loads its own mask and
        /// lighting materials; the lighting material's technique comes from the subclass's
        /// Technique. Subclasses supply the geometry and any extra light parameters.
        /// </summary>
        public abstract class LightVolumeComponent : MeshComponent
        {
            #region Materials & Parameters

            protected Material lightMaskMaterial;
            protected Material lightingMaterial;

            /// <summary>
            /// Paths are computed once on first access from a driver feature query and then shared
            /// by every volume instance.
            /// </summary>
            private static string lightMaskMaterialPath = null;
            private static string deferredLightMaterialPath = null;

            protected IMaterialParameter lightIntensityParam;
            protected IMaterialParameter lightColorParam;
            protected IMaterialParameter lightPositionParam;
            protected IMaterialParameter lightDirectionParam;
            protected IMaterialParameter lightPointRadiusParam;
            protected IMaterialParameter lightConeParam;
            protected IMaterialParameter lightFalloffRadiusParam;
            protected IMaterialParameter lightSpecularAmountParam;

            protected IMaterialParameter UVToViewSpaceMulAddParam;
            #endregion

            #region Geometry Data

            public LightComponent Light { get; set; }
            #endregion

            #region Methods

            /// <summary>
            /// Shadows are off and automatic culling is disabled until the first Update chooses a
            /// culling mode.
            /// </summary>
            public LightVolumeComponent()
            {
                CastShadow = ReceiveShadow = false;
                SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_OFF);
            }

            /// <summary>
            /// Releases the two materials loaded in OnCreate; it is hooked to Disposing there.
            /// </summary>
            private void LightVolumeComponent_Disposing()
            {
                lightMaskMaterial?.Dispose();
                lightMaskMaterial = null;

                lightingMaterial?.Dispose();
                lightingMaterial = null;
            }

            /// <summary>
            /// With framebuffer fetch the path is
            /// "StandardDeferredLight.LightMask.SinglePass.bdae", otherwise
            /// "StandardDeferredLight.LightMask.bdae".
            /// </summary>
            public static string LightMaskMaterialPath
            {
                get
                {
                    if (lightMaskMaterialPath == null)
                    {
                        bool fetch = GraphicsSystem.QueryFeature(GraphicsSystem.VideoDriverFeature.SHADER_FRAMEBUFFER_FETCH);
                        lightMaskMaterialPath = "StandardDeferredLight.LightMask" + (fetch ? ".SinglePass" : string.Empty) + ".bdae";
                    }

                    return lightMaskMaterialPath;
                }
            }

            public static string DeferredLightMaterialPath
            {
                get
                {
                    if (deferredLightMaterialPath == null)
                    {
                        bool fetch = GraphicsSystem.QueryFeature(GraphicsSystem.VideoDriverFeature.SHADER_FRAMEBUFFER_FETCH);
                        deferredLightMaterialPath = "StandardDeferredLight" + (fetch ? ".SinglePass" : string.Empty) + ".bdae";
                    }

                    return deferredLightMaterialPath;
                }
            }

            /// <summary>
            /// Technique is abstract, so the subclass's name is read here. Subclasses that call
            /// base.OnCreate first can then fetch their own parameters from lightingMaterial.
            /// </summary>
            protected override void OnCreate()
            {
                lightMaskMaterial = Material.FromFile(LightMaskMaterialPath, string.Empty);
                lightingMaterial = Material.FromFile(DeferredLightMaterialPath, string.Empty);
                lightingMaterial.CurrentTechnique = Technique;

                lightIntensityParam = lightingMaterial.GetParameter("LightIntensity");
                lightColorParam = lightingMaterial.GetParameter("LightColor");
                lightPositionParam = lightingMaterial.GetParameter("LightPosition");
                lightDirectionParam = lightingMaterial.GetParameter("LightDirection");
                lightPointRadiusParam = lightingMaterial.GetParameter("LightPointRadius");
                lightConeParam = lightingMaterial.GetParameter("LightCone");
                lightFalloffRadiusParam = lightingMaterial.GetParameter("LightFalloffRadius");
                lightSpecularAmountParam = lightingMaterial.GetParameter("LightSpecularAmount");
                UVToViewSpaceMulAddParam = lightingMaterial.GetParameter("UVToViewSpaceMulAdd");
                Disposing += LightVolumeComponent_Disposing;
            }

            /// <summary>
            /// Rebuilds mesh parts for the given falloff radius; called from Update before the
            /// parameters are set.
            /// </summary>
            protected abstract void UpdateGeometry(float falloffRadius);

            /// <summary>
            /// Takes the reciprocals of the projection's two diagonal scale entries. For a
            /// perspective projection with a 90° vertical field of view and aspect 2, [1,1] is 1
            /// and [0,0] is 0.5, giving (2, 1).
            /// </summary>
            protected void UpdateGeneralParameters(Matrix4 proj)
            {
                float width = 1.0f / proj[0, 0];
                float height = 1.0f / proj[1, 1];
                UVToViewSpaceMulAddParam.SetValue(new Vector2(width, height));
            }

            /// <summary>
            /// Position goes into view space by multiplying the view matrix with the homogeneous
            /// point (w = 1) and keeping XYZ. Specular uses EffectiveSpecularAmount here, while the
            /// global arrays use SpecularAmount.
            /// </summary>
            protected virtual void UpdateLightParameters(Matrix4 view, float falloffRadius)
            {
                lightIntensityParam.SetValue(Light.LightIntensity);
                lightColorParam.SetValue(Light.LightColor.ToLinearGamma().ToVector3());
                lightPositionParam.SetValue((view * new Vector4(Light.GameObject.WorldPosition, 1)).XYZ);
                lightFalloffRadiusParam.SetValue(falloffRadius);
                lightSpecularAmountParam.SetValue(Light.EffectiveSpecularAmount);
            }

            /// <summary>
            /// Falloff is the smaller of the threshold radius and LightRadius; 7 and 10 give 7.
            /// Geometry is built in local space, and the volume object then copies the light's
            /// world position and rotation so the mesh follows the light. With no light, parts are
            /// cleared and culling always fails.
            /// </summary>
            public virtual void Update(Matrix4 view, Matrix4 proj, float radiusThreshold)
            {
                if (Light != null)
                {
                    float falloffRadius = GameMath.Min(Light.GetThresholdRadius(radiusThreshold), Light.LightRadius);
                    UpdateGeometry(falloffRadius);
                    UpdateGeneralParameters(proj);
                    UpdateLightParameters(view, falloffRadius);
                    this.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_FRUSTUM_BOX);
                    this.GameObject.WorldPosition = Light.GameObject.WorldPosition;
                    this.GameObject.WorldRotation = Light.GameObject.WorldRotation;
                }
                else
                {
                    ClearParts();
                    this.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_ALWAYS_FAIL);
                }
            }

            /// <summary>
            /// Technique name selected on lightingMaterial during OnCreate.
            /// </summary>
            protected abstract string Technique { get; }

            /// <summary>
            /// The system is looked up again on every access.
            /// </summary>
            protected ShadowMapSystem ShadowMapSystem => this.World.WorldComponents.GetComponent<ShadowMapSystem>();

            #endregion
        }

        /// <summary>
        /// Directional volume: a fullscreen quad, so it has no radius-dependent geometry and no
        /// culling.
        /// </summary>
        public class DirectionalLightVolumeComponent : LightVolumeComponent
        {
            protected IMaterialParameter shadowMapBiasParam;
            protected IMaterialParameter shadowMapViewProjParam;
            protected IMaterialParameter shadowMapParam;

            protected override string Technique
            {
                get { return "Directional"; }
            }

            protected override void OnCreate()
            {
                base.OnCreate();

                // Simple fullscreen texture (for directional light mask)
                GeometryFactory.CreateFullscreenQuad(this, lightingMaterial, 1.0f);
                RenderingLayer = 1;

                // Shadow parameters are fetched after base.OnCreate has loaded lightingMaterial.
                shadowMapBiasParam = lightingMaterial.GetParameter("shadowMapBias");
                shadowMapViewProjParam = lightingMaterial.GetParameter("shadowMapViewProj");
                shadowMapParam = lightingMaterial.GetParameter("shadowMap");
            }

            protected override void UpdateGeometry(float fallOffRadius)
            {
                // Do nothing (fullscreen quad)
            }

            protected override void UpdateLightParameters(Matrix4 view, float falloffRadius)
            {
                base.UpdateLightParameters(view, falloffRadius);

                // Directional light specific parameters
                lightDirectionParam.SetValue(view * Vector3.Normalize(-Light.GameObject.Up));

                // Shadows are used only when the mode is ShadowMap, the system exists and is
                // active, and a map is registered for this light. The bias vector packs constant
                // then normal bias. The inverse view maps view-space positions back to world space
                // before the first cascade's receiver matrix. Otherwise the ShadowMapped modifier
                // is switched off.
                ShadowMapSystem shadowSystem = this.ShadowMapSystem;
                bool shadowMapped = Light.ShadowMode == LightComponent.EShadowMode.ShadowMap && shadowSystem != null && shadowSystem.Active;
                if (shadowMapped)
                {
                    if (shadowSystem.LightShadowMaps.TryGetValue(Light, out LightShadowMap shadowMap))
                    {
                        CascadedLightShadowMap cascadedShadowMap = shadowMap as CascadedLightShadowMap;
                        LightComponent light = shadowMap.Light;
                        Matrix4.Invert(view, out var invView);
                        shadowMapBiasParam.SetValue(new Vector2(light.ShadowConstantBias, light.ShadowNormalBias));
                        shadowMapViewProjParam.SetValue(invView * cascadedShadowMap.Cascades[0].GetReceiverMatrix());
                        shadowMapParam.SetValue(cascadedShadowMap.Target.DepthTexture);
                        shadowMap.NeedRefresh = true;
                    }
                    else
                    {
                        shadowMapped = false;
                    }
                }

                lightingMaterial.TechniqueModifiers["ShadowMapped"].Enabled = shadowMapped;
            }

            /// <summary>
            /// Replaces the base Update: no geometry rebuild, an infinite falloff, no transform
            /// copy, and culling off because the quad covers the screen.
            /// </summary>
            public override void Update(Matrix4 view, Matrix4 proj, float radiusThreshold)
            {
                if (Light != null)
                {
                    // No small-light culling
                    UpdateGeneralParameters(proj);
                    UpdateLightParameters(view, float.PositiveInfinity);
                    this.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_OFF);
                }
                else
                {
                    this.SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_ALWAYS_FAIL);
                }
            }
        }

        /// <summary>
        /// Point volume: two spheres sized to the falloff radius, one with the mask material and
        /// one with the lighting material.
        /// </summary>
        public class PointLightVolumeComponent : LightVolumeComponent
        {
            protected override string Technique
            {
                get { return "Point"; }
            }

            /// <summary>
            /// Radius the current spheres were built for; it starts at 0, so the first update with
            /// a nonzero radius builds them.
            /// </summary>
            private float prevRadius = 0.0f;

            protected override void UpdateGeometry(float fallOffRadius)
            {
                // The mesh is rebuilt only when the radius differs exactly from the last build,
                // which avoids regenerating it every frame.
                if (fallOffRadius != prevRadius)
                {
                    float occluderFactor = 1.0f / GameMath.Cos(Angle.Tau / 32.0f); // Compensate for the tessellated mesh slightly underestimating the radius

                    // Create multipart mesh for light properties
                    float sphereSize = fallOffRadius * occluderFactor;
                    ClearParts();
                    // Tau/32 is 11.25°, whose cosine is about 0.9808, giving a factor of about
                    // 1.0196; a falloff of 10 yields spheres of radius about 10.2.
                    GeometryFactory.CreateSphere(this, Vector3.Zero, sphereSize, Color32.White, lightMaskMaterial, 16, 16);
                    GeometryFactory.CreateSphere(this, Vector3.Zero, sphereSize, Color32.White, lightingMaterial, 16, 16);
                    prevRadius = fallOffRadius;
                }
            }

            protected override void UpdateLightParameters(Matrix4 view, float falloffRadius)
            {
                base.UpdateLightParameters(view, falloffRadius);

                // Adds the point radius on top of the shared parameters.
                lightPointRadiusParam.SetValue((Light as PointLightComponent).PointRadius);
            }
        }

        public class SpotLightVolumeComponent : LightVolumeComponent
        {
            /// <summary>
            /// Last radius and cone angles used to build the mesh; a change in any of them triggers
            /// a rebuild.
            /// </summary>
            private float prevRadius = 0.0f;
            private Angle prevInnerConeAngle = Angle.FromRadians(0);
            private Angle prevOuterConeAngle = Angle.FromRadians(0);

            protected IMaterialParameter shadowMapBiasParam;
            protected IMaterialParameter shadowMapViewProjParam;
            protected IMaterialParameter shadowMapParam;

            protected override string Technique
            {
                get { return "Spot"; }
            }

            protected override void OnCreate()
            {
                base.OnCreate();

                shadowMapBiasParam = lightingMaterial.GetParameter("shadowMapBias");
                shadowMapViewProjParam = lightingMaterial.GetParameter("shadowMapViewProj");
                shadowMapParam = lightingMaterial.GetParameter("shadowMap");
            }

            protected override void UpdateGeometry(float fallOffRadius)
            {
                SpotLightComponent light = Light as SpotLightComponent;
                if (fallOffRadius != prevRadius || light.InnerConeAngle != prevInnerConeAngle || light.OuterConeAngle != prevOuterConeAngle)
                {
                    ClearParts();

                    float radius;
                    // Base radius is falloff times tan of half the outer angle; an outer angle of
                    // 90° with falloff 10 gives 10, about 10.2 after the factor. The cone runs
                    // from its apex at the origin down to -Y times falloff, matching the light's
                    // -Up direction once the volume copies the light's rotation.
                    Angle halfAngle = light.OuterConeAngle * 0.5f;
                    radius = (fallOffRadius * (float)Math.Tan(halfAngle.Radians));
                    float occluderFactor = 1.0f / GameMath.Cos(Angle.Tau / 32.0f); // Compensate for the tessellated mesh slightly underestimating the radius

                    GeometryFactory.CreateCone(this, Vector3.Zero, Vector3.Down * fallOffRadius, 0.0f, radius * occluderFactor, true, Color32.Gray, lightMaskMaterial, 16, 1, false, 32);
                    GeometryFactory.CreateCone(this, Vector3.Zero, Vector3.Down * fallOffRadius, 0.0f, radius * occluderFactor, true, Color32.Gray, lightingMaterial, 16, 1, false, 32);

                    prevRadius = fallOffRadius;
                    prevInnerConeAngle = light.InnerConeAngle;
                    prevOuterConeAngle = light.OuterConeAngle;
                }
            }

            /// <summary>
            /// Cone cosines are packed as in the global arrays, inner first. The shadow logic is
            /// the same as for the directional volume.
            /// </summary>
            protected override void UpdateLightParameters(Matrix4 view, float fallOffRadius)
            {
                base.UpdateLightParameters(view, fallOffRadius);

                SpotLightComponent light = Light as SpotLightComponent;
                lightDirectionParam.SetValue(view * Vector3.Normalize(-Light.GameObject.Up));
                lightConeParam.SetValue(new Vector2(GameMath.Cos(light.InnerConeAngle / 2), GameMath.Cos(light.OuterConeAngle / 2)));

                ShadowMapSystem shadowSystem = this.ShadowMapSystem;
                bool shadowMapped = Light.ShadowMode == LightComponent.EShadowMode.ShadowMap && shadowSystem != null && shadowSystem.Active;
                if (shadowMapped)
                {
                    if (shadowSystem.LightShadowMaps.TryGetValue(Light, out LightShadowMap shadowMap))
                    {
                        CascadedLightShadowMap cascadedShadowMap = shadowMap as CascadedLightShadowMap;
                        LightComponent lightSMap = shadowMap.Light;
                        Matrix4.Invert(view, out var invView);
                        shadowMapBiasParam.SetValue(new Vector2(lightSMap.ShadowConstantBias, lightSMap.ShadowNormalBias));
                        shadowMapViewProjParam.SetValue(invView * cascadedShadowMap.Cascades[0].GetReceiverMatrix());
                        shadowMapParam.SetValue(cascadedShadowMap.Target.DepthTexture);
                        shadowMap.NeedRefresh = true;
                    }
                    else
                    {
                        shadowMapped = false;
                    }
                }

                lightingMaterial.TechniqueModifiers["ShadowMapped"].Enabled = shadowMapped;
            }
        }

        /// <summary>
        /// Linear volume: a capped cylinder around the tube, extended by the falloff past both
        /// ends.
        /// </summary>
        public class LinearLightVolumeComponent : LightVolumeComponent
        {
            /// <summary>
            /// NaN compares unequal to any value, so the first UpdateGeometry call always builds
            /// the mesh.
            /// </summary>
            private Vector3 prevStartPosition = Vector3.NaN;
            private Vector3 prevEndPosition = Vector3.NaN;
            private float prevRadius = 0.0f;

            protected override string Technique
            {
                get { return "Linear"; }
            }

            protected override void UpdateGeometry(float fallOffRadius)
            {
                LinearLightComponent light = Light as LinearLightComponent;
                if (light.StartPosition != prevStartPosition || light.EndPosition != prevEndPosition || fallOffRadius != prevRadius)
                {
                    ClearParts();

                    // Built in the light's object space. With start (0,0,0), end (2,0,0) and
                    // falloff 1, the cylinder runs from (-1,0,0) to (3,0,0) with a radius of about
                    // 1.02.
                    Vector3 tubeDir = (light.EndPosition - light.StartPosition);
                    tubeDir.Normalize();

                    float occluderFactor = 1.0f / GameMath.Cos(Angle.Tau / 32.0f); // Compensate for the tessellated mesh slightly underestimating the radius

                    float size = fallOffRadius * occluderFactor;
                    GeometryFactory.CreateCone(this, light.StartPosition - tubeDir * fallOffRadius, light.EndPosition + tubeDir * fallOffRadius, size, size, true, Color32.White, lightMaskMaterial, 16, 1, false, 32);
                    GeometryFactory.CreateCone(this, light.StartPosition - tubeDir * fallOffRadius, light.EndPosition + tubeDir * fallOffRadius, size, size, true, Color32.White, lightingMaterial, 16, 1, false, 32);

                    prevStartPosition = light.StartPosition;
                    prevEndPosition = light.EndPosition;
                    prevRadius = fallOffRadius;
                }
            }

            protected override void UpdateLightParameters(Matrix4 view, float fallOffRadius)
            {
                base.UpdateLightParameters(view, fallOffRadius);

                // Replaces the base position with the world-space start point in view space.
                // Direction is the view-transformed, unnormalized segment, the same layout as in
                // the global arrays.
                LinearLightComponent light = (Light as LinearLightComponent);
                Vector3 start = light.GameObject.ObjectToWorld(light.StartPosition);
                Vector3 end = light.GameObject.ObjectToWorld(light.EndPosition);
                lightPositionParam.SetValue((view * new Vector4(start, 1)).XYZ);
                lightDirectionParam.SetValue(view * (end - start));
                lightPointRadiusParam.SetValue(light.TubeRadius);
            }
        }

        #endregion
    }
}

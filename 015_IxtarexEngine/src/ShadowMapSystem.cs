/*
 * Keeps one shadow map per shadow-casting directional or spot light in a concurrent dictionary
 * keyed by the light. Lights join through OnCreate and OnComponentAdded, leave through
 * OnComponentRemoved, and a light's own shadow-setting change adds or drops its map. Creation and
 * disposal of maps are queued onto the render context, while removal from the dictionary happens
 * at once on the calling thread. Each frame OnBeforeRender updates every map and Render draws only
 * those flagged NeedRefresh. A nested singleton pushes one cascaded map, or a 32×32 default depth
 * target, into global material parameters.
 */
namespace Ixtarex.Engine
{
    using global::System.Collections.Concurrent;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using Aspects;
    using Util;
    using Templates;

    [ComponentSystem(ComponentSystemCreationMode.Always)]
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Shadow Map System", true)]
    public class ShadowMapSystem : ComponentSystem
    {
        /// <summary>
        /// Raised after ShadowDefaultResolution or ShadowFormat is set, even if the value is
        /// unchanged.
        /// </summary>
        public Action OnShadowSettingChanged;

        private int shadowDefaultResolution = 1024;
        [Category("Settings")]
        public int ShadowDefaultResolution
        {
            get => shadowDefaultResolution;
            set
            {
                shadowDefaultResolution = value;
                OnShadowSettingChanged?.Invoke();
            }
        }
        private DepthFormat shadowFormat = DepthFormat.Depth16;
        [Category("Settings")]
        public DepthFormat ShadowFormat
        {
            get => shadowFormat;
            set
            {
                shadowFormat = value;
                OnShadowSettingChanged?.Invoke();
            }
        }

        [Category("Settings")]
        public bool BakeConstantBiasInReceiverMatrix { get; set; } = true;

        /// <summary>
        /// A ConcurrentDictionary, since entries are added on the render context but removed from
        /// whichever thread unbinds a light.
        /// </summary>
        private ConcurrentDictionary<LightComponent, LightShadowMap> lightShadowMaps = new ConcurrentDictionary<LightComponent, LightShadowMap>();

        /// <summary>
        /// Disposes every stored map, skipping null values, and then empties the dictionary.
        /// </summary>
        private void ReleaseResources()
        {
            foreach (var lightShadowMap in lightShadowMaps)
            {
                lightShadowMap.Value?.Dispose();
            }
            lightShadowMaps.Clear();
        }

        private void AddLight(LightComponent light)
        {
            // Subscribed before the shadow check, so a light without a shadow map now can still
            // gain one later through the handler.
            light.OnShadowSettingChanged += LightComponent_OnShadowSettingChanged;

            if (light.HasShadowMap())
            {
                // The map is built on the render context, so its entry appears only once that
                // queued work runs.
                GameApplication.Instance.RenderContext.Run(() =>
                {
                    lightShadowMaps.AddOrUpdate(light, (LightComponent l) =>
                    {
                        return CreateLightShadowMap(l);
                    }, (l, s) =>
                    {
                        return s;
                    });
                });
            }
        }

        /// <summary>
        /// Directional and spot lights get a cascaded map; any other light type yields null, and
        /// that null is still stored by the callers.
        /// </summary>
        protected virtual LightShadowMap CreateLightShadowMap(LightComponent light)
        {
            LightShadowMap shadowMap = null;
            switch (light.GetLightType())
            {
                case LightComponent.LightType.Directional:
                case LightComponent.LightType.Spot:
                    shadowMap = new CascadedLightShadowMap(this, light);
                    break;
            }

            return shadowMap;
        }

        protected override void OnCreate()
        {
            // These two groups decide which components the system is bound to and therefore which
            // lights ever reach AddLight.
            AddGroup<DirectionalLightComponent>();
            AddGroup<SpotLightComponent>();

            foreach (Component component in Components)
            {
                AddLight(component as LightComponent);
            }
        }

        protected override void OnDestroy()
        {
            // The base teardown runs first, then all maps are disposed on the render context.
            base.OnDestroy();
            GameApplication.Instance.RenderContext.Run(() =>
            {
                ReleaseResources();
            });
        }

        /// <summary>Called every time a new component is bind to this system</summary>
        protected override void OnComponentAdded(Component component, ComponentGroup group)
        {
            AddLight(component as LightComponent);
        }
        /// <summary>Called every time a component bind to this system is unbind</summary>
        protected override void OnComponentRemoved(Component component, ComponentGroup group)
        {
            // The entry leaves the dictionary at once, so later frames stop touching it, while
            // Dispose waits for the render context.
            var light = component as LightComponent;
            light.OnShadowSettingChanged -= LightComponent_OnShadowSettingChanged;
            if (lightShadowMaps.TryRemove(light, out var shadowMap))
            {
                GameApplication.Instance.RenderContext.Run(() =>
                {
                    shadowMap?.Dispose();
                });
            }
        }

        public void LightComponent_OnShadowSettingChanged(LightComponent light)
        {
            // A light that now casts shadows gains a map only if it has none, and one that no
            // longer casts shadows loses its map.
            if (light.HasShadowMap())
            {
                if (!lightShadowMaps.ContainsKey(light))
                {
                    GameApplication.Instance.RenderContext.Run(() =>
                    {
                        lightShadowMaps.AddOrUpdate(light, (LightComponent l) =>
                        {
                            return CreateLightShadowMap(l);
                        }, (l, s) =>
                        {
                            return s;
                        });
                    });
                }
            }
            else
            {
                if (lightShadowMaps.TryRemove(light, out LightShadowMap lightShadowMap))
                {
                    GameApplication.Instance.RenderContext.Run(() =>
                    {
                        lightShadowMap?.Dispose();
                    });
                }
            }
        }

        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            // Every stored value is updated each frame, before Render decides which maps to draw.
            lightShadowMaps.ForEach(x => x.Value.Update(renderInfo));
        }
        public void Render(IRenderPassCreator passCreator)
        {
            if (Active)
            {
                foreach (var lightShadowMap in lightShadowMaps.Values)
                {
                    // A map is drawn only while flagged, and the flag is cleared right after, so
                    // it is drawn again only once something sets NeedRefresh again.
                    if (lightShadowMap.NeedRefresh)
                    {
                        lightShadowMap.Render(passCreator);
                        lightShadowMap.NeedRefresh = false;
                    }
                }
            }
        }

        /// <summary>
        /// The live dictionary itself is returned, so callers see later additions and removals.
        /// </summary>
        public ConcurrentDictionary<LightComponent, LightShadowMap> LightShadowMaps
        {
            get
            {
                return lightShadowMaps;
            }
        }

        /// <summary>
        /// Built lazily on the first read and shared by every ShadowMapSystem instance.
        /// </summary>
        private static LegacyShadowMapParametersSetter legacyParametersSetter;
        public static LegacyShadowMapParametersSetter LegacyParametersSetter
        {
            get
            {
                if (legacyParametersSetter == null)
                {
                    legacyParametersSetter = new LegacyShadowMapParametersSetter();
                }
                return legacyParametersSetter;
            }
        }

        /// <summary>
        /// Writes one light's shadow data into six global material parameters, or fills them with
        /// defaults when no shadow map applies.
        /// </summary>
        public class LegacyShadowMapParametersSetter
        {
            IMaterialParameter ShadowMapSampler;
            IMaterialParameter ShadowMapScale;
            IMaterialParameter ShadowMapOffsets;
            IMaterialParameter ShadowMapViewProj;
            IMaterialParameter ShadowMapDir;
            IMaterialParameter ShadowColor;
            RenderTarget DefaultTarget;

            /// <summary>
            /// Reuses a global parameter of that name if one is valid, otherwise registers it, so
            /// building a second setter does not add duplicates.
            /// </summary>
            private static IMaterialParameter GetOrAddGlobalParameter(string name, global::System.Type type, int count = 1)
            {
                var parameter = Material.GetGlobalParameter(name);
                if (!parameter.IsValid)
                {
                    parameter = Material.AddGlobalParameter(name, type, count);
                }
                return parameter;
            }

            public LegacyShadowMapParametersSetter()
            {
                ShadowMapSampler = GetOrAddGlobalParameter("ShadowMapSampler", typeof(Texture2D));
                ShadowMapScale = GetOrAddGlobalParameter("ShadowMapScale", typeof(Vector2));
                ShadowMapOffsets = GetOrAddGlobalParameter("ShadowMapOffsets", typeof(Vector2));
                ShadowMapViewProj = GetOrAddGlobalParameter("ShadowMapViewProj", typeof(Matrix4));
                ShadowMapDir = GetOrAddGlobalParameter("ShadowMapDir", typeof(Vector3));
                ShadowColor = GetOrAddGlobalParameter("ShadowColor", typeof(Vector3));

                DefaultTarget = new RenderTarget(32, 32, Array.Empty<PixelFormat>(), DepthFormat.Depth32f, RenderTargetOptions.DepthTexture);
            }

            /// <summary>
            /// A null map leaves the parameters as they were.
            /// </summary>
            public void SetParameters(CascadedLightShadowMap shadowMap)
            {
                if (shadowMap != null)
                {
                    var target = shadowMap.Target.DepthTexture;
                    var light = shadowMap.Light;

                    ShadowMapSampler.SetValue(target);
                    // Texel size of the depth texture, e.g. a 1024×1024 map gives (1/1024,
                    // 1/1024).
                    ShadowMapScale.SetValue(new Vector2(1.0f / target.Width, 1.0f / target.Height));
                    // Packs the light's constant bias in x and normal bias in y.
                    ShadowMapOffsets.SetValue(new Vector2(light.ShadowConstantBias, light.ShadowNormalBias));
                    ShadowMapDir.SetValue(shadowMap.LightDirection);

                    // Only the first cascade's receiver matrix is passed on.
                    ShadowMapViewProj.SetValue(shadowMap.Cascades[0].GetReceiverMatrix());
                    ShadowColor.SetValue(Vector3.Zero);
                }
            }
            public void SetDefaultParameters()
            {
                ShadowMapSampler.SetValue(DefaultTarget.DepthTexture);
                // The 32×32 default target gives (1/32, 1/32).
                ShadowMapScale.SetValue(new Vector2(1.0f / DefaultTarget.DepthTexture.Width, 1.0f / DefaultTarget.DepthTexture.Height));
                ShadowMapOffsets.SetValue(Vector2.Zero);
                // Default direction points straight down, with zero bias offsets and an identity
                // view-projection.
                ShadowMapDir.SetValue(-Vector3.Up);

                ShadowMapViewProj.SetValue(Matrix4.Identity);
                ShadowColor.SetValue(Vector3.Zero);
            }
        }
    }
}

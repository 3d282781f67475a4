using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// LightComponent classes implement different kinds of light sources.
    /// You should choose the appropriate type for the kind of lighting you want to use
    /// from the derived classes.
    /// </summary>
    [Scriptable]
    [KeepInHeadlessMode(false)]
    public abstract class LightComponent : SceneNodeComponent, IFastAccess
    {
        
        #region Basic properties

        /// <value>The color of the light.</value>
        [Category("General")]
        public virtual Color LightColor
        {
            // Both accessors go to native code on every call. The getter returns a fresh copy, so
            // changing a field of the returned Color has no effect on the light.
            get { return GetLightColor(); }
            set
            {
                SetLightColor(value);
            }
        }

        /// <value>The radius of the light.</value>
        [Category("General")]
        public float LightRadius
        {
            get { return GetLightRadius(); }
            set
            {
                SetLightRadius(value);
            }
        }

        /// <value>The intensity of the light. In Lights, the luminosity of the LightColor property 
        /// is modulated with an intensity.</value>
        [Category("General")]
        public virtual float LightIntensity
        {
            get { return GetLightIntensity(); }
            set
            {
                SetLightIntensity(value);
            }
        }

        /// <value>The intensity of the light that will reach radiosity. In Lights, the luminosity of the LightColor property 
        /// is modulated with an intensity multiplier.</value>
        [Category("General")]
        public float RadiosityMultiplier
        {
            get { return GetRadiosityMultiplier(); }
            set
            {
                SetRadiosityMultiplier(value);
            }
        }

        /// <summary>
        /// Whether this light casts shadows or not. If this property is true, the rendering engine
        /// renders that shadow depth textures for this light and queries these per pixel,
        /// which is very expensive on the GPU. Shadow maintenance also costs a lot of performance on the CPU.
        /// Use the CastShadows property with discretion.
        /// </summary>
        [Category("General")]
        public bool CastShadows
        {
            get { return GetCastShadows(); }
            set
            {
                SetCastShadows(value);
            }
        }

        /// <summary>
        /// Whether the light has priority. Light priorities fixes lighting issues which occurs when
        /// you have a crowded scene. If you set priorities, only a certain number of priority lights
        /// will suround an object. This will prevent the object to pop colors. Making two lights priority
        /// in your scene is already nice.
        /// </summary>
        [Category("General")]
        public bool HasPriority { get; set; }


        /// <value>
        /// Whether the light is used as is (static) or augmented with a dynamic contribution
        /// from other static lights at run-time.
        /// </value>
        [Category("General")]
        public virtual Usage LightUsage
        {
            // Shadow listeners are told about changes in usage as well, since the Usage values
            // choose between a light-mask technique and shadow maps. The event fires on every
            // assignment, even when the value is unchanged.
            set
            {
                lightUsage = value;

                if (OnShadowSettingChanged != null)
                {
                    OnShadowSettingChanged(this);
                }
            }

            get { return lightUsage; }
        }
        private Usage lightUsage;

        /// <summary>
        /// Uses a null scene node pointer. Any setup that relies on one is left to the base class.
        /// </summary>
        public LightComponent() : this(IntPtr.Zero)
        {
        }

        /// <summary>
        /// The setters below write through to native code via Self, so they run after the base
        /// constructor has set up the scene node. The LightUsage assignment also raises
        /// OnShadowSettingChanged, but no listener can be attached yet at this point.
        /// </summary>
        public LightComponent(IntPtr sceneNode) : base(sceneNode)
        {
            // These four values live only on the native side. Assigning them here is what gives a
            // new light its defaults, and there are no managed field initializers for them.
            LightColor = Color.White;
            LightRadius = 25.0f;
            LightIntensity = 1.0f;
            RadiosityMultiplier = 1.0f;
            HasPriority = false;
            // Unlike the others, usage is a managed field, so this both stores it and goes through
            // the notifying setter.
            LightUsage = Usage.Static;
        }

        #endregion Basic properties

        #region Specular properties

        private bool specularEnabled = true;
        /// <value>
        /// Whether this light should affect specularly.
        /// </value>
        [Category("800.Advanced(Collapsed)")]
        [Experimental(
            "That property should only be used if a proper geometric\n" +
            "representation of the light exists and is reflected.\n" +
            "Failing to have a proper reflection will render the\n" +
            "surrounding materials unrealistically rough.")]
        public bool SpecularEnabled
        {
            // NotifySet raises the property-change notification through the aspect helper, unlike
            // the shadow setters, which use OnShadowSettingChanged.
            set { this.NotifySet(ref specularEnabled, value); }
            get { return specularEnabled; }
        }

        private float specularAmount = 1.0f;
        /// <value>
        /// The amount of specularity of light. This has no physical meaning, use with discretion.
        /// </value>
        [Category("800.Advanced(Collapsed)")]
        [Experimental(
            "Using that property is a hack and should be avoided as much as possible\n" +
            "as it will render surounding materials perceptibly unrealistic.\n" +
            "This property might become deprecated in the future.")]
        [Range(0, 1)]
        public float SpecularAmount
        {
            set { this.NotifySet(ref specularAmount, value); }
            get { return specularAmount; }
        }

        /// <summary>
        /// The value renderers should read. It is forced to 0 when specular is disabled, so that
        /// SpecularAmount keeps its setting and comes back when specular is re-enabled.
        /// </summary>
        public float EffectiveSpecularAmount
        {
            get
            {
                // This check comes first, so a disabled light reports 0 whatever the amount is,
                // even outside [0, 1].
                if (!SpecularEnabled)
                    return 0.0f;

                return SpecularAmount;
            }
        }

        #endregion Specular properties

        #region Bounding box and attenuation

        /// <summary>
        /// Return the contribution of the light to a specific point. The contribution of a light at a point in space change on the type of the light.
        /// The final weight is used to sort lights and affect difuse/specular lights. Directional lights should have contribution of 1.0. Each type of
        /// lights needs to implement Contribution() according
        /// to its formula.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <returns>The light's intensity times its color luminosity, divided by the squared distance to the position.</returns>
        public virtual float Contribution(Vector3 position)
        {
            // Falls off with the inverse square of distance: intensity 2 and luminosity 0.5 at
            // distance 2 give 1 / 4 = 0.25. At the light's own position the squared distance is
            // zero, so the float division yields infinity, or NaN when the numerator is also zero.
            // This reads GameObject.WorldPosition and both native-backed properties on each call.
            return (LightIntensity * LightColor.Luminosity) / Vector3.DistanceSq(position, GameObject.WorldPosition);
        }

        /// <summary>
        /// Compute the distance from the light center at which the light contribution should stop.
        /// </summary>
        public virtual float GetThresholdRadius(float threshold)
        {
            // The peak brightness the light can reach, in the same units as the numerator of
            // Contribution.
            float topValue = LightColor.Luminosity * LightIntensity;

            // Written as a negated comparison so that zero, negative and NaN thresholds all return
            // infinity before the division below can divide by zero or produce NaN.
            if (!(threshold > 0.0f)) 
                return float.PositiveInfinity;

            // Inverts the falloff of Contribution with a bias, solving (top - threshold) / r^2 =
            // threshold. With top = 10 and threshold = 1 this gives sqrt(9 / 1) = 3. When top <=
            // threshold the radius is 0, and the Max keeps Sqrt from seeing a negative value.
            return GameMath.Sqrt(GameMath.Max(topValue - threshold, 0.0f) / threshold);
        }
        public override AxisBox3 WorldBoundingBox
        {
            // Base lights report an empty box, so they add nothing to bounding-volume queries
            // unless a derived type overrides this.
            get { return AxisBox3.Empty; }
        }
        #endregion Bounding box and attenuation

        #region Shadows
        [Category("Shadow")]
        public EShadowMode ShadowMode
        {
            // Like the other shadow setters, this stores the value first and then raises
            // OnShadowSettingChanged, so listeners read the new value from this instance. It
            // raises on every set and does no equality check.
            set
            {
                shadowMode = value;

                if (OnShadowSettingChanged != null)
                {
                    OnShadowSettingChanged(this);
                }
            }
            get { return shadowMode; }
        }

        /// <summary>
        /// Resolution of the shadow map for this light.
        /// </summary>
        [Category("Shadow")]
        public int ShadowResolution
        {
            // No validation is done, so zero, negative or non-power-of-two sizes pass straight to
            // listeners. The default is 512.
            set
            {
                shadowResolution = value;
                if (OnShadowSettingChanged != null)
                {
                    OnShadowSettingChanged(this);
                }
            }
            get { return shadowResolution; }
        }

        /// <summary>
        /// ShadowProjection, UseLISPSM and both biases are auto-properties, so changing them never
        /// raises OnShadowSettingChanged. Anything that caches shadow state must poll these itself.
        /// </summary>
        [Category("Shadow")]
        public ProjectionMethod ShadowProjection { get; set; } = ProjectionMethod.CloseFit;

        /// <summary>
        /// Whether LISPSM is enabled for this light. LISPSM remaps the shadow maps to better match the camera facing direction. If the sun is facing the camera directly,
        /// the shadow will be broken to be contained into the camera plane direction. The cost of LISPSM is not too high and looks great, but might create flickering issues on iOS.
        /// </summary>
        [Category("Shadow")]
        public bool UseLISPSM { get; set; } = false;

        /// <summary>
        /// Maximum shadow distance for this light.
        /// </summary>
        [Category("Shadow")]
        public float ShadowDistance
        {
            set
            {
                shadowDistance = value;
                if (OnShadowSettingChanged != null)
                {
                    OnShadowSettingChanged(this);
                }
            }
            get { return shadowDistance; }
        }

        /// <summary>
        /// Cascade count, only for single drectional light!
        /// </summary>
        [Category("Shadow")][Range(1.0f, 4.0f)]
        public int ShadowCascadeCount
        {
            // The Range attribute declares 1 to 4, but the setter itself does not clamp. Values
            // outside that range are stored and raised as they are.
            set
            {
                shadowCascadeCount = value;
                if (OnShadowSettingChanged != null)
                {
                    OnShadowSettingChanged(this);
                }
            }
            get { return shadowCascadeCount; }
        }

        [Category("Shadow")]
        public float ShadowConstantBias { get; set; } = 0.05f;

        [Category("Shadow")]
        public float ShadowNormalBias { get; set; } = 0.08f;

        [Category("Shadow")]
        public float ShadowNearPlane
        {
            set
            {
                shadowNearPlane = value;
                if (OnShadowSettingChanged != null)
                {
                    OnShadowSettingChanged(this);
                }
            }
            get { return shadowNearPlane; }
        }

        protected EShadowMode shadowMode;

        private int shadowResolution = 512;
        private float shadowDistance = 16.0f;
        private int shadowCascadeCount = 1;
        protected float shadowNearPlane = 0.0f;
        /// <summary>
        /// A public multicast delegate field, so any holder may replace or clear the entire
        /// invocation list. The setters take a null check and then invoke, reading the field twice.
        /// </summary>
        public Action<LightComponent> OnShadowSettingChanged;
        #endregion Shadows

        #region Native

        protected override void ConstructNative()
        {
            // The true argument is passed to InitSelf alongside the new native object. What it
            // controls is decided in InitSelf.
            InitSelf(LightComponent_Construct(), true);
        }

        public LightType GetLightType()
        {
            return LightComponent_GetLightType(((INativeReference)this).Self);
        }

        protected void SetLightType_private(LightType lightType)
        {
            LightComponent_SetLightType_private(((INativeReference)this).Self, lightType);
        }

        /// <summary>
        /// The native call writes the result through the pointer into this stack local. The local
        /// is copied out on return, and the pointer is never kept.
        /// </summary>
        protected unsafe Vector3 GetDirection_private()
        {
            IntPtr self = ((INativeReference)this).Self;
            Vector3 direction = default(Vector3);
            LightComponent_GetDirection_private(self, (IntPtr)(&direction));
            return direction;
        }

        /// <summary>
        /// Native code fills the zero-initialised local through its address, so the struct layout
        /// must match the native Color.
        /// </summary>
        public unsafe Color GetLightColor()
        {
            IntPtr self = ((INativeReference)this).Self;
            Color color = default(Color);
            LightComponent_GetLightColor(self, (IntPtr)(&color));
            return color;
        }

        /// <summary>
        /// The color is passed by address to a stack copy, which is valid only for the length of
        /// the call.
        /// </summary>
        public unsafe void SetLightColor(Color color)
        {
            IntPtr self = ((INativeReference)this).Self;
            LightComponent_SetLightColor(self, (IntPtr)(&color));
        }

        public float GetLightRadius()
        {
            return LightComponent_GetLightRadius(((INativeReference)this).Self);
        }

        public void SetLightRadius(float radius)
        {
            LightComponent_SetLightRadius(((INativeReference)this).Self, radius);
        }

        public float GetLightIntensity()
        {
            return LightComponent_GetLightIntensity(((INativeReference)this).Self);
        }

        public void SetLightIntensity(float intensity)
        {
            LightComponent_SetLightIntensity(((INativeReference)this).Self, intensity);
        }

        public float GetRadiosityMultiplier()
        {
            return LightComponent_GetRadiosityMultiplier(((INativeReference)this).Self);
        }

        public void SetRadiosityMultiplier(float multiplier)
        {
            LightComponent_SetRadiosityMultiplier(((INativeReference)this).Self, multiplier);
        }

        public bool GetCastShadows()
        {
            return LightComponent_GetCastShadows(((INativeReference)this).Self);
        }

        /// <summary>
        /// U1 marshals the bool as a single byte, matching the one-byte native declaration below.
        /// The default four-byte Win32 BOOL would not match it.
        /// </summary>
        public void SetCastShadows([MarshalAs(UnmanagedType.U1)] bool castShadows)
        {
            LightComponent_SetCastShadows(((INativeReference)this).Self, castShadows);
        }

        public bool GetGenerateLightMask()
        {
            return LightComponent_GetGenerateLightMask(((INativeReference)this).Self);
        }

        public void SetGenerateLightMask([MarshalAs(UnmanagedType.U1)] bool generateLightMask)
        {
            LightComponent_SetGenerateLightMask(((INativeReference)this).Self, generateLightMask);
        }

        public bool GetDisableDirectLighting()
        {
            return LightComponent_GetDisableDirectLighting(((INativeReference)this).Self);
        }

        public void SetDisableDirectLighting([MarshalAs(UnmanagedType.U1)] bool disableDirectLighting)
        {
            LightComponent_SetDisableDirectLighting(((INativeReference)this).Self, disableDirectLighting);
        }

        public float GetPointRadius()
        {
            return LightComponent_GetPointRadius(((INativeReference)this).Self);
        }

        public void SetPointRadius(float pointRadius)
        {
            LightComponent_SetPointRadius(((INativeReference)this).Self, pointRadius);
        }

        public float GetConeAngle()
        {
            return LightComponent_GetConeAngle(((INativeReference)this).Self);
        }

        public void SetConeAngle(float coneAngle)
        {
            LightComponent_SetConeAngle(((INativeReference)this).Self, coneAngle);
        }

        public float GetInnerConeAngle()
        {
            return LightComponent_GetInnerConeAngle(((INativeReference)this).Self);
        }

        public void SetInnerConeAngle(float innerConeAngle)
        {
            LightComponent_SetInnerConeAngle(((INativeReference)this).Self, innerConeAngle);
        }

        public float GetDirectionalSpread()
        {
            return LightComponent_GetDirectionalSpread(((INativeReference)this).Self);
        }

        public void SetDirectionalSpread(float directionalSpread)
        {
            LightComponent_SetDirectionalSpread(((INativeReference)this).Self, directionalSpread);
        }

        public float GetAreaWidth()
        {
            return LightComponent_GetAreaWidth(((INativeReference)this).Self);
        }

        public void SetAreaWidth(float width)
        {
            LightComponent_SetAreaWidth(((INativeReference)this).Self, width);
        }

        public float GetAreaHeight()
        {
            return LightComponent_GetAreaHeight(((INativeReference)this).Self);
        }

        public void SetAreaHeight(float height)
        {
            LightComponent_SetAreaHeight(((INativeReference)this).Self, height);
        }

        /// <summary>
        /// Every entry point takes the native self pointer first and uses cdecl, and the name must
        /// match the export of the nativeengine library exactly.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "LightComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr LightComponent_Construct();

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetLightType", CallingConvention = CallingConvention.Cdecl)]
        private static extern LightType LightComponent_GetLightType(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetLightType_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetLightType_private(IntPtr self, LightType lightType);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetDirection_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_GetDirection_private(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetLightColor", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_GetLightColor(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetLightColor", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetLightColor(IntPtr self, IntPtr color);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetLightRadius", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetLightRadius(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetLightRadius", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetLightRadius(IntPtr self, float radius);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetLightIntensity", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetLightIntensity(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetLightIntensity", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetLightIntensity(IntPtr self, float intensity);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetRadiosityMultiplier", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetRadiosityMultiplier(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetRadiosityMultiplier", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetRadiosityMultiplier(IntPtr self, float multiplier);

        /// <summary>
        /// A one-byte return, to match native bool. Without it the upper bytes of the return
        /// register could be read as true.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "LightComponent_GetCastShadows", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool LightComponent_GetCastShadows(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetCastShadows", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetCastShadows(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool castShadows);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetGenerateLightMask", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool LightComponent_GetGenerateLightMask(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetGenerateLightMask", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetGenerateLightMask(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool generateLightMask);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetDisableDirectLighting", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool LightComponent_GetDisableDirectLighting(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetDisableDirectLighting", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetDisableDirectLighting(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool disableDirectLighting);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetPointRadius", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetPointRadius(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetPointRadius", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetPointRadius(IntPtr self, float pointRadius);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetConeAngle", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetConeAngle(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetConeAngle", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetConeAngle(IntPtr self, float coneAngle);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetInnerConeAngle", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetInnerConeAngle(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetInnerConeAngle", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetInnerConeAngle(IntPtr self, float innerConeAngle);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetDirectionalSpread", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetDirectionalSpread(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetDirectionalSpread", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetDirectionalSpread(IntPtr self, float directionalSpread);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetAreaWidth", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetAreaWidth(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetAreaWidth", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetAreaWidth(IntPtr self, float width);

        [DllImport("nativeengine", EntryPoint = "LightComponent_GetAreaHeight", CallingConvention = CallingConvention.Cdecl)]
        private static extern float LightComponent_GetAreaHeight(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "LightComponent_SetAreaHeight", CallingConvention = CallingConvention.Cdecl)]
        private static extern void LightComponent_SetAreaHeight(IntPtr self, float height);

        #endregion Native

        /// <summary>
        /// Shadow kind
        /// </summary>
        public enum EShadowMode
        {
            /// <value>No shadow access for the light.</value>
            NoShadow,
            /// <value>Default shadow mapping, using depth buffer.</value>
            ShadowMap,
        }

        /// <summary>
        /// Lighting usage
        /// </summary>
        public enum Usage
        {
            /// <value>Static lights. Use cheaper technique to fetch shadow on realtime light mask.</value>
            Static,
            /// <value>Dynamic lights. Use expensive shadow maps at light location.</value>
            Dynamic,
        }

        /// <summary>
        /// Lighting type
        /// </summary>
        public enum LightType
        {
            /// <summary>
            /// Read from and written to native code as the enum's underlying value, so the order of
            /// these members must match the native declaration.
            /// </summary>
            Point,
            Spot,
            Directional,
            Area,
            Linear,
        }
    }
}

/*
 * Specialises the directional light into a scene-wide dominant light that is not drawn as direct
 * light and instead feeds a global material parameter. Every change to colour or intensity, as
 * well as activation and deactivation, rewrites the global dominantLightIntensity value, so the
 * last instance to write it wins. Fast access covers LightUsage, LightColor and LightIntensity
 * here. Other names are deferred to the directional lookup, which puts directional tokens one
 * level up and scene-node tokens two levels up.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using Ixtarex.Templates;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
   
    [Component("Graphics/Lighting/Dominant Directional Light", true)]
    public partial class DominantDirectionalLightComponent : DirectionalLightComponent, IFastAccess
	{
        // [Graphics/Lighting/Dominant Directional Light] Default constructor
	    public DominantDirectionalLightComponent() : this(IntPtr.Zero )
        {
			// Set after the pointer constructor, so only default-constructed instances get
			// priority.
			HasPriority = true;
		}

		// [Graphics/Lighting/Dominant Directional Light] Constructor for unmanaged pointers
	    public DominantDirectionalLightComponent(IntPtr sceneNode) : base(sceneNode)
		{
            this.SetLightType_private(LightType.Directional);
            this.SetDisableDirectLighting(true);
            this.SetGenerateLightMask(true);
            LightUsage = Usage.Static;
            // This goes through the override setter, which already pushes black to the global
            // parameter during construction.
            LightColor = Color.Black;
		}
        
        // [Graphics/Lighting/Dominant Directional Light] LightUsage property
        [Browsable(false)]
        [TemplateIgnore]
        public Usage LightUsage
        {
            // A managed-only auto-property, hidden from the editor and ignored by templates.
            get;
            set;
        }

        // [Graphics/Lighting/Dominant Directional Light] LightColor property
        [Category("General")]
        public override Color LightColor
        {
           
            get
            {
                return base.LightColor;
            }
            
            set
            {
                // The colour is stored first, then the global parameter is rebuilt from it using
                // the current intensity.
                this.SetLightColor(value);
                ApplyIntensity(value, this.LightIntensity);
            }
        }

        // [Graphics/Lighting/Dominant Directional Light] LightIntensity property
        [Category("General")]
        public override float LightIntensity
        {
           
            get
            {
                return base.LightIntensity;
            }
            
            set
            {
                // Stores through the inherited property first, then rebuilds the global parameter
                // with the current colour.
                base.LightIntensity = value;
                ApplyIntensity(LightColor, value);
            }
        }

        
        /// <summary>
        /// Converts the colour to linear space and scales each channel by the intensity. A linear
        /// colour of (0.5, 0.2, 0) at intensity 2 becomes (1, 0.4, 0). Because the method is
        /// static, every instance writes the same global slot.
        /// </summary>
        private static void ApplyIntensity(Color color, float intensity)
        {
            Color val = color.ToLinearGamma();
            Material.GetGlobalParameter("dominantLightIntensity").SetValue(new Vector3(val.R * intensity, val.G * intensity, val.B * intensity));
        }


        public override void OnActivate()
        {
            base.OnActivate();

            // Deferred through the world context, so the value is applied later. The Destroyed
            // check skips the write if the component was destroyed before the posted callback ran.
            this.World.Context.Post((x) =>
            {
                if (!this.Destroyed)
                {
                    ApplyIntensity(LightColor, LightIntensity);
                }
            }, null);
		}

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            // Zeroes the global parameter so no dominant light remains applied while the component
            // is inactive.
            ApplyIntensity(Color.Black, 0.0f);
		}

        public override float Contribution(Vector3 position)
        {
            // Infinity ranks this light above any finite contribution from other lights.
            return float.PositiveInfinity;
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level > 0)
            {
                // Here base resolves to the directional class's hiding SetFastValueAtLevel, which
                // handles that class's tokens at level 0.
                base.SetFastValueAtLevel(token, level - 1, value);
                return ;
            }
            switch (token)
            {
                case 1 :
                    this.LightUsage = (Usage) value;
                    break;
                    
                case 2 :
                    this.LightColor = (Color) value;
                    break;
                    
                case 3 :
                    this.LightIntensity = (float) value;
                    break;
                    
                default :
                    throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level > 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            switch (token)
            {
                case 1 :
                    return this.LightUsage;
                    
                case 2 :
                    return this.LightColor;
                    
                case 3 :
                    return this.LightIntensity;
                    
                default :
                    throw new FastAccessException(token);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetDominantDirectionalFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(3) {[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.DominantDirectionalLightComponent", "LightUsage")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.DominantDirectionalLightComponent", "LightColor")] = 2, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.DominantDirectionalLightComponent", "LightIntensity")] = 3};
            }
            int token;
            if (!(__FastAccessMap.TryGetValue(fastTokenKey, out token)))
            {
                // Unknown names go to the directional table with level + 1, and that table
                // forwards its own misses to the scene-node table at level + 2.
                token = DirectionalLightComponent.GetDirectionalFastToken(fastTokenKey, level + 1);
                return token;
            }
            token = token | (level << 24);
            return token;
        }

		static private System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

    }

}

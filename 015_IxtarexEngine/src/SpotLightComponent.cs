/*
 * Wraps a native spot light whose position follows the owning object and whose cone angles and
 * soft-shadow radius are forwarded to native storage. Angles cross the native boundary as degrees
 * and are wrapped in Angle on the managed side. Fast access numbers Position, OuterConeAngle,
 * InnerConeAngle and SoftShadowRadius as 1 to 4 and defers other names to the scene-node lookup
 * one level up.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
   
    [Scriptable]
    [Component("Graphics/Lighting/Spot Light")]
    public partial class SpotLightComponent : LightComponent, IFastAccess
    {
        public Vector3 Position
        {
            get
            {
                return this.GameObject.WorldPosition;
            }
        }

		// [Graphics/Lighting/Spot Light] Default constructor
	    public SpotLightComponent() : this(IntPtr.Zero )
        {
			// Runs after the pointer constructor, so only default-constructed spot lights get a
			// 0.1 shadow near plane.
			shadowNearPlane = 0.1f;
		}

		// [Graphics/Lighting/Spot Light] Constructor for unmanaged pointers
	    public SpotLightComponent(IntPtr sceneNode) : base(sceneNode)
		{
            SetLightType_private(LightType.Spot);
		}

        // [Graphics/Lighting/Spot Light] OuterConeAngle property
        [Category("Spot Light")]
        public Angle OuterConeAngle
        {
           
            get
            {
                // The native value is in degrees; a stored 45 comes back as Angle.FromDegrees(45).
                return Angle.FromDegrees(GetConeAngle());
            }
            
            set
            {
                // Only the degree value is sent, so the native side receives degrees however the
                // Angle was built.
                SetConeAngle(value.Degrees);
            }
            
        }

        // [Graphics/Lighting/Spot Light] InnerConeAngle property
        [Category("Spot Light")]
        public Angle InnerConeAngle
        {
           
            get
            {
                // Read in the same way as the outer cone, from its own native degree value.
                return Angle.FromDegrees(GetInnerConeAngle());
            }
            
            set
            {
                SetInnerConeAngle(value.Degrees);
            }
            
        }        

		// [Graphics/Lighting/Spot Light] SoftShadowRadius property
        [Category("Spot Light")]
        public float SoftShadowRadius
        {
           
            get
            {
                // Reuses the native point-radius value, so the soft-shadow radius and the point
                // radius are one stored number for this light.
                return GetPointRadius();
            }
            
            set
            {
                SetPointRadius(value);
            }
            
        }

        /// <summary>
        /// Levels above zero are passed to the base class one level down before any case here is
        /// tried.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level > 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return ;
            }
            switch (token)
            {
                // Position is derived from the game object, so writes to token 1 are ignored.
                case 1 :
                    
                    //WARNING: Position does not have a setter
                    break;
                    
                case 2 :
                    // Expects a boxed Angle; a boxed float or double would fail the cast.
                    this.OuterConeAngle = (Angle) value;
                    break;
                    
                case 3 :
                    this.InnerConeAngle = (Angle) value;
                    break;
                    
                case 4 :
                    this.SoftShadowRadius = (float) value;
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
                    return this.Position;
                    
                case 2 :
                    return this.OuterConeAngle;
                    
                case 3 :
                    return this.InnerConeAngle;
                    
                case 4 :
                    return this.SoftShadowRadius;
                    
                default :
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized locks the type, so the shared map is built only once even when first calls
        /// arrive concurrently.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetSpotFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(4) {[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpotLightComponent", "Position")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpotLightComponent", "OuterConeAngle")] = 2, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpotLightComponent", "InnerConeAngle")] = 3, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SpotLightComponent", "SoftShadowRadius")] = 4};
            }
            int token;
            if (!(__FastAccessMap.TryGetValue(fastTokenKey, out token)))
            {
                // Names missing from this table are resolved by the scene-node lookup with the
                // level raised by one.
                token = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
                return token;
            }
            // SoftShadowRadius at level 2 becomes 4 | (2 << 24) = 33554436.
            token = token | (level << 24);
            return token;
        }

		static private System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

    }

}

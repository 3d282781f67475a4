/*
 * Wraps a native directional light whose direction follows the owning object's orientation and
 * whose spread forwards to native storage. Fast access goes through protected hiding methods
 * rather than being handled inside the interface members. This lets a subclass call
 * base.SetFastValueAtLevel and land on this class's token table. GetDirectionalFastToken numbers
 * Direction and DirectionalSpread and defers other names to the scene-node lookup one level up.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
   
    [Scriptable]
    [Component("Graphics/Lighting/Directional Light")]
    public partial class DirectionalLightComponent : LightComponent, IFastAccess
    {
        public Vector3 Direction
        {
            get
            {
                // Points opposite the object's up axis, so tilting the object aims the light.
                return -this.GameObject.Up;
            }
        }

		// [Graphics/Lighting/Directional Light] Default constructor
	    public DirectionalLightComponent() : this(IntPtr.Zero )
        {
			// Runs after the pointer constructor, so only instances built with the default
			// constructor switch to shadow maps.
			shadowMode = EShadowMode.ShadowMap;
		}

		// [Graphics/Lighting/Directional Light] Constructor for unmanaged pointers
	    public DirectionalLightComponent(IntPtr sceneNode) : base(sceneNode)
		{
            SetLightType_private(LightType.Directional);
		}

        // [Graphics/Lighting/Directional Light] DirectionalSpread property
        [Category("Directional Light")]
        public float DirectionalSpread
        {
           
            get
            {
                return GetDirectionalSpread();
            }
            
            set
            {
                this.SetDirectionalSpread(value);
            }
            
        }

        /// <summary>
        /// The position is ignored: the contribution is the same everywhere, the intensity times
        /// the colour's luminosity.
        /// </summary>
        public override float Contribution(Vector3 position)
        {
            return LightIntensity * LightColor.Luminosity;
        }

        void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);

        object IFastAccess.GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);

        /// <summary>
        /// Hides the base method with new. The interface members above and subclasses both reach
        /// the tokens through these two methods.
        /// </summary>
        protected new void SetFastValueAtLevel(int token, int level, object value)
        {
            if (level > 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return ;
            }
            switch (token)
            {
                // Direction is derived from the object, so a write to it is ignored.
                case 1 :
                    
                    //WARNING: Direction does not have a setter
                    break;
                    
                case 2 :
                    this.DirectionalSpread = (float)value;
                    break;
                    
                // Tokens other than 1 and 2 at level 0 throw.
                default :
                    throw new FastAccessException(token);
            }
        }

        protected new object GetFastValueAtLevel(int token, int level)
        {
            if (level > 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            switch (token)
            {
                case 1 :
                    return this.Direction;
                    
                case 2 :
                    return this.DirectionalSpread;
                    
                default :
                    throw new FastAccessException(token);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetDirectionalFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(2) {[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.DirectionalLightComponent", "Direction")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.DirectionalLightComponent", "DirectionalSpread")] = 2};
            }
            int token;
            if (!(__FastAccessMap.TryGetValue(fastTokenKey, out token)))
            {
                token = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
                return token;
            }
            // The level goes into bits 24 and up; for example, DirectionalSpread at level 1
            // becomes 2 | (1 << 24) = 16777218.
            token = token | (level << 24);
            return token;
        }

		static private System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

    }

}

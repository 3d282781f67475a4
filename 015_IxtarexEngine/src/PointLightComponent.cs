/*
 * Wraps a native point light whose position follows the owning game object and whose radius
 * forwards to native storage. Fast access maps Position to token 1 and PointRadius to token 2.
 * Other names are deferred to the scene-node table one level up and are then read or written
 * through the base class.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
   
    [Scriptable]
    [Component("Graphics/Lighting/Point Light")]
    public partial class PointLightComponent : LightComponent, IFastAccess
    {
        /// <summary>
        /// No setter: the light sits wherever its game object is.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return this.GameObject.WorldPosition;
            }
        }

		// [Graphics/Lighting/Point Light] Default constructor
	    public PointLightComponent() : this(IntPtr.Zero )
        {
		}

		// [Graphics/Lighting/Point Light] Constructor for unmanaged pointers
	    public PointLightComponent(IntPtr sceneNode) : base(sceneNode)
		{
            // Both constructors reach this line, because the default one passes IntPtr.Zero here.
            SetLightType_private(LightType.Point);
		}

        // [Graphics/Lighting/Point Light] PointRadius property
        [Category("Point Light")]
        public float PointRadius
        {
           
            get
            {
                return GetPointRadius();
            }
            
            set
            {
                this.SetPointRadius(value);
            }
            
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A positive level is passed on to the base class with one level removed, before any
            // case here is tried.
            if (level > 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return ;
            }
            switch (token)
            {
                // Position is read-only, so the write is dropped without error.
                case 1 :
                    
                    //WARNING: Position does not have a setter
                    break;
                    
                case 2 :
                    this.PointRadius = (float)value;
                    break;
                    
                // Any other token at level 0 is unknown to this class.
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
                    return this.PointRadius;
                    
                default :
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// The type-level lock keeps two threads from building the map at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetPointFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(2) {[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PointLightComponent", "Position")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.PointLightComponent", "PointRadius")] = 2};
            }
            int token;
            if (!(__FastAccessMap.TryGetValue(fastTokenKey, out token)))
            {
                token = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
                return token;
            }
            // Level 0 leaves the number unchanged, so PointRadius stays 2; at level 1 it would
            // become 16777218.
            token = token | (level << 24);
            return token;
        }

		static private System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

    }

}

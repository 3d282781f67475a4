/*
 * Describes a tube-shaped light between two points with a radius, kept in plain managed
 * auto-properties, and exposes those three values through integer fast-access tokens. In this
 * class only the light type is sent to the native side; start, end and radius are not forwarded.
 * Token lookups that miss here fall through to the scene-node table one level up.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using System;
    using System.Runtime.CompilerServices;
   
    [Scriptable]
    [Component("Graphics/Lighting/Linear Light")]
    public partial class LinearLightComponent : LightComponent, IFastAccess
	{
		/// <summary>
		/// Starts at the origin, so with the default EndPosition a new light spans from the origin
		/// to Vector3.Front.
		/// </summary>
		public Vector3 StartPosition { get; set; } = Vector3.Zero;

		public Vector3 EndPosition { get; set; } = Vector3.Front;

		public float TubeRadius { get; set; } = 0.05f; // 5 cm

		// [Graphics/Lighting/Linear Light] Default constructor
		public LinearLightComponent() : this(IntPtr.Zero )
        {
		}

		// [Graphics/Lighting/Linear Light] Constructor for unmanaged pointers
	    public LinearLightComponent(IntPtr sceneNode) : base(sceneNode)
		{
            // Both constructors reach this line, because the default one passes IntPtr.Zero here.
            SetLightType_private(LightType.Linear);
		}

        /// <summary>
        /// Values arrive boxed as object. The casts below throw if the caller passes another type,
        /// for example a double for TubeRadius.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Levels above zero belong to ancestor classes and are forwarded with one level
            // removed.
            if (level > 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return ;
            }
            switch (token)
            {
                case 1 :
                    this.StartPosition = (Vector3) value;
                    break;
                    
                case 2 :
                    this.EndPosition = (Vector3) value;
                    break;
                    
                case 3 :
                    this.TubeRadius = (float) value;
                    break;
                    
                // Any token other than 1 to 3 at level 0 throws.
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
                    return this.StartPosition;
                    
                case 2 :
                    return this.EndPosition;
                    
                case 3 :
                    return this.TubeRadius;
                    
                default :
                    throw new FastAccessException(token);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetLinearFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(3) {[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LinearLightComponent", "StartPosition")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LinearLightComponent", "EndPosition")] = 2, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.LinearLightComponent", "TubeRadius")] = 3};
            }
            int token;
            if (!(__FastAccessMap.TryGetValue(fastTokenKey, out token)))
            {
                // Names not in this table are resolved by the scene-node lookup at level + 1.
                token = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
                return token;
            }
            // Packs the level into bits 24 and up: TubeRadius at level 1 yields 3 | (1 << 24) =
            // 16777219.
            token = token | (level << 24);
            return token;
        }

		static private System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

    }

}

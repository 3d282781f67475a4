/*
 * Exposes a native area light to the editor and scripts. The constructors tag the light as Area
 * and give it a 1 by 1 size, and the properties forward to native getters and setters. The
 * fast-access members let callers read and write those properties by integer token.
 * GetAreaFastToken numbers this class's own properties and hands unknown names to the scene-node
 * lookup one level deeper. SetFastValue and GetFastValue then peel off one level per class until
 * level 0 selects a case here.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
   
    [Component("Graphics/Lighting/Area Light")]
    [Scriptable]
    public partial class AreaLightComponent : LightComponent, IFastAccess
    {
        /// <summary>
        /// Read-only: mirrors the owning game object's world position, so moving the light means
        /// moving the object.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return this.GameObject.WorldPosition;
            }
        }

		// [Graphics/Lighting/Area Light] Default constructor
	    public AreaLightComponent() : this(IntPtr.Zero )
        {
		}

		// [Graphics/Lighting/Area Light] Constructor for unmanaged pointers
	    public AreaLightComponent(IntPtr sceneNode) : base(sceneNode)
		{
            // Width and Height are set after the type, so both constructors leave a new area light
            // at a 1 by 1 size.
            SetLightType_private(LightType.Area);

			Width = 1.0f;
			Height = 1.0f;
		}

        // [Graphics/Lighting/Area Light] LightIntensity property
        [Category("General")]
        public override float LightIntensity
        {
           
            get
            {
                // The native value is kept at one thousandth of the exposed value. The getter
                // scales up and the setter scales down, so setting 500 stores 0.5 and reading it
                // back gives 500.
                return GetLightIntensity() * 1000.0f;
            }
            
            set
            {
                this.SetLightIntensity(value / 1000.0f);
            }
            
        }

        // [Graphics/Lighting/Area Light] Width property
        [Category("Area Light")]
        public float Width
        {
           
            get
            {
                return GetAreaWidth();
            }
            
            set
            {
                this.SetAreaWidth(value);
            }
            
        }

        // [Graphics/Lighting/Area Light] Height property
        [Category("Area Light")]
        public float Height
        {
           
            get
            {
                return GetAreaHeight();
            }
            
            set
            {
                this.SetAreaHeight(value);
            }
            
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A positive level means the token belongs to an ancestor class, so the call is passed
            // to the base with one level removed.
            if (level > 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return ;
            }
            switch (token)
            {
                // Position has no setter, so writes to its token are dropped without error.
                case 1 :
                    //WARNING: Position does not have a setter
                    break;

                case 2 :
                    this.LightIntensity = (float) value;
                    break;

                case 3 :
                    this.Width = (float) value;
                    break;

                case 4 :
                    this.Height = (float) value;
                    break;
                    
                // Any token other than 1 to 4 at this level is rejected.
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
                    return this.LightIntensity;
                    
                case 3 :
                    return this.Width;
                    
                case 4 :
                    return this.Height;
                    
                default :
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so the lazily built map is created
        /// only once even when several threads make their first lookup at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetAreaFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(4) {[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AreaLightComponent", "Position")] = 1, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AreaLightComponent", "LightIntensity")] = 2, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AreaLightComponent", "Width")] = 3, [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AreaLightComponent", "Height")] = 4};
            }
            int token;
            // Names not declared here are looked up by the scene-node table, with the level raised
            // by one to mark that they sit further up.
            if (!(__FastAccessMap.TryGetValue(fastTokenKey, out token)))
            {
                token = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
                return token;
            }
            // The level is packed into bits 24 and up. Width at level 0 gives 3, and at level 2
            // gives 3 | (2 << 24) = 33554435.
            token = token | (level << 24);
            return token;
        }

		/// <summary>
		/// Shared by all instances and filled on the first lookup; it stays null until
		/// GetAreaFastToken runs.
		/// </summary>
		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
    }

}

/*
 * Exposes a light on a scene node whose type, colors, intensity, radius and attenuation live in
 * native engine memory. These values are read and written through P/Invoke calls on the handle
 * held by the base component. Position and direction are not stored; they are taken from the
 * owning game object. GetEmbeddedLightFastToken turns a member name into an integer token once,
 * and later gets or sets go through the IFastAccess switch on that token. A nonzero level hands
 * the call on to base classes.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex;
using Ixtarex.Aspects;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	[Component("Graphics/Lighting/Embedded Light", true), KeepInHeadlessMode(false)]
	public class EmbeddedLightComponent : SceneNodeComponent, IFastAccess
	{
		/// <summary>
		/// Passes no existing native node to the base, then sets the type to Point through the
		/// native setter, which uses whatever handle the base already holds.
		/// </summary>
		public EmbeddedLightComponent()
			: base(IntPtr.Zero)
		{
			this.Type = LightType.Point;
		}
		
		/// <summary>
		/// Wraps an existing node without touching its type, so the light keeps whatever the native
		/// side already holds.
		/// </summary>
		public EmbeddedLightComponent(IntPtr sceneNode)
			: base(sceneNode)
		{

		}

		/// <summary>
		/// Read-only and recomputed on every get from the game object's world position.
		/// </summary>
		public Vector3 Position
		{
			get
			{
				return GameObject.WorldPosition;
			}
		}

		/// <summary>
		/// Private alias of Radius_private, so tokens 2 and 12 read and write the same native
		/// value.
		/// </summary>
		private float Radius
		{
			get
			{
				return Radius_private;
			}
			set
			{
				Radius_private = value;
			}
		}
		

		/// <summary>
		/// X of the native attenuation vector; Y is linear and Z quadratic. The setter reads the
		/// vector and writes it back whole, so with (1, 0.1, 0.01) setting this to 2 writes (2,
		/// 0.1, 0.01).
		/// </summary>
		private float ConstantAttenuation
		{
			get
			{
				return Attenuation_private.X;
			}
			set
			{
				Attenuation_private = new Vector3(value, Attenuation_private.Y, Attenuation_private.Z);
			}
		}
		

		private float LinearAttenuation
		{
			get
			{
				return Attenuation_private.Y;
			}
			set
			{
				Attenuation_private = new Vector3(Attenuation_private.X, value, Attenuation_private.Z);
			}
		}
		

		private float QuadraticAttenuation
		{
			get
			{
				return Attenuation_private.Z;
			}
			set
			{
				Attenuation_private = new Vector3(Attenuation_private.X, Attenuation_private.Y, value);
			}
		}
		

		/// <summary>
		/// Read-only and taken from the game object's front vector, so rotating the object turns
		/// the light.
		/// </summary>
		public Vector3 Direction
		{
			get
			{
				return this.GameObject.Front;
			}
		}

		protected override void ConstructNative()
		{
			InitSelf(EmbeddedLightComponent_Construct(), true);
		}
		
		public LightType Type
		{
			get
			{
				return EmbeddedLightComponent_GetType(((INativeReference)this).Self);
			}
			set
			{
				EmbeddedLightComponent_SetType(((INativeReference)this).Self, value);
			}
		}

		public unsafe Color DiffuseColor
		{
			get
			{
				// A local struct that does not move during the call, so its raw address is a valid
				// buffer for the native getter to fill.
				Color ret = new Color();
				EmbeddedLightComponent_GetDiffuseColor(((INativeReference)this).Self, new IntPtr(&ret));
				return ret;
			}
			set
			{
				// Passes the address of the parameter copy; the native side reads the color from
				// it during the call.
				EmbeddedLightComponent_SetDiffuseColor(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		public float Intensity
		{
			get
			{
				return EmbeddedLightComponent_GetIntensity(((INativeReference)this).Self);
			}
			set
			{
				EmbeddedLightComponent_SetIntensity(((INativeReference)this).Self, value);
			}
		}

		public unsafe Color SpecularColor
		{
			get
			{
				Color ret = new Color();
				EmbeddedLightComponent_GetSpecularColor(((INativeReference)this).Self, new IntPtr(&ret));
				return ret;
			}
			set
			{
				EmbeddedLightComponent_SetSpecularColor(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		/// <summary>
		/// The whole attenuation vector crosses the native boundary as one struct through a
		/// pointer, and the three per-term properties are built on it.
		/// </summary>
		protected unsafe Vector3 Attenuation_private
		{
			get
			{
				Vector3 ret = new Vector3();
				EmbeddedLightComponent_GetAttenuation_private(((INativeReference)this).Self, new IntPtr(&ret));
				return ret;
			}
			set
			{
				EmbeddedLightComponent_SetAttenuation_private(((INativeReference)this).Self, new IntPtr(&value));
			}
		}

		protected float Radius_private
		{
			get
			{
				return EmbeddedLightComponent_GetRadius_private(((INativeReference)this).Self);
			}
			set
			{
				EmbeddedLightComponent_SetRadius_private(((INativeReference)this).Self, value);
			}
		}

		




		/// <summary>
		/// Point is 0 and Directional is 2. The new modifier hides an inherited member of the same
		/// name.
		/// </summary>
		public new enum LightType
		{
			Point,
            Directional=2
		}



		/// <summary>
		/// Getters for struct values take a pointer to a caller buffer instead of returning the
		/// struct; scalars and the enum are returned directly.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr EmbeddedLightComponent_Construct();
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern LightType EmbeddedLightComponent_GetType(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_SetType(IntPtr self, LightType value);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_GetDiffuseColor(IntPtr self, IntPtr ret);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_SetDiffuseColor(IntPtr self, IntPtr value);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float EmbeddedLightComponent_GetIntensity(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_SetIntensity(IntPtr self, float value);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_GetSpecularColor(IntPtr self, IntPtr ret);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_SetSpecularColor(IntPtr self, IntPtr value);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_GetAttenuation_private(IntPtr self, IntPtr ret);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_SetAttenuation_private(IntPtr self, IntPtr value);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern float EmbeddedLightComponent_GetRadius_private(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void EmbeddedLightComponent_SetRadius_private(IntPtr self, float value);
				
		/// <summary>
		/// A nonzero level forwards to the base with one level fewer; at level 0 the token picks
		/// the member. Unboxing needs the exact type, so a boxed double for a float member throws
		/// InvalidCastException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if( level != 0 )
				base.SetFastValueAtLevel(token, level-1, value);
			else
			switch(token)
			{


// Tokens 1 and 6 are the read-only Position and Direction, so setting them is ignored without
// error.
case 1:break;


case 6:break;


case 2:
Radius = (float)value;
break;


case 3:
ConstantAttenuation = (float)value;
break;


case 4:
LinearAttenuation = (float)value;
break;


case 5:
QuadraticAttenuation = (float)value;
break;


case 7:
Type = (LightType)value;
break;


case 8:
DiffuseColor = (Color)value;
break;


case 9:
Intensity = (float)value;
break;


case 10:
SpecularColor = (Color)value;
break;


case 11:
Attenuation_private = (Vector3)value;
break;


case 12:
Radius_private = (float)value;
break;

				// A token with no member here, such as 13, throws rather than being ignored.
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Same level rule as the setter; values come back boxed, so callers must unbox to the
		/// exact member type.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if( level != 0 )
				return base.GetFastValueAtLevel(token, level-1);
			else
			switch(token)
			{


case 1:
return Position;


case 2:
return Radius;


case 3:
return ConstantAttenuation;


case 4:
return LinearAttenuation;


case 5:
return QuadraticAttenuation;


case 6:
return Direction;


case 7:
return Type;


case 8:
return DiffuseColor;


case 9:
return Intensity;


case 10:
return SpecularColor;


case 11:
return Attenuation_private;


case 12:
return Radius_private;

				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Built lazily on first lookup and shared by every instance.
		/// </summary>
		static Dictionary<FastTokenKey, int> __FastAccessMap = null;

		/// <summary>
		/// Synchronized locks on the type, so concurrent first calls build a single map.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetEmbeddedLightFastToken(FastTokenKey fastTokenKey, int level)
		{
			int ret;
			// initialize map of mangled names for quick access
			if( __FastAccessMap == null )
				__FastAccessMap = new Dictionary<FastTokenKey, int>(12)
				{
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "Position"), 1 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "Radius"), 2 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "ConstantAttenuation"), 3 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "LinearAttenuation"), 4 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "QuadraticAttenuation"), 5 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "Direction"), 6 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "Type"), 7 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "DiffuseColor"), 8 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "Intensity"), 9 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "SpecularColor"), 10 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "Attenuation_private"), 11 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedLightComponent", "Radius_private"), 12 }
				};
			// Names not in this table go to SceneNodeComponent.GetSceneNodeFastToken with level + 1; each level step
			// marks one further base class in the chain.
			if( !__FastAccessMap.TryGetValue(fastTokenKey, out ret) )
				ret = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
			else
				ret |= (level << 24);
			// The token sits in the low 24 bits and the level above them. For example, Intensity
			// is 9 at level 0, and at level 2 it is 9 | (2 << 24) = 33554441.
			return ret;
		}
	}
}

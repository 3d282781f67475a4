/*
 * Exposes two particle force settings objects, a vortex force and a wind force, as scene node
 * components whose properties live in a native object reached through P/Invoke into the
 * nativeengine library. Each component creates its native counterpart in ConstructNative and
 * passes the returned pointer to InitSelf. After that, every property getter and setter passes
 * that pointer, read back through INativeReference.Self, to a matching exported native function,
 * so no value is cached on the managed side. Both classes also implement IFastAccess, which reads
 * and writes properties by integer token instead of by name. __FastAccess turns a class name and
 * member name into a token, and SetFastValue and GetFastValue dispatch on it, passing levels above
 * zero to the base class. The token numbers in each class's map must match the case labels in both
 * of its switches.
 */
namespace Ixtarex.Engine {
	using System;
	using Ixtarex.Sequences;
	using Ixtarex.Aspects;

	[KeepInHeadlessMode(false)][Component("Graphics/Particles/VortexForce", false)]
	public class VortexForceComponent : SceneNodeComponent, IFastAccess {
		/// <summary>
		/// Only forwards the scene node pointer to the base; the native vortex object is created in
		/// ConstructNative, not here.
		/// </summary>
		public VortexForceComponent(IntPtr sceneNode) : base(sceneNode) {}
		protected override void ConstructNative() {
			// The pointer returned by the native constructor becomes the Self handle that every
			// accessor below passes to native code, so this must have run before any property is
			// read or written.
			InitSelf(VortexForceComponent_Construct(), true);
		}
		#region native properties
		/// <summary>
		/// [GET/SET]Offset value stands for the running direction.
		/// </summary>
		/// <value>Offset value stands for the running direction.</value>
		public float AxialDrop { /** Offset value stands for the running direction. */
			// Reads straight from the native object on each call. There is no managed backing
			// field, so two reads can differ if native code changed the value in between.
			get { return VortexForceComponent_GetAxialDrop(((INativeReference)this).Self); } 
			// The float is passed by value to native code, and no range check or clamping is done
			// on this side.
			set { VortexForceComponent_SetAxialDrop(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Offset value range along running direction.
		/// </summary>
		/// <value>Offset value range along running direction.</value>
		public float AxialDropRange { /** Offset value range along running direction. */
			get { return VortexForceComponent_GetAxialDropRange(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetAxialDropRange(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Offset fall-off.
		/// </summary>
		/// <value>Offset fall-off.</value>
		public float AxialDropFalloff { /** Offset fall-off. */
			get { return VortexForceComponent_GetAxialDropFalloff(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetAxialDropFalloff(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Offset damping.
		/// </summary>
		/// <value>Offset damping.</value>
		public float AxialDropDamping { /** Offset damping. */
			get { return VortexForceComponent_GetAxialDropDamping(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetAxialDropDamping(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Speed along orbital motion direction.
		/// </summary>
		/// <value>Speed along orbital motion direction.</value>
		public float OrbitalSpeed { /** Speed along orbital motion direction. */
			get { return VortexForceComponent_GetOrbitalSpeed(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalSpeed(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Speed range along orbital motion direction.
		/// </summary>
		/// <value>Speed range along orbital motion direction.</value>
		public float OrbitalSpeedRange { /** Speed range along orbital motion direction. */
			get { return VortexForceComponent_GetOrbitalSpeedRange(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalSpeedRange(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]? Falloff?
		/// </summary>
		/// <value>? Falloff?</value>
		public float OrbitalSpeedFalloff { /** ? Falloff? */
			get { return VortexForceComponent_GetOrbitalSpeedFalloff(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalSpeedFalloff(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]? Damping?
		/// </summary>
		/// <value>? Damping?</value>
		public float OrbitalSpeedDamping { /** ? Damping? */
			get { return VortexForceComponent_GetOrbitalSpeedDamping(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalSpeedDamping(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Angular speed of orbiting motion.
		/// </summary>
		/// <value>Angular speed of orbiting motion.</value>
		public float OrbitalMotionAngularVelocity { /** Angular speed of orbiting motion. */
			get { return VortexForceComponent_GetOrbitalMotionAngularVelocity(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalMotionAngularVelocity(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Radius along indirection vector.
		/// </summary>
		/// <value>Radius along indirection vector.</value>
		public float OrbitalMotionRange { /** Radius along indirection vector. */
			get { return VortexForceComponent_GetOrbitalMotionRange(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalMotionRange(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]? Falloff?
		/// </summary>
		/// <value>? Falloff?</value>
		public float OrbitalMotionFalloff { /** ? Falloff? */
			get { return VortexForceComponent_GetOrbitalMotionFalloff(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalMotionFalloff(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]? Damping?
		/// </summary>
		/// <value>? Damping?</value>
		public float OrbitalMotionDamping { /** ? Damping? */
			get { return VortexForceComponent_GetOrbitalMotionDamping(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalMotionDamping(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Type of the orbiting motion(can be orbit or spin)</summary>
		/// <value>Type of the orbiting motion(can be orbit or spin)</value>
		public int OrbitalMotionType { /** Type of the orbiting motion(can be orbit or spin) */
			// Carried as a raw int. This class defines no named constants for it, so callers must
			// use the integer values the native side expects.
			get { return VortexForceComponent_GetOrbitalMotionType(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetOrbitalMotionType(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Orbiting motion in opposite direction?
		/// </summary>
		/// <value>Orbiting motion in opposite direction?</value>
		public bool Clockwise { /** Orbiting motion in opposite direction? */
			// The bool crosses the native boundary as one byte; see the U1 marshaling on its
			// native declarations.
			get { return VortexForceComponent_GetClockwise(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetClockwise(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Whether there is limited range
		/// </summary>
		/// <value>Whether there is limited range</value>
		public bool LimitedRange { /** Whether there is limited range */
			get { return VortexForceComponent_GetLimitedRange(((INativeReference)this).Self); } 
			set { VortexForceComponent_SetLimitedRange(((INativeReference)this).Self, value); } 
		}
		#endregion
		#region FastAccess
		/// <summary>
		/// Writes a property chosen by token. A nonzero level means the token was resolved by an
		/// ancestor class, so the call goes to the base with the level reduced by one. At level 0,
		/// the token is one of this class's own numbers from __FastAccessMap.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value) {
			if (level != 0)
				base.SetFastValueAtLevel(token, level - 1, value);
			else
				switch (token) {
					// Each cast is an unboxing, so value must be a boxed float exactly. A boxed
					// double or int throws InvalidCastException, and null throws
					// NullReferenceException.
					case 1: AxialDrop = (float)value; break;
					case 2: AxialDropRange = (float)value; break;
					case 3: AxialDropFalloff = (float)value; break;
					case 4: AxialDropDamping = (float)value; break;
					case 5: OrbitalSpeed = (float)value; break;
					case 6: OrbitalSpeedRange = (float)value; break;
					case 7: OrbitalSpeedFalloff = (float)value; break;
					case 8: OrbitalSpeedDamping = (float)value; break;
					case 9: OrbitalMotionAngularVelocity = (float)value; break;
					case 10: OrbitalMotionRange = (float)value; break;
					case 11: OrbitalMotionFalloff = (float)value; break;
					case 12: OrbitalMotionDamping = (float)value; break;
					// The motion type slot expects a boxed int; a boxed long, short or float
					// throws InvalidCastException.
					case 13: OrbitalMotionType = (int)value; break;
					case 14: Clockwise = (bool)value; break;
					case 15: LimitedRange = (bool)value; break;
					// Tokens outside 1 to 15 at level 0 throw instead of being ignored, so a token
					// built for another class fails at once.
					default: throw new FastAccessException(token);
				}
		}

		/// <summary>
		/// Mirrors SetFastValue with the same level rule and the same token numbers. It returns the
		/// property value boxed as object, so float properties come back as boxed float, the motion
		/// type as boxed int and the flags as boxed bool.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level) {
			if (level != 0)
				return base.GetFastValueAtLevel(token, level - 1);
			switch (token) {
				case 1: return AxialDrop;
				case 2: return AxialDropRange;
				case 3: return AxialDropFalloff;
				case 4: return AxialDropDamping;
				case 5: return OrbitalSpeed;
				case 6: return OrbitalSpeedRange;
				case 7: return OrbitalSpeedFalloff;
				case 8: return OrbitalSpeedDamping;
				case 9: return OrbitalMotionAngularVelocity;
				case 10: return OrbitalMotionRange;
				case 11: return OrbitalMotionFalloff;
				case 12: return OrbitalMotionDamping;
				case 13: return OrbitalMotionType;
				case 14: return Clockwise;
				case 15: return LimitedRange;
				default: throw new FastAccessException(token);
			}
		}
		/// <summary>
		/// Maps member names to tokens for this class. It is built lazily on the first __FastAccess
		/// call, shared by all instances, and null until then.
		/// </summary>
		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
		/// <summary>
		/// Synchronized on a static method locks on the type, so two threads making the first call
		/// cannot both build the map. Every later call also takes the lock.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int __FastAccess(FastTokenKey fastTokenKey, int level) {
			// The capacity of 15 matches the entry count. Each key pairs this class name with a
			// property name, and each value is the case label used in both switches. Adding a
			// property means adding an entry here, a case in each switch, and a native
			// declaration.
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(15) {
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "AxialDrop"), 1},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "AxialDropRange"), 2},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "AxialDropFalloff"), 3},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "AxialDropDamping"), 4},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalSpeed"), 5},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalSpeedRange"), 6},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalSpeedFalloff"), 7},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalSpeedDamping"), 8},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalMotionAngularVelocity"), 9},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalMotionRange"), 10},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalMotionFalloff"), 11},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalMotionDamping"), 12},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "OrbitalMotionType"), 13},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "Clockwise"), 14},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.VortexForceComponent", "LimitedRange"), 15}};
			int token;
			// A key not in this map goes to the scene node base with level + 1, marking one more
			// step up the hierarchy. A key found here gets the current level packed into bits 24
			// and up. For example, OrbitalSpeed is token 5, so asked at level 2 it gives 5 | (2 <<
			// 24) = 33554437, while at level 0 it stays 5.
			if (! __FastAccessMap.TryGetValue(fastTokenKey, out token))
				token = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
			else
				token |= level << 24;
			
			// The low 24 bits hold the member number and the higher bits the level, so member
			// numbers must stay below 16777216 or they would overlap the level bits.
			return token;
		}
		#endregion
		#region native declaration
		/// <summary>
		/// Each entry point uses Cdecl in the nativeengine library. The EntryPoint strings must
		/// match exported names exactly, or the first call to that method throws
		/// EntryPointNotFoundException.
		/// </summary>
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_Construct",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern System.IntPtr VortexForceComponent_Construct();
		/// <summary>
		/// Every getter and setter takes the Self handle as its first argument, and float values
		/// cross as 32-bit floats with no conversion.
		/// </summary>
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetAxialDrop",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetAxialDrop(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetAxialDrop",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetAxialDrop(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetAxialDropRange",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetAxialDropRange(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetAxialDropRange",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetAxialDropRange(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetAxialDropFalloff",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetAxialDropFalloff(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetAxialDropFalloff",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetAxialDropFalloff(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetAxialDropDamping",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetAxialDropDamping(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetAxialDropDamping",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetAxialDropDamping(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalSpeed",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetOrbitalSpeed(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalSpeed",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalSpeed(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalSpeedRange",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetOrbitalSpeedRange(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalSpeedRange",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalSpeedRange(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalSpeedFalloff",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetOrbitalSpeedFalloff(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalSpeedFalloff",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalSpeedFalloff(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalSpeedDamping",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetOrbitalSpeedDamping(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalSpeedDamping",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalSpeedDamping(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalMotionAngularVelocity",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetOrbitalMotionAngularVelocity(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalMotionAngularVelocity",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalMotionAngularVelocity(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalMotionRange",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetOrbitalMotionRange(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalMotionRange",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalMotionRange(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalMotionFalloff",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetOrbitalMotionFalloff(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalMotionFalloff",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalMotionFalloff(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalMotionDamping",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float VortexForceComponent_GetOrbitalMotionDamping(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalMotionDamping",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalMotionDamping(System.IntPtr self, float value);
		/// <summary>
		/// The motion type crosses as a plain 32-bit int in both directions.
		/// </summary>
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetOrbitalMotionType",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern int VortexForceComponent_GetOrbitalMotionType(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetOrbitalMotionType",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetOrbitalMotionType(System.IntPtr self, int value);
		/// <summary>
		/// The U1 attribute marshals bool as a single byte instead of the default four-byte Win32
		/// BOOL, so the native function must use a one-byte boolean. The same holds for the setter
		/// and the LimitedRange pair below.
		/// </summary>
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetClockwise",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)][return: System.Runtime.InteropServices.	MarshalAs(System.Runtime.InteropServices.	UnmanagedType.U1)]private static extern bool VortexForceComponent_GetClockwise(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetClockwise",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetClockwise(System.IntPtr self,[System.Runtime.InteropServices.	MarshalAs(System.Runtime.InteropServices.	UnmanagedType.U1)] bool value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_GetLimitedRange",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)][return: System.Runtime.InteropServices.	MarshalAs(System.Runtime.InteropServices.	UnmanagedType.U1)]private static extern bool VortexForceComponent_GetLimitedRange(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="VortexForceComponent_SetLimitedRange",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void VortexForceComponent_SetLimitedRange(System.IntPtr self,[System.Runtime.InteropServices.	MarshalAs(System.Runtime.InteropServices.	UnmanagedType.U1)] bool value);
		#endregion
	}

	/// <summary>
	/// Follows the same native-backed pattern as the vortex component, with six settings numbered 1
	/// to 6 in property order.
	/// </summary>
	[KeepInHeadlessMode(false)][Component("Graphics/Particles/WindForce", false)]
	public class WindForceComponent : SceneNodeComponent, IFastAccess {
		/// <summary>
		/// Only forwards the scene node pointer to the base; the native wind object is created in
		/// ConstructNative.
		/// </summary>
		public WindForceComponent(IntPtr sceneNode) : base(sceneNode) {}
		protected override void ConstructNative() {
			// As with the vortex force, Self comes from the native constructor and must be set
			// before any property below is used.
			InitSelf(WindForceComponent_Construct(), true);
		}
		#region native properties
		/// <summary>
		/// [GET/SET]Strength of wind direction measured in meters per second</summary>
		/// <value>Strength of wind direction measured in meters per second</value>
		public float Strength { /** Strength of wind direction measured in meters per second */
			// Like every property here, reads and writes go straight to native code through Self
			// with no managed copy. The documented ranges on this and the following properties are
			// not enforced on this side.
			get { return WindForceComponent_GetStrength(((INativeReference)this).Self); } 
			set { WindForceComponent_SetStrength(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Distance at which the wind is decaying [0..1] means 0..max distance</summary>
		/// <value>Distance at which the wind is decaying [0..1] means 0..max distance</value>
		public float Decay { /** Distance at which the wind is decaying [0..1] means 0..max distance */
			get { return WindForceComponent_GetDecay(((INativeReference)this).Self); } 
			set { WindForceComponent_SetDecay(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Wind type : Unidirectional or Radial</summary>
		/// <value>Wind type : Unidirectional or Radial</value>
		public glitch.collada.ps.E_WIND_TYPE Type { /** Wind type : Unidirectional or Radial */
			// An enum from glitch.collada.ps passed by value. P/Invoke marshals it as its
			// underlying integer type, so that type must match what the native function expects.
			get { return WindForceComponent_GetType(((INativeReference)this).Self); } 
			set { WindForceComponent_SetType(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Turbulence amount measured in meters per second</summary>
		/// <value>Turbulence amount measured in meters per second</value>
		public float Turbulence { /** Turbulence amount measured in meters per second */
			get { return WindForceComponent_GetTurbulence(((INativeReference)this).Self); } 
			set { WindForceComponent_SetTurbulence(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Frequency of wind changes:[0..1] means 0..5Hz</summary>
		/// <value>Frequency of wind changes:[0..1] means 0..5Hz</value>
		public float Frequency { /** Frequency of wind changes:[0..1] means 0..5Hz */
			get { return WindForceComponent_GetFrequency(((INativeReference)this).Self); } 
			set { WindForceComponent_SetFrequency(((INativeReference)this).Self, value); } 
		}

		/// <summary>
		/// [GET/SET]Scale applied to wind direction and turbulence</summary>
		/// <value>Scale applied to wind direction and turbulence</value>
		public float Scale { /** Scale applied to wind direction and turbulence */
			get { return WindForceComponent_GetScale(((INativeReference)this).Self); } 
			set { WindForceComponent_SetScale(((INativeReference)this).Self, value); } 
		}
		#endregion
		#region FastAccess
		/// <summary>
		/// Uses the same level and token rule as the vortex component, with tokens 1 to 6 from this
		/// class's own map. Numbers repeat across classes, so a token only has meaning together
		/// with the class and level that produced it.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value) {
			if (level != 0)
				base.SetFastValueAtLevel(token, level - 1, value);
			else
				switch (token) {
					case 1: Strength = (float)value; break;
					case 2: Decay = (float)value; break;
					// Expects a boxed E_WIND_TYPE; a boxed float, string or other unrelated type
					// throws InvalidCastException.
					case 3: Type = (glitch.collada.ps.E_WIND_TYPE)value; break;
					case 4: Turbulence = (float)value; break;
					case 5: Frequency = (float)value; break;
					case 6: Scale = (float)value; break;
					// Any token other than 1 to 6 at level 0 throws FastAccessException carrying
					// that token.
					default: throw new FastAccessException(token);
				}
		}

		/// <summary>
		/// Returns the current native value boxed; Type comes back as a boxed E_WIND_TYPE rather
		/// than a bare number.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level) {
			if (level != 0)
				return base.GetFastValueAtLevel(token, level - 1);
			switch (token) {
				case 1: return Strength;
				case 2: return Decay;
				case 3: return Type;
				case 4: return Turbulence;
				case 5: return Frequency;
				case 6: return Scale;
				default: throw new FastAccessException(token);
			}
		}
		/// <summary>
		/// A separate static map for this class, so the vortex and wind tables never share entries
		/// even though both start at 1.
		/// </summary>
		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
		/// <summary>
		/// Built once under the type lock, the same way as the vortex map.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int __FastAccess(FastTokenKey fastTokenKey, int level) {
			// Six entries, capacity six. Each value must equal its case label in both switches
			// above.
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(6) {
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.WindForceComponent", "Strength"), 1},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.WindForceComponent", "Decay"), 2},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.WindForceComponent", "Type"), 3},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.WindForceComponent", "Turbulence"), 4},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.WindForceComponent", "Frequency"), 5},
					{new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.WindForceComponent", "Scale"), 6}};
			int token;
			// A lookup miss goes to the scene node base at level + 1, and a hit packs the level
			// into bits 24 and up. For example, Decay is token 2, so at level 1 it gives 2 | (1 <<
			// 24) = 16777218.
			if (! __FastAccessMap.TryGetValue(fastTokenKey, out token))
				token = SceneNodeComponent.GetSceneNodeFastToken(fastTokenKey, level + 1);
			else
				token |= level << 24;
			
			// The result carries the member number in the low 24 bits and the level above them, so
			// SetFastValue and GetFastValue can route it.
			return token;
		}
		#endregion
		#region native declaration
		/// <summary>
		/// Uses the same Cdecl convention and nativeengine library as the vortex declarations, with
		/// entry names carrying the WindForceComponent prefix.
		/// </summary>
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_Construct",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern System.IntPtr WindForceComponent_Construct();
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_GetStrength",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float WindForceComponent_GetStrength(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_SetStrength",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void WindForceComponent_SetStrength(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_GetDecay",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float WindForceComponent_GetDecay(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_SetDecay",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void WindForceComponent_SetDecay(System.IntPtr self, float value);
		/// <summary>
		/// The enum is returned and passed by value and marshaled as its underlying integer,
		/// matching the Type property above.
		/// </summary>
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_GetType",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern glitch.collada.ps.E_WIND_TYPE WindForceComponent_GetType(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_SetType",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void WindForceComponent_SetType(System.IntPtr self, glitch.collada.ps.E_WIND_TYPE value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_GetTurbulence",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float WindForceComponent_GetTurbulence(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_SetTurbulence",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void WindForceComponent_SetTurbulence(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_GetFrequency",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float WindForceComponent_GetFrequency(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_SetFrequency",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void WindForceComponent_SetFrequency(System.IntPtr self, float value);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_GetScale",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern float WindForceComponent_GetScale(System.IntPtr self);
		[System.Runtime.InteropServices.	DllImport("nativeengine", 		EntryPoint="WindForceComponent_SetScale",		CallingConvention= System.Runtime.InteropServices.	CallingConvention.Cdecl)]private static extern void WindForceComponent_SetScale(System.IntPtr self, float value);
		#endregion
	}
}

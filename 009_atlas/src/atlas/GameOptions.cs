/*
 * Exposes the native NativeAtlas library's game-options functions to C# as static methods of
 * GameOptions. Each public method passes its arguments unchanged to a private Cdecl P/Invoke
 * import and returns what the native side reports, covering FPS recording, profile queries and
 * overrides, device specs, color-correction data and effect lists. No state is kept on the managed
 * side, so native return codes and out values reach the caller as they are. Pointer results become
 * managed strings through Marshal.PtrToStringAnsi, while bulk text is copied into caller-supplied
 * StringBuilder buffers that pair with a separate size query.
 */
using System.Runtime.InteropServices;

namespace atlas
{

    public class GameOptions
	{
		/// <summary>
		/// Each member has an explicit number, so adding or reordering members does not change the
		/// integer any existing member holds.
		/// </summary>
		public enum eProfileTweak
		{
			PT_Default     = 0,
			PT_Performance = 1,
			PT_Quality     = 2
		}

		public enum GameOptionsErrorCode
		{
			LIBRARY_NOT_INITIALIZED = 0,
			UNDEFINED_ERROR         = 1
		}

		public enum ProfileValueType
		{
			GO_TYPE_UNKNOWN = 0,
			GO_TYPE_BOOL    = 1,
			GO_TYPE_INT     = 2,
			GO_TYPE_REAL    = 3,
			GO_TYPE_STRING  = 4
		}

		public enum codeVersionNumbers
		{
			UNVERSIONED_CODE              = 1,
			LIB_SAVING_SYSTEM_USING_OLI   = 2
		}

		#region  PInvokes

		/// <summary>
		/// UnmanagedType.U1 makes the native bool a single byte. Without it the marshaller would
		/// read a four-byte Win32 BOOL.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ATLAS_RecordFpsStart(string label, string comment);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RecordFpsPause();

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RecordFpsResume();

		/// <summary>
		/// Unlike pause and resume, stopping takes the label and returns a float computed natively
		/// rather than a ResponseValue.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern float ATLAS_RecordFpsStop(string label);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]

		private static extern bool ATLAS_IsColorCorrectionEnabled();


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]

		private static extern bool ATLAS_HasBetterQuality(string profileType);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]

		private static extern bool ATLAS_HasBetterPerformance(string profileType);

		/// <summary>
		/// The LPStr StringBuilder is a buffer the native side writes an ANSI string into, sized
		/// from the builder's capacity. The bool return reports whether a name was written.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]

		private static extern bool ATLAS_GetLoadedProfileName([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder output, string profileType);

		/// <summary>
		/// Returns a raw pointer to native memory. GetDeviceSpecs converts it to a string, and
		/// nothing on this side frees it.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern System.IntPtr ATLAS_GetDeviceSpecs();

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_SetOverriddenProfile(int profileNo, string i_profileType);

		/// <summary>
		/// On success the native side writes the override number into output through the ref. The
		/// bool return says whether that happened.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ATLAS_GetOverriddenProfile(ref int output, string profileType);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern ResponseValue ATLAS_RemoveOverriddenProfile(string i_profileType);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ATLAS_GetProfileValueBool(string option, [MarshalAs(UnmanagedType.U1)]bool defaultValue);


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern int ATLAS_GetProfileValueInt(string option, int defaultValue);


		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern float ATLAS_GetProfileValueFloat(string option, float defaultValue);

		/// <summary>
		/// Both the option name and the fallback string are marshalled as ANSI, and the result
		/// comes back as a pointer rather than a string.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern System.IntPtr ATLAS_GetProfileValueString(string option, string defaultValue);

		/// <summary>
		/// The size and data imports come in pairs. The int status comes back directly, and the
		/// needed length is written through the ref argument.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ATLAS_GetDeviceSpecsSize(ref int size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern int ATLAS_GetDeviceSpecsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size);

		/// <summary>
		/// Both the data pointer and its size come back through ref parameters, so the caller gets
		/// native memory and must read it with Marshal.
		/// </summary>
		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern int ATLAS_GetColorCorrectionMatrix(string name, ref System.IntPtr data, ref int size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern int ATLAS_GetProfileSliderInfo(ref System.IntPtr data, ref int size, string profileType);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ATLAS_GetIntEffectsSize(ref int size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern int ATLAS_GetIntEffectsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ATLAS_GetBoolEffectsSize(ref int size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern int ATLAS_GetBoolEffectsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ATLAS_GetFloatEffectsSize(ref int size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern int ATLAS_GetFloatEffectsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ATLAS_GetStringEffectsSize(ref int size);

		[DllImport("NativeAtlas", CallingConvention=CallingConvention.Cdecl)]

		private static extern int ATLAS_GetStringEffectsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size);

		#endregion //PInvokes
	

		
		/// <summary>
		/// Returns the native single-byte bool directly. This is the only call in the FPS group
		/// that reports success as a bool.
		/// </summary>
		public static bool RecordFpsStart(string label, string comment)
		{
			return ATLAS_RecordFpsStart(label, comment);
		}

		public static ResponseValue RecordFpsPause()
		{
			return ATLAS_RecordFpsPause();
		}

		public static ResponseValue RecordFpsResume()
		{
			return ATLAS_RecordFpsResume();
		}

		/// <summary>
		/// Passes the same label that was given to RecordFpsStart and returns the native float
		/// unchanged.
		/// </summary>
		public static float RecordFpsStop(string label)
		{
			return ATLAS_RecordFpsStop(label);
		}


		public static bool IsColorCorrectionEnabled()
		{
			return ATLAS_IsColorCorrectionEnabled();
		}


		public static bool HasBetterQuality(string profileType)
		{
			return ATLAS_HasBetterQuality(profileType);
		}

		public static bool HasBetterPerformance(string profileType)
		{
			return ATLAS_HasBetterPerformance(profileType);
		}

		public static bool GetLoadedProfileName([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder output, string profileType)
		{
			return ATLAS_GetLoadedProfileName(output, profileType);
		}


		/// <summary>
		/// Marshal.PtrToStringAnsi copies up to the first null byte. If the native call returns
		/// IntPtr.Zero, the result is null.
		/// </summary>
		public static string GetDeviceSpecs()
		{
			return Marshal.PtrToStringAnsi(ATLAS_GetDeviceSpecs());
		}

		public static ResponseValue SetOverriddenProfile(int profileNo, string i_profileType)
		{
			return ATLAS_SetOverriddenProfile(profileNo, i_profileType);
		}

		/// <summary>
		/// On entry, output holds whatever the caller set. Only trust it after a true return.
		/// </summary>
		public static bool GetOverriddenProfile(ref int output, string profileType)
		{
			return ATLAS_GetOverriddenProfile(ref output, profileType);
		}

		public static ResponseValue RemoveOverriddenProfile(string i_profileType)
		{
			return ATLAS_RemoveOverriddenProfile(i_profileType);
		}



		/// <summary>
		/// The default is chosen by the caller and handed to the native lookup, which decides when
		/// it is returned.
		/// </summary>
		public static bool GetProfileValueBool(string option, [MarshalAs(UnmanagedType.U1)]bool defaultValue)
		{
			return ATLAS_GetProfileValueBool(option, defaultValue);
		}

		
		public static int GetProfileValueInt(string option, int defaultValue)
		{
			return ATLAS_GetProfileValueInt(option, defaultValue);
		}

		
		public static float GetProfileValueFloat(string option, float defaultValue)
		{
			return ATLAS_GetProfileValueFloat(option, defaultValue);
		}

		/// <summary>
		/// As with GetDeviceSpecs, the native pointer is copied into a new managed string, and a
		/// zero pointer yields null.
		/// </summary>
		public static string GetProfileValueString(string option, string defaultValue)
		{
			return Marshal.PtrToStringAnsi(ATLAS_GetProfileValueString(option, defaultValue));
		}
		



		/// <summary>
		/// Writes the size reported for the device-specs text into the caller's variable. The int
		/// result is the native status.
		/// </summary>
		public static int GetDeviceSpecsSize(ref int size)
		{
			return ATLAS_GetDeviceSpecsSize(ref size);
		}

		
		/// <summary>
		/// The StringBuilder should have at least size characters of capacity, because the
		/// marshaller allocates the native buffer from that capacity. A typical sequence is
		/// GetDeviceSpecsSize followed by this call with that size.
		/// </summary>
		public static int GetDeviceSpecsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size)
		{
			return ATLAS_GetDeviceSpecsData(data, size);
		}

		
		/// <summary>
		/// The name picks the matrix. On return, data points at native memory and size gives its
		/// length as reported natively.
		/// </summary>
		public static int GetColorCorrectionMatrix(string name, ref System.IntPtr data, ref int size)
		{
			return ATLAS_GetColorCorrectionMatrix(name, ref data, ref size);
		}


		/// <summary>
		/// Works like GetColorCorrectionMatrix, but picks the data by profile type instead of by
		/// name.
		/// </summary>
		public static int GetProfileSliderInfo(ref System.IntPtr data, ref int size, string profileType)
		{
			return ATLAS_GetProfileSliderInfo(ref data, ref size, profileType);
		}

		public static int GetIntEffectsSize(ref int size)
		{
			return ATLAS_GetIntEffectsSize(ref size);
		}

		/// <summary>
		/// Follows the same size-then-buffer pattern as GetDeviceSpecsData. The int, bool, float
		/// and string effect calls differ only in which native list they read.
		/// </summary>
		public static int GetIntEffectsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size)
		{
			return ATLAS_GetIntEffectsData(data, size);
		}

		public static int GetBoolEffectsSize(ref int size)
		{
			return ATLAS_GetBoolEffectsSize(ref size);
		}

		public static int GetBoolEffectsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size)
		{
			return ATLAS_GetBoolEffectsData(data, size);
		}

		public static int GetFloatEffectsSize(ref int size)
		{
			return ATLAS_GetFloatEffectsSize(ref size);
		}

		public static int GetFloatEffectsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size)
		{
			return ATLAS_GetFloatEffectsData(data, size);
		}

		public static int GetStringEffectsSize(ref int size)
		{
			return ATLAS_GetStringEffectsSize(ref size);
		}

		public static int GetStringEffectsData([MarshalAs(UnmanagedType.LPStr)]System.Text.StringBuilder data, uint size)
		{
			return ATLAS_GetStringEffectsData(data, size);
		}


	}



}

/*
 * Wraps the nativeengine library so managed code can read device, screen, locale and platform
 * details, and can trigger a few native actions: keeping the screen on, copying to the clipboard,
 * sharing text and starting a process. Nearly every member is static: a public property or method
 * calls a private Cdecl import and turns the result into a managed value. Native strings are
 * converted in one of two ways: through MoreMarshal, which copies the text and then destroys the
 * native buffer, or through UTF8StringMarshaler, which also prepares string arguments and cleans
 * up their buffers after the call. Nothing is cached, so each read is a fresh native call, and the
 * talrolin text is fetched again and parsed into a new dictionary on every lookup. Safe-area
 * insets and disk space come back through caller-provided buffers that native code writes into,
 * while the instance side only holds an optional native handle behind a dispose pattern.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Provides access to certain information about the platform.
    /// </summary>
    public class PlatformInfo : IDisposable, INativeReference
    {
        /// <summary>
        /// Represents a platform's orientations.
        /// </summary>
        public enum Orientation
        {
            /// <summary>
            /// Undefined orientation.
            /// </summary>
            UNDEFINED = 0,

            /// <summary>
            /// Portrait orientation.
            /// </summary>
            PORTRAIT = 1 << 0,

            /// <summary>
            /// Portrait upside down orientation.
            /// </summary>
            PORTRAIT_REVERSED = 1 << 1,

            /// <summary>
            /// Landscape right orientation.
            /// </summary>
            LANDSCAPE_RIGHT = 1 << 2,

            /// <summary>
            /// Landscape left orientation.
            /// </summary>
            LANDSCAPE_LEFT = 1 << 3,
        }

        /// <summary>
        /// Defines the possible platform types.
        /// </summary>
        public enum PlatformType
        {
            /// <summary>
            /// Microsoft's Windows 32-bit platform.
            /// </summary>
            Win32,

            /// <summary>
            /// Apple's iOS platform.
            /// </summary>
            iOS,

            /// <summary>
            /// Apple's tvOS platform.
            /// </summary>
            tvOS,

            /// <summary>
            /// Apple's macOS platform.
            /// </summary>
            macOS,

            /// <summary>
            /// Google's Android platform.
            /// </summary>
            Android,

            /// <summary>
            /// Microsoft's UWP platform.
            /// </summary>
            UWP,

            /// <summary>
            /// Linux platform.
            /// </summary>
            Linux,

            /// <summary>
            /// Microsoft's GameCore platform.
            /// </summary>
            GameCore,

            /// <summary>
            /// Web platform.
            /// </summary>
            WEB,

            /// <summary>
            /// Steam platform.
            /// </summary>
            Steam = 9,

            /// <summary>
            /// Nintendo Switch platform.
            /// </summary>
            Nx,

            /// <summary>
            /// Unknown platform.
            /// </summary>
            Unknown,

            /// <summary>
            /// Android on Amazon's devices and store.
            /// </summary>
            AmazonAndroid,

            /// <summary>
            /// Sony's PlayStation 3, whose crash reporter the main loop installs (Ixtarex.Firebase.Crashlytics).
            /// </summary>
            PS3,
        }

        /// <summary>
        /// Provides the safe area display on the device.
        /// The number can be possitive or negative depending on the orientation and device configuration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SafeAreaInsets
        {
            /// <summary>
            /// Gets the left safe area.
            /// </summary>
            /// <value>The left safe area.</value>
            public int Left  { get; set; }

            /// <summary>
            /// Gets rigth safe area.
            /// </summary>
            /// <value>The rigth safe area.</value>
            public int Right  { get; set; }

            /// <summary>
            ///  Gets the top safe area.
            /// </summary>
            /// <value>The top safe area.</value>
            public int Top  { get; set; }

            /// <summary>
            ///  Gets the bootom safe area.
            /// </summary>
            /// <value>The bootom safe area.</value>
            public int Bottom  { get; set; }

            /// <summary>
            /// The instance Marshal.PtrToStructure creates before it reads the native insets into it.
            /// </summary>
            public SafeAreaInsets() { }

            /// <summary>
            /// Initializes a new instance of the <see cref="Ixtarex.Engine.PlatformInfo+SafeAreaInsets"/> class.
            /// </summary>
            /// <param name="left">Left.</param>
            /// <param name="right">Right.</param>
            /// <param name="top">Top.</param>
            /// <param name="bottom">Bottom.</param>
            public SafeAreaInsets(int left, int right, int top, int bottom)
            {
                // Arguments arrive as left, right, top, bottom, the same order in which the
                // properties are declared. All four are plain ints, so a caller passing top first
                // would silently swap sides with no error.
                this.Left   = left;
                this.Right  = right;
                this.Top    = top;
                this.Bottom = bottom;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Ixtarex.Engine.PlatformInfo+SafeAreaInsets"/> class.
            /// </summary>
            /// <param name="area">Area.</param>
            public SafeAreaInsets(PlatformInfo.SafeAreaInsets area)
            {
                // Copies the four values into a separate instance, so later changes to either
                // object leave the other alone. A null area throws NullReferenceException on the
                // first read.
                Left = area.Left;
                Right = area.Right;
                Top = area.Top;
                Bottom = area.Bottom;
            }
        }

        #region Interop method declarations
        /// <summary>
        /// Each import binds to an export of the library named nativeengine with the Cdecl
        /// convention. The EntryPoint text must match the native export name exactly, or the first
        /// call throws EntryPointNotFoundException.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "PlatformInfo_GetDeviceType", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceType();

        /// <summary>
        /// The url string has no MarshalAs, so the runtime's default string marshaling applies. The
        /// returned pointer is a native string that PopulateURLParameters converts and then
        /// releases through MoreMarshal.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "PlatformInfo_PopulateURLParameters_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_PopulateURLParameters_private(string url);

        /// <summary>
        /// The return is read as a single byte, where zero means false and any other value means
        /// true. Without U1 the default bool marshaling would read a four-byte value.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "PlatformInfo_IsDevelopment", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PlatformInfo_IsDevelopment();

        #endregion

        /// <summary>
        /// Gets all talrolin info.
        /// </summary>
        /// <value>The talrolin info.</value>
        public static string AllTalrolinInfo
        {
            get
            {
                // Every read makes a fresh native call and nothing is cached. ParsedTalrolinInfo
                // and GetTalrolinInfo pay for this call again each time they run.
                IntPtr ptr = PlatformInfo_GetAllTalrolinInfo_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                // The text must be copied into a managed string before the native buffer is
                // destroyed. Swapping these two lines would make the conversion read released
                // memory.
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Gets the talrolin info as key/value pairs, one per line in the form "key = value".
        /// </summary>
        /// <value>The parsed talrolin info.</value>
        public static Dictionary<string, string> ParsedTalrolinInfo
        {
            get
            {
                // Fetches the whole info text again and builds a new dictionary on every access. A
                // caller reading many keys should keep the returned dictionary rather than reading
                // this property per key.
                string info = AllTalrolinInfo;
                var result = new Dictionary<string, string>();
                // The separator includes the surrounding spaces. A line such as "a=b", written
                // without spaces around the equals sign, is not split and ends up skipped.
                string[] separator = new string[] { " = " };
                // Lines are split only on '\n'. If native lines end with "\r\n", the '\r' stays at
                // the end of each value.
                foreach (string line in info.Split('\n'))
                {
                    // The limit of 2 splits only at the first " = ". So "a = b = c" yields key "a"
                    // and value "b = c", and a line with no separator gives a single part.
                    string[] parts = line.Split(separator, 2, StringSplitOptions.None);
                    // Blank lines and lines without the separator produce one part and are dropped
                    // without notice.
                    if (parts.Length == 2)
                    {
                        // The indexer overwrites rather than throwing as Add would. A key that
                        // appears twice keeps the value from its later line.
                        result[parts[0]] = parts[1];
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets a single talrolin info value.
        /// </summary>
        /// <returns>The value, or <paramref name="defaultValue"/> if the key is missing.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        public static string GetTalrolinInfo(string key, string defaultValue = null)
        {
            string value;
            // Parses the full info text for every single lookup. A null key makes TryGetValue
            // throw ArgumentNullException, and an absent key returns defaultValue, which is null
            // unless the caller passes one.
            if (ParsedTalrolinInfo.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the country code of the device locale.
        /// </summary>
        /// <value>The country code.</value>
        public static string CountryCode
        {
            get
            {
                // Example: an info line "locale.countryCode = US" makes this return "US". With no
                // such line it returns null, because null is passed as the default.
                return GetTalrolinInfo("locale.countryCode", null);
            }
        }

        /// <summary>
        /// Represents the device manufacturer.
        /// </summary>
        public static string Manufacturer
        {
            get
            {
                // Uses the same pattern as AllTalrolinInfo: one native call, then a copy into a
                // managed string, then destruction of the native buffer.
                IntPtr ptr = PlatformInfo_GetManufacturer_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the device GPU.
        /// </summary>
        public static string DeviceGPU
        {
            get
            {
                // Converts and destroys just like Manufacturer. The value is not stored, so every
                // read goes back to native code.
                IntPtr ptr = PlatformInfo_GetDeviceGPU_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the device's build device info.
        /// </summary>
        public static string DeviceBuildDevice
        {
            get
            {
                // Same convert-then-destroy steps. The meaning of the text is defined entirely by
                // the native side for the current platform.
                IntPtr ptr = PlatformInfo_GetDeviceBuildDevice_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the device's build product info.
        /// </summary>
        public static string DeviceBuildProduct
        {
            get
            {
                IntPtr ptr = PlatformInfo_GetDeviceBuildProduct_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the device's chipset.
        /// </summary>
        public static string DeviceChipset
        {
            get
            {
                // Same convert-then-destroy steps as the other device strings above.
                IntPtr ptr = PlatformInfo_GetDeviceChipset_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the device's system on chip (SOC).
        /// </summary>
        public static string DeviceSoc
        {
            get
            {
                IntPtr ptr = PlatformInfo_GetDeviceSoc_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the device's architecture.
        /// </summary>
        public static string DeviceArchitecture
        {
            get
            {
                // Same convert-then-destroy steps. DeviceMicroArch below reads a different native
                // export with the same handling.
                IntPtr ptr = PlatformInfo_GetDeviceArchitecture_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the device's micro architecture.
        /// </summary>
        public static string DeviceMicroArch
        {
            get
            {
                IntPtr ptr = PlatformInfo_GetDeviceMicroArch_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the user's storage space.
        /// This can be used as a base path for stgs files, for example.
        /// It may NOT be writable (notably on consoles).
        /// </summary>
        public static string DeviceUserFolder
        {
            get
            {
                // The path is fetched from native code on each read. Nothing here checks that the
                // folder exists or can be written to before a caller builds file paths on it.
                IntPtr ptr = PlatformInfo_GetDeviceUserFolder_private();
                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the screen size in pixels.
        /// </summary>
        public static Vector2 ScreenSize
        {
            get
            {
                // Builds the vector from two separate native reads, width first and then height,
                // so each access queries the native side twice.
                return new Vector2(ScreenPixelWidth, ScreenPixelHeight);
            }
        }

        /// <summary>
        /// Represents the screen size adjusted by the screen scale.
        /// </summary>
        public static Vector2 AdjustedScreenSize
        {
            get
            {
                // Each access makes three native calls: width, height and scale. Example: a 1125
                // by 2436 pixel screen with ScreenScale 3, divided per component, gives 375 by
                // 812.
                return ScreenSize / ScreenScale;
            }
        }

        /// <summary>
        /// Represents the device model.
        /// </summary>
        public static string DeviceModel
        {
            get
            {
                // Same convert-then-destroy steps. The result is the string the native side
                // reports for the model.
                IntPtr ptr = PlatformInfo_GetDeviceModel_private();

                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Populates the URL parameters.
        /// </summary>
        /// <param name="url">URL.</param>
        public static string PopulateURLParameters(string url) {
            // Passes url straight to the import, which returns a new native string. That string is
            // converted to a managed string first and only then released.
            // PopulateURLParameters_private instead prepares url through UTF8StringMarshaler
            // before the call.
            var ptr = PlatformInfo_PopulateURLParameters_private(url);
            var result = MoreMarshal.NativeStringToString(ptr);
            MoreMarshal.DestroyNativeString(ptr);
            return result;
        }

        /// <summary>
        /// Represents the firmware of the device.
        /// </summary>
        public static string Firmware
        {
            get
            {
                // Same convert-then-destroy steps as the other device strings.
                IntPtr ptr = PlatformInfo_GetFirmware_private();

                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Gets the current operator of the game based on the platform.
        /// </summary>
        /// <value>The current operator.</value>
        public static string Operator
        {
            get
            {

                // Switches on the value CurrentPlatform reads from native code, so each access
                // makes one native call before choosing a code.
                switch (CurrentPlatform)
                {
                  // Only Win32, Android, Steam and Nx have their own codes. Every other value,
                  // including iOS, macOS, Linux, Unknown and any number outside the enum, reaches
                  // the default branch.
                  case PlatformType.Win32:
                    {
                        return "WIN32";
                    }
                  case PlatformType.Android:
                    {
                        return "ANMP";
                    }
                  case PlatformType.Steam:
                    {
                        return "STEAM";
                    }
                  case PlatformType.Nx:
                    {
                        return "NX";
                    }
                  // AmazonAndroid is a separate enum value from Android, so it lands in this
                  // branch with the Apple platforms rather than in the Android case.
                  default:
                    {
                        return "IPHO";
                    }
                }
            }
        }

        /// <summary>
        /// Gets the mac address.
        /// </summary>
        /// <value>The mac address.</value>
        public static string MacAddress
        {
            get
            {
                // Same convert-then-destroy steps. The returned text is whatever the native side
                // produces for this platform.
                IntPtr ptr = PlatformInfo_GetMacAddress_private();

                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the IDFA.
        /// </summary>
        public static string Idfa
        {
            get
            {
                // Same convert-then-destroy steps as MacAddress. Idfv below follows the identical
                // pattern.
                IntPtr ptr = PlatformInfo_GetIdfa_private();

                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// Represents the IDFV.
        /// </summary>
        public static string Idfv
        {
            get
            {
                IntPtr ptr = PlatformInfo_GetIdfv_private();

                var result = MoreMarshal.NativeStringToString(ptr);
                MoreMarshal.DestroyNativeString(ptr);
                return result;
            }
        }

        /// <summary>
        /// The safe area insets, as SafeArea reads them.
        /// </summary>
        public static SafeAreaInsets GetSafeAreaInsets()
        {
            // Forwards to SafeArea, so it behaves the same way, including returning zero insets
            // when the native read throws.
            return SafeArea;
        }

        /// <summary>
        /// Gets the safe area.
        /// </summary>
        /// <value>The safe area.</value>
        public static SafeAreaInsets SafeArea
        {
            get
            {
                // Starts from zero insets so that, if anything below throws, the caller still gets
                // an object with all four sides at 0.
                SafeAreaInsets area = new SafeAreaInsets(0, 0, 0, 0);
                // Turns the managed object into a native pointer. Because the buffer is released
                // below with Marshal.FreeHGlobal, this pointer has to come from the global heap.
                IntPtr ptr = MoreMarshal.ObjToPtrUntracked(area);
                try
                {
                    // Native code writes the four ints into the buffer that ptr points at.
                    PlatformInfo_GetSafeAreaInsets_private(ptr);
                    // Builds a new SafeAreaInsets from the buffer, reading four ints in the field
                    // order Left, Right, Top, Bottom that the Sequential layout fixes. The native
                    // struct must use the same order and int size, so reordering the properties
                    // would swap the values read.
                    area = (SafeAreaInsets)Marshal.PtrToStructure(ptr, typeof(SafeAreaInsets));
                }
                catch (Exception e)
                {
                    // A failure such as a marshaling error is written to the console and
                    // swallowed. area still holds the zero insets built above.
                    Console.WriteLine("[PlatformInfo]: " + e.Message + " " + e.StackTrace);
                }

                // Reached on both the success path and the caught-exception path, so the buffer is
                // released once either way.
                Marshal.FreeHGlobal(ptr);
                return area;
            }
        }

        /// <summary>
        /// Holds two 64-bit counts that native code fills through pointers. The unit is whatever
        /// the native side writes, and both stay 0 if it writes nothing.
        /// </summary>
        public struct DiskSpaceInfo
        {
            public ulong Total;
            public ulong Available;
        }

        public static DiskSpaceInfo  GetDiskSpaceInfo()
        {
            DiskSpaceInfo result;
            // Both fields start at zero, so they are returned as 0 if the native call leaves them
            // untouched.
            result.Total = 0;
            result.Available = 0;
            unsafe
            {
                // result is a local struct on the stack, so the garbage collector never moves it
                // and its field addresses need no fixed block. The unsafe block does require the
                // project to allow unsafe code.
                ulong* PTOTAL = &result.Total;
                ulong* PAVAILABLE = &result.Available;
                // Native code writes both counts directly into result's fields. This call returns
                // nothing, so a failure here looks the same as real zero values, unlike
                // GetDiskSpaceByPath, which throws.
                GetDiskSpaceInfo_private((IntPtr) PTOTAL, (IntPtr) PAVAILABLE);
            }//unsafe
            return result;
        }

        public static DiskSpaceInfo GetDiskSpaceByPath(string path)
        {
            DiskSpaceInfo result;
            result.Total = 0;
            result.Available = 0;
            unsafe
            {
                // Same stack addresses as in GetDiskSpaceInfo. They stay valid because result
                // lives until the method returns.
                ulong* PTOTAL = &result.Total;
                ulong* PAVAILABLE = &result.Available;
                // Goes through GetDiskSpaceByPath_private, which prepares the path with
                // UTF8StringMarshaler before the native call. A false return becomes an exception,
                // so callers must catch it instead of testing for zeros.
                if (GetDiskSpaceByPath_private((IntPtr)PTOTAL, (IntPtr)PAVAILABLE, path) == false)
                {
                    // Example: for path "/data" the message reads "failed for path '/data'". A
                    // null path yields an empty pair of quotes.
                    throw new Exception("failed for path '" + path + "'");
                }
            }//unsafe
            return result;
        }

        #region Interop method declarations
        /// <summary>
        /// Called only by CloseHandle, and only when this instance owns its handle.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_Destruct", CallingConvention=CallingConvention.Cdecl)]
        private static extern void PlatformInfo_Destruct(IntPtr self);

        /// <summary>
        /// The string-returning imports in this region hand back native pointers. The properties
        /// above release them with MoreMarshal.DestroyNativeString after copying.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetAllTalrolinInfo_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetAllTalrolinInfo_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetManufacturer_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetManufacturer_private();

        /// <summary>
        /// The numeric imports return their values directly, with no conversion or release step.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceCores", CallingConvention=CallingConvention.Cdecl)]
        private static extern int PlatformInfo_GetDeviceCores();

        /// <summary>
        /// Returns a float whose unit is defined by the native side; DeviceCPUFMax passes it
        /// through unchanged.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceCPUFMax", CallingConvention=CallingConvention.Cdecl)]
        private static extern float PlatformInfo_GetDeviceCPUFMax();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceGPU_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceGPU_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceGPUMaxFreq", CallingConvention=CallingConvention.Cdecl)]
        private static extern float PlatformInfo_GetDeviceGPUMaxFreq();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceBuildDevice_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceBuildDevice_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceBuildProduct_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceBuildProduct_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceChipset_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceChipset_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceSoc_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceSoc_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceArchitecture_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceArchitecture_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceMicroArch_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceMicroArch_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceUserFolder_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceUserFolder_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetGraphicsFeatureLevel", CallingConvention=CallingConvention.Cdecl)]
        private static extern int PlatformInfo_GetGraphicsFeatureLevel();

        /// <summary>
        /// The native int is reinterpreted as PlatformType, so the numbering must match the native
        /// side. The implicit values run from Win32 = 0 to WEB = 8, Steam = 9 repeats the value it
        /// would get anyway, then come Nx = 10, Unknown = 11, AmazonAndroid = 12 and PS3 = 13.
        /// Inserting a member before the end shifts every later value.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetCurrentPlatform", CallingConvention=CallingConvention.Cdecl)]
        private static extern PlatformInfo.PlatformType PlatformInfo_GetCurrentPlatform();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceName", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceName();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceModel_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceModel_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetFirmware_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetFirmware_private();

        /// <summary>
        /// Both memory counts come back as unsigned 64-bit values. Their unit is set by the native
        /// side.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetPhysicalMemory", CallingConvention=CallingConvention.Cdecl)]
        private static extern ulong PlatformInfo_GetPhysicalMemory();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetVirtualMemory", CallingConvention=CallingConvention.Cdecl)]
        private static extern ulong PlatformInfo_GetVirtualMemory();

        /// <summary>
        /// Width and height are separate exports. ScreenSize calls both in turn.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetScreenPixelWidth", CallingConvention=CallingConvention.Cdecl)]
        private static extern int PlatformInfo_GetScreenPixelWidth();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetScreenPixelHeight", CallingConvention=CallingConvention.Cdecl)]
        private static extern int PlatformInfo_GetScreenPixelHeight();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetScreenScale", CallingConvention=CallingConvention.Cdecl)]
        private static extern float PlatformInfo_GetScreenScale();

        /// <summary>
        /// The Orientation values are distinct bits 1, 2, 4 and 8, with 0 as undefined, so the
        /// native int maps straight onto them. A combined value such as 3 can be represented, but
        /// without a Flags attribute it prints as the number 3.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetCurrentOrientation", CallingConvention=CallingConvention.Cdecl)]
        private static extern PlatformInfo.Orientation PlatformInfo_GetCurrentOrientation();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDeviceRegion", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetDeviceRegion();

        /// <summary>
        /// The bool parameter is passed as a single byte.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_KeepScreenOn", CallingConvention=CallingConvention.Cdecl)]
        private static extern void PlatformInfo_KeepScreenOn([MarshalAs(UnmanagedType.U1)] bool keepScreenOn);

        /// <summary>
        /// Writes into a caller-provided buffer instead of returning a struct, so the buffer must
        /// hold at least four ints in SafeAreaInsets order.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetSafeAreaInsets_private", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PlatformInfo_GetSafeAreaInsets_private(IntPtr result);

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetMacAddress_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetMacAddress_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetIdfa_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetIdfa_private();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetIdfv_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetIdfv_private();

        /// <summary>
        /// Returns a one-byte bool, read the same way as PlatformInfo_IsDevelopment.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetIdfaOptout", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PlatformInfo_GetIdfaOptout();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetHDIDFV", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetHDIDFV();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetSerial", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetSerial();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetAndroidID", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetAndroidID();

        /// <summary>
        /// These two return raw native pointers that the properties below pass out unchanged.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetAndroidMainActivity", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetAndroidMainActivity();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetAndroidJavaVM", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr PlatformInfo_GetAndroidJavaVM();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetScreenInchWidth", CallingConvention=CallingConvention.Cdecl)]
        private static extern float PlatformInfo_GetScreenInchWidth();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetScreenInchHeight", CallingConvention=CallingConvention.Cdecl)]
        private static extern float PlatformInfo_GetScreenInchHeight();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDensityDpi", CallingConvention=CallingConvention.Cdecl)]
        private static extern int PlatformInfo_GetDensityDpi();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetNativeDensityDpi", CallingConvention=CallingConvention.Cdecl)]
        private static extern int PlatformInfo_GetNativeDensityDpi();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDensity", CallingConvention=CallingConvention.Cdecl)]
        private static extern float PlatformInfo_GetDensity();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetNativeScale", CallingConvention=CallingConvention.Cdecl)]
        private static extern float PlatformInfo_GetNativeScale();

        /// <summary>
        /// Three arguments: two strings marshaled by default and a bool passed as a single byte.
        /// StartProcess prepares both strings before calling.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_StartProcess", CallingConvention=CallingConvention.Cdecl)]
        private static extern void PlatformInfo_StartProcess(string command, string workDir, [MarshalAs(UnmanagedType.U1)] bool inheritHandles);

        /// <summary>
        /// Takes two pointers to ulong slots that the native side fills. GetDiskSpaceInfo passes
        /// the addresses of its local struct's fields.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDiskSpaceInfo_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern void PlatformInfo_GetDiskSpaceInfo_private(IntPtr total, IntPtr available);

        /// <summary>
        /// Like the import above, but the bool return reports success for the given path.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetDiskSpaceByPath_private", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool PlatformInfo_GetDiskSpaceByPath_private(IntPtr total, IntPtr available, string path);

        /// <summary>
        /// Returns a signed 64-bit count of milliseconds whose starting point is set natively.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_GetTimeMS", CallingConvention=CallingConvention.Cdecl)]
        private static extern long PlatformInfo_GetTimeMS();

        [DllImport("nativeengine", EntryPoint="PlatformInfo_CopyTextToClipBoard", CallingConvention=CallingConvention.Cdecl)]
        private static extern void PlatformInfo_CopyTextToClipBoard(string text);

        /// <summary>
        /// Takes three strings in the order title, messages, share_via. ShareInfo prepares them in
        /// that same order.
        /// </summary>
        [DllImport("nativeengine", EntryPoint="PlatformInfo_ShareInfo", CallingConvention=CallingConvention.Cdecl)]
        private static extern void PlatformInfo_ShareInfo(string title, string messages, string share_via);


        /// <summary>
        /// Instance of native object
        /// </summary>
        [Ixtarex.Templates.TemplateIgnoreAttribute(true)]
        private IntPtr self = IntPtr.Zero;

        /// <summary>
        /// Native object accessor
        /// </summary>
        [Ixtarex.Templates.TemplateIgnoreAttribute(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero handle means either InitSelf was never called, since the public
                // constructor leaves it zero, or CloseHandle already ran. Both cases throw
                // ObjectDisposedException naming the runtime type, so subclasses show their own
                // name.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// disposed makes Dispose2 run its body only once. autoDestroy records whether this object
        /// owns the native handle and must destruct it.
        /// </summary>
        private bool disposed = false;
        private bool autoDestroy = true;
        /// <summary>
        /// Raised only from an explicit Dispose, never during finalization. It fires before the
        /// handle is closed, so handlers can still use Self.
        /// </summary>
        protected event Action Disposing;

        protected void InitSelf(IntPtr _self, bool autoDestroy=true)
        {
            // Sets the handle that Self returns.
            self = _self;
            this.autoDestroy = autoDestroy;
            // A false autoDestroy marks the handle as owned elsewhere. CloseHandle will then never
            // destruct it, and the finalizer's warning is suppressed right away.
            if (!autoDestroy) {
                GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle()
        {
            // Both conditions must hold. A zero handle means there is nothing to release, and a
            // handle with autoDestroy false stays non-zero, so Self keeps returning it even after
            // Dispose.
            if (self != IntPtr.Zero && autoDestroy) {

                PlatformInfo_Destruct(self);
                // Zeroing the handle after destruction makes a second call do nothing and makes
                // Self throw from then on.
                self = IntPtr.Zero;
            }
        }


        void IDisposable.Dispose()
        {
            // Passes true so Disposing handlers run, then suppresses the finalizer so its warning
            // is not printed later.
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forwards through the interface cast so both ways of disposing share one path.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Virtual so subclasses can add cleanup. The order matters: the event runs first, then
        /// CloseHandle, then the flag is set, because handlers may still need the handle.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Checked for null because raising an event that has no subscribers would
                    // throw.
                    if (Disposing != null)
                    {
                        Disposing();
                    }
                }

                 // Release unmanaged resources.
                 CloseHandle();

                 // Set last, after CloseHandle. If the native destruct call throws, the flag stays
                 // false and a later Dispose runs the whole body again, handlers included.
                 disposed = true;
             }
         }

         ~PlatformInfo()
         {
            // Only prints a warning and does not call Dispose2 or CloseHandle, so an owned handle
            // is not destructed from here. Explicit Dispose and InitSelf with autoDestroy false
            // both stop this from running.
            Console.WriteLine("WARNING: Object of type PlatformInfo was not disposed");
         }

        /// <summary>
        /// Leaves self at zero, so Self throws until a subclass calls InitSelf. The static members
        /// need no instance at all.
        /// </summary>
        public PlatformInfo() {
        }

        public static System.String GetDeviceType()
        {
            // Converts the returned native pointer to a managed string through the
            // UTF8StringMarshaler instance obtained with the "empty" cookie.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceType());
        }

        protected static System.String PopulateURLParameters_private(System.String url)
        {
            // Marshals url into a native buffer first. When that yields a pointer, url is replaced
            // by PtrToStringAnsi's reading of those bytes, so the import receives this read-back
            // text, which the runtime marshals once more for the call.
            var urlPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(url);
            url = (urlPtr == IntPtr.Zero) ? url : Marshal.PtrToStringAnsi(urlPtr);
            var nativeResult = PlatformInfo_PopulateURLParameters_private(url);
            var result =(string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(nativeResult);
            // The buffer made at the start is released only after the native call and the result
            // conversion. A zero pointer is handed to CleanUpNativeData as well.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(urlPtr);
            return result;
        }

        public static System.Boolean IsDevelopment()
        {
            // Asks the native side on each call; the answer is not stored.
            return PlatformInfo_IsDevelopment();
        }

        public static void KeepScreenOn([MarshalAs(UnmanagedType.U1)] System.Boolean keepScreenOn)
        {
            // Forwards the flag directly to the native side as a single byte.
            PlatformInfo_KeepScreenOn(keepScreenOn);
        }

        protected static System.Boolean GetSafeAreaInsets_private(System.IntPtr result)
        {
            // Gives subclasses the raw insets call. The caller owns the buffer, must size it for
            // four ints as SafeArea does, and gets the native success flag back.
            return PlatformInfo_GetSafeAreaInsets_private(result);
        }        /// <summary>
        /// Returns the HDIDFV.
        /// </summary>
        public static System.String GetHDIDFV()
        {
            // Converts the native pointer through UTF8StringMarshaler on every call. GetSerial and
            // GetAndroidID below follow the same single step.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetHDIDFV());
        }

        /// <summary>
        /// Serial ID 
        /// </summary>
        public static System.String GetSerial()
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetSerial());
        }

        /// <summary>
        /// Returns the Android ID 
        /// </summary>
        public static System.String GetAndroidID()
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetAndroidID());
        }

        public static System.IntPtr AndroidMainActivity {
            // AggressiveInlining asks the JIT to inline these one-line getters, so a read costs
            // little more than the native call itself.
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // Returns the native pointer unchanged. It is only meaningful to native code, not
                // a managed object.
                return PlatformInfo_GetAndroidMainActivity();
            }
        }

        public static System.IntPtr AndroidJavaVM {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                return PlatformInfo_GetAndroidJavaVM();
            }
        }

        public static void StartProcess(System.String command, System.String workDir, [MarshalAs(UnmanagedType.U1)] System.Boolean inheritHandles)
        {
            // command is first marshaled to a native buffer and read back, the same way
            // PopulateURLParameters_private handles url.
            var commandPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(command);
            command = (commandPtr == IntPtr.Zero) ? command : Marshal.PtrToStringAnsi(commandPtr);
            // workDir goes through the same steps, after command.
            var workDirPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(workDir);
            workDir = (workDirPtr == IntPtr.Zero) ? workDir : Marshal.PtrToStringAnsi(workDirPtr);
            PlatformInfo_StartProcess(command, workDir, inheritHandles);
            // Both buffers are released only after the process call returns, in the order they
            // were made.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(commandPtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(workDirPtr);
        }

        protected static void GetDiskSpaceInfo_private(System.IntPtr total, System.IntPtr available)
        {
            // Forwards both pointers unchanged. GetDiskSpaceInfo passes stack addresses that stay
            // valid for the whole call.
            PlatformInfo_GetDiskSpaceInfo_private(total, available);
        }

       protected static System.Boolean GetDiskSpaceByPath_private(System.IntPtr total, System.IntPtr available, System.String path)
        {
            // path is marshaled and read back the same way as url in
            // PopulateURLParameters_private.
            var pathPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            path = (pathPtr == IntPtr.Zero) ? path : Marshal.PtrToStringAnsi(pathPtr);
            var result = PlatformInfo_GetDiskSpaceByPath_private(total, available, path);
            // The path buffer is released after the native call, and the success flag is returned
            // to GetDiskSpaceByPath, which throws when it is false.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pathPtr);
            return result;
        }

        public static System.Int64 GetTimeMS()
        {
            // Returns milliseconds as a 64-bit count. Since the starting point is set natively,
            // readings are comparable only with other readings from this call.
            return PlatformInfo_GetTimeMS();
        }

        public static void CopyTextToClipBoard(System.String text)
        {
            // text gets the same marshal-and-read-back step before the clipboard call, and its
            // buffer is released afterwards.
            var textPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(text);
            text = (textPtr == IntPtr.Zero) ? text : Marshal.PtrToStringAnsi(textPtr);
            PlatformInfo_CopyTextToClipBoard(text);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(textPtr);
        }

        public static void ShareInfo(System.String title, System.String messages, System.String share_via)
        {
            // All three strings go through the marshal-and-read-back step in argument order. Each
            // buffer is released only after the share call returns.
            var titlePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(title);
            title = (titlePtr == IntPtr.Zero) ? title : Marshal.PtrToStringAnsi(titlePtr);
            var messagesPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(messages);
            messages = (messagesPtr == IntPtr.Zero) ? messages : Marshal.PtrToStringAnsi(messagesPtr);
            var shareViaPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(share_via);
            share_via = (shareViaPtr == IntPtr.Zero) ? share_via : Marshal.PtrToStringAnsi(shareViaPtr);
            PlatformInfo_ShareInfo(title, messages, share_via);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(titlePtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(messagesPtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(shareViaPtr);
        }

        protected static System.String AllTalrolinInfo_private
        {
            get
            {
                // The value returned is set on the conversion line from the native getter's
                // pointer. The resultPtr made from the starting null is released just before
                // returning.
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetAllTalrolinInfo_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String Manufacturer_private
        {
            get
            {
                // Same steps as AllTalrolinInfo_private, with the manufacturer export as the
                // source.
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetManufacturer_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        public static System.Int32 DeviceCores {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // Core count from native code, read fresh on every access.
                return PlatformInfo_GetDeviceCores();
            }
        }

        public static System.Single DeviceCPUFMax {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                return PlatformInfo_GetDeviceCPUFMax();
            }
        }

        protected static System.String DeviceGPU_private
        {
            get
            {
                // Same steps as AllTalrolinInfo_private, reading the GPU export.
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceGPU_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        public static System.Single DeviceGPUMaxFreq {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // A float passed through as the native side gives it; the unit is not converted
                // here.
                return PlatformInfo_GetDeviceGPUMaxFreq();
            }
        }

        protected static System.String DeviceBuildDevice_private
        {
            get
            {
                // Same steps as AllTalrolinInfo_private, reading the build-device export; the
                // protected getters below repeat the pattern for their own exports.
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceBuildDevice_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String DeviceBuildProduct_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceBuildProduct_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String DeviceChipset_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceChipset_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String DeviceSoc_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceSoc_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String DeviceArchitecture_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceArchitecture_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String DeviceMicroArch_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceMicroArch_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String DeviceUserFolder_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceUserFolder_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        public static System.Int32 GraphicsFeatureLevel {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // An int whose levels are defined natively, with no mapping done on the managed
                // side.
                return PlatformInfo_GetGraphicsFeatureLevel();
            }
        }

        public static PlatformInfo.PlatformType CurrentPlatform {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // Read from native code on every access. Operator switches on this value, and its
                // numbering must match the PlatformType members.
                return PlatformInfo_GetCurrentPlatform();
            }
        }

        /// <summary>
        /// Represents the device name.
        /// </summary>
        public static System.String DeviceName
        {
            get
            {
                // Public, unlike most string getters on this route, and it has no MoreMarshal
                // counterpart, so this is the only way to read the device name.
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceName());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String DeviceModel_private
        {
            get
            {
                // Same steps as AllTalrolinInfo_private. The public DeviceModel reads the same
                // export through MoreMarshal instead.
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceModel_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String Firmware_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetFirmware_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        public static System.UInt64 PhysicalMemory {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // Unsigned 64-bit count in the native side's unit. VirtualMemory below is read the
                // same way.
                return PlatformInfo_GetPhysicalMemory();
            }
        }

        public static System.UInt64 VirtualMemory {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                return PlatformInfo_GetVirtualMemory();
            }
        }

        public static System.Int32 ScreenPixelWidth {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // Pixel width as reported natively. ScreenSize and AdjustedScreenSize both read
                // it.
                return PlatformInfo_GetScreenPixelWidth();
            }
        }

        public static System.Int32 ScreenPixelHeight {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                return PlatformInfo_GetScreenPixelHeight();
            }
        }

        public static System.Single ScreenScale {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // The divisor used by AdjustedScreenSize. Any value the native side returns is
                // passed through unchanged.
                return PlatformInfo_GetScreenScale();
            }
        }

        public static PlatformInfo.Orientation CurrentOrientation {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // Returns one of the Orientation bit values, or another int if the native side
                // sends one.
                return PlatformInfo_GetCurrentOrientation();
            }
        }

        /// <summary>
        /// Represents the device region.
        /// </summary>
        public static System.String DeviceRegion
        {
            get
            {
                // Public string getter on the UTF8StringMarshaler route, converting the region
                // export's pointer.
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetDeviceRegion());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String MacAddress_private
        {
            get
            {
                // Same steps as AllTalrolinInfo_private. The public MacAddress reads the same
                // export through MoreMarshal.
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetMacAddress_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String Idfa_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetIdfa_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        protected static System.String Idfv_private
        {
            get
            {
                System.String result = null;
                IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(result);
                result = (resultPtr == IntPtr.Zero) ? result : Marshal.PtrToStringAnsi(resultPtr);
                result = (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PlatformInfo_GetIdfv_private());
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }

        public static System.Boolean IdfaOptout {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // A one-byte native bool, read fresh on every access.
                return PlatformInfo_GetIdfaOptout();
            }
        }

        public static System.Single ScreenInchWidth {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // Physical width in inches as a float. ScreenInchHeight below reads the height the
                // same way.
                return PlatformInfo_GetScreenInchWidth();
            }
        }

        public static System.Single ScreenInchHeight {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                return PlatformInfo_GetScreenInchHeight();
            }
        }

        public static System.Int32 DensityDpi {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // DensityDpi and NativeDensityDpi read two separate exports; how they differ is
                // decided by the native side.
                return PlatformInfo_GetDensityDpi();
            }
        }

        public static System.Int32 NativeDensityDpi {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                return PlatformInfo_GetNativeDensityDpi();
            }
        }

        public static System.Single Density {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                // Density and NativeScale are separate float exports, returned without change.
                return PlatformInfo_GetDensity();
            }
        }

        public static System.Single NativeScale {
            [MethodImpl (MethodImplOptions.AggressiveInlining)]
            get {
                return PlatformInfo_GetNativeScale();
            }
        }

        #endregion

    } // PlatformInfo
} // Ixtarex.Engine

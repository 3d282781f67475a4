/*
 * Declares cdecl P/Invoke entry points into the native library named by dllName and exposes static
 * wrappers that mostly forward to them one to one. Callback delegates handed to native code are
 * also stored in static fields, so the managed delegate objects stay referenced after the
 * registering call returns. Initialize registers callbacks for several other libraries before
 * passing the init callback to the native side. Destroy raises a managed event before the native
 * teardown. ReadStreamingAsset runs in the other direction: native code calls it to load a file
 * from engine asset storage into unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;

namespace atlas
{
    public class Bridge
    {
        /// <summary>
        /// Every DllImport below resolves against this library name, so changing it retargets all
        /// of them at once.
        /// </summary>
        public const string dllName = "NativeAtlas";

        /// <summary>
        /// NONE and FAILED take the implicit values 1 and 2.
        /// </summary>
        public enum LIST_DATA_CENTERS_RESULT
        {
            SUCCESS = 0,
            NONE,
            FAILED
        };

        public delegate void Atlas_InitCallback(string cb);
        /// <summary>
        /// Keeps the delegate last given to InitializeBridge reachable, so the garbage collector
        /// cannot reclaim it while native code may still call through its function pointer.
        /// </summary>
        private static Atlas_InitCallback s_InitializeBridgeDelegate = null;

        public delegate void Atlas_LogCallback(string messageLog);
        private static Atlas_LogCallback s_EnableCustomLoggerDelegate = null;
        
        /// <summary>
        /// The callback returns a pointer to the file bytes and writes the byte count through size.
        /// </summary>
        public delegate IntPtr Atlas_ReadStreamingAssetCallback(string filename, ref int size);
        private static Atlas_ReadStreamingAssetCallback s_RegisterReadStreamingAssetCallbackDelegate = null;


        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_CreateFromJson([MarshalAsAttribute(UnmanagedType.LPStr)]string creationSettings);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_Destroy();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_InitializeBridge(Atlas_InitCallback cb);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_Resume();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_Pause();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATLAS_GetStatus();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ATLAS_GetStandardPathForDataAssets();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_FreeUnmanagedMemory(ref IntPtr data);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ATLAS_EnableCustomLogger(Atlas_LogCallback cb);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ATLAS_DisableCustomLogger();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_EnableConsoleLogger();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_EnableFileLogger();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ATLAS_RegisterReadStreamingAssetCallback(Atlas_ReadStreamingAssetCallback cb);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ATLAS_SetApplicationSavePath(string sb);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ATLAS_SetApplicationDataPath(string sb);

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_ShowCannotGoBack();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATLAS_GetVersionUpdateStatus();

        /// <summary>
        /// U1 marshals the bool as a single byte rather than the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_ShowGameUpdateVersion([MarshalAs(UnmanagedType.U1)] bool useExternalBrowser);
        
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool ATLAS_RequestLocationPermission();

        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_SetGameLanguage(string isoCode);

        [DllImport(dllName)]
        private static extern void ATLAS_Update(uint dt);

        #region Wrapper functions

        public static ResponseValue CreateFromJson(string creationSettings)
        {
            return ATLAS_CreateFromJson(creationSettings);
        }

        public static void Update(uint dt)
        {
            ATLAS_Update(dt);
        }

        public delegate long CallbackDelegate_GetIAPSignature(int index);
        public delegate IntPtr CallbackDelegate_ReadStreamingAsset([MarshalAs(UnmanagedType.LPStr)] string filename, ref int data);

        public static ResponseValue Initialize(Atlas_InitCallback fp)
        {
            // These registrations run before InitializeBridge, so they are all done before native
            // initialization is started.
            GLAds.RegisterAutomationCallbacks();
            AdsManager.RegisterCallbacks();
            CELib.RegisterCallbacks();
            PopUpsLib.RegisterAutomationCallbacks();

            return InitializeBridge(fp);
        }

        public static bool CheckStatusFlag(BridgeStatus flag)
        {
            // Returns true only when every bit of flag is set. For example, with status 6 (binary
            // 110), flag 4 gives 6 & 4 = 4, which is true. Flag 3 gives 6 & 3 = 2, which is not 3,
            // so it is false. A flag of 0 is always true.
            return ((ATLAS_GetStatus() & (int)flag) == (int)flag);
        }

        static public event System.Action Atlas_DestroyedCallback;

        public static ResponseValue Destroy()
        {
            // Subscribers run before ATLAS_Destroy, while the native instance still exists. With
            // no subscribers, the null-conditional call does nothing.
            Atlas_DestroyedCallback?.Invoke();

            return ATLAS_Destroy();
        }
        
        /// <summary>
        /// Marks the method as callable from native code on ahead-of-time compiled platforms, where
        /// a managed method cannot otherwise be used as a native callback.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(Atlas_ReadStreamingAssetCallback))]
        public static IntPtr ReadStreamingAsset(string fileName, ref int data)
        {
            byte[] buffer = null;
            // The Config/ subfolder is tried first, then the bare name. For example, "a.json"
            // checks "Config/a.json" and then "a.json". If neither exists, the method returns
            // IntPtr.Zero and leaves data unchanged.
            string filename = "Config/" + fileName;

            if (!Ixtarex.Engine.TalrolinStream.Exists(filename))
            {
                filename = fileName;

                if (!Ixtarex.Engine.TalrolinStream.Exists(filename))
                {
                    return IntPtr.Zero;
                }
            }

            using (Ixtarex.Engine.AssetStream f = Ixtarex.Engine.AssetStream.OpenRead(filename))
            {
                // A zero-length file leaves buffer null and produces IntPtr.Zero, the same result
                // as a missing file.
                if (f.Length > 0)
                {
                    buffer = new byte[f.Length];
                    f.Read(buffer, 0, (int)f.Length);
                }
            }

            if (buffer == null)
            {
                return IntPtr.Zero;
            }

            // Marshal.SizeOf of a byte is 1, so this allocates exactly buffer.Length bytes.
            // Ownership of the block passes to the native caller, and nothing in this method frees
            // it.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(buffer[0]) * buffer.Length);
            Marshal.Copy(buffer, 0, ptr, buffer.Length);
            // The size is written only on this success path.
            data = buffer.Length;

            return ptr;
        }

        public static void PrintLog(string str)
        {
            Console.WriteLine(str);
        }

        public static ResponseValue InitializeBridge(Atlas_InitCallback cb)
        {
            // The delegate is stored before the native call, so it is already referenced if native
            // code invokes it during ATLAS_InitializeBridge.
            s_InitializeBridgeDelegate = cb;

            return ATLAS_InitializeBridge(cb);
        }

        public static ResponseValue Resume()
        {
            return ATLAS_Resume();
        }

        public static ResponseValue Pause()
        {
            return ATLAS_Pause();
        }

        public static int GetStatus()
        {
            return ATLAS_GetStatus();
        }

        public static string GetStandardPathForDataAssets()
        {
            // A zero pointer from the native side becomes a null string.
            return Marshal.PtrToStringAnsi(ATLAS_GetStandardPathForDataAssets());
        }

        public static ResponseValue FreeUnmanagedMemory(ref IntPtr data)
        {
            // The pointer is passed by reference, so native code receives the address of the
            // caller's variable and can overwrite it.
            return ATLAS_FreeUnmanagedMemory(ref data);
        }

        public static void EnableCustomLogger(Atlas_LogCallback cb)
        {
            // Kept in a static field for the same garbage-collection reason as the init delegate.
            s_EnableCustomLoggerDelegate = cb;
            ATLAS_EnableCustomLogger(cb);
        }

        public static void DisableCustomLogger()
        {
            // s_EnableCustomLoggerDelegate is not cleared here, so the last logger delegate stays
            // referenced.
            ATLAS_DisableCustomLogger();
        }

        public static ResponseValue EnableConsoleLogger()
        {
            return ATLAS_EnableConsoleLogger();
        }

        public static ResponseValue EnableFileLogger()
        {
            return ATLAS_EnableFileLogger();
        }

        public static void RegisterReadStreamingAssetCallback(Atlas_ReadStreamingAssetCallback cb)
        {
            // Stored before registration so the delegate is reachable from the moment native code
            // holds it.
            s_RegisterReadStreamingAssetCallbackDelegate = cb;
            ATLAS_RegisterReadStreamingAssetCallback(cb);
        }

        public static void SetApplicationSavePath(string sb)
        {
            ATLAS_SetApplicationSavePath(sb);
        }

        public static void SetApplicationDataPath(string sb)
        {
            ATLAS_SetApplicationDataPath(sb);
        }

        public static ResponseValue ShowCannotGoBack()
        {
            return ATLAS_ShowCannotGoBack();
        }

        public static int GetVersionUpdateStatus()
        {
            return ATLAS_GetVersionUpdateStatus();
        }

        public static ResponseValue ShowGameUpdateVersion(bool useExternalBrowser)
        {
            return ATLAS_ShowGameUpdateVersion(useExternalBrowser);
        }

        public static bool RequestLocationPermission()
        {
            return ATLAS_RequestLocationPermission();
        }

        public static ResponseValue SetGameLanguage(string isoCode)
        {
            return ATLAS_SetGameLanguage(isoCode);
        }

        #endregion
    }
}

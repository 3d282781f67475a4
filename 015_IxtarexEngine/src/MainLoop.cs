/*
 * Managed side of starting and ending the native main loop. Start records the editor and
 * render-thread flags in native state, supplies a default argument list, and passes OnStarted to
 * native start. When native code calls OnStarted, it either runs the do-not-start callback or
 * copies data, registers OnEnded and creates GameApplication; OnEnded destroys that application.
 * The callback delegates live in static fields so they stay referenced while native code holds
 * them. InstallCrashReporter runs a delegate with Mono's signal handlers removed for the duration.
 */
using System;
using System.Reflection;
using Ixtarex.Util;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
    public partial class MainLoop : IDisposable, INativeReference
    {
        /// <summary>
        /// Passed to native start as an int.
        /// </summary>
        public enum ModeType
        {
            NativeHostsDotNet = 0,
            DotNetHostsNative = 1,
            FormsHostsNative = 2,
            NotStarted = -1
        }

        public static string Executable
        {
            get
            {
                // When running Unit Tests, Assembly.GetEntryAssembly returns (only with mono runtime) null. So prevent this value from crashing the init.
                var executableAsm = Assembly.GetEntryAssembly();
                if (executableAsm != null)
                {
                    return executableAsm.Location;
                }
                return "<Unknown>";
            }
        }

        public static int Start(ModeType mode, string[] args = null, bool isEditor = false)
        {
            // Must be set before native start so native code sees the editor flag from the
            // beginning.
            IsEditor = isEditor;

            if (args == null)
            {
                // Without arguments, argv holds only the executable path, so argc is 1.
                args = new string[] { Executable };
            }
            // Uses an exact, case-sensitive match. For example, {"game.exe",
            // "-disableRenderThread"} gives true, and the editor always gives true.
            IsRenderThreadDisabled = isEditor || Array.Exists(args, a => string.Equals(a, "-disableRenderThread"));
            return Start(args.Length, args, (int)mode, OnStartedDelegate);
        }

        public delegate void CopyDataInExternalDataFolderFunction(string dataDir, string assetDir = "", bool firstRecursion = true);
        private static CopyDataInExternalDataFolderFunction CopyDataDelegate = null;

        public static void SetCopyDataDelegate(CopyDataInExternalDataFolderFunction func)
        {
            CopyDataDelegate = func;
        }

        public delegate int OnStartedFunction(string argument);
        /// <summary>
        /// Kept in a static field so the delegate handed to native code cannot be collected.
        /// </summary>
        private static OnStartedFunction OnStartedDelegate = new OnStartedFunction(OnStarted);

        [MonoTouch.MonoPInvokeCallback(typeof(OnStartedFunction))]
        private static int MonoInit(string argument)
        {
            return 0;
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnStartedFunction))]
        private static int OnStarted(string argument)
        {
            // In do-not-start mode, no data is copied, OnEnded is not registered and no
            // GameApplication is created.
            if (doNotStart)
            {
                if (callbackOnStart != null)
                    callbackOnStart();
                return 0;
            }

            // Copy Data content to external folder
            if (CopyDataDelegate != null)
            {
                // Copies the "Data" content into the Android data folder path before the
                // application is created.
                CopyDataDelegate(FileSystemManager.GetAndroidDataFolderPath(), "Data", true);
            }
            // OnEnded is registered only on the normal start path.
            SetOnEnded(OnEndedDelegate);
            // The single argument string from native code is parsed into the application's
            // arguments.
            GameApplication.Create(GameApplication.Arguments.FromString(argument));
            return 0;
        }

        public delegate void OnEndedFunction();
        /// <summary>
        /// Static for the same reason as OnStartedDelegate.
        /// </summary>
        private static OnEndedFunction OnEndedDelegate = new OnEndedFunction(OnEnded);

        [MonoTouch.MonoPInvokeCallback(typeof(OnEndedFunction))]
        private static void OnEnded()
        {
            GameApplication.Destroy();
        }

        public static bool IsEditor
        {
            get
            {
                // Read from native state, not cached here.
                return GetIsEditor_private();
            }

            private set
            {
                SetIsEditor_private(value);
            }
        }

        public static bool IsStandalone
        {
            get
            {
                return !IsEditor;
            }
        }

        public static bool IsRenderThreadDisabled
        {
            get
            {
                return GetIsRenderThreadDisabled_private();
            }

            private set
            {
                SetIsRenderThreadDisabled_private(value);
            }
        }


        private static System.Action callbackOnStart = null;
        private static bool doNotStart = false;
        /// <summary>
        /// Sets both the native flag and the managed copy that OnStarted checks, so call it before
        /// Start.
        /// </summary>
        public static void SetDoNotStart(bool value, System.Action cb)
        {
            SetDoNotStart_private(value);
            doNotStart = value;
            callbackOnStart = cb;
        }


        public delegate void InstallCrashReporterDelegate();
        public static void InstallCrashReporter(InstallCrashReporterDelegate del)
        {
            // Type.GetType returns null outside Mono, and the delegate then runs directly.
            var monoRuntimeType = Type.GetType("Mono.Runtime");
            var installMethod = monoRuntimeType?.GetMethod("InstallSignalHandlers", BindingFlags.Static | BindingFlags.Public);
            var removeMethod = monoRuntimeType?.GetMethod("RemoveSignalHandlers", BindingFlags.Static | BindingFlags.Public);
            if (installMethod != null && removeMethod != null)
            {
                // An empty try with the work in finally: the runtime does not interrupt a finally
                // block with a thread abort, so the removal, the call and the reinstall run as a
                // unit.
                try
                {
                }
                finally
                {
                    removeMethod.Invoke(null, null);
                    try
                    {
                        del();
                    }
                    finally
                    {
                        // Reinstalled even if the delegate throws.
                        installMethod.Invoke(null, null);
                    }
                }
            }
            else
            {
                del();
            }
        }
    }
}

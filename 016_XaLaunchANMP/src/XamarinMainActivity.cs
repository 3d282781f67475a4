/*
 * Boots the .NET-hosted engine from the Android launcher activity. OnCreate loads the Mono native
 * libraries, checks that a bundled asset can be read, and hands native code two packed string
 * tables through MainLoop.RegisterAndroidJNIClassList. It then runs each module's OnInitialize
 * hook through reflection, attaches a keyboard listener, and calls MainLoop.Start before
 * base.OnCreate. If the asset check fails, MainLoop.SetDoNotStart receives a callback that, when
 * run, shows a dialog whose only button closes the app. The nested KeyboardListener turns large
 * changes in the window's visible height into InputManager show and hide calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;

using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Activity = Android.App.Activity;

using Ixtarex.Engine;
using Com.Ixtarex.Android;

namespace XaLaunchANMP
{
    // Declares the launcher entry point. It is locked to sensor landscape and is not resizable,
    // and SingleTop means an intent reaching an instance already on top does not create a second
    // instance. Every configuration change listed here is handled by the activity itself, so
    // Android does not recreate it when locale, orientation, screen size, density or font scale
    // change. The two intent filters accept VIEW links on one host over both https and http.
    [Activity(Name = "com.ixtarex.android.XamarinMainActivity", Label = "@string/icon_label", MainLauncher = true, ResizeableActivity = false, MultiProcess = false, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.SensorLandscape, Theme = "@style/Theme.acp.notitlebar.fullscreen", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Mcc | global::Android.Content.PM.ConfigChanges.Mnc | global::Android.Content.PM.ConfigChanges.Locale | global::Android.Content.PM.ConfigChanges.Touchscreen | global::Android.Content.PM.ConfigChanges.Keyboard | global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.Navigation | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenLayout | global::Android.Content.PM.ConfigChanges.UiMode | global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.SmallestScreenSize | global::Android.Content.PM.ConfigChanges.Density | global::Android.Content.PM.ConfigChanges.LayoutDirection | global::Android.Content.PM.ConfigChanges.FontScale)]
    [global::Android.App.IntentFilter(new string[] { "android.intent.action.VIEW" }, Categories=new string[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" },
    DataScheme = "https", DataHost = "deeplink.example")]
    [global::Android.App.IntentFilter(new string[] { "android.intent.action.VIEW" }, Categories=new string[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" },
    DataScheme = "http", DataHost = "deeplink.example")]
    public class XamarinMainActivity : MainActivity
    {
        // The order of steps matters. Native libraries load first. Then the asset probe runs, then
        // the string tables are registered, then the module hooks run and MainLoop starts.
        // base.OnCreate is called last of all.
        public override void OnCreate(Bundle bundle)
        {
            // The Mono runtime libraries are loaded by name before any MainLoop or reflection call
            // in this method. If either library is missing, LoadLibrary throws and nothing after
            // it runs.
            Java.Lang.JavaSystem.LoadLibrary("monosgen-2.0");
            Java.Lang.JavaSystem.LoadLibrary("mono-native");

            // Check that the bundled game data is available
            bool assetsOnline = true;
            // Opening and reading the asset to the end counts as success. Only Java.IO.IOException
            // clears the flag, so any other exception thrown here leaves OnCreate.
            try
            {
                using (StreamReader sr = new StreamReader(Assets.Open("Data/Grease.game")))
                {
                    string content = sr.ReadToEnd();
                }
            }
            catch (Java.IO.IOException e)
            {
                assetsOnline = false;
            }
            // Startup still continues past this point even when the probe failed. The only
            // difference is that MainLoop receives the do-not-start flag together with a callback
            // that shows the exit dialog.
            if(!assetsOnline)
                MainLoop.SetDoNotStart(true, () =>
                {
                    ShowAlertDialog();
                });

            unsafe
            {
                // The fixed statements pin the four static arrays so their addresses cannot move.
                // The pinning lasts only until these blocks end, which is why every later step of
                // OnCreate sits inside them. Indexing element 0 requires each array to be
                // non-empty.
                fixed(byte* osString = &afOsString[0], constString = &afConstString[0])
                {
                    fixed(IntPtr* osOffsets = &afOsOffsets[0], constOffsets = &afConstOffsets[0])
                    {
                        // Each table is passed as three values: a pointer to the packed bytes, a
                        // pointer to its offset array, and the number of offsets as the entry
                        // count. For example, the first two afOsOffsets values, 0 and 16, mean the
                        // first entry occupies bytes 0 to 15, where byte 15 is its zero
                        // terminator.
                        MainLoop.RegisterAndroidJNIClassList(new IntPtr(osString), new IntPtr(osOffsets), afOsOffsets.Length, new IntPtr(constString), new IntPtr(constOffsets), afConstOffsets.Length);

                        string[] phantomArgs = new string[0];
                        // The launching intent can supply extra engine arguments as one
                        // colon-separated string under this key. When the key is absent, the
                        // argument list starts out empty.
                        string stringExtra = Intent.GetStringExtra("phantomArgs");
                        if (stringExtra != null)
                        {
                            // Split keeps empty pieces. For example, "a:b" gives ["a", "b"],
                            // "a::b" gives ["a", "", "b"], and an empty string gives a single
                            // empty element.
                            phantomArgs = stringExtra.Split(':');
                        }

                        // The path two levels above MainLoop.Executable is always placed first.
                        // For example, with no extra, phantomArgs becomes just that one path; with
                        // "a:b" it becomes [path, "a", "b"].
                        phantomArgs = Enumerable.Repeat(Path.Combine(MainLoop.Executable, "..", ".."), 1).Concat(phantomArgs).ToArray();

                        if (typeof(global::EngineOnline.EngineOnlineDll) != null)
                        {
                            // Each block in this sequence follows the same pattern. It looks up a
                            // public method named OnInitialize on one module type and calls it as
                            // static with no arguments, or skips the module if no such method
                            // exists. Modules initialise in the order written here, all before
                            // MainLoop.Start. An exception thrown inside a hook comes back wrapped
                            // in TargetInvocationException, which stops the remaining hooks and
                            // the rest of OnCreate.
                            MethodInfo mOnInit = typeof(global::EngineOnline.EngineOnlineDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Game.GameDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Game.GameDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::UserInterface.UserInterfaceDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::UserInterface.UserInterfaceDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.Atlas.NativeAtlasDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.Atlas.NativeAtlasDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.Cinematic.Player.CinematicPlayerDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.Cinematic.Player.CinematicPlayerDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.DeltaDNA.NativeDeltaDNADll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.DeltaDNA.NativeDeltaDNADll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.Dlc.NativeDlcDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.Dlc.NativeDlcDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.Firebase.Crashlytics.NativeFirebaseCrashlyticsDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.Firebase.Crashlytics.NativeFirebaseCrashlyticsDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.Firebase.Analytics.NativeFirebaseAnalyticsDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.Firebase.Analytics.NativeFirebaseAnalyticsDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.Firebase.App.NativeFirebaseAppDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.Firebase.App.NativeFirebaseAppDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.Firebase.DynamicLinks.NativeFirebaseDynamicLinksDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.Firebase.DynamicLinks.NativeFirebaseDynamicLinksDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }
                        if (typeof(global::Ixtarex.VSS.NativeVSSFrameworkDll) != null)
                        {
                            MethodInfo mOnInit = typeof(global::Ixtarex.VSS.NativeVSSFrameworkDll).GetMethod("OnInitialize");
                            if(mOnInit != null)
                                mOnInit.Invoke(null, null);
                        }

                        // The listener is registered before the engine starts and stays attached
                        // to the decor view's tree observer. Its constructor reads the decor
                        // view's height at this point.
                        Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(new KeyboardListener(this));

                        // All arguments built above, with the executable-relative path first, are
                        // handed to the engine here. The engine starts in the mode where native
                        // code hosts .NET.
                        MainLoop.Start(MainLoop.ModeType.NativeHostsDotNet, phantomArgs, false);

                        // base.OnCreate receives a fresh empty Bundle rather than the bundle
                        // passed into this method. Any saved state that Android supplied therefore
                        // does not reach the base class.
                        Bundle baseBundle = new Bundle();
                        base.OnCreate(baseBundle);
                    }
                }
            }
        }
        // Estimates soft keyboard visibility from layout passes alone, by comparing the window's
        // visible frame height between consecutive passes.
        public class KeyboardListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            /// <summary>
            /// This is the decor view of the activity given to the constructor. Its size and
            /// visible frame are read on every layout pass.
            /// </summary>
            private View topView;
            /// <summary>
            /// The activity is held for the listener's lifetime.
            /// </summary>
            private Activity activity;
            /// <summary>
            /// A single Rect is reused and overwritten on each layout pass.
            /// </summary>
            private global::Android.Graphics.Rect visibleRect = new global::Android.Graphics.Rect();
            /// <summary>
            /// A value of 0 means no pass has been measured yet, so the first pass only records a
            /// height.
            /// </summary>
            private int lastVisibleHeight = 0;
            /// <summary>
            /// This is the minimum change in visible height that counts as the keyboard moving.
            /// </summary>
            private int minThreshold = 0;

            public KeyboardListener(Activity activity)
            {
                this.activity = activity;
                topView = activity.Window.DecorView;
                // The threshold is one fifth of the view height at construction time and is never
                // recomputed. Integer division truncates it, so for example a 1080-pixel view
                // gives 216.
                minThreshold = topView.Height / 5;
            }

            /// <summary>
            /// Called on each global layout pass. It reports only jumps larger than minThreshold,
            /// and the comparisons are strict, so a change exactly equal to the threshold is
            /// ignored.
            /// </summary>
            public void OnGlobalLayout()
            {
                // This fills visibleRect with the part of the window not covered by system UI,
                // such as the keyboard. Only its height is used below.
                topView.GetWindowVisibleDisplayFrame(visibleRect);
                int visibleHeight = visibleRect.Height();
                // The first measured pass only records its height. This avoids treating the change
                // from 0 as a keyboard event.
                if(lastVisibleHeight != 0)
                {
                    // Here is an example with a 1080-pixel view and a threshold of 216. If the
                    // visible height drops from 1080 to 600, then 1080 > 600 + 216, so the show
                    // call receives 0, 600, the width, and 1080 - 600 = 480. If the height later
                    // returns to 1080, then 600 + 216 < 1080, so the hide call fires with four
                    // zeros. A change of 100 pixels triggers neither call.
                    if(lastVisibleHeight > visibleHeight + minThreshold)
                    {
                        // Keyboard will show
                        InputManager.OnKeyboardWillShow(topView.Width, topView.Height, 0, visibleHeight, topView.Width, topView.Height - visibleHeight);
                    }
                    else if(lastVisibleHeight + minThreshold < visibleHeight)
                    {
                        // Keyboard will hide
                        InputManager.OnKeyboardWillHide(topView.Width, topView.Height, 0, 0, 0, 0);
                    }
                }
                // The height is stored after every pass, so each comparison is only against the
                // previous pass. Several small steps, each below the threshold, never trigger a
                // call even if together they exceed it.
                lastVisibleHeight = visibleHeight;
            }
        }
        // Builds and shows the dialog on the UI thread through RunOnUiThread, so this method can
        // be called from any thread. The dialog's title, message and button text come from string
        // resources.
        public void ShowAlertDialog()
        {
            this.RunOnUiThread(() =>
            {
                AlertDialog alert = new AlertDialog.Builder(this).Create();
                alert.SetTitle(this.Resources.GetString(Resource.String.no_connection_title));
                alert.SetMessage(this.Resources.GetString(Resource.String.no_connection_msg));
                // Turning off both back-button cancel and outside-touch cancel leaves the button
                // as the only way to dismiss the dialog.
                alert.SetCancelable(false);
                alert.SetCanceledOnTouchOutside(false);
                alert.SetButton(this.Resources.GetString(Resource.String.no_connection_exit), (c, ev) =>
                {
                    // FinishAffinity finishes this activity and every activity below it in the
                    // task that shares its affinity. Tapping the button therefore closes the app's
                    // activities, not just the dialog.
                    FinishAffinity();
                });
                alert.Show();
            });
        }
        // This is one packed byte buffer made of consecutive zero-terminated entries. Its layout
        // must match afOsOffsets exactly, since native code locates each entry only by those
        // offsets.
        private static byte[] afOsString = new byte[]{106, 97 ,118 ,97 ,47 ,108 ,97 ,110 ,103 ,47 ,67 ,108 ,97 ,115 ,115 ,0 ,97 ,110 ,100 ,114 ,111 ,105 ,100 ,47 ,111 ,115 ,47 ,66 ,117 ,105 ,108 ,100 ,0 ,97 ,110 ,100 ,114 ,111 ,105 ,100 ,47 ,99 ,111 ,110 ,116 ,101 ,110 ,116 ,47 ,73 ,110 ,116 ,101 ,110 ,116 ,0 ,97 ,110 ,100 ,114 ,111 ,105 ,100 ,47 ,111 ,115 ,47 ,66 ,117 ,110 ,100 ,108 ,101 ,0 ,97 ,110 ,100 ,114 ,111 ,105 ,100 ,47 ,109 ,101 ,100 ,105 ,97 ,47 ,65 ,117 ,100 ,105 ,111 ,84 ,114 ,97 ,99 ,107 ,0 ,106 ,97 ,118 ,97 ,47 ,115 ,101 ,99 ,117 ,114 ,105 ,116 ,121 ,47 ,83 ,101 ,99 ,117 ,114 ,101 ,82 ,97 ,110 ,100 ,111 ,109 ,0 ,106 ,97 ,118 ,97 ,47 ,117 ,116 ,105 ,108 ,47 ,72 ,97 ,115 ,104 ,83 ,101 ,116 ,0 ,106 ,97 ,118 ,97 ,47 ,108 ,97 ,110 ,103 ,47 ,76 ,111 ,110 ,103 ,0 ,106 ,97 ,118 ,97 ,47 ,115 ,101 ,99 ,117 ,114 ,105 ,116 ,121 ,47 ,115 ,112 ,101 ,99 ,47 ,88 ,53 ,48 ,57 ,69 ,110 ,99 ,111 ,100 ,101 ,100 ,75 ,101 ,121 ,83 ,112 ,101 ,99 ,0 ,106 ,97 ,118 ,97 ,47 ,115 ,101 ,99 ,117 ,114 ,105 ,116 ,121 ,47 ,75 ,101 ,121 ,70 ,97 ,99 ,116 ,111 ,114 ,121 ,0 ,106 ,97 ,118 ,97 ,47 ,115 ,101 ,99 ,117 ,114 ,105 ,116 ,121 ,47 ,78 ,111 ,83 ,117 ,99 ,104 ,65 ,108 ,103 ,111 ,114 ,105 ,116 ,104 ,109 ,69 ,120 ,99 ,101 ,112 ,116 ,105 ,111 ,110 ,0 ,106 ,97 ,118 ,97 ,47 ,115 ,101 ,99 ,117 ,114 ,105 ,116 ,121 ,47 ,115 ,112 ,101 ,99 ,47 ,73 ,110 ,118 ,97 ,108 ,105 ,100 ,75 ,101 ,121 ,83 ,112 ,101 ,99 ,69 ,120 ,99 ,101 ,112 ,116 ,105 ,111 ,110 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,105 ,110 ,103 ,97 ,109 ,101 ,98 ,114 ,111 ,119 ,115 ,101 ,114 ,47 ,73 ,110 ,71 ,97 ,109 ,101 ,66 ,114 ,111 ,119 ,115 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,105 ,110 ,103 ,97 ,109 ,101 ,98 ,114 ,111 ,119 ,115 ,101 ,114 ,47 ,83 ,112 ,108 ,97 ,115 ,104 ,83 ,99 ,114 ,101 ,101 ,110 ,65 ,99 ,116 ,105 ,118 ,105 ,116 ,121 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,71 ,76 ,83 ,111 ,99 ,105 ,97 ,108 ,76 ,105 ,98 ,47 ,80 ,108 ,97 ,116 ,102 ,111 ,114 ,109 ,65 ,110 ,100 ,114 ,111 ,105 ,100 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,71 ,76 ,83 ,111 ,99 ,105 ,97 ,108 ,76 ,105 ,98 ,47 ,102 ,97 ,99 ,101 ,98 ,111 ,111 ,107 ,47 ,70 ,97 ,99 ,101 ,98 ,111 ,111 ,107 ,65 ,110 ,100 ,114 ,111 ,105 ,100 ,71 ,76 ,83 ,111 ,99 ,105 ,97 ,108 ,76 ,105 ,98 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,71 ,76 ,83 ,111 ,99 ,105 ,97 ,108 ,76 ,105 ,98 ,47 ,71 ,97 ,109 ,101 ,65 ,80 ,73 ,47 ,71 ,97 ,109 ,101 ,65 ,80 ,73 ,65 ,110 ,100 ,114 ,111 ,105 ,100 ,71 ,76 ,83 ,111 ,99 ,105 ,97 ,108 ,76 ,105 ,98 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,65 ,100 ,77 ,111 ,98 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,70 ,65 ,78 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,73 ,110 ,116 ,101 ,114 ,115 ,116 ,105 ,116 ,105 ,97 ,108 ,70 ,65 ,78 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,73 ,110 ,116 ,101 ,114 ,115 ,116 ,105 ,116 ,105 ,97 ,108 ,70 ,65 ,78 ,76 ,105 ,115 ,116 ,101 ,110 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,65 ,100 ,115 ,77 ,97 ,110 ,97 ,103 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,65 ,100 ,67 ,111 ,108 ,111 ,110 ,121 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,73 ,110 ,99 ,101 ,110 ,116 ,105 ,118 ,105 ,122 ,101 ,100 ,65 ,100 ,67 ,111 ,108 ,111 ,110 ,121 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,66 ,97 ,110 ,110 ,101 ,114 ,70 ,65 ,78 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,66 ,97 ,110 ,110 ,101 ,114 ,70 ,65 ,78 ,76 ,105 ,115 ,116 ,101 ,110 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,66 ,97 ,110 ,110 ,101 ,114 ,65 ,100 ,77 ,111 ,98 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,66 ,97 ,110 ,110 ,101 ,114 ,65 ,100 ,77 ,111 ,98 ,76 ,105 ,115 ,116 ,101 ,110 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,73 ,110 ,116 ,101 ,114 ,115 ,116 ,105 ,116 ,105 ,97 ,108 ,65 ,100 ,77 ,111 ,98 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,73 ,110 ,116 ,101 ,114 ,115 ,116 ,105 ,116 ,105 ,97 ,108 ,65 ,100 ,77 ,111 ,98 ,76 ,105 ,115 ,116 ,101 ,110 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,67 ,111 ,110 ,115 ,116 ,97 ,110 ,116 ,115 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,74 ,97 ,118 ,97 ,85 ,116 ,105 ,108 ,115 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,78 ,97 ,116 ,105 ,118 ,101 ,70 ,65 ,78 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,78 ,97 ,116 ,105 ,118 ,101 ,70 ,65 ,78 ,76 ,105 ,115 ,116 ,101 ,110 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,78 ,97 ,116 ,105 ,118 ,101 ,65 ,100 ,77 ,111 ,98 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,78 ,97 ,116 ,105 ,118 ,101 ,65 ,100 ,77 ,111 ,98 ,76 ,105 ,115 ,116 ,101 ,110 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,73 ,110 ,99 ,101 ,110 ,116 ,105 ,118 ,105 ,122 ,101 ,100 ,70 ,65 ,78 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,86 ,117 ,110 ,103 ,108 ,101 ,65 ,100 ,115 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,85 ,110 ,105 ,116 ,121 ,65 ,100 ,115 ,77 ,97 ,110 ,97 ,103 ,101 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,97 ,100 ,115 ,109 ,97 ,110 ,97 ,103 ,101 ,114 ,47 ,77 ,111 ,80 ,117 ,98 ,65 ,100 ,97 ,112 ,116 ,111 ,114 ,0 ,99 ,111 ,109 ,47 ,103 ,97 ,109 ,101 ,108 ,111 ,102 ,116 ,47 ,112 ,117 ,115 ,104 ,110 ,111 ,116 ,105 ,102 ,105 ,99 ,97 ,116 ,105 ,111 ,110 ,47 ,83 ,105 ,109 ,112 ,108 ,105 ,102 ,105 ,101 ,100 ,65 ,110 ,100 ,114 ,111 ,105 ,100 ,85 ,116 ,105 ,108 ,115 ,0};
        // Each value is the starting byte index of one entry in afOsString, and the array length
        // is passed as the entry count. Each offset must point just past the previous entry's zero
        // byte. For example, 0 then 16 means the first entry ends with its terminator at index 15.
        private static IntPtr[] afOsOffsets = new IntPtr[]{new IntPtr(0), new IntPtr(16), new IntPtr(33) ,new IntPtr(56) ,new IntPtr(74) ,new IntPtr(99) ,new IntPtr(126), new IntPtr(144), new IntPtr(159), new IntPtr(197) ,new IntPtr(222) ,new IntPtr(261) ,new IntPtr(304) ,new IntPtr(345) ,new IntPtr(393) ,new IntPtr(434), new IntPtr(495) ,new IntPtr(554) ,new IntPtr(584) ,new IntPtr(612) ,new IntPtr(652) ,new IntPtr(700) ,new IntPtr(735) ,new IntPtr(768) ,new IntPtr(813) ,new IntPtr(847) ,new IntPtr(889) ,new IntPtr(925) ,new IntPtr(969) ,new IntPtr(1011) ,new IntPtr(1061) ,new IntPtr(1095) ,new IntPtr(1129), new IntPtr(1163) ,new IntPtr(1205) ,new IntPtr(1241) ,new IntPtr(1285) ,new IntPtr(1325) ,new IntPtr(1359) ,new IntPtr(1399), new IntPtr(1436)};
        // This second packed buffer follows the same zero-terminated layout and is paired with
        // afConstOffsets. For example, its first entry runs from byte 0 to its terminator at index
        // 26.
        private static byte[] afConstString = new byte[]{47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,65 ,110 ,100 ,114 ,111 ,105 ,100 ,85 ,116 ,105 ,108 ,115 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,65 ,110 ,100 ,114 ,111 ,105 ,100 ,85 ,116 ,105 ,108 ,115 ,80 ,108 ,117 ,103 ,105 ,110 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,69 ,109 ,117 ,108 ,97 ,116 ,111 ,114 ,68 ,101 ,116 ,101 ,99 ,116 ,111 ,114 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,76 ,111 ,103 ,111 ,86 ,105 ,101 ,119 ,80 ,108 ,117 ,103 ,105 ,110 ,0 ,47 ,68 ,97 ,116 ,97 ,83 ,104 ,97 ,114 ,105 ,110 ,103 ,0 ,47 ,71 ,76 ,85 ,116 ,105 ,108 ,115 ,47 ,99 ,111 ,110 ,116 ,114 ,111 ,108 ,108 ,101 ,114 ,47 ,78 ,97 ,116 ,105 ,118 ,101 ,66 ,114 ,105 ,100 ,103 ,101 ,72 ,73 ,68 ,67 ,111 ,110 ,116 ,114 ,111 ,108 ,108 ,101 ,114 ,115 ,0 ,47 ,71 ,76 ,85 ,116 ,105 ,108 ,115 ,47 ,99 ,111 ,110 ,116 ,114 ,111 ,108 ,108 ,101 ,114 ,47 ,78 ,97 ,116 ,105 ,118 ,101 ,66 ,114 ,105 ,100 ,103 ,101 ,67 ,111 ,110 ,116 ,114 ,111 ,108 ,108 ,101 ,114 ,80 ,111 ,105 ,110 ,116 ,101 ,114 ,0 ,47 ,71 ,76 ,85 ,116 ,105 ,108 ,115 ,47 ,68 ,101 ,118 ,105 ,99 ,101 ,0 ,47 ,71 ,76 ,85 ,116 ,105 ,108 ,115 ,47 ,83 ,85 ,116 ,105 ,108 ,115 ,0 ,47 ,71 ,76 ,85 ,116 ,105 ,108 ,115 ,47 ,67 ,117 ,116 ,111 ,117 ,116 ,72 ,101 ,108 ,112 ,101 ,114 ,0 ,47 ,105 ,97 ,98 ,47 ,73 ,110 ,65 ,112 ,112 ,66 ,105 ,108 ,108 ,105 ,110 ,103 ,0 ,47 ,105 ,97 ,98 ,47 ,99 ,111 ,109 ,109 ,111 ,110 ,47 ,66 ,97 ,115 ,101 ,54 ,52 ,0 ,47 ,105 ,97 ,98 ,47 ,99 ,111 ,109 ,109 ,111 ,110 ,47 ,66 ,97 ,115 ,101 ,54 ,52 ,68 ,101 ,99 ,111 ,100 ,101 ,114 ,69 ,120 ,99 ,101 ,112 ,116 ,105 ,111 ,110 ,0 ,47 ,83 ,101 ,110 ,100 ,73 ,110 ,102 ,111 ,0 ,47 ,83 ,112 ,108 ,97 ,115 ,104 ,83 ,99 ,114 ,101 ,101 ,110 ,65 ,99 ,116 ,105 ,118 ,105 ,116 ,121 ,0 ,47 ,65 ,112 ,112 ,68 ,101 ,116 ,101 ,99 ,116 ,105 ,111 ,110 ,0 ,47 ,73 ,110 ,71 ,97 ,109 ,101 ,66 ,114 ,111 ,119 ,115 ,101 ,114 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,67 ,108 ,105 ,112 ,98 ,111 ,97 ,114 ,100 ,80 ,108 ,117 ,103 ,105 ,110 ,0 ,47 ,85 ,110 ,102 ,111 ,108 ,100 ,66 ,108 ,111 ,99 ,107 ,101 ,114 ,47 ,85 ,110 ,102 ,111 ,108 ,100 ,66 ,108 ,111 ,99 ,107 ,101 ,114 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,80 ,101 ,114 ,109 ,105 ,115 ,115 ,105 ,111 ,110 ,80 ,108 ,117 ,103 ,105 ,110 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,71 ,111 ,111 ,103 ,108 ,101 ,80 ,108 ,97 ,121 ,47 ,71 ,111 ,111 ,103 ,108 ,101 ,80 ,108 ,97 ,121 ,71 ,97 ,109 ,101 ,115 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,71 ,111 ,111 ,103 ,108 ,101 ,80 ,108 ,97 ,121 ,47 ,71 ,80 ,80 ,114 ,111 ,102 ,105 ,108 ,101 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,71 ,111 ,111 ,103 ,108 ,101 ,80 ,108 ,97 ,121 ,47 ,71 ,80 ,65 ,99 ,104 ,105 ,101 ,118 ,101 ,109 ,101 ,110 ,116 ,115 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,71 ,111 ,111 ,103 ,108 ,101 ,80 ,108 ,97 ,121 ,47 ,71 ,80 ,76 ,101 ,97 ,100 ,101 ,114 ,98 ,111 ,97 ,114 ,100 ,115 ,0 ,47 ,80 ,97 ,99 ,107 ,97 ,103 ,101 ,85 ,116 ,105 ,108 ,115 ,47 ,71 ,111 ,111 ,103 ,108 ,101 ,80 ,108 ,97 ,121 ,47 ,71 ,80 ,80 ,108 ,117 ,115 ,79 ,110 ,101 ,0 ,47 ,71 ,111 ,111 ,103 ,108 ,101 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,71 ,111 ,111 ,103 ,108 ,101 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,0 ,47 ,112 ,104 ,97 ,110 ,116 ,111 ,109 ,47 ,102 ,114 ,97 ,109 ,101 ,119 ,111 ,114 ,107 ,115 ,47 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,67 ,114 ,97 ,115 ,104 ,108 ,121 ,116 ,105 ,99 ,115 ,47 ,67 ,114 ,97 ,115 ,104 ,108 ,121 ,116 ,105 ,99 ,115 ,80 ,108 ,117 ,103 ,105 ,110 ,0 ,47 ,112 ,104 ,97 ,110 ,116 ,111 ,109 ,47 ,102 ,114 ,97 ,109 ,101 ,119 ,111 ,114 ,107 ,115 ,47 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,67 ,114 ,97 ,115 ,104 ,108 ,121 ,116 ,105 ,99 ,115 ,47 ,67 ,114 ,97 ,115 ,104 ,108 ,121 ,116 ,105 ,99 ,115 ,85 ,116 ,105 ,108 ,115 ,0 ,47 ,112 ,104 ,97 ,110 ,116 ,111 ,109 ,47 ,102 ,114 ,97 ,109 ,101 ,119 ,111 ,114 ,107 ,115 ,47 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,65 ,110 ,97 ,108 ,121 ,116 ,105 ,99 ,115 ,47 ,65 ,110 ,97 ,108 ,121 ,116 ,105 ,99 ,115 ,80 ,108 ,117 ,103 ,105 ,110 ,0 ,47 ,112 ,104 ,97 ,110 ,116 ,111 ,109 ,47 ,102 ,114 ,97 ,109 ,101 ,119 ,111 ,114 ,107 ,115 ,47 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,65 ,110 ,97 ,108 ,121 ,116 ,105 ,99 ,115 ,47 ,65 ,110 ,97 ,108 ,121 ,116 ,105 ,99 ,115 ,85 ,116 ,105 ,108 ,115 ,0 ,47 ,112 ,104 ,97 ,110 ,116 ,111 ,109 ,47 ,102 ,114 ,97 ,109 ,101 ,119 ,111 ,114 ,107 ,115 ,47 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,65 ,112 ,112 ,47 ,65 ,112 ,112 ,80 ,108 ,117 ,103 ,105 ,110 ,0 ,47 ,112 ,104 ,97 ,110 ,116 ,111 ,109 ,47 ,102 ,114 ,97 ,109 ,101 ,119 ,111 ,114 ,107 ,115 ,47 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,65 ,112 ,112 ,47 ,65 ,112 ,112 ,85 ,116 ,105 ,108 ,115 ,0 ,47 ,112 ,104 ,97 ,110 ,116 ,111 ,109 ,47 ,102 ,114 ,97 ,109 ,101 ,119 ,111 ,114 ,107 ,115 ,47 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,68 ,121 ,110 ,97 ,109 ,105 ,99 ,76 ,105 ,110 ,107 ,115 ,47 ,68 ,121 ,110 ,97 ,109 ,105 ,99 ,76 ,105 ,110 ,107 ,115 ,80 ,108 ,117 ,103 ,105 ,110 ,0 ,47 ,112 ,104 ,97 ,110 ,116 ,111 ,109 ,47 ,102 ,114 ,97 ,109 ,101 ,119 ,111 ,114 ,107 ,115 ,47 ,70 ,105 ,114 ,101 ,98 ,97 ,115 ,101 ,47 ,68 ,121 ,110 ,97 ,109 ,105 ,99 ,76 ,105 ,110 ,107 ,115 ,47 ,68 ,121 ,110 ,97 ,109 ,105 ,99 ,76 ,105 ,110 ,107 ,115 ,85 ,116 ,105 ,108 ,115 ,0};
        // These are the starting indexes into afConstString, ordered to match its entries, with
        // the array length passed as the count. Adding an entry to the buffer requires adding its
        // offset here in the same position.
        private static IntPtr[] afConstOffsets = new IntPtr[]{new IntPtr(0), new IntPtr(27), new IntPtr(60) ,new IntPtr(91) ,new IntPtr(120) ,new IntPtr(133) ,new IntPtr(180) ,new IntPtr(230), new IntPtr(246), new IntPtr(262), new IntPtr(284) ,new IntPtr(302) ,new IntPtr(321) ,new IntPtr(356) ,new IntPtr(366), new IntPtr(388) ,new IntPtr(402) ,new IntPtr(417) ,new IntPtr(447) ,new IntPtr(476) ,new IntPtr(507) ,new IntPtr(548) ,new IntPtr(583) ,new IntPtr(623) ,new IntPtr(663) ,new IntPtr(698) ,new IntPtr(729), new IntPtr(788)  ,new IntPtr(846) ,new IntPtr(901) ,new IntPtr(955) ,new IntPtr(998), new IntPtr(1040) ,new IntPtr(1101)};
    }
}

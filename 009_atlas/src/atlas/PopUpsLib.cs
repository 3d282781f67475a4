using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using atlas;
using Newtonsoft.Json;


namespace atlas
{
    /// <summary>
    /// Managed face of the native pop-up library: each public method forwards to one native entry
    /// point, and delegates handed to native code are held in static fields so they stay alive
    /// after the call returns.
    /// </summary>
    public class PopUpsLib
    {
        /// <summary>
        /// Every import binds to the NativeAtlas library with cdecl; a mismatch in convention or
        /// parameter types corrupts the native stack rather than failing cleanly.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern PopUpsError ATLAS_ShowPopUpsView(string url, string crmData);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterOnPopUpRedirectCallback(Popups_RedirectCallback cb);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterOnPopUpShownCallback(Popups_ShownCallback cb);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterOnPopUpClosedCallback(Popups_ClosedCallback cb);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterOnPopUpDisplayedAutomationCallback(Popups_OnDisplayedAutomationCallback cb);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterOnPopUpClosedAutomationCallback(Popups_OnClosedAutomationCallback cb);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterOnPopUpJavaScriptEvalAutomationCallback(Popups_OnJavascriptEvalAutomationCallback cb);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_PopUpsSetDefaultLayout(string jsonPopUpPosition);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_PopUpsSetDefaultAnimatedLayout(string jsonPopUpPosition);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_HandleBackKey();
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_EvaluateJavascript(string script, int scriptId);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_HandleGameControllerEvent(Int32 controllerEvent, double value);
        /// <summary>
        /// U1 marshals the native result as a one-byte bool; the default four-byte Win32 BOOL would
        /// read stray bytes.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean ATLAS_IsAnimated(string assetId);
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern Boolean ATLAS_IsAvailable(string assetId);

        public interface IAutomationListener
        {
            void OnPopUpDisplayed(string popUpUrl, string popUpType);
            void OnPopUpClosed(string popUpType);
            void OnJavaScriptEvaluated(string result, long scriptID);
        }

        /// <summary>
        /// A set, so registering the same listener twice still notifies it only once per event.
        /// </summary>
        private static HashSet<IAutomationListener> s_listeners = new HashSet<IAutomationListener>();

        /// <summary>
        /// Guards s_listeners, since native callbacks may arrive on a thread other than the one
        /// registering listeners.
        /// </summary>
        private static object s_lock = new object();

        /// <summary>
        /// Listeners can only be added; no removal is shown, so a registered listener stays
        /// referenced for the life of the process.
        /// </summary>
        public static void RegisterAutomationListener(IAutomationListener listener)
        {
            lock (s_lock)
            {
                s_listeners.Add(listener);
            }
        }

        /// <summary>
        /// The attribute lets these static methods be passed to native code under ahead-of-time
        /// compilation; instance methods or lambdas would not work there.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(Popups_OnDisplayedAutomationCallback))]
        static void OnPopUpDisplayed(string popUpUrl, string popUpType)
        {
            // The lock is held while listeners run, so a listener that calls
            // RegisterAutomationListener on another thread and waits for it will deadlock, and a
            // slow listener blocks all further events.
            lock (s_lock)
            {
                foreach (var listener in s_listeners)
                {
                    listener.OnPopUpDisplayed(popUpUrl, popUpType);
                }
            }
        }

        /// <summary>
        /// The native delegate names its argument popupUrl, but it is forwarded to listeners as the
        /// pop-up type.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(Popups_OnClosedAutomationCallback))]
        static void OnPopUpClosed(string popupType)
        {
            lock (s_lock)
            {
                foreach (var listener in s_listeners)
                {
                    listener.OnPopUpClosed(popupType);
                }
            }
        }

        /// <summary>
        /// The native delegate's parameters are named popupUrl and scriptID, but here they are
        /// treated as the script result and its id.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(Popups_OnJavascriptEvalAutomationCallback))]
        static void OnJavaScriptEvaluated(string result, long scriptId)
        {
            lock (s_lock)
            {
                foreach (var listener in s_listeners)
                {
                    listener.OnJavaScriptEvaluated(result, scriptId);
                }
            }
        }

        /// <summary>
        /// Numeric values must match the native error codes exactly; the int base type fixes the
        /// marshalled size at four bytes.
        /// </summary>
        public enum PopUpsError : int
        {
            E_UNDEFINED = -1,
            E_SUCCESSFUL = 0x0,
            E_FILE_NOT_VALID = 0x1,
            E_FILE_DOWNLOADING = 0x2,
            E_FILE_DOWNLOAD_FAILED = 0x3,
            E_BRIDGE_CLASS_NEVER_INIT = 0x4,
            E_UNZIP_FAILED = 0x5,
            E_FAILED_TO_CREATE_WEBVIEW = 0x6,
            E_POPUP_ALREADY_DISPLAYED = 0x7,
            E_RUN_ON_UI_THREAD_FAILED = 0x8,
        };

        public enum ViewState : int
        {
            E_VS_UNDEFINED = -1,
            /// <summary>
            /// The state when the view hasn't been downloaded from the server.
            /// </summary>
            E_VS_NOT_DOWNLOAD = 0x0,
            /// <summary>
            /// The state when the view is downloaded from the server but not shown to the user.
            /// </summary>
            E_VS_INVISIBLE = 0x1,
            /// <summary>
            /// The state when the view is completely shown to the user.
            /// </summary>
            E_VS_VISIBLE = 0x2,
        }

        public enum ViewOrientation : int
        {
            /// <summary>
            /// Unknown orientation.
            /// </summary>
            E_VO_UNDEFINED = -1,
            /// <summary>
            /// Portrait (normal rotation).
            /// </summary>
            E_VO_PORTRAIT = 0x0,
            /// <summary>
            /// Portrait (upside-down rotation).
            /// </summary>
            E_VO_PORTRAIT_FLIPPED = 0x1,
            /// <summary>
            /// Landscape (clockwise rotation).
            /// </summary>
            E_VO_LANDSCAPE_RIGHT = 0x2,
            /// <summary>
            /// Landscape (counter-clockwise rotation).
            /// </summary>
            E_VO_LANDSCAPE_LEFT = 0x3,
        }

        /// <summary>
        /// Serialized to JSON by field name, so renaming a field changes the key the native layout
        /// parser sees.
        /// </summary>
        [Serializable]
        public class PopUpPosition
        {
            public float left = 0f;
            public float leftOffset = 0f;
            public float right = 0f;
            public float rightOffset = 0f;
            public float top = 0f;
            public float topOffset = 0f;
            public float bottom = 0f;
            public float bottomOffset = 0f;
            /// <summary>
            /// A zero aspect ratio is the default when the caller sets none; how native code treats
            /// zero is decided there.
            /// </summary>
            public float aspectRatio = 0f;
            public bool keepAspectRatioWidth = false;
            public bool keepAspectRatioHeight = false;
        }

        /// <summary>
        /// Serializes the position so the native call gets the same JSON shape as
        /// PopUpsSetDefaultLayout expects.
        /// </summary>
        public  static ResponseValue SetDefaultLayout(PopUpPosition position)
        {
            // A null position serializes to the text null, which is passed through unchecked.
            return ATLAS_PopUpsSetDefaultLayout(JsonConvert.SerializeObject(position));
        }

        /// <summary>
        /// Same as SetDefaultLayout but for animated pop-ups; the misspelled name is the public API
        /// as it stands.
        /// </summary>
        public static ResponseValue SetDefaulAnimatedtLayout(PopUpPosition position)
        {
            return ATLAS_PopUpsSetDefaultAnimatedLayout(JsonConvert.SerializeObject(position));
        }


        /// <summary>
        /// Registered callbacks are kept here so the native side never calls into a collected delegate.
        /// </summary>
        static Popups_RedirectCallback s_RegisterOnPopUpRedirectCallbackDelegate = null;
        /// <summary>
        /// Each field holds only the latest delegate; registering again replaces the reference and
        /// lets the previous one be collected.
        /// </summary>
        static Popups_ShownCallback s_RegisterOnPopUpShownCallbackDelegate = null;
        static Popups_ClosedCallback s_RegisterOnPopUpClosedCallbackDelegate = null;
        static Popups_OnDisplayedAutomationCallback s_RegisterOnPopUpDisplayedAutomationCallbackDelegate = null;
        static Popups_OnClosedAutomationCallback s_RegisterOnPopUpClosedAutomationCallbackDelegate = null;
        static Popups_OnJavascriptEvalAutomationCallback s_RegisterOnPopUpJavaScriptEvalAutomationCallbackDelegate = null;

        /// <summary>
        /// Treat this as a function which registers events. Register only once all your callbacks.
        /// This function should be called AFTER PopUpsLib.Init(...), but before PopUpsLib.ShowPopUpsView(...).
        /// This function has to be called once.
        /// </summary>
        public static void RegisterAutomationCallbacks()
        {
            // These pass the static handlers that fan out to s_listeners; the delegates created
            // here are kept alive by the Register methods storing them.
            RegisterOnPopUpDisplayedAutomationCallback(OnPopUpDisplayed);
            RegisterOnPopUpClosedAutomationCallback(OnPopUpClosed);
            RegisterOnPopUpJavaScriptEvalAutomationCallback(OnJavaScriptEvaluated);
        }

        /// <summary>
        /// Call this function to show a pop-up.
        /// For now, no pop-ups will be shown unless PopUpsLib.Resume (..) is called.
        /// 
        /// @param url -> the address of the pop-up (can be from res/... or http/https/file scheme)
        /// @param crmData -> Unused. In the future will be used for Citadel's custom webview
        /// 
        /// @return
        /// 
        /// The return value of this function is misleading. It doesn't mean the pop-up has managed to be displayed.
        /// It means the asset is downloading..
        /// 
        /// Next time you call PopUpsLib.Resume (..), the pop-up will be displayed.
        /// </summary>
        public static PopUpsError ShowPopUpsView(string url, string crmData)
        {
            // Strings are marshalled as copies for the duration of the call only; native code must
            // copy them if it keeps them.
            return ATLAS_ShowPopUpsView(url, crmData);
        }


        /// <summary>
        /// _cb_ beeing the representative for an asynchronous native function 
        /// CPP function.
        /// Use this function to respond to "win:" , "fail:" or "cancel:" javascript messages.
        /// </summary>
        /// <param name="cb"></param>
        public static ResponseValue RegisterOnPopUpRedirectCallback(Popups_RedirectCallback cb)
        {
            // Stored before the native call so the delegate is rooted by the time native code
            // might invoke it.
            s_RegisterOnPopUpRedirectCallbackDelegate = cb;
            return ATLAS_RegisterOnPopUpRedirectCallback(cb);
        }

        public static ResponseValue RegisterOnPopUpShownCallback(Popups_ShownCallback cb)
        {
            s_RegisterOnPopUpShownCallbackDelegate = cb;
            return ATLAS_RegisterOnPopUpShownCallback(cb);
        }

        public static ResponseValue RegisterOnPopUpClosedCallback(Popups_ClosedCallback cb)
        {
            s_RegisterOnPopUpClosedCallbackDelegate = cb;
            return ATLAS_RegisterOnPopUpClosedCallback(cb);
        }


        public static ResponseValue RegisterOnPopUpDisplayedAutomationCallback(Popups_OnDisplayedAutomationCallback cb)
        {
            s_RegisterOnPopUpDisplayedAutomationCallbackDelegate = cb;
            return ATLAS_RegisterOnPopUpDisplayedAutomationCallback(cb);
        }

        public static ResponseValue RegisterOnPopUpClosedAutomationCallback(Popups_OnClosedAutomationCallback cb)
        {
            s_RegisterOnPopUpClosedAutomationCallbackDelegate = cb;
            return ATLAS_RegisterOnPopUpClosedAutomationCallback(cb);
        }

        public static ResponseValue RegisterOnPopUpJavaScriptEvalAutomationCallback(Popups_OnJavascriptEvalAutomationCallback cb)
        {
            s_RegisterOnPopUpJavaScriptEvalAutomationCallbackDelegate = cb;
            return ATLAS_RegisterOnPopUpJavaScriptEvalAutomationCallback(cb);
        }

        /// <summary>
        /// All the parameters of the pop-up (left margin, right margin, ...) are informations stored 
        /// in this json serialized string.
        /// 
        /// E.g:
        /// 
        /// {"left":0,"leftOffset":12.5,"right":0,"rightOffset":0,"top":0,"topOffset":0,"bottom":0,"bottomOffset":0,"aspectRatio":1.3333333730697632,"keepAspectRatioWidth":true,"keepAspectRatioHeight":false}
        /// 
        /// "right": refferes to the right margin of the Popup, 
        /// "rightOffset" refferes to the additional offset added to "right".
        /// </summary>
        /// <returns>The set default layout.</returns>
        /// <param name="jsonPopUpPosition">Popup position.</param>
        public static ResponseValue PopUpsSetDefaultLayout(string jsonPopUpPosition)
        {
            // The string is forwarded as is; no validation happens on the managed side.
            return ATLAS_PopUpsSetDefaultLayout(jsonPopUpPosition);
        }


        /// <summary>
        /// Sets the layout used for animated pop-ups.
        /// The layout in effect when a pop-up is finally shown is the last one set,
        /// so setting a new layout before a pending pop-up is displayed also affects that pop-up.
        /// </summary>
        /// <returns>The default animated layout.</returns>
        /// <param name="jsonPopUpPosition">Json pop up position.</param>
        public static ResponseValue PopUpsSetDefaultAnimatedLayout(string jsonPopUpPosition)
        {
            return ATLAS_PopUpsSetDefaultAnimatedLayout(jsonPopUpPosition);
        }

        /// <summary>
        /// Called once the android back key system command is issued while any pop-up is opened.
        /// </summary>
        /// <returns>The back key.</returns>
        public static ResponseValue HandleBackKey()
        {
            // Returns whatever the native side reports; no managed state changes.
            return ATLAS_HandleBackKey();
        }

        /// <summary>
        /// Evaluates/Performs Javascript code. 
        /// This function is intended to evaluate ONLY javascript code, it will not work 
        /// with javascript events. I recommend testing from a browser 
        /// before calling this function.
        /// 
        /// Example: 
        /// [Call]  -> PopUpsLib.EvaluateJavascript("document.getElementById('t').style.visibility= 'hidden';", 0);
        /// having an element with the id 't', will hide that element. 
        /// </summary>
        /// <returns>The javascript.</returns>
        /// <param name="script">Script.</param>
        public static ResponseValue EvaluateJavascript(string script, int scriptId)
        {
            // scriptId comes back as the long id in the JavaScript evaluation automation callback,
            // letting results be matched to calls.
            return ATLAS_EvaluateJavascript(script, scriptId);
        }

        /// <summary>
        /// The meaning of controllerEvent codes is defined by the native library; values pass
        /// through unchanged.
        /// </summary>
        public static ResponseValue HandleGameControllerEvent(Int32 controllerEvent, double value)
        {
            return ATLAS_HandleGameControllerEvent(controllerEvent, value);
        }

        public static bool IsAnimated(string assetId)
        {
            return ATLAS_IsAnimated(assetId);
        }

        public static bool IsAvailable(string assetId)
        {
            return ATLAS_IsAvailable(assetId);
        }

        /* --- DELEGATES --- */

        /// <summary>
        /// This function should be called once a pop-up is closed. 
        /// I recommend using this function to set you NEXT pop-up.
        /// I mean provide 'IsAnimated': true | false
        /// </summary>
        /// <param name="isAnimated"></param>
        public delegate void Popups_ClosedCallback(bool isAnimated);

        /// <summary>
        /// Receives the redirect message raised from the page, such as the win, fail or cancel
        /// messages described above.
        /// </summary>
        public delegate void Popups_RedirectCallback(string redirectMessage);
        /// <summary>
        /// No registration method in this class takes this delegate type.
        /// </summary>
        public delegate void Popups_LoadedOnUICallback(bool isAnimated);

        /// <summary>
        /// Called when the web page is opened.
        /// </summary>
        /// <param name="isAnimated"></param>
        public delegate void Popups_ShownCallback(bool isAnimated);
        public delegate void Popups_OnDisplayedAutomationCallback(string popupUrl, string popupType);
        public delegate void Popups_OnClosedAutomationCallback(string popupUrl);
        public delegate void Popups_OnJavascriptEvalAutomationCallback(string popupUrl, long scriptID);
    }
}

/*
 * Binds MenuManager to the native "nativeengine" library: the delegate types describe callbacks
 * that native code calls back into, every extern takes the native object pointer first, and every
 * wrapper gets that pointer through INativeReference.Self, which throws ObjectDisposedException
 * once the pointer is zero. ConstructNative stores a newly created native object through InitSelf,
 * and Dispose raises Disposing before CloseHandle destroys the native object, so the order is
 * construct, use, dispose. The language and initialization-parameter strings go through
 * UTF8StringMarshaler before the call. The properties keep no managed copy; each get and set is a
 * native call.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;

namespace Ixtarex.Engine
{
    public partial class MenuManager : IDisposable, INativeReference
    {
        #region Delegates

        /// <summary>
        /// Both the return value and needsBuildOnWin are marshaled as one-byte booleans (U1), not
        /// the default four-byte Win32 BOOL, so the native signature must use a one-byte bool.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool PushZip(string relativePath, [MarshalAs(UnmanagedType.U1)]bool needsBuildOnWin);
        public delegate void PopZip();
        public delegate IntPtr GetTextureProc(string exportName);
        /// <summary>
        /// The returned IntPtr is a native string pointer; in MenuManager.cs it is built with
        /// MoreMarshal.CreateNativeString.
        /// </summary>
        public delegate IntPtr OnGetFile(string path);
        public delegate void OnLoading();
        public delegate void OnGameSwfRenderProc();
        public delegate void OnScreenConnectedFunction();
        public delegate void OnScreenDisconnectedFunction();
        #endregion Delegates
        #region PInvokes
        /// <summary>
        /// All imports use the Cdecl calling convention, and every one except MenuManager_Construct
        /// takes the native object pointer as its first argument.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_Destruct(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MenuManager_Construct();
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_Initialize_private(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_ClearFonts(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetOnGameSwfRenderEventProc(IntPtr self, OnGameSwfRenderProc onGameSwfBeforeRenderProc, OnGameSwfRenderProc onGameSwfAfterRenderProc);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetOnGetFile_private(IntPtr self, OnGetFile onGetFile);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetOnLoading(IntPtr self, OnLoading onBeginLoading, OnLoading onEndLoading);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetGetTextureProc(IntPtr self, GetTextureProc getTextureProc);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetPushZip(IntPtr self, PushZip pushZipProc);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetPopZip(IntPtr self, PopZip popZipProc);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetScreenConnectionCallbacks(IntPtr self, OnScreenConnectedFunction connected, OnScreenDisconnectedFunction disconnected);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_ShowCannotGoBack(IntPtr self);
        /// <summary>
        /// Native boolean results are read as single bytes (U1), matching the U1 parameters on the
        /// setters.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MenuManager_GetUseLowResMenu(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetUseLowResMenu(IntPtr self, [MarshalAs(UnmanagedType.U1)]bool useLowResMenu);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MenuManager_GetGlyphTextureSize(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetGlyphTextureSize(IntPtr self, int glyphTextureSize);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float MenuManager_GetFontScale(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetFontScale(IntPtr self, float fontScale);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MenuManager_GetInvertAlignmentRTL(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetInvertAlignmentRTL(IntPtr self, [MarshalAs(UnmanagedType.U1)]bool invertAlignmentRTL);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_SetLanguage_private(IntPtr self, string language);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MenuManager_SetInitializationParameters_private(IntPtr self, string initializationParametersStr);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MenuManager_showPlusOneButton(IntPtr self, int size, int annotation, int left, int top);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MenuManager_hidePlusOneButton(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MenuManager_getPlusOneButtonStatus(IntPtr self);
        #endregion PInvokes
        #region Aspect
        [Ixtarex.Templates.TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        /// <summary>
        /// When false, the native object is owned elsewhere, and CloseHandle leaves it in place.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Binds the native object.
        /// </summary>
        /// <param name="_self">Address of native object</param>
        /// <param name="autoDestroy">Object should respond to CloseHandle call.</param>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
            this.self = _self;
            this.autoDestroy = autoDestroy;
            // A non-owning wrapper opts out of finalization, so the not-disposed warning is never
            // printed for it.
            if (!autoDestroy) {
                System.GC.SuppressFinalize(this);
            }
        }
        private void CloseHandle() {
            // Destroys the native object at most once; zeroing the pointer makes later wrapper
            // calls throw ObjectDisposedException instead of passing a freed address.
            if (this.self != IntPtr.Zero && this.autoDestroy) {
                MenuManager_Destruct(this.self);
                this.self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The explicit implementation does the work, and the public Dispose forwards to it;
        /// SuppressFinalize afterwards keeps the finalizer's warning from firing for a disposed
        /// object.
        /// </summary>
        void IDisposable.Dispose() {
            Dispose2(true);
            System.GC.SuppressFinalize(this);
        }

        public void Dispose() {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Copying Disposing into a local before the null check avoids a race with a handler being
        /// removed in between. The handlers run before CloseHandle, so they can still reach Self.
        /// The disposed flag makes any second call a no-op.
        /// </summary>
        protected virtual void Dispose2(bool disposing) {
            if (!this.disposed) {
                if (disposing) {
                    System.Action handler = Disposing;
                    if (handler != null) {
                        handler();
                    }
                }
                CloseHandle();
                this.disposed = true;
            }
        }

        /// <summary>
        /// Only prints a warning; it does not release the native object.
        /// </summary>
        ~MenuManager()
        {
            System.Console.WriteLine("WARNING: Object of type MenuManager was not disposed");
        }
        #endregion Aspect
        #region ConstructProxy
        /// <summary>
        /// Creates the native object
        /// </summary>
        protected virtual void ConstructNative() {
            // A wrapper created here owns its native object (autoDestroy true), so Dispose
            // destroys it.
            InitSelf(MenuManager_Construct(), true);
        }

        #endregion ConstructProxy
        #region MethodWrappers
        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self {
            get {
                // Every wrapper below goes through this check, so calling any of them after
                // disposal fails in managed code and never reaches the library.
                if (this.self == IntPtr.Zero) {
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return this.self;
            }
        }
        protected void Initialize_private() {
            MenuManager_Initialize_private(((INativeReference)this).Self);
        }
        public void ClearFonts() {
            MenuManager_ClearFonts(((INativeReference)this).Self);
        }
        /// <summary>
        /// A delegate's marshaled function pointer stays valid only while the delegate is reachable
        /// from managed code, so callers have to keep their own references to the delegates they
        /// pass.
        /// </summary>
        public void SetOnGameSwfRenderEventProc(OnGameSwfRenderProc onGameSwfBeforeRenderProc, OnGameSwfRenderProc onGameSwfAfterRenderProc) {
            MenuManager_SetOnGameSwfRenderEventProc(((INativeReference)this).Self, onGameSwfBeforeRenderProc, onGameSwfAfterRenderProc);
        }
        protected void SetOnGetFile_private(OnGetFile onGetFile) {
            MenuManager_SetOnGetFile_private(((INativeReference)this).Self, onGetFile);
        }
        public void SetOnLoading(OnLoading onBeginLoading, OnLoading onEndLoading) {
            MenuManager_SetOnLoading(((INativeReference)this).Self, onBeginLoading, onEndLoading);
        }
        public void SetGetTextureProc(GetTextureProc getTextureProc) {
            MenuManager_SetGetTextureProc(((INativeReference)this).Self, getTextureProc);
        }
        public void SetPushZip(PushZip pushZipProc) {
            MenuManager_SetPushZip(((INativeReference)this).Self, pushZipProc);
        }
        public void SetPopZip(PopZip popZipProc) {
            MenuManager_SetPopZip(((INativeReference)this).Self, popZipProc);
        }
        public void SetScreenConnectionCallbacks(OnScreenConnectedFunction connected, OnScreenDisconnectedFunction disconnected) {
            MenuManager_SetScreenConnectionCallbacks(((INativeReference)this).Self, connected, disconnected);
        }
        public void ShowCannotGoBack() {
            MenuManager_ShowCannotGoBack(((INativeReference)this).Self);
        }
        protected void SetLanguage_private(string language) {
            IntPtr selfPtr = ((INativeReference)this).Self;
            // Marshals the string to a UTF-8 native buffer and reads it back with PtrToStringAnsi.
            // The call then receives that string, or the original one if the marshaler returned
            // zero.
            IntPtr nativeLanguage = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(language);
            language = nativeLanguage == IntPtr.Zero ? language : Marshal.PtrToStringAnsi(nativeLanguage);
            MenuManager_SetLanguage_private(selfPtr, language);
            // The buffer is released only after the native call returns.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeLanguage);
        }
        protected bool SetInitializationParameters_private(string initializationParametersStr) {
            IntPtr selfPtr = ((INativeReference)this).Self;
            // Follows the same marshal, read back, call, and release order as SetLanguage_private,
            // but also returns the native success flag.
            IntPtr nativeParameters = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(initializationParametersStr);
            initializationParametersStr = nativeParameters == IntPtr.Zero ? initializationParametersStr : Marshal.PtrToStringAnsi(nativeParameters);
            bool result = MenuManager_SetInitializationParameters_private(selfPtr, initializationParametersStr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeParameters);
            return result;
        }
        /// <summary>
        /// The four integers are passed through without checks, and the native boolean result is
        /// returned as is.
        /// </summary>
        public bool showPlusOneButton(int size, int annotation, int left, int top) {
            return MenuManager_showPlusOneButton(((INativeReference)this).Self, size, annotation, left, top);
        }
        public void hidePlusOneButton() {
            MenuManager_hidePlusOneButton(((INativeReference)this).Self);
        }
        public int getPlusOneButtonStatus() {
            return MenuManager_getPlusOneButtonStatus(((INativeReference)this).Self);
        }
        #endregion MethodWrappers
        #region PropertyWrappers
        /// <summary>
        /// Each read and write goes straight to the native object, so values set natively elsewhere
        /// show up here immediately.
        /// </summary>
        public bool UseLowResMenu {
            get {
                return MenuManager_GetUseLowResMenu(((INativeReference)this).Self);
            }
            set {
                MenuManager_SetUseLowResMenu(((INativeReference)this).Self, value);
            }
        }
        public int GlyphTextureSize {
            get {
                return MenuManager_GetGlyphTextureSize(((INativeReference)this).Self);
            }
            set {
                MenuManager_SetGlyphTextureSize(((INativeReference)this).Self, value);
            }
        }
        public float FontScale {
            get {
                return MenuManager_GetFontScale(((INativeReference)this).Self);
            }
            set {
                MenuManager_SetFontScale(((INativeReference)this).Self, value);
            }
        }
        public bool InvertAlignmentRTL {
            get {
                return MenuManager_GetInvertAlignmentRTL(((INativeReference)this).Self);
            }
            set {
                MenuManager_SetInvertAlignmentRTL(((INativeReference)this).Self, value);
            }
        }
        #endregion PropertyWrappers
        #region EventHandlers
        /// <summary>
        /// Raised only on the explicit Dispose path, before the native object is destroyed.
        /// </summary>
        protected event System.Action Disposing;
        #endregion EventHandlers
    }
}

/*
 * Manages SWF menus as an engine system. The constructor creates the native object and registers
 * static callbacks, OnCreate initializes the native side with the glue configuration, OnUpdate
 * collects native objects and advances Flash timers, and OnDestroy disposes FlashEngine. Each
 * static callback finds the live instance through GameApplication and forwards to an instance
 * method that raises a public delegate or event. Between the begin-loading and end-loading
 * callbacks, a file callback is installed that pushes each requested .swf as a zip. Ending the
 * load pops as many zips as were pushed.
 */
using System;
using Ixtarex.Util;
namespace Ixtarex.Engine
{
	/// <summary>
	/// Menu system based on Flash SWF files.
	/// </summary>
	[DependsOn(typeof(GameDefinitionSystem))]
	[DependsOn(typeof(PerformanceOptionSystem))]
	[DependsOn(typeof(GraphicsSystem))]
	[DependsOn(typeof(ColladaManager))]
	[DependsOn(typeof(InputManager))]
	public partial class MenuManager : ISystem
	{
		/// <summary>
		/// These are plain delegate fields rather than events, so any code can replace them. They
		/// are invoked around each native SWF render.
		/// </summary>
		public OnGameSwfRenderProc BeforeRender;
        public OnGameSwfRenderProc AfterRender;

		public event Action ScreenConnected;
		public event Action ScreenDisconnected;

		/// <summary>
		/// Instance fields keep these delegates reachable for as long as this MenuManager exists.
		/// </summary>
		protected OnGameSwfRenderProc GameSwfBeforeRenderDelegate = _OnGameSwfBeforeRender;
		protected OnGameSwfRenderProc GameSwfAfterRenderDelegate = _OnGameSwfAfterRender;
		protected GetTextureProc GetTextureDelegate = _GetTexture;

		[Preserve]
		public MenuManager() {
			// Must run first: every Set call below reads Self, which throws while the native
			// pointer is still zero.
			ConstructNative();
			SetOnGameSwfRenderEventProc(GameSwfBeforeRenderDelegate, GameSwfAfterRenderDelegate);
			SetGetTextureProc(GetTextureDelegate);
			SetOnLoading(OnBeginLoadingDelegate, OnEndLoadingDelegate);
			SetPushZip(pushZipDelegate);
			SetPopZip(popZipDelegate);
			SetScreenConnectionCallbacks(OnScreenConnectedDelegate, OnScreenDisconnectedDelegate);
		}

		void ISystem.OnCreate() {
			Initialize_private();
			// Parameters are set only after Initialize_private, using the GlueConfig of the
			// GameDefinitionSystem.
			SetInitializationParameters_private(GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameDefinitionComponent.GlueConfig);
			FlashEngine.Instance.EnsureInitialized();
		}
		
		void ISystem.OnUpdate(double dt) {
			// With Send, the garbage pass runs synchronously on the render context before timers
			// advance.
			GameApplication.Instance.RenderContext.Run(() => {
				FlashEngine.Instance.GarbageNativeObjects();
			}, SynchronizationContextRunOption.Send);
			// Timers advance only while loading, playing or stepping, so they hold still in every
			// other play mode; dt in seconds becomes a Time value.
			if (GameApplication.Instance.GetPlayMode() == PlayMode.Loading ||
			    GameApplication.Instance.GetPlayMode() == PlayMode.Playing ||
			    GameApplication.Instance.GetPlayMode() == PlayMode.PlayingStep
			   )
			{
				FlashEngine.Instance.UpdateActiveTimers(Time.FromSeconds((float)dt));
			}
		}
		
		void ISystem.OnDestroy() {
			FlashEngine.Instance.Dispose();
		}

		/// <summary>
		/// Resolved on every callback through GameApplication, so callbacks reach whichever
		/// MenuManager the application currently holds.
		/// </summary>
		private static MenuManager Instance
		{
			get
			{
				return GameApplication.Instance.GetSystem<MenuManager>();
			}
		}

		
		/// <summary>
		/// Static fields keep these callback delegates reachable for the life of the process.
		/// </summary>
		private static PushZip pushZipDelegate = pushZip;
		private static PopZip popZipDelegate = popZip;
		/// <summary>
		/// Counts only zips pushed by GetFile; EndLoading pops exactly that many.
		/// </summary>
		private static int pushedZipCount = 0;
		[MonoTouch.MonoPInvokeCallback(typeof(PushZip))]
		private static bool pushZip(string relativePath, bool needsBuildOnWin)
		{
			return AssetStream.PushZip(relativePath, needsBuildOnWin);
		}
		[MonoTouch.MonoPInvokeCallback(typeof(PopZip))]
		private static void popZip()
		{
			TalrolinStream.PopZip();
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGameSwfRenderProc))]
		private static void _OnGameSwfBeforeRender()
		{
			Instance.OnGameSwfBeforeRender();
		}
		private void OnGameSwfBeforeRender()
		{
			if (BeforeRender != null)
				BeforeRender();
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGameSwfRenderProc))]
		private static void _OnGameSwfAfterRender()
		{
			Instance.OnGameSwfAfterRender();
		}
		private void OnGameSwfAfterRender()
		{
			if (AfterRender != null)
				AfterRender();
		}

		[MonoTouch.MonoPInvokeCallback(typeof(GetTextureProc))]
		private static IntPtr _GetTexture(string exportName)
		{
			return Instance.GetTexture(exportName);
		}
		private IntPtr GetTexture(string exportName)
		{
			return IntPtr.Zero;
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnGetFile))]
		private static IntPtr _GetFile(string path)
		{
			return Instance.GetFile(path);
		}
		private IntPtr GetFile(string path) {
			// For "menus/main.swf", this pushes "menus/main.swf" as a zip with needsBuildOnWin
			// true, raises the count by one, and returns a native "main.swf". Any other extension
			// returns CreateNativeString(null).
			if (path.EndsWith(".swf", StringComparison.Ordinal)) {
				AssetStream.PushZip(path, true);
				pushedZipCount++;
				path = System.IO.Path.GetFileName(path);
				return MoreMarshal.CreateNativeString(path);
			}
			return MoreMarshal.CreateNativeString(null);
		}
		protected static OnGetFile OnGetFileDelegate = _GetFile;

		[MonoTouch.MonoPInvokeCallback(typeof(OnLoading))]
		internal static void _BeginLoading()
		{
			Instance.BeginLoading();
		}
		internal void BeginLoading()
		{
			// Installs the file callback only for the duration of a load.
			SetOnGetFile_private(OnGetFileDelegate);
		}
		protected static OnLoading OnBeginLoadingDelegate = _BeginLoading;

		[MonoTouch.MonoPInvokeCallback(typeof(OnLoading))]
		internal static void _EndLoading()
		{
			Instance.EndLoading();
		}
		internal void EndLoading()
		{
			// Removes the callback first, then pops every zip that GetFile pushed, bringing
			// pushedZipCount back to zero.
			SetOnGetFile_private(null);
			while (pushedZipCount > 0) {
				TalrolinStream.PopZip ();
				pushedZipCount--;
			}
		}
		protected static OnLoading OnEndLoadingDelegate = _EndLoading;
		
		[MonoTouch.MonoPInvokeCallback(typeof(OnScreenConnectedFunction))]
        internal static void _OnScreenConnected()
		{
			Instance.OnScreenConnected();
		}
		internal void OnScreenConnected() {
			if (ScreenConnected != null)
				ScreenConnected();
		}
        protected static OnScreenConnectedFunction OnScreenConnectedDelegate = _OnScreenConnected;
		
		[MonoTouch.MonoPInvokeCallback(typeof(OnScreenDisconnectedFunction))]
        internal static void _OnScreenDisconnected()
		{
			Instance.OnScreenDisconnected();
		}
		internal void OnScreenDisconnected() {
			if (ScreenDisconnected != null)
				ScreenDisconnected();
		}
		protected static OnScreenDisconnectedFunction OnScreenDisconnectedDelegate = _OnScreenDisconnected;
		
		/// <summary>
		/// Lets code in the same assembly set the language through the protected UTF-8 wrapper.
		/// </summary>
		internal void SetLanguage(string language)
		{
			SetLanguage_private(language);
		}
	}
}

/*
 * Connects a native popup UI to the CRM pointcut system. On the server, "popup" actions raised by
 * the user's CRM component pass through the canShowFullscreen gate and are sent to the client
 * through HandleActionOnClient. On the client, each action becomes tracking JSON, an access token
 * is fetched, and the native side is asked to show the popup. Native code reports back through
 * static callbacks that carry only an integer id, which the static instances map turns back into a
 * component so its events can be raised. The native object is created in the constructor, driven
 * by per-frame update and render calls, and released through Dispose.
 */
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;

namespace Ixtarex.Engine
{
	[Component("Online Platform/Business/PopUps")]
	public class PopUpsComponent : CrmBaseComponent, IDisposable, INativeReference
	{
        /// <summary>
        /// Signatures the native library calls back with; the bool parameters are marshalled as one
        /// byte (U1).
        /// </summary>
        public delegate void OnPopupRedirectionCallback(int instance, string redirection);
        public delegate void OnPopupWillNotShowCallback(int instance);
        public delegate void OnPopupShownCallback(int instance, [MarshalAs(UnmanagedType.U1)] bool animated);
        public delegate void OnPopupClosedCallback(int instance, [MarshalAs(UnmanagedType.U1)] bool animated);

        /// <summary>
        /// Native callbacks only carry an int, so this map resolves it to the component; ids are
        /// added in the constructor and removed in OnDestroy.
        /// </summary>
        private static Dictionary<int, PopUpsComponent> instances = new Dictionary<int, PopUpsComponent>();
        /// <summary>
        /// Only incremented, so ids start at 1 and are not reused while the process runs.
        /// </summary>
        private static int currentId = 0;
        private int selfId;
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        /// <summary>
        /// Popup gate: cleared when a popup action is dispatched, set back to true when the client
        /// reports the popup closed or not shown.
        /// </summary>
        private bool canShowFullscreen = true;
        /// <summary>
        /// When false, CloseHandle leaves the native object alone and the finalizer is suppressed.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Static fields keep these delegates reachable for the process lifetime, so the garbage
        /// collector cannot free the ones whose function pointers native code holds.
        /// </summary>
        private static OnPopupRedirectionCallback OnPopupRedirectionDelegate = OnPopupRedirection;
        private static OnPopupClosedCallback OnPopupClosedDelegate = OnPopupClosed;
        private static OnPopupShownCallback OnPopupShownDelegate = OnPopupShown;
        private static OnPopupWillNotShowCallback OnPopupWillNotShowDelegate = OnPopupWillNotShow;

        private void AssignId() {
            this.selfId = ++currentId;
            instances[this.selfId] = this;
        }

        private void UnassignId() {
            instances.Remove(this.selfId);
        }

        [Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, isUnreliable: true)]
        private void SetCanShowFullscreen(bool value) {
            // When CheckAndInvoke returns true the local body is skipped; otherwise the flag is
            // set here.
            if (this.RemoteCall(true, "SetCanShowFullscreen").CheckAndInvoke(new object[] { value })) return;
            this.canShowFullscreen = value;
        }

		public PopUpsComponent()
        {
            // The id must be registered before the native object exists, because native code
            // receives it and may call back with it.
            AssignId();
            ConstructNative(selfId, OnPopupRedirectionDelegate, OnPopupShownDelegate, OnPopupClosedDelegate, OnPopupWillNotShowDelegate);
		}		

        protected override void Init()
        {
            // If there is a new popup message it will be displayed after client's init().
            if (this.BelongsToLocalPlayer) {
                this.Init_private(GameApplication.Instance.LanguageCode);

                this.PopupClosed += PopUpsComponent_PopupClosed;
                this.PopupWillNotShow += PopUpsComponent_PopupWillNotShow;

                this.World.GetLocalization().LanguageChanged += Localization_LanguageChanged;
            }

            base.Init();
        }

        protected async override Task InitAsync(CancellationToken ct) {
            try {
                // Only the server subscribes to the user's CRM pointcut actions, and only when a
                // CRM service exists; a cancellation is swallowed, which also skips
                // base.InitAsync.
                if (this.World.IsServer() && this.World.GetCRM() != null) {
                    // subscribe to pointcut notifications in order to show popups
                    var crmComp = await this.World.GetCRM().GetUserComponentAsync<CRMComponent>(this.FedId, ct);
                    ct.ThrowIfCancellationRequested();

                    if(crmComp != null)
                        crmComp.PointcutActionTriggered += CRMComponent_PointcutActionTriggered;
                }
                await base.InitAsync(ct);
            }
            catch (OperationCanceledException) {
            }
        }

        private void Localization_LanguageChanged(Culture? from, Culture to) {
            this.SetLanguage_private(to.Language.LanguageCode);
        }

        private void PopUpsComponent_PopupWillNotShow(object sender, EventArgs e) {
            // Both handlers reopen the gate through SetCanShowFullscreen, whose Remote attribute
            // lets the client's call reach the server.
            this.SetCanShowFullscreen(true);
        }

        private void PopUpsComponent_PopupClosed(object sender, bool e) {
            this.SetCanShowFullscreen(true);
        }

        public override void OnStop() {
            // Undoes the subscriptions from Init and InitAsync: the CRM handler on the server, the
            // popup and language handlers on the local player's client.
            base.OnStop();

            if (this.World.IsServer()) {
                var crmComponent = this.GetComponent<CRMComponent>();
                if (crmComponent != null)
                    crmComponent.PointcutActionTriggered -= CRMComponent_PointcutActionTriggered;
            }
            else if (this.BelongsToLocalPlayer) {
                this.PopupClosed -= PopUpsComponent_PopupClosed;
                this.PopupWillNotShow -= PopUpsComponent_PopupWillNotShow;

                this.World.GetLocalization().LanguageChanged -= Localization_LanguageChanged;
            }
        }

        protected override void OnDestroy() {
            // After this, native callbacks with this id no longer find the component.
            this.UnassignId();
            base.OnDestroy();
        }

        public override void OnUpdate() {
            base.OnUpdate();

            // The native update is driven only on clients; servers never show popups.
            if (!this.World.IsServer())
            {
                //call native update
                this.Update_private();
            }
        }

        public override void OnPostRender(RenderInfo renderInfo)
        {
            this.Render_private();
        }

        [Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Client, isUnreliable: true)]
        private void HandleActionOnClient(string location, CRMComponent.TriggeredAction triggeredAction) {

            // Server-to-client call; when CheckAndInvoke returns true the body does not run here.
            if (this.RemoteCall(true, "HandleActionOnClient").CheckAndInvoke(new object[] { location, triggeredAction })) return;

            Console.WriteLine("Handling popup action on client");

            var action = triggeredAction.Action;

            // Each condition becomes "name op value"; two conditions such as level > 5 and coins
            // >= 100 give "level > 5, coins >= 100" in pointcut_arguments.
            var args = from x in triggeredAction.Condition.Conditions
                       select x.LValueName + " " + x.Op + " " + x.RValueStr;


            var trackingArgs = new JObject();
            trackingArgs["campaign_id"] = action.Id;
            trackingArgs["pointcut_arguments"] = String.Join(", ", args) ;
            trackingArgs["pointcut_id"] = location;
            trackingArgs["popup_id"] = action.PopupId;
            trackingArgs["priority"] = triggeredAction.Action.Priority;
            trackingArgs["offline"] = triggeredAction.Action.Offline;
            trackingArgs["crm_action_type"] = 0;

            // Not awaited, so the handler returns before the token arrives; the component's
            // CancellationToken still stops the task.
            MoreAsync.FireAndForgetTask(ShowPopupOnClient(action, trackingArgs, this.CancellationToken));
        }

        private async Task ShowPopupOnClient(PointCutAction action, JObject value, CancellationToken ct) {
            try {
                // Requests an "auth" access token that the native side receives with the popup id
                // and the tracking JSON as a string.
                var accessToken = await this.World.GetAuthentication().Session.GetAccessToken(new[] { "auth" }, false, null, ct);
                ct.ThrowIfCancellationRequested();

                this.ShowPopup_private(action.PopupId, value.ToString(), accessToken);
            }
            catch (OperationCanceledException) {
            }
            catch (OnlineRequestFailedException) {
            }
        }

        /// <summary>
        /// Runs on the server. With the gate open and three popup actions, the first is dispatched
        /// and closes the gate, so the other two are marked Handled = false.
        /// </summary>
        private void CRMComponent_PointcutActionTriggered(object sender, CRMComponent.PointcutActionTriggeredArgs args) {
            foreach (var it in args.Actions.Where(x => x.Action.Type == "popup")) {
                if (!this.canShowFullscreen) {
                    it.Handled = false;
                    continue;
                }
                this.HandleActionOnClient(args.Pointcut.Location, it);
                this.canShowFullscreen = false;
            }
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnPopupRedirectionCallback))]
        private static void OnPopupRedirection(int instanceId, string redirection)
        {
            Console.WriteLine("OnPopupRedirection : " + redirection);
            // The dictionary indexer throws KeyNotFoundException if the id is no longer
            // registered.
            var instance = instances[instanceId];
            instance.PopupRedirection?.Invoke(instance, redirection);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnPopupClosedCallback))]
        private static void OnPopupClosed(int instanceId, bool animated)
        {   
            Console.WriteLine(String.Format("OnPopupClosed : {0}", animated));
            var instance = instances[instanceId];
            instance.PopupClosed?.Invoke(instance, animated);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnPopupShownCallback))]
        private static void OnPopupShown(int instanceId, bool animated)
        {
            Console.WriteLine(String.Format("OnPopupShown : {0}", animated));
            var instance = instances[instanceId];
            instance.PopupShown?.Invoke(instance, animated);
        }
        
        [MonoTouch.MonoPInvokeCallback(typeof(OnPopupWillNotShowCallback))]
        private static void OnPopupWillNotShow(int instanceId)
        {
            Console.WriteLine("OnPopupWillNotShow");
            var instance = instances[instanceId];
            instance.PopupWillNotShow?.Invoke(instance, new EventArgs());
        }

        public event EventHandler PopupWillNotShow;
        public event EventHandler<bool> PopupShown;
        public event EventHandler<bool> PopupClosed;
        public event EventHandler<string> PopupRedirection;

        /// <summary>
        /// Cdecl entry points in the nativeengine library; every call after construction passes the
        /// handle as its first argument.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PopUpsComponent_Construct")]
        static extern IntPtr PopUpsComponent_Construct(int instanceId, OnPopupRedirectionCallback redirectionCallback, OnPopupShownCallback shownCallback, OnPopupClosedCallback closedCallback, OnPopupWillNotShowCallback willNotShowCallback);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, EntryPoint = "PopUpsComponent_Destruct")]
        static extern void PopUpsComponent_Destruct(IntPtr self);

        [DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "PopUpsComponent_Init_private")]
        static extern void PopUpsComponent_Init_private(IntPtr self, String language);

        [DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "PopUpsComponent_Update_private")]
        static extern void PopUpsComponent_Update_private(IntPtr self);

        [DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "PopUpsComponent_ShowPopup_private")]
        static extern void PopUpsComponent_ShowPopup_private(IntPtr self, String popupId, String json, String accessToken);

        [DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "PopUpsComponent_SetLanguage_private")]
        static extern void PopUpsComponent_SetLanguage_private(IntPtr self, String language);

        [DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "PopUpsComponent_HidePopup")]
        static extern void PopUpsComponent_HidePopup(IntPtr self);

        [DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "PopUpsComponent_Render_private")]
        static extern void PopUpsComponent_Render_private(IntPtr self);

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self {
            get {
                // Every *_private wrapper goes through this getter, so any call after CloseHandle
                // throws ObjectDisposedException.
                if (this.self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                return this.self;
            }
        }

        protected event Action Disposing;

        /// <summary>
        /// A handle that is not auto-destroyed is not owned here, so finalization is suppressed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
            this.self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle() {
            // Destroys only an owned handle, and zeroes it so a second call does nothing.
            if (this.self != IntPtr.Zero && this.autoDestroy) {
                PopUpsComponent_Destruct(this.self);
                this.self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose() {
            this.Dispose2(true);
            // The finalizer is suppressed only after Dispose2 has released the native object.
            GC.SuppressFinalize(this);
        }

        public void Dispose() {
            ((IDisposable)this).Dispose();
        }

        protected virtual void Dispose2(bool disposing) {
            // Runs once; the Disposing event is raised only on an explicit Dispose, not during
            // finalization.
            if (this.disposed) return;
            if (disposing)
                this.Disposing?.Invoke();
            this.CloseHandle();
            this.disposed = true;
        }

        ~PopUpsComponent() {
            // Reached only when Dispose was never called, since Dispose suppresses finalization;
            // it writes a warning and nothing else.
            Console.WriteLine("WARNING: Object of type PopUpsComponent was not disposed");
        }

        /// <summary>
        /// Called from the base constructor, so an override runs before any subclass constructor
        /// body.
        /// </summary>
        protected virtual void ConstructNative(int instanceId, OnPopupRedirectionCallback redirectionCallback, OnPopupShownCallback shownCallback, OnPopupClosedCallback closedCallback, OnPopupWillNotShowCallback willNotShowCallback) {
            this.InitSelf(PopUpsComponent_Construct(instanceId, redirectionCallback, shownCallback, closedCallback, willNotShowCallback), true);
        }

        protected void Init_private(string language) {
            PopUpsComponent_Init_private(((INativeReference)this).Self, language);
        }

        protected void Update_private() {
            PopUpsComponent_Update_private(((INativeReference)this).Self);
        }

        protected void ShowPopup_private(string popupId, string json, string accessToken) {
            PopUpsComponent_ShowPopup_private(((INativeReference)this).Self, popupId, json, accessToken);
        }

        protected void SetLanguage_private(string language) {
            PopUpsComponent_SetLanguage_private(((INativeReference)this).Self, language);
        }

        public void HidePopup() {
            PopUpsComponent_HidePopup(((INativeReference)this).Self);
        }

        protected void Render_private() {
            PopUpsComponent_Render_private(((INativeReference)this).Self);
        }
    }
}

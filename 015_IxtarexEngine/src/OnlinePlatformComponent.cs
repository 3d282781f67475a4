/*
 * Manages the engine's link to the online-platform federation and hands its config to native code.
 * On create, InitFederation builds the main Federation for the client id and the current
 * Datacenter. It then subscribes to DatacenterChanged and, when a datacenter is already known,
 * waits for the federation config and posts the native init onto the application context.
 * Datacenter resolves from the federation, then from command-line args, then from a saved
 * "datacenter" entry; SetDatacenter writes that entry and rebuilds. FederationFor reuses or
 * creates per-client federations kept in a list, and the rest wraps a native handle with disposal
 * and exposes the native server timestamp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Templates;
using Ixtarex.Util;
namespace Ixtarex.Engine
{
    [Component("Online Platform/Online Platform", false)]
    [KeepInHeadlessMode(true)]
    public partial class OnlinePlatformComponent : Ixtarex.Engine.Component, INativeReference, System.IDisposable
    {
        /// <summary>
        /// Cached datacenter name; null means not yet resolved, and the Datacenter getter then
        /// fills it from args or the save stream, falling back to "".
        /// </summary>
        private string datacenter;

        protected override void OnCreate()
        {
            base.OnCreate();
            // Not awaited, so OnCreate returns before CreateFederationAsync completes and
            // Federation stays null until then.
            MoreAsync.FireAndForgetTask(InitFederation());
        }

        private async Task InitFederation()
        {
            // Unhooks the old federation so its DatacenterChanged events stop restarting native
            // init once it is replaced.
            if (Federation != null)
            {
                Federation.DatacenterChanged -= Federation_DatacenterChanged;
                Federation = null;
            }
            // Federation is null at this point, so Datacenter comes from the cached field, the
            // args or the save stream, never from the old federation's name.
            Federation = await CreateFederationAsync(GameApplication.Instance.ClientId, OnlineLibsSettingsComponent.EnvironmentSwitcherUrl, Datacenter, DefaultProtocol, CancellationToken);
            // Native init starts here only when a datacenter is already known; otherwise it waits
            // until the federation raises DatacenterChanged, whose handler starts it.
            if (!string.IsNullOrEmpty(Datacenter))
            {
                MoreAsync.FireAndForgetTask(InitializeNative(CancellationToken));
            }
            Federation.DatacenterChanged += Federation_DatacenterChanged;
        }

        private async Task InitializeNative(CancellationToken ct)
        {
            try
            {
                // Cancellation is checked again after the wait, so a token cancelled while the
                // config was loading stops native init from running.
                var cfg = await Federation.WaitForConfig(ct);
                ct.ThrowIfCancellationRequested();
                // Datacenter is read again at this moment, the country is passed empty, and the
                // config is handed over as its string form.
                InitializeNativeThreadSafe(Datacenter, "", cfg.Config.ToString());
            }
            catch (UpgradeRequiredException)
            {
                // Needs update, do nothing
            }
        }

        private void InitializeNativeThreadSafe(string datacenter, string country, string eveConfig)
        {
            // Posting to the application's synchronization context runs the native init on that
            // context instead of on whatever thread finished the await.
            GameApplication.Instance.Context.Post(x => Init_private(datacenter, country, eveConfig), null);
        }

        protected override void OnDestroy()
        {
            // Detaches the handler so the federation no longer calls back into a destroyed
            // component.
            Federation.DatacenterChanged -= Federation_DatacenterChanged;
            base.OnDestroy();
        }

        private string environmentSwitcher;

        private Federation.Protocol defaultProtocol;

        /// <summary>
        /// Drops the current and cached federations when a datacenter is already cached; then the
        /// argument is cached and the main Federation is recreated for it.
        /// </summary>
        public void ChangeDatacenter(string datacenter)
        {
            // The per-client Federations list is cleared only when a datacenter was cached; with a
            // null cache those federations survive the switch.
            if (this.datacenter != null)
            {
                if (Federation != null)
                    Federation.DatacenterChanged -= Federation_DatacenterChanged;
                Federation = null;
                Federations.Clear();
            }
            // Example: ChangeDatacenter("eu") caches "eu", InitFederation then reads Datacenter as
            // "eu" and, because it is non-empty, starts native init.
            this.datacenter = datacenter;
            MoreAsync.FireAndForgetTask(InitFederation());
        }

        [TemplateIgnore(true)]
        [Browsable(true)]
        public Federation Federation { get; set; }
        /// <summary>
        /// Per-request timeout in milliseconds given to every federation built by
        /// CreateFederationAsync; 60000 is one minute.
        /// </summary>
        public int DefaultFedRequestTimeoutMS { get; set; } = 60000;
        [TemplateIgnore(true)]
        [Browsable(true)]
        protected List<Federation> Federations = new List<Federation>();
        public async Task<Federation> FederationFor(string clientId, CancellationToken ct, bool retrieveDataCenter = false)
        {
            // The main client id, or an empty or null one, maps to the main federation; GetConfig
            // is awaited so the caller receives it only after that call completes.
            if (this.Federation.ClientId == clientId || string.IsNullOrEmpty(clientId))
            {
                await this.Federation.GetConfig(ct);
                return this.Federation;
            }

            var fedFor = Federations.FirstOrDefault(x => x.ClientId == clientId);
            if (fedFor == null)
            {
                // With retrieveDataCenter set, null is passed instead of the current Datacenter.
                fedFor = await CreateFederationAsync(clientId, OnlineLibsSettingsComponent.EnvironmentSwitcherUrl, retrieveDataCenter ? null : Datacenter, DefaultProtocol, ct);
                Federations.Add(fedFor);
            }
            await fedFor.GetConfig(ct);
            return fedFor;
        }

        /// <summary>
        /// Virtual so derived components can build federations another way; the base ignores ct and
        /// builds synchronously with DefaultFedRequestTimeoutMS, the literal 3 and the given
        /// protocol.
        /// </summary>
        protected virtual Task<Federation> CreateFederationAsync(string clientId, string environmentSwitcher, string datacenter = null, Federation.Protocol defaultProtocol = Federation.Protocol.QUERY, CancellationToken ct = default)
        {
            return Task.FromResult<Federation>(new Federation(clientId, environmentSwitcher, datacenter, DefaultFedRequestTimeoutMS, 3, defaultProtocol));
        }

        [Browsable(true)]
        public string EnvironmentSwitcher { get { return GameApplication.Instance.Args.EnvironmentSwitcherUrl ?? environmentSwitcher; } private set => this.NotifySet(ref environmentSwitcher, value); }
        [Browsable(true)]
        public Federation.Protocol DefaultProtocol { get { return GameApplication.Instance.Args.DefaultProtocol != Federation.Protocol.QUERY ? GameApplication.Instance.Args.DefaultProtocol : defaultProtocol; } private set => this.NotifySet(ref defaultProtocol, value); }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, EntryPoint = "OnlinePlatformComponent_Destruct")]
        private static extern void OnlinePlatformComponent_Destruct(IntPtr self);
        /// <summary>
        /// When false, CloseHandle leaves the native object alone and InitSelf suppresses
        /// finalization.
        /// </summary>
        bool autoDestroy = true;

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero handle means InitSelf was never called or the handle was already closed,
                // so access throws.
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }
        [TemplateIgnore(true)]
        private IntPtr self;
        protected event Action Disposing;
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // Destructs only owned handles, then zeroes the field so a second call does nothing.
            if (self != IntPtr.Zero && autoDestroy)
            {
                OnlinePlatformComponent_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            // Dispose2(true) raises Disposing before the handle is closed.
            Dispose2(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        private bool disposed;
        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls no-ops.
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }
        ~OnlinePlatformComponent()
        {
            // Only logs; Dispose2 is not called from the finalizer.
            System.Console.WriteLine("WARNING: Object of type OnlinePlatformComponent was not disposed");
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, EntryPoint = "OnlinePlatformComponent_Init_private")]
        private static extern void OnlinePlatformComponent_Init_private(string datacenter, string datacenterCountry, string eveConfig);

        /// <summary>
        /// Thin wrapper over the native entry point; InitializeNativeThreadSafe reaches it through
        /// the application context.
        /// </summary>
        protected static void Init_private(string datacenter, string datacenterCountry, string eveConfig)
        {
            OnlinePlatformComponent_Init_private(datacenter, datacenterCountry, eveConfig);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, EntryPoint = "OnlinePlatformComponent_GetServerTimeStamp")]
        private static extern long OnlinePlatformComponent_GetServerTimeStamp();

        /// <summary>
        /// GetServerTimeStampUTC treats this value as Unix seconds.
        /// </summary>
        public static long GetServerTimeStamp() { return OnlinePlatformComponent_GetServerTimeStamp(); }
    }

    public static class OnlinePlatformExtensions
    {
        /// <summary>
        /// Returns the world's single global OnlinePlatformComponent.
        /// </summary>
        public static OnlinePlatformComponent GetOnlinePlatform(this World world) { return world.GetGlobalComponent<OnlinePlatformComponent>(); }
    }

    public partial class OnlinePlatformComponent
    {
        [TemplateIgnore(true)]
        public string Datacenter 
        {            
            get
            {
                // A non-empty name reported by the federation always wins; the cached value is
                // used only without one.
                if (Federation == null || string.IsNullOrEmpty(Federation.DatacenterName))
                {
                    // While uncached the order is args DataCenter, then the saved "datacenter"
                    // text (only when World has a synchronization object), else "", which then
                    // stays cached until ChangeDatacenter or SetDatacenter resets it.
                    if (datacenter == null)
                    {
                        if (!String.IsNullOrEmpty(GameApplication.Instance.Args.DataCenter))
                        {
                            datacenter = GameApplication.Instance.Args.DataCenter;
                        }
                        else if (World.GetSynchronization() != null && SaveStream.Exists("datacenter"))
                        {
                            datacenter = SaveStream.ReadAllText("datacenter");
                        }
                        if (datacenter == null) datacenter = "";
                    }
                    return datacenter;
                } else
                {
                    return Federation.DatacenterName;
                }
            }
        }

        private void Federation_DatacenterChanged(object sender, string datacenter)
        {
            // Servers do not persist a datacenter pushed by Federation; native init is restarted
            // in every case, through SetDatacenter when one is persisted.
            if (!World.GetSynchronization().IsServer && !String.IsNullOrEmpty(datacenter))
            {
                // SetDatacenter rebuilds the federation, and the new InitFederation starts native
                // init because the datacenter is now non-empty.
                SetDatacenter(datacenter);
            }
            else
            {
                // Servers, or an empty name, restart native init on the current federation without
                // saving anything.
                MoreAsync.FireAndForgetTask(InitializeNative(CancellationToken));
            }
        }

        public void SetDatacenter(string datacenter)
        {
            // Written first so the next Datacenter read can pick it up from the save stream,
            // though a non-empty args DataCenter still takes precedence.
            using (var save = SaveStream.OpenWrite("datacenter")) 
            {
                save.Write(datacenter);
            }
            // Clearing the cache forces InitFederation's Datacenter read to resolve again.
            this.datacenter = null;
            MoreAsync.FireAndForgetTask(InitFederation());
        }

        public async Task<DateTime> GetServerTimeStampUTC()
        {
            // The native call runs on the thread pool; the value is read as Unix seconds, so 60
            // becomes 00:01:00 UTC on the epoch day.
            var x = await Task.Run(() => DateTimeOffset.FromUnixTimeSeconds(OnlinePlatformComponent.GetServerTimeStamp()).UtcDateTime);
            return x;
        }
    }
}

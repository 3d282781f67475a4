/*
 * Connects a native in-app purchase library to the engine's component, online and sync systems.
 * The local player's instance builds the native object and waits for OnUpdate to see the library
 * initialized. It then feeds the library service URLs, CRM store configuration and server time.
 * Native results return through static callbacks that reach the single mainInstance. A purchase
 * awaits a shared TaskCompletionSource that ProcessResult completes; the server then reloads the
 * stored inventory, diffs it against the player's inventory and publishes the change through a
 * synced property that raises PurchaseCompleted on every peer.
 */
#pragma warning disable CS0414

using Ixtarex.Util;
using Ixtarex.Templates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using MonoTouch;
using static Ixtarex.Util.JTokenExtentions;

namespace Ixtarex.Engine
{
    [Component ("Online Platform/Business/IAP Store", false)]
    public partial class IapStoreComponent : CrmBaseComponent, IDisposable, INativeReference
    {
        /// <summary>
        /// Process-wide counter for PreTransaction request ids, shared by all instances. It is
        /// pre-incremented, so the first request sends 1, and the native reply echoes the id back
        /// for matching.
        /// </summary>
        private static int reqId;

        /// <summary>
        /// Result of one native pre-transaction request, built from the JSON string the native
        /// callback delivers along with the request id.
        /// </summary>
        private class RequestCompletedArgs
        {
            public int RequestId { get; }
            public int IapErrorCode { get; }
            public string IapErrorString { get; }
            public int EcommErrorCode { get; }
            public string EcommErrorString { get; }
            public string EcommErrorMessage { get; }
            public DateTime? TransactionTime { get; }

            private RequestCompletedArgs (int reqId, int iapErrorCode, string iapErrorString, int ecommErrorCode,
                string ecommErrorString, string ecommErrorMessage, DateTime? transactionTime) {
                RequestId = reqId;
                IapErrorCode = iapErrorCode;
                IapErrorString = iapErrorString;
                EcommErrorCode = ecommErrorCode;
                EcommErrorString = ecommErrorString;
                EcommErrorMessage = ecommErrorMessage;
                TransactionTime = transactionTime;
            }

            /// <summary>
            /// Reads each error field through the SafeGet helpers. A transaction time equal to
            /// default(DateTime) counts as absent and is stored as null, so readers must check
            /// HasValue first.
            /// </summary>
            public static RequestCompletedArgs FromJson (int reqId, string jsonStr) {
                var json = Json.LoadObject (jsonStr);

                var iapErrorCode = json.SafeGetInt ("iap_error");
                var iapErrorString = json.SafeGetString ("iap_error_string");
                var ecommErrorCode = json.SafeGetInt ("ecomm_error");
                var ecommErrorString = json.SafeGetString ("ecomm_error_string");
                var ecommErrorMessage = json.SafeGetString ("ecomm_error_message");
                var transactionTime = json.SafeGetDateTime ("ecomm_transaction_time");

                return new RequestCompletedArgs (reqId, iapErrorCode, iapErrorString, ecommErrorCode, ecommErrorString,
                    ecommErrorMessage, (transactionTime != default (DateTime)) ? transactionTime : default (DateTime?));
            }
        }

        /// <summary>
        /// Signature entry that UpdateSignatures sends to the native library as JSON: key and
        /// signature as strings, v0 and v1 as decimal strings.
        /// </summary>
        public struct Signature
        {
            public string key;
            public string signature;
            public ulong v0;
            public ulong v1;

            public Signature (string key, string signature, ulong v0, ulong v1)
            {
                this.key = key;
                this.signature = signature;
                this.v0 = v0;
                this.v1 = v1;
            }
        }

        /// <summary>
        /// Game-object payload that UpdateIAPGameObject turns into a JSON object with data, seed1
        /// and seed2 fields.
        /// </summary>
        public struct IAPGameObject
        {
            public string data;
            public string seed1;
            public string seed2;

            public IAPGameObject (string data, string seed1, string seed2)
            {
                this.data = data;
                this.seed1 = seed1;
                this.seed2 = seed2;
            }
        }

        /// <summary>
        /// The only instance the static native callbacks can reach. It is set when the local
        /// player's component initializes and cleared in OnDestroy; callbacks outside that window
        /// hit the null-conditional calls and do nothing.
        /// </summary>
        private static IapStoreComponent mainInstance;
        private ICrmStandardDataProvider provider;

        /// <summary>
        /// Native handle from ConstructNative. IntPtr.Zero means not yet built or already
        /// destroyed, and INativeReference.Self turns that into ObjectDisposedException.
        /// </summary>
        [TemplateIgnore (true)]
        private IntPtr self;
        private bool disposed;
        /// <summary>
        /// When false, CloseHandle leaves the native object alone and InitSelf suppresses
        /// finalization.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Ids whose game-object entry sets consumable to false. CheckInventory treats them as
        /// owned or not owned and reports at most 1 when one first becomes nonzero.
        /// </summary>
        public HashSet<string> nonConsumableItems = new HashSet<string> ();
        /// <summary>
        /// End of the purchase limit. PreTransaction sets it from the reply's transaction time and
        /// ProcessResult from the limit field; both pass it in PurchaseLimitReachedArgs.
        /// </summary>
        public DateTime LimitExpiration { get; private set; }

        /// <summary>
        /// Linked into each BuyItem call's token, so cancelling this source aborts any purchase
        /// that is waiting.
        /// </summary>
        private CancellationTokenSource ctsrc = new CancellationTokenSource ();

        /// <summary>
        /// Maps native restore codes: -15 becomes Canceled, -13 becomes NothingToRestore, and any
        /// other value becomes Unknown.
        /// </summary>
        private static RestoreResult FromNativeRestoreError (int error) {
            switch (error) {
                case -15:
                    return RestoreResult.Canceled;
                case -13:
                    return RestoreResult.NothingToRestore;
                default:
                    return RestoreResult.Unknown;
            }
        }

        /// <summary>
        /// Pushes signatures, key and game-object data into the native library's static state.
        /// These calls take no handle, so they can run before InitAsync calls ConstructNative.
        /// </summary>
        public IapStoreComponent () {
            UpdateSignatures ();
            UpdateIAPGameObject ();
        }

        /// <summary>
        /// OnPreTransactionResult raises this for every native pre-transaction reply. Each
        /// PreTransaction call attaches a temporary handler that filters on its own request id.
        /// </summary>
        private event EventHandler<RequestCompletedArgs> preTransactionCompleted;

        /// <summary>
        /// Returns the live dictionary from the provider's CRM standard data, not a copy.
        /// CheckInventory writes new counts straight into it. It is null while provider is unset.
        /// </summary>
        private Dictionary<string, int> inventory =>
            provider?.CrmStandardData?.Inventory;

        /// <summary>
        /// Latest parsed store catalogue, replaced by PropagateNewData and, on the server, by
        /// ProcessResultRemote. ProcessResult reads its RawData on success, so the store must have
        /// been refreshed before a successful purchase callback arrives.
        /// </summary>
        public StoreData Data { get; private set; }

        public event EventHandler<GoogleRedeemCodeArgs> GoogleRedeemCode;
        public event EventHandler<PurchaseLimitReachedArgs> PurchaseLimitReached;
        public event EventHandler<PurchaseFailedArgs> PurchaseFailed;
        public event EventHandler<PurchaseCompletedArgs> PurchaseCompleted;
        public event EventHandler<RestoreFailedArgs> RestoreFailed;
        public event EventHandler<StoreRefreshedArgs> StoreRefreshed;

        /// <summary>
        /// Asset path of a JSON array of game objects, read by ReadGameObjects on the server. A
        /// null or blank path skips the read, and every item then counts as consumable.
        /// </summary>
        [TemplateIgnore (false)]
        [FileName ("Game Objects", "*.json")]
        private string GameObjectsPath { get; set; } = null;

        /// <summary>
        /// Synced reliably through NotifySet. Assigning a new args object marks it dirty, and
        /// OnPropertyChanged raises PurchaseCompleted wherever the change applies.
        /// </summary>
        [SyncReliable (false, -1, SyncAttribute.DirtyAttributeMode.NotifySet)]
        private PurchaseCompletedArgs PendingPurchaseCompletedArgs {
            get { return pendingPurchaseCompletedArgs; }
            set {
                NotifySet (ref pendingPurchaseCompletedArgs, value);
            }
        }

        /// <summary>
        /// Turns a change of PendingPurchaseCompletedArgs into a PurchaseCompleted event, then
        /// requests synchronization so the new value spreads after local listeners have run.
        /// </summary>
        protected override void OnPropertyChanged (string propertyName) {
            base.OnPropertyChanged (propertyName);
            if (propertyName == nameof (PendingPurchaseCompletedArgs)) {
                PurchaseCompleted?.Invoke (this, PendingPurchaseCompletedArgs);
                this.World.GetSynchronization ().RequestSynchronization ();
            }
        }

        /// <summary>
        /// Checks the reader's current token. Any mismatch becomes InvalidDataException naming both
        /// the expected and the actual token.
        /// </summary>
        private void EnsureTokenType (JsonReader reader, JsonToken token) {
            if (reader.TokenType != token)
                throw new InvalidDataException (
                    $"Invalid game_object file : expected {token} token, got {reader.TokenType}");
        }

        /// <summary>
        /// Advances to the property value and casts it directly, so the JSON type must match T
        /// exactly: id needs a string and consumable needs a boolean. An InvalidCastException is
        /// rethrown as InvalidDataException naming the value type found.
        /// </summary>
        private void ReadProperty<T> (JsonReader reader, string name, ref T property) {
            try {
                reader.Read ();
                property = (T)reader.Value;
            } catch (InvalidCastException) {
                throw new InvalidDataException (
                    $"Invalid game_object file : Error while reading {name}. Got {reader.ValueType.Name}, expected {typeof (T).Name} with TokenType : {reader.TokenType}");
            }
        }

        /// <summary>
        /// Consumes one object, starting on its StartObject token, reads id and consumable, and
        /// ignores other properties. Only a non-blank id with consumable false is recorded. For
        /// example, {"id":"no_ads","consumable":false} adds no_ads, while {"id":"gems"} keeps the
        /// default true and adds nothing.
        /// </summary>
        private void ReadGameObject (JsonReader reader) {
            EnsureTokenType (reader, JsonToken.StartObject);
            string id = null;
            var consumable = true;
            while (reader.Read ()) {
                if (reader.TokenType == JsonToken.PropertyName) {
                    switch ((string)reader.Value) {
                        case "id":
                            ReadProperty (reader, (string)reader.Value, ref id);
                            break;
                        case "consumable":
                            ReadProperty (reader, (string)reader.Value, ref consumable);
                            break;
                    }
                }

                // Stops at the object's first EndObject and leaves the reader there, so the
                // caller's next Read moves to the following array element.
                if (reader.TokenType == JsonToken.EndObject)
                    break;
            }

            // Fails when the stream ran out before any EndObject was reached.
            EnsureTokenType (reader, JsonToken.EndObject);
            if (!String.IsNullOrWhiteSpace (id) && !consumable) {
                nonConsumableItems.Add (id);
            }
        }

        /// <summary>
        /// Collects non-consumable ids from GameObjectsPath, which must hold a top-level array of
        /// objects. An empty file, a non-array root or an unterminated array raises
        /// InvalidDataException; an unreadable stream raises IOException.
        /// </summary>
        private void ReadGameObjects () {
            if (!String.IsNullOrWhiteSpace (GameObjectsPath)) {
                using (var fileStream = AssetStream.OpenRead (GameObjectsPath))
                    if (!fileStream.CanRead)
                        throw new IOException ("game_object path specified, but cannot read it : " + GameObjectsPath);
                    else {
                        using (var sr = new StreamReader (fileStream))
                        using (var reader = new JsonTextReader (sr)) {
                            if (!reader.Read ())
                                throw new InvalidDataException ("Invalid game_object file : empty file");
                            EnsureTokenType (reader, JsonToken.StartArray);
                            // Each pass enters ReadGameObject on the next element's StartObject.
                            // The loop ends on EndArray or at end of stream, and the check after
                            // it tells these two cases apart.
                            while (reader.Read () && reader.TokenType != JsonToken.EndArray) {
                                ReadGameObject (reader);
                            }

                            EnsureTokenType (reader, JsonToken.EndArray);
                        }
                    }
            }
        }

        /// <summary>
        /// Clears the static route, so native callbacks that arrive after destruction reach no
        /// instance.
        /// </summary>
        protected override void OnDestroy () {
            mainInstance = null;
            base.OnDestroy ();
        }

        /// <summary>
        /// For the local player, steps run in a fixed order: build the native object, initialize
        /// it, hook CRM and popups, subscribe to focus changes, then push server time. Init_private
        /// needs the handle, and waiting for the library needs OnUpdate. Remote players only
        /// resolve the CRM data provider. A server then loads the game-object list and takes an
        /// inventory snapshot with isInit set. Cancellation at any step ends initialization
        /// silently.
        /// </summary>
        protected override async Task InitAsync (CancellationToken ct) {
            try {
                if (BelongsToLocalPlayer) {
                    // Set before ConstructNative, so callbacks fired during construction or
                    // initialization already find this instance.
                    mainInstance = this;
                    ConstructNative (PurchaseResultDelegate, RestoreFailedDelegate, StoreRefreshedDelegate,
                        PreTransactionResultDelegate);

                    await InitNative (ct);
                    ct.ThrowIfCancellationRequested ();

                    await InitCrm (ct);
                    ct.ThrowIfCancellationRequested ();

                    await InitPopups (ct);
                    ct.ThrowIfCancellationRequested ();

                    GameApplication.Instance.AppFocusGained += Instance_AppFocusGained;
                    await RefreshTimer (ct);
                    ct.ThrowIfCancellationRequested ();
                } else {
                    // Remote players never touch the native library. They only need the CRM data
                    // provider, whose inventory CheckInventory diffs against.
                    provider = await this.World.GetProfileManager ().GetUserComponentAsync<ICrmStandardDataProvider> (FedId, ct);
                    ct.ThrowIfCancellationRequested ();
                }

                await base.InitAsync (ct);
                ct.ThrowIfCancellationRequested ();

                // ReadGameObjects runs first so that the non-consumable rule in CheckInventory
                // already applies to the initial snapshot.
                if (World.IsServer ()) {
                    ReadGameObjects ();
                    await CheckInventory (null, true, ct);
                }
            } catch (OperationCanceledException) {
            }
        }

        /// <summary>
        /// Finds the ecommerce and CRM IAP service URLs through the session's federation, or the
        /// platform's when there is no session. It then waits for the native library before passing
        /// both URLs and the datacenter name to Init_private.
        /// </summary>
        private async Task InitNative (CancellationToken ct) {
            var federation = (Session?.Federation) ?? this.World.GetOnlinePlatform ().Federation;
            var ecommUrl = await federation.LocateService (OnlineService.Ecommerce, ct: ct);
            ct.ThrowIfCancellationRequested ();
            var crmIapUrl = await federation.LocateService (OnlineService.CrmIap, ct: ct);
            ct.ThrowIfCancellationRequested ();

            var datacenter = federation.DatacenterName;

            // Init_private is called only after OnUpdate has seen the library report itself
            // initialized.
            await WaitLibInitialization (ct);

            Init_private (datacenter, ecommUrl, crmIapUrl);
        }

        /// <summary>
        /// Applies any CRM config already present without awaiting it, and subscribes to later
        /// refresh attempts so the store is rebuilt each time CRM data arrives.
        /// </summary>
        private async Task InitCrm (CancellationToken ct) {
            try {
                if (this.World.GetCRM () != null) {
                    var crmComp = await this.World.GetCRM ().GetUserComponentAsync<CRMComponent> (ct);
                    ct.ThrowIfCancellationRequested ();
                    if (crmComp != null) {
                        if (crmComp.CrmConfig != null)
                            OnCrmDataSet (crmComp.CrmConfig, CancellationToken).FireAndForgetTask ();
                        crmComp.CrmRefreshAttempted += Crm_CrmRefreshAttempted;
                    }
                }
            } catch (OperationCanceledException) {}
        }

        /// <summary>
        /// Lets CRM popups trigger purchases through Popups_PopupRedirection.
        /// </summary>
        private async Task InitPopups (CancellationToken ct) {
            try {
                var popups = await this.World.GetCRM ().GetUserComponentAsync<PopUpsComponent> (ct);
                ct.ThrowIfCancellationRequested ();
                if (popups != null) {
                    popups.PopupRedirection += Popups_PopupRedirection;
                }
            } catch (OperationCanceledException) {}
        }

        /// <summary>
        /// A redirection of the form iap:&lt;id&gt; buys the text between the first and second
        /// colon; iap:gems_pack_01 buys gems_pack_01. Other redirections are ignored. The purchase
        /// task is not awaited here.
        /// </summary>
        private void Popups_PopupRedirection (object sender, string e) {
            if (e.StartsWith ("iap:")) {
                BuyItem (e.Split (':') [1], CancellationToken).FireAndForgetTask ();
            }
        }

        /// <summary>
        /// CRM and popup handlers are removed only after initialization, matching where InitCrm and
        /// InitPopups added them. The focus handler is removed unconditionally; removing a handler
        /// that was never added has no effect on a C# event.
        /// </summary>
        public override void OnStop () {
            base.OnStop ();
            if (IsInitialized) {
                var crmComp = this.World.GetCRM ()?.GetUserComponent<CRMComponent> (FedId);
                if (crmComp != null) {
                    crmComp.CrmRefreshAttempted -= Crm_CrmRefreshAttempted;
                }

                var popups = this.World.GetCRM ()?.GetUserComponent<PopUpsComponent> (FedId);
                if (popups != null) {
                    popups.PopupRedirection -= Popups_PopupRedirection;
                }
            }
            GameApplication.Instance.AppFocusGained -= Instance_AppFocusGained;
        }

        /// <summary>
        /// Gets a config-scoped access token, takes the iap section of the CRM JSON config and
        /// passes it, compacted, to RefreshStore. A config without iap leaves the store as it was.
        /// Cancellation and failed online requests are swallowed.
        /// </summary>
        private async Task OnCrmDataSet (Ixtarex.OnlinePlatform.StandardCrm.Data data, CancellationToken ct) {
            try {
                var accessToken = await Session.GetAccessToken (new[] { "config" }, true,
                    cancelToken: ct);
                ct.ThrowIfCancellationRequested ();
                var iapJson = Json.LoadObject (data.JsonConfigStr) ["iap"];
                if (iapJson != null) {
                    RefreshStore (accessToken, iapJson.ToCompactString ());
                }
            } catch (OperationCanceledException) {} catch (OnlineRequestFailedException) {}
        }

        private void Crm_CrmRefreshAttempted (object sender, Ixtarex.OnlinePlatform.StandardCrm.Data e) {
            OnCrmDataSet (e, CancellationToken).FireAndForgetTask ();
        }

        /// <summary>
        /// Refreshes server time whenever the app regains focus, bound to the level's token.
        /// </summary>
        private void Instance_AppFocusGained () {
            RefreshTimer (World.LevelCancellationToken).FireAndForgetTask ();
        }

        /// <summary>
        /// Fetches server time and pushes it to the native library as an ISO 8601 string.
        /// TaskCanceledException is swallowed.
        /// </summary>
        private async Task RefreshTimer (CancellationToken ct) {
            try {
                var time = await this.World.GetServerTime (ct);
                ct.ThrowIfCancellationRequested ();
                SetServerTime_private (time.ToISO8601 ());
            } catch (TaskCanceledException) {}
        }

        /// <summary>
        /// Starts a native pre-transaction for itemId and waits for the reply carrying the same
        /// request id. Code 0 completes normally. Any other code throws PurchaseFailedException
        /// with Unknown, or with LimitReached when the ecommerce error is -44; in that case
        /// LimitExpiration is updated and PurchaseLimitReached is raised first. A false start from
        /// native throws this class's own Exception.
        /// </summary>
        public virtual async Task PreTransaction (string itemId, CancellationToken ct) {
            var requestId = ++reqId;
            if (PreTransaction_private (requestId, itemId)) {
                var result = new TaskCompletionSource<PurchaseResult> ();

                // Compares request ids because every pending PreTransaction call receives every
                // reply through the shared event.
                EventHandler<RequestCompletedArgs> func = (sender, args) => {
                    if (args.RequestId == requestId) {
                        if (args.IapErrorCode == 0) {
                            result.TrySetResult (PurchaseResult.Ok);
                        } else {
                            PurchaseResult reason = PurchaseResult.Unknown;
                            if (args.EcommErrorCode == -44) {
                                // A -44 reply must carry a non-default ecomm_transaction_time.
                                // FromJson stores a missing one as null, and reading .Value on
                                // null throws InvalidOperationException.
                                LimitExpiration = args.TransactionTime.Value;
                                reason = PurchaseResult.LimitReached;
                                PurchaseLimitReached?.Invoke (this, new PurchaseLimitReachedArgs (LimitExpiration));
                            }
                            result.TrySetException (
                                new PurchaseFailedException (
                                    $"Pre transaction failed with error {reason}", reason));
                        }
                    }
                };

                preTransactionCompleted += func;
                try {
                    // The finally removes the handler whether a reply, an exception or
                    // cancellation ends the wait.
                    await result.Task.WithCancellation (true, ct);
                } finally {
                    preTransactionCompleted -= func;
                }
            } else {
                throw new Exception ("Failed to start pre_transaction request");
            }
        }

        /// <summary>
        /// Starts a purchase, or joins one already pending for the same item; a different item
        /// while one is pending fails with PendingPurchase. The wait ends when ProcessResult
        /// completes buyItemTcs from the native callback, or when ct or ctsrc cancels.
        /// PurchaseFailedException and PurchaseCanceledException raise PurchaseFailed, plus
        /// PurchaseLimitReached for LimitReached, and are then rethrown.
        /// </summary>
        public virtual async Task BuyItem (string item, CancellationToken ct) {
            try {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource (ct, ctsrc.Token)) {
                    if (buyItemTcs != null) {
                        if (item != pendingItem) {
                            throw new PurchaseFailedException ("There is already a pending purchase",
                                PurchaseResult.PendingPurchase);
                        }
                    }

                    try {
                        // Only the first caller creates the shared completion source and sends the
                        // native request. A caller joining the same item goes straight to waiting.
                        if (buyItemTcs == null) {
                            buyItemTcs = new TaskCompletionSource<bool> ();
                            pendingItem = item;
                            await BuyItem_ (item, cts.Token);
                        }

                        // Cancelling the linked token cancels the shared task itself, so every
                        // caller waiting on it stops, not only this one.
                        using (cts.Token.Register (() => buyItemTcs.TrySetCanceled ())) {
                            await buyItemTcs.Task;
                            if (cts.Token.IsCancellationRequested) {
                                throw new PurchaseFailedException (
                                    "Task cancelled while waiting for transaction result", PurchaseResult.Canceled);
                            }
                        }
                    } finally {
                        // Cleared on every exit, whether success, failure or cancellation, so the
                        // next BuyItem sends a fresh request.
                        buyItemTcs = null;
                        pendingItem = null;
                    }
                }
            }
            catch (PurchaseFailedException e)
            {
                RaisePurchaseFailed(e.Result);
                // For LimitReached, ProcessResult has already read the limit into LimitExpiration.
                if (e.Result == PurchaseResult.LimitReached)
                {
                    PurchaseLimitReached?.Invoke(this, new PurchaseLimitReachedArgs(LimitExpiration));
                }
                throw;
            }
            catch (PurchaseCanceledException)
            {
                RaisePurchaseFailed(PurchaseResult.Canceled);
                throw;
            }
        }

        /// <summary>
        /// Base type for this component's exceptions. Inside this class the bare name Exception
        /// resolves to this nested type, not System.Exception, and that applies to every throw and
        /// catch written with that name here.
        /// </summary>
        public class Exception : System.Exception
        {
            public Exception (string msg, System.Exception inner = null) : base (msg, inner) { }
        }

        /// <summary>
        /// Carries the PurchaseResult that BuyItem passes on to PurchaseFailed.
        /// </summary>
        public class PurchaseFailedException : Exception
        {
            public PurchaseResult Result { get; }

            public PurchaseFailedException (string msg, PurchaseResult result, System.Exception inner = null) : base (msg, inner) {
                Result = result;
            }
        }

        /// <summary>
        /// ProcessResult puts this into buyItemTcs when the user cancels, and BuyItem reports it as
        /// PurchaseResult.Canceled.
        /// </summary>
        public class PurchaseCanceledException : Exception
        {
            public PurchaseCanceledException (string msg, System.Exception inner = null) : base (msg, inner) { }
        }

        /// <summary>
        /// Maps a restore error to the matching exception subtype. AlreadyRestored and all other
        /// values fall through to a plain RestoreFailedException carrying the error.
        /// </summary>
        private static RestoreFailedException MakeException (RestoreResult error) {
            switch (error) {
                case RestoreResult.Canceled:
                    return new RestoreCanceledByUserException ("The restore action was canceled by the user");
                case RestoreResult.NothingToRestore:
                    return new NothingToRestoreException ("No item to restore for this iTunes account");
            }

            return new RestoreFailedException ($"An unknown error of type {error} occurred", error);
        }

        /// <summary>
        /// Base type for restore failures. Error lets callers branch on the reason without matching
        /// subtypes.
        /// </summary>
        public class RestoreFailedException : Exception
        {
            public RestoreResult Error { get; set; }

            public RestoreFailedException (string msg, RestoreResult error) : base (msg, null) {
                Error = error;
            }
        }

        public class AlreadyRestoredException : RestoreFailedException
        {
            public AlreadyRestoredException (string msg) : base (msg, RestoreResult.AlreadyRestored) { }
        }

        public class NothingToRestoreException : RestoreFailedException
        {
            public NothingToRestoreException (string msg) : base (msg, RestoreResult.NothingToRestore) { }
        }

        public class RestoreCanceledByUserException : RestoreFailedException
        {
            public RestoreCanceledByUserException (string msg) : base (msg, RestoreResult.Canceled) { }
        }

        private SharedTask restoreTransactionTask = new SharedTask (false);

        /// <summary>
        /// Runs every restore through restoreTransactionTask, which calls RestoreTransactionsImpl
        /// with this call's token.
        /// </summary>
        public Task RestoreTransactions (CancellationToken ct) {
            return restoreTransactionTask.RunTask (
                () => RestoreTransactionsImpl (ct));
        }

        /// <summary>
        /// Waits for the native restore outcome. A RestoreFailed event fails the task through
        /// MakeException. A PurchaseCompleted with IsRestore completes it with the diff, or fails
        /// it with AlreadyRestoredException when the diff is empty. Non-restore completions are
        /// ignored. Both handlers are attached before the native call and removed in finally.
        /// </summary>
        protected virtual async Task<IReadOnlyDictionary<string, int>> RestoreTransactionsImpl (CancellationToken ct) {
            var tcs = new TaskCompletionSource<IReadOnlyDictionary<string, int>> ();

            EventHandler<RestoreFailedArgs> restoreFailed = (sender, args) => {
                tcs.SetException (MakeException (args.Error));
            };

            EventHandler<PurchaseCompletedArgs> purchaseCompleted = (sender, args) => {
                if (args.IsRestore) {
                    if (args.Diff.Count == 0) {
                        tcs.SetException (new AlreadyRestoredException ("Items were already restored"));
                        return;
                    }

                    tcs.SetResult (args.Diff);
                }
            };

            RestoreFailed += restoreFailed;
            PurchaseCompleted += purchaseCompleted;
            try {
                RestoreTransactions_private ();
                return await tcs.Task.WithCancellation (true, ct);
            } finally {
                RestoreFailed -= restoreFailed;
                PurchaseCompleted -= purchaseCompleted;
            }
        }

        /// <summary>
        /// Remote method. When ShouldInvoke reports the call must be forwarded, it is sent on;
        /// otherwise the inventory check runs here on the component token.
        /// </summary>
        [Remote (RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server, true)]
        protected void CheckInventoryRemote (string additionalData = "") {
            if (this.RemoteCall ().ShouldInvoke) {
                this.RemoteCall ().Invoke (additionalData);
            } else {
                CheckInventory (additionalData, false, CancellationToken).FireAndForgetTask ();
            }
        }

        /// <summary>
        /// Reloads the inventory profile section, skipping the reload at init when it is already
        /// loaded, and diffs it against the player's inventory, writing new counts back. A known
        /// consumable reports the change (old 5, new 8 gives 3). A known non-consumable reports 1
        /// only on its first move from 0. An unknown key reports its full value. When
        /// additionalData is given, it names the pack and flags redeem or restore.
        /// </summary>
        private async Task CheckInventory (string additionalData, bool isInit, CancellationToken ct) {
            try {
                var storageService = Session.GetService<StorageService> ();
                var systemInventory = storageService.GetProfile ().GetProfileSection<InventorySection> ("inventory");
                if (!isInit || !systemInventory.IsLoaded)
                    await systemInventory.Load (ct);
                ct.ThrowIfCancellationRequested ();

                var diff = new Dictionary<string, int> ();
                foreach (var item in systemInventory.JsonProfile) {
                    string key = item.Key;
                    // Stored values must be JSON integers: each is unboxed as long and narrowed to
                    // int, and any other JSON type throws InvalidCastException.
                    int value = (int)(long)((JValue)item.Value).Value;

                    if (inventory.TryGetValue (key, out int oldValue)) {
                        if (nonConsumableItems.Contains (key)) {
                            if (oldValue == 0 && value != 0) {
                                diff[key] = 1;
                            }
                        } else if (oldValue != value) {
                            diff[key] = value - oldValue;
                        }
                    } else {
                        diff[key] = value;
                    }

                    // Written even when unchanged, so every stored count is copied into the
                    // player's inventory. Keys missing from storage keep their old values.
                    inventory[key] = value;
                }

                bool isRedeemTransaction = false;
                bool isRestore = false;
                string fullPackId = null;
                if (!string.IsNullOrEmpty(additionalData)) {
                    var additionDataObject = Json.LoadObject (additionalData);
                    fullPackId = additionDataObject.SafeGetString ("id");
                    isRedeemTransaction = additionDataObject.SafeGetBool ("isRedeemCode");
                    isRestore = additionDataObject.SafeGetBool ("is_restore");
                    // Drops the last underscore-separated part of the id: gems_pack_01 becomes
                    // gems_pack, and an id with no underscore becomes empty. The id field must be
                    // present, because Split is called on it directly.
                    string[] splitIdUri = fullPackId.Split('_');
                    var packId = string.Join ("_", splitIdUri.Take(splitIdUri.Length - 1));

                    if (diff.Count != 0) {
                        // Waits for CRM config, then records the purchase under the derived pack
                        // id with quantity 1.
                        await this.GetComponent<CRMComponent> ().CrmConfigAsync (ct);
                        this.GetComponent<CRMComponent> ().IapPurchase (packId, 1);
                    }
                }

                // A redeem with changes raises GoogleRedeemCode instead of PurchaseCompleted.
                // Otherwise any change, or a restore even with an empty diff, is published through
                // the synced property; the empty-diff restore is how RestoreTransactionsImpl
                // reaches its AlreadyRestored case.
                if (isRedeemTransaction && diff.Count != 0) {
                    RaiseGoogleRedeemCode (additionalData, diff);
                } else if (diff.Count != 0 || isRestore == true ) {
                    PendingPurchaseCompletedArgs =
                        new PurchaseCompletedArgs (diff, fullPackId, isInit, isRestore, additionalData);
                }
            } catch (Exception e) {
                // Exception here is this class's nested type, so only its hierarchy reaches this
                // block. Those implementing IOnlineRequestException are swallowed; all others are
                // rethrown.
                if (!(e is IOnlineRequestException))
                    throw;
            }
        }

        /// <summary>
        /// Offers the call to remote peers through CheckAndInvoke, then raises GoogleRedeemCode
        /// locally whatever that returns.
        /// </summary>
        [Remote (RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
        private void RaiseGoogleRedeemCode (string extraData, IReadOnlyDictionary<string, int> diff) {
            this.RemoteCall ().CheckAndInvoke (extraData, diff);
            GoogleRedeemCode?.Invoke (this, new GoogleRedeemCodeArgs (extraData, diff));
        }

        /// <summary>
        /// Profile section named inventory that holds an empty JSON object until loaded.
        /// </summary>
        public class InventorySection : ProfileSection
        {
            public InventorySection (Profile profile) : base (profile, "inventory") {
                ProfileString = "{}";
            }
        }

        /// <summary>
        /// Payload of PurchaseCompleted. Its fields are marked Serialize so the args can travel as
        /// the synced PendingPurchaseCompletedArgs. The private parameterless constructor leaves
        /// every field at its default.
        /// </summary>
        public class PurchaseCompletedArgs : IDiffEvent
        {
            private static uint currentId;

            [Serialize] private bool isRestore;
            [Serialize] private bool isInit;
            [Serialize] private Dictionary<string, int> diff;
            [Serialize] private string packId;
            [Serialize] private string fullPackId;
            [Serialize] private string additionalData;
            /// <summary>
            /// Each new instance takes the next value of a static counter, so two args with
            /// identical contents still differ in transactionId.
            /// </summary>
            [Serialize] private uint transactionId = ++currentId;

            public bool IsRestore => isRestore;
            public bool IsInit => isInit;

            public IReadOnlyDictionary<string, int> Diff => diff;
            public string PackId => packId;
            public string FullPackId => fullPackId;

            /// <summary>
            /// Copies diff into a new dictionary, so later changes to the caller's map do not reach
            /// subscribers. packId is the full id without its last underscore part, as in
            /// CheckInventory, and stays null when no id was given.
            /// </summary>
            public PurchaseCompletedArgs (IReadOnlyDictionary<string, int> diff, string packId, bool isInit,
                bool isRestore, string additionalData) {
                    this.isRestore = isRestore;
                    this.isInit = isInit;
                    this.diff = diff.ToDictionary (x => x.Key, x => x.Value);
                    fullPackId = packId;
                    this.additionalData = additionalData;
                    if (!String.IsNullOrEmpty(packId))
                    {
                        string[] splitIdUri = fullPackId.Split('_');
                        this.packId = string.Join ("_", splitIdUri.Take (splitIdUri.Length - 1));
                    }
            }

            private PurchaseCompletedArgs () { }
        }

        public class PurchaseLimitReachedArgs
        {
            public DateTime EndDate { get; }

            public PurchaseLimitReachedArgs (DateTime endDate) {
                EndDate = endDate;
            }
        }

        /// <summary>
        /// Payload of GoogleRedeemCode: Result holds the raw additional data string, and Diff holds
        /// a copy of the inventory changes.
        /// </summary>
        public class GoogleRedeemCodeArgs
        {
            public string Result { get; }

            [Serialize] private Dictionary<string, int> diff;

            public IReadOnlyDictionary<string, int> Diff => diff;

            public GoogleRedeemCodeArgs (string result, IReadOnlyDictionary<string, int> diff) {
                Result = result;
                this.diff = diff.ToDictionary (x => x.Key, x => x.Value);
            }

            private GoogleRedeemCodeArgs () { }
        }

        public class PurchaseFailedArgs
        {
            public PurchaseResult Result { get; }

            public PurchaseFailedArgs (PurchaseResult result) {
                Result = result;
            }
        }

        /// <summary>
        /// Handles a native purchase outcome. Cancel fails buyItemTcs with
        /// PurchaseCanceledException. Other failures fail it with PurchaseFailedException, after
        /// reading the limit into LimitExpiration when the result is LimitReached. Ok completes it
        /// and sends the result, with the current store JSON, to ProcessResultRemote. With no
        /// purchase pending, failures are dropped, but Ok still reaches ProcessResultRemote.
        /// </summary>
        private void ProcessResult (PurchaseResult result, string additionalData) {

            if (result == PurchaseResult.Canceled) {
                buyItemTcs?.SetException (new PurchaseCanceledException ("Purchase canceled by the user"));
            } else if (result != PurchaseResult.Ok) {
                if (result == PurchaseResult.LimitReached) {
                    // Reads the limit field of the JSON additional data, 0 when absent, and
                    // converts it with DateTimeUtil.FromEpoch.
                    LimitExpiration = DateTimeUtil.FromEpoch (Json.LoadObject(additionalData).SafeGetInt("limit", 0));
                }
                buyItemTcs?.SetException (new PurchaseFailedException ("Purchase failed", result));
            } else {
                buyItemTcs?.TrySetResult (true);
                ProcessResultRemote (result, additionalData, Data.RawData.ToString (), CancellationToken).FireAndForgetTask ();
            }
        }

        /// <summary>
        /// Processes a successful purchase: on the server, the store data is reloaded
        ///   and the inventory is checked for the purchased items.
        /// </summary>
        [Remote (RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
        private async Task ProcessResultRemote (PurchaseResult result, string additionalData, string storeData, CancellationToken ct) {
            // A client first waits for a live client link, so the forwarded call has a connection
            // to travel over.
            if (!World.IsServer ()) {
                await this.World.GetClient ().GetCurrentClientLinkAsync (ct);
                ct.ThrowIfCancellationRequested ();
            }
            // When CheckAndInvoke does not forward the call, it runs here. Only a server then
            // rebuilds Data from the sender's store JSON and diffs the inventory using the pack
            // data.
            if (!this.RemoteCall ().CheckAndInvoke (result, additionalData, storeData, ct)) {
                if (this.World.IsServer ()) {
                    Data = new StoreData (World, Json.LoadObject (storeData));
                    await CheckInventory (additionalData, false, ct);
                }
            }
        }

        /// <summary>
        /// Static entry point the native library calls. It has no instance, so it reaches the
        /// component through mainInstance. MonoPInvokeCallback marks it as a target for
        /// native-to-managed calls.
        /// </summary>
        [MonoPInvokeCallback (typeof (PurchaseResultFunc))]
        private static void OnPurchaseResult (PurchaseResult result, string additionalData) {
            mainInstance?.ProcessResult (result, additionalData);
        }

        public class RestoreFailedArgs
        {
            public RestoreResult Error { get; }

            public RestoreFailedArgs (RestoreResult error) {
                Error = error;
            }
        }

        /// <summary>
        /// Forwards to peers when ShouldInvoke says so, then raises PurchaseFailed locally in every
        /// case.
        /// </summary>
        [Remote (RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
        private void RaisePurchaseFailed (PurchaseResult result) {
            if (this.RemoteCall ().ShouldInvoke) {
                this.RemoteCall ().Invoke (result);
            }
            PurchaseFailed?.Invoke (this, new PurchaseFailedArgs (result));
        }

        /// <summary>
        /// Same pattern as RaisePurchaseFailed, but it carries the raw native code, so each peer
        /// maps it itself with FromNativeRestoreError.
        /// </summary>
        [Remote (RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Any, true)]
        private void RaiseRestoreFailed (int error) {
            if (this.RemoteCall ().ShouldInvoke) {
                this.RemoteCall ().Invoke (error);
            }
            RestoreFailed?.Invoke (this, new RestoreFailedArgs (FromNativeRestoreError (error)));
        }

        [MonoPInvokeCallback (typeof (RestoreFailedFunc))]
        private static void OnRestoreFailed (int error) {
            mainInstance?.RaiseRestoreFailed (error);
        }

        /// <summary>
        /// Parses the native JSON reply and raises preTransactionCompleted on mainInstance. Each
        /// waiting PreTransaction handler then filters by request id.
        /// </summary>
        [MonoPInvokeCallback (typeof (PreTransactionResultFunc))]
        private static void OnPreTransactionResult (int requestId, string result) {
            mainInstance?.preTransactionCompleted?.Invoke (mainInstance, RequestCompletedArgs.FromJson (requestId, result));
        }

        public class StoreRefreshedArgs
        {
            public StoreData Data { get; }

            internal StoreRefreshedArgs (StoreData data) {
                Data = data;
            }
        }

        /// <summary>
        /// Parsed store catalogue. Items exist only when the JSON has a store array; empty JSON
        /// leaves Items null. Promo is built only when promo_data is present and at least one
        /// visible item has hasPromo set, so HasPromo false can mean either no promo data or no
        /// visible promoted item.
        /// </summary>
        public class StoreData
        {
            public IReadOnlyList<ItemData> Items { get; }
            public PromoData Promo { get; }

            public bool HasPromo => Promo != null;

            public JObject RawData { get; }

            public StoreData (World world, JObject storeData) {
                RawData = storeData;
                if (storeData.HasValues &&
                    storeData.TryGetValue ("store", out var store)) {
                    Items = new List<ItemData> (
                        ((JArray)store).Cast<JObject> ().Select (x => new ItemData (world, x)));
                    if (storeData ["promo_data"] is JToken promo) {
                        if (Items.Any (x => x.HasPromo && !x.Hidden)) {
                            Promo = new PromoData (world, (JObject)promo);
                        }
                    }
                }
            }

            /// <summary>
            /// One store entry. Its bundle must be a JSON array, since it is cast to JArray
            /// directly. Its category string is split on single spaces into Categories.
            /// </summary>
            public class ItemData
            {
                private World world;

                public IReadOnlyList<BundleItemData> BundleItems { get; }
                public PricingData Pricing { get; }
                public IReadOnlyList<string> Categories { get; }
                public bool HasPromo { get; }
                public bool Hidden { get; }
                public string Id { get; }
                public string Type { get; }
                public string Icon { get; }
                public string Image { get; }
                public string Name { get; }
                public string Description { get; }
                public int Cid { get; }
                public int Sku { get; }
                public int OrderId { get; }
                public DateTime? EndTime { get; }

                /// <summary>
                /// Null while the world has no server time or the item has no end date. It is
                /// recomputed on every read.
                /// </summary>
                public TimeSpan? RemainingTime =>
                    world.GetServerTime () == null || EndTime == null ? (TimeSpan?) null :
                    EndTime - world.GetServerTime ();

                /// <summary>
                /// Awaits a fresh server time instead of the synchronous one, and is still null
                /// when the item has no end date.
                /// </summary>
                public async Task<TimeSpan?> GetRemainingTime (CancellationToken ct) =>
                     EndTime.HasValue ? EndTime.Value - await world.GetServerTime(ct) : (TimeSpan?)null ;

                internal ItemData (World world, JObject itemData) {
                    this.world = world;
                    BundleItems = new List<BundleItemData> (
                        ((JArray)itemData ["bundle"]).Cast<JObject> ().Select (x => new BundleItemData (x)));
                    Pricing = new PricingData (itemData);
                    Categories = new List<string> (itemData.SafeGetString ("category").Split (' '));
                    Id = itemData.SafeGetString ("id");
                    Type = itemData.SafeGetString ("type");
                    Cid = itemData.SafeGetInt ("transaction_cid");
                    Sku = itemData.SafeGetInt ("transaction_sku");
                    Icon = itemData.SafeGetString ("icon");
                    Image = itemData.SafeGetString ("img");
                    Name = itemData.SafeGetString ("name");
                    Description = itemData.SafeGetString ("description");
                    HasPromo = itemData.SafeGetBool ("hasPromo");
                    Hidden = itemData.SafeGetBool ("hidden");
                    EndTime = itemData.SafeGetDateTime ("end_date");
                    // A missing and a default end_date both become null, so a set EndTime always
                    // means a real deadline.
                    if (EndTime == null || EndTime == default (DateTime)) {
                        EndTime = null;
                    }

                    // A category containing orderid, in any letter case, supplies the order. For
                    // categories sale orderid_3, the second category gives OrderId 3. A
                    // non-numeric part leaves OrderId at 0, and a matching category with no
                    // underscore throws IndexOutOfRangeException.
                    var orderIdCategory = Categories.FirstOrDefault (x => x.ToLower ().Contains ("orderid"));
                    if (orderIdCategory != null) {
                        int order;
                        if (Int32.TryParse (orderIdCategory.Split ('_') [1], NumberStyles.Integer, CultureInfo.InvariantCulture, out order)) {
                            OrderId = order;
                        }
                    }
                }

                /// <summary>
                /// Quantity of one item in a bundle. OldQuantity holds replaced_quantity only when
                /// it differs from quantity, so both bonus values are null for an unchanged bundle.
                /// For quantity 120 replacing 100, BonusQuantity is 20 and BonusQuantityPercent is
                /// 0.2.
                /// </summary>
                public class BundleItemData
                {
                    public string Item { get; }
                    public int Quantity { get; }
                    private int? oldQuantity;
                    public int? OldQuantity => oldQuantity;

                    public int? BonusQuantity => Quantity - OldQuantity;

                    public float? BonusQuantityPercent => (float) (BonusQuantity ?? 0) / OldQuantity;

                    internal BundleItemData (JObject bundleItemData) {
                        Item = bundleItemData.SafeGetString ("item");
                        Quantity = bundleItemData.SafeGetInt ("quantity");
                        oldQuantity = bundleItemData.SafeGetInt ("replaced_quantity");
                        if (OldQuantity == Quantity) {
                            oldQuantity = null;
                        }
                    }
                }

                /// <summary>
                /// Prices for one item. When the old fields are absent, Old falls back to the
                /// current display price, price and content id, which gives Variation 0. With price
                /// 4.99 and oldPrice 9.99, Variation is about -0.5. Old and Variation stay null
                /// only when the resolved old display price is blank.
                /// </summary>
                public class PricingData
                {
                    public string CurrencyCode { get; }
                    public string CountryCode { get; }
                    public PriceData Current { get; }
                    public PriceData Old { get; }
                    public float? Variation { get; }

                    internal PricingData (JObject itemData) {
                        CurrencyCode = itemData.SafeGetString ("content_currency_code");
                        CountryCode = itemData.SafeGetString ("country_code");
                        Current = new PriceData (itemData.SafeGet ("price", 0f),
                            itemData.SafeGetString ("displayPrice"), itemData.SafeGetString ("content_id"));

                        var oldPriceStr = itemData.SafeGetString ("oldDisplayPrice", Current.DisplayPrice);
                        if (!String.IsNullOrWhiteSpace (oldPriceStr)) {
                            Old = new PriceData (itemData.SafeGet ("oldPrice", Current.Price), oldPriceStr,
                                itemData.SafeGetString ("original_content_id", Current.ContentId));
                            Variation = (Current.Price - Old.Price) / Old.Price;
                        }
                    }

                    public class PriceData
                    {
                        public float Price { get; set; }
                        public string DisplayPrice { get; set; }
                        public string ContentId { get; set; }

                        internal PriceData (float price, string displayPrice, string contentId) {
                            Price = price;
                            DisplayPrice = displayPrice;
                            ContentId = contentId;
                        }
                    }
                }
            }

            /// <summary>
            /// Promotion shown in the store: end time, description, and a localized countdown
            /// message chosen once at construction from the time left at that moment.
            /// </summary>
            public class PromoData
            {
                private readonly World world;
                public DateTime EndTime { get; }
                private readonly string remainingTimeMessage;

                /// <summary>
                /// Null while the world has no server time, otherwise recomputed on every read.
                /// </summary>
                public TimeSpan? RemainingTime =>
                    world.GetServerTime ()==null ? (TimeSpan?) null :
                    EndTime - world.GetServerTime ();

                /// <summary>
                /// Any {0} placeholder in the stored message receives the current RemainingTime.
                /// The wording stays the one chosen at construction.
                /// </summary>
                public string RemainingTimeMessage => String.Format (remainingTimeMessage, RemainingTime);
                public string Description { get; }

                /// <summary>
                /// Awaits a fresh server time, so the result turns negative once the promotion has
                /// ended.
                /// </summary>
                public async Task<TimeSpan> GetRemainingTime (CancellationToken ct)
                {
                    DateTime end = EndTime;
                    return end - await world.GetServerTime(ct);
                }

                /// <summary>
                /// Formats the same stored message with the awaited remaining time.
                /// </summary>
                public async Task<string> GetRemainingTimeMessage (CancellationToken ct)
                {
                    string message = remainingTimeMessage;
                    return String.Format(message, await GetRemainingTime (ct));
                }

                /// <summary>
                /// A world is required, because the countdown and the message depend on its server
                /// time and its localization component.
                /// </summary>
                public PromoData (World world, JObject promoData) {
                    if (world == null) {
                        throw new ArgumentNullException ("A valid world must be provided");
                    }

                    this.world = world;
                    EndTime = promoData.SafeGetDateTime ("end_time");
                    Description = promoData.SafeGetString ("description");
                    remainingTimeMessage = GetRemainingMessage ();
                }

                /// <summary>
                /// Picks a localization key by time left and fills the days, total_hours, hours,
                /// minutes and seconds macros. More than four whole days uses crm.PromoEndingSoon,
                /// two to four crm.PromoDaysLeft, one crm.PromoTimeLeft, and under a day but still
                /// positive crm.PromoLastHour; the last two also get FormatDuration(timeLeft, 2) as
                /// time. Three days five hours gives crm.PromoDaysLeft with days 3 and total_hours
                /// 77. Otherwise the message is empty.
                /// </summary>
                private string GetRemainingMessage () {
                    var serverTime = world.GetServerTime();
                    var configSystem = world.GetGlobalComponent<LocalizationComponent> ();
                    if (serverTime != null && configSystem != null) {
                        var timeLeft = (EndTime - serverTime.Value);
                        var macros = new Dictionary<string, object> ();
                        macros["days"] = timeLeft.Days;
                        macros["total_hours"] = (int) timeLeft.TotalHours;
                        macros["hours"] = timeLeft.Hours % 24;
                        macros["minutes"] = timeLeft.Minutes;
                        macros["seconds"] = timeLeft.Seconds;
                        if (timeLeft.Days > 4) {
                            return configSystem.FormatString (new LocId ("crm.PromoEndingSoon"), macros);
                        } else if (timeLeft.Days >= 2) {
                            return configSystem.FormatString (new LocId ("crm.PromoDaysLeft"), macros);
                        } else if (timeLeft.Days >= 1) {
                            macros["time"] = configSystem.FormatDuration (timeLeft, 2);
                            return configSystem.FormatString (new LocId ("crm.PromoTimeLeft"), macros);
                        } else if (timeLeft.TotalSeconds > 0) {
                            macros["time"] = configSystem.FormatDuration (timeLeft, 2);
                            return configSystem.FormatString(new LocId ("crm.PromoLastHour"), macros);
                        }
                    }
                    return "";
                }
            }
        }

        /// <summary>
        /// These values cross the native boundary through PurchaseResultFunc, so the numbers must
        /// match what the native library sends.
        /// </summary>
        public enum PurchaseResult
        {
            Ok = 0,
            Unavailable = 1,
            Canceled = 2,
            LimitReached = 3,
            PendingPurchase = 4,
            Unknown = 5
        }

        /// <summary>
        /// Carried in RestoreFailedException. Native restore codes are translated into it by
        /// FromNativeRestoreError, not cast.
        /// </summary>
        public enum RestoreResult
        {
            Ok = 0,
            Unknown = 1,
            Canceled = 2,
            NothingToRestore = 3,
            AlreadyRestored = 4
        }

        /// <summary>
        /// OnUpdate raises this on every frame once the native library reports itself initialized.
        /// WaitLibInitialization completes on the first one after it subscribes.
        /// </summary>
        private event System.EventHandler LibInitialized;

        /// <summary>
        /// Polls native initialization each frame. Update_private drives the native object only
        /// while a main instance exists and this component belongs to the local player, because
        /// only that instance constructed a handle.
        /// </summary>
        public override void OnUpdate () {

            base.OnUpdate ();

            if (IsInitialized_private ()) {
                LibInitialized?.Invoke (this, null);
                if (mainInstance != null && BelongsToLocalPlayer) {
                    Update_private ();
                }
            }
        }

        /// <summary>
        /// Fetches a config-scoped access token and starts the native purchase with it. Every
        /// failure along the way becomes PurchaseFailedException: Canceled for cancellation,
        /// Unknown otherwise. The last catch names this class's Exception type, so only that
        /// hierarchy is wrapped there.
        /// </summary>
        private async Task BuyItem_ (string item, CancellationToken ct) {
            try {
                var accessToken = await Session.GetAccessToken (new[] { "config" }, false, cancelToken: ct);
                ct.ThrowIfCancellationRequested ();
                BuyItem_private (item, accessToken);
            } catch (OperationCanceledException e) {
                throw new PurchaseFailedException ("Task canceled while getting access token", PurchaseResult.Canceled, e);
            } catch (OnlineRequestFailedException e) {
                throw new PurchaseFailedException ("Something went wrong while getting access token", PurchaseResult.Unknown, e);
            } catch (Exception ge) {
                throw new PurchaseFailedException ("Something went wrong while getting access token", PurchaseResult.Unknown, ge);
            }
        }

        /// <summary>
        /// Signatures to load into the native library: none by default, and overriding types supply
        /// their own.
        /// </summary>
        protected virtual IEnumerable<Signature> GetSignatures () {
            return Enumerable.Empty<Signature> ();
        }

        /// <summary>
        /// Clears the native signature list, re-adds each signature as a JSON string, then sets the
        /// key. GetSignatureKey must return at least four values, since indexes 0 to 3 are read.
        /// </summary>
        private void UpdateSignatures () {
            ClearSignatures_private ();
            foreach (var sig in GetSignatures ()) {
                var json = new JObject ();
                json ["key"] = sig.key;
                json ["signature"] = sig.signature;
                json ["v0"] = sig.v0.ToString ();
                json ["v1"] = sig.v1.ToString ();
                AddSignature_private (json.ToString ());
            }
            var key = GetSignatureKey ();
            SetKey_private (key [0], key [1], key [2], key [3]);
        }

        /// <summary>
        /// Values passed to SetKey_private. Overrides must return at least four elements.
        /// </summary>
        protected virtual uint [] GetSignatureKey () {
            return new uint [4];
        }

        /// <summary>
        /// Game-object payload that UpdateIAPGameObject sends. Overrides supply its contents.
        /// </summary>
        protected virtual IAPGameObject GetIapGameObject () {
            return new IAPGameObject ("", "", "");
        }

        /// <summary>
        /// Replaces the native game-object entry with the JSON form of what GetIapGameObject
        /// returns.
        /// </summary>
        private void UpdateIAPGameObject () {
            ClearIAPGameObject_private ();
            var iap = GetIapGameObject ();

            var json = new JObject ();
            json ["data"] = iap.data;
            json ["seed1"] = iap.seed1;
            json ["seed2"] = iap.seed2;
            Console.WriteLine ("UpdateIAPGameObject");
            AddIAPGameObject_private (json.ToString ());
        }

        /// <summary>
        /// Completes on the first LibInitialized after subscribing, or cancels with ct. The handler
        /// is removed in finally either way.
        /// </summary>
        private async Task WaitLibInitialization (CancellationToken ct) {
            var tcs = new TaskCompletionSource<bool> ();
            using (ct.Register (() => tcs.TrySetCanceled ())) {
                EventHandler handler = (obj, evt) => {
                    tcs.TrySetResult (true);
                };
                LibInitialized += handler;
                try {
                    await tcs.Task;
                } finally {
                    LibInitialized -= handler;
                }
            }
        }

        /// <summary>
        /// Native code delivers the store JSON as a pointer and a byte length, which is decoded as
        /// UTF-8 before it reaches mainInstance.
        /// </summary>
        [MonoPInvokeCallback(typeof(StoreRefreshedFunc))]
		private static 	void OnStoreRefreshed(IntPtr data, uint size)
		{
			var dataStr = MoreMarshal.ToUtf8(data, size);
			
            mainInstance?.RaiseStoreRefreshed(dataStr);
		}

        /// <summary>
        /// Backing field of the synced PendingPurchaseCompletedArgs.
        /// </summary>
        private PurchaseCompletedArgs pendingPurchaseCompletedArgs;
        /// <summary>
        /// Item of the purchase in flight. BuyItem compares new calls against it to decide whether
        /// they may join.
        /// </summary>
        private string pendingItem;
        /// <summary>
        /// Completion source of the purchase in flight, created and cleared by BuyItem and
        /// completed by ProcessResult from the native callback.
        /// </summary>
        private TaskCompletionSource<bool> buyItemTcs;

        /// <summary>
        /// Overridable step between the native refresh callback and PropagateNewData.
        /// </summary>
        protected virtual void RaiseStoreRefreshed(string data) {
            PropagateNewData(data);
        }

        /// <summary>
        /// Remote method. It forwards when ShouldInvoke says so, then parses the JSON into a new
        /// StoreData and raises StoreRefreshed locally.
        /// </summary>
        [Remote(RemoteAttribute.Permission.Any, RemoteAttribute.Permission.Server, true)]
        protected void PropagateNewData(string data) {

            if (this.RemoteCall().ShouldInvoke) {
                this.RemoteCall().Invoke(data);
            }
            Data = new StoreData(World, Json.LoadObject(data));
            StoreRefreshed?.Invoke(this, new StoreRefreshedArgs(Data));
        }

        /// <summary>
        /// Asks the native object on every read, and throws ObjectDisposedException once the handle
        /// is gone.
        /// </summary>
        public bool LimitationsActive => IapStoreComponent_GetLimitationsActive (((INativeReference) this).Self);

        /// <summary>
        /// Handle accessor used by every per-instance native call. A zero handle, whether before
        /// construction or after CloseHandle, throws ObjectDisposedException.
        /// </summary>
        [TemplateIgnore (true)]
        IntPtr INativeReference.Self {
            get {
                if (self == IntPtr.Zero) {
                    throw new ObjectDisposedException ("Object " + GetType ().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Raised by Dispose2 only on explicit disposal, before the native handle is destroyed.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Stores the native handle. With autoDestroy false, the finalizer is suppressed and
        /// CloseHandle will not destroy the native object.
        /// </summary>
        protected void InitSelf (IntPtr _self, bool autoDestroy = true) {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy) {
                GC.SuppressFinalize (this);
            }
        }

        /// <summary>
        /// Destroys the native object once, then zeroes the handle so later reads of Self throw.
        /// </summary>
        private void CloseHandle () {
            if (self != IntPtr.Zero && autoDestroy) {
                IapStoreComponent_Destruct (self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Disposes, then suppresses the finalizer.
        /// </summary>
        void IDisposable.Dispose () {
            Dispose2 (true);
            GC.SuppressFinalize (this);
        }

        public void Dispose () {
            ((IDisposable) this).Dispose ();
        }

        /// <summary>
        /// Guarded by disposed, so repeat calls do nothing. Disposing fires only on explicit
        /// disposal, while the handle is closed on the first call either way.
        /// </summary>
        protected virtual void Dispose2 (bool disposing) {
            if (!disposed) {
                if (disposing) {
                    Disposing?.Invoke ();
                }
                CloseHandle ();
                disposed = true;
            }
        }

        /// <summary>
        /// Only writes a warning; native cleanup goes through Dispose.
        /// </summary>
        ~IapStoreComponent () {
            Console.WriteLine ("WARNING: Object of type IapStoreComponent was not disposed");
        }

        /// <summary>
        /// Converts the native ANSI string pointer into a managed string.
        /// </summary>
        public static string GetJson () {
            return Marshal.PtrToStringAnsi (IapStoreComponent_GetJson ());
        }

        /// <summary>
        /// Creates the native object with the four static callback delegates and takes ownership of
        /// it with autoDestroy on.
        /// </summary>
        protected virtual void ConstructNative (PurchaseResultFunc onPurchaseResult, RestoreFailedFunc onRestoreFailed,
            StoreRefreshedFunc onStoreRefreshed, PreTransactionResultFunc preTransactionResult) {
            InitSelf (IapStoreComponent_Construct (onPurchaseResult, onRestoreFailed, onStoreRefreshed, preTransactionResult), true);
        }

        /// <summary>
        /// Per-instance wrappers pass the handle through Self, so they throw once disposed. The
        /// static wrappers act on the native library's global state.
        /// </summary>
        protected void Init_private (string datacenter, string ecommUrl, string crmIapUrl) {
            IapStoreComponent_Init_private (((INativeReference) this).Self, datacenter, ecommUrl, crmIapUrl);
        }

        protected void Update_private () {
            IapStoreComponent_Update_private (((INativeReference) this).Self);
        }

        protected bool PreTransaction_private (int requestId, string itemId) {
            return IapStoreComponent_PreTransaction_private (((INativeReference) this).Self, requestId, itemId);
        }

        protected static void RestoreTransactions_private () {
            IapStoreComponent_RestoreTransactions_private ();
        }

        protected static void BuyItem_private (string itemId, string accessToken) {
            IapStoreComponent_BuyItem_private (itemId, accessToken);
        }

        protected void RefreshStore_private (IntPtr iapConfig, string accessToken) {
            IapStoreComponent_RefreshStore_private (((INativeReference) this).Self, iapConfig, accessToken);
        }

        protected static void SetServerTime_private (string serverTime) {
            IapStoreComponent_SetServerTime_private (serverTime);
        }

        protected static bool HasPendingTransactions_private () {
            return IapStoreComponent_HasPendingTransactions_private ();
        }

        protected static void ClearSignatures_private () {
            IapStoreComponent_ClearSignatures_private ();
        }

        protected static void AddSignature_private (string json) {
            IapStoreComponent_AddSignature_private (json);
        }

        protected static void SetKey_private (uint k0, uint k1, uint k2, uint k3) {
            IapStoreComponent_SetKey_private (k0, k1, k2, k3);
        }

        protected static void ClearIAPGameObject_private () {
            IapStoreComponent_ClearIAPGameObject_private ();
        }

        protected static void AddIAPGameObject_private (string json) {
            IapStoreComponent_AddIAPGameObject_private (json);
        }

        protected static bool IsInitialized_private () {
            return IapStoreComponent_IsInitialized_private ();
        }

        /// <summary>
        /// Entry points of the nativeengine library, all using the Cdecl convention. Bool results
        /// are marshaled as a single byte through U1.
        /// </summary>
        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_Destruct (IntPtr self);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_GetJson", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IapStoreComponent_GetJson ();

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr IapStoreComponent_Construct (PurchaseResultFunc onPurchaseResult, RestoreFailedFunc onRestoreFailed,
            StoreRefreshedFunc onStoreRefreshed, PreTransactionResultFunc preTransactionResult);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_Init_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_Init_private (IntPtr self, string datacenter, string ecommUrl, string crmIapUrl);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_Update_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_Update_private (IntPtr self);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_PreTransaction_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs (UnmanagedType.U1)]
        private static extern bool IapStoreComponent_PreTransaction_private (IntPtr self, int requestId, string itemId);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_RestoreTransactions_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_RestoreTransactions_private ();

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_BuyItem_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_BuyItem_private (string itemId, string accessToken);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_RefreshStore_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_RefreshStore_private (IntPtr self, IntPtr iapConfig, string accessToken);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_SetServerTime_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_SetServerTime_private (string serverTime);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_HasPendingTransactions_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs (UnmanagedType.U1)]
        private static extern bool IapStoreComponent_HasPendingTransactions_private ();

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_GetLimitationsActive", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs (UnmanagedType.U1)]
        private static extern bool IapStoreComponent_GetLimitationsActive (IntPtr self);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_ClearSignatures_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_ClearSignatures_private ();

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_AddSignature_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_AddSignature_private (string json);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_SetKey_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_SetKey_private (uint k0, uint k1, uint k2, uint k3);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_ClearIAPGameObject_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_ClearIAPGameObject_private ();

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_AddIAPGameObject_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IapStoreComponent_AddIAPGameObject_private (string json);

        [DllImport ("nativeengine", EntryPoint = "IapStoreComponent_IsInitialized_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs (UnmanagedType.U1)]
        private static extern bool IapStoreComponent_IsInitialized_private ();

        /// <summary>
        /// Shapes of the callbacks the native library calls. Any delegate handed to native code
        /// must stay reachable for as long as native code can call it.
        /// </summary>
        public delegate void AppReceiptCheckFunc ();

        public delegate void PreTransactionResultFunc (int reqId, string result);

        public delegate void PurchaseResultFunc (PurchaseResult result, string additionalData);

        public delegate void RestoreFailedFunc (int error);

        public delegate void StoreRefreshedFunc (IntPtr storeData, uint size);

        /// <summary>
        /// Static readonly fields keep these delegates referenced for the program's lifetime, so
        /// the garbage collector cannot reclaim them while the native library holds their function
        /// pointers.
        /// </summary>
        private static readonly PurchaseResultFunc PurchaseResultDelegate = OnPurchaseResult;

        private static readonly RestoreFailedFunc RestoreFailedDelegate = OnRestoreFailed;

        private static readonly PreTransactionResultFunc PreTransactionResultDelegate = OnPreTransactionResult;

        private static readonly StoreRefreshedFunc StoreRefreshedDelegate = OnStoreRefreshed;
    }
}

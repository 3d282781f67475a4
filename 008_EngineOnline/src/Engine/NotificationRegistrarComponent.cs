/*
 * Handles push-notification device registration and unregistration for messaging transports,
 * driven by JObject event payloads. Registering checks that the event names this component's user,
 * records the transport in the standard profile and saves it, then, if the world has a messaging
 * manager, asks that user's session transport to register the endpoint. Unregistering finds a
 * messaging session, optionally for a client-supplied fedId, and asks its transport to unregister.
 * Both share GetMessagingSession, which limits each lookup to DefaultTimeout.
 */
using System;
using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;

using EngineOnline.OnlinePlatform;

using atlas;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ixtarex.Engine;
using Ixtarex.Util;


namespace EngineOnline.Engine 
{
    [Obsolete]
    [Component("Device/Notification", false)]
    public class NotificationRegistrarComponent : MessagingBaseComponent
    {
        /// <summary>
        /// Upper bound for each messaging-session lookup; it is set only inside this class and is
        /// 120 seconds by default.
        /// </summary>
        public TimeSpan DefaultTimeout { get; private set; } = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Cancellation during base initialization is caught here, so it does not reach the caller.
        /// </summary>
        protected override async Task InitAsync(CancellationToken ct)
        {
            try
            {
                await base.InitAsync(ct);
            }
            catch (OperationCanceledException ex)
            {
            }
        }

        private async Task UnregisterPNTransport(JObject e, CancellationToken ct)
        {
            try
            {
                string fedIdStr = e.SafeGetString("fedId");
                // The "transport" string must name a MessagingTransportType member; otherwise
                // Enum.Parse throws, and this method catches only cancellation.
                MessagingTransportType transportType = (MessagingTransportType)Enum.Parse(typeof(MessagingTransportType), e.SafeGetString("transport"));
                bool forceIdFromClient = e.SafeGetBool("forceIdFromClient");
                // With forceIdFromClient set, the lookup uses a fed_id credential built from the
                // event's fedId; otherwise it uses this component's own FedId.
                MessagingSessionComponent messagingSession = await GetMessagingSession(forceIdFromClient ? new Credential(CredentialType.fed_id, fedIdStr) : FedId, ct);
                // Null comes back when the world has no messaging manager or when the manager
                // returns no session for that user.
                if (messagingSession == null)
                {
                    return;
                }

                try
                {
                    var isSucceeded = await messagingSession.GetTransport(transportType).UnregisterDevice(ct);
                    if (!isSucceeded)
                    {
                        return;
                    }
                }
                catch (OnlineRequestFailedException ex)
                {
                    string debugInfo = "";
                    try
                    {
                        debugInfo = await ex.Response?.Content?.ToDebugString();
                    }
                    catch { }
                }
            }
            catch (OperationCanceledException ex)
            {
            }
        }

        private async Task RegisterPNTransport(JObject e, CancellationToken ct)
        {
            try
            {
                // Only the user named in the event is handled
                string targetFedIdStr = e.SafeGetString("fedId");
                // FedId's string form is compared with the raw event string, so both must be
                // formatted alike.
                if(FedId.ToString() != targetFedIdStr)
                {
                    return; // not action needed for this target user
                }

                // get transport type
                MessagingTransportType transportType = (MessagingTransportType)Enum.Parse(typeof(MessagingTransportType), e.SafeGetString("transport"));

                // get endpoint
                string endpoint = e.SafeGetString("endpoint");

                // Store the transport in the profile
                var localAccount = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                // These checks stop a cancelled flow before the profile is changed, and after the
                // save but before device registration.
                ct.ThrowIfCancellationRequested();
                localAccount.AddTransport(transportType.ToString());
                await localAccount.Save(ct);
                ct.ThrowIfCancellationRequested();

                // The profile is updated even without a messaging manager; only device
                // registration is skipped then.
                if(MessagingManagerExtensions.GetMessaging(World)!=null)
                {
                    MessagingSessionComponent messagingSession = await GetMessagingSession(ct);
                    if (messagingSession != null)
                    {
                        try
                        {
                            bool isSucceeded = await messagingSession.GetTransport(transportType).RegisterDevice(endpoint, ct);
                            string debugOutput = "NotificationRegistrarComponent > RegisterPNTransport >> Sending result : " + (isSucceeded ? "success" : "failed");
                            ct.ThrowIfCancellationRequested();
                        }
                        catch (OnlineRequestFailedException ex)
                        {
                            string debugInfo = "";
                            try
                            {
                                debugInfo = ex.Response?.Content != null ? await ex.Response?.Content?.ToDebugString() : null;
                            }
                            catch {
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
            }
        }

        private async Task<MessagingSessionComponent> GetMessagingSession(CancellationToken ct)
        {
            return await GetMessagingSession(FedId, ct);
        }

        private async Task<MessagingSessionComponent> GetMessagingSession(Credential fedId, CancellationToken ct)
        {
            if (MessagingManagerExtensions.GetMessaging(World) == null)
                return null;

            // The linked source cancels when the caller's token fires or DefaultTimeout elapses,
            // which is 120 seconds with the default.
            using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                cts.CancelAfter(DefaultTimeout);
                var messagingSession = await MessagingManagerExtensions.GetMessaging(World).GetUserComponentAsync<MessagingSessionComponent>(fedId, cts.Token);
                // Throws if the timeout or the caller cancelled by the time the lookup returns,
                // even when a session was found.
                cts.Token.ThrowIfCancellationRequested();
                return messagingSession;
            }
        }
    }
}

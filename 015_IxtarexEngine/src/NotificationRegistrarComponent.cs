/*
 * On a server, listens to a player connection's control messages and registers or unregisters
 * push-notification device transports through the messaging service. The component attaches its
 * handler to the connection found by its FedId. It dispatches matching actions to unawaited tasks
 * bound to the level cancellation token and fetches the user's messaging session under a timeout.
 * A second, obsolete component posts a message over every transport stored in a user's profile.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    [Component("Device/Notification", false)]
    public class NotificationRegistrarComponent : MessagingBaseComponent
    {
        /// <summary>
        /// Upper bound that GetMessagingSession places on waiting for a user's messaging session;
        /// it defaults to 120 seconds.
        /// </summary>
        public TimeSpan DefaultTimeout { get; private set; } = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Subscribes here as well as in OnStart. OnStart removes any earlier subscription before
        /// adding the handler, so OnStop's single removal detaches it.
        /// </summary>
        protected override async Task InitAsync(CancellationToken ct)
        {
            try
            {
                // Only servers have connections. If none matches FedId yet, no handler is attached
                // here, and OnStart looks again.
                if (World.IsServer())
                {
                    var connection = World.GetServer().Connections.ByFedId(FedId);
                    if (connection != null)
                    {
                        connection.ControlMessageReceived += NotificationComponent_ControlMessageReceived;
                    }
                }
                // Cancellation during init is swallowed, including cancellation raised by the base
                // initialization.
                await base.InitAsync(ct);
            }
            catch (OperationCanceledException)
            {
            }
        }

        #region START STOP
        public override void OnStart()
        {
            base.OnStart();

            if (World.IsServer())
            {
                var connection = World.GetServer().Connections.ByFedId(FedId);
                if (connection != null)
                {
                    connection.ControlMessageReceived -= NotificationComponent_ControlMessageReceived;
                    connection.ControlMessageReceived += NotificationComponent_ControlMessageReceived;
                }
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            // Detaching is skipped before initialization. The connection is looked up again by
            // FedId, so nothing is removed if it is no longer listed.
            if (IsInitialized)
            {
                var connection = World.GetServer().Connections.ByFedId(FedId);
                if (connection != null)
                {
                    connection.ControlMessageReceived -= NotificationComponent_ControlMessageReceived;
                }
            }
        }
        #endregion

        private void NotificationComponent_ControlMessageReceived(object sender, Newtonsoft.Json.Linq.JObject e)
        {
            // Compares the action against the enum member names and ignores any other action. The
            // work runs as an unawaited task, so the event handler returns at once.
            if (e.SafeGetString("action") == Connection.RequestName.RegisterPNTransport.ToString())
                RegisterPNTransport(e, World.LevelCancellationToken).FireAndForgetTask();
            else if (e.SafeGetString("action") == Connection.RequestName.UnregisterPNTransport.ToString())
                UnregisterPNTransport(e, World.LevelCancellationToken).FireAndForgetTask();
        }

        private async Task UnregisterPNTransport(Newtonsoft.Json.Linq.JObject e, CancellationToken ct)
        {
            try
            {
                var fedId = e.SafeGetString("fedId");
                // Enum.Parse requires the transport string to name a MessagingTransportType
                // member. Only cancellation is caught in this method, so other exceptions end up
                // in the returned task.
                var transport = (MessagingTransportType)Enum.Parse(typeof(MessagingTransportType), e.SafeGetString("transport"));
                var forceIdFromClient = e.SafeGetBool("forceIdFromClient");

                // With forceIdFromClient set, the message's fedId must equal this component's
                // FedId as text and is then used as a federation credential. Without it, the
                // component's own FedId is used and the message's fedId is not checked.
                if (forceIdFromClient && fedId != FedId.ToString())
                    return;

                var messagingSession = await GetMessagingSession(forceIdFromClient ? new Credential(CredentialType.FederationId, fedId) : FedId, ct);

                try
                {
                    await messagingSession.GetTransport(transport).UnregisterDevice(ct);
                }
                catch (OnlineRequestFailedException ex)
                {
                    // A failed request is swallowed. The response content is read into a debug
                    // string and discarded, and any error from that read is ignored too.
                    try
                    {
                        var debugString = ex.Response?.Content?.ToDebugString();
                        if (debugString != null)
                            await debugString;
                    }
                    catch { }
                }
            }
            catch (OperationCanceledException) { }
        }

        private async Task RegisterPNTransport(Newtonsoft.Json.Linq.JObject e, CancellationToken ct)
        {
            try
            {
                var fedId = e.SafeGetString("fedId");

                // Messages naming another FedId are ignored.
                if (fedId == FedId.ToString())
                {
                    var transport = (MessagingTransportType)Enum.Parse(typeof(MessagingTransportType), e.SafeGetString("transport"));
                    var transportId = e.SafeGetString("endpoint");

                    // The transport name is saved to the user's standard profile before device
                    // registration, so it stays recorded even if the registration below fails or
                    // is cancelled.
                    var profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                    ct.ThrowIfCancellationRequested();
                    profile.AddTransport(transport.ToString());
                    await profile.Save(ct);

                    ct.ThrowIfCancellationRequested();

                    // Without a messaging manager, the profile is still updated but no device is
                    // registered.
                    if (MessagingManagerExtensions.GetMessaging(World) != null)
                    {
                        var messagingSession = await GetMessagingSession(ct);
                        if(messagingSession != null)
                        {
                            try
                            {
                                // The endpoint from the message becomes the device id registered
                                // on that transport.
                                await messagingSession.GetTransport(transport).RegisterDevice(transportId, ct);
                                ct.ThrowIfCancellationRequested();
                            }
                            catch (OnlineRequestFailedException ex)
                            {
                                try
                                {
                                    var debugString = ex.Response?.Content?.ToDebugString();
                                    if (debugString != null)
                                        await debugString;
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        private async Task<MessagingSessionComponent> GetMessagingSession(CancellationToken ct)
        {
            // Overload that uses this component's own FedId.
            return await GetMessagingSession(FedId, ct);
        }

        private async Task<MessagingSessionComponent> GetMessagingSession(Credential fedId, CancellationToken ct)
        {
            // Returns null when no messaging manager exists.
            if (MessagingManagerExtensions.GetMessaging(World) == null)
                return null;
            // The linked source cancels when either the caller's token cancels or DefaultTimeout
            // elapses, for example after 120 seconds with the default.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                cts.CancelAfter(DefaultTimeout);
                var messaging = await MessagingManagerExtensions.GetMessaging(World).GetUserComponentAsync<MessagingSessionComponent>(fedId, cts.Token);
                // A cancellation or timeout that is already signalled when the await completes
                // surfaces as OperationCanceledException instead of returning the result.
                cts.Token.ThrowIfCancellationRequested();
                return messaging;
            }
        }
    }

    [Component("Device/Notification", false)]
    [Obsolete]
    public class NotificationSenderComponent : MessagingBaseComponent
    {
        /// <summary>
        /// Looks up the target credential's profile, then posts the message through each transport
        /// named there, using the messaging session for this component's own FedId.
        /// </summary>
        public async Task SendPushNotification(Credential credential, string message, TimeSpan delay = new TimeSpan(), string type = null, bool replaceMatchingType = false, string action = null, int iconBadgeNumber = 0, CancellationToken ct = default(CancellationToken))
        {
            // An omitted token equals default, so the component's own CancellationToken is used
            // instead.
            if (ct == default(CancellationToken))
                ct = CancellationToken;

            try
            {
                var profile = await Session.GetService<StorageService>().GetProfile(credential).GetStandardProfile(ct);
                ct.ThrowIfCancellationRequested();

                if (MessagingManagerExtensions.GetMessaging(World) != null)
                {
                    var messagingSession = await MessagingManagerExtensions.GetMessaging(World).GetUserComponentAsync<MessagingSessionComponent>(FedId, ct);
                    ct.ThrowIfCancellationRequested();

                    // Names that do not parse as a transport type are skipped, and the remaining
                    // transports are posted to one after another, each awaited.
                    foreach (var t in profile.AvailableTransports)
                    {
                        MessagingTransportType transport;
                        if (Enum.TryParse(t, out transport)) //throw away error messages
                        {
                            await messagingSession.GetTransport(transport).PostMessage(credential, message, false, false, delay, type, replaceMatchingType, false, null, ct);
                            ct.ThrowIfCancellationRequested();
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }
    }
}

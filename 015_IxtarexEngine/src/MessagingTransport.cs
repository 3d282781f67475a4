/*
 * Wraps one platform Messaging channel for a user: retrieving, remembering, deleting and posting
 * messages. On the server and for non-push types, InitMessageReceiver subscribes to the user's
 * AlertsComponent and does a first fetch. Later message alerts naming this transport trigger
 * further fetches. Each fetch waits until synchronization is not paused, then raises
 * MessageReceived with only the messages whose Id is new, recording each Id in toDelete.
 * ConfirmProcessed deletes every recorded Id still flagged true, and UnregisterAutoDelete clears
 * that flag for messages that must survive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
    public static class MessagingTransportTypeEx
    {
        /// <summary>
        /// secured and inbox return false here.
        /// </summary>
        public static bool IsPushNotificationType(this MessagingTransportType type) =>
            type == MessagingTransportType.apns ||
            type == MessagingTransportType.mpns ||
            type == MessagingTransportType.wns ||
            type == MessagingTransportType.gcm;
    }

    public class MessagingTransport
    {
        public MessagingTransportType Transport { get; private set; }

        public OnlinePlatform.Session Session { get; private set; }

        public MessagingSessionComponent Manager { get; private set; }

        private Messaging messaging;

        /// <summary>
        /// Set once the first fetch returns with the token not cancelled; a fetch that failed with
        /// an online request error still counts.
        /// </summary>
        public bool MessageReceiverInitialized;

        public event EventHandler<IEnumerable<Messaging.MessageData>> MessageReceived;

        /// <summary>
        /// Maps each seen message Id to whether ConfirmProcessed should delete it. Entries are
        /// never removed, so an Id seen once is never raised again by this transport.
        /// </summary>
        private Dictionary<string, bool> toDelete = new Dictionary<string, bool>();

        public MessagingTransport(MessagingSessionComponent manager, MessagingTransportType transport, Session session)
        {
            Transport = transport;
            Session = session;
            Manager = manager;

            // The enum value's name selects the platform channel; for example, the secured type
            // asks for the messaging named secured.
            messaging = Session.GetService<MessagingService>().GetMessaging(transport.ToString());
        }

        public event EventHandler OnMessageReceiverInitialized;

        public async Task InitMessageReceiver(CancellationToken ct)
        {
            // Clients and push types skip the receiver entirely: no alert subscription and no
            // fetch.
            if (!Manager.World.IsServer() || Transport.IsPushNotificationType())
                return;

            // Manager.Manager is the MessagingManager, which looks up the user's AlertsComponent
            // by FedId.
            var alertsComponent = await Manager.Manager.GetUserComponentAsync<AlertsComponent>(Manager.FedId, ct);
            if (ct.IsCancellationRequested)
                return;

            if (alertsComponent != null)
                alertsComponent.NewAlert += MessagingTransport_NewAlert;

            // The fetch comes after subscribing, so a message arriving in between still triggers a
            // fetch through its alert.
            await GetMessagesAsync(ct);
            if (ct.IsCancellationRequested)
                return;

            MessageReceiverInitialized = true;
            OnMessageReceiverInitialized?.Invoke(this, System.EventArgs.Empty);
        }

        public void Stop()
        {
            var alertsComponent = Manager.Manager.GetComponent<AlertsComponent>();
            if (alertsComponent != null)
                alertsComponent.NewAlert -= MessagingTransport_NewAlert;
        }

        private void MessagingTransport_NewAlert(object sender, Alert e)
        {
            // Only message alerts whose Transport string equals this transport's name trigger a
            // fetch; an inbox alert, for example, is ignored by the secured transport.
            if (e.Type == AlertType.Message)
                if (((MessageAlert)e).Transport == Transport.ToString())
                    GetMessagesAsync(Manager.CancellationToken).FireAndForgetTask();
        }

        private async Task GetMessagesAsync(CancellationToken ct)
        {
            try
            {
                // Blocks while IsSynchronizationPaused is true, so messages are not pulled during
                // a paused synchronization.
                await Manager.Manager.World.GetSynchronization().AwaitPredicate<bool>(
                    nameof(Synchronization.IsSynchronizationPaused),
                    x => !x, ct);
                ct.ThrowIfCancellationRequested();

                var result = await messaging.RetrieveMessages(ct);
                ct.ThrowIfCancellationRequested();

                var newMessages = new List<Messaging.MessageData>();
                foreach (var message in result.Messages)
                {
                    // With toDelete holding A and a retrieval returning A and B, only B is raised,
                    // and B is recorded with flag true.
                    if (!toDelete.ContainsKey(message.Id))
                    {
                        newMessages.Add(message);
                        toDelete.Add(message.Id, true);
                    }
                }

                // An empty batch raises nothing.
                if (newMessages.Count != 0)
                    RaiseMessageReceived(newMessages);
            }
            catch (OperationCanceledException) { }
            catch (OnlineRequestFailedException) { }
        }

        public void RaiseMessageReceived(List<Messaging.MessageData> newMessages)
        {
            MessageReceived?.Invoke(this, newMessages);
        }

        public virtual async Task ConfirmProcessed(CancellationToken ct)
        {
            // Any() is also true when every entry is flagged false; in that case an empty Id list
            // is passed.
            if (toDelete != null && toDelete.Any())
            {
                try
                {
                    await messaging.DeleteMessages(ct, toDelete.Where(x => x.Value).Select(x => x.Key));
                }
                catch (Exception e)
                {
                    // Online request errors are swallowed; any other exception is rethrown.
                    if (!(e is IOnlineRequestException))
                        throw;
                }
            }
        }

        public void UnregisterAutoDelete(Messaging.MessageData data)
        {
            // Unknown Ids are ignored. A known Id stays recorded, so it is still not raised again,
            // but ConfirmProcessed skips it.
            if (toDelete.ContainsKey(data.Id))
                toDelete[data.Id] = false;
        }

        public Task DeleteMessage(Messaging.MessageData data, CancellationToken ct)
        {
            // Deletes right away, regardless of the toDelete flags.
            return messaging.DeleteMessages(ct, new[] { data.Id });
        }

        public async Task<bool> RegisterDevice(string endpoint, CancellationToken ct)
        {
            return await messaging.RegisterDevice(endpoint, ct);
        }

        public async Task<bool> UnregisterDevice(CancellationToken ct)
        {
            return await messaging.UnregisterDevice(ct);
        }

        public async Task PostMessage(Credential credential, string body,
            bool alertKairos = false, bool isGift = false, TimeSpan delay = default,
            string label = null, bool replaceMatchingLabel = false,
            bool rollover = false, Dictionary<string, string> customArgs = null,
            CancellationToken ct = default)
        {
            // isOnline is true only for the secured transport; every other type posts with it
            // false.
            bool isOnline = Transport == MessagingTransportType.secured;
            await messaging.PostMessage(credential, body, alertKairos, isGift, isOnline, delay, null, label, replaceMatchingLabel, null, rollover, customArgs, ct);
        }

        public async Task<JToken> PostMultipleMessages(List<Credential> credentials, string body,
            bool alertKairos = false, bool isGift = false, string label = null,
            bool replaceMatchingLabel = false, bool rollover = false,
            Dictionary<string, string> customArgs = null, CancellationToken ct = default)
        {
            bool isOnline = Transport == MessagingTransportType.secured;
            return await messaging.PostMultipleMessages(credentials, body, alertKairos, isGift, isOnline, null, label, replaceMatchingLabel, rollover, customArgs, ct);
        }
    }
}

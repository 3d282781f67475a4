/*
 * Wraps one messaging channel of a session: it fetches the channel's messages, raises each new one
 * once, and deletes them later in a batch. InitMessageReceiver, which does nothing for push types,
 * hooks message alerts so a matching alert triggers another fetch, then does a first fetch.
 * toDelete records every id ever raised, marked true for deletion by ConfirmProcessed unless
 * UnregisterAutoDelete sets it false. Posting and device registration pass straight through to the
 * underlying Messaging object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Ixtarex.Atlas;
using Ixtarex.Util;

using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.Messaging;


namespace EngineOnline.Engine
{
    public class MessagingTransport
    {
        public event EventHandler<IEnumerable<MessageData>> MessageReceived;

        public MessagingTransportType Transport { get; private set; }
        public Session Session { get; private set; }
        private Messaging messaging;
        public MessagingSessionComponent Manager
        {
            get; private set;
        }

        /// <summary>
        /// Maps a message id to whether ConfirmProcessed deletes it; entries are never removed, so
        /// an id stays known and is not raised twice.
        /// </summary>
        private Dictionary<string, bool> toDelete = new Dictionary<string, bool>();
        /// <summary>
        /// Set only after the first fetch completes without cancellation; stays false for push
        /// types.
        /// </summary>
        public bool MessageReceiverInitialized = false;

        public event EventHandler OnMessageReceiverInitialized;

        public MessagingTransport(MessagingSessionComponent manager, MessagingTransportType transport, Session session)
        {
            Transport = transport;
            Session = session;
            Manager = manager;
            // The channel is looked up by the transport enum's name.
            messaging = Session.GetService<MessagingService>().GetMessaging(transport.ToString());
        }

        public async Task InitMessageReceiver(CancellationToken ct)
        {
            if (Transport.IsPushNotificationType())
            {
                return;
            }

            // Alerts come from the messaging manager that the session component belongs to, for
            // that component's FedId.
            AlertsComponent alert = await Manager.Manager.GetUserComponentAsync<AlertsComponent>(Manager.FedId, ct);
            if (ct.IsCancellationRequested) return;
            if (alert != null)
            {
                alert.NewAlert += MessagingTransport_NewAlert;
                // Detached only when the session component is destroyed.
                Manager.Destroying += _ => alert.NewAlert -= MessagingTransport_NewAlert;
            }

            await GetMessagesAsync(ct);
            // A cancelled first fetch leaves the receiver marked uninitialized and raises no
            // event.
            if (ct.IsCancellationRequested) return;
            MessageReceiverInitialized = true;
            OnMessageReceiverInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The world stops on every level load and nothing subscribes again when it starts, so the
        /// alert handler stays here; it is released when the manager is destroyed.
        /// </summary>
        public void Stop()
        {
        }

        public void RetrieveMessages()
        {
            GetMessagesAsync(Manager.CancellationToken).FireAndForgetTask();
        }

        private void MessagingTransport_NewAlert(object sender, Alert e)
        {
            // Only message alerts naming this transport trigger a refetch; the cast relies on
            // Message alerts being MessageAlert instances.
            if (e.Type == AlertType.Message && ((MessageAlert)e).Transport == Transport.ToString())
            {
                RetrieveMessages();
            }
        }

        private async Task GetMessagesAsync(CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                MessageList messages = await messaging.RetrieveMessages(ct, false);
                ct.ThrowIfCancellationRequested();

                List<MessageData> newMessages = new List<MessageData>();
                foreach (MessageData message in messages.Messages)
                {
                    // Example: a first fetch returning A and B raises both; a later fetch
                    // returning A, B and C raises only C.
                    if (!toDelete.ContainsKey(message.Id))
                    {
                        newMessages.Add(message);
                        toDelete.Add(message.Id, true);
                    }
                }

                // A batch that is empty or holds only known ids raises nothing.
                if (newMessages.Count != 0)
                {
                    RaiseMessageReceived(newMessages);
                }
            }
            catch (OperationCanceledException) { }
            catch (OnlineRequestFailedException) { }
        }

        public void RaiseMessageReceived(List<MessageData> newMessages)
        {
            var handler = MessageReceived;
            if (handler != null) handler(this, newMessages);
        }

        public virtual async Task ConfirmProcessed(CancellationToken ct)
        {
            // Deletes the ids still marked true; if every entry is false, a request is still sent,
            // with no ids.
            if (toDelete != null && toDelete.Any())
            {
                try
                {
                    await messaging.DeleteMessages(
                        ct,
                        toDelete.Where(x => x.Value == true)
                            .Select(x => x.Key));
                }
                catch (Exception e)
                {
                    // Online request failures are swallowed so a failed delete does not fault
                    // ConfirmProcessed; other exceptions propagate.
                    if (!(e is IOnlineRequestException)) throw;
                }
            }
        }

        public void UnregisterAutoDelete(MessageData data)
        {
            if (toDelete.ContainsKey(data.Id))
            {
                // Kept as false rather than removed, so the message still counts as seen and is
                // not raised again.
                toDelete[data.Id] = false;
            }
        }

        public Task DeleteMessage(MessageData data, CancellationToken ct)
        {
            // Deletes at once without touching toDelete, so ConfirmProcessed may later request the
            // same id again.
            return messaging.DeleteMessages(ct, new[] { data.Id });
        }

        public Task DeleteMessages(IEnumerable<MessageData> messages, CancellationToken ct)
        {
            return messaging.DeleteMessages(ct, messages.Select(m => m.Id));
        }

        public async Task<bool> RegisterDevice(string endpoint, CancellationToken ct)
        {
            return await messaging.RegisterDevice(endpoint, ct);
        }

        public async Task<bool> UnregisterDevice(CancellationToken ct)
        {
            return await messaging.UnregisterDevice(ct);
        }

        public async Task PostMessage(Credential credential, string body, bool alertKairos = false, bool isGift = false, TimeSpan delay = new TimeSpan(), string label = null, bool replaceMatchingLabel = false, bool rollover = false, Dictionary<string, string> customArgs = null, CancellationToken ct = default(CancellationToken))
        {
            // The secured flag follows from this transport's type, not from the caller.
            var secured = Transport == MessagingTransportType.secured;
            await messaging.PostMessage(credential, body, alertKairos, isGift, secured, delay, label: label, replaceMatchingLabel: replaceMatchingLabel, rollover: rollover, customArgs: customArgs, ct: ct);
        }

        public async Task<Newtonsoft.Json.Linq.JToken> PostMultipleMessages(List<Credential> credentials, string body, bool alertKairos = false, bool isGift = false, string label = null, bool replaceMatchingLabel = false, bool rollover = false, Dictionary<string, string> customArgs = null, CancellationToken ct = default(CancellationToken))
        {
            var secured = Transport == MessagingTransportType.secured;
            return await messaging.PostMultipleMessages(credentials, body, alertKairos, isGift, secured, label: label, replaceMatchingLabel: replaceMatchingLabel, rollover: rollover, customArgs: customArgs, ct: ct);
        }
    }
}

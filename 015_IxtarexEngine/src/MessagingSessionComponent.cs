/*
 * Holds one MessagingTransport per transport type for a user session and wires them to incoming
 * traffic. Init builds the six transports when a Session exists and, for the local player, calls
 * the remote-marked InitServerReceivers to start message receivers. On the server, InitAsync
 * subscribes to the user's CRM component, so secured give actions become gift messages posted to
 * the user on the secured transport. OnStop stops every transport and unsubscribes from CRM.
 * ConfirmProcessed runs deletion of retrieved messages across all transports in parallel.
 */
using Ixtarex.Aspects;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Social/Messaging Session Manager", true)]
    public class MessagingSessionComponent : MessagingBaseComponent
    {
        protected Dictionary<MessagingTransportType, MessagingTransport> handlers = new Dictionary<MessagingTransportType, MessagingTransport>();

        public MessagingTransport GetTransport(MessagingTransportType transport)
        {
            // Returns null for a type that was never added, which is every type if Init ran
            // without a Session.
            handlers.TryGetValue(transport, out MessagingTransport value);
            return value;
        }

        protected override void Init()
        {
            base.Init();

            if (Session != null)
            {
                // Dictionary.Add throws on a duplicate key, so a second Init on the same component
                // would throw here.
                handlers.Add(MessagingTransportType.secured, new MessagingTransport(this, MessagingTransportType.secured, Session));
                handlers.Add(MessagingTransportType.inbox, new MessagingTransport(this, MessagingTransportType.inbox, Session));
                handlers.Add(MessagingTransportType.apns, new MessagingTransport(this, MessagingTransportType.apns, Session));
                handlers.Add(MessagingTransportType.mpns, new MessagingTransport(this, MessagingTransportType.mpns, Session));
                handlers.Add(MessagingTransportType.gcm, new MessagingTransport(this, MessagingTransportType.gcm, Session));
                handlers.Add(MessagingTransportType.wns, new MessagingTransport(this, MessagingTransportType.wns, Session));

                if (BelongsToLocalPlayer)
                    InitServerReceivers();
            }
        }

        protected override async Task InitAsync(CancellationToken ct)
        {
            if (this.World.IsServer())
            {
                // StartListenCrm swallows cancellation, so this check is what stops base
                // initialization from running after a cancel.
                await StartListenCrm(ct);
                ct.ThrowIfCancellationRequested();
            }

            await base.InitAsync(ct);
        }

        private async Task StartListenCrm(CancellationToken ct)
        {
            try
            {
                if (this.World.GetCRM() != null)
                {
                    var crm = await this.World.GetCRM().GetUserComponentAsync<CRMComponent>(FedId, ct);
                    ct.ThrowIfCancellationRequested();

                    // With no CRM component found, nothing is subscribed and no gift messages are
                    // posted for this user.
                    if (crm != null)
                        crm.PointcutActionTriggered += Crm_PointcutActionTriggered;
                }
            }
            catch (OperationCanceledException) { }
        }

        private void Crm_PointcutActionTriggered(object sender, CRMComponent.PointcutActionTriggeredArgs e)
        {
            foreach (var triggeredAction in e.Actions)
            {
                // For an action with one item named gold and quantity 5, the body is built as
                // gifts: [{name: gold, value: "5"}] plus message set to the action's description;
                // quantities become strings.
                if (triggeredAction.Action.Type == "give_bundle_secured" ||
                    triggeredAction.Action.Type == "give_object_secured")
                {
                    JArray itemsJson = new JArray();
                    foreach (var item in triggeredAction.Action.Items)
                    {
                        JObject jsonItem = new JObject();
                        jsonItem["name"] = item.Item;
                        jsonItem["value"] = item.Quantity.ToString();

                        itemsJson.Add(jsonItem);
                    }

                    JObject jsonMsg = new JObject();
                    jsonMsg["gifts"] = itemsJson;
                    jsonMsg["message"] = triggeredAction.Action.Description;

                    // Not awaited, so the handler returns at once. Cancellation and online request
                    // failures are swallowed inside PostMessageAsync.
                    PostMessageAsync(Json.ToCompactString(jsonMsg), CancellationToken).FireAndForgetTask();
                }
            }
        }

        private async Task PostMessageAsync(string body, CancellationToken ct)
        {
            try
            {
                // Posts to the user's own FedId with alertKairos and isGift both true; the
                // remaining arguments keep their default values.
                await GetTransport(MessagingTransportType.secured).PostMessage(FedId, body, true, true, default, null, false, false, null, ct);
            }
            catch (OperationCanceledException) { }
            catch (OnlineRequestFailedException) { }
        }

        private void StopListenCrm()
        {
            // The CRM subscription is made only during initialization, so lookup is skipped before
            // it.
            if (this.World.GetCRM() != null && IsInitialized)
            {
                var crm = this.World.GetCRM().GetUserComponent<CRMComponent>(FedId);
                if (crm != null)
                    crm.PointcutActionTriggered -= Crm_PointcutActionTriggered;
            }
        }

        [Remote(Remote.Permission.Client, Remote.Permission.Server, true)]
        protected virtual void InitServerReceivers()
        {
            if (this.RemoteCall())
                return;

            foreach (var pair in handlers)
            {
                // Each receiver starts unawaited. Push transports return at once inside
                // InitMessageReceiver, so only secured and inbox fetch messages.
                pair.Value.InitMessageReceiver(CancellationToken).FireAndForgetTask();
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            foreach (var pair in handlers)
            {
                pair.Value.Stop();
            }
            StopListenCrm();
        }

        protected async Task ConfirmProcessed(CancellationToken ct)
        {
            // Completes when every transport has finished; an exception from any of them surfaces
            // only after all complete.
            await Task.WhenAll(handlers.Values.Select(transport => transport.ConfirmProcessed(ct)));

        }
    }
}

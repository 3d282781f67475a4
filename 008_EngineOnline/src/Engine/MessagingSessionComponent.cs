/*
 * Holds one messaging transport per transport type for a user, and turns CRM pointcut gift actions
 * into secured messages. Init builds the six transports only when a Session exists, and starts
 * their receivers only for the local player. InitAsync subscribes to the user's CRM component
 * before the base async init runs. OnStop stops each transport and unsubscribes. ConfirmProcessed
 * asks every transport to delete its auto-delete messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Collections;
using Ixtarex.Atlas;

using Ixtarex.Templates;

using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;

using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace EngineOnline.Engine
{
    [Component("Online Platform/Social/Messaging Session Manager")]
    public class MessagingSessionComponent : MessagingBaseComponent
    {
        /// <summary>
        /// Keyed by transport type; filled once in Init and left empty when Init finds no Session.
        /// </summary>
        protected Dictionary<MessagingTransportType, MessagingTransport> handlers = new Dictionary<MessagingTransportType, MessagingTransport>();

        public MessagingSessionComponent ()
        {
        }

        /// <summary>
        /// Returns null rather than throwing for a type with no transport, such as any type when
        /// Init ran without a Session.
        /// </summary>
        public MessagingTransport GetTransport(MessagingTransportType transport)
        {
            MessagingTransport handler;
            handlers.TryGetValue(transport, out handler);
            return handler;
        }

        protected override void Init()
        {
            base.Init();

            if (Session != null)
            {
                handlers.Add(MessagingTransportType.secured, new MessagingTransport(this, MessagingTransportType.secured, Session));
                handlers.Add(MessagingTransportType.inbox, new MessagingTransport(this, MessagingTransportType.inbox, Session));
                handlers.Add(MessagingTransportType.apns, new MessagingTransport(this, MessagingTransportType.apns, Session));
                handlers.Add(MessagingTransportType.mpns, new MessagingTransport(this, MessagingTransportType.mpns, Session));
                handlers.Add(MessagingTransportType.fcm, new MessagingTransport(this, MessagingTransportType.fcm, Session));
                handlers.Add(MessagingTransportType.wns, new MessagingTransport(this, MessagingTransportType.wns, Session));

                // Push types return at once from InitMessageReceiver, so only the secured and
                // inbox transports actually fetch messages.
                if (BelongsToLocalPlayer)
                {
                    InitServerReceivers();
                }
            }
        }

        protected override async Task InitAsync(CancellationToken ct)
        {
            // Runs before the base init; a cancellation after it skips the base init.
            await StartListenCrm(ct);
            ct.ThrowIfCancellationRequested();

            await base.InitAsync(ct);
        }

        private async Task StartListenCrm(CancellationToken ct)
        {
            try
            {
                // Adding this code to tell crm to send PointCut actions to us
                if (World.GetCRM() != null)
                {
                    // Waits for this user's CRM component; a cancellation here is swallowed below
                    // and leaves no subscription.
                    var crm = await World.GetCRM().GetUserComponentAsync<CRMComponent>(FedId, ct);
                    ct.ThrowIfCancellationRequested();

                    if (crm != null)
                    {
                        crm.PointcutActionTriggered += Crm_PointcutActionTriggered;
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        private void Crm_PointcutActionTriggered(object sender, CRMComponent.PointcutActionTriggeredArgs e)
        {
            foreach (var triggeredAction in e.Actions)
            {
                // Only these two action types produce a message; other actions in the same batch
                // are skipped.
                if (triggeredAction.Action.Type == "give_bundle_secured" || triggeredAction.Action.Type == "give_object_secured")
                {
                    var gifts = new JArray();
                    foreach (var item in triggeredAction.Action.Items)
                    {
                        var gift = new JObject();
                        gift["name"] = item.Item;
                        // The quantity is sent as a string, e.g. item "coins" with quantity 5
                        // becomes {"name":"coins","value":"5"}.
                        gift["value"] = item.Quantity.ToString();
                        gifts.Add(gift);
                    }

                    JObject messageBody = new JObject();
                    messageBody["gifts"] = gifts;
                    messageBody["message"] = triggeredAction.Action.Description;
                    // Each matching action posts its own message without waiting, so several gift
                    // actions produce several messages.
                    PostMessageAsync(messageBody.ToCompactString(), CancellationToken).FireAndForgetTask();
                }
            }
        }

        private async Task PostMessageAsync(string body, CancellationToken ct)
        {
            try
            {
                // Sent to the user's own FedId with alertKairos and isGift set; cancellation and
                // request failures are dropped silently, so a failed gift post is not retried
                // here.
                await GetTransport(MessagingTransportType.secured).PostMessage(FedId, body, true, true, ct: ct);
            }
            catch (OperationCanceledException) { }
            catch (OnlineRequestFailedException) { }
        }

        private void StopListenCrm()
        {
            // Uses the synchronous lookup, and only once initialized; removing a handler that was
            // never added does nothing.
            if (World.GetCRM() != null && IsInitialized)
            {
                var crm = World.GetCRM().GetUserComponent<CRMComponent>(FedId);
                if (crm != null)
                {
                    crm.PointcutActionTriggered -= Crm_PointcutActionTriggered;
                }
            }
        }

        protected virtual void InitServerReceivers()
        {
            foreach (var handler in handlers)
            {
                // Each receiver runs in the background, so one receiver's failure does not keep
                // the others from starting.
                handler.Value.InitMessageReceiver(CancellationToken).FireAndForgetTask();
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            foreach (var handler in handlers)
            {
                handler.Value.Stop();
            }

            StopListenCrm();
        }

        protected async Task ConfirmProcessed(CancellationToken ct)
        {
            // Runs every transport's deletion concurrently; an exception rethrown by any of them
            // faults the awaited WhenAll.
            var tasks = handlers.Values.Select(transport => transport.ConfirmProcessed(ct));
            await Task.WhenAll(tasks);
        }
    }
}

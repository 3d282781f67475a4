using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtarex.Engine;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.Messaging;
using EngineOnline.Engine;
using Game.Components;

namespace Game
{
    /// <summary>
    /// Wraps the messaging session's default and secure transports and re-raises their received
    /// messages as events.
    /// </summary>
    public class GameMessagingManager : MessagingManager
    {
        public delegate void OnMessageDelegate(IEnumerable<MessageData> newMessages);

        public event OnMessageDelegate OnMessage; //called when a new message had been received
        public event OnMessageDelegate OnSecureMessage; // called when a new secure message has been received
        public event EventHandler OnSessionInitialized; // called when messaging system had been initialized

        /// <summary>
        /// Static, so the session set by the last InitMessaging is shared by every instance.
        /// </summary>
        private static MessagingSessionComponent _messaging;


        /// <summary>
        /// Subscribe before base creation so a session created during base.OnCreate is not missed.
        /// </summary>
        protected override void OnCreate()
        {
            SessionCreated += InitMessaging;
            base.OnCreate();
        }

        /// <summary>
        /// Post a message to someone else
        /// </summary>
        /// <param name="targetCredential">Target account</param>
        /// <param name="message">Message</param>
        /// <param name="transport">Transport protocol</param>
        public Task PostMessage(Credential targetCredential, System.Threading.CancellationToken ct, string message, MessagingTransportType transport = MessagingTransportType.inbox)
        {
            try
            {
                // With no session or transport this returns a completed task and nothing is sent;
                // send exceptions thrown synchronously are swallowed the same way.
                var result = _messaging?.GetTransport(transport)?.PostMessage(
                                              targetCredential,
                                              message,
                                              true,
                                              false,
                                              default(TimeSpan),
                                              null,
                                              false,
                                              false,
                                              null,
                                              ct) ?? Task.CompletedTask;
                return result;
            }
            catch (Exception)
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Delete one message received
        /// </summary>
        /// <param name="message">Message to delete</param>
        public Task DeleteMessage(MessagingTransportType transport, MessageData message, System.Threading.CancellationToken ct)
        {
            // No session or transport gives a completed task, so awaiting callers cannot tell
            // nothing was deleted.
            return _messaging?.GetTransport(transport)?.DeleteMessage(message, ct) ?? Task.CompletedTask;
        }
        /// <summary>
        /// Delete a collection of messages 
        /// </summary>
        /// <param name="messages">Collection to delete</param>
        public Task DeleteMessages(MessagingTransportType transport, IEnumerable<MessageData> messages, System.Threading.CancellationToken ct)
        {
            return _messaging?.GetTransport(transport)?.DeleteMessages(messages, ct) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Delete one message received
        /// </summary>
        /// <param name="message">Message to delete</param>
        public Task DeleteMessage(MessageData message, System.Threading.CancellationToken ct) => DeleteMessage(MessagingTransportType.inbox, message, ct);
        /// <summary>
        /// Delete one secure message received
        /// </summary>
        /// <param name="message">Message to delete</param>
        public Task DeleteSecureMessage(MessageData message, System.Threading.CancellationToken ct) => DeleteMessage(MessagingTransportType.secured, message, ct);

        /// <summary>
        /// Delete a collection of messages 
        /// </summary>
        /// <param name="messages">Collection to delete</param>
        public Task DeleteMessages(IEnumerable<MessageData> messages, System.Threading.CancellationToken ct) => DeleteMessages(MessagingTransportType.inbox, messages, ct);

        /// <summary>
        /// Delete a collection of secure messages 
        /// </summary>
        /// <param name="messages">Collection to delete</param>
        public Task DeleteSecureMessages(IEnumerable<MessageData> messages, System.Threading.CancellationToken ct) => DeleteMessages(MessagingTransportType.secured, messages, ct);

        /// <summary>
        /// Call this one to force message retrieval on demand
        /// </summary>
        public void RetrieveMessages()
        {
            // Only the session is null-checked here; the transport is assumed present.
            _messaging?.GetTransport(MessagingTransportType.inbox).RetrieveMessages();
        }
        /// <summary>
        /// Call this one to force secure message retrieval on demand
        /// </summary>
        public void RetrieveSecureMessages()
        {
            _messaging?.GetTransport(MessagingTransportType.secured).RetrieveMessages();
        }

        /// <summary>
        /// Removing before adding keeps one handler per transport when a session is created again.
        /// </summary>
        private void InitMessaging(object sender, MessagingSessionComponent e)
        {
            _messaging = e;
            _messaging.GetTransport(MessagingTransportType.inbox).MessageReceived -= DispatchMessage;
            _messaging.GetTransport(MessagingTransportType.inbox).MessageReceived += DispatchMessage;

            _messaging.GetTransport(MessagingTransportType.secured).MessageReceived -= DispatchSecureMessage;
            _messaging.GetTransport(MessagingTransportType.secured).MessageReceived += DispatchSecureMessage;

            // Raised after both transports are hooked, so listeners can retrieve messages right
            // away.
            OnSessionInitialized?.Invoke(this, EventArgs.Empty);
        }


        private void DispatchMessage(object sender, IEnumerable<MessageData> e)
        {
            OnMessage?.Invoke(e);
        }

        private void DispatchSecureMessage(object sender, IEnumerable<MessageData> e)
        {
            OnSecureMessage?.Invoke(e);
        }
    }
}

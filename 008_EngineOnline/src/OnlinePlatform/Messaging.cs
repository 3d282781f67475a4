using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using System.Linq;

namespace EngineOnline.OnlinePlatform
{
    /// <summary>
    /// Object that represents a Messaging Component from Federation
    /// </summary>
    public class Messaging
    {
        Session session;
        string transport;

        public Messaging() { }
        /// <summary>
        /// The transport names which message channel every request from this instance targets; it
        /// defaults to "inbox".
        /// </summary>
        public Messaging(Session session, string transport = "inbox")
        {
            this.session = session;
            this.transport = transport;
        }

        /// <summary>
        /// Retrieves the messages in the Federation inbox
        /// </summary>
        public async Task<MessageList> RetrieveMessages(CancellationToken ct, bool delete = false)
        {
            using (var request = MessagingApi.GetRetrieveRequest(session, transport, delete))
            {
                JsonResponse response = await session.JsonRequest(request, ct);
                var jArr = response.Token as JArray;
                return new MessageList(this, jArr);
            }
        }

        /// <summary>
        /// Deletes all Messages, or only the ones specified by the argument list
        /// </summary>
        /// <param name="toDelete">List of messages to delete.</param>
        public async Task DeleteMessages(CancellationToken ct, IEnumerable<string> toDelete = null)
        {
            using(var request = MessagingApi.GetDeleteRequest(session, transport, toDelete))
            {
                await session.JsonRequest(request, ct);
            }
        }

        /// <summary>
        /// Post a message directly to a player's Messaging inbox, the provided credential will determine where.
        /// </summary>
        /// <param name="credential">The credential of the person who will receive the message</param>
        /// <param name="secured">Whether this message will go to files/secured/ (true) or file/public/* (false) in Federation.</param>
        /// <param name="delay">How much the message will be delayed before it is available to pickup (defaults to none).</param>
        /// <param name="attachment">An attachment to send with the message.</param>
        /// <param name="label">A label for identifying messages.</param>
        /// <param name="replaceMatchingLabel">Whether to remove already in-flight messages with the same application label.</param>
        /// <param name="rateLimitCount">Deliver this message at a reduced rate of delivery, this value indicates how many messages are allowed to be delivered within a single minute.</param>
        /// <param name="rollover">If rateLimitCount != 0, and the message queue is already full for the player, if #rollover is true, this message will be queue regardless.</param>
        /// <param name="customArgs">Any additional arguments you would like added to your player's message.</param>
        public async Task PostMessage(Credential credential, string message, bool alertKairos = false, bool isGift = false, bool secured = true, TimeSpan delay = new TimeSpan(),
            string attachment = null, string label = null, bool replaceMatchingLabel = false, int? rateLimitCount = null, bool rollover = false,
            Dictionary<string, string> customArgs = null, CancellationToken ct = default(CancellationToken))
        {
            using (var request = MessagingApi.GetPostMessageRequest(session, credential, transport, message, alertKairos, isGift, secured, delay, attachment, label, replaceMatchingLabel, rateLimitCount, rollover, customArgs))
            {
                await session.Federation.SendRequest(request, ct);
            }
        }
        /// <summary>
        /// Unlike PostMessage it takes no delay or rate limit, and it returns the raw response
        /// token without interpreting it.
        /// </summary>
        public async Task<JToken> PostMultipleMessages(List<Credential> credential, string message, bool alertKairos = false, bool isGift = false, bool secured = true,
            string attachment = null, string label = null, bool replaceMatchingLabel = false, bool rollover = false,
            Dictionary<string, string> customArgs = null, CancellationToken ct = default(CancellationToken))
        {
            using (var request = MessagingApi.GetPostMessagesRequest(session, credential, transport, message, alertKairos, isGift, secured, attachment, label, replaceMatchingLabel, rollover, customArgs))
            {
                JsonResponse response = await session.JsonRequest(request, ct);
                return response.Token;
            }
        }

        /// <summary>
        /// Replaces the current endpoint for the current device group
        /// </summary>
        public async Task<bool> RegisterDevice(string endpoint, CancellationToken ct)
        {
            using (var request = MessagingApi.GetRegisterDeviceRequest(session, transport, endpoint))
            {
                var response = await session.Federation.SendRequest(request, ct);
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Removes the current device in the current device group
        /// </summary>
        public async Task<bool> UnregisterDevice(CancellationToken ct)
        {
            using (var request = MessagingApi.GetUnregisterDeviceRequest(session, transport))
            {
                var response = await session.Federation.SendRequest(request, ct);
                return response.IsSuccessStatusCode;
            }
        }

        public class MessageList
        {
            public List<MessageData> Messages { get; } = new List<MessageData>();
            public int Count => Messages.Count;

            public MessageList()
            {}
            /// <summary>
            /// A null array gives an empty list. Entries that fail to parse, such as a corrupted
            /// gift or a bad date, are skipped without notice, so Count can be lower than the
            /// server total.
            /// </summary>
            public MessageList(Messaging messaging, JArray inMessages)
            {
                if (inMessages == null)
                    return;

                foreach (var jObject in inMessages)
                {
                    try
                    {
                        // Gifts are picked out by the "type" field so the gift-specific body
                        // parsing runs only on them.
                        if (jObject["type"]?.ToString() == "gift")
                        {
                            Messages.Add(new GiftData(messaging, jObject as JObject));
                        }
                        else
                        {
                            Messages.Add(new MessageData(messaging, jObject as JObject));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public class MessageData
        {
            public string Id { get; private set; }
            public string Message { get; protected set; }
            public string Attachment { get; private set; }
            public DateTime CreationDate { get; private set; }
            public JObject AdditionalData { get; private set; }
            public string From { get; private set; }
            public Messaging Messaging { get; private set; }
            public string Type { get; private set; }

            public bool IsGift => Type == "gift";

            public MessageData() {}

            public MessageData(Messaging messaging, JObject message)
            {
                Id = message["id"]?.ToString();
                Message = message["body"]?.ToString();
                From = message["from"]?.ToString();
                Attachment = message["attachment"]?.ToString();
                Type = message["type"]?.ToString();
                // "created" is required. A missing one throws here, and so does text
                // DateTime.Parse cannot read under the current culture, which drops the message
                // from MessageList.
                var createdText = message["created"].ToString();
                CreationDate = DateTime.Parse(createdText);

                // Keeps the whole source object so callers can read fields that are not mapped to
                // properties.
                AdditionalData = message;

                Messaging = messaging;
            }

            public Task DeleteMessage(CancellationToken ct)
            {
                return Messaging.DeleteMessages(ct, new[] {Id});
            }
        }

        public class GiftData : MessageData
        {
            readonly List<Gift> giftData = new List<Gift>();
            public IReadOnlyList<Gift> Gifts => giftData;
            public string GiftType { get; private set; }

            public GiftData(Messaging messaging, JObject message)
                :base(messaging, message)
            {
                GiftType = message["gift_type"]?.ToString();

                // A non-empty body is parsed as JSON that holds the text and a gifts array;
                // Message is then replaced by the inner "message" value.
                if (!String.IsNullOrEmpty(Message))
                {
                    var body = Json.LoadObject(Message);
                    Message = body["message"]?.ToString();
                    ReadGifts(body);
                }
                else if (AdditionalData["gift_type"] != null)
                {
                    giftData.Add(new Gift(AdditionalData["gift_type"].ToString(), 1));
                }
                else
                {
                    // A gift with neither body nor gift_type is rejected, and MessageList skips
                    // it.
                    throw new CorruptedGiftException(AdditionalData);
                }
            }

            private void ReadGifts(JObject body)
            {
                if (body["gifts"] is JArray gifts)
                {
                    foreach (var gift in gifts)
                    {
                        var name = gift["name"]?.ToString();
                        var value = gift["value"]?.ToString();
                        // Entries with a missing name, or a value that is not an invariant-culture
                        // integer, are left out, e.g. "3" is kept and "3.5" is dropped.
                        if (name != null && value != null && Int32.TryParse(value,
                                System.Globalization.NumberStyles.Integer,
                                System.Globalization.CultureInfo.InvariantCulture, out var quantity))
                        {
                            giftData.Add(new Gift(name, quantity));
                        }
                    }
                }
            }

            public bool IsResetGift
            {
                get
                {
                    if (Gifts != null)
                    {
                        foreach (var gift in Gifts)
                        {
                            if (gift.IsResetGift)
                                return true;
                        }
                    }

                    return false;
                }
            }

            public class Gift
            {
                public readonly string Item;
                public readonly int Quantity;

                public Gift(string item, int quantity)
                {
                    Item = item;
                    Quantity = quantity;
                }

                public bool IsResetGift
                {
                    get
                    {
                        // A case-sensitive substring test: "ResetLives" matches, "reset" does not.
                        return Item.Contains("Reset");
                    }
                }
            }
        }
    }
}

/*
 * Builds a JSON POST request that carries a batch of tracking events to the tracking service, in
 * one of two modes chosen by whether GDID is null. Callers queue TrackingEvent objects with
 * AddTrackingEvent or AddTrackingEvents, which throw once more than 100 are queued. PrepareToSend
 * then turns each queued event into an anonymous object and stamps the batch with the current
 * time. It then signs the serialized parameters with a lowercase SHA-1 hex header. The copy
 * constructor shares the event queue with its source.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using System.Net.Http;
using Ixtarex.Engine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using EngineOnline.Engine;

/// <summary>
/// The Engine namespace.
/// </summary>
namespace Ixtarex.Engine
{
    public class EtsRequestMessage : FedRequestMessage
    {
        public string GDID { get; set; }

        public string AnonId { get; set; }

        public uint Token { get; set; }

        /// <summary>
        /// Game-server mode depends only on GDID being null. It decides both the User-Agent and the
        /// shape of each event.
        /// </summary>
        public bool IsGameServerTracking 
        {
            get
            {
                return GDID == null;
            }
        }

        public int EventsCount
        {
            get
            {
                return Events.Count;
            }
        }

        /// <summary>
        /// gdid is left at its default of null, so this builds a game-server request.
        /// </summary>
        public EtsRequestMessage(World world, string entityType): this(world, world.GetAuthentication()?.Session, entityType) { }

        /// <summary>
        /// Game-server constructor. A null gdid here reaches the world-dependent branch
        /// with the given world.
        /// </summary>
        public EtsRequestMessage(World world, Session session, string gdid, uint token) : this(world, session, "phantom_jallenix", gdid, token) { }

        /// <summary>
        /// Events are kept in insertion order and are never dequeued here. They are serialized
        /// again on every PrepareToSend.
        /// </summary>
        protected Queue<TrackingEvent> Events = new Queue<TrackingEvent>();

        /// <summary>
        /// Both modes get ggi, proto_ver and a fresh uuid per request. The entity fields and a
        /// custom User-Agent are added only in game-server mode.
        /// </summary>
        public EtsRequestMessage(World world, Session session, string entityType, string gdid = null, uint token = 0) : base(OnlineService.Tracking, "", session, new List<string>())
        {
            Token = token;
            GDID = gdid;
            Method = HttpMethod.Post;
            Protocol = Federation.Protocol.Unspecified;
            Scopes.Clear();
            Parameters.FormatType = RequestParametersSerializationFormat.Json;
            // The invariant culture keeps the number independent of the device locale.
            Parameters.Add("ggi", Convert.ToInt32(GameApplication.Instance.GGI, CultureInfo.InvariantCulture));
            Parameters.Add("proto_ver", 1);
            Parameters.Add("uuid", Guid.NewGuid().ToString());
            Headers.Remove("Cache-Control");

            if (IsGameServerTracking)
            {
                AnonId = (string)world.GetAuthentication().SuperCredential;

                Headers.UserAgent.Clear();
                // For example, client C, device D and datacenter X give "GS-PhantomTracking (C; D;
                // X)".
                Headers.UserAgent.ParseAdd("GS-PhantomTracking (" +
                                           GameApplication.Instance.ClientId +
                                           "; " +
                                           world.GetAuthentication().DeviceId + // Called inDeviceSessionId in ETS but ETS doesn't use it
                                           "; " +
                                           world.GetOnlinePlatform().Federation.DatacenterName +
                                           ")");

                Parameters.Add("entity_type", entityType);
                // Pid and Version are joined by one space, so P and 1.2 give "P 1.2".
                Parameters.Add("entity_id", GameApplication.Instance.Pid + " " + GameApplication.Instance.Version);
            }
        }

        /// <summary>
        /// Mode, token and parameters are copied, but only the first User-Agent value. Events is
        /// assigned by reference, so events added to either request appear in both.
        /// </summary>
        internal EtsRequestMessage(EtsRequestMessage other) : base(OnlineService.Tracking, "", other.Session, new List<string>())
        {
            Token = other.Token;
            GDID = other.GDID;
            Method = HttpMethod.Post;
            Protocol = Federation.Protocol.Unspecified;
            Scopes.Clear();
            Headers.Remove("Cache-Control");
            Headers.UserAgent.Clear();
            Headers.UserAgent.Add(other.Headers.UserAgent.First());

            Parameters.Clear();
            Parameters.AddRequestParameters(other.Parameters);
            AnonId = other.AnonId;

            Events = other.Events;
        }

        /// <summary>
        /// The path argument is ignored and the request goes to baseUri itself. Events are rebuilt
        /// on each call, so a second call gives new event uuids and a new ts, and in player mode it
        /// advances Token again.
        /// </summary>
        protected override Task<Uri> PrepareToSend(Uri baseUri, string path, CancellationToken ct)
        {
            RequestUri = baseUri;

            List<object> eventsList = new List<object>();
            foreach(var evt in Events)
            {
                eventsList.Add(GenerateTrackingEvent(evt));
            }

            Parameters["ts"] = DateTime.UtcNow.ToEpoch();
            Parameters["events"] = new RequestValue(eventsList);
            // This must run after ts and events are set, because the hash covers the whole
            // serialized parameter set.
            ComputeSHA1();

            Content = Parameters.Content;
            Content.Headers.ContentType = new MediaTypeHeaderValue(RequestParametersSerializationFormat.Json);

            return Task.FromResult(RequestUri);
        }

        protected void ComputeSHA1()
        {
            // `normal` data seems to be non-ordered. So the SHA1 also
            var serializedParameters = Parameters.ToString();

            // For example, hash bytes 0x0A 0xFF become "0A-FF" from BitConverter, then "0aff".
            using(var sha1 = new SHA1Managed())
            {
                // ETS API requires lowercase and no hypen for the SHA1 hexstring.
                string hex = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(serializedParameters))).Replace("-","").ToLower();

                // Set header
                Headers.Remove("X-ETS-sha1");
                // Removing the header first keeps a single value when the request is prepared
                // again.
                Headers.Add("X-ETS-sha1", hex);
            }
        }

        /// <summary>
        /// Player events carry the current Token and then increment it. For example, Token 5 with
        /// three events gives tokens 5, 6 and 7 and leaves Token at 8.
        /// </summary>
        protected object GenerateTrackingEvent(TrackingEvent evt)
        {
            if(IsGameServerTracking)
            {
                return new
                {
                    Gdid = 0,
                    Token = 0,
                    Uuid = Guid.NewGuid().ToString(),
                    AnonId = AnonId,
                    EventId = evt.Id,
                    EventTime = evt.Timestamp,
                    EventData = evt.Data
                };
            }
            else
            {
                // Store token for batched events
                var res = new
                {
                    Gdid = GDID,
                    PlayerId = Session.FedId.Username,
                    Credential = Session.Credential,
                    Token = Token,
                    Uuid = Guid.NewGuid().ToString(),
                    EventId = evt.Id,
                    EventTime = evt.Timestamp,
                    EventData = evt.Data
                };
                Token++;
                return res;
            }
        }

        public void AddTrackingEvent(TrackingEvent evt)
        {
            Events.Enqueue(evt);

            // The event is enqueued before the check, so the 101st event stays in the queue even
            // though this throws.
            if(Events.Count > 100) {
				throw new System.InvalidOperationException("Cannot send more than 100 events to ETSv2 in one package");
            }
        }

        /// <summary>
        /// The whole sequence is enqueued before the check, so 95 queued plus 10 leaves 105 queued
        /// when this throws.
        /// </summary>
        public void AddTrackingEvents(IEnumerable<TrackingEvent> evts)
        {
            foreach (var item in evts){
                Events.Enqueue(item);
            }

            if(Events.Count > 100) {
				throw new System.InvalidOperationException("Cannot send more than 100 events to ETSv2 in one package");
            }
        }

        /// <summary>
        /// Converts the ETS request to string.
        /// Used to compare different tracking ETS requests
        /// </summary>
        /// <returns>The string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Content: ");
            sb.Append(Content);
            sb.Append("SHA1: ");
            // GetValues throws if the sha1 header is absent, so this needs PrepareToSend to have
            // run first.
            sb.Append(Headers.GetValues("X-ETS-sha1").FirstOrDefault());
            return sb.ToString();
        }

        public class TrackingEvent
        {
            /// <summary>
            /// Set the event time always to current UTC, to avoid event time being wrongly set to some time stamp
            /// that is too old for ETS backend to receive
            /// </summary>
            public TrackingEvent()
            {
                // The time is fixed at construction, not at send time.
                Timestamp = DateTime.UtcNow.ToEpoch();
            }

            /// <summary>
            /// The event identifier.
            /// </summary>
            public uint Id
            {
                get;
                set;
            }

            /// <summary>
            /// The event data
            /// </summary>
            public object Data
            {
                get;
                set;
            }

            /// <summary>
            /// Event timestamp
            /// Automatically set using DateTime.UtcNow when the event is constructed
            /// </summary>
            public long Timestamp
            {
                get; private set;
            }
        }
    }
}

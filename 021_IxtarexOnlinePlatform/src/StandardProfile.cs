/*
 * Gives typed access to a profile section held as a JSON object. Each property reads its key from
 * JsonProfile through the Safe* helpers and writes straight back into the same object, so changes
 * stay in memory until Save sends them with a Merge operation. The constructor starts from an
 * empty object and sets includeFields to the keys used here, each paired with a flag. Nested types
 * turn the pending clan and device entries into typed values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using CallerFilePath = System.Runtime.CompilerServices.CallerFilePathAttribute;
using CallerLineNumber = System.Runtime.CompilerServices.CallerLineNumberAttribute;
using CallerMemberName = System.Runtime.CompilerServices.CallerMemberNameAttribute;

namespace EngineOnline.OnlinePlatform
{
    public class StandardProfile : ProfileSection
    {
        /// <summary>
        /// Returning null means this section supplies no entity tag of its own.
        /// </summary>
        protected override EntityTagHeaderValue Etag => null;

        public StandardProfile(Profile profile) : base(profile, "")
        {
            // Starts from an empty JSON object, so before anything is written each getter gets
            // whatever its Safe* helper returns for a missing key.
            ProfileString = "{}";
            // Every key read or written by a property below appears in this list.
            includeFields = new List<Field>()
            {
                new Field("credential", true),
                new Field("created", true),
                new Field("modified", true),
                new Field("datacenter", true),
                new Field("last_session", true),
                new Field("total_spent", true),
                new Field("total_transactions", true),
                new Field("last_purchase", true),
                
                new Field("devices", false),
                new Field("level", false),
                new Field("xp", false),
                new Field("total_playtime", false),
                new Field("country", false),
                new Field("language", false),
                new Field("birthdate", false),
                new Field("gender", false),
                new Field("location", false),
                new Field("clan", false),
                new Field("pending_clan", false),
                new Field("carrier", false),
                new Field("available_transports", false),
                new Field("current_client_id", false),
                new Field("current_device", false),
                new Field("current_device_id", false),
                new Field("banned_from", true)
            };
        }
        
        /// <summary>
        /// Forwards the caller information it received instead of its own, and always saves with
        /// StorageApi.Operation.Merge.
        /// </summary>
        public override Task Save(CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return Save(StorageApi.Operation.Merge, ct, file, member, line);
        }

        public DateTime Created
        {
            get => JsonProfile.SafeGetDateTime("created");
            // Dates are written as the text from ToISO8601 and read back through SafeGetDateTime.
            set => JsonProfile["created"] = value.ToISO8601();
        }
    
        public DateTime Modified
        {
            get => JsonProfile.SafeGetDateTime("modified");
            set => JsonProfile["modified"] = value.ToISO8601();
        }
        
        public DateTime LastSession => JsonProfile.SafeGetDateTime("last_session");
        public DateTime LastPurchase => JsonProfile.SafeGetDateTime("last_purchase");

        public TimeSpan TotalPlaytime
        {
            // Stored as a count of seconds; for example, 1 h 30 min is written as 5400.
            get => TimeSpan.FromSeconds(JsonProfile.SafeGetInt("total_playtime"));
            set => JsonProfile["total_playtime"] = value.TotalSeconds;
        }

        public DateTime? Birthdate
        {
            // When IsNullOrEmpty holds for the stored token, the result is null instead of a date;
            // setting null writes a JSON null under the key rather than removing it.
            get =>
                JsonProfile.GetValue("birthdate").IsNullOrEmpty()
                    ? (DateTime?) null
                    : JsonProfile.SafeGetDateTime("birthdate");
            set => JsonProfile["birthdate"] = value?.ToISO8601();
        }

        public string Datacenter
        {
            get => JsonProfile.SafeGetString("datacenter");
            set => JsonProfile["datacenter"] = value;
        }

        public Credential ProfileCredential
        {
            get => new Credential(JsonProfile.SafeGetString("credential"));
            // The credential is stored as its ToString() text and rebuilt from that string on each
            // read, so each get returns a new Credential.
            set => JsonProfile["credential"] = value.ToString();
        }
        
        public int TotalSpent
        {
            get => JsonProfile.SafeGetInt("total_spent");
            set => JsonProfile["total_spent"] = value;
        }

        public int TotalTransactions
        {
            get => JsonProfile.SafeGetInt("total_transactions");
            set => JsonProfile["total_transactions"] = value;
        }

        public int Level
        {
            get => JsonProfile.SafeGetInt("level");
            set => JsonProfile["level"] = value;
        }

        public int Xp
        {
            get => JsonProfile.SafeGetInt("xp");
            set => JsonProfile["xp"] = value;
        }

        public string Language
        {
            get => JsonProfile.SafeGetString("language");
            set => JsonProfile["language"] = value;
        }

        public string Country
        {
            get => JsonProfile.SafeGetString("country");
            set => JsonProfile["country"] = value;
        }

        public string Gender
        {
            get
            {
                var gender = JsonProfile.SafeGetString("gender");
                // Only "male" and "female" are returned; "declined" or any other stored text reads
                // as null.
                return gender is "male" or "female" ? gender : null;
            }
            set
            {
                // Any other value, null included, is stored as "declined", so setting "other" and
                // reading back gives null.
                if (value is "male" or "female")
                {
                    JsonProfile["gender"] = value;
                }
                else
                {
                    JsonProfile["gender"] = "declined";
                }
            }
        }

        public string Clan
        {
            get => JsonProfile.SafeGetString("clan");
            set => JsonProfile["clan"] = value;
        }
        
        public RequestedClan PendingClan
        {
            // A missing key gives null; otherwise the stored object is converted using
            // RequestedClan's JsonProperty names.
            get => JsonProfile["pending_clan"]?.ToObject<RequestedClan>();
            set => JsonProfile["pending_clan"] = value != null ? JToken.FromObject(value) : null;
        }
        
        public class RequestedClan
        {
            /// <summary>
            /// The parameterless constructor lets Json.NET create an instance in ToObject and then
            /// fill the internal setters marked with JsonProperty.
            /// </summary>
            public RequestedClan()
            {
                
            }

            public RequestedClan(string id, string requestId)
            {
                Id = id;
                RequestId = requestId;
                // The time is taken in UTC only when built in code; deserialized instances keep
                // the stored value.
                Created = DateTime.UtcNow;
            }

            [JsonProperty(PropertyName = "id")]
            public string Id { get; internal set; }
            
            [JsonProperty(PropertyName = "request_id")]
            public string RequestId { get; internal set; }
            
            [JsonProperty(PropertyName = "created")]
            public DateTime Created { get; internal set; }
        }

        public string Carrier
        {
            get => JsonProfile.SafeGetString("carrier");
            set => JsonProfile["carrier"] = value;
        }

        public string[] AvailableTransports => JsonProfile.SafeGetArray<string>("available_transports");
        public void AddTransport(string transport)
        {
            // If the key is missing or holds something other than an array, a new empty array
            // replaces it before adding.
            var transports = JsonProfile["available_transports"] as JArray;
            if (transports == null)
            {
                transports = new JArray();
                JsonProfile["available_transports"] = transports;
            }
            
            // Duplicates are skipped by comparing text: with ["a"], adding "a" leaves one entry,
            // while adding "b" gives ["a","b"].
            if (!transports.Any(x => x.ToString() == transport))
            {
                transports.Add(transport);
            }
        }
        
        public string CurrentClientId => JsonProfile.SafeGetString("current_client_id");
        public string CurrentDeviceId => JsonProfile.SafeGetString("current_device_id");

        /// <summary>
        /// Null when the key is missing or its value is not a JSON object; otherwise it is the
        /// profile's own object, so edits go into the profile.
        /// </summary>
        public JObject BannedFrom => JsonProfile["banned_from"] as JObject;

        /// <summary>
        /// A missing current_device still yields a Device, with every field empty.
        /// </summary>
        public Device CurrentDevice => new Device(JsonProfile["current_device"]);
        public IEnumerable<Device> Devices
        {
            get
            {
                // Enumeration is deferred; the "devices" entry is read only when the caller
                // iterates, and a missing one leaves nothing to loop over.
                foreach (var device in JsonProfile["devices"] ?? new JArray())
                {
                    yield return new Device(device);
                }
            }
        }

        public struct Device
        {
            internal Device(JToken token)
            {
                // A null token gives empty strings for every field, so a Device is always readable
                // without checking the token.
                if (token != null)
                {
                    Carrier = token.SafeGetString("carrier");
                    DownloadCode = token.SafeGetString("download_code");
                    Firmware = token.SafeGetString("firmware");
                    Id = token.SafeGetString("id");
                    Model = token.SafeGetString("model");
                }
                else
                {
                    Carrier = "";
                    DownloadCode = "";
                    Firmware = "";
                    Id = "";
                    Model = "";
                }
            }

            public string Carrier { get; }
            public string DownloadCode { get; }
            public string Firmware { get; }
            public string Id { get; }
            public string Model { get; }
        }
    }
}

/*
 * Exposes the standard section of a player profile as typed properties over the JSON object
 * JsonProfile inherited from ProfileSection. Each getter reads one key through the SafeGet
 * helpers, and each setter writes directly back into that same object. The constructor seeds an
 * empty JSON document and the list of keys the section covers. Save forwards to the base overload
 * with StorageApi.Operation.Merge. The nested Device and RequestedClan types model sub-objects of
 * the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Collections.Json;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class StandardProfile : ProfileSection
    {
        /// <summary>
        /// This section reports no entity tag, because the override returns null on every call.
        /// </summary>
        protected override EntityTagHeaderValue Etag => null;

        /// <summary>
        /// Starts from an empty JSON object and lists every key the properties below touch, plus
        /// location, 24 in all. Each key is paired with a flag that is true for nine of them
        /// (credential, created, modified, datacenter, last_session, total_spent,
        /// total_transactions, last_purchase and banned_from) and false for the rest.
        /// </summary>
        public StandardProfile( Profile profile ) : base( profile, "" )
        {
            ProfileString = "{}";
            includeFields = new List<Field>
            {
                new Field( "credential", true ),
                new Field( "created", true ),
                new Field( "modified", true ),
                new Field( "datacenter", true ),
                new Field( "last_session", true ),
                new Field( "total_spent", true ),
                new Field( "total_transactions", true ),
                new Field( "last_purchase", true ),
                new Field( "devices", false ),
                new Field( "level", false ),
                new Field( "xp", false ),
                new Field( "total_playtime", false ),
                new Field( "country", false ),
                new Field( "language", false ),
                new Field( "birthdate", false ),
                new Field( "gender", false ),
                new Field( "location", false ),
                new Field( "clan", false ),
                new Field( "carrier", false ),
                new Field( "available_transports", false ),
                new Field( "current_client_id", false ),
                new Field( "current_device", false ),
                new Field( "current_device_id", false ),
                new Field( "banned_from", true )
            };
        }

        /// <summary>
        /// Passes on the caller's file, member and position, which the Caller* attributes captured,
        /// so they describe the original call site rather than this override.
        /// </summary>
        public override Task Save( CancellationToken ct,
            [CallerFilePath] string file = "",
            [CallerMemberName] string member = "",
            [CallerLineNumber] int line = 0 ) => Save( StorageApi.Operation.Merge, ct, file, member, line );

        /// <summary>
        /// Stored as an ISO 8601 string via ToISO8601 and parsed back with SafeGetDateTime;
        /// Modified below works the same way.
        /// </summary>
        public DateTime Created
        {
            get => JsonProfile.SafeGetDateTime( "created" );
            set => JsonProfile[ "created" ] = value.ToISO8601();
        }

        public DateTime Modified
        {
            get => JsonProfile.SafeGetDateTime( "modified" );
            set => JsonProfile[ "modified" ] = value.ToISO8601();
        }

        /// <summary>
        /// This property MUST be read only.
        /// </summary>
        public DateTime LastSession => JsonProfile.SafeGetDateTime( "last_session" );

        /// <summary>
        /// This property MUST be read only.
        /// </summary>
        public DateTime LastPurchase => JsonProfile.SafeGetDateTime( "last_purchase" );

        /// <summary>
        /// Kept as a count of seconds: setting 1.5 minutes writes TotalSeconds, which is 90, and
        /// the getter rebuilds the span from the value read through SafeGetInt.
        /// </summary>
        public TimeSpan TotalPlaytime
        {
            get => TimeSpan.FromSeconds( JsonProfile.SafeGetInt( "total_playtime" ) );
            set => JsonProfile[ "total_playtime" ] = value.TotalSeconds;
        }

        /// <summary>
        /// Each read builds a fresh Credential from the stored string, so changing the returned
        /// object leaves the profile as it was until it is assigned back, which stores its
        /// ToString() form.
        /// </summary>
        public Credential ProfileCredential
        {
            get => new Credential( JsonProfile.SafeGetString( "credential" ) );
            set => JsonProfile[ "credential" ] = value.ToString();
        }

        public DateTime? Birthdate
        {
            get
            {
                // Returns null when the raw token is missing or fails the IsNullOrEmpty check;
                // only otherwise is the value parsed as a date.
                if ( JsonProfile.GetValue( "birthdate" ).IsNullOrEmpty() )
                {
                    return null;
                }
                return JsonProfile.SafeGetDateTime( "birthdate" );
            }
            // Assigning null skips ToISO8601 and stores null in the field.
            set => JsonProfile[ "birthdate" ] = value?.ToISO8601();
        }

        /// <summary>
        /// Plain integer keys: the getter reads through SafeGetInt and the setter stores the int
        /// unchanged. TotalTransactions, Level and Xp follow the same pattern.
        /// </summary>
        public int TotalSpent
        {
            get => JsonProfile.SafeGetInt( "total_spent" );
            set => JsonProfile[ "total_spent" ] = value;
        }

        public int TotalTransactions
        {
            get => JsonProfile.SafeGetInt( "total_transactions" );
            set => JsonProfile[ "total_transactions" ] = value;
        }

        /// <summary>
        /// This field SHOULD be updated anytime the profile is saved.
        /// </summary>
        public string Datacenter
        {
            get => JsonProfile.SafeGetString( "datacenter" );
            set => JsonProfile[ "datacenter" ] = value;
        }

        public int Level
        {
            get => JsonProfile.SafeGetInt( "level" );
            set => JsonProfile[ "level" ] = value;
        }

        public int Xp
        {
            get => JsonProfile.SafeGetInt( "xp" );
            set => JsonProfile[ "xp" ] = value;
        }

        /// <summary>
        /// Free-form string passed through without checks; Country, Clan and Carrier behave alike,
        /// unlike Gender below.
        /// </summary>
        public string Language
        {
            get => JsonProfile.SafeGetString( "language" );
            set => JsonProfile[ "language" ] = value;
        }

        public string Country
        {
            get => JsonProfile.SafeGetString( "country" );
            set => JsonProfile[ "country" ] = value;
        }

        /// <summary>
        /// Only "male" and "female" are kept as given. Any other input, null included, is stored as
        /// "declined", and the getter maps every stored value other than those two to null. For
        /// example, setting "other" stores "declined", and a later read returns null.
        /// </summary>
        public string Gender
        {
            get
            {
                var gender = JsonProfile.SafeGetString( "gender" );
                if ( gender == "male" || gender == "female" )
                {
                    return gender;
                }
                return null;
            }
            set
            {
                if ( value == "male" || value == "female" )
                {
                    JsonProfile[ "gender" ] = value;
                    return;
                }
                JsonProfile[ "gender" ] = "declined";
            }
        }

        public string Clan
        {
            get => JsonProfile.SafeGetString( "clan" );
            set => JsonProfile[ "clan" ] = value;
        }

        public string Carrier
        {
            get => JsonProfile.SafeGetString( "carrier" );
            set => JsonProfile[ "carrier" ] = value;
        }

        /// <summary>
        /// This property MUST be read only.
        /// </summary>
        public string[] AvailableTransports => JsonProfile.SafeGetArray<string>( "available_transports" );

        /// <summary>
        /// Skips the add when an element with the same ToString() text already exists, so repeated
        /// calls do nothing and matching is exact and case-sensitive. The array is edited in place,
        /// so AvailableTransports shows the entry on its next read.
        /// </summary>
        public void AddTransport( string transport )
        {
            // A missing key, or one holding anything but a JSON array, is replaced with a new
            // empty array first, which discards the old value.
            if ( !( JsonProfile[ "available_transports" ] is JArray arr ) )
            {
                arr = new JArray();
                JsonProfile[ "available_transports" ] = arr;
            }
            if ( !arr.Any( x => x.ToString() == transport ) )
            {
                arr.Add( transport );
            }
        }

        /// <summary>
        /// Read-only here: nothing in this section writes current_client_id or current_device_id.
        /// </summary>
        public string CurrentClientId => JsonProfile.SafeGetString( "current_client_id" );

        public string CurrentDeviceId => JsonProfile.SafeGetString( "current_device_id" );

        /// <summary>
        /// Shows if this profile has triggered a current ban on this platform ID. Takes the format {“platform_id” :{“expire” : <expiration datetime />, “ban_type”:[<ban_type>]}}
        /// </summary>
        public JObject BannedFrom => JsonProfile[ "banned_from" ] as JObject;

        /// <summary>
        /// Device data for the current session.
        /// This property MUST be read only.
        /// </summary>
        public Device CurrentDevice => new Device( JsonProfile[ "current_device" ] );

        /// <summary>
        /// Lazily yields a new Device per element and re-reads the devices key on every
        /// enumeration, so edits made between enumerations show up.
        /// </summary>
        public IEnumerable<Device> Devices
        {
            get
            {
                // A missing "devices" field leaves nothing to loop over.
                foreach ( var token in ( JsonProfile[ "devices" ] ?? new JArray() ) )
                {
                    yield return new Device( token );
                }
            }
        }

        /// <summary>
        /// Snapshot of one device token, with its strings taken out when it is constructed.
        /// </summary>
        public struct Device
        {
            /// <summary>
            /// A null token, as for a missing current_device, gives empty strings for every
            /// property. In contrast, default(Device) leaves them all null, since a struct's
            /// default value never runs this constructor.
            /// </summary>
            internal Device( JToken token )
            {
                if ( token != null )
                {
                    Carrier = token.SafeGetString( "carrier" );
                    DownloadCode = token.SafeGetString( "download_code" );
                    Firmware = token.SafeGetString( "firmware" );
                    Id = token.SafeGetString( "id" );
                    Model = token.SafeGetString( "model" );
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

            /// <summary>
            /// OPTIONAL - Carrier for Mobile/Tablet Devices.
            /// </summary>
            public string Carrier { get; }

            /// <summary>
            /// OPTIONAL - Device game download code reported.
            /// </summary>
            public string DownloadCode { get; }

            /// <summary>
            /// OPTIONAL - Firmware version.
            /// </summary>
            public string Firmware { get; }

            /// <summary>
            /// Platform specific device identifier. REQUIRED on POST/PUT.
            /// </summary>
            public string Id { get; }

            /// <summary>
            /// REQUIRED - Device manufacturer model.
            /// </summary>
            public string Model { get; }
        }
        
        /// <summary>
        /// The JsonProperty attributes map these properties to the keys id, request_id and created,
        /// and they let Json.NET fill the internal setters.
        /// </summary>
        public class RequestedClan
        {
            /// <summary>
            /// Leaves Id and RequestId null and Created at DateTime.MinValue.
            /// </summary>
            public RequestedClan()
            {
            }
            public RequestedClan( string id, string requestId )
            {
                Id = id;
                RequestId = requestId;
                // Created is stamped with the current UTC time rather than taken from the caller.
                Created = DateTime.UtcNow;
            }

            [JsonProperty( PropertyName = "id" )]
            public string Id { get; internal set; }

            [JsonProperty( PropertyName = "request_id" )]
            public string RequestId { get; internal set; }

            [JsonProperty( PropertyName = "created" )]
            public DateTime Created { get; internal set; }
        }
    }
}

/*
 * Keeps a room user as one JSON object, with typed properties for credential, fed_id, name and
 * client_id and free-form attributes under any other key. ToJObject hands out a deep copy, so
 * changes to the copy leave the user unchanged. RoomUserComparer matches users by the text of
 * their FedId alone.
 */
using Ixtarex.Logs;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ixtarex.OnlinePlatform
{
    public class RoomUser
    {
        /// <summary>
        /// Backing store for every property and attribute; it is never null after construction.
        /// </summary>
        JObject json;
        
        public RoomUser(Credential credential = default, Credential fedId = default, string name = null,
            string clientId = null, string messageType = null, Dictionary<string, object> customArgs = null)
        {
            json = new JObject();

            Credential = credential;
            FedId = fedId;
            ClientId = clientId;
            Name = name;

            if (customArgs != null)
                Update(customArgs);
        }

        /// <summary>
        /// Keeps the given object itself rather than a copy, so later changes through this user
        /// also change the caller's token; a token that is not an object gives an empty user.
        /// </summary>
        public RoomUser(JToken userObj)
        {
            json = userObj as JObject;
            if (json == null)
                json = new JObject();
        }

        /// <summary>
        /// Takes only credential, fed id and client id from the session; Name stays unset.
        /// </summary>
        public RoomUser(Session session)
        {
            json = new JObject();

            Credential = session.Credential;
            FedId = session.FedId;
            ClientId = session.ClientId;
        }

        /// <summary>
        /// Update user data.
        /// </summary>
        /// <param name="roomInfo">data to update.</param>
        public void Update(Dictionary<string, object> roomInfo)
        {
            foreach (var kvp in roomInfo)
            {
                SetAttribute(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Add more custom arguments.
        /// </summary>
        /// <param name="key">key of custom data</param>
        /// <param name="value">custom data</param>
        public void SetAttribute(string key, object value)
        {
            // A value that cannot be turned into JSON is logged and the key is left as it was,
            // rather than throwing.
            try
            {
                if (value != null)
                {
                    json[key] = JToken.FromObject(value);
                }
                else
                {
                    json[key] = JValue.CreateNull();
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Cannot parse field {0} with value {1}", key, value.ToString()), exception: ex);
            }
        }

        /// <summary>
        /// Used to check if an attribute is present before calling get.
        /// </summary>
        /// <param name="key">key of custom data</param>
        public bool HasAttribute(string key)
        {
            // True for any key in the object, even one whose value is JSON null.
            return json[key] != null;
        }
 
        /// <summary>
        /// Get a custom attribute.
        /// </summary>
        /// <param name="key">key of custom data</param>
        public T GetAttribute<T>(string key)
        {
            // A missing key makes json[key] null and the call throws, so check HasAttribute first
            // or use GetAttributeOrDefault.
            return json[key].ToObject<T>();
        }

        /// <summary>
        /// Safely get a custom attribute with a default value.
        /// </summary>
        /// <param name="key">key to retrieve</param>
        /// <param name="defaultValue">default value if the key is absent.</param>
        public T GetAttributeOrDefault<T>(string key, T defaultValue = default(T))
        {
            var token = json[key];
            if (token == null)
                return defaultValue;
            return token.ToObject<T>();
        }

        /// <summary>
        /// Convert to a JObject of this user.
        /// </summary>
        public JObject ToJObject()
        {
            return json.DeepClone() as JObject;
        }

        public override string ToString()
        {
            return json.ToCompactString();
        }

        /// <summary>
        /// Reads and writes go through GetAttribute&lt;object&gt; and SetAttribute, so an unknown
        /// key throws on read.
        /// </summary>
        public object this[string key]
        {
            get { return GetAttribute<object>(key); }
            set { SetAttribute(key, value); }
        }

        [Browsable(true)]
        public Credential Credential
        {
            get
            {
                // Missing "credential" casts null to Credential.
                return (Credential)json["credential"]?.ToObject<string>();
            }

            set
            {
                json["credential"] = value.ToString();
            }
        }

        [Browsable(true)]
        public Credential FedId
        {
            get
            {
                // A missing "fed_id" gives the default Credential; a stored one is rebuilt with
                // type fed_id.
                if (json["fed_id"] == null)
                    return default;
                return new Credential(CredentialType.fed_id, json["fed_id"].ToObject<string>());
            }

            set
            {
                // Only the Username part is stored, so the credential type is dropped and restored
                // as fed_id on read.
                json["fed_id"] = value.Username;
            }
        }

        [Browsable(true)]
        public string Name
        {
            get
            {
                return json["name"]?.ToObject<string>();
            }

            set
            {
                json["name"] = value;
            }
        }

        [Browsable(false)]
        public string ClientId
        {
            get
            {
                return json["client_id"]?.ToObject<string>();
            }

            set
            {
                json["client_id"] = value;
            }
        }

        [Browsable(false)]
        public bool IsValid
        {
            get
            {
                // Requires both a valid credential and a valid fed id.
                return Credential.IsValid && FedId.IsValid;
            }
        }
    }

    /// <summary>
    /// Two users are equal when their FedId texts match; two nulls are equal, and a null against a
    /// user is not.
    /// </summary>
    public class RoomUserComparer : IEqualityComparer<RoomUser>
    {
        public bool Equals(RoomUser x, RoomUser y)
        {
            if (ReferenceEquals(x,y)) return true;
            if (x == null || y == null) return false;

            return (string)x.FedId == (string)y.FedId;
        }

        public int GetHashCode(RoomUser roomUser)
        {
            if (roomUser == null)
                return 0;

            return roomUser.FedId.GetHashCode();
        }
    }
}

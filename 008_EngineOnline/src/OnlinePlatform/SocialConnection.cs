/*
 * Holds one social contact read from JSON: its main credential, any linked credentials, its name,
 * avatar, presence, game and a federated id that is stored with a fixed prefix. Some getters work
 * values out from the credentials and store them in private fields the first time they succeed.
 * From picks the type of the first social-network credential, and the avatar properties build a
 * picture URL and a local file name from the credential of type facebook. A lookup that finds
 * nothing is not stored, so it runs again on the next read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtarex.Util;
using Newtonsoft.Json;

using EngineOnline.OnlinePlatform;

namespace EngineOnline.OnlinePlatform
{
    public class SocialConnection
    {
        [JsonProperty(PropertyName = "credential")]
        public Credential Credential { get; private set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; private set; }

        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; private set; }

        [JsonProperty(PropertyName = "online")]
        public bool Online { get; private set; }

        [JsonProperty(PropertyName = "status_line")]
        public string StatusLine { get; private set; }

        [JsonProperty(PropertyName = "game")]
        public string GameProductId { get; private set; }

        [JsonProperty(PropertyName="credentials")]
        public List<Credential> Credentials { get; private set; }

        private string _displayName = null;

        [JsonProperty(PropertyName="displayName")]
        public string DisplayName
        {
            // Returns Name until a display name has been set; assigning null brings the Name
            // fallback back.
            get { return _displayName ?? Name; }
            set { _displayName = value; }
        }

        [JsonProperty(PropertyName = "fed_id")]
        public string FedId
        {
            get
            {
                return mFedId;
            }
            private set
            {
                // Stores the value, then adds the prefix only when it is missing, so "abc" becomes
                // "fed_id:abc", "fed_id:abc" is kept as it is, and null stays null.
                mFedId = value;
                if (mFedId == null) return;
                if (!mFedId.StartsWith("fed_id:"))
                {
                    mFedId = "fed_id:" + mFedId;
                }
            }
        }

        private string mFedId = null;

        [JsonProperty(PropertyName = "seconds_since_last_status_change", NullValueHandling = NullValueHandling.Ignore)]
        public int SecondsSinceLastStatusChange { get; private set; } = -1;

        [JsonIgnore]
        public string CurrentAvatarPath
        {
            get;
            set;
        }

        /// <summary>
        /// Get Facebook Avatar Url, if available
        /// </summary>
        public string FacebookAvatarUrl
        {
            get
            {
                // The URL is stored once it is built; while no matching credential exists, the
                // field stays null and the list is searched again on every read.
                if (facebookAvatarUrl != null) return facebookAvatarUrl;

                // Casting to the nullable type makes FirstOrDefault return null instead of a
                // default Credential when nothing matches, and HasValue then detects that.
                Credential? fbCredential = Credentials.Where(x => x.CredentialType == CredentialType.facebook).Cast<Credential?>().FirstOrDefault();
                if (fbCredential.HasValue)
                {
                    facebookAvatarUrl = "http://graph.facebook.com/" + fbCredential.Value.Username + "/picture";
                }

                return facebookAvatarUrl;
            }
        }
        private string facebookAvatarUrl = null;

        public string FacebookAvatarUrlSmall50x50
        {
            get
            {
                // Each size variant adds a type query to the base URL and returns null whenever
                // the base URL is null.
                if (FacebookAvatarUrl == null) return null;

                return FacebookAvatarUrl + "?type=small";
            }
        }

        public string FacebookAvatarUrlNormal100x100
        {
            get
            {
                if (FacebookAvatarUrl == null) return null;

                return FacebookAvatarUrl + "?type=normal";
            }
        }

        public string FacebookAvatarUrlLarge200x200
        {
            get
            {
                if (FacebookAvatarUrl == null) return null;

                return FacebookAvatarUrl + "?type=large";
            }
        }

        public string FacebookAvatarLocalFileName
        {
            get
            {
                // From may come from the main Credential while Credentials has no facebook entry,
                // so the list lookup below can still find nothing.
                if (From != CredentialType.facebook) return null;

                // Relies on the Credential string conversion; null if no Facebook credential
                // exists.
                Credential? fbCredential = Credentials.Where(x => x.CredentialType == CredentialType.facebook).Cast<Credential?>().FirstOrDefault();
                if (!fbCredential.HasValue) return null;
                string imagePath = (string)fbCredential.Value;
                //find invalid characters and replace them with length of 1
                imagePath = imagePath.Replace(Path.GetInvalidFileNameChars(), '_');
                // A converted credential string of abc, for example, gives avatar_abc.jpg.
                imagePath = "avatar_" + imagePath + ".jpg";
                return imagePath;
            }
        }

        private CredentialType from = CredentialType.none;

        /// <summary>
        /// Network from which this credential was obtained
        /// </summary>
        public CredentialType From
        {
            get
            {
                // None also means the value has not been worked out yet: once a social-network
                // type is found it is returned directly, but if none exists the search runs again
                // on each read.
                if (from != CredentialType.none) return from;

                // The main credential is used first; otherwise the first social-network entry in
                // Credentials, in list order, is used.
                if (Credential.IsSns)
                {
                    from = Credential.CredentialType;
                }
                else
                {
                    foreach (var c in Credentials)
                    {
                        if (c.IsSns)
                        {
                            from = c.CredentialType;
                            break;
                        }
                    }
                }

                return from;
            }
        }

        internal SocialConnection() { }
    }
}

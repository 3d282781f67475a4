/*
 * Represents an account credential as a "type:username" string and converts it to and from JSON.
 * The string constructor splits the text and parses the type case-insensitively. It then rebuilds
 * FormattedCredential from the parsed parts, so the stored form is normalized. Implicit
 * conversions let a Credential and a string stand in for each other, and ToString goes through the
 * string conversion. CredentialConverter reads either a bare string or an object that has a
 * FormattedCredential property, and writes the plain string back.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace EngineOnline.OnlinePlatform
{
    public class CredentialConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Credential) == objectType;
        }

        /// <summary>
        /// Any failure while loading or parsing, including the ArgumentException from a malformed
        /// string, is swallowed. The result is then an empty credential of type none instead of an
        /// error.
        /// </summary>
        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue
            , Newtonsoft.Json.JsonSerializer serializer)
        {
            Credential cred;
            cred = new Credential();
            try
            {
                Newtonsoft.Json.Linq.JToken jsonCred = Newtonsoft.Json.Linq.JToken.Load(reader);
                string credential = null;

                // A JSON null casts to a null string, which the constructor turns into a none
                // credential.
                if (jsonCred != null && jsonCred.Type == Newtonsoft.Json.Linq.JTokenType.Object && jsonCred["FormattedCredential"] != null)
                    credential = (string)jsonCred["FormattedCredential"];
                else
                    credential = (string)jsonCred;

                cred = new Credential(credential);
            }
            catch (System.Exception)
            {
            }
            return cred;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            string credentialString = (Credential)value;
            writer.WriteValue(credentialString);
        }
    }

    public struct Credential
    {
        [System.ComponentModel.Browsable(true)]
        public string FormattedCredential { get; set; }

        [System.ComponentModel.Browsable(false)]
        public string Username { get; }

        [System.ComponentModel.Browsable(false)]
        public CredentialType CredentialType { get; }




        /// <summary>
        /// Backs the static Me instance. It builds "me" directly, without string parsing.
        /// </summary>
        private Credential(bool isMe)
        {
            Username = null;
            CredentialType = isMe ? OnlinePlatform.CredentialType.me : OnlinePlatform.CredentialType.none;
            FormattedCredential = null;
            // A struct constructor must assign every member before it calls an instance method,
            // which is why the null assignment comes first.
            FormattedCredential = BuildCredentialString();

        }

        /// <summary>
        /// Example: "Facebook:abc" parses to type facebook and username abc, and
        /// FormattedCredential becomes "facebook:abc". Null or "" ends up formatted as "none:"
        /// because the null username concatenates as empty.
        /// </summary>
        public Credential(string credential = null)
        {
            FormattedCredential = credential;
            if (string.IsNullOrEmpty(credential))
            {
                Username = null;
                CredentialType = OnlinePlatform.CredentialType.none;
            }
            else if (credential == "me")
            {
                Username = null;
                CredentialType = OnlinePlatform.CredentialType.me;
            }
            else
            {
                string[] elems = credential.Split(new[] { ':' });
                // A gamecenter username contains one colon itself. That type alone therefore needs
                // three parts, which are rejoined: "gamecenter:a:b" gives the username "a:b".
                bool isGameCenter = elems[0] == "gamecenter";

                if ((isGameCenter && elems.Length != 3) || (!isGameCenter && elems.Length != 2))
                {
                    throw new ArgumentException(
                        "credential should be in the format credentialType:username. received : [" +
                        credential + "]");
                }

                Username = elems[1];
                if (isGameCenter)
                {
                    Username = Username + ":" + elems[2];
                }

                try
                {
                    // An unrecognized type such as "foo:bar" falls back to none but keeps the
                    // username. IsValid is then false and the formatted string becomes "none:bar".
                    CredentialType = (CredentialType)Enum.Parse(typeof(CredentialType), elems[0], true);
                }
                catch (ArgumentException)
                {
                    //Unknown CredentialType
                    CredentialType = OnlinePlatform.CredentialType.none;
                }
            }

            FormattedCredential = BuildCredentialString();
        }

        /// <summary>
        /// Rejects none and me, since neither pairs with a username. Both rejections are reported
        /// as ArgumentNullException.
        /// </summary>
        public Credential(OnlinePlatform.CredentialType credentialType, string username)
        {
            FormattedCredential = null;
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException(nameof(username));
            }

            if (credentialType == OnlinePlatform.CredentialType.none || credentialType == OnlinePlatform.CredentialType.me)
                throw new ArgumentNullException(nameof(credentialType));

            Username = username;
            CredentialType = credentialType;
            FormattedCredential = BuildCredentialString();

        }

        /// <summary>
        /// me is valid without a username. Every other credential needs both a username and a type
        /// other than none.
        /// </summary>
        public bool IsValid => IsMe || (!string.IsNullOrEmpty(Username) && CredentialType != OnlinePlatform.CredentialType.none);
        public bool IsMe => CredentialType == OnlinePlatform.CredentialType.me;
        public bool IsSns => CredentialTypeEx.IsSns(CredentialType);
        public bool IsGameServer => CredentialType == OnlinePlatform.CredentialType.game;

        public string ToUrlEncodedString() => MoreUri.EscapeLongDataString(ToString());
        public static implicit operator string(Credential credential) => credential.FormattedCredential;

        string BuildCredentialString() => IsMe ? "me" : CredentialType.ToString() + ":" + Username;
        public static readonly Credential Me = new Credential(true);
        public static implicit operator Credential(string credential) => new Credential(credential);

        public override string ToString() => this;
    }


}

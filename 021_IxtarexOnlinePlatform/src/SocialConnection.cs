/*
 * Models one social connection read from JSON, with identity, presence and status values set only
 * through private setters during deserialization. Several read-only properties derive values
 * lazily from the credentials and cache them in private fields. From picks the primary
 * credential's type when it is a social-network one, otherwise the first such type in Credentials.
 * The Facebook properties build a picture URL, its size variants and a local avatar file name from
 * the facebook entry in Credentials. The FedId setter makes every non-null id carry the "fed_id:"
 * prefix.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Ixtarex.Logs;
using System.Linq;
using System.IO;
using Ixtarex.Util;
using Ixtarex.Collections;


namespace Ixtarex.OnlinePlatform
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

		[JsonProperty(PropertyName = "credentials")]
		public List<Credential> Credentials { get; private set; }

		private string mFedId;

		[JsonProperty(PropertyName = "fed_id")]
		public string FedId
		{
			get
			{
				return mFedId;
			}
			// Prefixes "fed_id:" unless it is already there, so "123" becomes "fed_id:123" while
			// "fed_id:123" is kept; null is stored as is.
			private set
			{
				mFedId = value;

				if (null == mFedId)
					return;

				if (false == mFedId.StartsWith("fed_id:"))
					mFedId = "fed_id:" + mFedId;
			}
		}

		/// <summary>
		/// Stays -1 when the JSON lacks the field or gives null, since null values are ignored on
		/// read.
		/// </summary>
		[JsonProperty(PropertyName = "seconds_since_last_status_change", NullValueHandling = NullValueHandling.Ignore)]
		public int SecondsSinceLastStatusChange { get; private set; } = -1;

		/// <summary>
		/// Not part of the JSON; callers set it themselves.
		/// </summary>
		[JsonIgnore]
		public string CurrentAvatarPath { get; set; }

		internal SocialConnection() { }

		/// <summary>
		/// Cache for FacebookAvatarUrl; it is filled only once a facebook credential is found, so a
		/// null result is recomputed on each read.
		/// </summary>
		private string facebookAvatarUrl = null;
		public string FacebookAvatarUrl
		{
			get
			{
				if (null != facebookAvatarUrl)
					return facebookAvatarUrl;

				var facebookCredential = Credentials.FirstOrDefault(x => x.CredentialType == CredentialType.facebook);
				// FirstOrDefault yields a default Credential when nothing matches, so this type
				// check tells a real match from the default value.
				if (facebookCredential.CredentialType == CredentialType.facebook)
					facebookAvatarUrl = "http://graph.facebook.com/" + facebookCredential.Username + "/picture";
				return facebookAvatarUrl;
			}
		}

		/// <summary>
		/// Each of the three size variants appends a type query to the shared URL and is null
		/// whenever that URL is null.
		/// </summary>
		public string FacebookAvatarUrlSmall50x50
		{
			get
			{
				if (null == FacebookAvatarUrl)
					return null;
				return FacebookAvatarUrl + "?type=small";
			}
		}

		public string FacebookAvatarUrlNormal100x100
		{
			get
			{
				if (null == FacebookAvatarUrl)
					return null;
				return FacebookAvatarUrl + "?type=normal";
			}
		}

		public string FacebookAvatarUrlLarge200x200
		{
			get
			{
				if (null == FacebookAvatarUrl)
					return null;
				return FacebookAvatarUrl + "?type=large";
			}
		}

		public string FacebookAvatarLocalFileName
		{
			get
			{
				if (From != CredentialType.facebook)
					return null;

				// Returns null if From came from the primary Credential but Credentials holds no
				// facebook entry.
				var facebookCredential = Credentials.FirstOrDefault(x => x.CredentialType == CredentialType.facebook);
				if (facebookCredential.CredentialType != CredentialType.facebook)
					return null;
				// Uses the credential's explicit string conversion, then hands the platform's
				// invalid file-name characters and '_' to the replace helper, so the username can
				// form a local file name.
				string credentialUsername = (string)facebookCredential;

				credentialUsername = Ixtarex.Util.StringExtension.Replace(credentialUsername, Path.GetInvalidFileNameChars(), '_');
				return "avatar_" + credentialUsername + ".jpg";
			}
		}

		/// <summary>
		/// Cache for From; CredentialType.none marks it as not yet found, so when no credential
		/// qualifies the search runs again on each read.
		/// </summary>
		private CredentialType from;
		public CredentialType From
		{
			get
			{
				if (CredentialType.none != from)
					return from;

				// The primary Credential wins when it is a social-network one; otherwise the first
				// such entry in Credentials is taken.
				if (Credential.IsSns)
					from = Credential.CredentialType;
				else
				{
					foreach (var credential in Credentials)
						if (credential.IsSns)
						{
							from = credential.CredentialType;
							break;
						}
				}

				return from;
			}
		}
	}
}

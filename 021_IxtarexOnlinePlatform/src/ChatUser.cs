/*
 * Holds a chat user's credential, nickname, avatar and custom properties, raising PropertyChanged
 * only when a value really changes. Changes inside the custom properties are forwarded through the
 * same event. ToJson builds the payload, prefixing custom property keys with an underscore where
 * they lack one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Ixtarex.OnlinePlatform
{
	public class ChatUser : INotifyPropertyChanged, ICustomProperties
	{
		private Credential credential;
		[JsonProperty(PropertyName = "credential")]
		public Credential Credential
		{
			get { return credential; }
			set
			{
				// Uses the default equality comparer, so Credential's own Equals decides whether
				// an assignment counts as a change.
				if(!EqualityComparer<Credential>.Default.Equals(value, credential))
				{
					credential = value;
					OnPropertyChanged(nameof(Credential));
				}
			}
		}

		private string nickname;
		[JsonProperty(PropertyName = "nickname")]
		public string Nickname
		{
			get { return nickname; }
			set
			{
				if(nickname != value)
				{
					nickname = value;
					OnPropertyChanged(nameof(Nickname));
				}
			}
		}

		private string avatarUrl;
		[JsonProperty(PropertyName = "avatar")]
		public string AvatarUrl
		{
			get { return avatarUrl; }
			set
			{
				if(avatarUrl != value)
				{
					avatarUrl = value;
					OnPropertyChanged(nameof(AvatarUrl));
				}
			}
		}

		private CustomProperties customProperties;
		public CustomProperties CustomProperties
		{
			get { return customProperties; }
			protected set
			{
				// The handler is removed from the old collection before the new one is stored, so
				// a replaced collection stops forwarding into this user.
				if(value != customProperties)
				{
					if(customProperties != null) { customProperties.PropertyChanged -= OnCustomPropertiesChanged; }
					customProperties = value;
					if(customProperties != null) { customProperties.PropertyChanged += OnCustomPropertiesChanged; }
				}
			}
		}

		public ChatUser()
		{
			// Going through the setter subscribes OnCustomPropertiesChanged from the start.
			this.CustomProperties = new CustomProperties();
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void OnCustomPropertiesChanged(object sender, PropertyChangedEventArgs e)
		{
			// Forwards with the collection as sender, not this ChatUser, so handlers cannot assume
			// the sender is the user.
			PropertyChanged?.Invoke(sender, e);
		}
		public event PropertyChangedEventHandler PropertyChanged;

		public JObject ToJson()
		{
			var obj = new JObject();
			// Nickname is always written, even when null, while avatar is left out when null or
			// empty.
			obj.Add("nickname", Nickname);
			if(!string.IsNullOrEmpty(AvatarUrl)) { obj.Add("avatar", AvatarUrl); }

			// From Kairos swagger :
			// The values which are set by public access should begin with a "_" character,
			// the ones which are set only by internal service calls must not begin with this character
			foreach(var propertyNamePropertyValue in CustomProperties)
			{
				// Key "level" is sent as "_level" and "_level" as is; if both exist, JObject.Add
				// throws on the duplicate key.
				if(!propertyNamePropertyValue.Key.StartsWith("_"))
					obj.Add(("_" + propertyNamePropertyValue.Key), JToken.FromObject(propertyNamePropertyValue.Value));
				else
					obj.Add(propertyNamePropertyValue.Key, JToken.FromObject(propertyNamePropertyValue.Value));
			}

			return obj;
		}

		public override string ToString()
		{
			return ToJson().ToCompactString();
		}
	}
}

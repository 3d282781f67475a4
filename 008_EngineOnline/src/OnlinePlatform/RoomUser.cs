/*
 * Represents a room member as a wrapper around one JObject. The typed properties, the string
 * indexer and the attribute methods all read and write keys of that same object. A user can be
 * built from named values, from a session's identity, or from received JSON. RoomUserComparer
 * treats two users as the same when their federation ids match.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
	public class RoomUser
	{
		private JObject json;

		public object this[string key]
		{
			get { return this.GetAttribute<object>(key); }
			set
			{
				this.SetAttribute(key, value);
			}
		}

		[Browsable(true)]
		public Credential Credential
		{
			get { return (Credential)json["credential"]?.ToObject<string>(); }
			set { json["credential"] = value.ToString();  }
		}

		[Browsable(true)]
		public Credential FedId
		{
			// Only the Username is stored under "fed_id". The getter rebuilds a Credential of type
			// fed_id from it, or returns the default when the key is absent.
			get { return json["fed_id"] == null ? default(Credential) : new Credential( CredentialType.fed_id ,json["fed_id"].ToObject<string>()); }
			set { json["fed_id"] = value.Username; }
		}

		[Browsable(true)]
		public string Name
		{
			get { return json["name"]?.ToObject<string>(); }
			set { json["name"] = value; }
		}

		[Browsable(false)]
		public string ClientId
		{
			get { return json["client_id"]?.ToObject<string>(); }
			set { json["client_id"] = value; }
		}

		[Browsable(false)]
		public bool IsValid
		{
			get => this.Credential.IsValid && this.FedId.IsValid;
		}

		public RoomUser(Credential credential = default(Credential), Credential fedId = default(Credential), string name = null, string clientId = null, string messageType = null, Dictionary<string, object> customArgs = null)
		{
			json = new JObject();

			this.Credential = credential;
			this.FedId = fedId;
			this.ClientId = clientId;
			this.Name = name;

			// Custom arguments are applied after the named fields, so a key such as "name" in
			// customArgs overwrites the value set above.
			if (customArgs != null)
				Update(customArgs);
		}
		public RoomUser(JToken userObj)
		{
			// Wraps the given object itself rather than a copy, so later changes through this user
			// show up in the caller's token. A token that is not an object gives an empty user.
			this.json = userObj as JObject ?? new JObject();
		}

		public RoomUser(Session session)
		{
			json = new JObject();

			this.Credential = session.Credential;
			this.FedId = session.FedId;
			this.ClientId = session.ClientId;
		}

		public void Update(Dictionary<string, object> roomInfo)
		{
			foreach (var kvp in roomInfo)
			{
				this.SetAttribute(kvp.Key, kvp.Value);
			}
		}

		public void SetAttribute(string key, object value)
		{
			try
			{
				// A null value is stored as a JSON null, so HasAttribute then reports true. A
				// value that JToken.FromObject cannot convert leaves the key unchanged, because
				// the exception is caught here.
				if (value != null)
				{
					json[key] = JToken.FromObject(value);
				}
				else
				{				
					json[key] = JValue.CreateNull();
				}
			} catch (Exception e)
			{
				// Should not happen
			}
		}
		public bool HasAttribute(string key)
		{
			return json[key] != null;
		}
		public T GetAttribute<T>(string key)
		{
			return (json[key]).ToObject<T>();
		}

		public T GetAttributeOrDefault<T>(string key, T defaultValue = default(T))
		{
			// The default is used only when the key is absent; a stored JSON null is passed to
			// ToObject instead.
			JToken token = json[key];
			return token != null ? token.ToObject<T>() : defaultValue;
		}

		public JObject ToJObject()
		{
			return json.DeepClone() as JObject;
		}

		public override string ToString()
		{
			return Json.ToCompactString(json);
		}
	}
	/// <summary>
	/// Compares information of room users to find unique users. Members are equal if 
	/// their federation ids are the same.
	/// </summary>
	public class RoomUserComparer : IEqualityComparer<RoomUser>
	{
		public bool Equals(RoomUser x, RoomUser y)
		{
			if (object.ReferenceEquals(x, y)) return true;
			if (x is null || y is null) return false;

			return (string)x.FedId == (string)y.FedId;
		}
		public int GetHashCode(RoomUser roomUser)
		{
			if (roomUser is null)
				return 0;

			return roomUser.FedId.GetHashCode();
		}
	}
}

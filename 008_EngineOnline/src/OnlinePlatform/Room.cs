using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// Represents a room in the online gaming environment.
	/// This class encapsulates properties and methods related to room management.
	/// </summary>
	public class Room
	{
		private JObject json;

		/// <summary>
		/// Provides direct access to attributes of the room using a key-based indexer.
		/// </summary>
		/// <param name="key">The attribute key to access.</param>
		/// <returns>The value of the attribute associated with the specified key.</returns>
		public object this[string key]
		{
			// Reading through the indexer throws for a missing key, like GetAttribute.
			get { return GetAttribute<object>(key); }
			set { SetAttribute(key, value); }
		}

		/// <summary>
		/// Initializes a new instance of the Room class.
		/// </summary>
		public Room()
		{
			DefaultInit();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Room"/> class using a JSON representation.
		/// </summary>
		/// <param name="roomObj">The JSON string representing a room.</param>
		public Room(string roomObj) : this(Json.LoadObject(roomObj))
		{
		}

		/// <summary>
		/// Initializes a new instance of the Room class with specified parameters.
		/// </summary>
		/// <param name="host">The host of the room.</param>
		/// <param name="port">Port of the room</param>
		/// <param name="id">The ID of the room (optional).</param>
		/// <param name="name">The name of the room (optional).</param>
		/// <param name="owner">The owner of the room (optional).</param>
		public Room(string host = "", int port = -1, string id = "", string name = "", RoomUser owner = null)
		{
			// Members must exist before Owner is set, because the Owner setter appends to the
			// members array.
			DefaultInit();
			ControllerHost = host;
			Id = id;
			// The default port of -1 is stored as it stands; the getter only returns 0 when the
			// key is absent.
			ControllerPort = port;
			Name = name;
			Owner = owner;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Room"/> class with a specified JSON object.
		/// </summary>
		/// <param name="roomObj">The JSON object representing a room.</param>
		public Room(JObject roomObj)
		{
			// The given object is kept by reference, not copied, so later changes to it by the
			// caller show up in this room.
			json = roomObj;
			if (json == null)
				DefaultInit();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Room"/> class using a JSON token.
		/// </summary>
		/// <param name="roomObj">The JSON token representing a room.</param>
		public Room(JToken roomObj)
		{
			// Any token that is not a JObject (an array, a value, or null) falls back to an empty
			// room with an empty members array.
			json = roomObj as JObject;
			if (json == null)
				DefaultInit();
		}

		/// <summary>
		/// Initializes default values for the room's JSON representation.
		/// </summary>
		protected void DefaultInit()
		{
			json = new JObject();
			json["members"] = new JArray();
		}

		/// <summary>
		/// Adds a new member to the room.
		/// </summary>
		/// <param name="user">The user to be added.</param>
		public void AddMember(RoomUser user)
		{
			(json["members"] as JArray).Add(user.ToJObject());
		}

		/// <summary>
		/// Retrieves a member of the room based on credential.
		/// </summary>
		/// <param name="credential">The credential of the member to retrieve.</param>
		/// <returns>The room member matching the specified credential.</returns>
		public RoomUser GetMember(Credential credential)
		{
			// Federated ids are matched against each member's FedId, and every other credential
			// type against the member's Credential.
			if (credential.CredentialType == CredentialType.fed_id)
				return GetMemberByFedId(credential);

			return GetMemberByCredential(credential);
		}

		/// <summary>
		/// Retrieves a member of the room based on account credential.
		/// </summary>
		/// <param name="credential">The account credential of the member to retrieve.</param>
		/// <returns>The room member matching the specified credential.</returns>
		public RoomUser GetMemberByCredential(Credential credential)
		{
			// Compares the string forms of the credentials, returning the first match, or null
			// when no member matches.
			return this.Members.FirstOrDefault(x => (string)x.Credential == (string)credential);
		}

		/// <summary>
		/// Retrieves a member of the room based on federated id.
		/// </summary>
		/// <param name="fedId">The federated id of the member to retrieve.</param>
		/// <returns>The room member matching the specified credential.</returns>
		public RoomUser GetMemberByFedId(Credential fedId)
		{
			return this.Members.FirstOrDefault(x => (string)x.FedId == (string)fedId);
		}

		/// <summary>
		/// Updates the room with a new set of attributes.
		/// </summary>
		/// <param name="roomInfo">A dictionary containing the attribute key-value pairs to update.</param>
		public void Update(Dictionary<string, object> roomInfo)
		{
			foreach (var pair in roomInfo)
			{
				SetAttribute(pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Updates the room with a new set of JSON attributes.
		/// </summary>
		/// <param name="roomInfo">A JSON object containing the attribute key-value pairs to update.</param>
		public void Update(JObject roomInfo)
		{
			// Tokens are assigned as they stand; a token that already has a parent is copied by
			// Json.NET, so roomInfo is left unchanged.
			foreach (var pair in roomInfo)
				json[pair.Key] = pair.Value;
		}

		/// <summary>
		/// Sets the specified attribute to the specified value.
		/// </summary>
		/// <param name="key">The attribute key.</param>
		/// <param name="value">The attribute value.</param>
		public void SetAttribute(string key, object value)
		{
			// Any value that JToken.FromObject cannot convert is dropped silently and the previous
			// value for the key stays in place.
			try
			{
				// A null value is stored as an explicit JSON null, so HasAttribute still returns
				// true for that key.
				json[key] = (value != null ? JToken.FromObject(value) : JValue.CreateNull());
			}
			catch (System.Exception) { }
		}

		/// <summary>
		/// Determines whether this <see cref="Room"/> has an attribute with the specified key.
		/// </summary>
		/// <param name="key">The key to check.</param>
		/// <returns><c>true</c> if the attribute exists; otherwise, <c>false</c>.</returns>
		public bool HasAttribute(string key)
		{
			// True also for a key holding a JSON null, because only a missing key gives a null
			// token.
			return json[key] != null;
		}

		/// <summary>
		/// Gets the attribute value for the specified key.
		/// </summary>
		/// <typeparam name="T">The type of the attribute value.</typeparam>
		/// <param name="key">The attribute key.</param>
		/// <returns>The attribute value of the specified type for the specified key.</returns>
		public T GetAttribute<T>(string key)
		{
			// Throws if the key is missing, since json[key] is null then; use
			// GetAttributeOrDefault for optional keys.
			return json[key].ToObject<T>();
		}

		/// <summary>
		/// Gets the attribute value for the specified key, or returns the default if the attribute is missing.
		/// </summary>
		/// <typeparam name="T">The type of the attribute value.</typeparam>
		/// <param name="key">The attribute key.</param>
		/// <param name="defaultValue">The default value to return if the attribute is missing.</param>
		/// <returns>The attribute value of the specified type for the specified key, or the default value if the attribute is missing.</returns>
		public T GetAttributeOrDefault<T>(string key, T defaultValue = default)
		{
			JToken res = json[key];

			// A key that is present but holds JSON null is converted with ToObject rather than
			// replaced by defaultValue.
			return (res != null ? res.ToObject<T>() : defaultValue);
		}

		/// <summary>
		/// Converts the room to a JSON object representation.
		/// </summary>
		/// <returns>A JSON object representing this room.</returns>
		public JObject ToJObject()
		{
			// Returns a deep copy, so edits to the returned object never reach this room; callers
			// must use Update or SetAttribute to change it.
			return json.DeepClone() as JObject;
		}

		/// <summary>
		/// Returns the JSON string representation of the room.
		/// </summary>
		/// <returns>A JSON string representation of this room.</returns>
		public override string ToString()
		{
			return Json.ToCompactString(json);
		}

		/// <summary>
		/// Gets the host of the lobby.
		/// </summary>
		[Browsable(true)]
		public string LobbyHost
		{
			get { return json["lobby_host"]?.ToObject<string>(); }
			protected set { json["lobby_host"] = value; }
		}

		/// <summary>
		/// Gets the port of the lobby.
		/// </summary>
		[Browsable(true)]
		public int LobbyPort
		{
			// Returns 0 when the port key is absent.
			get { return json["lobby_tcp_port"]?.ToObject<int>() ?? 0; }
			protected set { json["lobby_tcp_port"] = value; }
		}

		/// <summary>
		/// Gets the host of the controller.
		/// </summary>
		[Browsable(true)]
		public string ControllerHost
		{
			get { return json["controller_host"]?.ToObject<string>(); }
			protected set { json["controller_host"] = value; }
		}

		/// <summary>
		/// Gets the port of the controller.
		/// </summary>
		[Browsable(true)]
		public int ControllerPort
		{
			get { return json["controller_tcp_port"]?.ToObject<int>() ?? 0; }
			protected set { json["controller_tcp_port"] = value; }
		}

		/// <summary>
		/// Gets the unique ID of the room.
		/// </summary>
		[Browsable(true)]
		public string Id
		{
			// Falls back to "room_id" when "id" is absent, but the setter writes only "id".
			get { return json["id"]?.ToObject<string>() ?? json["room_id"]?.ToObject<string>(); }
			protected set { json["id"] = value; }
		}

		/// <summary>
		/// Gets the name of the room.
		/// </summary>
		[Browsable(true)]
		public string Name
		{
			get { return json["name"]?.ToObject<string>(); }
			protected set { json["name"] = value; }
		}

		/// <summary>
		/// Gets the list of users that are members of the room.
		/// </summary>
		[ListAttribute(false, false, true)]
		[Browsable(true)]
		public List<RoomUser> Members
		{
			get
			{
				// Builds a fresh list of new RoomUser wrappers on each read, so adding to or
				// changing the returned list does not change the room; use AddMember. Throws if
				// "members" is missing or not an array, which can happen for a room built from
				// JSON that lacks that key.
				return (json["members"] as JArray).Select(x => new RoomUser(x)).ToList();
			}
		}

		/// <summary>
		/// Gets the owner of the room.
		/// </summary>
		[Browsable(true)]
		public RoomUser Owner
		{
			get { return (json["owner"] != null ? new RoomUser(json["owner"]) : null); }
			protected set
			{
				// A null owner is ignored rather than clearing an existing "owner" entry.
				if (value != null)
				{
					json["owner"] = value.ToJObject();
					// Setting an owner also appends it to the members array, so assigning an owner
					// twice lists that user twice in Members.
					AddMember(value);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the nullable <see cref="Room"/> is valid or not.
		/// A valid room is considered only if the <see cref="Id"/> is initialized with a valid value.
		/// </summary>
		[Browsable(false)]
		public bool IsValid
		{
			// Depends on Id, so a room whose JSON carries only "room_id" still counts as valid.
			get { return (!string.IsNullOrEmpty(Id)); }
		}

		/// <summary>
		/// Gets a value indicating whether the game is started or not.
		/// </summary>
		[Browsable(true)]
		public bool GameStarted
		{
			get { return json["game_started"]?.ToObject<bool>() ?? false; }
			protected set { json["game_started"] = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the room is full or not.
		/// </summary>
		[Browsable(false)]
		public bool Full
		{
			get { return json["full"]?.ToObject<bool>() ?? false; }
			protected set { json["full"] = value; }
		}

		/// <summary>
		/// Gets the room capacity which represents the total number of users allowed.
		/// </summary>
		[Browsable(true)]
		public int Capacity
		{
			get { return json["capacity"]?.ToObject<int>() ?? 0; }
			protected set { json["capacity"] = value; }
		}

		/// <summary>
		/// Gets the launch date of the room.
		/// </summary>
		[Browsable(false)]
		public string LaunchDate
		{
			get { return json["launch_date"]?.ToObject<string>(); }
			protected set { json["launch_date"] = value; }
		}

		/// <summary>
		/// Gets the creation date of the room.
		/// </summary>
		[Browsable(false)]
		public string Created
		{
			get { return json["created"]?.ToObject<string>(); }
			protected set { json["created"] = value; }
		}

		/// <summary>
		/// Gets the type of the server running the room.
		/// </summary>
		[Browsable(true)]
		public string ServerType
		{
			get { return json["server_type"]?.ToObject<string>(); }
			protected set { json["server_type"] = value; }
		}

		/// <summary>
		/// Gets the PID of the server running the room.
		/// </summary>
		[Browsable(false)]
		public int? Pid
		{
			// Null when "pid" is absent or holds JSON null.
			get { return json["pid"]?.ToObject<int?>(); }
			protected set { json["pid"] = value; }
		}

		/// <summary>
		/// Gets the number of spare slots the room can serve.
		/// </summary>
		[Browsable(true)]
		public int AvailableSlots
		{
			get { return json["available_slots"]?.ToObject<int>() ?? 0; }
			protected set { json["available_slots"] = value; }
		}
	}

	/// <summary>
	/// Represents connection data for clients in an online gaming environment.
	/// This structure consists of credentials, slot, and room ID.
	/// </summary>
	public struct ClientConnectionData
	{
		/// <summary>
		/// The credential information for the client.
		/// </summary>
		public Credential Credential;

		/// <summary>
		/// The slot identifier to assign to the client.
		/// </summary>
		public string Slot;

		/// <summary>
		/// The room ID where the client is connecting.
		/// </summary>
		public string RoomId;

		/// <summary>
		/// The federated ID of the client.
		/// </summary>
		public Credential FedId;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientConnectionData"/> structure with the specified JSON string.
		/// </summary>
		/// <param name="data">The JSON string containing connection data.</param>
		public ClientConnectionData(string data) : this(Json.LoadObject(data)) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ClientConnectionData"/> structure with the specified JSON token.
		/// </summary>
		/// <param name="json">The JSON token containing connection data.</param>
		public ClientConnectionData(JToken json)
		{
			// Missing keys become empty strings, so a partial payload still produces connection
			// data rather than failing.
			Credential = (Credential)json.SafeGetString("credential", "");
			Slot = json.SafeGetString("slot", "");
			RoomId = json.SafeGetString("room_id", "");
			// The federated id is always typed fed_id, so GetMember sends it to the federated id
			// lookup.
			FedId = new Credential(CredentialType.fed_id, json.SafeGetString("fed_id", ""));
		}

		/// <summary>
		/// Converts the connection data to a JObject representation.
		/// </summary>
		/// <returns>A JObject representing the connection data.</returns>
		public JObject ToJObject()
		{
			JObject res = new JObject();
			res["credential"] = Credential.ToString();
			res["slot"] = Slot;
			res["room_id"] = RoomId;
			// Only the username of the federated id is written, so reading the result back
			// rebuilds it as fed_id, as the constructor does.
			res["fed_id"] = FedId.Username;

			return res;
		}

		/// <summary>
		/// Returns a compact string representation of the connection data.
		/// </summary>
		/// <returns>A string representing the connection data in compact JSON format.</returns>
		public override string ToString()
		{
			return Json.ToCompactString(ToJObject());
		}
	}

	/// <summary>
	/// Represents filters for room-related queries.
	/// This class encapsulates an operator and a value for filtering.
	/// </summary>
	public class RoomFilter
	{
		/// <summary>
		/// Enumeration for filter operators.
		/// </summary>
		public enum OperatorEnum
		{
			Equal = 0,
			NotEqual = 1
		}

		[Browsable(true)]
		public OperatorEnum Operator { get; set; } = OperatorEnum.Equal;

		/// <summary>
		/// Initializes a new instance of the RoomFilter class with a string value.
		/// </summary>
		public RoomFilter(string value, OperatorEnum op = OperatorEnum.Equal)
		{
			SetValue(value);
			this.Operator = op;
		}

		/// <summary>
		/// Initializes a new instance of the RoomFilter class with a int value.
		/// </summary>
		public RoomFilter(int value, OperatorEnum op = OperatorEnum.Equal)
		{
			SetValue(value);
			this.Operator = op;
		}

		/// <summary>
		/// Initializes a new instance of the RoomFilter class with a range of int values.
		/// </summary>
		public RoomFilter(int min, int max, OperatorEnum op = OperatorEnum.Equal)
		{
			SetRange(min, max);
			this.Operator = op;
		}

		/// <summary>
		/// Initializes a new instance of the RoomFilter class with a boolean value.
		/// </summary>
		public RoomFilter(bool value, OperatorEnum op = OperatorEnum.Equal)
		{
			SetValue(value);
			this.Operator = op;
		}

		/// <summary>
		/// Static factory method to create an instance of RoomFilter with a list of values.
		/// </summary>
		public static RoomFilter CreateInstance<T>(List<T> values, OperatorEnum op = OperatorEnum.Equal)
		{
			// The empty string value is replaced at once by SetValues.
			RoomFilter instance = new RoomFilter("", op);
			instance.SetValues(values);
			return instance;
		}

		/// <summary>
		/// Gets the value associated with the filter.
		/// </summary>
		[Browsable(true)]
		public string Value { get; set; }

		/// <summary>
		/// Sets the value of the filter.
		/// </summary>
		public void SetValue<T>(T value)
		{
			// Throws on a null value.
			this.Value = value.ToString();
		}

		/// <summary>
		/// Sets a list of values as the filter.
		/// </summary>
		/// <typeparam name="T">The type of the values in the list.</typeparam>
		/// <param name="values">The list of values to set as the filter.</param>
		public void SetValues<T>(IList<T> values)
		{
			// Values are joined with commas, e.g. [1, 2, 3] gives "1,2,3"; an empty list gives "".
			this.Value = string.Join(",", values);
		}

		/// <summary>
		/// Sets the range of int values as the filter.
		/// </summary>
		/// <param name="min">The minimum value for the range.</param>
		/// <param name="max">The maximum value for the range.</param>
		public void SetRange(int min, int max)
		{
			// For example, min 2 and max 8 give "2-8".
			this.Value = string.Format("{0}-{1}", min, max);
		}

		/// <summary>
		/// Returns a string representation of the RoomFilter.
		/// </summary>
		public override string ToString()
		{
			// NotEqual adds a "!" prefix, e.g. "!2-8"; Equal returns the value unchanged.
			return (Operator == OperatorEnum.Equal ? Value : "!" + Value);
		}
	}

	/// <summary>
	/// Defines a reward for a player.
	/// </summary>
	[Ixtarex.Aspects.FastAccess]
	public struct Reward
	{
		/// <summary>
		/// The name of the virtual good type the player should give.
		/// </summary>
		public string Item { get; set; }
		/// <summary>
		/// The number of virtual goods that should be given.
		/// </summary>
		public int Quantity { get; set; }
	}
}

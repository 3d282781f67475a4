/*
 * Builds lobby request messages as Json.NET objects without sending them; each method returns a
 * new JObject holding an "action" string plus the fields that action needs. Caller-supplied room
 * or user info is merged in as top-level keys, so its order against the fixed fields decides which
 * value wins on a name clash. Optional fields are left out entirely rather than written as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform.Lobby
{
	public static class LobbyApi
	{
		public static JObject Login(string encryptedToken, RoomUser user)
		{
			// A null user is rejected with a NullReferenceException before any JSON is built.
			if (user == null)
			{
				throw new NullReferenceException("Null RoomUser in LobbyApi Login");
			}
			// The user's own fields come first, and "action" and "access_token" are written after
			// them, so they replace any same-named keys from ToJObject.
			JObject jobject = ((user != null) ? user.ToJObject() : new JObject());
			jobject["action"] = "login";
			jobject["access_token"] = encryptedToken;
			return jobject;
		}

		/// <summary>
		/// The roomInfo keys are copied after "action" and "server_type", so a roomInfo entry named
		/// "server_type" replaces the serverType argument.
		/// </summary>
		public static JObject CreateRoom(string serverType, Dictionary<string, object> roomInfo, IEnumerable<string> reservationCodes = null)
		{
			JObject jobject = new JObject();
			jobject["action"] = "create room";
			jobject["server_type"] = serverType;
			// Codes are sent only when the sequence has at least one element, and null or empty
			// strings are dropped, so ["a", "", null] becomes ["a"], while ["", null] still yields
			// an empty array.
			if (reservationCodes != null && reservationCodes.Any<string>())
			{
				JArray jarray = new JArray();
				foreach (string text in reservationCodes)
				{
					if (!string.IsNullOrEmpty(text))
						jarray.Add(text);
				}
				jobject["reservation_codes"] = jarray;
			}
			if (roomInfo != null)
			{
				foreach (KeyValuePair<string, object> keyValuePair in roomInfo)
				{
					// Unlike UpdateRoom, which uses JToken.FromObject, new JValue accepts only
					// primitive JSON values such as strings, numbers, booleans and dates, and
					// throws for other objects.
					jobject[keyValuePair.Key] = new JValue(keyValuePair.Value);
				}
			}
			return jobject;
		}

		/// <summary>
		/// Builds the same message as CreateRoom under the "create team room" action, with an
		/// optional timeout; a null timeout leaves the field out.
		/// </summary>
		public static JObject CreateTeamRoom(string serverType, TimeSpan? timeout, Dictionary<string, object> roomInfo, IEnumerable<string> reservationCodes = null)
		{
			JObject jobject = new JObject();
			jobject["action"] = "create team room";
			jobject["server_type"] = serverType;
			if (timeout != null)
			{
				// TotalSeconds is a double, so a 90-second span is sent as 90 and a 1.5-second
				// span stays 1.5 rather than being rounded.
				jobject["timeout"] = timeout.Value.TotalSeconds;
			}
			if (reservationCodes != null && reservationCodes.Any<string>())
			{
				JArray jarray = new JArray();
				foreach (string text in reservationCodes)
				{
					if (!string.IsNullOrEmpty(text))
						jarray.Add(text);
				}
				jobject["reservation_codes"] = jarray;
			}
			if (roomInfo != null)
			{
				foreach (KeyValuePair<string, object> keyValuePair in roomInfo)
				{
					jobject[keyValuePair.Key] = new JValue(keyValuePair.Value);
				}
			}
			return jobject;
		}

		public static JObject JoinRoom(string roomId, string reservationCode = null)
		{
			JObject jobject = new JObject();
			jobject["action"] = "join room";
			jobject["room_id"] = roomId;
			// A null or empty reservationCode leaves the field out instead of sending an empty
			// value.
			if (!string.IsNullOrEmpty(reservationCode))
				jobject["reservation_code"] = reservationCode;
			return jobject;
		}

		public static JObject LeaveRoom(string roomId)
		{
			return new JObject
			{
				{ "action", "leave room" },
				{ "room_id", roomId }
			};
		}

		public static JObject DeleteRoom(string roomId)
		{
			return new JObject
			{
				{ "action", "delete room" },
				{ "room_id", roomId }
			};
		}

		public static JObject UpdateRoom(string roomId, Dictionary<string, object> roomInfo)
		{
			JObject jobject = new JObject();
			jobject["action"] = "update room";
			jobject["room_id"] = roomId;
			if (roomInfo != null)
			{
				foreach (KeyValuePair<string, object> keyValuePair in roomInfo)
				{
					// JToken.FromObject serializes any value type, including nested objects and
					// collections, and a key such as "action" here overrides the fixed field.
					jobject[keyValuePair.Key] = JToken.FromObject(keyValuePair.Value);
				}
			}
			return jobject;
		}

		public static JObject UpdateRoom(string roomId, JObject roomInfo)
		{
			JObject jobject = new JObject();
			jobject["action"] = "update room";
			jobject["room_id"] = roomId;
			if (roomInfo != null)
			{
				// Each property of the JObject overload is copied as a token under the same key,
				// with the same override order as the dictionary form.
				foreach (KeyValuePair<string, JToken> keyValuePair in roomInfo)
				{
					jobject[keyValuePair.Key] = keyValuePair.Value;
				}
			}
			return jobject;
		}

		public static JObject UpdateUser(string roomId, Credential credential, Dictionary<string, object> roomUserInfo)
		{
			JObject jobject = new JObject();
			jobject["action"] = "update user";
			jobject["room_id"] = roomId;
			// A null credential throws here, before any user info is added.
			jobject["credential"] = credential.ToString();
			if (roomUserInfo != null)
			{
				foreach (KeyValuePair<string, object> keyValuePair in roomUserInfo)
				{
					jobject[keyValuePair.Key] = JToken.FromObject(keyValuePair.Value);
				}
			}
			return jobject;
		}

		public static JObject UpdateUser(string roomId, Credential credential, JObject roomUserInfo)
		{
			JObject jobject = new JObject();
			jobject["action"] = "update user";
			jobject["room_id"] = roomId;
			jobject["credential"] = credential.ToString();
			if (roomUserInfo != null)
			{
				foreach (KeyValuePair<string, JToken> keyValuePair in roomUserInfo)
				{
					jobject[keyValuePair.Key] = keyValuePair.Value;
				}
			}
			return jobject;
		}

		public static JObject UpdateUser(string roomId, RoomUser user)
		{
			// The user's fields come first, or an empty object for a null user, and then "action"
			// and "room_id" overwrite any same-named keys.
			JObject jobject = ((user != null) ? user.ToJObject() : new JObject());
			jobject["action"] = "update user";
			jobject["room_id"] = roomId;
			return jobject;
		}

		/// <summary>
		/// LaunchGame and the three methods after it each produce only an action name and a
		/// room_id.
		/// </summary>
		public static JObject LaunchGame(string roomId)
		{
			return new JObject
			{
				{ "action", "launch game" },
				{ "room_id", roomId }
			};
		}

		public static JObject GetRoomInfo(string roomId)
		{
			return new JObject
			{
				{ "action", "get room info" },
				{ "room_id", roomId }
			};
		}

		public static JObject GetGameController(string roomId)
		{
			return new JObject
			{
				{ "action", "get game controller" },
				{ "room_id", roomId }
			};
		}

		public static JObject ConnectGame(string roomId)
		{
			return new JObject
			{
				{ "action", "connect game" },
				{ "room_id", roomId }
			};
		}
	}
}

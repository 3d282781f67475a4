/*
 * Wraps an alert-type name string in a value type that converts implicitly to and from string. It
 * offers named instances for the known types, and a nested Newtonsoft converter writes and reads
 * it as a bare JSON string rather than an object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
	[JsonConverter(typeof(AlertType.AlertTypeJsonConverter))]
	public struct AlertType
	{
		/// <summary>
		/// default(AlertType) leaves this null, so ToString and the string conversion then return
		/// null.
		/// </summary>
		private readonly string alertType;
		private AlertType(string alertType)
		{
			this.alertType = alertType;
		}
		public static implicit operator string(AlertType alertType)
		{
			return alertType.alertType;
		}
		/// <summary>
		/// Any string converts, including names not among the fields below, so unknown server types
		/// still round-trip.
		/// </summary>
		public static implicit operator AlertType(string alertType)
		{
			return new AlertType(alertType);
		}

		public static AlertType FromName(string alertType)
		{
			return new AlertType(alertType);
		}

		public override string ToString()
		{
			return alertType;
		}

		public static readonly AlertType Message = "message";
		public static readonly AlertType Connection = "connection";
		public static readonly AlertType ConnectionRequest = "connection_request";
		public static readonly AlertType ConnectionRequestAccepted = "connection_request_accepted";
		public static readonly AlertType Invitation = "invitation";
		public static readonly AlertType WallPost = "wall_post";
		public static readonly AlertType JoinRoom = "join_room";
		public static readonly AlertType LeftRroom = "left_room";
		public static readonly AlertType OnlineStatus = "online_status";
		public static readonly AlertType GroupRequest = "group_request";
		public static readonly AlertType SetProfile = "set_profile";

		/// <summary>
		/// AlertListener.StartListening(targets) uses this list as its default type filter, so a
		/// type missing here is not requested by default.
		/// </summary>
		static public readonly List<AlertType> All = new List<AlertType>() { Message, Connection, ConnectionRequest, ConnectionRequestAccepted, Invitation, WallPost, JoinRoom, LeftRroom,  OnlineStatus, GroupRequest, SetProfile };

		private sealed class AlertTypeJsonConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(AlertType);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteValue(((AlertType)value).alertType);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				// A token whose value is not a string, such as a number, yields an AlertType
				// holding null.
				return new AlertType(reader.Value as string);
			}
		}
	}
}

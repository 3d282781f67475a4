using Newtonsoft.Json;
using System.Net.Http;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// Represents the object types to be used for wall posting or view
	/// </summary>
	public class WallObjectType
	{
		/// <summary>
		/// The property representing the object type
		/// </summary>
		[JsonProperty(PropertyName = "object_type")]
		public string ObjectType { get; private set; }

		private WallObjectType() { }
		private WallObjectType(string objectType) { ObjectType = objectType; }

		/// <summary>
		/// Converting a null WallObjectType to string throws a NullReferenceException.
		/// </summary>
		public static implicit operator string(WallObjectType wallObjectType) { return wallObjectType.ObjectType; }
		/// <summary>
		/// Any string converts implicitly, so values outside the four predefined ones are still
		/// accepted.
		/// </summary>
		public static implicit operator WallObjectType(string objectType) { return new WallObjectType(objectType); }
		public override string ToString() { return ObjectType; }

		/// <summary>
		/// These are public mutable static fields, so reassigning one changes it everywhere. The
		/// type has no equality override, so two instances with the same text compare unequal.
		/// </summary>
		public static WallObjectType Groups = new WallObjectType("groups");
		public static WallObjectType Accounts = new WallObjectType("accounts");
		public static WallObjectType Events = new WallObjectType("events");
		public static WallObjectType GameObjects = new WallObjectType("game_objects");
	}

	/// <summary>
	/// Represents the activity types to be used for wall posting
	/// </summary>
	public class WallActivityType
	{
		/// <summary>
		/// The property representing the activity type
		/// </summary>
		[JsonProperty(PropertyName = "activity_type")]
		public string Type { get; private set; }

		private WallActivityType() { }
		private WallActivityType(string type) { Type = type; }

		public static implicit operator string(WallActivityType activityType) { return activityType.Type; }
		public static implicit operator WallActivityType(string type) { return new WallActivityType(type); }
		public override string ToString() { return Type; }

		/// <summary>
		/// Any other activity string can also be passed through the implicit conversion.
		/// </summary>
		public static WallActivityType UserPost = new WallActivityType("user_post");
		public static WallActivityType GamePost = new WallActivityType("game_post");
	}

	/// <summary>
	/// Represents the wall posting sort type
	/// </summary>
	public class WallSortType
	{
		/// <summary>
		/// The property representing the wall posting sort type
		/// </summary>
		[JsonProperty(PropertyName = "sort_type")]
		public string Type { get; private set; }

		private WallSortType() { }
		private WallSortType(string type) { Type = type; }

		public static implicit operator string(WallSortType wallSortType) { return wallSortType.Type; }
		public static implicit operator WallSortType(string type) { return new WallSortType(type); }
		public override string ToString() { return Type; }

		public static WallSortType Chronological = new WallSortType("chronological");
		public static WallSortType Popularity = new WallSortType("popularity");
	}

	/// <summary>
	/// Provides wrappers for the Wall Posting consumer API endpoints
	/// </summary>
	public static class WallApi
	{
		/// <summary>
		/// Post to the wall of a given group, account, event or a game
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="wallObjectType">The type of the wall object (i.e. groups, accounts, events, game_objects)</param>
		/// <param name="id">The identifier of the wall object - clan id or account id</param>
		/// <param name="message">The message to post</param>
		/// <param name="language">The language of the post</param>
		/// <param name="activityType">The type of the post (i.e. user_post or game_post)</param>
		/// <param name="alertKairos">Whether to alert Kairos of this event</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage PostOnWall(Session session, WallObjectType wallObjectType, string id, string message, string language, WallActivityType activityType, bool alertKairos = true)
		{
			// The id is escaped with EscapeLongDataString before it is placed in the path. The
			// object type is inserted as its raw string.
			var path = $"/{wallObjectType}/{MoreUri.EscapeLongDataString(id)}/wall";

			var request = new FedRequestMessage(service: OnlineService.Social, path: path, session: session, scope: "social");
			request.Method = HttpMethod.Post;
			request.Parameters["text"] = message;
			request.Parameters["language"] = language;
			// TryAdd, so a null activity type is left out of the request.
			request.Parameters.TryAdd("activity_type", activityType);
			// The bool is passed as is. How it is formatted depends on TryAdd.
			request.Parameters.TryAdd("alert_kairos", alertKairos);

			return request;
		}

		/// <summary>
		/// View the posts on the wall of the object
		/// </summary>
		/// <param name="session">The session object</param>
		/// <param name="wallObjectType">The id of the wall object type (i.e groups, accounts, events)</param>
		/// <param name="id">The identifier of the of the wall object - clan id or account id</param>
		/// <param name="sortType">The way the posts are to be sorted (i.e. chronological or popularity)</param>
		/// <param name="language">The language of the post</param>
		/// <param name="limit">The limit of the posts</param>
		/// <returns>The request message</returns>
		public static FedRequestMessage ViewWall(Session session, WallObjectType wallObjectType, string id, WallSortType sortType = null, string language = null, int limit = 50)
		{
			var path = $"/{wallObjectType}/{MoreUri.EscapeLongDataString(id)}/wall";

			var request = new FedRequestMessage(service: OnlineService.Social, path: path, session: session, scope: "social");
			// When no sort type is given, it falls back to chronological, so "sort_type" is always
			// sent.
			request.Parameters.TryAdd("sort_type", sortType ?? WallSortType.Chronological);
			// The language filter is sent only when it is not null.
			request.Parameters.TryAdd("language", language);
			request.Parameters.TryAdd("limit", limit);

			return request;
		}
	}
}

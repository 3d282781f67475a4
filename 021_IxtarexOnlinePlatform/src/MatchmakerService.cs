using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Ixtarex.Logs;

namespace Ixtarex.OnlinePlatform
{
	public class MatchmakerService : Service
	{
		/// <summary>
		/// Quicks the launch.
		/// </summary>
		/// <returns>The launch.</returns>
		/// <param name="serverType">Server type.</param>
		/// <param name="ct">Ct.</param>
		public async Task<Room> QuickLaunch(string serverType, CancellationToken ct)
		{
			// Returns the room the server picked; cancellation after the response throws rather
			// than returning it.
			using(var request = MatchmakerApi.GetQuickLaunch(Session, serverType))
			{
				var resp = await JsonRequest(request, ct);
				ct.ThrowIfCancellationRequested();
				return new Room(resp.Token);
			}
		}

		/// <summary>
		/// Starts a new Automatch.
		/// </summary>
		/// <param name="serverType">Server type to desired.</param>
		/// <param name="automatcher">The automatcher to user.</param>
		/// <param name="user">User automatching.</param>
		/// <param name="timeout">Timeout value in seconds, only valid in join a room operation. Use -1 to deactivate that parameter (use default settings). Use 0 to force room creation.</param>
		/// <param name="filters">Custom filters send to the server. See documentation for more details about it.</param>
		/// <param name="score">This parameter set the user score.</param>
		/// <param name="scoreMinRange">This parameter set the user score minimal range.</param>
		/// <param name="scoreMaxRange">This parameter set the user score maximal range.</param>
		/// <param name="scoreAutomatchEnabled">Enable or disable the score based automatching. Entering a score requires setting this entry to true.</param>
		/// <param name="fill">If set to 1, causes the matchmaker to prefer rooms that have zero players in them.</param>
		/// <param name="midgameJoin">If set to 1, allows joining rooms that are already playing (in a game).</param>
		/// <param name="joins">Specifies if the user is able to join an existing room during the request. If set to -1 (default), cancels the filter (eg. the matchmaker will look and join existing rooms). Only available on the Premium match making service.</param>
		/// <param name="instant">Specifies if the server is able to create a room to this request, if no rooms are found.</param>
		/// <param name="country">Country code where the user is located (format as per ISO 3166-1 alpha-2)</param>
		/// <param name="team_room_id">In a team-based game, the ID of the room to join. This ID is obtained from the game code using CreateRoom(). In a team-based game, each room corresponds to a team. Accepted values: string of the format r####, such as r0001. </param>
		/// <param name="maxTags">Maximum number of tags to evaluate. Larger number usually means better quality results, but it will also delay responses.</param>
		/// <param name="ct">Ct.</param>
		/// <returns></returns>
		public async Task<Room> Automatch(string serverType,
			string automatcher,
			RoomUser user,
			int? timeout = null,
			Dictionary<string, object> filters = null,
			int? score = null,
			int? scoreMinRange = null,
			int? scoreMaxRange = null,
			bool? scoreAutomatchEnabled = null,
			int? fill = null,
			bool? midgameJoin = null,
			int? joins = null,
			bool? instant = null,
			string country = null,
			string team_room_id = null,
			int? maxTags = null,
			CancellationToken ct = default)
		{

			// The user is sent as its string form, and every optional value is passed on as given,
			// null included.
			using(var request =
				  MatchmakerApi.GetAutomatch(Session,
					  serverType,
					  automatcher,
					  user.ToString(),
					  timeout,
					  filters,
					  score,
					  scoreMinRange,
					  scoreMaxRange,
					  scoreAutomatchEnabled,
					  fill,
					  midgameJoin,
					  joins,
					  instant,
					  country,
					  team_room_id,
					  maxTags))
			{
				// Cancellation that arrives after the response throws OperationCanceledException.
				var resp = await JsonRequest(request, ct);
				ct.ThrowIfCancellationRequested();
				return new Room(resp.Token);
			}
		}

		/// <summary>
		/// Finds the rooms with the specified filters.
		/// </summary>
		/// <returns>The rooms.</returns>
		/// <param name="serverType">Server type.</param>
		/// <param name="filters">Custom filters to be sent to the server. Refer to doc for more details.</param>
		/// <param name="limit">Limit the number of results that get sent back.</param>
		/// <param name="ct">Ct.</param>
		public async Task<List<Room>> FindRooms(string serverType, Dictionary<string, object> filters, int limit, CancellationToken ct)
		{
			// Every failure, including cancellation and a non-array response, is logged and
			// becomes an empty list, so an empty result does not mean no rooms exist.
			try
			{
				using(var request = MatchmakerApi.FindRooms(Session, serverType, filters, limit))
				{

					var resp = await JsonRequest(request, ct);
					ct.ThrowIfCancellationRequested();
					// The whole response is logged at info level, which can be large for a big
					// limit.
					Log.Info($"[{Session?.Credential}] FindRooms response: {resp.Token}", "Online");
					JArray rooms = resp.Token as JArray;
					List<Room> ret = new List<Room>();
					foreach(var r in rooms)
					{
						ret.Add(new Room(r));
					}
					return ret;
				}
			}
			catch(System.Exception ex)
			{
				Log.Error($"[{Session?.Credential}] FindRooms failed", "Online", exception: ex);
				return new List<Room>();
			}
		}
	}
}

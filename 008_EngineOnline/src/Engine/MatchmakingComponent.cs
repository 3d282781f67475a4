/*
 * Runs automatic matchmaking for a world: options sit in nullable fields behind public properties
 * with fallback values, and are turned into a settings object that DoAutomatch passes to the
 * session's MatchmakerService. DoAutomatch can first resolve a team room, then builds settings
 * through the overridable MakeAutomatchSettings. It repeats the matchmaker call, excluding earlier
 * rooms, until AutomatchPostCondition accepts a result. The Automatch overloads instead hand the
 * work to a Connection and raise start and end events around the call. OnUpdate updates the team
 * lobby when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using EngineOnline.OnlinePlatform;

namespace EngineOnline.Engine
{
	[Ixtarex.Engine.Component("Network/Matchmaking")]
	[KeepInHeadlessMode]
	public class MatchmakingComponent : Component
	{
		/// <summary>
		/// The option fields stay null until set, so MakeAutomatchSettings passes null for anything
		/// never configured; only automatcher starts with a value.
		/// </summary>
		protected string automatcher { get; set; } = "dev";
		protected string serverType { get; set; } = null;
		protected Nullable<int> timeout { get; set; } = null;
		protected Nullable<int> joins { get; set; } = null;
		protected Nullable<int> scoreMinRange { get; set; } = null;
		protected Nullable<int> scoreMaxRange { get; set; } = null;
		protected Nullable<Boolean> scoreEnabled { get; set; } = null;
		protected Nullable<int> fill { get; set; } = null;
		protected Nullable<Boolean> midgameJoin { get; set; } = null;
		protected Nullable<Boolean> instant { get; set; } = null;
		protected string country { get; set; } = null;
		protected Lobby teamLobby = null;
		protected string teamRoomId { get; set; } = null;
		protected Nullable<int> maxTags { get; set; } = null;

		protected class AutomatchSettings
		{
			public string Automatcher { get; set; }
			public string ServerType { get; set; }
			public RoomUser RoomUser { get; set; }
			public Nullable<int> Timeout { get; set; }
			public Nullable<int> Joins { get; set; }
			public Nullable<int> Score { get; set; }
			public Nullable<int> ScoreMinRange { get; set; }
			public Nullable<int> ScoreMaxRange { get; set; }
			public Nullable<Boolean> ScoreEnabled { get; set; }
			public Nullable<int> Fill { get; set; }
			public Nullable<Boolean> MidgameJoin { get; set; }
			public Nullable<Boolean> Instant { get; set; }
			public string Country { get; set; }
			public string TeamRoomId { get; set; }
			public Nullable<int> MaxTags { get; set; }
			public Dictionary<string, Object> Filters { get; set; } = new Dictionary<string, Object>();
		}

		public string Automatcher { get { return automatcher; } set { automatcher = value; } }
		public string ServerType { get { return serverType; } set { serverType = value; } }
		/// <summary>
		/// The getters report fallback values when unset (Timeout 0, Joins 3, ScoreMaxRange 100,
		/// Fill 1, MaxTags 1), but MakeAutomatchSettings does not send these, since it copies the
		/// nullable fields.
		/// </summary>
		public int Timeout { get { return timeout ?? 0; } set { timeout = value; } }
		public int Joins { get { return joins ?? 3; } set { joins = value; } }
		public int ScoreMinRange { get { return scoreMinRange ?? 0; } set { scoreMinRange = value; } }
		public int ScoreMaxRange { get { return scoreMaxRange ?? 100; } set { scoreMaxRange = value; } }
		public Boolean ScoreEnabled { get { return scoreEnabled ?? false; } set { scoreEnabled = value; } }
		public int Fill { get { return fill ?? 1; } set { fill = value; } }
		public Boolean MidgameJoin { get { return midgameJoin ?? false; } set { midgameJoin = value; } }
		public Boolean Instant { get { return instant ?? false; } set { instant = value; } }
		public string Country { get { return country; } set { country = value; } }
		public string TeamRoomId { get { return teamRoomId; } set { teamRoomId = value; } }
		public int MaxTags { get { return maxTags ?? 1; } set { maxTags = value; } }
		protected string LogCategory { get; set; } = "Matchmaking";

		public event EventHandler StarAutomatch;
		public event EventHandler EndAutomatch;

		public async Task<Room> Automatch(Connection connection, CancellationToken ct)
		{
			// EndAutomatch is raised in the finally block, so it follows StarAutomatch even when
			// the connection call throws or is cancelled.
			try
			{
				if (StarAutomatch != null)
					StarAutomatch(this, null);
				return await connection.Automatch(ct);
			}
			finally
			{
				if (EndAutomatch != null)
					EndAutomatch(this, null);
			}
		}

		public async Task<Room> Automatch(Connection connection, string teamRoomId, CancellationToken ct)
		{
			try
			{
				if (StarAutomatch != null)
					StarAutomatch(this, null);
				return await connection.Automatch(teamRoomId, ct);
			}
			finally
			{
				if (EndAutomatch != null)
					EndAutomatch(this, null);
			}
		}

		protected async Task<Room> FindTeamRoom(Session session, string teamRoomId, CancellationToken ct)
		{
			if(!string.IsNullOrEmpty(teamRoomId))
			{
				// Looks the room up by exact id with a result limit of one; the method returns
				// null when the id is empty or nothing matches.
				var findRoomsFilters = new Dictionary<string, object> { { "id", new RoomFilter(teamRoomId, RoomFilter.OperatorEnum.Equal) } };
				var rooms = await session.GetService<MatchmakerService>().FindRooms(serverType, findRoomsFilters, 1, ct);
				ct.ThrowIfCancellationRequested();
				if(rooms != null && rooms.Any())
				{
					return rooms.First();
				}
			}
			return null;
		}

		public virtual async Task<Room> DoAutomatch(Session session, string teamRoomId, CancellationToken ct)
		{
			Room teamRoom = null;
			if(!string.IsNullOrEmpty(teamRoomId))
			{
				teamRoom = await FindTeamRoom(session, teamRoomId, ct);
			}
			var settings = await MakeAutomatchSettings(session, teamRoom, ct);

			Room room = null;
			List<string> badRooms = new List<string>();
			// Each rejected room's id is added to badRooms, and the id filter is replaced by a
			// NotEqual filter over the whole list; for example, after rejecting A and then B, the
			// next query excludes both. With the base AutomatchPostCondition returning true, the
			// loop runs once.
			do
			{
				if(room != null)
				{
					badRooms.Add(room.Id);
					settings.Filters["id"] = RoomFilter.CreateInstance(badRooms, RoomFilter.OperatorEnum.NotEqual);
				}
				room = await session.GetService<MatchmakerService>().Automatch(settings.ServerType, settings.Automatcher, settings.RoomUser, settings.Timeout, settings.Filters, settings.Score, settings.ScoreMinRange, settings.ScoreMaxRange, settings.ScoreEnabled, settings.Fill, settings.MidgameJoin, settings.Joins, settings.Instant, settings.Country, settings.TeamRoomId, settings.MaxTags, ct);
				ct.ThrowIfCancellationRequested();
			}
			while(!AutomatchPostCondition(room, teamRoom));

			return room;
		}

		/// <summary>
		/// Overridable acceptance check for a matched room; returning false makes DoAutomatch retry
		/// while excluding that room.
		/// </summary>
		protected virtual Boolean AutomatchPostCondition(Room room, Room teamRoom)
		{
			return true;
		}

		protected virtual async Task<AutomatchSettings> MakeAutomatchSettings(Session session, Room teamRoom, CancellationToken ct)
		{
			var automatchSettings = new AutomatchSettings();
			automatchSettings.RoomUser = new RoomUser(session);
			if(teamRoom != null)
			{
				automatchSettings.TeamRoomId = teamRoom.Id;
				automatchSettings.RoomUser["_teamRoomId"] = teamRoom.Id;
				// MaxTags is sent only when this session's FedId matches the team room owner's,
				// compared as strings; other members leave it null.
				if((string)session.FedId == (string)teamRoom.Owner.FedId)
				{
					automatchSettings.MaxTags = maxTags;
				}
			}
			automatchSettings.Automatcher = automatcher;
			automatchSettings.ServerType = serverType;
			automatchSettings.Timeout = timeout;
			automatchSettings.Joins = joins;
			automatchSettings.ScoreMinRange = scoreMinRange;
			automatchSettings.ScoreMaxRange = scoreMaxRange;
			automatchSettings.ScoreEnabled = scoreEnabled;
			automatchSettings.Fill = fill;
			automatchSettings.MidgameJoin = midgameJoin;
			automatchSettings.Instant = instant;
			automatchSettings.Country = country;
			// Wrapped in a task so that overrides can await service calls while building settings.
			return await Task.FromResult(automatchSettings);
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();

			// Any exception from the lobby update is discarded, so a failing lobby does not stop
			// the component update.
			if(teamLobby != null)
			{
				try
				{
					teamLobby.Update();
				}
				catch (Exception)
				{
				}
			}
		}
	}
}

/*
 * Nested types of the social component: clan member and Google achievement wrappers, clan
 * operation results that map a SocialRequestStatus onto success, time-limited clan caches, and
 * response containers. GoogleAchievementInfo owns one progression task, routes the calls it
 * receives to that task, and raises the achievement events with itself as argument. Each response
 * container starts as a failure, so a result counts as successful only after a handler sets its
 * status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Online;
using Game.Progression;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Google.Protobuf;
using Ixtarex.Rpc.Core;
using Newtonsoft.Json;

namespace Game.Social
{
	public partial class GameSocialComponent : SocialComponent, IFastAccess
	{
		public class ClanMemberInfo
		{
			public ClanMemberData Data { get; internal set; }

			public Player Player { get; private set; }

			public string FedId => Player.info.FedId;

			public bool IsLeader => Data.Rank.IsLeader;

			public ClanMemberInfo()
			{
			}

			/// <summary>
			/// Pairs the stored clan membership record with the live Player, so FedId and IsLeader
			/// read from that player and record.
			/// </summary>
			internal ClanMemberInfo(ClanMemberData data, Player player)
			{
				Data = data;
				Player = player;
			}
		}

		[Serializable]
		public class GoogleAchievementInfo : IGoogleAchievement, ITaskOwner, IDisposable
		{
			private GoogleAchievement _data;

			private PlayerProgressionComponent _owner;

			public string dataId;

			public TaskInfo task;

			/// <summary>
			/// Excluded from serialization and resolved lazily from dataId, so a deserialized
			/// instance rebuilds its achievement on first access.
			/// </summary>
			[SerializeIgnore]
			public GoogleAchievement Data => _data ?? (_data = this.dataId.ToGoogleAchievement());

			[SerializeIgnore]
			public ITask ActiveTask => task;

			public GoogleAchievementInfo()
			{
			}

			internal GoogleAchievementInfo(GoogleAchievement data, PlayerProgressionComponent owner)
			{
				SetInfo(data, owner);
			}

			/// <summary>
			/// The order matters: the task must exist before task.SetInfo runs. If TaskInfo.Create
			/// returns null, task keeps whatever value it already had.
			/// </summary>
			internal void SetInfo(GoogleAchievement data, PlayerProgressionComponent owner)
			{
				_data = data;
				_owner = owner;
				dataId = data?.Id;
				_CreateTask();
				task.SetInfo(this, _data.GetTask(), 0);
			}

			private void _CreateTask()
			{
				TaskInfo taskInfo = TaskInfo.Create(_data.GetTask());
				if (taskInfo != null)
				{
					task = taskInfo;
				}
			}

			/// <summary>
			/// Adopts the task object from other only when both have a task of the same type. That
			/// task is first updated from this one through SetFrom. In every other case the current
			/// task stays.
			/// </summary>
			internal void LoadFrom(GoogleAchievementInfo other)
			{
				if (other.task != null && task != null && other.task.type == task.type)
				{
					other.task.SetFrom(task);
					task = other.task;
				}
			}

			public void Activate()
			{
				task.Activate();
			}

			public void Deactivate()
			{
				task.Deactivate();
			}

			public void Refresh()
			{
				task.Refresh();
			}

			public void Dispose()
			{
				task.Dispose();
			}

			GameComponent ITaskOwner.Context => _owner;

			/// <summary>
			/// Built from the achievement index, so index 3 yields "GoogleAchievement_3".
			/// </summary>
			string ITaskOwner.UniqueID => $"GoogleAchievement_{_data.Index}";

			/// <summary>
			/// Achievement tasks have no predecessor, so null is returned for any task.
			/// </summary>
			ITask ITaskOwner.GetPrevious(ITask task)
			{
				return null;
			}

			void ITaskOwner.RaiseTaskProgressed(ITask task)
			{
				OurTaskProgressed?.Invoke(this);
			}

			void ITaskOwner.RaiseTaskCompleted(ITask task)
			{
				OnGoogleAchivementCompleted?.Invoke(this);
			}

			void ITaskOwner.RaiseTaskClaimed(ITask task)
			{
				OurTaskClaimed?.Invoke(this);
			}
		}

		/// <summary>
		/// A bool maps to Success or Error. Any status other than Success is reported to OpResult
		/// as a failure, so NoConnections fails but keeps its own Status.
		/// </summary>
		public class ClanOpResult : OpResult
		{
			public SocialRequestStatus Status { get; }

			public ClanOpResult(bool success = true)
				: this(success ? SocialRequestStatus.Success : SocialRequestStatus.Error)
			{
			}

			public ClanOpResult(SocialRequestStatus status)
				: base(status == SocialRequestStatus.Success)
			{
				Status = status;
			}

			/// <summary>
			/// Shared static instances, reused by every caller.
			/// </summary>
			public static readonly ClanOpResult Success = new ClanOpResult(true);

			public static readonly ClanOpResult Failure = new ClanOpResult(false);

			public static readonly ClanOpResult NoConnections = new ClanOpResult(SocialRequestStatus.NoConnections);
		}

		/// <summary>
		/// Same status-to-success mapping as ClanOpResult. The shared Success and Failure instances
		/// carry default(T) as their result.
		/// </summary>
		public class ClanOpResult<T> : OpResult<T>
		{
			public SocialRequestStatus Status { get; }

			public ClanOpResult(T result, bool success = true)
				: this(result, success ? SocialRequestStatus.Success : SocialRequestStatus.Error)
			{
			}

			public ClanOpResult(T result, SocialRequestStatus status)
				: base(result, status == SocialRequestStatus.Success)
			{
				Status = status;
			}

			public static readonly ClanOpResult<T> Success = new ClanOpResult<T>(default(T), true);

			public static readonly ClanOpResult<T> Failure = new ClanOpResult<T>(default(T), false);
		}

		/// <summary>
		/// The clan id is stale once ten minutes have passed since lastUpdate. For example, an
		/// update at time t reads as outdated once DateTime.Now passes t plus ten minutes.
		/// lastUpdate starts at ServerTime.Epoch.
		/// </summary>
		private class ClanCache
		{
			private static readonly TimeSpan CLANID_EXP_TIME = TimeSpan.FromMinutes(10.0);

			public string clanId = "";

			[JsonIgnore]
			public DateTime lastUpdate = ServerTime.Epoch;

			[JsonIgnore]
			public bool IsOutdated => lastUpdate + CLANID_EXP_TIME < System.DateTime.Now;

			[JsonIgnore]
			public ClanCachedRequests requests = new ClanCachedRequests();

			public ClanCache()
			{
				clanId = "";
				lastUpdate = ServerTime.Epoch;
				requests = new ClanCachedRequests();
			}

			/// <summary>
			/// Copies clanId and lastUpdate but shares the same ClanCachedRequests object, so
			/// changes to requests made through either cache are visible in both.
			/// </summary>
			public ClanCache(ClanCache clanCacheCopy)
			{
				clanId = clanCacheCopy.clanId;
				lastUpdate = clanCacheCopy.lastUpdate;
				requests = clanCacheCopy.requests;
			}
		}

		/// <summary>
		/// Caches join requests, invites, membership and the last request status. These expire five
		/// minutes after lastUpdate, sooner than the clan id.
		/// </summary>
		private class ClanCachedRequests
		{
			private static readonly TimeSpan REQUESTS_EXP_TIME = TimeSpan.FromMinutes(5.0);

			public List<SocialRequestObject> requests = new List<SocialRequestObject>();

			public List<SocialRequestObject> invites = new List<SocialRequestObject>();

			public bool inClan;

			[JsonIgnore]
			public bool IsOutdated => lastUpdate + REQUESTS_EXP_TIME < System.DateTime.Now;

			public SocialRequestStatus lastStatus = SocialRequestStatus.Success;

			public DateTime lastUpdate = ServerTime.Epoch;
		}

		public class SocialRequestResponse : global::Game.Online.RequestResponse
		{
			private SocialRequestStatus subStatus;

			/// <summary>
			/// Setting SubStatus also sets the base Status: Success when the enum's numeric value
			/// is zero, otherwise Failure.
			/// </summary>
			public SocialRequestStatus SubStatus
			{
				get
				{
					return subStatus;
				}
				set
				{
					subStatus = value;
					Status = ((Convert.ToInt32(subStatus) == 0) ? global::Game.Online.RequestResponse.RequestStatus.Success : global::Game.Online.RequestResponse.RequestStatus.Failure);
				}
			}
		}

		public class SocialConnectionListResponse : SocialRequestResponse
		{
			public List<SocialConnection> Connection { get; set; } = null;

			/// <summary>
			/// Status starts as Failure, so a response counts as failed until SubStatus or Status
			/// is set. The same pattern is used by the other list and notification responses.
			/// </summary>
			public SocialConnectionListResponse()
			{
				Status = RequestStatus.Failure;
			}
		}

		public class SocialRequestListResponse : SocialRequestResponse
		{
			public List<SocialRequestObject> RequestList { get; set; } = null;

			public SocialRequestListResponse()
			{
				Status = RequestStatus.Failure;
			}
		}

		public class PlayerInfoListResponse : SocialRequestResponse
		{
			public List<PlayerInfo> PlayerInfo { get; set; } = null;

			public PlayerInfoListResponse()
			{
				Status = RequestStatus.Failure;
			}
		}

		public class SendNotificationResponse : SocialRequestResponse
		{
			public SendNotificationResponse()
			{
				Status = RequestStatus.Failure;
			}
		}

		public class FriendRequestResponse
		{
			public SocialRequestResponse RequestResponse { get; set; } = new SocialRequestResponse();

			public FriendsData Friends { get; set; } = null;

			public FriendRequestResponse(SocialRequestResponse response, FriendsData friends)
			{
				RequestResponse = response;
				Friends = friends;
			}

			/// <summary>
			/// The property initializer creates a fresh SocialRequestResponse, and this constructor
			/// marks it failed. The two-argument constructor replaces that object with the given
			/// response.
			/// </summary>
			public FriendRequestResponse()
			{
				RequestResponse.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
			}
		}

		public class LeaderboardRequestResponse
		{
			public SocialRequestResponse RequestResponse { get; set; } = new SocialRequestResponse();

			public LeaderboardsData Leaderboards { get; set; } = null;

			public LeaderboardRequestResponse(SocialRequestResponse response, LeaderboardsData leaderboards)
			{
				RequestResponse = response;
				Leaderboards = leaderboards;
			}

			/// <summary>
			/// As with FriendRequestResponse, the default inner response is marked failed and
			/// Leaderboards stays null.
			/// </summary>
			public LeaderboardRequestResponse()
			{
				RequestResponse.Status = global::Game.Online.RequestResponse.RequestStatus.Failure;
			}
		}

		public class LeaderboardResponse : SocialRequestResponse
		{
			public Leaderboard.LeaderboardData Leaderboard { get; set; } = null;

			/// <summary>
			/// Leaderboard remains null and Status is Failure until the request fills them in.
			/// </summary>
			public LeaderboardResponse()
			{
				Status = RequestStatus.Failure;
			}
		}
	}
}

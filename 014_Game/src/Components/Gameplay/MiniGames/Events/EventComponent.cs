/*
 * Runs one mini-game event as a component: it finds its event data from a stored id, moves through
 * a forward-only lifecycle, keeps the score as an inventory token, and pays out compensations and
 * ranked leaderboard rewards. Data is looked up lazily from the id, and Type stays UNKNOWN until
 * that data has been loaded. SetState drives the lifecycle and calls PrepareEvent, StartEvent and
 * StopEvent for each step it passes. Inventory token changes reach _HandleScore through a handler
 * that SetState, RunEvent, OnStart and OnStop attach and detach. Subclasses plug in through the
 * virtual hooks, the score callback, Leaderboards and Tutorials.
 */
using Game.Attributes;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.MiniGameEvents;
using Game.Data.MiniGameEvents.Common;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.SemEvents;
using Game.Data.Tutorial;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Util;
using Portal.Common.IDs;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using DDNAEvent = Ixtarex.DeltaDNA.GameEvent;

namespace Game.Components.Gameplay.MiniGames.Events
{
	[Component("MiniGames/Events/", true)]
	public abstract class EventComponent :
		MiniGameComponent
	{
		#region Attr

		/// <summary>
		/// Each value is a distinct power of two, and the values rise in lifecycle order, so
		/// SetState can compare states with &lt; to reject backward moves. None is 1, not 0.
		/// </summary>
		[System.Flags]
		public enum EEventState
		{
			None = 1 << 0,
			Pending = 1 << 1,
			InProgress = 1 << 2,
			CoolOff = 1 << 3,
			Completed = 1 << 4
		}

		#endregion Attr

		#region Fields

		private string _dataId;
		private MiniGameEvent _data;
		private EEventState _state = EEventState.None;

		private System.Random _rng;

		private Token _scoreToken;
		#endregion Fields

		#region Properties

		/// <summary>
		/// The generator is created on first use and seeded from the event data, so the same seed
		/// gives the same sequence. It reads _data directly, so the data must already be set or
		/// resolved by then.
		/// </summary>
		protected System.Random Random { get { return _rng ??= new System.Random(_data.Seed); } }

		protected virtual IEnumerable<string> Leaderboards
		{
			get { return Enumerable.Empty<string>(); }
		}
		protected virtual IEnumerable<global::Game.Data.Tutorial.Tutorial> Tutorials { get { return Enumerable.Empty<global::Game.Data.Tutorial.Tutorial>(); } }

		protected virtual GameObject PurchaseOrigin
		{
			get { return Manager.GameObject; }
		}

		public virtual TycoonLootTable InjectedLoot
		{
			get { return null; }
		}

		public EventManagerComponent Manager
		{
			get { return World.GetEventMgr(); }
		}

		public MiniGameEvent Data
		{
			// Resolves the data from the stored id once and caches it. The result is null when no
			// id has been set.
			get { return _data ?? (_data = _dataId?.ToEvent(World)); }
		}

		public void RefreshData()
		{
			// Drops the cached data and looks it up again from the id, for example after the event
			// definitions change.
			_data = _dataId?.ToEvent(World);
		}

		public MiniGameEvent MiniGameData { get { return Data; } }
		/// <summary>
		/// This reads the cached field instead of Data, so it stays UNKNOWN until Data has been
		/// accessed or SetData has run.
		/// </summary>
		public EEventType Type { get { return _data?.Type ?? EEventType.UNKNOWN; } }
		public EEventState State { get { return _state; } }
		public bool IsInProgress { get { return _state == EEventState.InProgress; } }
		public bool IsInCooloff { get { return _state == EEventState.CoolOff; } }
		public string UniqueID { get { return Data.Id; } }
		/// <summary>
		/// Looks up the first token table entry with this event type and the EventScore kind, then
		/// caches it on the first access.
		/// </summary>
		public virtual Token ScoreToken { get { return _scoreToken ??= global::Game.Data.Tokens.Table.FirstOrDefault(t => t.EventType == Type && t.Type == Token.EType.EventScore); } }
		/// <summary>
		/// Yields 0 when there is no inventory or no score token.
		/// </summary>
		public virtual int Score { get { return (Inventory?.GetToken(ScoreToken)).GetValueOrDefault(); } }
		public bool CompensationsPending { get { return AddedCompensations?.Count > 0; } }
		public Game.Utils.TokenTables.BaseTokenTable AddedCompensations { get { return SavedData?.CleanUpToGivedTable; } }
		public Game.Utils.TokenTables.BaseTokenTable RemovedCompensations { get { return SavedData?.CleanUpRemovedTable; } }
		public bool LeaderboardsEnabled { get { return !string.IsNullOrEmpty(Data?.RankLeaderboardId); } }

		[TemplateOverride(true)]
		[Browsable(false)]
		public string __DataId
		{
			get { return _dataId; }
			set { _dataId = value; }
		}

		public string GlobalLeaderboard
		{
			// Builds "ev_", the lowercased type, "_", the event id, and then a suffix that depends
			// on whether the player profile is flagged as developer or cheater.
			get { return string.Concat("ev_", Type.ToString().ToLower(), "_", UniqueID, CommonIDs.GetCompatibilityString(World?.GetPlayerProfile(FedId)?.IsDeveloper == true, World?.GetPlayerProfile(FedId)?.IsCheater == true)); }
		}

		public string RankedLeaderboard
		{
			get
			{
				return Data.RankLeaderboardId;
			}
		}
		public bool RewardsPending { get { return SavedData?.HasLeaderboardToShow ?? false; } }
		/// <summary>
		/// True once the saved score reaches the minimum. For example, a score of 50 against a
		/// minimum of 50 qualifies.
		/// </summary>
		public bool IsInRankingLeaderboard { get { return LeaderboardsEnabled && SavedData != null && SavedData.Score >= SavedData.MinScoreForLeaderboard; } }
		public BaseSaveEvent SavedData { get { return Data?.SaveEvent; } }

		#endregion Properties

		#region Methods

		/// <summary>
		/// The reset runs before _data is replaced, so it zeroes the tokens of the previous event's
		/// type. If the new data has no save record yet, it attaches the player's saved event whose
		/// id matches.
		/// </summary>
		public virtual void SetData(MiniGameEvent data, bool reset = true)
		{
			if (reset) { _ResetTokens(false); }
			_data = data;
			_dataId = data.Id;

			if (Data.SaveEvent == null)
			{
				Data.SaveEvent = PlayerProfileComponent.SafeLoader.GetInst(World)?.__SavedEvents?.FirstOrDefault(se => se.Id == __DataId);
			}
		}

		/// <summary>
		/// The handler is always removed first and then re-added only for InProgress, so it is
		/// never attached twice. A request for None cleans up and resets. A request for an earlier
		/// state is ignored. A request for a later state walks each step in between. For example,
		/// moving from None to InProgress runs PrepareEvent and then StartEvent. _state already
		/// holds the target while these hooks run. Repeating the current state skips the walk but
		/// still runs the tutorial setup and RunEvent.
		/// </summary>
		internal void SetState(EEventState state)
		{
			if (Inventory != null)
			{
				Inventory.OnTokenChanged -= InvCmp_OnTokenChanged;
				if (state == EEventState.InProgress) Inventory.OnTokenChanged += InvCmp_OnTokenChanged;
			}

			if (state == EEventState.None)
			{
				CleanEvent();
				_state = EEventState.None;
				return;
			}
			if (state < _state)
			{
				return;
			}
			else if (state != _state)
			{
				var s = _state;
				_state = state;
				while (s != _state)
				{
					switch (s)
					{
						case EEventState.Pending:
							s = EEventState.InProgress;
							StartEvent();
							break;

						case EEventState.InProgress:
							s = EEventState.CoolOff;
							StopEvent();
							break;

						case EEventState.CoolOff:
							s = EEventState.Completed;
							break;

						case EEventState.None:
							s = EEventState.Pending;
							PrepareEvent();
							break;
					}
				}
			}

			if (state == EEventState.InProgress)
			{
				_TUTO_Init();
			}

			RunEvent();
		}

		/// <summary>
		/// Zeroes every token tied to this event type and passes !clear through as the third
		/// argument. Nothing happens while Type is UNKNOWN.
		/// </summary>
		protected void _ResetTokens(bool clear)
		{
			if (Type != EEventType.UNKNOWN)
			{
				var inv = Inventory;
				global::Game.Data.Tokens.Table.Where(t => t.EventType == Type).ForEach(t => inv.SetSpecialToken(t, 0, !clear));
			}
		}

		protected void ResetTokensOfType(Token.EType tokenType, bool clear)
		{
			if (Type != EEventType.UNKNOWN)
			{
				var inv = Inventory;
				global::Game.Data.Tokens.Table.Where(t => t.EventType == Type && t.Type == tokenType).ForEach(t => inv.SetSpecialToken(t, 0, !clear));
			}
		}

		protected virtual void PrepareEvent()
		{
		}

		protected virtual void StartEvent()
		{
			// Restores the score from the saved record, or 0 if there is none. The start gift is
			// given only once, because the flag is stored in the saved record.
			Inventory.SetSpecialToken(ScoreToken, SavedData?.Score ?? 0, true);

			if (SavedData?.HasGivenStartGift == false && MiniGameData?.EventStartGift?.Count > 0)
			{
				GiveStartUpGift(MiniGameData.EventStartGift);
				SavedData.HasGivenStartGift = true;
			}
		}

		private void GiveStartUpGift(List<ScaledReward> gifts)
		{
			var giftsTable = new global::Game.Utils.TokenTables.BaseTokenTable();
			// Entries without a token are skipped.
			gifts.Where(g => g.token != null).ForEach(g => giftsTable.Add(g.token, g.Quantity, false));

			var opContext = new global::Game.Components.PlayerProfile.InventoryComponent.OperationContext(
				giftsTable,
				global::Game.Components.PlayerProfile.InventoryComponent.OperationContext.EReason.SpecialEvent,
				global::Game.Components.PlayerProfile.InventoryComponent.OperationContext.EInteraction.OnlyIfError);
			Inventory.Deposit(opContext);
		}

		protected virtual void StopEvent()
		{
			_RemoveTokens();
		}

		protected virtual void CleanEvent(bool force = false)
		{
			_RemoveTokens(force);

			// Tokens are removed first, and then compensations are collected without refreshing
			// the event manager. The ranked rewards are not awaited, so CleanEvent returns before
			// they are deposited.
			if (CompensationsPending)
			{
				_CollectCompensations(false);
			}

			if (RewardsPending)
			{
				_CollectRankedRewards().FireAndForgetTask();
			}
		}

		protected virtual void RunEvent()
		{
			// Subscribing waits until the inventory has loaded. The removal before the add keeps a
			// single handler attached.
			Game.Components.PlayerProfile.InventoryComponent.SafeLoader.OnLoad(this, invCmp =>
			{
				invCmp.OnTokenChanged -= InvCmp_OnTokenChanged;
				invCmp.OnTokenChanged += InvCmp_OnTokenChanged;
			});
		}

		protected virtual void PauseEvent()
		{
		}

		protected virtual void InvCmp_OnTokenChanged(Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
		{
			// Only changes to the score token count, and only while the event is in progress, even
			// though RunEvent subscribes in every state.
			if (token == ScoreToken && IsInProgress)
			{
				_HandleScore(oldQuantity, newQuantity);
			}
		}

		protected void _HandleScore(int oldQuantity, int newQuantity)
		{
			_customHandleScore(oldQuantity, newQuantity);
		}

		protected virtual void _customHandleScore(int oldQuantity, int newQuantity)
		{
		}

		protected void AddScore(int score)
		{
			// A zero score is ignored, and so is any score once the end date has passed. For
			// example, with a score of 10, AddScore(5) sets the token to 15 and then calls
			// _HandleScore(10, 15).
			if (score != 0 && Data != null && Data.EndDate.IsFutur())
			{
				var oldScore = Score;
				Inventory.SetSpecialToken(ScoreToken, score + Score, true);
				_HandleScore(oldScore, Score);
			}
		}

		/// <summary>
		/// Unlike AddScore, this does not check the end date, and it replaces the score instead of
		/// adding to it.
		/// </summary>
		public void SetScore(int score)
		{
			if (Data != null)
			{
				var oldScore = Score;
				Inventory.SetSpecialToken(ScoreToken, score, true);
				_HandleScore(oldScore, Score);
			}
		}

		private void _RemoveTokens(bool force = false)
		{
			if (SavedData != null && Inventory != null)
			{
				SavedData.RemoveTokens(Inventory, force);
			}
		}

		private void _CollectCompensations(bool refreshEvtMgr = true)
		{
			SavedData?.CollectCompensations(Inventory, refreshEvtMgr);
		}

		public void CollectCompensations()
		{
			// Refuses before the end date or without an inventory. Otherwise it collects with the
			// default event manager refresh.
			if (Data.EndDate.IsFutur())
				RaiseGameError(new InternalGameError("Event not ended."));

			else if (Inventory == null)
				RaiseGameError(new GameError());

			else _CollectCompensations();
		}

		/// <summary>
		/// Without a given rank, it fetches the player's entry on the ranked leaderboard. A rank
		/// that cannot be parsed leaves the table empty.
		/// </summary>
		public async Task<Game.Utils.TokenTables.ITokenTable> GetRankedRewards(int? rank = null)
		{
			if (Data != null)
			{
				Components.PlayerProfile.PlayerProfileComponent player = Player;
				string id = RankedLeaderboard;
				if (player != null)
				{
					if (rank == null)
					{
						var leaderboardScore = await player.GetMyLeaderboardScore(id);
						if (leaderboardScore != null && leaderboardScore.myEntry != null)
						{
							if (int.TryParse(leaderboardScore.myEntry.Rank, out var rank_))
							{
								rank = rank_;
							}
						}
					}

					if (rank != null)
					{
						var rewardTable = new global::Game.Utils.TokenTables.BaseTokenTable();
						// The intervals are inclusive, so rank 3 matches [1, 5]. Every matching
						// interval adds its rewards, which means overlapping intervals stack.
						var rewards = Data.RankedRewards.Where(r => r.RankInterval[0] <= rank.Value && rank.Value <= r.RankInterval[1]).SelectMany(r => r.Rewards);
						rewards.ForEach(r => rewardTable.Add(r.token, r.Quantity, false));

						return rewardTable;
					}
				}
			}

			// Returned when there is no data, no player, or no usable rank.
			return global::Game.Utils.TokenTables.BaseTokenTable.Empty;
		}

		private async Task _CollectRankedRewards()
		{
			if (LeaderboardsEnabled && RewardsPending)
			{
				if (Data != null)
				{
					var rewards = await GetRankedRewards();
					if (rewards?.Count > 0)
					{
						var opContext = new global::Game.Components.PlayerProfile.InventoryComponent.OperationContext(
							rewards,
							global::Game.Components.PlayerProfile.InventoryComponent.OperationContext.EReason.SpecialEvent,
							global::Game.Components.PlayerProfile.InventoryComponent.OperationContext.EInteraction.OnlyIfError);

						Inventory?.Deposit(opContext);

						new DDNAEvent("transaction")
							.AddPlayerProgress(Player)
							.AddParam("objectName", GlobalLeaderboard)
							.AddParam("transactionType", "collectLeaderboardRewards")
							.AddParam("transactionName", "eventLeaderboard")
							.AddParam("productsSpent", new Product()).AddProduct("productsReceived", rewards)
							.Record();
					}
					// This is marked even when the reward table was empty, so an empty result is
					// never retried.
					SavedData.IsRewardClaimed = true;
				}
			}
		}

		public async Task CollectRankedRewards()
		{
			// Claiming is allowed only in CoolOff or Completed, with a saved record that has not
			// been claimed yet.
			if (!((State == EEventState.CoolOff || State == EEventState.Completed) && SavedData != null) || SavedData.IsRewardClaimed)
			{
				RaiseGameError(new InternalGameError("Rewards cannot be claimed at this time."));
				return;
			}
			if (Inventory == null)
			{
				RaiseGameError(new GameError());
				return;
			}

			await _CollectRankedRewards();
			// Sets the field directly, bypassing SetState, so no hooks or RunEvent run.
			_state = EEventState.Completed;
		}

		public override void OnStop()
		{
			// The handler is detached and the event paused only if the data was ever resolved.
			if (_data != null)
			{
				if (Inventory != null)
				{
					Inventory.OnTokenChanged -= InvCmp_OnTokenChanged;
				}
				PauseEvent();
			}

			base.OnStop();
		}

		public override void OnStart()
		{
            // Reattaches the score handler after a restart when the event is still in progress.
            if (State == EEventState.InProgress)
            {
            	Game.Components.PlayerProfile.InventoryComponent.SafeLoader.OnLoad(this, invCmp =>
            	{
					invCmp.OnTokenChanged -= InvCmp_OnTokenChanged;
					invCmp.OnTokenChanged += InvCmp_OnTokenChanged;
				});
            }

			base.OnStart();
		}

		/// <summary>
		/// Writes the event id, type, state and leaderboards to the console, then lets subclasses
		/// add their own lines.
		/// </summary>
		private void _DEBUG_Print()
		{
			System.Console.ResetColor();
			System.Console.WriteLine($"[Client] Event '{Data?.Id}' @ {this}:");
			System.Console.WriteLine($"\t        Type = {Type}");
			System.Console.WriteLine($"\t       State = {State}");
			System.Console.WriteLine($"\tLeaderboards = {string.Join(", ", Leaderboards)}");
			DEBUG_Print();
			System.Console.ResetColor();
		}
		protected virtual void DEBUG_Print()
		{
		}

		private void _TUTO_Init()
		{
			// The tutorial steps are created only once per world, because an existing "Tutorials"
			// object stops a second setup.
			if (GameObject.FindObject("Tutorials") != null)
				return;

			var tutorialsObj = GameObject.AddGameObject(null, "Tutorials", null, null, CreateOptions.None);
			tutorialsObj.SetFlag(GameObject.FlagsType.Serial, false);

			foreach (var tuto in Tutorials)
			{
				// Adds one step component for each tutorial the subclass supplies.
				var ts = tutorialsObj.AddComponent<TutorialGameStep>(tuto.TutorialID, tuto.SequenceID, tuto.TutorialID);
			}
		}
		#endregion Methods
	}
}

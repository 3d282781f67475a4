/*
 * Runs a pit-stop mini-game event in which the player picks a team and then services racers in a
 * series of timed races. Public methods such as SelectTeam, Participate, AssignResource and
 * SendRacer forward to validating remote methods. Those methods change the nested Race, Racer,
 * Resource and Requirement objects and call _ForceSync. On the server, _Update polls every race on
 * each scheduled tick to move it through its timers, and raises matching events that are forwarded
 * as remote calls carrying race, racer and resource indices. Synced state is the pit-stop state,
 * team id and a SyncList of races converted to and from SlimRace.
 */
using Game.Attributes;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.MiniGameEvents;
using Game.Data.MiniGameEvents.Common;
using Game.Data.MiniGameEvents.Extensions;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Game.Data.Extensions;
using Game.Utils.TokenTables;

namespace Game.Components.Gameplay.MiniGames.Events
{
	[Component("MiniGames/Events/")]
	public class PitStopEventComponent : EventComponent
	{
		/// <summary>
		/// Whole-event phase: SelectTeam after StartEvent, InProgress once a team is chosen,
		/// Completed after StopEvent.
		/// </summary>
		public enum EPitStopState
		{
			SelectTeam,
			InProgress,
			Completed,
		}

		/// <summary>
		/// Race lifecycle: Locked until Unlock, then Cooldown, Prepare moves it to Pending, Start
		/// to InProgress, Stop back to Cooldown for another Prepare.
		/// </summary>
		public enum ERaceState
		{
			Locked,
			Pending,
			InProgress,
			Cooldown,
		}

		/// <summary>
		/// Derived in Racer.State from its two timestamps: Serviced while a service window is set,
		/// Racing while a return time is set, LastLap when neither is.
		/// </summary>
		public enum ERacerState
		{
			Serviced,
			Racing,
			LastLap,
		}

		/// <summary>
		/// Derived from Resource.readyTime: Cooldown while a ready time is set, Ready otherwise.
		/// </summary>
		public enum EResourceState
		{
			Ready,
			Cooldown,
		}

		public delegate void PitStopHandler(PitStopEventComponent evCmp);
		public delegate void RaceHandler(IRace race);
		public delegate void RacerHandler(IRacer racer);
		public delegate void ResourceHandler(IResource resource);
		public delegate void AssignHandler(IResource resource, IRacer racer);

		private EPitStopState _state = default;
		private PitStopTeam _team = default;
		/// <summary>
		/// Null before team selection and after StopEvent; the factory lambda gives each new Race
		/// the list's current count as its index.
		/// </summary>
		private SyncList<Race, SlimRace> _races = default;

		[FastAccess] public event PitStopHandler OnTeamSelected = default;
		[FastAccess] public event RaceHandler OnRaceReady = default;
		[FastAccess] public event RaceHandler OnRaceStarted = default;
		[FastAccess] public event RaceHandler OnRaceStopped = default;
		[FastAccess] public event RacerHandler OnRacerLeftPit = default;
		[FastAccess] public event RacerHandler OnRacerReturnedToPit = default;
		[FastAccess] public event ResourceHandler OnResourceReplenished = default;
		[FastAccess] public event ResourceHandler OnResourceReplenishing = default;
		[FastAccess] public event AssignHandler OnResourceAssigned = default;
		[FastAccess] public event AssignHandler OnResourceUnassigned = default;
		/// <summary>
		/// Finds the first race whose State is InProgress; _Update services only this race.
		/// </summary>
		[FastAccess] private Race _ActiveRace => _races.FirstOrDefault(r => r.State == ERaceState.InProgress);
		[FastAccess] protected override IEnumerable<string> Leaderboards => _GetLeaderboards();

		protected PitStopParams EventParams => CommonParams as PitStopParams;
		protected PitStopProgression EventProgression => CommonProgression as PitStopProgression ?? PitStopProgression.Empty;
		public override IEnumerable<EventProgression> CommonProgressTable => PitStops.ProgressionTable;
		public IEnumerable<PitStopTeam> TeamsChoice => _GetTeamsChoice();
		public PitStopTeam SelectedTeam => _team;
		public int NumRaces => EventProgression.NumRaces;
		public int TotalNumRaces => PitStopProgression.MaxNumRaces;
		public IEnumerable<IRace> Races => _races;
		public IRace ActiveRace => _ActiveRace;
		public int NumTickets => Inventory?.GetToken(Token.EventPitStopTicketToken) ?? 0;

		/// <summary>
		/// Synced setter routes through _LoadState so a received change to InProgress raises
		/// OnTeamSelected.
		/// </summary>
		[Browsable(false), SyncManual, TemplateOverride]
		public EPitStopState __PitStopState { get => _state; set => _LoadState(value); }
		/// <summary>
		/// Synced setter resolves the id back to a team object through ToPitStopTeam.
		/// </summary>
		[Browsable(false), SyncManual, TemplateOverride]
		public string __TeamId { get => _team?.Id; set => _LoadTeam(value); }
		/// <summary>
		/// The receiving side has no list until the first non-null value arrives, so the setter
		/// creates it then, before FromSlim fills it.
		/// </summary>
		[Browsable(false), SyncManual, TemplateOverride]
		public List<SlimRace> __Races { get => _races?.ToSlim(); set { if (_races == null && value != null) _races = new SyncList<Race, SlimRace>(() => new Race(this, _races.Count)); _races?.FromSlim(value); } }

		/// <summary>
		/// Returns null for an out-of-range index, including the -1 the public wrappers pass for a
		/// null argument.
		/// </summary>
		private Race _GetRace(int raceIdx)
		{
			return raceIdx >= 0 && raceIdx < _races.Count ? _races[raceIdx] : null;
		}

		/// <summary>
		/// Only the server marks the three synced properties dirty; every server-side state change
		/// below calls it afterwards.
		/// </summary>
		private void _ForceSync()
		{
			if (IsServer)
			{
				SetSyncDirty(nameof(__PitStopState));
				SetSyncDirty(nameof(__TeamId));
				SetSyncDirty(nameof(__Races));
			}
		}

		/// <summary>
		/// Raises OnTeamSelected only when the value actually changes to InProgress, so a repeated
		/// sync of the same state stays silent.
		/// </summary>
		private void _LoadState(EPitStopState state)
		{
			if (state != _state)
			{
				_state = state;

				if (state == EPitStopState.InProgress)
				{
					OnTeamSelected?.Invoke(this);
				}
			}
		}

		private void _LoadTeam(string teamId)
		{
			_team = teamId.ToPitStopTeam();
		}

		/// <summary>
		/// Builds every race up front; for example with TotalNumRaces 5 and NumRaces 2, races 0 and
		/// 1 are unlocked and races 2 to 4 stay Locked.
		/// </summary>
		private void _InitRaces()
		{
			_races = new SyncList<Race, SlimRace>(() => new Race(this, _races.Count));

			var numRaces = NumRaces;
			var totalNumRaces = TotalNumRaces;

			for (int i = 0; i < totalNumRaces; i++)
			{
				var race = new Race(this, _races.Count);

				// Unlocking puts the race in Cooldown and calls Prepare, which makes it Pending if
				// a cost can be picked.
				if (i < numRaces)
				{
					race.Unlock();
				}

				_races.Add(race);
			}
		}

		private void _ResetRaces()
		{
		}

		private void _CleanRaces()
		{
			_races = null;
		}

		/// <summary>
		/// The polling loop runs only on the server; the client follows along through sync and the
		/// forwarded event calls.
		/// </summary>
		private void _StartUpdate()
		{
			if (IsServer)
			{
				_Update();
			}
		}

		private void _StopUpdate()
		{
			CancelUpdate(_Update);
		}

		/// <summary>
		/// Keeps polling while races are null, so the loop survives the time before a team is
		/// chosen.
		/// </summary>
		private void _Update()
		{
			if (_races == null)
			{
				ScheduleUpdate(1d, _Update);
				return;
			}

			// A Cooldown race whose EndTime has passed is offered again; if Prepare cannot pick a
			// cost it stays in Cooldown and is retried on a later tick.
			var preplist = _races.Where(r => r.State == ERaceState.Cooldown && r.EndTime.IsPast());

			foreach (var r in preplist)
			{
				r.Prepare();
				_ForceSync();

				_RaiseRaceReady(r);
			}

			var race = _ActiveRace;

			if (race != null)
			{
				// The active race continues while it still has services left or racers on track
				// and its timer runs; otherwise it stops and moves to Cooldown.
				if (race.Counter > 0 && race.EndTime.IsFutur())
				{
					_UpdateResources(race);
					_UpdateRacers(race);
				}
				else
				{
					race.Stop();
					_ForceSync();

					_RaiseRaceStopped(race);
				}
			}

			ScheduleUpdate(1d, _Update);
		}

		/// <summary>
		/// A Resource's index is its position in ResourceList, so the loop index and the index used
		/// in the raised events match.
		/// </summary>
		private void _UpdateResources(Race race)
		{
			var resources = race.ResourceList;
			var count = resources.Count;

			for (int i = 0; i < count; i++)
			{
				var res = resources[i];

				// An expired cooldown refills the resource to its data's MaxQty through Ready.
				if (res.State == EResourceState.Cooldown && res.ReadyTime.IsPast())
				{
					res.Ready();
					_ForceSync();

					_RaiseResourceReplenished(res);
				}
				else if (res.State == EResourceState.Ready && res.Quantity == 0)
				{
					// An empty resource is detached from its racer first, so that racer's
					// requirement stops filling before the cooldown starts.
					_UnassignResourceSync(res);

					res.Replenish();
					_ForceSync();

					_RaiseResourceReplenishing(res);
				}
			}
		}

		private void _UpdateRacers(Race race)
		{
			var racers = race.RacerList;
			var count = racers.Count;

			for (int i = 0; i < count; i++)
			{
				var racer = racers[i];

				// Once the return time passes, ReturnToPit opens a service window and rolls new
				// requirements and rewards.
				if (racer.State == ERacerState.Racing && racer.ReturnTime.IsPast())
				{
					racer.ReturnToPit();
					_ForceSync();

					_RaiseRacerReturnedToPit(racer);
				}
				else if (racer.State == ERacerState.Serviced && racer.Resource != null)
				{
					// Reads the requirement for the assigned resource; AssignResource only allows
					// an assignment when such a requirement exists.
					var req = racer.requirements.First(r => r.Resource == racer.Resource);

					// A full requirement releases its resource so it can be given to another
					// racer.
					if (req.Quantity == req.MaxQuantity)
					{
						_UnassignResourceSync(racer.InternalResource);
					}
				}
			}
		}

		#region RaiseRace

		private void _RaiseRaceReady(Race race) => _RaiseRaceReady(race.Index);

		/// <summary>
		/// Raises the event locally, then forwards the call with the same index so the other side
		/// resolves its own copy of the race.
		/// </summary>
		[RemoteServerClient]
		private void _RaiseRaceReady(int raceIdx)
		{
			var evRaceIdx = _GetRace(raceIdx);

			OnRaceReady?.Invoke(evRaceIdx);
			this.RemoteCall(true, nameof(_RaiseRaceReady)).CheckAndInvoke(raceIdx);
		}

		private void _RaiseRaceStopped(Race race) => _RaiseRaceStopped(race.Index);

		[RemoteServerClient]
		private void _RaiseRaceStopped(int raceIdx)
		{
			var evRaceIdx = _GetRace(raceIdx);

			OnRaceStopped?.Invoke(evRaceIdx);
			this.RemoteCall(true, nameof(_RaiseRaceStopped)).CheckAndInvoke(raceIdx);
		}

		#endregion

		#region RaiseRacer

		private void _RaiseRacerReturnedToPit(Racer racer) => _RaiseRacerReturnedToPit(racer.Race.Index, racer.Index);

		[RemoteServerClient]
		private void _RaiseRacerReturnedToPit(int raceIdx, int racerIdx)
		{
			var race = _GetRace(raceIdx);
			var evRacer = race.GetRacer(racerIdx);

			OnRacerReturnedToPit?.Invoke(evRacer);
			this.RemoteCall(true, nameof(_RaiseRacerReturnedToPit)).CheckAndInvoke(raceIdx, racerIdx);
		}

		#endregion

		#region RaiseResource

		private void _RaiseResourceReplenishing(Resource resource) => _RaiseResourceReplenishing(resource.Race.Index, resource.Index);

		[RemoteServerClient]
		private void _RaiseResourceReplenishing(int raceIdx, int resourceIdx)
		{
			var race = _GetRace(raceIdx);
			var evResource = race.GetResource(resourceIdx);

			OnResourceReplenishing?.Invoke(evResource);
			this.RemoteCall(true, nameof(_RaiseResourceReplenishing)).CheckAndInvoke(raceIdx, resourceIdx);
		}

		private void _RaiseResourceReplenished(Resource resource) => _RaiseResourceReplenished(resource.Race.Index, resource.Index);

		[RemoteServerClient]
		private void _RaiseResourceReplenished(int raceIdx, int resourceIdx)
		{
			var race = _GetRace(raceIdx);
			var evResource = race.GetResource(resourceIdx);

			OnResourceReplenished?.Invoke(evResource);
			this.RemoteCall(true, nameof(_RaiseResourceReplenished)).CheckAndInvoke(raceIdx, resourceIdx);
		}

		private void _UnassignResourceSync(Resource resource) => _UnassignResourceSync(resource.Race.Index, resource.Index);

		/// <summary>
		/// Resolves the resource by index and detaches it; unlike the other helpers it raises no
		/// remote call.
		/// </summary>
		[RemoteServerClient]
		private void _UnassignResourceSync(int raceIdx, int resourceIdx)
		{
			var race = _GetRace(raceIdx);
			var evResource = race.GetResource(resourceIdx);

			_UnassignResource(evResource);
		}

		#endregion

		/// <summary>
		/// Yields nothing while a team is still being chosen; afterwards the global board, then the
		/// ranked board and a per-team board.
		/// </summary>
		private IEnumerable<string> _GetLeaderboards()
		{
			switch (_state)
			{
				case EPitStopState.InProgress:
				case EPitStopState.Completed:
				{
					yield return GlobalLeaderboard;

					var leaderboardId = RankedLeaderboard;

					if (string.IsNullOrWhiteSpace(leaderboardId) == false)
					{
						yield return leaderboardId;

						if (_team != null)
						{
							// For example a ranked id "pitstop" and team "red" yield
							// "pitstop_team_red".
							yield return leaderboardId + "_team_" + _team.Id;
						}
					}
				}
				break;

				default: yield break;
			}
		}

		/// <summary>
		/// Seeded with Data.Seed, so each call yields the same teams in the same order, which lets
		/// _SelectTeam check a chosen id against this list.
		/// </summary>
		private IEnumerable<PitStopTeam> _GetTeamsChoice()
		{
			var parameters = PitStops.Parameters;
			var teams = PitStops.TeamsTable.ToList();
			var count = Math.Min(teams.Count, parameters.NumTeams);
			var rng = new System.Random(Data.Seed);
			var picked = new HashSet<int> { };

			for (int i = 0; i < count; i++)
			{
				var idx = rng.Next(teams.Count);

				// A repeated random index is skipped rather than redrawn.
				if (picked.Contains(idx) == false)
				{
					picked.Add(idx);

					yield return teams[idx];
				}
			}
		}

		public void SelectTeam(PitStopTeam team) => _SelectTeam(team?.Id);

		/// <summary>
		/// Rejects an unknown team or one outside TeamsChoice, and forces a sync so the caller's
		/// view is reset to the current state.
		/// </summary>
		[RemoteClientServer]
		private void _SelectTeam(string teamId)
		{
			var team = teamId.ToPitStopTeam();

			if (team == null)
			{
				RaiseGameError(new InternalGameError("Team '" + teamId + "' is invald."));
				_ForceSync();
			}
			else if (TeamsChoice.Count(t => t.Id == team.Id) == 0)
			{
				RaiseGameError(new InternalGameError("Team '" + teamId + "' is not part of the choices."));
				_ForceSync();
			}
			else
			{
				// Client Load Team Visual.
				{
					// The team visual is loaded before the remote call; a load failure raises an
					// error but does not stop the selection.
					var go = GameObject.LoadTemplate(team.TemplatePath, "Team " + team.Id);

					if (go == null)
					{
						RaiseGameError(new InternalGameError("Failed to load the team '" + team.Id + "' visual : " + team.TemplatePath + "."));
					}
				}

				// The team, the InProgress state and the freshly built races are set only when
				// CheckAndInvoke returns false.
				if (this.RemoteCall(true, nameof(_SelectTeam)).CheckAndInvoke(teamId) == false)
				{
					_team = team;
					_state = EPitStopState.InProgress;
					_InitRaces();
					_ForceSync();
				}
			}
		}

		public void Participate(IRace race) => _Participate(race?.Index ?? -1);

		/// <summary>
		/// A race can be joined only while Pending and only when an inventory exists to pay its
		/// Cost.
		/// </summary>
		[RemoteClientServer]
		private void _Participate(int raceIdx)
		{
			var race = _GetRace(raceIdx);

			if (race == null)
			{
				RaiseGameError(new GameError());
			}
			else if (race.State != ERaceState.Pending)
			{
				RaiseGameError(new GameError());
			}
			else if (Inventory == null)
			{
				RaiseGameError(new GameError());
			}
			else
			{
				// OnSuccess is passed as the completion callback, so the race starts only after
				// the withdrawal reports success.
				var operation = new InventoryComponent.OperationContext(race.Cost, InventoryComponent.OperationContext.EReason.SpecialEvent, InventoryComponent.OperationContext.EReason.UNKNOWN, InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, false, null, false, null, true, "", GameObject, null, OnSuccess);

				// A failed withdrawal returns without changes, leaving the race Pending.
				void OnSuccess(bool success)
				{
					if (success == false)
					{
						return;
					}

					race.Start();
					_ForceSync();

					OnRaceStarted?.Invoke(race);
					this.RemoteCall(true, nameof(_Participate)).CheckAndInvoke(raceIdx);
				}

				Inventory.Withdraw(operation);
			}
		}

		/// <summary>
		/// Clears both sides of the link; Racer.SetResource(null) also stops the requirement
		/// filling and saves its quantity so far.
		/// </summary>
		private void _UnassignResource(Resource resource)
		{
			var previousRacer = resource.InternalRacer;

			if (previousRacer != null)
			{
				previousRacer.SetResource(null);
				resource.SetRacer(null);

				OnResourceUnassigned?.Invoke(resource, previousRacer);
			}
		}

		private void _AssignResource(Resource resource, Racer racer)
		{
			racer.SetResource(resource);
			resource.SetRacer(racer);

			OnResourceAssigned?.Invoke(resource, racer);
		}

		/// <summary>
		/// Null arguments become -1, which the server-side checks reject as a missing race, racer
		/// or resource.
		/// </summary>
		public void AssignResource(IRacer racer, IResource resource) => _AssignResource(racer?.Race.Index ?? -1, racer?.Index ?? -1, resource?.Index ?? -1);

		/// <summary>
		/// Requires a Ready resource and a racer with an unfilled requirement for it; each failure
		/// raises an error and changes nothing.
		/// </summary>
		[RemoteClientServer]
		private void _AssignResource(int raceIdx, int racerIdx, int resourceIdx)
		{
			var race = _GetRace(raceIdx);
			var racer = race?.GetRacer(racerIdx);
			var resource = race?.GetResource(resourceIdx);

			if (race == null || racer == null || resource == null)
			{
				RaiseGameError(new GameError());
				return;
			}
			else if (resource.State != EResourceState.Ready)
			{
				RaiseGameError(new GameError());
				return;
			}

			// Racers on track or on their last lap have no requirements list here, so only
			// serviced racers pass this lookup.
			var requirement = racer.Requirements.FirstOrDefault(r => r.Resource == resource);

			if (requirement == null)
			{
				RaiseGameError(new GameError());
				return;
			}
			else if (requirement.Quantity >= requirement.MaxQuantity)
			{
				RaiseGameError(new GameError());
				return;
			}

			// The resource is detached from any racer it was on, and the racer from any resource it
			// had, before the resource is attached to the new one.
			if (racer.InternalResource != null)
			{
				_UnassignResource(racer.InternalResource);
			}
			_UnassignResource(resource);
			_AssignResource(resource, racer);
			this.RemoteCall(true, nameof(_AssignResource)).CheckAndInvoke(raceIdx, racerIdx, resourceIdx);
		}

		public void SendRacer(IRacer racer) => _SendRacer(racer?.Race.Index ?? -1, racer?.Index ?? -1);

		/// <summary>
		/// Only a racer with no assigned resource and every requirement full may leave the pit.
		/// </summary>
		[RemoteClientServer]
		private void _SendRacer(int raceIdx, int racerIdx)
		{
			var race = _GetRace(raceIdx);
			var racer = race?.GetRacer(racerIdx);

			if (race == null || racer == null)
			{
				RaiseGameError(new GameError());
			}
			else if (racer.IsReady == false)
			{
				RaiseGameError(new GameError());
			}
			else
			{
				// Uses up one service; the send that brings the counter to zero puts the racer on
				// its last lap.
				race.SendRacer(racer);

				OnRacerLeftPit?.Invoke(racer);
				this.RemoteCall(true, nameof(_SendRacer)).CheckAndInvoke(raceIdx, racerIdx);
			}
		}

		protected override void PrepareEvent()
		{
			base.PrepareEvent();
			_ForceSync();
		}

		/// <summary>
		/// Resets the phase to team selection with no team; races are created only once a team is
		/// chosen.
		/// </summary>
		protected override void StartEvent()
		{
			base.StartEvent();

			_state = EPitStopState.SelectTeam;
			_team = null;
		}

		/// <summary>
		/// Sets Completed and drops the races before syncing, so the sync carries the final state,
		/// and stops polling before the base stop runs.
		/// </summary>
		protected override void StopEvent()
		{
			_state = EPitStopState.Completed;

			_CleanRaces();
			_ForceSync();
			_StopUpdate();

			base.StopEvent();
		}

		protected override void CleanEvent()
		{
			_StopUpdate();
			base.CleanEvent();
		}

		/// <summary>
		/// Starts the server polling loop only when the base event actually ends up InProgress.
		/// </summary>
		protected override void RunEvent()
		{
			base.RunEvent();

			if (State == EEventState.InProgress)
			{
				_ResetRaces();
				_StartUpdate();
			}
		}

		/// <summary>
		/// Tracks how much of one resource a serviced racer needs, filling over time while that
		/// resource is assigned to the racer.
		/// </summary>
		[Serializable]
		public class Requirement : IRequirement
		{
			private Racer _racer = default;
			public int resourceIndex = default;
			public int maxQuantity = default;
			public int _quantity = default;
			public float difficulty = default;
			public DateTime startTime = default;
			public DateTime endTime = default;

			[SerializeIgnore] public IRacer Racer => _racer;
			/// <summary>
			/// Resolved by index through the racer's race, so it depends on SetRacer and
			/// Race.SetRace having restored the back-references after sync.
			/// </summary>
			[SerializeIgnore] public IResource Resource => _racer.Race.Resources.ElementAtOrDefault(resourceIndex);
			[SerializeIgnore] public int Quantity => _GetCurrentQuantity();
			[SerializeIgnore] public int MaxQuantity => maxQuantity;

			public Requirement()
			{
				// Required for Serializable.
			}

			/// <summary>
			/// Difficulty places the goal within the resource's range; for example goal 7 with
			/// range 5 to 10 gives (7 - 5) / (10 - 5) = 0.4.
			/// </summary>
			internal Requirement(Racer racer, Resource resource, int goalQuantity)
			{
				var data = resource.Data;

				_racer = racer;
				resourceIndex = resource.Index;
				maxQuantity = goalQuantity;
				_quantity = 0;

				difficulty = (float)(goalQuantity - data.RequirementMin) / (data.RequirementMax - data.RequirementMin);
			}

			/// <summary>
			/// While filling, counts back from the goal using the time left; for example goal 10,
			/// FillRate 2 and 2 seconds left gives 10 - 4 = 6.
			/// </summary>
			private int _GetCurrentQuantity()
			{
				if (endTime.IsFutur())
				{
					var elapsed = (endTime - ServerTime.Now).TotalSeconds;
					return maxQuantity - (int)Math.Floor(elapsed * Resource.Data.FillRate);
				}
				else if (endTime.IsValid())
				{
					return maxQuantity;
				}
				else
				{
					return _quantity;
				}
			}

			internal void SetRacer(Racer racer)
			{
				_racer = racer;
			}

			/// <summary>
			/// Schedules the end time from what is missing; for example 4 of 10 at FillRate 2 needs
			/// 6 / 2 = 3 seconds.
			/// </summary>
			internal void StartFilling()
			{
				var missing = maxQuantity - _quantity;

				startTime = ServerTime.Now;
				endTime = startTime.AddSeconds((double)missing / Resource.Data.FillRate);
			}

			/// <summary>
			/// Saves the amount reached so far before clearing the times, so a later StartFilling
			/// resumes from it.
			/// </summary>
			internal void StopFilling()
			{
				_quantity = _GetCurrentQuantity();
				startTime = endTime = ServerTime.Epoch;
			}
		}

		/// <summary>
		/// One pit resource of a race, identified by its index in the resources table, with a
		/// quantity and a cooldown before it can be used again.
		/// </summary>
		[Serializable]
		public class Resource : IResource
		{
			private Race _race = default;

			public int index = 0;
			public DateTime readyTime = default;
			public int quantity = 0;
			public int racerIndex = 0;

			[SerializeIgnore] public Racer InternalRacer => _race.GetRacer(racerIndex);

			[SerializeIgnore] public PitStopResource Data => index >= 0 && index < PitStops.ResourcesTable.Count ? PitStops.ResourcesTable[index].Data : null;
			[SerializeIgnore] public IRace Race => _race;
			[SerializeIgnore] public int Index => index;
			/// <summary>
			/// State is derived from readyTime alone; Replenish sets it and Ready clears it back to
			/// Epoch.
			/// </summary>
			[SerializeIgnore] public EResourceState State => readyTime.IsValid() ? EResourceState.Cooldown : EResourceState.Ready;
			[SerializeIgnore] public DateTime ReadyTime => readyTime;
			[SerializeIgnore] public int Quantity => quantity;
			[SerializeIgnore] public IRacer Racer => InternalRacer;

			public Resource()
			{
				// Required for Serialization.
			}

			/// <summary>
			/// Starts Ready, full at MaxQty and not attached to any racer.
			/// </summary>
			internal Resource(PitStopResource data, Race race, int index)
			{
				_race = race;
				this.index = data.Index;
				readyTime = ServerTime.Epoch;
				quantity = data.MaxQty;
				racerIndex = -1;
			}

			internal void SetRace(Race race)
			{
				_race = race;
			}

			internal void SetRacer(Racer racer)
			{
				racerIndex = racer?.Index ?? -1;
			}

			/// <summary>
			/// Starts the cooldown; the quantity is refilled only later by Ready.
			/// </summary>
			internal void Replenish()
			{
				readyTime = ServerTime.Now.AddSeconds(Data.Cooldown);
			}

			internal void Ready()
			{
				readyTime = ServerTime.Epoch;
				quantity = Data.MaxQty;
			}
		}

		/// <summary>
		/// A racer whose two timestamps define its state: timeOne is the return time while racing,
		/// and timeTwo ends the service window while in the pit.
		/// </summary>
		[Serializable]
		public class Racer : IRacer
		{
			private Race _race = default;

			public int index = 0;
			public DateTime timeOne = default;
			public DateTime timeTwo = default;
			public Dictionary<string, int> rewards = default;
			public List<Requirement> requirements = default;
			public int resourceIndex = -1;

			[SerializeIgnore] public Resource InternalResource => _race.GetResource(resourceIndex);

			[SerializeIgnore] public float Difficulty => requirements.Sum(r => r.difficulty) / requirements.Count;
			[SerializeIgnore] public IRace Race => _race;
			[SerializeIgnore] public int Index => index;
			[SerializeIgnore] public ERacerState State => timeTwo.IsValid() ? ERacerState.Serviced : timeOne.IsValid() ? ERacerState.Racing : ERacerState.LastLap;
			[SerializeIgnore] public DateTime ReturnTime => State == ERacerState.Racing ? timeOne : ServerTime.Epoch;
			/// <summary>
			/// Falls from 1 at the start of service to 0 when the window ends; for example 5
			/// seconds into a 20-second window gives 0.75.
			/// </summary>
			[SerializeIgnore] public float RewardRatio => 1 - (float)Math.Min(1, ((ServerTime.Now - timeOne).TotalMilliseconds / (timeTwo - timeOne).TotalMilliseconds));
			[SerializeIgnore] public ITokenTable Rewards => DynamicTokenTable.Create(rewards);
			[SerializeIgnore] public IEnumerable<IRequirement> Requirements => requirements;
			[SerializeIgnore] public IResource Resource => InternalResource;
			/// <summary>
			/// Requires no assigned resource, so a racer still holding a resource cannot be sent.
			/// </summary>
			[SerializeIgnore] public bool IsReady => resourceIndex == -1 && requirements.Count(r => r.Quantity < r.MaxQuantity) == 0;

			public Racer()
			{
				// Required for Serialization.
			}

			/// <summary>
			/// The last RacerDelays.Count racers start on track; for example 5 racers and 2 delays
			/// put racers 0 to 2 in the pit, racer 3 on delay 0 and racer 4 on delay 1.
			/// </summary>
			internal Racer(Race race, int racerIdx, int numRacers)
			{
				var parameters = PitStops.Parameters;

				_race = race;
				index = racerIdx;
				timeOne = ServerTime.Epoch;
				timeTwo = ServerTime.Epoch;
				resourceIndex = -1;

				// Clears requirements and rewards; on a final lap timeOne is cleared too, so the
				// racer stays in LastLap and never returns.
				if (racerIdx < numRacers - parameters.RacerDelays.Count)
				{
					ReturnToPit();
				}
				else
				{
					LeavePit(parameters.RacerDelays[racerIdx - numRacers + parameters.RacerDelays.Count]);
				}
			}

			internal void SetRace(Race race)
			{
				_race = race;
				requirements?.ForEach(r => r.SetRacer(this));
			}

			internal void LeavePit(int? delay = null, bool finalLap = false)
			{
				timeOne = finalLap == false ? ServerTime.Now.AddSeconds(delay ?? PitStops.Parameters.LapTime) : ServerTime.Epoch;
				timeTwo = ServerTime.Epoch;
				rewards = null;
				requirements = null;
			}

			internal void ReturnToPit()
			{
				// A racer that was on track keeps its scheduled return time as the start of
				// service, even if the tick came later; only a new racer uses now.
				if (timeOne.IsValid() == false)
				{
					timeOne = ServerTime.Now;
				}

				timeTwo = timeOne.AddSeconds(PitStops.Parameters.ServiceTime);

				// Next(1, 3) yields 1 or 2 requirements, capped by the number of resources.
				var numRequirement = Math.Min(Race.Event.Random.Next(1, 3), _race.ResourceList.Count);
				var picked = new HashSet<int> { };

				requirements = new List<Requirement>(numRequirement);

				for (int i = 0; i < numRequirement; i++)
				{
					var resIdx = _race.Event.Random.Next(_race.ResourceList.Count);

					// A resource already picked is drawn again by repeating this iteration, so
					// each resource appears at most once.
					if (picked.Contains(resIdx))
					{
						i--;
					}
					else
					{
						var resource = _race.ResourceList[resIdx];
						var goalQuantity = _race.Event.Random.Next(resource.Data.RequirementMin, resource.Data.RequirementMax + 1);

						picked.Add(resIdx);
						requirements.Add(new Requirement(this, resource, goalQuantity));
					}
				}
				{
					// Splits the racer's difficulty by a random share f between primary XP and
					// event XP; for example difficulty 0.5 and f 0.2 give 0.4 and 0.1, each mapped
					// into its min to max range and rounded up.
					var difficulty = Difficulty;
					var f = _race.Event.Random.NextDouble();
					var pgs = difficulty * (1 - f);
					var evd = difficulty * f;
					var parameters = PitStops.Parameters;
					var pgsXP = (pgs * (parameters.MaxRacerXP - parameters.MinRacerXP)) + parameters.MinRacerXP;
					var evdXP = (evd * (parameters.MaxRacerEventXP - parameters.MinRacerEventXP)) + parameters.MinRacerEventXP;
					var table = new DynamicTokenTable(DynamicTokenTable.EAmountType.Integer, DynamicTokenTable.EInvalidAmountAction.Refuse);

					table.FastSet(Token.PrimaryXPToken, (int)Math.Ceiling(pgsXP));
					table.FastSet(Race.Event.XPToken, (int)Math.Ceiling(evdXP));

					rewards = table.ToSlim();
				}
			}

			/// <summary>
			/// Switching resources stops the old requirement's fill, saving its progress, and
			/// starts the fill of the requirement for the new one.
			/// </summary>
			internal void SetResource(Resource newResource)
			{
				var oldResource = InternalResource;

				if (oldResource != newResource)
				{
					requirements.FirstOrDefault(req => req.Resource == oldResource)?.StopFilling();
					resourceIndex = newResource?.Index ?? -1;
					requirements.FirstOrDefault(req => req.Resource == newResource)?.StartFilling();
				}
			}
		}

		public interface IRace
		{
			PitStopEventComponent Event { get; }
			int Index { get; }
			ERaceState State { get; }
			ITokenTable Cost { get; }
			DateTime EndTime { get; }
			int Counter { get; }
			IEnumerable<IRacer> Racers { get; }
			IEnumerable<IResource> Resources { get; }
		}

		/// <summary>
		/// Holds one race's timers, service counter, racers and resources; racers and resources
		/// exist only while the race is InProgress.
		/// </summary>
		internal class Race : IRace, ISyncListItem<SlimRace>
		{
			private int _counter = 0;
			private List<Racer> _racers;
			private List<Resource> _resources;

			internal IList<Racer> RacerList => _racers;
			internal IList<Resource> ResourceList => _resources;

			public PitStopEventComponent Event { get; private set; } = default;
			public int Index { get; private set; } = default;
			public ERaceState State { get; private set; } = ERaceState.Locked;
			public ITokenTable Cost { get; private set; } = default;
			public DateTime EndTime { get; private set; } = ServerTime.Epoch;
			/// <summary>
			/// Counts services left plus racers on track, so the race keeps running while the last
			/// racers finish their laps.
			/// </summary>
			public int Counter => _counter + _racers.Count(r => r.State == ERacerState.Racing); // Should be atomic.
			public IEnumerable<IRacer> Racers => _racers;
			public IEnumerable<IResource> Resources => _resources;

			public Race(PitStopEventComponent owner, int index)
			{
				Event = owner;
				Index = index;
			}

			public Racer GetRacer(int index)
			{
				return index < 0 || index >= _racers.Count ? null : _racers[index];
			}

			public Resource GetResource(int index)
			{
				return index < 0 || index >= _resources.Count ? null : _resources[index];
			}

			internal void Unlock()
			{
				State = ERaceState.Cooldown;

				Prepare();
			}

			/// <summary>
			/// Draws the seed from the event's Random so each preparation uses a different draw.
			/// </summary>
			internal void Prepare()
			{
				var seed = Event.Random.Next();
				var pick = Event.Manager;
				var lvl = Event.Player.Level;

				// State and cost change only when a pick succeeds; otherwise the race keeps its
				// current state.
				if (pick.PickFilteredTokens(lvl, seed, out var filters, out var filteredTokens))
				{
					Cost = new DynamicTokenTable(DynamicTokenTable.EAmountType.Integer, DynamicTokenTable.EInvalidAmountAction.Refuse);
					State = ERaceState.Pending;
					EndTime = ServerTime.Epoch;
				}
			}

			/// <summary>
			/// Clears the cost, fixes the deadline and service count, and builds resources before
			/// racers, since a racer's constructor reads ResourceList.
			/// </summary>
			internal void Start()
			{
				var parameters = PitStops.Parameters;

				Cost = null;
				EndTime = ServerTime.Now.AddSeconds(parameters.RaceTime);
				_counter = parameters.NumServices;
				_racers = new List<Racer>(parameters.NumRacers);
				_resources = new List<Resource>(PitStops.ResourcesTable.Count);

				for (int i = 0, count = PitStops.ResourcesTable.Count; i < count; i++)
				{
					var data = PitStops.ResourcesTable[i].Data;

					_resources.Add(new Resource(data, this, i)); // Note: Network Sync Backup safety.
				}

				for (int i = 0, count = parameters.NumRacers; i < count; i++)
				{
					_racers.Add(new Racer(this, i, parameters.NumRacers)); // Note: Network Sync Backup safety.
				}

				State = ERaceState.InProgress;
			}

			/// <summary>
			/// Drops racers and resources and starts the cooldown after which _Update prepares the
			/// race again.
			/// </summary>
			internal void Stop()
			{
				var parameters = PitStops.Parameters;

				_racers = null;
				_resources = null;
				State = ERaceState.Cooldown;
				EndTime = ServerTime.Now.AddSeconds(parameters.RaceCooldown);
			}

			/// <summary>
			/// The counter never goes below zero, so every send after it reaches zero is also a
			/// final lap.
			/// </summary>
			internal void SendRacer(Racer racer)
			{
				if (_counter > 0)
				{
					_counter--;
				}

				racer.LeavePit(finalLap: _counter == 0);
			}

			#region ISyncListItem

			/// <summary>
			/// Reattaches each racer and resource, and each requirement, to this Race, since their
			/// index-based lookups go through it.
			/// </summary>
			public void FromSlim(SlimRace slimItem)
			{
				State = slimItem.state;
				Cost = DynamicTokenTable.Create(slimItem.cost); // Note: The table must exist in case of reconnection.
				EndTime = slimItem.endTime;
				_counter = slimItem.counter;
				_racers = slimItem.racers; // Note: Need to re-assign because not at start.
				_resources = slimItem.resources; // Note: Need to re-assign because not at start.

				_racers?.ForEach(r => r.SetRace(this));
				_resources?.ForEach(r => r.SetRace(this));
			}

			/// <summary>
			/// Passes the live racer and resource lists rather than copies.
			/// </summary>
			public SlimRace ToSlim()
			{
				return new SlimRace
				{
					state = State,
					cost = Cost?.ToSlim(),
					endTime = EndTime,
					counter = _counter,
					racers = _racers,
					resources = _resources,
				};
			}

			#endregion
		}

		/// <summary>
		/// Network form of a Race, carrying its state, cost as a dictionary, end time, counter and
		/// the racer and resource lists.
		/// </summary>
		public class SlimRace
		{
			public ERaceState state;
			public Dictionary<string, int> cost;
			public DateTime endTime;
			public int counter;
			public List<Racer> racers;
			public List<Resource> resources;
		}

		public interface IResource
		{
			PitStopResource Data { get; }
			IRace Race { get; }
			int Index { get; }
			EResourceState State { get; }
			DateTime ReadyTime { get; }
			int Quantity { get; }
			IRacer Racer { get; }
		}

		public interface IRacer
		{
			IRace Race { get; }
			int Index { get; }
			ERacerState State { get; }
			DateTime ReturnTime { get; }
			float RewardRatio { get; }
			ITokenTable Rewards { get; }
			IEnumerable<IRequirement> Requirements { get; }
			IResource Resource { get; }
			bool IsReady { get; }
		}

		public interface IRequirement
		{
			IRacer Racer { get; }
			IResource Resource { get; }
			int Quantity { get; }
			int MaxQuantity { get; }
		}
	}
}

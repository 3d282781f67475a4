/*
 * Keeps a synchronized list of emotes and hands them out to traffic vehicles, which act as
 * listeners; when a vehicle accepts or refuses, the emote becomes a reward, a trade or nothing.
 * Buildings add and remove entries through Broadcast and StopBroadcastsOf, and a loop that repeats
 * every few seconds adds generic hint, trade and rewards emotes with no broadcaster. FindEmote is
 * throttled; it filters the candidates by area, level, character, per-type caps and top priority,
 * then picks one at random from a seed. ConsumeEmote runs the action, counts the listen, sets
 * cooldowns and prunes spent entries, while ReturnEmote only frees the emote. The listen counters
 * and cooldowns live in the player profile, so they persist independently of the emote list, which
 * is saved through its slim form.
 */
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Map;
using static Game.Components.Map.TrafficComponent;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Data;
using Game.Data.Generic.Cells;
using Game.Data.Extensions;
using Game.Data.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Game.Components.Gameplay.Emotes
{
	[Aspect]
	public class EmoteManagerComponent : GameComponent, IFastAccess
	{
		/// <summary>
		/// Serializable snapshot of an EmoteInfo, written by ToSlim and read back by FromSlim;
		/// flags carries the EFlags bits as an int and listenerIdx is -1 when no vehicle holds the
		/// emote.
		/// </summary>
		[Serializable]
		public class SlimEmoteInfo
		{
			public uint id;
			public string dataId;
			public string[] messageArgs;
			public int flags;
			public int listenerIdx;
			public MapComponent.Area area;

			/// <summary>
			/// Buildings are stored by path rather than by reference, so GetBroadcaster can find
			/// them again after loading; it is null for emotes created without a broadcaster.
			/// </summary>
			public string broadcasterPath;
			/// <summary>
			/// The emote cannot be assigned before this time; ClearListener sets it when a listen
			/// is consumed.
			/// </summary>
			public DateTime nextAvailability;
			public string buildingId;
			public string buildingPath;

			/// <summary>
			/// Token tables are kept as slim entries and rebuilt with ToBaseTable in FromSlim.
			/// </summary>
			public List<SlimTokenTableEntry> costTable;
			public List<SlimTokenTableEntry> rewardsTable;
		}

		/// <summary>
		/// Bits are combined with |. Dispose sets Disposed. Reserved keeps an emote out of
		/// CanBeAssigned, so only direct assignment can use it. Consumed makes MustBeRemoved true.
		/// </summary>
		[FlagsAttribute]
		private enum EFlags
		{
			Disposed = 1 << 0,
			Reserved = 1 << 1,
			Consumed = 1 << 2,
		}

		internal delegate void TradeResultCallback(bool result);
		/// <summary>
		/// One live emote in the owner's list. The broadcaster and the listener are held through
		/// weak references that are resolved again on demand from broadcasterPath and _listenerIdx.
		/// </summary>
		internal class EmoteInfo
			: DisposableObject
			, IEmote
			, ISyncListItem<SlimEmoteInfo>
		{
			/// <summary>
			/// Value of _listenerIdx while no vehicle holds the emote; IsTaken tests against it.
			/// </summary>
			public const int INVALID_LISTENER = -1;
//////////////////////////////////////////////////////////////////////////

			private EmoteManagerComponent _owner;

			//	Basic
			private uint _id;
			private string _dataId;
			/// <summary>
			/// Filled either by Init directly or lazily from _dataId through Data; ToSlim writes
			/// _data?.Id ?? _dataId, so both routes serialize the same id.
			/// </summary>
			private Emote _data;

			//	Local-only
			private string[] _messageArgs;
			private EFlags _flags;
			private WeakRef<BuildingComponent> _broadcasterRef;

			//	Sync
			private int _listenerIdx;
			/// <summary>
			/// Cache for the vehicle at _listenerIdx. SetListener clears it and GetListener fills
			/// it again.
			/// </summary>
			private WeakRef<Vehicle> _listenerRef;
			private DateTime _nextAvailability;
			private string _buildingDataId;
			private Building _buildingData;
			private string _buildingInstPath;
			private WeakRef<BuildingComponent> _buildingInst;
			private ITokenTable _costTable;
			private ITokenTable _rewardsTable;

			public MapComponent.Area area;
			public string broadcasterPath;

			// Access
			public uint UniqueID { get { return _id; } }
			public int ListenerIdx { get { return _listenerIdx; } }

			/// <summary>
			/// Generic emotes need no broadcaster. Any other emote stays valid only while its
			/// building can still be found by path.
			/// </summary>
			public bool IsValid { get { return Data != null && !IsDisposed && (Data.IsGeneric || GetBroadcaster() != null); } }
			public bool IsDisposed { get { return (_flags & EFlags.Disposed) != 0; } }
			public bool IsReserved { get { return (_flags & EFlags.Reserved) != 0; } }
			public bool IsConsumed { get { return (_flags & EFlags.Consumed) != 0; } }

			public bool IsTaken { get { return ListenerIdx != INVALID_LISTENER; } }
			public bool IsAvailable { get { return !_nextAvailability.IsFutur(); } }
			public DateTime NextAvailTime { get { return _nextAvailability; } }
			/// <summary>
			/// All five conditions must hold. A reserved, held, spent or cooling-down emote is
			/// never offered by _FindEmote.
			/// </summary>
			public bool CanBeAssigned { get { return IsValid && !IsReserved && !IsTaken && !MustBeRemoved && IsAvailable; } }
			/// <summary>
			/// When Iterations is positive, it caps the listens per player, counted per data id and
			/// broadcaster. For example, with Iterations 3 the third consumed listen makes the
			/// counter 3 and the emote is removed. An Iterations of zero or less means no cap.
			/// </summary>
			public bool MustBeRemoved { get { return Data == null || IsConsumed || (Data.Iterations > 0 && _owner._GetListenCount(this) >= Data.Iterations); } }

			public Emote Data { get { return _data ?? (_data = _dataId.ToEmote()); } }
			public string[] MessageArgs { get { return _messageArgs; } }
			public GameObject ListenerObject { get { return GetListener()?.Visual; } }

			public Building HintBuildingData { get { return _buildingData ?? (_buildingData = _buildingDataId?.ToBuilding()); } }
			public BuildingComponent HintBuildingInst { get { return GetHintBuilding(); } }

			public ITokenTable CostTable { get { return _costTable ?? BaseTokenTable.Empty; } }
			/// <summary>
			/// A table set by SetTrade, SetRewards or FromSlim takes precedence over the data's own
			/// rewards; an empty table is the last fallback.
			/// </summary>
			public ITokenTable RewardsTable { get { return _rewardsTable ?? (ITokenTable)Data.RewardsTable ?? BaseTokenTable.Empty; } }


			/// <summary>
			/// The weak references are created empty here, so later assignments to Target never
			/// dereference null.
			/// </summary>
			public EmoteInfo(EmoteManagerComponent owner, uint id)
			{
				_owner = owner;
				_id = id;

				_broadcasterRef = new WeakRef<BuildingComponent>(null);
				_listenerIdx = INVALID_LISTENER;
				_listenerRef = new WeakRef<Vehicle>(null);
				_buildingInst = new WeakRef<BuildingComponent>(null);
			}

			/// <summary>
			/// The Disposed flag is set before the listener is detached. SetListener clears the
			/// emote on the vehicle that held it, and only then are the references dropped.
			/// </summary>
			public override void Dispose()
			{
				_flags |= EFlags.Disposed;
				SetListener(INVALID_LISTENER);

				_owner = null;

				_data = null;
				_messageArgs = null;
				_broadcasterRef = null;

				_listenerRef = null;

				base.Dispose();
			}

			public void Init(Emote data, BuildingComponent broadcaster, string[] messageArgs = null, bool reserved = false)
			{
				_data = data;
				_messageArgs = messageArgs;

				_broadcasterRef.Target = broadcaster;
				broadcasterPath = broadcaster?.Path;

				if (reserved) _flags |= EFlags.Reserved;

				ReInitArea();
			}

			/// <summary>
			/// A negative AreaRange leaves area null, so SatisfyPosition accepts any position.
			/// Otherwise the area is the broadcaster's map area extended by the range, or null when
			/// there is no broadcaster. Broadcast calls this again when the same emote is broadcast
			/// a second time.
			/// </summary>
			public void ReInitArea()
			{
				if (_data.AreaRange >= 0)
					area = GetBroadcaster()?.MapArea.ToExtended(_data.AreaRange);
			}

			public void SetReserved() { _flags |= EFlags.Reserved; }
			public void SetConsumed() { _flags |= EFlags.Consumed; }

			/// <summary>
			/// Used by Broadcast to avoid duplicates. Two emotes match only if they have the same
			/// data id, the same broadcaster path and the same arguments element by element; two
			/// null argument arrays count as equal.
			/// </summary>
			internal bool IsSame(Emote data, BuildingComponent broadcaster, string[] messageArgs)
			{
				if (data.Id != Data.Id || broadcasterPath != broadcaster?.Path)
					return false;

				if ((messageArgs == null) != (_messageArgs == null))
					return false;

				if (messageArgs != null)
				{
					if (messageArgs.Length != _messageArgs.Length)
						return false;

					for (int i = 0, max = messageArgs.Length; i < max; ++i)
						if (messageArgs[i] != _messageArgs[i])
							return false;
				}

				return true;
			}

			public bool SatisfyPosition(MapComponent.Position p)
			{
				// With no area there is no position limit.
				return area?.Contains(p) ?? true;
			}

			/// <summary>
			/// Each stored argument is replaced with its localized string before the message id is
			/// formatted with the arguments.
			/// </summary>
			public string GetMessage(string messageId)
			{
				if (_messageArgs != null)
				{
					for (int i = 0; i < _messageArgs.Length; ++i)
						_messageArgs[i] = _messageArgs[i].LocString();

					return messageId.LocString(_messageArgs);
				}
				else return messageId.LocString();
			}

			/// <summary>
			/// Lazy lookup by path from the world root. Without a path the result stays null.
			/// </summary>
			public BuildingComponent GetBroadcaster()
			{
				if (_broadcasterRef.Target == null && !string.IsNullOrWhiteSpace(broadcasterPath))
					_broadcasterRef.Target = _owner.World.Root.FindComponent<BuildingComponent>(broadcasterPath);

				return _broadcasterRef.Target;
			}

			public Vehicle GetListener()
			{
				if (_listenerRef.Target == null)
					_listenerRef.Target = _owner._GetListener(_listenerIdx);

				return _listenerRef.Target;
			}

			/// <summary>
			/// Acts only when the index changes. The previously cached vehicle loses its emote and
			/// the cache is dropped; GetListener resolves the new vehicle later.
			/// </summary>
			public void SetListener(int listenerIdx)
			{
				if (listenerIdx != _listenerIdx)
				{
					_listenerRef.Target?.SetEmote(null);

					_listenerIdx = listenerIdx;
					_listenerRef.Target = null;
				}
			}

			/// <summary>
			/// A consumed listen increments the player's counter and starts the data's cooldown,
			/// using the accepted or the refused duration depending on result. A non-consumed
			/// clear, as used by ReturnEmote, frees the emote with no count and no cooldown.
			/// </summary>
			public void ClearListener(bool isConsumed, bool result = false)
			{
				SetListener(INVALID_LISTENER);

				if (isConsumed)
				{
					_owner._IncListenCount(this);
					_nextAvailability = ServerTime.Now + (result ? Data.CooldownIfAccepted : Data.CooldownIfRefused);
				}
			}

			public BuildingComponent GetHintBuilding()
			{
				if (_buildingInst.Target == null && !string.IsNullOrWhiteSpace(_buildingInstPath))
					_buildingInst.Target = _owner.World.Root.FindComponent<BuildingComponent>(_buildingInstPath);

				return _buildingInst.Target;
			}

			/// <summary>
			/// Each cache is reset only when its key changes, so repeated calls with the same
			/// values keep the resolved building.
			/// </summary>
			public void SetHint(string dataId, string instPath)
			{
				if (dataId != _buildingDataId)
				{
					_buildingDataId = dataId;
					_buildingData = null;
				}

				if (instPath != _buildingInstPath)
				{
					_buildingInstPath = instPath;
					_buildingInst.Target = null;
				}
			}

			public void SetTrade(ITokenTable cost, ITokenTable rewards)
			{
				_costTable = cost;
				_rewardsTable = rewards;
			}

			public void SetRewards(ITokenTable rewards)
			{
				_rewardsTable = rewards;
			}

			/// <summary>
			/// SetListener is used instead of a plain assignment, so a vehicle held before the load
			/// has its emote cleared.
			/// </summary>
			public void FromSlim(SlimEmoteInfo slimItem)
			{
				_id = slimItem.id;
				_dataId = slimItem.dataId;
				_messageArgs = slimItem.messageArgs;
				_flags = (EFlags)slimItem.flags;

				area = slimItem.area;

				broadcasterPath = slimItem.broadcasterPath;
				_costTable = slimItem.costTable.ToBaseTable();
				_rewardsTable = slimItem.rewardsTable.ToBaseTable();
				_nextAvailability = slimItem.nextAvailability;

				SetListener(slimItem.listenerIdx);
				SetHint(slimItem.buildingId, slimItem.buildingPath);
			}

			public SlimEmoteInfo ToSlim()
			{
				return new SlimEmoteInfo()
				{
					id = _id,
					dataId = _data?.Id ?? _dataId,
					messageArgs = _messageArgs,
					flags = (int)_flags,

					listenerIdx = _listenerIdx,
					area = area,
					broadcasterPath = broadcasterPath,

					buildingId = _buildingDataId,
					buildingPath = _buildingInstPath,
					costTable = _costTable.ToSlim(),
					rewardsTable = _rewardsTable.ToSlim(),
					nextAvailability = _nextAvailability,
				};
			}

			public override string ToString()
			{
				return string.Format("[{0}] <{1}> : {2} ; Taken={3}", _id, _data?.Type, _dataId, IsTaken);
			}

		}

//////////////////////////////////////////////////////////////////////////

		private const int DELAY_BETWEEN_EMOTE_SEARCHES_MSEC = 1000;

//////////////////////////////////////////////////////////////////////////
#region Sync
		const int DELAY_BETWEEN_UPDATES_SEC = 5;

		/// <summary>
		/// The factory gives each new item the next unique id, and the OnItemRemoved handler
		/// disposes every item removed from the list.
		/// </summary>
		private SyncList<EmoteInfo, SlimEmoteInfo> _emotes;
		/// <summary>
		/// Pre-incremented by the factory, so the first id handed out is 1. FromSlim then
		/// overwrites ids with the saved ones.
		/// </summary>
		private uint _nextUniqueId;
		/// <summary>
		/// Shared throttle for FindEmote: searches across all vehicles run at most once per
		/// DELAY_BETWEEN_EMOTE_SEARCHES_MSEC.
		/// </summary>
		private DateTime _nextEmote;
		/// <summary>
		/// Used only for generic emote creation; assignment uses a fresh Random seeded per search.
		/// </summary>
		private Random _rng = new Random();

		/// <summary>
		/// Global hint cooldown kept in the player profile under a fixed key. The same dictionary
		/// also holds generic rewards cooldowns keyed by emote data id.
		/// </summary>
		private DateTime _NextHintEmote { get { return _GetCooldown("__hintCD"); } set { _SetCooldown("__hintCD", value); } }
		private DateTime _NextTradeEmote { get { return _GetCooldown("__tradeCD"); } set { _SetCooldown("__tradeCD", value); } }

		public IEnumerable<IEmote> Emotes { get { return _emotes; } }
		/// <summary>
		/// Serialization entry point: reads and writes the whole list in slim form.
		/// </summary>
		[Browsable(false)] public List<SlimEmoteInfo> __Emotes { get { return _emotes.ToSlim(); } set { _emotes.FromSlim(value); } }
#endregion

		public EmoteManagerComponent()
		{
			// The component becomes ready only after the scene is loaded and synchronization is
			// ready.
			ReadinessReq = EReadinessReq.SceneLoaded | EReadinessReq.SynchronizationReady;

			_emotes = new SyncList<EmoteInfo, SlimEmoteInfo>(() => new EmoteInfo(this, ++_nextUniqueId));
			_emotes.OnItemRemoved += (e) => e.Dispose();
		}

		private EmoteInfo _GetEmote(uint id)
		{
			return _emotes.FirstOrDefault(e => e.UniqueID == id);
		}

		private Vehicle _GetListener(int listenerIdx)
		{
			return World.GetTraffic()?.GetVehicle(listenerIdx);
		}

		/// <summary>
		/// The key joins the data id and the broadcaster path with "__". Emotes without a
		/// broadcaster path get null, so their listens are never counted and their Iterations limit
		/// never triggers.
		/// </summary>
		private string _GetCounterUniqueID(EmoteInfo emote)
		{
			if (emote == null
				|| emote.Data == null
				|| string.IsNullOrWhiteSpace(emote.broadcasterPath))
				return null;

			return emote.Data.Id + "__" + emote.broadcasterPath;
		}

		private int _GetListenCount(EmoteInfo emote)
		{
			string uid = _GetCounterUniqueID(emote);
			PlayerProfileComponent player = Player;

			int count;
			if (uid != null
				&& player != null
				&& player.EmoteCounters.TryGetValue(uid, out count))
				return count;

			return 0;
		}

		/// <summary>
		/// A missing key reads as 0 through TryGetValue, so the first consumed listen stores 1.
		/// </summary>
		private void _IncListenCount(EmoteInfo emote)
		{
			string uid = _GetCounterUniqueID(emote);
			PlayerProfileComponent player = Player;

			if (uid != null && player != null)
			{
				Dictionary<string, int> counters = player.EmoteCounters;
				int count;

				counters.TryGetValue(uid, out count);
				counters[uid] = count + 1;
			}
		}

		/// <summary>
		/// Unset cooldowns read as ServerTime.Epoch.
		/// </summary>
		private DateTime _GetCooldown(string cooldownId)
		{
			DateTime cooldown;
			if (!string.IsNullOrWhiteSpace(cooldownId) && Player.__EmoteCooldowns.TryGetValue(cooldownId, out cooldown))
				return cooldown;

			return ServerTime.Epoch;
		}

		private void _SetCooldown(string cooldownId, DateTime cooldown)
		{
			if (!string.IsNullOrWhiteSpace(cooldownId))
				Player.__EmoteCooldowns[cooldownId] = cooldown;
		}

		/// <summary>
		/// Fails when there is nothing to give or no inventory. Otherwise it deposits the rewards
		/// with the listener's visual as the origin and records a gift event.
		/// </summary>
		private OpResult _GiveRewards(EmoteInfo emote)
		{
			if (emote.RewardsTable.Count == 0)
				return ReturnFailure(new InternalGameError($"Emote '{emote.Data.Id}' has no rewards."));

			if (Inventory == null)
				return ReturnFailure(new GameError());

			var opContext = new InventoryComponent.OperationContext(emote.RewardsTable, InventoryComponent.OperationContext.EReason.Emotes,
				origin: emote.ListenerObject);
			Inventory.Deposit(opContext);

			_TRACK_Gift(emote.RewardsTable);

			return ReturnSuccess();
		}

		/// <summary>
		/// The withdrawal is awaited first. Rewards are deposited only when it succeeds, so a
		/// failed payment gives nothing.
		/// </summary>
		private async Task<OpResult> _DoTrade(EmoteInfo emote)
		{
			if (emote.CostTable.Count == 0)
				return ReturnFailure(new InternalGameError($"Emote '{emote.Data.Id}' has no costs."));

			if (emote.RewardsTable.Count == 0)
				return ReturnFailure(new InternalGameError($"Emote '{emote.Data.Id}' has no rewards."));

			if (Inventory == null)
				return ReturnFailure(new GameError());

			var opContext = new InventoryComponent.OperationContext(emote.CostTable, InventoryComponent.OperationContext.EReason.Emotes, origin: emote.ListenerObject);

			InventoryComponent.OperationResult opResult = await Inventory.WithdrawAsync(opContext);

			if (opResult.IsFailure)
				return ReturnFailure();

			var depositContext = new InventoryComponent.OperationContext(emote.RewardsTable, InventoryComponent.OperationContext.EReason.Emotes,
				origin: emote.ListenerObject);
			Inventory.Deposit(depositContext);

			_TRACK_Trade(emote.RewardsTable, emote.CostTable);

			return ReturnSuccess();
		}

		/// <summary>
		/// A refusal returns failure without any action. Types other than Rewards and Trade succeed
		/// with nothing given.
		/// </summary>
		private async Task<OpResult> _DoAction(EmoteInfo emote, bool result)
		{
			if (!result)
				return ReturnFailure();

			switch (emote.Data.Type)
			{
				case Emote.EType.Rewards:
					return _GiveRewards(emote);
				case Emote.EType.Trade:
					return await _DoTrade(emote);
			}

			return ReturnSuccess();
		}

		internal void Broadcast(BuildingComponent broadcaster, Emote data, string[] messageArgs = null)
		{
			if (data != null && broadcaster != null && data.IsValid)
			{
				// At most one entry exists per data, broadcaster and argument set; a repeat
				// broadcast only refreshes the area.
				EmoteInfo same = _emotes.FirstOrDefault(e => e.IsSame(data, broadcaster, messageArgs));
				if (same == null)
					_emotes.AddOne()?.Init(data, broadcaster, messageArgs);
				else same.ReInitArea();
			}
		}

		internal void StopBroadcastsOf(BuildingComponent broadcaster, Emote data)
		{
			if (data != null)
			{
				// Invalid entries are swept out at the same time as the matching ones.
				_emotes.RemoveAll(true,
					e => !e.IsValid || (e.GetBroadcaster() == broadcaster && e.Data == data));
			}
		}

		internal void StopAllBroadcastsOf(BuildingComponent broadcaster)
		{
			_emotes.RemoveAll(true,
				e => !e.IsValid || e.GetBroadcaster() == broadcaster);
		}

		/// <summary>
		/// Counts taken emotes of the type across the whole list. At the limit, that type is
		/// removed from the candidates; for example, with MaxNumTrades 1 and one trade already
		/// held, no trade can be picked.
		/// </summary>
		private IEnumerable<EmoteInfo> _CheckCountPerType(IEnumerable<EmoteInfo> emotes, int limit, Emote.EType type)
		{
			if (_emotes.Count(e => e.IsTaken && e.Data.Type == type) >= limit)
				return emotes.Where(e => e.Data.Type != type);

			return emotes;
		}

		private void _FindEmote(int listenerIdx, MapComponent.Position listenerPosition, string characterId, int seed)
		{
			// A vehicle that already holds an emote gets it pushed again instead of receiving a
			// second one.
			EmoteInfo choice = _emotes.FirstOrDefault(e => e.ListenerIdx == listenerIdx);
			if (choice != null)
			{
				_EmoteAssigned(choice.UniqueID, listenerIdx);
				return;
			}

			EmoteParameters param = Game.Data.Emotes.Params;
			// Global cap on emotes held at the same time.
			if (_emotes.Count(e => e.IsTaken) >= param.MaxNumEmotes)
				return;

			int level = Player.Level;
			IEnumerable<EmoteInfo> candidates = _emotes.Where(e => e.IsValid && e.CanBeAssigned && e.SatisfyPosition(listenerPosition) && e.Data.MinLevel <= level && level <= e.Data.MaxLevel);
			// Emotes with flavours are offered only to characters listed in their flavour table.
			candidates = candidates.Where(e => !e.Data.HasFlavours || e.Data.FlavourTable.Any(f => f.Character?.Id == characterId));
			candidates = _CheckCountPerType(candidates, param.MaxNumFlavours, Emote.EType.Flavour);
			candidates = _CheckCountPerType(candidates, param.MaxNumHints, Emote.EType.Hint);
			candidates = _CheckCountPerType(candidates, param.MaxNumRewards, Emote.EType.Rewards);
			candidates = _CheckCountPerType(candidates, param.MaxNumTrades, Emote.EType.Trade);

			// Only the candidates sharing the highest priority remain.
			int maxPriority = candidates.MaxOrDefault(e => e.Data.Priority);
			candidates = candidates.Where(e => e.Data.Priority == maxPriority);

			List<EmoteInfo> choices = candidates.ToList();
			if (choices.Count > 0)
			{
				// Seeded, so the same seed and candidate list always give the same pick.
				System.Random rng = new System.Random(seed);
				int selectedChoice = rng.Next(choices.Count);
				choice = choices[selectedChoice];
			}

			if (choice != null)
			{
				choice.SetListener(listenerIdx);
				_EmoteAssigned(choice.UniqueID, listenerIdx);
			}
		}

		/// <summary>
		/// Resolves the emote by id and pushes it to its listener vehicle through SetEmote.
		/// </summary>
		private void _EmoteAssigned(uint emoteId, int listenerIdx)
		{
			EmoteInfo emote = _GetEmote(emoteId);

			var listener = emote?.GetListener();
			listener?.SetEmote(emote);
		}

		/// <summary>
		/// Sets cooldowns across emotes. A hint starts the global hint cooldown. The default trade
		/// starts the global trade cooldown and is marked consumed so it is pruned. A generic
		/// rewards emote stores a cooldown under its data id, which _CreateGenericRewardsEmote
		/// checks before creating it again.
		/// </summary>
		private void _EmoteConsumed(EmoteInfo emote, bool result)
		{
			EmoteParameters param = Game.Data.Emotes.Params;

			if (emote.Data.Type == Emote.EType.Hint)
			{
				_NextHintEmote = ServerTime.Now + param.HintCooldown.TimeSpan;
			}
			else if (emote.Data == param.DefaultTrade)
			{
				TimeCell cooldown = result ? param.TradeCooldownIfAgreed : param.TradeCooldownIfDenied;
				_NextTradeEmote = ServerTime.Now + cooldown;
				emote.SetConsumed();
			}
			else if (emote.Data.Type == Emote.EType.Rewards && emote.Data.IsGeneric)
			{
				TimeCell cooldown = result ? emote.Data.CooldownIfAccepted : emote.Data.CooldownIfRefused;
				_SetCooldown(emote.Data.Id, ServerTime.Now + cooldown);
			}
		}

		/// <summary>
		/// The order per emote is: run the action, clear the listener (which counts the listen and
		/// sets the emote cooldown), then set the global cooldowns. Spent and invalid entries are
		/// pruned after the loop.
		/// </summary>
		private async Task _ConsumeEmote(int listenerIdx, bool result)
		{
			IEnumerable<EmoteInfo> emotes = _emotes.Where(e => e.ListenerIdx == listenerIdx);
			foreach (EmoteInfo emote in emotes)
			{
				await _DoAction(emote, result);
				emote.ClearListener(true, result);
				_EmoteConsumed(emote, result);
			}

			_emotes.RemoveAll(true, e => !e.IsValid || e.MustBeRemoved);
		}

		private void _ReturnEmote(int listenerIdx)
		{
			IEnumerable<EmoteInfo> emotes = _emotes.Where(e => e.ListenerIdx == listenerIdx);
			foreach (EmoteInfo emote in emotes)
				emote.ClearListener(false);
		}

		internal void FindEmote(Vehicle listener, Random rng = null)
		{
			// The search runs only when the shared throttle time has passed; rng only supplies the
			// seed for the pick.
			if (listener != null && !_nextEmote.IsFutur())
			{
				rng = rng ?? new Random();

				_nextEmote = ServerTime.Now.AddMilliseconds(DELAY_BETWEEN_EMOTE_SEARCHES_MSEC);
				_FindEmote(listener.Index, listener.ListenerPosition, listener.Character.Id, rng.Next());
			}
		}

		internal void ConsumeEmote(Vehicle listener, bool result)
		{
			// Runs asynchronously without awaiting the result; a null listener maps to
			// INVALID_LISTENER.
			MoreAsync.FireAndForgetTask(_ConsumeEmote(listener?.Index ?? EmoteInfo.INVALID_LISTENER, result));
		}

		internal void ReturnEmote(Vehicle listener)
		{
			_ReturnEmote(listener?.Index ?? EmoteInfo.INVALID_LISTENER);
		}

		private void _UpdateGenericEmotes()
		{
			// Reschedules itself before doing any work, so the cycle continues even while Player
			// is null.
			ScheduleUpdate(ServerTime.Now.AddSeconds(DELAY_BETWEEN_UPDATES_SEC), _UpdateGenericEmotes);

			if (Player != null)
				_CreateNewGenericEmote();
		}

		private void _CreateNewGenericEmote()
		{
			// At most one live emote may exist per generic data id, because ToDictionary throws on
			// duplicate keys. datas holds the generic entries that have no live instance.
			Dictionary<string, EmoteInfo> infos = _emotes.Where(e => e.Data.IsGeneric).ToDictionary(e => e.Data.Id, e => e);
			Dictionary<string, Emote> datas = Game.Data.Emotes.Table.Where(e => e.IsGeneric && !infos.ContainsKey(e.Id)).ToDictionary(e => e.Id, e => e);

			_CreateGenericHintEmote(infos, datas);
			_CreateGenericTradeEmote(infos, datas);
			_CreateGenericRewardsEmote(infos, datas);
		}

		private void _CreateGenericHintEmote(Dictionary<string, EmoteInfo> infos, Dictionary<string, Emote> datas)
		{
			if (!_NextHintEmote.IsFutur())
			{
				InventoryComponent inventory = Inventory;
				// A building qualifies when its hint emote is not live, it is unlocked, and the
				// player has none of it built.
				List<Building> validBuildings = Game.Data.Buildings.Table.Where(b => b.HintEmote != null
					&& b.HintEmote.Type == Emote.EType.Hint
					&& !infos.ContainsKey(b.HintEmote.Id)
					&& b.IsUnlocked(inventory)
					&& BuildingComponent.GetNumberOfBuildings(b, World, false) == 0).ToList();

				if (validBuildings.Count > 0)
				{
					Building building = validBuildings[_rng.Next(validBuildings.Count)];
					EmoteInfo emote = _emotes.AddOne();
					if (emote != null)
					{
						// The building name becomes the message argument, and the building id
						// becomes the hint.
						string[] emoteParam = new string[] { building.Name };
						emote.Init(building.HintEmote, null, emoteParam);
						emote.SetHint(building.Id, null);
					}
				}
			}
		}

		private void _CreateGenericTradeEmote(Dictionary<string, EmoteInfo> infos, Dictionary<string, Emote> datas)
		{
			EmoteParameters param = Game.Data.Emotes.Params;

			Emote tradeData;
			if (param.DefaultTrade != null
				&& param.DefaultTrade.Type == Emote.EType.Trade
				&& !_NextTradeEmote.IsFutur()
				&& datas.TryGetValue(param.DefaultTrade.Id, out tradeData))
			{
				// Only storages within StorageCount of their capacity supply tokens to trade.
				var storages = Map.GetBuildings(false).OfType<StorageComponent>().Where(s => s.TokenCount >= s.TokenCapacity - param.StorageCount);
				List<StorageToken> validTokens = storages.SelectMany(s => s.StoredTokens).Where(t => t.Token.FilterTypes.Any(f => f == Token.EFilterType.Emote)).OrderByDescending(t => t.Amount).ToList();

				StorageToken randomToken = null;
				int amount = 0;

				int totalTokens = validTokens.Sum(t => t.Amount);
				if (totalTokens > 0)
				{
					// Weighted pick by amount. For example, with amounts 30 and 10 the total is
					// 40; a roll of 35 skips the first (35 is not below 30, leaving 5) and selects
					// the second (5 is below 10).
					for (int number = _rng.Next(totalTokens), i = 0, count = validTokens.Count; i < count; ++i)
					{
						StorageToken token = validTokens[i];
						if (number < token.Amount)
						{
							randomToken = validTokens[i];
							break;
						}
						else number -= token.Amount;
					}

					// Trades a tenth of the stack, rounded up; for example, 10 gives 1 and 25
					// gives 3.
					amount = (int)Math.Ceiling(randomToken.Amount * 0.1f);
				}

				if (randomToken != null && amount > 0)
				{
					EmoteInfo emote = _emotes.AddOne();
					if (emote != null)
					{
						float converter = randomToken.Token.MaxSellPrice * param.TradeBonus;
						var rewards = new BaseTokenTable(randomToken.Token, amount);
						// The price in sell currency is rounded up. For example, an amount of 3 at
						// MaxSellPrice 5 with TradeBonus 1.5 gives ceil(22.5) = 23.
						var cost = new BaseTokenTable(randomToken.Token.SellCurrency, (int)Math.Ceiling(amount * converter));

						string[] emoteParam = new string[] { randomToken.Token.Name, randomToken.Token.SellCurrency.Name };
						emote.Init(tradeData, null, emoteParam);
						emote.SetTrade(rewards, cost);
					}
				}
			}
		}

		private void _CreateGenericRewardsEmote(Dictionary<string, EmoteInfo> infos, Dictionary<string, Emote> datas)
		{
			// With no player the level is int.MaxValue, so only entries whose MaxLevel is
			// int.MaxValue pass the filter.
			int level = Player?.Level ?? int.MaxValue;
			IEnumerable<Emote> emotes = datas.Values.Where(d => d.Type == Emote.EType.Rewards && d.RewardsTable != null && d.RewardsTable.Count > 0 && d.MaxLevel >= level);
			foreach (Emote emote in emotes)
			{
				DateTime nextAvailTime = _GetCooldown(emote.Id);
				// The emote is created when its stored cooldown is invalid or already past.
				if (!nextAvailTime.IsValid() || nextAvailTime.IsPast())
					_emotes.AddOne()?.Init(emote, null);
			}
		}

//////////////////////////////////////////////////////////////////////////
#region	Editor Method

		private void _TUTO_CreateAndAssignEmote(string emoteDataId, int listenerIdx)
		{
			Emote emote = emoteDataId.ToEmote();

			if (emote != null)
			{
				var emoteInfo = _emotes.AddOne();
				// Created as reserved, so normal assignment skips it, and it is assigned directly
				// to the given vehicle.
				emoteInfo.Init(emote, null, null, true);
				emoteInfo.SetListener(listenerIdx);

				_EmoteAssigned(emoteInfo.UniqueID, listenerIdx);
			}
		}

		internal bool TUTO_ShowEmote(string emoteDataId, string characterId, out int vehicleIdx)
		{
			// Does nothing if an emote with this data id already exists. Otherwise it reuses a
			// vehicle of that character, or spawns one when none exists or the found one already
			// holds an emote.
			if (!_emotes.Any(e => e.Data.Id == emoteDataId))
			{
				TrafficComponent traffic = World.GetTraffic();
				Character character = characterId.ToCharacter();

				if (traffic != null && character != null)
				{
					Vehicle va = traffic.Vehicles.FirstOrDefault(v => v.Character == character);
					if (va == null || va.HasEmote)
					{
						va = traffic.SpawnVehicle(character.Car, true);
					}

					if (va != null)
					{
						// Automatic emote searching is turned off so the tutorial emote stays on
						// this vehicle.
						va.DisableAutoEmote();
						_TUTO_CreateAndAssignEmote(emoteDataId, va.Index);
						vehicleIdx = va.Index;
						return true;
					}
				}
			}

			// -1 and false report that no emote was shown.
			vehicleIdx = -1;
			return false;
		}

#endregion

//////////////////////////////////////////////////////////////////////////

		protected override void OnReady()
		{
			base.OnReady();

			//	When data is reset, wait for game to be loaded first
			if (!VisitedPlayer)
				GameDataComponent.SafeLoader.OnLoad(this, cmp => { SafeLoader.RaiseLoad(this); _UpdateGenericEmotes(); });
		}

		protected override void OnUnready()
		{
			// Cancels any pending load callback and the update loop before clearing the list,
			// which disposes every emote.
			GameDataComponent.SafeLoader.CancelOnLoad(this);
			CancelUpdate(_UpdateGenericEmotes);
			SafeLoader.ClearInstance(this);

			_emotes.Clear(true);

			base.OnUnready();
		}

		private void _TRACK_Gift(ITokenTable reward)
		{
			// Records the rewards of a gift emote with the analytics component.
			if (reward != null) (DDNA.Instance as GameDDNAComponent).AddVisitorGift(reward);
		}

		private void _TRACK_Trade(ITokenTable reward, ITokenTable cost)
		{
			if (reward != null && cost != null)
			{
				// Records a trade transaction with the products spent and the products received.
				new GameEvent("transaction")
					.AddParam("transactionName", "VisitorTrade")
					.AddParam("transactionType", "TRADE")
					.AddProduct("productsSpent", cost)
					.AddProduct("productsReceived", reward)
					.Record();
			}
		}

		/// <summary>
		/// Static loader that other components use to wait until this component has finished
		/// loading.
		/// </summary>
		public static readonly SafeLoader<EmoteManagerComponent> SafeLoader = new SafeLoader<EmoteManagerComponent>();
	}
}

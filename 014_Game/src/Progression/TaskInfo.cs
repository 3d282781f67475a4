/*
 * Abstract base for every progression task. It holds the task's definition data, its owner and its
 * index, together with the stored completed and claimed flags. The owner must call SetInfo (or
 * SetFrom) before use. Activate then subscribes the subclass through OnActivate, but only if the
 * activation type suits the current scene. Progress, Complete and Claim report back to the owner
 * through its Raise methods. Complete also deactivates the task and, when the reward list is
 * empty, claims it at once. Create maps a task type to a concrete subclass, with UnknownTaskInfo
 * for any type that has no case.
 */
using System;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Data.Progression;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Util;
using Task = Game.Data.Progression.Task;

namespace Game.Progression
{
	[Serializable]
	public abstract class TaskInfo : ITask, IDisposable
	{
		#region PUBLIC API
		#region Enums
		/// <summary>
		/// Decides in which scenes a task may activate, checked against the context's VisitedPlayer
		/// flag.
		/// </summary>
		public enum EActivationType
		{
			Always,
			LocalSceneOnly,
			VisitingSceneOnly
		}
		#endregion // Enums

		#region Members

		/// <summary>
		/// Copied from the definition in SetInfo.
		/// </summary>
		public Task.EType type;

		/// <summary>
		/// Public, unlike the fields marked SerializeIgnore, so this flag is stored with the task;
		/// LoadFrom restores it together with claimed.
		/// </summary>
		public bool completed;

		public bool claimed;
		#endregion // Members

		#region Properties
		public abstract int CurrentAmount { get; }
		public abstract int TotalAmount { get; }

		public abstract string Message { get; }
		#endregion

		#region Propeties
		public ITaskOwner Owner { get { return _owner; } }

		public Task Data { get { return _data; } }

		/// <summary>
		/// Owner id, index and definition text; it throws if SetInfo has not been called.
		/// </summary>
		public string UniqueID { get { return $"{_owner.UniqueID}[{_index}] - {_data.ToString()}"; } }

		public bool Activated { get { return _activated; } }
		/// <summary>
		/// The weak reference is kept only while its target is still rooted; otherwise it is
		/// recomputed through CalcHint.
		/// </summary>
		public BuildingComponent Hint { get { return _GetHint(); } }

		/// <summary>
		/// Cached after the first non-null result; a null result is recomputed on every read.
		/// </summary>
		public Building AltHint			{ get { return this._altHint ?? (this._altHint = this.CalcAltHint()); } }

		public string FinderHint		{ get { return this._data.FinderHint; } }

		public bool IsCompleted			{ get { return this.completed; } }
		public bool IsClaimed			{ get { return this.claimed; } }

		/// <summary>
		/// Tasks with a total of zero or less count as one-off tasks.
		/// </summary>
		public virtual bool HasAmount		{ get { return this.TotalAmount > 0; } }

		public virtual EActivationType ActivationType { get { return EActivationType.LocalSceneOnly; } }
		#endregion // Properties

		#region Methods
		#region Public methods

		public void Dispose()
		{
			this._owner = null;
		}

		//------------------------------------------

		public void Activate()
		{
			// Completed tasks, tasks already active and tasks in the wrong scene are left alone,
			// so repeated calls never subscribe twice.
			if (this.IsCompleted || this._activated || !this._ShouldBeActivated())
			{
				return;
			}

			this._activated = true;
			OnActivate();
		}

		//------------------------------------------

		public void Deactivate()
		{
			if (this._activated)
			{
				this._activated = false;
				OnDeactivate();
			}
		}

		//------------------------------------------

		public void Claim()
		{
			// Only a completed, unclaimed task can be claimed, so the owner is notified at most
			// once.
			if (completed && !claimed)
			{
				this.claimed = true;
				this.Owner.RaiseTaskClaimed(this);
			}
		}

		//------------------------------------------

		public void Refresh()
		{
			// Inactive or completed tasks ignore refresh requests.
			if (this.Activated && !this.IsCompleted)
			{
				this.OnRefresh();
			}
		}
		#endregion // Public methods
		#endregion // Methods
		#endregion // PUBLIC API

		#region INTERNALS
		protected TaskInfo() : base() { }

		//------------------------------------------
		// Attributes
		[SerializeIgnore] private ITaskOwner	_owner;
		[SerializeIgnore] private Task			_data;
		[SerializeIgnore] private int			_index;

		/// <summary>
		/// Holds the hint weakly, so the task does not keep a building alive.
		/// </summary>
		[SerializeIgnore]
		private WeakRef<BuildingComponent>		_hint = new WeakRef<BuildingComponent>(null);

		[SerializeIgnore] private bool			_activated;
		[SerializeIgnore] private Building		_altHint;

		//------------------------------------------

		internal void SetInfo(ITaskOwner owner, Task taskData, int index)
		{
			// Binds runtime state from the definition and then runs OnInit; this must come before
			// Activate, which needs Owner.Context.
			this._owner		= owner;
			this._data		= taskData;
			this._index		= index;

			this.type		= taskData.Type;
			
			this.OnInit();
		}

		//------------------------------------------

		internal virtual void LoadFrom(TaskInfo other)
		{
			// Copies only the two stored flags; the owner and data must already be set.
			this.completed	= other.completed;
			this.claimed	= other.claimed;
		}

		//------------------------------------------

		internal void SetFrom(TaskInfo original)
		{
			// Moves runtime state from another instance, including cached hints, onto this one. It
			// reactivates this instance if the other one was active, but does not deactivate the
			// other.
			this._owner		= original._owner;
			this._data		= original._data;
			this._index		= original._index;
			this._hint		= original._hint;
			this._altHint	= original._altHint;

			this.OnInit();

			if (original._activated)
			{
				this.Activate();
			}
		}

		//------------------------------------------

		protected virtual void OnInit()			{}
		protected virtual void OnActivate()		{}
		protected virtual void OnDeactivate()	{}
		protected virtual void OnRefresh()		{}

		//------------------------------------------

		protected string GetLabelID(string labelId)
			=> string.IsNullOrWhiteSpace(this.Data.LabelID) ? labelId : this.Data.LabelID;

		//------------------------------------------

		protected void Progress()
		{
			// Notifies the owner without changing any state here.
			this.Owner.RaiseTaskProgressed(this);
		}

		//------------------------------------------

		protected void Complete()
		{
			// The flag check makes completion happen once. The owner hears of completion before
			// any automatic claim.
			if (this.completed == false)
			{
				this.completed = true;

				this.Owner.RaiseTaskCompleted(this);

				// A null reward list compares as false, so only an empty, non-null list triggers
				// the automatic claim.
				if (this.Data.Rewards?.Count == 0) // Nothing to claim?
				{
					this.Claim(); // Consider it already claimed.
				}

				// Unsubscribes the subclass's listeners once the goal is met.
				this.Deactivate();
			}
		}

		//------------------------------------------

		protected virtual BuildingComponent CalcHint()			{ return null; }
		protected virtual Building CalcAltHint()				{ return null;}

		/// <summary>
		/// Surplus progress past completion; zero unless a subclass tracks it.
		/// </summary>
		protected internal virtual int GetLeftover()			{ return 0; }
		protected internal virtual void SetLeftover(int leftover) { }
		#endregion // INTERNALS

		BuildingComponent _GetHint()
		{
			// A rooted cached target is returned without calling CalcHint again.
			BuildingComponent target = this._hint.Target;
			if (target != null && target.IsRooted())
			{
				return target;
			}

			return this._hint.Target = this.CalcHint();
		}

		//------------------------------------------

		bool _ShouldBeActivated()
		{
			// Without a context, no activation type allows activation.
			if (this.Owner?.Context == null)
			{
				return false;
			}

			switch (this.ActivationType)
			{
				case EActivationType.Always:		return true;
				// Local-scene tasks run only when the context is not a visited player.
				case EActivationType.LocalSceneOnly:	return !this.Owner.Context.VisitedPlayer;
				case EActivationType.VisitingSceneOnly:	return this.Owner.Context.VisitedPlayer;
			}

			// Reached only for an enum value with no case.
			return false;
		}

		//------------------------------------------

		public override string ToString()
		{
			// Lets ToString be used before SetInfo without throwing.
			if (this.Data == null)
			{
				return this.GetType().Name + " Data not set yet.";
			}

			string state = IsClaimed ? "claimed" : IsCompleted ? "completed" : "in progress";
			return $"{GetType().Name}({Data.ParamAmount} x {Data.ParamID}) : {state}";
		}

		//------------------------------------------

		public static TaskInfo Create(Task taskData)
		{
			// Each definition type maps to one concrete subclass.
			switch (taskData.Type)
			{
				case Task.EType.GetToken:
					return new GetTokenTaskInfo();

				case Task.EType.CollectToken:
					return new CollectTokenTaskInfo();
				case Task.EType.CollectTokenTimed:
					return new TimedCollectTokenTaskInfo();

				case Task.EType.CollectTokenByType:
					return new CollectTokenTypeTaskInfo();

				case Task.EType.CollectTokenByOrigin:
					return new CollectTokenOriginTaskInfo();

				case Task.EType.CollectTokenByCategory:
					return new CollectTokenCategoryTaskInfo();

				case Task.EType.ReachLevel:
					return new ReachLevelTaskInfo();

				case Task.EType.SpendToken:
					return new SpendTokenTaskInfo();

				case Task.EType.UnveilBuilding:
					return new BuildingUnveilTaskInfo();

				case Task.EType.BuildingCount:
					return new BuildingCountTaskInfo();

				case Task.EType.BuildingCountByType:
					return new BuildingTypeCountTaskInfo();

				case Task.EType.BuildingMove:
					return new BuildingMoveTaskInfo();

				case Task.EType.BuildingUpgrade:
					return new BuildingUpgradeTaskInfo();

				case Task.EType.ObstructionClear:
					return new ObstructionClearTaskInfo();

				case Task.EType.OrderDelivery:
					return new OrderDeliveryTaskInfo();
				case Task.EType.OrderTimedDelivery:
					return new OrderTimedDeliveryTaskInfo();

				case Task.EType.ShopBuy:
					return new ShopBuyTaskInfo();

				case Task.EType.ShopSpend:
					return new ShopSpendTaskInfo();

				case Task.EType.MarketBuy:
					return new MarketBuyTaskInfo();

				case Task.EType.MarketSell:
					return new MarketSellTaskInfo();
					
				case Task.EType.MarketBuyNPC:
					return new MarketBuyNPCTaskInfo();
				
				case Task.EType.MarketAdvertise:
					return new MarketAdvertiseTaskInfo();

				case Task.EType.CarUnlock:
					return new CarUnlockTaskInfo();

				case Task.EType.CarRankUp:
					return new CarRankUpTaskInfo();

				case Task.EType.CarMaxRank:
					return new CarMaxRankTaskInfo();

				case Task.EType.CarStatUp:
					return new CarStatUpTaskInfo();

				case Task.EType.CarTierUp:
					return new CarTierUpTaskInfo();

				case Task.EType.CarMaxTier:
					return new CarMaxTierTaskInfo();

				case Task.EType.EventLevelUp:
					return new EventLevelUpTaskInfo();

				case Task.EType.CompleteRace:
					return new RaceTaskInfo();

				case Task.EType.ClanJoin:
					return new ClanTaskInfo();

				case Task.EType.BuyExpansion:
					return new BuyExpansionTaskInfo();

				case Task.EType.DrawRoad:
					return new DrawRoadTaskInfo();
				case Task.EType.DailyLogin:
					return new DailyLoginTaskInfo();
				case Task.EType.ShopToken:
					return new ShopTokenTaskInfo();

				// Types with no case still yield a task that shows its ParamID and never completes
				// by itself.
				default:
					return new UnknownTaskInfo();
			}
		}

		public virtual void DEBUG_PrintConsole()
		{
			// One-off tasks print "once" instead of a count.
			Console.WriteLine("\t\t\tAmount: " + (this.HasAmount ? $"{this.CurrentAmount}/{this.TotalAmount}" : "once"))
			;
			Console.WriteLine($"\t\t\t Param: ({Data.ParamAmount}, {Data.ParamAmount2}) x {Data.ParamID}")
			;
		}
	}
}

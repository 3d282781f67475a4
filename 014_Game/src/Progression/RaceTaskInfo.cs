/*
 * Race-completion task whose progress is read from RacingProgression counters instead of being
 * stored. ParamID picks series, trial or any race, which selects both the message and which
 * completed-race counts are summed. On activation it subscribes to the reward-collected event and
 * runs the handler once, so a goal already reached completes at once. Each later reward re-checks
 * the total.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils;

namespace Game.Progression {
	[Serializable]
	public class RaceTaskInfo : TaskInfo {
		private RaceType _raceType = RaceType.Invalid;

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public enum RaceType {
			Invalid = -1,
			Serie   = 0,
			Trial   = 1,
			Any
		}

		public override int CurrentAmount => GetCurrentAmount();
		public override int TotalAmount => Data.ParamAmount;
		public override string Message => GetMessage();
		public RacingProgression Progression => Owner.Context.RacingrProgression;

		/// <summary>
		/// Parsed from ParamID on first use and reused while the stored value is not Invalid.
		/// </summary>
		private RaceType raceType {
			get {
				if (_raceType != RaceType.Invalid) return _raceType;
				Enum.TryParse(Data.ParamID, out _raceType);
				return _raceType;
			}
		}

		string GetMessage() {
			switch (raceType) {
				case RaceType.Serie:
					return GetLabelID("task.todo_complete_serie_race").LocString(TotalAmount);
				case RaceType.Trial:
					return GetLabelID("task.todo_complete_trial_race").LocString(TotalAmount);
				default:
					return GetLabelID("task.todo_complete_any_race").LocString(TotalAmount);
			}
		}

		int GetCurrentAmount() {
			switch (raceType) {
				case RaceType.Serie: return Progression?.CareerRaceCompleted ?? 0;
				case RaceType.Trial: return Progression?.TrialRaceCompleted ?? 0;
				// Any, and every other value, sums trial and career completions.
				default:             return (Progression?.TrialRaceCompleted ?? 0) + (Progression?.CareerRaceCompleted ?? 0);
			}
		}

		protected override void OnActivate() {
			base.OnActivate();
			if (Progression != null) {
				Progression.OnPostCollectRaceReward += _onRaceRewardClaimed;
			}
			_onRaceRewardClaimed(null);
		}

		protected override void OnDeactivate() {
			base.OnDeactivate();
			if (Progression != null) {
				Progression.OnPostCollectRaceReward -= _onRaceRewardClaimed;
			}
		}

		protected virtual void _onRaceRewardClaimed(Components.PlayerProfile.InventoryComponent.OperationResult result) {
			if (IsCompleted) return;
			Progress();
			if (CurrentAmount >= TotalAmount) {
				Complete();
			}
		}
	}
}

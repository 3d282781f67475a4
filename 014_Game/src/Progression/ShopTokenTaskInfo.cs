/*
 * Counts tokens spent through RacingProgression's static key-withdraw event while the task is
 * active. Only the first token entry of each operation is checked against ParamID, and its amount
 * is added.
 */
using System;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Progression;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Progression
{
    [Serializable]
    public class ShopTokenTaskInfo : TaskInfo, IDailyTask
    {
        private int counter = 0;

        [SerializeIgnore]
        public int Counter { get => counter; set => counter = value; }

        public override int CurrentAmount => counter;
        public override int TotalAmount => Data.ParamAmount;
        public override string Message => GetLabelID("task.todo_spend_keys").LocString(TotalAmount);

        protected override void OnActivate() {
            base.OnActivate();
           RacingProgression.OnWithdrawKey += _OnRaceKeySpent;
        }

        protected override void OnDeactivate() {
            RacingProgression.OnWithdrawKey -= _OnRaceKeySpent;
            base.OnDeactivate();
        }

        private void _OnRaceKeySpent(InventoryComponent.OperationContext context)
        {
            // Drops events with no context or token list, events after completion, and events
            // whose first entry's token ID differs from ParamID.
            if (context == null || IsCompleted || context.Tokens == null || context.Tokens[0] == null || context.Tokens[0].Token.ID != Data.ParamID) return;
            RaceKeySpent(context.Tokens[0].Amount);
        }

        private void RaceKeySpent(int amount)
        {
            counter += amount;
            // Example: TotalAmount 10, counter 8, spending 5 gives 13, which is cut to 10 before
            // completion.
            if (counter >= TotalAmount)
            {
                counter = TotalAmount;
                Complete();
            }
            else
            {
                Progress();
            }
        }
    }
}

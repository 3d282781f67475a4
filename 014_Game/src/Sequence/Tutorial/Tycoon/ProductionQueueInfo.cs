/*
 * Reads the production building's queue figures, exposes them as four integer results, then
 * continues through "out". Without a production component it logs an error naming the tutorial and
 * the block, and succeeds with no output.
 */
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Menus.Debug;
using Game.Utils.Extensions;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("ProductionQueueInfo", "Tutorial/Tycoon/Buildings")]
    public class ProductionQueueInfo : TycoonBlock
    {
        #region Serialise Fields
        protected Connection outpin, PickupCount, InQueueCount, IdleCount, LockedCount;
        #endregion

        #region Methods
        public ProductionQueueInfo()
        {
            this.outpin = AddOutput("out");
            this.PickupCount = AddResult("PickupCount", typeof(int));
            this.InQueueCount = AddResult("InQueueCount", typeof(int));
            this.IdleCount = AddResult("IdleCount", typeof(int));
            this.LockedCount = AddResult("LockedCount", typeof(int));
        }

        protected override void DeregisterEvents()
        {

        }

        protected override void RegisterEvents()
        {
            
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (Crafting == null)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Error, "Tutorial " + Sequence.Tutorial + ", block=" + this.GetType().Name + " : Cannot find a ProductionBuilding to execute block instruction !");

                // The flow still reports Success here, so a missing building does not halt the
                // sequence.
                r.Set(null, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
            }
            else
            {
                var inQueue = Crafting.WorkQueueCount;
                var inQueueMax = Crafting.WorkQueueCapacity;
                var inQueueMaxMax = Crafting.WorkQueueMaxCapacity;
                var pickupQueue = Crafting.PickupQueueCount;

                PickupCount.SetValue(pickupQueue, context);
                InQueueCount.SetValue(inQueue, context);
                // Free slots are the current capacity minus the queued work, and locked slots are
                // the maximum capacity minus the current capacity. For example, with 2 queued,
                // capacity 3 and maximum 5, Idle is 1 and Locked is 2.
                IdleCount.SetValue(inQueueMax - inQueue, context);
                LockedCount.SetValue(inQueueMaxMax - inQueueMax, context);

                r.Set(outpin, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
            }
        }
        #endregion
    }
}

/*
 * Inspects the building's production component once and reports whether it has work queued, items
 * waiting for pickup, or nothing at all. It listens to no events, since its register and
 * deregister hooks are empty, and the verdict is decided in a single run entered through the main
 * input. The queued and ready outputs fire only when something is linked to them, while idle fires
 * regardless of links. Once the block has finished, every later run just succeeds with no output.
 */
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Menus.Debug;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using System.Linq;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("HasTokenCrafted", "Tutorial/Tycoon")]
    public class HasTokenCrafted : TycoonBlock
    {
        #region Properties
        protected Connection queued, ready, idle;
        /// <summary>
        /// Remaining work time of the production, in seconds as returned by SmartSeconds, or 0 when
        /// there is no production component.
        /// </summary>
        protected override int CountDown => Crafting != null ? Crafting.WorkTimeLeft.SmartSeconds() : 0;
        #endregion

        #region Methods
        public HasTokenCrafted()
        {
            this.queued = AddOutput("queued");
            this.ready = AddOutput("ready");
            this.idle = AddOutput("idle");

            this.timeleft = AddResult("remaining time", typeof(int));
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

            if (HasFinished)
            {
                r.Set(null, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
            }
            else
            {
                if (input == inConnection)
                {
                    bool hasToSetFlow = false;

                    // Queued and ready are checked independently, so a factory with both queued
                    // work and pending pickups can set both outputs in the same run.
                    if (queued.Links.Any() && Crafting != null && Crafting.WorkQueueCount > 0)
                    {
                        TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "HasTokenCrafted : WorkQueue = " + Crafting.WorkQueueCount);
                        r.Set(queued, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
                        hasToSetFlow = true;
                    }

                    if (ready.Links.Any() && Crafting != null && Crafting.PickupQueueCount > 0)
                    {
                        TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "HasTokenCrafted : PickupQueue = " + Crafting.PickupQueueCount);
                        r.Set(ready, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
                        hasToSetFlow = true;
                    }

                    // Idle also covers a building with no production component, and unlike the
                    // other two outputs it does not require a link.
                    if (Crafting == null || (Crafting.PickupQueueCount == 0 && Crafting.WorkQueueCount == 0))
                    {
                        TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "HasTokenCrafted : Idle");
                        r.Set(idle, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
                        hasToSetFlow = true;
                    }

                    // If the factory is busy but neither busy output is linked, the block still
                    // reports Success, just without following any link.
                    if (!hasToSetFlow)
                    {
                        TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "HasTokenCrafted : Factory not idle but no output connection enabled.");
                        r.Set(null, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
                    }

                    // Only a run entered through the main input finishes the block; a run from any
                    // other input leaves it unfinished.
                    HasFinished = true;
                }

                if (HasFinished)
                {
                    DeregisterEvents();
                }
            }
        }
        #endregion
    }
}

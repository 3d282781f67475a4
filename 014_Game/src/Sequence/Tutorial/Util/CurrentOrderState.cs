/*
 * Sequence block that inspects the player's current order and routes the tutorial by whether the
 * inventory can fill the order's recipe. It asks the tutorial utilities on the owner for the
 * current order, its index and its state, and it waits while no order or inventory is available.
 * For an order in the Ready state it walks the recipe and stops at the first token the inventory
 * holds too little of. It publishes that entry's position on the index result.
 */
#region Using Directives

using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Sequence.Tutorial.Util;
using Game.Tutorial;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Sequences;

#endregion


namespace Game.Sequence.Tutorial.Util
{
    [SequenceBlock("CurrentOrderState", "Tutorial/Utils")]
    public class CurrentOrderState: TutorialBlock
    {
        protected ITutorialUtils Utils => Owner?.GetComponent<TutorialSequence>()?.Utils;

        private Connection inPin = null;
        private Connection missingToken = null;
        private Connection ready = null;
        private Connection notReady = null;
        private Connection index = null;
        protected Connection missingTokens;
        protected Connection no;

        public override string Text => "CurrentOrderState";

        public CurrentOrderState()
        {
            inPin = AddInput("in");
            missingToken = AddOutput("missingToken");
            ready = AddOutput("ready");
            notReady = AddOutput("notReady");
            index = AddResult("index", typeof(int));
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            OrderComponent.IOrder order = null;
            OrderComponent.EOrderState state = OrderComponent.EOrderState.Locked;
            int orderIndex = 0;
            InventoryComponent inventory = Sequence.World.GetInventory();
            
            // Missing utilities, a failed lookup, a null inventory or a null order all leave the
            // block pending, so it is polled again.
            bool found = Utils?.GetCurrentOrder(out orderIndex, out state, out order) ?? false;
            found = found && inventory != null;
            if (found && order != null)
            {
                if(state == OrderComponent.EOrderState.Ready)
                {
                    int exploreIndex = 0;
                    bool missingtoken = false;
                    // Example: for recipe entries A x2, B x5 and C x1 with only 3 B held, the walk
                    // stops at B, sets index to 1 and fires missingToken. An empty recipe goes
                    // straight to ready with index 0.
                    foreach(ITokenTableEntry tkn in order.Recipe)
                    {
                        // Setting TokenID selects which token Quantity reports, so it has to come
                        // before the comparison.
                        inventory.TokenID = tkn.Token.Id;
                        if (inventory.Quantity < tkn.Amount)
                        {
                            missingtoken = true;
                            index.SetValue(exploreIndex, context);
                            r.Set(missingToken, BehaviorTreeFlowResult.Success, completed: true);
                            break;
                        }

                        exploreIndex++;
                    }
                    if(!missingtoken)
                    {
                        index.SetValue(0, context);
                        r.Set(ready, BehaviorTreeFlowResult.Success, completed: true);
                    }
                }
                else
                {
                    r.Set(notReady, BehaviorTreeFlowResult.Success, completed: true);
                }
            }
            else
            {
                r.setPending();
            }
            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
        }

    }

}

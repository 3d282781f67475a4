/*
 * Although it is labelled as a requirement, this block writes to the building's inventory. It sets
 * the token kind and raises the quantity to at least the configured amount, then routes to "done".
 * If the building has no FedId or no inventory, it routes to "error" instead and stays unfinished,
 * so it can run again.
 */
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("Require", "Tutorial/Tycoon/Inventory")]
    public class InventoryBlock : TycoonBlock
    {
        protected Connection done, failed;
        private InventoryComponent Inventory => Building?.Inventory;

        /// <summary>
        /// Lists only tokens whose data scope is active, sorted by Id, with the Id as both key and
        /// value.
        /// </summary>
        public Dictionary<string, object> tokens_choice => GetTokens().Where(b => b.IsDataScopeActive).OrderBy(b => b.Id).ToDictionary(b => b.Id, b => (object)b.Id);

        [Choice("tokens_choice")]
        [BlockProperty(), Category("002.Meta"), DisplayName("Token")]
        public string TokenName { get; protected set; } = "Token";

        [DisplayName("Required quantity"), Category("002.Meta"), BlockProperty]
        public int TokenValue { get; protected set; } = 0;

        public override string Text => tokens_choice.ContainsValue(TokenName) ? string.Format("Require {0} {1}", TokenValue, TokenName) : this.GetType().Name;

        public InventoryBlock()
        {
            this.done = AddOutput("done");
            this.failed = AddOutput("error");
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);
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
                if (Building?.FedId != null
                    && Inventory != null)
                {
                    // The token kind is overwritten, whatever it held before.
                    Inventory.TokenID = TokenName;
                    // The quantity is only ever raised, never lowered: with TokenValue 5, a
                    // quantity of 3 becomes 5 and a quantity of 8 stays 8.
                    if (Inventory.Quantity < TokenValue)
                    {
                        Inventory.Quantity = TokenValue;
                    }
                    HasFinished = true;
                }
                // Progress tracking reports Finished on the error path as well as on success.
                this.Flow.ProgressionTracking__dbg(Game.Tutorial.ProgressionState.Finished, this.Sequence, this);
                r.Set(HasFinished ? done : failed, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
                if (HasFinished)
                {
                    DeregisterEvents();
                }
            }
        }

        protected override void DeregisterEvents()
        {
            
        }

        protected override void RegisterEvents()
        {
            
        }
    }
}

/*
 * Checks whether the player's inventory holds at least a set quantity of a chosen token and
 * continues through "yes" or "no". It needs a valid FedId and an inventory on the sequence;
 * without them it leaves with no pin. No finished latch is set, so each run checks again.
 */
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Utils;
using Game.Data;
using Game.Tutorial;
using Game.Menus.Debug;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data.Tutorial;
using Game.Components.PlayerProfile;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlockAttribute("Has", "Tutorial/Tycoon/Inventory")]
    public class InventoryContentBlock : TycoonBlock
    {

        /// <summary>
        /// Editor choice list of token ids whose data scope is active, sorted by id and mapped id
        /// to id.
        /// </summary>
        public Dictionary<string, object> tokens_choice => GetTokens().Where(b => b.IsDataScopeActive).OrderBy(b => b.Id).ToDictionary(b => b.Id, b => b.Id as object);

        [DisplayName("Token")]
        [Choice("tokens_choice")]
        [Category("002.Meta")]
        [BlockPropertyAttribute()]
        public string TokenName { get; protected set; } = "Token";

        [DisplayName("Required quantity")]
        [Category("002.Meta")]
        [BlockPropertyAttribute()]
        public int TokenValue { get; protected set; } = 0;
        
        protected Connection yes;
        protected Connection no;

        /// <summary>
        /// The label shows the required quantity and token only when the token is in the current
        /// choice list; otherwise it shows the class name.
        /// </summary>
        public override string Text => tokens_choice.ContainsValue(this.TokenName) ? string.Format("Has {0} {1}", this.TokenValue, this.TokenName) : this.GetType().Name;

        public InventoryContentBlock()
        {
            this.yes = this.AddOutput("yes");
            this.no = this.AddOutput("no");
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);
            
            if (this.Sequence?.FedId?.IsValid == true && this.Sequence?.Inventory != null)
            {
                // The inventory is pointed at this block's token before Quantity is read, and this
                // block does not restore the previous TokenID afterwards.
                this.Sequence.Inventory.TokenID = this.TokenName;

                // Reaching the quantity exactly passes: with a required 3 and a quantity of 3 the
                // block takes "yes"; a required value of 0 passes whenever the inventory is
                // present.
                if(this.Sequence.Inventory.Quantity < this.TokenValue)
                {
                    this.Flow.ProgressionTracking__dbg(ProgressionState.Finished, this.Sequence, this);
                    r.Set(this.no, BehaviorTreeFlowResult.Failure);
                }
                else
                {
                    this.Flow.ProgressionTracking__dbg(ProgressionState.Finished, this.Sequence, this);
                    r.Set(this.yes, BehaviorTreeFlowResult.Failure);
                }
            }
            else
            {
                r.Set((Connection)null, BehaviorTreeFlowResult.Failure);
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

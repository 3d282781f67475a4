/*
 * Adds a fixed amount of one token to the current building's inventory when the sequence reaches
 * this block, then routes to "done" or "error" depending on whether the deposit succeeded. The
 * token and the amount are editor properties. The token list offered in the editor comes from
 * tokens_choice, which also decides whether the block's label shows the deposit or falls back to
 * the type name.
 */
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static Game.Components.PlayerProfile.InventoryComponent.OperationContext;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("DepositToken", "Tutorial/Tycoon/Inventory")]
    public class DepositTokenBlock : TycoonBlock
    {
        protected Connection done, failed;
        private InventoryComponent Inventory => Building?.Inventory;

        /// <summary>
        /// Only tokens whose data scope is active are listed, sorted by Id, with the Id used as
        /// both key and value.
        /// </summary>
        public Dictionary<string, object> tokens_choice => GetTokens().Where(b => b.IsDataScopeActive).OrderBy(b => b.Id).ToDictionary(b => b.Id, b => (object)b.Id);

        [DisplayName("Token")]
        [Category("002.Meta")]
        [BlockProperty]
        [Choice("tokens_choice")]
        public string TokenName { get; protected set; } = "Token";

        [DisplayName("Quantity to add")]
        [Category("002.Meta")]
        [BlockProperty]
        public int TokenValue { get; protected set; } = 0;

        /// <summary>
        /// With TokenName "Wood" in the list and TokenValue 5 the label reads "Deposit 5 Wood"; a
        /// name not in the list shows the class name instead.
        /// </summary>
        public override string Text => tokens_choice.ContainsValue(TokenName) ? string.Format("Deposit {0} {1}", TokenValue, TokenName) : this.GetType().Name;

        public DepositTokenBlock()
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

            // The deposit is tagged with the tutorial reason, and its bool result alone picks the
            // output.
            var result = Inventory.SimpleDeposit(TokenName, TokenValue, EReason.Tutorial);
            if(result)
                r.Set(done);
            else
                r.Set(failed);
        }

        protected override void DeregisterEvents()
        {

        }

        protected override void RegisterEvents()
        {

        }
    }
}

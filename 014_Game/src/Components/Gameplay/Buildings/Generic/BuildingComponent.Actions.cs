/*
 * Builds the menu entries a building offers for its tokens. Each TokenAction wraps one token and
 * the inventory it reads quantities from, and answers display text, cost, results, timer and
 * quantities when asked. GetTokenActions turns the building's unlocked related tokens into enabled
 * actions, then appends disabled ones for tokens of the next unlock level so the menu can show
 * what is coming. Results and timer depend on the action's origin: a production component supplies
 * claim rewards, and a building supplies its own production time.
 */
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Gameplay.Buildings.Generic
{
    #region Action stuff
    public partial class BuildingComponent
    {
        #region Fields

        /// <summary>
        /// Most values are read from the token each time they are asked for; only the inventory,
        /// the ingredient flag and the requested quantity are fixed at construction.
        /// </summary>
        public class TokenAction : InteractableComponent.BaseAction, InteractableComponent.IAction
        {
            public Token Token => _token;
            /// <summary>
            /// Falls back to the token itself when the recipe lists no ingredients, so a token with
            /// an empty recipe shows itself.
            /// </summary>
            private Token FirstIngredient
            {
                get
                {
                    return _token?.Recipe.TokenList.FirstOrDefault()?.Token ?? _token;
                }
            }
            /// <summary>
            /// With showIngredient set, the name, description, icon and current quantity describe
            /// the first ingredient instead of the produced token. Id, level, project, cost and
            /// results still come from the produced token.
            /// </summary>
            private Token SmartToken => _showIngredient ? FirstIngredient : Token;

            public override string Id => _token.Id;
            public override string Name => SmartToken.Name;
            public override string Desc => SmartToken.Desc;
            public override string Image => SmartToken.ProductionWheelIcon;
            public override int    Level => _token.UnlockLevel;
            public override string ProjectID => _token.UnlockProjectID;
            public override ITokenTable Cost => _token?.Recipe.TokenList;
            public override ITokenTable Results => _GetResults();
            public override TimeSpan Timer => _GetTimeToProduce();
            public override int CurrentQuantity => _inventory.GetToken(SmartToken);
            public override int RequestedQuantity => _requestedQuantity;

            private Token _token;
            private InventoryComponent _inventory;
            private bool _showIngredient;
            private int _requestedQuantity;

            /// <summary>
            /// Every token action reports level, cost, timer, quantities and results.
            /// requestedQuantity is only stored and returned through RequestedQuantity.
            /// </summary>
            public TokenAction(InteractableComponent owner, Token token, InventoryComponent inventory, int requestedQuantity = 1, bool enabled = true, bool showIngredient = false, bool draggable = false)
                :base(owner, enabled, EFeatures.Level | EFeatures.Cost | EFeatures.Timer | EFeatures.Quantities | EFeatures.Results)
            {
                _token = token;
                _inventory = inventory;
                _showIngredient = showIngredient;
                _requestedQuantity = requestedQuantity;
                IsDraggable = draggable;
            }
            /// <summary>
            /// A production origin supplies the rewards for claiming this token. Any other origin
            /// falls back to the recipe's rewards for the token.
            /// </summary>
            private ITokenTable _GetResults()
            {
                if(_token == null) { return null; }
                if (Origin is Productions.Generic.ProductionComponent prod)
                {
                    return prod.GetClaimRewardsFor(_token);
                }
                else
                {
                    return _token.Recipe.GetRewards(_token, true);
                }
            }

            private TimeSpan _GetTimeToProduce()
			{
                // Minus one second is the value returned when there is no token.
                if (_token == null) { return TimeSpan.FromSeconds(-1); }

                // A building origin lets the token compute its time with that building's context;
                // other origins use the world-level value.
                if (Origin is BuildingComponent building)
                {
                    return _token.GetTimeToProduce(building);
                }
                else
                {
                    return _token.GetTimeToProduce(Origin.World);
                }
            }
        }

        protected class ToolAction: InteractableComponent.BaseAction, InteractableComponent.IAction
        {
            public Tool Tool => _tool;

            public override string Id => _tool.Id;
            public override string Name => _tool.Name;
            public override string Desc => _tool.Desc;
            public override string Image => _tool.VisualPath;

            private Tool _tool;

            public ToolAction(InteractableComponent owner, Tool tool, bool enabled)
                :base(owner, enabled, EFeatures.None)
            {
                _tool = tool;
                IsTool = true;
                IsDraggable = true;
            }
        }
        /// <summary>
        /// numberOfUpcoming controls how many next-level tokens are appended as disabled,
        /// non-draggable entries. -1 appends all of them, a positive value takes that many, and 0
        /// or any other negative value appends none. Example: with 2 unlocked tokens and 3 tokens
        /// at the next unlock level, GetTokenActions(1) returns 3 actions and only the last is
        /// disabled.
        /// </summary>
        protected List<TokenAction> GetTokenActions(int numberOfUpcoming, bool asDraggable = false)
        {
            var r = new List<TokenAction>() ;
            // Without an inventory no action could report quantities, so the list stays empty.
            if (Inventory != null)
            {
                GetUnlockedRelatedTokens().ForEach(t =>
                {
                    r.Add(new TokenAction(this, t, Inventory, 1, true, false, asDraggable));
                });

                if (numberOfUpcoming == -1)
                    GetUpcomingRelatedTokens().ForEach(t => r.Add(new TokenAction(this, t, Inventory, 1, false, false, false)));
                else if (numberOfUpcoming > 0)
                    GetUpcomingRelatedTokens().Take(numberOfUpcoming).ForEach(t => r.Add(new TokenAction(this, t, Inventory, 1, false, false, false)));
            }
            return r;
        }
        protected List<ToolAction> GetToolActions()
        {
            return new List<ToolAction>();
        }
        #endregion
    }
    #endregion
}

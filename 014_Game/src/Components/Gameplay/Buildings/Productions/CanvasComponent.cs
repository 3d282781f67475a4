/*
 * Defines the canvas production building on the queue-items base. Its related tokens are the
 * assignable tokens active in the current data scope, and the actions it offers depend on its work
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Data;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Productions
{
    [Component("Buildings/Productions/")]
    [Scriptable]
    public class CanvasComponent : QueueItemsComponent
    {
        // CanvasComponent keeps no fast-access member: lookups go on to QueueItemsComponent at the same level.
        protected static int FastAccess(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) => GetFastAccessToken(fastTokenKey, level);

        public override bool HasPickupTool => true;

        public CanvasComponent() : this(Game.Data.Building.EType.Canvas)
        {
        }

        protected CanvasComponent(Data.Building.EType type) : base(type)
        {
        }

        /// <summary>
        /// Tokens are sorted by unlock level, and index breaks ties between tokens that share an
        /// unlock level.
        /// </summary>
        [Scriptable]
        public static IEnumerable<Token> GetAssignableTokens() =>
            Tokens.Table.Where(t => t.Type == Token.EType.Assignable && t.IsDataScopeActive)
                  .OrderBy(t => t.UnlockLevel)
                  .ThenBy(t => t.Index);

        public override IEnumerable<Token> GetRelatedTokens() => GetAssignableTokens();

        public override IEnumerable<IAction> GetActions(int categoryId = -1)
        {
            // Only the Idle and DoneIdle states yield actions. Any other state falls through to an
            // empty sequence.
            switch (WorkState)
            {
                case EWorkState.Idle:
                    return GetTokenActions(1, true);

                case EWorkState.DoneIdle:
                    // Once the work is done, picking up the tool is the only action, which matches
                    // HasPickupTool being true.
                    return new List<IAction> {new ToolAction(this, PickupTool, true)};
            }

            return Enumerable.Empty<IAction>();
        }
    }
}

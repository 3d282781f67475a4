/*
 * Defines the transformer production building on the queue-items base, with a public constructor
 * for its own building type and a protected one for subtypes.
 */
using System.Collections.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Components.Gameplay.Buildings.Productions
{
    [Scriptable]
    [Component("Buildings/Productions/")]
    public class TransformerComponent : QueueItemsComponent
    {
        public TransformerComponent() : this(Game.Data.Building.EType.Transformer)
        {
        }

        protected TransformerComponent(Data.Building.EType type) : base(type)
        {
        }

        public override IEnumerable<IAction> GetActions(int categoryId = -1)
        {
            // Unlike the canvas, this offers token actions in every work state, and passes false
            // rather than true.
            return GetTokenActions(1, false);
        }
    }
}

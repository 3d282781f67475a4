/*
 * Abstract gameplay context that turns itself on or off by evaluating a tree of conditions against
 * itself. Subclasses define what Activate and Deactivate do.
 */
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Util;
using System.ComponentModel;

using Game.Components.Gameplay.Buildings.Generic;
using MGS = Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.Contexts.Conditions; 

namespace Game.Components.Gameplay.Contexts
{
	[Ixtarex.Engine.Component( "Contexts/" ), Ixtarex.Engine.EditableClass, ExtendedInspector]
    public abstract class BaseContextComponent : GameComponent, IFastAccess
	{
        [Category( "100.Condition" )]
        [Browsable(true)]
        public Conditions.Condition RootCondition { get; set; } = new Conditions.Condition( Conditions.Condition.EType.AllConditions );

        protected abstract void Activate();
        protected abstract void Deactivate();

        public void Refresh()
        {
            // A null root counts as false and deactivates. The default root is an empty
            // AllConditions group, which is true, so a context with no conditions activates.
            if (RootCondition?.IsTrue(this) ?? false) {
                Activate();
            } else {
                Deactivate();
            }
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
            
            // Runs once after start so the context begins in the state its conditions give.
            Refresh();
        }		
    }    
}

/*
 * Editable condition tree that context components use to decide whether they are active. A node is
 * either a group that combines its children with all or any, or a leaf. A leaf checks the building
 * of the context's object (its rotation or its stage name) or the state of the context's event
 * instance. IsTrue recurses through groups down to the leaves. The Type-based flags only control
 * which fields the editor shows for a node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Ixtarex.Util;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.Contexts;
using static Game.Utils.Extensions.GameExt;
using MGS = Game.Components.Gameplay.MiniGames.Events;

namespace Game.Components.Gameplay.Contexts.Conditions
{
    public class Condition
    {
        public enum EType
        {
            UNKNOWN = 0,
            AllConditions,
            AnyConditions,
            Rotation,
            StageName,
            EventState,
        }

        /// <summary>
        /// Starts as UNKNOWN, which always evaluates to false.
        /// </summary>
        public Condition() : this( EType.UNKNOWN ) {}

        [Browsable(true)]
        public EType Type { get; set; } = EType.UNKNOWN;

        public Condition( EType type )
        {
            Type = type;
            switch ( type ) {
                case EType.AllConditions:
                case EType.AnyConditions:
                    // Only group types get a child list; leaf nodes keep Conditions null.
                    Conditions = new List<Condition>();
                    break;
            }
        }

        [Browsable(false)]
        bool TypeConditions => Type == EType.AllConditions || Type == EType.AnyConditions;

        [Browsable( true )]
        [VisibleIf( "TypeConditions" )]
        public List<Condition> Conditions { get; set; }

        [Browsable( false )]
        bool TypeRotation => Type == EType.Rotation;

        [VisibleIf( "TypeRotation" )]
        [Browsable( true )]
        public bool Rotated { get; set; }

        [Browsable( false )]
        bool TypeStageName => Type == EType.StageName;

        [Browsable(true)]
        [VisibleIf("TypeStageName")]
        public string StageName { get; set; }

        [Browsable(false)]
        bool TypeEventState => Type == EType.EventState;

        [Browsable(true)]
        [VisibleIf("TypeEventState")]
        public MGS.EventComponent.EEventState EventState { get; set; }

        BuildingComponent _GetBuilding( BaseContextComponent context ) => context.GameObject.GetBuilding();

        public bool IsTrue( BaseContextComponent context )
        {            
            switch ( Type ) {
                case EType.AllConditions:
                    // An empty list makes All true and Any false, so an empty AllConditions group
                    // is always satisfied.
                    return Conditions.All(c => c.IsTrue(context));

                case EType.AnyConditions:
                    return Conditions.Any(c => c.IsTrue(context));

                case EType.Rotation:
                    return TestRotation(context);

                case EType.StageName:
                    return TestStageName(context);

                case EType.EventState:
                    return TestEventState(context);

                default:
                    // UNKNOWN and any type not listed above count as not satisfied.
                    return false;
            }
        }

        public bool TestRotation( BaseContextComponent context )
        {
            var building = _GetBuilding(context);
            // With no building the test is false, whatever Rotated asks for.
            return building != null && building.IsRotated == Rotated;
        }

        public bool TestStageName(BaseContextComponent context)
        {
            var building = _GetBuilding(context);
            // Compares the expected name with the stage's SequenceEvent using ordinary string
            // equality, which is case-sensitive.
            return building != null && building.Stage.SequenceEvent == StageName;
        }

        public bool TestEventState(BaseContextComponent context)
        {
            // The event instance is looked up from the context itself; if no instance is found the
            // test fails.
            var eventInst = EventManagerComponent.SafeLoader.GetInst(context);
            return eventInst != null && eventInst.State == EventState;
        }
    }
}

/*
 * Raises the player's primary level token to a required value when it is below, rather than only
 * testing it, then continues through "done". It needs a valid FedId and an inventory; without them
 * it takes "error". After a success the HasFinished latch makes later runs leave with no pin.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Utils;
using Game.Data;
using Token = Game.Data.Token;
using Game.Tutorial;
using Game.Menus.Debug;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data.Tutorial;
using Game.Components.PlayerProfile;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Game.Data.Economy;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlockAttribute("PlayerConfig", "Tutorial/Tycoon")]
    [Obsolete]
    public class PlayerBlock : TycoonBlock
    {
        /// <summary>
        /// A single choice, key "LEVEL" with value "Level"; Run does not read Parameter and always
        /// acts on the primary level token.
        /// </summary>
        public Dictionary<string, object> actions_choice => new Dictionary<string, object>
        {
                { "LEVEL", "Level" },
        };

        [Category("002.Meta")]
        [BlockPropertyAttribute]
        [DisplayName("Key")]
        [Choice("actions_choice")]
        public string Parameter { get; protected set; } = "Parameter";

        [Category("002.Meta")]
        [DisplayName("Required value")]
        [BlockPropertyAttribute()]
        public int Value { get; protected set; } = 0;

        protected Connection done;
        protected Connection failed;

        /// <summary>
        /// ContainsValue compares against the choice values, so only "Level" gives the formatted
        /// label.
        /// </summary>
        public override string Text => this.actions_choice.ContainsValue(this.Parameter) ? string.Format("Require {0} : {1}", this.Parameter, this.Value) : this.GetType().Name;

        public PlayerBlock() 
        {
            done = base.AddOutput("done");
            failed = base.AddOutput("error");
        }

        public override void Init(IScriptContext context)
        {
            base.Init(context);
        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            if (this.HasFinished)
            {
                r.Set((Connection)null, BehaviorTreeFlowResult.Failure);
                return;
            }

            if (this.Sequence?.FedId?.IsValid == true && this.Sequence?.Inventory != null)
            {
                int minLevel = Game.Data.Economy.PrimaryProgression.MinLevel;
                int currentLevel = this.Sequence.Inventory.GetToken(Token.PrimaryLevelToken);
                // The stored level is raised to at least MinLevel before comparing. Example:
                // MinLevel 1, stored 0, Value 5: current becomes 1, is below 5, and the token is
                // set to 5; a stored 7 is left alone.
                currentLevel = Math.Max(minLevel, currentLevel);
                if (currentLevel < Value)
                {
                    this.Sequence.Inventory.SetSpecialToken(Token.PrimaryLevelToken, Value);
                }

                HasFinished = true;
            }

            // Progression is tracked as finished on both paths; HasFinished alone picks "done" or
            // "error".
            this.Flow.ProgressionTracking__dbg(ProgressionState.Finished, this.Sequence, this);
            r.Set(HasFinished ? done : failed, BehaviorTreeFlowResult.Failure);

            if (HasFinished)
            {
                this.DeregisterEvents();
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

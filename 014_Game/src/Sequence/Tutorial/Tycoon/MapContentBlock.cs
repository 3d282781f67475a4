/*
 * Checks whether the map holds at least a set number of buildings of one chosen type and continues
 * through "yes" or "no". Once it has taken "yes", the HasFinished latch makes every later run
 * leave with no pin. Without a valid FedId or a map on the sequence it also leaves with no pin.
 */
using System;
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
    [SequenceBlockAttribute("Has", "Tutorial/Tycoon/Map")]
    public class MapContentBlock : TycoonBlock
    {

        /// <summary>
        /// Editor choice list of building ids whose data scope is active, sorted by id.
        /// </summary>
        public Dictionary<string, object> buildings_choice => GetBuildings().Where(b => b.IsDataScopeActive).OrderBy(b => b.Id).ToDictionary(b => b.Id, b => b.Id as object);

        [Choice("buildings_choice")]
        [DisplayName("Building")]
        [BlockProperty()]
        [Category("002.Meta")]
        public string BuildingName { get; protected set; } = "Token";

        [Category("002.Meta")]
        [BlockProperty()]
        [DisplayName("Required quantity")]
        public int BuildingValue { get; protected set; } = 0;

        protected Connection yes;
        protected Connection no;

        /// <summary>
        /// Shows the required count and building only when the chosen name is in the choice list,
        /// otherwise the class name.
        /// </summary>
        public override string Text => buildings_choice.ContainsValue(this.BuildingName) ? string.Format("Has {0} {1}", this.BuildingValue, this.BuildingName) : this.GetType().Name;

        public MapContentBlock()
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

            // A block that has already passed does not check again, so removing buildings later
            // does not send the flow to "no".
            if (this.HasFinished)
            {
                r.Set((Connection)null, BehaviorTreeFlowResult.Failure);
                return;
            }

            if (this.Sequence?.FedId?.IsValid == true && this.Sequence?.Map != null)
            {
                // Buildings from GetBuildings(true) are matched by data id. Example: BuildingValue
                // 2 with one match takes "no"; after a second is built, the next run takes "yes"
                // and sets the latch.
                var buildings = this.Sequence.Map.GetBuildings(true).Where(b => b.Data.Id == this.BuildingName);
                int count = buildings.Count();
                if(count < this.BuildingValue)
                {
                    this.Flow.ProgressionTracking__dbg(ProgressionState.Finished, this.Sequence, this);
                    r.Set(this.no, BehaviorTreeFlowResult.Failure);
                }
                else
                {
                    this.Flow.ProgressionTracking__dbg(ProgressionState.Finished, this.Sequence, this);
                    r.Set(this.yes, BehaviorTreeFlowResult.Failure);
                    this.HasFinished = true;
                }
            }
            else
            {
                r.Set((Connection)null, BehaviorTreeFlowResult.Failure);
            }

            // DeregisterEvents runs once the latch is set; both event hooks are empty in this
            // class.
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

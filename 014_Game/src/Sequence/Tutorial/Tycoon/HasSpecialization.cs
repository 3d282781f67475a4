using Ixtarex.Sequences;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("HasSpecialization", "Tutorial/Tycoon")]
	public class HasSpecialization : TycoonBlock
    {
        Components.PlayerProfile.PlayerProgressionComponent _progression;
        /// <summary>
        /// Fetched from the sequence's world on first use, then kept for the life of the block.
        /// </summary>
        public Components.PlayerProfile.PlayerProgressionComponent Progression => _progression ?? (_progression = Components.PlayerProfile.PlayerProgressionComponent.SafeLoader.GetInst(Sequence.World));
        protected Connection CompletedConnection;
        protected Connection ClaimedConnection;
        protected Connection NothingConnection;

        public Dictionary<string, object> tasks_choice
        {
            get
            {
                // Builds the editor's choice list with every research project id as both key and
                // value, sorted by id.
                return Data.Economy.Projects.ResearchTable.OrderBy(b => b.Id).ToDictionary(b => b.Id, b => (object)b.Id);
            }
        }

        [BlockProperty("ResearchProjectId", true, true, @"@@ResearchProject_Table => @ID")]
        [Choice("tasks_choice")]
        public string ResearchProjectId { get; set; } = "Todo";

        public HasSpecialization()
        {
            CompletedConnection = AddOutput("completed");
            ClaimedConnection = AddOutput("claimed");
            NothingConnection = AddOutput("nothing");
        }

        protected override void DeregisterEvents()
        {

        }

        protected override void RegisterEvents()
        {

        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
			base.Run(input, context, r);

            var specialization = Data.Economy.Projects.ResearchTable.GetByKey(ResearchProjectId).Data;

            var projectProgress = Progression.TryGetResearchProjectProgress(ResearchProjectId);
            var todo = Progression.TryGetTodoInfo(specialization.TodoID);

            if (projectProgress != null && projectProgress.Claimed)
            {
                Menus.Debug.TutorialCheatComponent.Print(Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "HasSpecialization : Claimed", true);
				r.Set(ClaimedConnection);
            }
            else if (todo != null && todo.Progress.AllCompleted)
            {
                Menus.Debug.TutorialCheatComponent.Print(Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "HasSpecialization : Completed", true);
                r.Set(CompletedConnection);
            }
            else
            {
                Menus.Debug.TutorialCheatComponent.Print(Menus.Debug.TutorialCheatComponent.TutorialLogLevels.Info, "HasSpecialization : Not Done", true);
                r.Set(NothingConnection);
            }

            HasFinished = true;
        }
    }
}

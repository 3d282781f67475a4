/*
 * Checks how far the player has got on one step of an achievement and routes to exactly one of
 * three outputs: claimed, completed or nothing. The achievement ID and the step index are editor
 * properties. The progression component is fetched lazily from the sequence's world and cached.
 * Each run logs its verdict, reports Success and marks the block finished.
 */
using Game.Components.PlayerProfile;
using Game.Data.Economy;
using Game.Menus.Debug;
using Game.Progression;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.Sequence.Tutorial.Tycoon
{
    [SequenceBlock("HasAchievement", "Tutorial/Tycoon")]
    public class HasAchievement : TycoonBlock
    {
        #region Variables
        PlayerProgressionComponent _progression = null;
        #endregion

        #region Properties
        /// <summary>
        /// Loaded on first access and then kept; if the loader returns null, the lookup is simply
        /// repeated on the next access.
        /// </summary>
        public PlayerProgressionComponent Progression => _progression ?? (_progression = PlayerProgressionComponent.SafeLoader.GetInst(Sequence.World));
        #endregion

        #region Serialise Fields
        protected Connection CompletedConnection, ClaimedConnection, NothingConnection;

        public Dictionary<string, object> achievements_choice
        {
            get
            {
                // Every achievement in the data table is offered, sorted by ID, with the ID as
                // both key and value.
                return Achievements.Table.OrderBy(b => b.ID).ToDictionary(b => b.ID, b => (object)b.ID);
            }
        }

        [BlockProperty("AchievementID", true, true, "@@Achievements => @TaskListID")]
        [Choice("achievements_choice")]
        public string AchievementID { get; set; } = "Achievement";

        [BlockProperty("StepNum", true, true, "List index # starting from 0")]
        public int StepNum { get; set; } = 0;

        public HasAchievement()
        {
            this.CompletedConnection = AddOutput("completed");
            this.ClaimedConnection = AddOutput("claimed");
            this.NothingConnection = AddOutput("nothing");
        }
        #endregion

        #region Methods
        protected override void DeregisterEvents()
        {

        }

        protected override void RegisterEvents()
        {

        }

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            // An ID with no match leaves achievement null, and through the null-conditional chain
            // task is then null as well.
            var achievement = Progression.Achievements.Where(a => a.Data.ID == AchievementID).FirstOrDefault();
            var task = achievement?.Tasks?.ElementAt(StepNum);
            // Claimed takes priority over completed: an achievement whose tasks are all claimed
            // reports claimed even when the step itself was not found.
            if ((task != null && task.IsClaimed) || (achievement != null && achievement.AllClaimed))
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "HasAchievement : Claimed");
                r.Set(ClaimedConnection, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
            }
            else if (task != null 
                && task.IsCompleted)
            {
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "HasAchievement : Completed");
                r.Set(CompletedConnection, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
            }
            else
            {
                // With 3 of 5 done the log reads "HasAchievement : Not Done 3 / 5".
                string infoStr = task != null ? $"{task.CurrentAmount} / {task.TotalAmount}" : "task is null";
                TutorialCheatComponent.Print(TutorialCheatComponent.TutorialLogLevels.Info, "HasAchievement : Not Done " + infoStr);
                r.Set(NothingConnection, Ixtarex.Sequences.BehaviorTreeFlowResult.Success, true);
            }

            // The block finishes after any single run, whichever output was taken; it never waits
            // for progress to change.
            HasFinished = true;
        }
        #endregion
    }
}

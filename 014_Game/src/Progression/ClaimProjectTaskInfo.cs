/*
 * Tracks a progression task that is done once the research project named by ParamID has been
 * claimed. It counts 0 or 1 against a total of 1. On activation it completes at once if the claim
 * already happened, then listens for project changes until deactivated. Its hint points to the
 * goals or collections building, depending on the project's type.
 */
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Economy;
using Game.Utils;
using System;
using System.Linq;

namespace Game.Progression
{
    [Serializable]
    public class ClaimProjectTaskInfo : TaskInfo
    {
        public string ProjectID => Data.ParamID;
        public PlayerProgressionComponent Progression => Owner.Context.PlayerProgression;

        public override int CurrentAmount => GetCurrentAmount(ProjectID);
        public override int TotalAmount => 1;

        public override string Message => GetLabelID("task.todo_claim_project").LocString(ProjectID);

        protected override void OnActivate()
        {
            base.OnActivate();

            if (Progression != null)
            {
                if (CurrentAmount > 0)
                    Complete();

                // The immediate check runs before subscribing, so a claim made earlier still
                // completes the task. OnDeactivate removes the same handler before the base runs.
                Progression.OnResearchProjectChanged += _OnResearchProjectChanged;
            }
        }

        protected override void OnDeactivate()
        {
            if (Progression != null)
            {
                Progression.OnResearchProjectChanged -= _OnResearchProjectChanged;
            }

            base.OnDeactivate();
        }

        protected override BuildingComponent CalcHint()
        {
            string buildingId = null;

            var proj = Projects.ResearchTable.GetByKey(ProjectID).Data;

            // Types other than Research and Car leave buildingId null, so only a building whose id
            // is null would match.
            switch (proj.Type)
            {
                case ResearchProject.EType.Research:
                    buildingId = "menu_goals";
                    break;
                case ResearchProject.EType.Car:
                    buildingId = "menu_collections";
                    break;
            }

            return Owner.Context.Map.GetBuildings().FirstOrDefault(b => b.Data.Id == buildingId);
        }

        private int GetCurrentAmount(string id)
        {
            var projectProgress = Progression.TryGetResearchProjectProgress(id);
            return projectProgress != null && projectProgress.Claimed ? 1 : 0;
        }

        private void _OnResearchProjectChanged(PlayerProgressionComponent.ResearchProjectProgress project)
        {
            if (project.Id == ProjectID && project.Claimed)
            {
                Complete();
            }
        }
    }
}

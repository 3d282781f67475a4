/*
 * Tracks a task that completes once a set number of research projects of one type have been
 * claimed. ParamID names the type and ParamAmount gives the number. The count is rebuilt from the
 * player's project reports each time it is read, both on activation and whenever any project
 * changes. The hint leads to the goals or collections building matching the type.
 */
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.PlayerProfile;
using Game.Data.Economy;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Progression
{
    [Serializable]
    public class ClaimProjectsOfTypeTaskInfo : TaskInfo
    {
        public string ProjectTypeID => Data.ParamID;
        /// <summary>
        /// Parsed on every read, ignoring case. A ParamID that names no EType makes Enum.Parse
        /// throw.
        /// </summary>
        public ResearchProject.EType ProjectType => (ResearchProject.EType)Enum.Parse(typeof(ResearchProject.EType), ProjectTypeID, true);
        public PlayerProgressionComponent Progression => Owner.Context.PlayerProgression;

        public override int CurrentAmount => GetCurrentAmount(ProjectType);
        public override int TotalAmount => Data.ParamAmount;

        public override string Message => GetLabelID("task.todo_claim_projects_of_type").LocString(Data.ParamAmount, ProjectTypeID);

        protected override void OnActivate()
        {
            base.OnActivate();

            if (Progression != null)
            {
                if (CurrentAmount >= TotalAmount)
                    Complete();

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
            string buildingId = "";

            switch (ProjectType)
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

        private int GetCurrentAmount(ResearchProject.EType projectType)
        {
            List<PlayerProgressionComponent.ResearchProjectReport> projectList = PlayerProgressionComponent.GetResearchProjectReportsWithType(Progression, projectType, false);

            // Counts only reports whose state is Claimed. For example, 2 claimed among 5 reports
            // of the type gives 2.
            return projectList.FindAll(p => p.State == PlayerProgressionComponent.EResearchProjectState.Claimed).Count();
        }

        /// <summary>
        /// Any claimed project triggers a full recount, even one of another type, which leaves the
        /// count unchanged. With ParamAmount 3, the third claim of this type completes the task.
        /// </summary>
        private void _OnResearchProjectChanged(PlayerProgressionComponent.ResearchProjectProgress project)
        {
            if (project.Claimed && CurrentAmount >= TotalAmount)
            {
                Complete();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Security;

using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Sequences;

using Newtonsoft.Json;

using Game.Components.PlayerProfile;
using Game.Utils;
using static Game.Data.Building;
using Game.Components.Gameplay.Buildings.Generic;

namespace Game.Components.Gameplay.Buildings {
	/// <summary>
	/// Goals Component
	/// </summary>

	[ComponentAttribute("Buildings/", false)]
	[ScriptableAttribute]
	public class GoalsComponent : MenuComponent, IFastAccess {

		#region Public properties

		/// <summary>
		/// Project shown type
		/// </summary>

		[System.ComponentModel.Browsable(true)]
		public Game.Data.Economy.ResearchProject.EType ProjectType { get; set; }

		#endregion

		#region Public events

		/// <summary>
		/// The event handles the bubble display on the type of the research center.
		/// </summary>
		public static event BuildingComponent.BubbleHandler OnReadyToClaim;

		public static event BuildingComponent.BubbleHandler OnReadyToResearch;

		public static event BuildingComponent.BubbleHandler OnNewResearch;

		public static event BuildingComponent.BubbleHandler OnCanAfford;

		public static event BuildingComponent.NoBubbleHandler OnNoNotification;

		#endregion

		#region GoalsComponent constructors

		public GoalsComponent() : base(EType.Goals) { }

		#endregion

		#region GoalsComponent methods

		// bubble logic: need to check if this research center has a ready to deliver research, a ready to start, a new project or a project we can afford
		private void RefreshBubble()
		{
			// Car uses the car logic; Research and every other type use the research center logic.
			List<PlayerProgressionComponent.ResearchProjectReport> projectReports = PlayerProgressionComponent.GetResearchProjectReportsWithType(PlayerProgression, ProjectType, false);
			switch(ProjectType)
			{
			case Game.Data.Economy.ResearchProject.EType.Research:
				RefreshBubbleResearchCenter(projectReports);
				break;
			case Game.Data.Economy.ResearchProject.EType.Car:
				RefreshBubbleCarCenter(projectReports);
				break;
			default:
				RefreshBubbleResearchCenter(projectReports);
				break;
			}
		}

		private void RefreshBubbleCarCenter(List<PlayerProgressionComponent.ResearchProjectReport> projectReports)
		{
			bool newProject = false;
			bool projectAffordable = false;
			// Priority is a new project, then an affordable claimable project, then none; the loop
			// stops at the first new project because nothing outranks it.
			foreach (PlayerProgressionComponent.ResearchProjectReport projectReport in projectReports)
			{
				if (!newProject && PlayerProgression.IsNewResearchProject(projectReport.Id))
				{
					newProject = true;
					break;
				}
				else if (projectReport.ReadyToBeClaimed() && projectReport.ResearchProject.CostToken != null)
				{
					// Affordable when the held amount reaches the cost: with CostAmount 50,
					// holding 60 tokens qualifies and holding 49 does not; reports with no
					// CostToken are skipped.
					if (Inventory.GetToken(projectReport.ResearchProject.CostToken) >= projectReport.ResearchProject.CostAmount)
						projectAffordable = true;
				}
			}
			// An empty report list falls through to OnNoNotification.
			if (newProject)
			{
				if (OnNewResearch != null)
					OnNewResearch(GameObject, new Vector3(BubbleOffsetX, BubbleOffsetY, BubbleOffsetZ));
			}
			else if (projectAffordable)
			{
				if (OnCanAfford != null)
					OnCanAfford(GameObject, new Vector3(BubbleOffsetX, BubbleOffsetY, BubbleOffsetZ));
			}
			else
			{
				if (OnNoNotification != null)
					OnNoNotification(GameObject);
			}
		}

		private void RefreshBubbleResearchCenter(List<PlayerProgressionComponent.ResearchProjectReport> projectReports)
		{
			bool readyToClaim = false;
			bool readyToResearch = false;
			bool newProject = false;
			// Priority is ready to claim, then ready to start, then new, then none, and the first
			// claimable report ends the loop. Each report sets at most one flag, so a report that
			// is ready to start is never checked for being new.
			foreach (PlayerProgressionComponent.ResearchProjectReport projectReport in projectReports)
			{
				if (projectReport.ReadyToBeClaimed())
				{
					readyToClaim = true;
					break;
				}
				else if (!readyToResearch && projectReport.State == PlayerProgressionComponent.EResearchProjectState.ReadyToStartResearch)
					readyToResearch = true;
				else if (!newProject && PlayerProgression.IsNewResearchProject(projectReport.Id))
					newProject = true;
			}

			// Example: reports [new, ready to start] raise OnReadyToResearch, not OnNewResearch.
			if (readyToClaim)
			{
				if (OnReadyToClaim != null)
					OnReadyToClaim(GameObject, new Vector3(BubbleOffsetX, BubbleOffsetY, BubbleOffsetZ));
			}
			else if (readyToResearch)
			{
				if (OnReadyToResearch != null)
					OnReadyToResearch(GameObject, new Vector3(BubbleOffsetX, BubbleOffsetY, BubbleOffsetZ));
			}
			else if (newProject)
			{
				if (OnNewResearch != null)
					OnNewResearch(GameObject, new Vector3(BubbleOffsetX, BubbleOffsetY, BubbleOffsetZ));
			}
			else
			{
				if (OnNoNotification != null)
					OnNoNotification(GameObject);
			}
		}

		public override void OnPostStart()
		{
			base.OnPostStart();

			if (IsClient)
			{
				// Subscriptions wait until progression loads; the immediate RefreshBubble shows
				// the current state without waiting for a change event.
				PlayerProgressionComponent.SafeLoader.OnLoad(this, progCmp =>
				{
					progCmp.OnResearchProjectChanged += OnResearchProjectChanged;
					progCmp.OnResearchProjectsChanged += RefreshBubble;
					progCmp.OnTodoChanged += OnTodoChanged;
					RefreshBubble();
				});
			}
		}

		public override void OnStop()
		{
			if (IsClient)
			{
				// The guard covers stopping while PlayerProgression is null.
				if(PlayerProgression != null)
				{
					PlayerProgression.OnResearchProjectChanged -= OnResearchProjectChanged;
					PlayerProgression.OnResearchProjectsChanged -= RefreshBubble;
					PlayerProgression.OnTodoChanged -= OnTodoChanged;
				}
			}
			base.OnStop();
		}

		private void OnResearchProjectChanged( PlayerProgressionComponent.ResearchProjectProgress project )
		{
			var projectRow = Game.Data.Economy.Projects.ResearchTable.GetByKey( project.Id );
			Data.Economy.ResearchProject data = projectRow.Data;
			
			// Refreshes only when the changed project has this building's type.
			if(data.Type == ProjectType)
				RefreshBubble();
		}
		
		private void OnTodoChanged( PlayerProgressionComponent.ITodo todo )
		{
			var project = PlayerProgression.FindResearchProjectWithTodo( todo.Data.Id );
			
			if(project != null)
			{
				var projectRow = Game.Data.Economy.Projects.ResearchTable.GetByKey( project.Id );
				Data.Economy.ResearchProject data = projectRow.Data;
				
				if(data.Type == ProjectType)
					RefreshBubble();
			}
		}
		#endregion

		#region AutoGenerated

		void IFastAccess.SetFastValue( int token, int level, Object value)
		{
			// A nonzero level addresses an ancestor class and is passed down with the level minus
			// one.
			if (level != 0)
			{
				base.SetFastValue(token, level - 1, value);
				return;
			}
			switch(token)
			{
				case 1/*ProjectType*/: ProjectType = (Game.Data.Economy.ResearchProject.EType)value; break;
				default: throw new FastAccessException(token);
			}
		}

		Object IFastAccess.GetFastValue( int token, int level )
		{
			if (level != 0)
				return base.GetFastValue(token, level - 1);
			Object value;
			switch(token)
			{
				case 1/*ProjectType*/: value = ProjectType; break;
				default: throw new FastAccessException(token);
			}
			return value;
		}

		static Dictionary< FastTokenKey, int > __FastAccessMap = null;

		/// <summary>
		/// Synchronized locks the static method, so the map is built only once under concurrent
		/// first calls.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		static protected new int GetFastTokenByLevel( FastTokenKey fastTokenKey, int level )
		{
			if (__FastAccessMap == null)
				// this map associates tokens with 'fastTokenKey' names. For fast read, there is an associated integer token
				__FastAccessMap = new Dictionary< FastTokenKey, int >
(1)
{
{new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.GoalsComponent", "ProjectType"), 1},
};
			int returnValue;
			if(!__FastAccessMap.TryGetValue( fastTokenKey, out returnValue ))
				returnValue = MenuComponent.GetFastTokenByLevel( fastTokenKey, level+1 );
			else
				returnValue |= level<<24;
			return returnValue;
		}

		#endregion
	}
}

/*
 * Achievement group row: an ID plus three unlock conditions (a token, a level and a building). The
 * token and building come from their cells and are null when no cell is set.
 */
using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Economy
{
	public class AchievementGroup : MenuData, IUnlockable, GenericElement<string>
	{
		public static readonly AchievementGroup Default = new AchievementGroup();

		public string Id { get { return ID; } }
		public string ID { get; set; }


		public TokenCell UnlockTokenID { get; set; }
		public Token UnlockToken { get { return UnlockTokenID?.Data; } }


		public int UnlockLevel { get; set; }


		public BuildingCell UnlockBuildingID { get; set; }
		public Building UnlockBuilding { get { return UnlockBuildingID?.Data; } }
	}
}

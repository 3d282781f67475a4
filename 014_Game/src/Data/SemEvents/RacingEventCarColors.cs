/*
 * Row type for the "EventCarColors" table, keyed by car id, with one opponent color list per
 * difficulty. RacingEventV2 reads it for generated races whose template entry lists no colors.
 * DataTable keeps the looked-up table once the lookup is non-null.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System.Collections.Generic;
using static Game.Data.SemEvents.EventDebugRace;

namespace Game.Data.SemEvents
{
    public class RacingEventCarColors : BaseData, GenericElement<string>
	{

		private static GameDataTableDict<string, RacingEventCarColors> _dataTable;
		public static GameDataTableDict<string, RacingEventCarColors> DataTable => _dataTable ?? (_dataTable = GameDatabase.FindDict<string, RacingEventCarColors>("EventCarColors"));
		public string Id => CarId;

		public string CarId { get; set; }
        public List<string> Easy { get; set; }
        public List<string> Medium { get; set; }
        public List<string> Hard { get; set; }

        /// <summary>
        /// Returns the stored list itself, not a copy. A value outside the three enum members
        /// yields a new empty list.
        /// </summary>
        public List<string> GetColorList(EventRaceDifficulty difficylty)
        {
			switch (difficylty)
			{
				case EventRaceDifficulty.Easy:
					return Easy;
				case EventRaceDifficulty.Medium:
					return Medium;
				case EventRaceDifficulty.Hard:
					return Hard;
				default:
					return new List<string>();
            }
        }
    }
}

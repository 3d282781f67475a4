/*
 * Row type for the "EventMakerData" table, keyed by Id, holding art references (calendar
 * background, billboard icon and color, logo, banner, flag) that default to empty strings.
 * RacingEventV2.OverrideMaker selects one row by its OverrideMakerId.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.SemEvents
{
	public class OverrideMakerData : BaseData, GenericElement<string>
	{
		private static GameDataTableDict<string, OverrideMakerData> _makerTable;
		public static GameDataTableDict<string, OverrideMakerData> MakerTable => _makerTable ?? (_makerTable = GameDatabase.FindDict<string, OverrideMakerData>("EventMakerData"));
		public string Id { get; set; }
		public string CalendarBG { get; set; } = string.Empty;
		public string BillboardIcon { get; set; } = string.Empty;
		public string BillboardColor { get; set; } = string.Empty;
		public string Logo { get; set; } = string.Empty;
		public string Banner { get; set; } = string.Empty;
		public string Flag { get; set; } = string.Empty;

	}
}

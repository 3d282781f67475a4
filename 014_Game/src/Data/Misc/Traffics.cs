/*
 * Gives static access to the traffic parameters table, loaded lazily by name, and to the
 * parameters in use: the first row, or TrafficParameters.Default when the table is empty, cached
 * after the first read.
 */
using Game.Data;
using System.Linq;
using Game.Data.Generic.Cells;
using Game.Utils;
using Game.Data.Misc;

namespace Game.Data.Misc 
{
	public static class Traffics
	{
		private static Game.Utils.GameDataTableList<TrafficParameters> _paramsTable;
		private static TrafficParameters _params;

		public static Game.Utils.GameDataTableList<TrafficParameters> ParamsTable { get { return _paramsTable != null ? _paramsTable : (_paramsTable = Game.Utils.GameDatabase.FindList<TrafficParameters>("Traffic_Parameters_Table")); } }
        public static TrafficParameters Params { get { return _params ?? (_params = ParamsTable.FirstOrDefault() ?? TrafficParameters.Default); } }
	}
}

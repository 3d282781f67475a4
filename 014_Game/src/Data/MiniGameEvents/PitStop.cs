using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;

using Game.Utils;
using Game.Data.Cells;
using static Game.Data.Tokens;
using Game.Data.Cars.Cells;
using Game.Data.Cars;
using Game.Data.Generic;
using System.Globalization;

namespace Game.Data.MiniGameEvents
{
	/// <summary>
	/// Pit Stop data holder.
	/// </summary>
	public static class PitStops
	{
		private static GameDataTableList<PitStopParams> _paramsTable;
		private static GameDataTableDict<int, PitStopProgression> _progTable;
		private static GameDataTableDict<string, PitStopTeam> _teamsTable;
		private static GameDataTableList<PitStopResource> _resourcesTable;

		public static GameDataTableList<PitStopParams> ParamsTable =>
			_paramsTable ?? (_paramsTable = Game.Utils.GameDatabase.FindList<PitStopParams>("PitStopParameters"));

		/// <summary>
		/// When the table is empty the shared default instance is returned, so it must not be
		/// modified.
		/// </summary>
		public static PitStopParams Parameters => ParamsTable.FirstOrDefault() ?? PitStopParams.Default;

		public static GameDataTableDict<int, PitStopProgression> ProgressionTable =>
			_progTable ?? (_progTable = Game.Utils.GameDatabase.FindDict<int, PitStopProgression>("PitStopProgression"));

		public static GameDataTableDict<string, PitStopTeam> TeamsTable =>
			_teamsTable ?? (_teamsTable = Game.Utils.GameDatabase.FindDict<string, PitStopTeam>("PitStopTeams"));

		public static GameDataTableList<PitStopResource> ResourcesTable =>
			_resourcesTable ?? (_resourcesTable = Game.Utils.GameDatabase.FindList<PitStopResource>("PitStopResources"));
	}

	/// <summary>
	/// Pit Stop parameters.
	/// </summary>
	public class PitStopParams : Common.Params
	{
		public static readonly PitStopParams Default = new PitStopParams();

		/// <summary>
		/// How long to wait, in seconds, before retrying to tow the car
		/// </summary>
		public int RaceCooldown { get; set; }

		public int NumTeams { get; set; } = 1;

		public int NumServices { get; set; } = 1;

		/// <summary>
		/// How many integers to use when generating the list of racer delays
		/// </summary>
		public int NumRacers { get; set; } = 1;

		/// <summary>
		/// How many seconds does a lap take to complete; the total race time is split in this many segments (+ or - 1 per racer)
		/// E.g.: RaceTime/LapTime = 5, the first racer will perform 1 lap and 2 services, the second racer will do 2 laps and 2 services if ServiceTime = LapTime
		/// </summary>
		public int LapTime { get; set; }

		/// <summary>
		/// How many seconds does a race should take to complete
		/// </summary>
		public int RaceTime { get; set; }

		/// <summary>
		/// List of integers, tells the maximum delay for each racer
		/// </summary>
		public List<int> RacerDelays { get; set; } = new List<int>();
		/// <summary>
		/// Serialised as semicolon-separated invariant-culture integers. For example, "5; 10;;x"
		/// becomes [5, 10]: blank entries are skipped and unparsable ones dropped. The setter
		/// throws on a null value.
		/// </summary>
		public string RacerDelaysList
		{
			get => string.Join(";", RacerDelays.Select(d => d.ToString(CultureInfo.InvariantCulture)));
			set
			{
				var Values = value.Split(';')
					.Select(s => s.Trim())
					.Where(s => !string.IsNullOrWhiteSpace(s))
					.ToList();

				RacerDelays.Clear();
				RacerDelays.Capacity = Values.Count;
				for (int i = 0, n = Values.Count; i < n; ++i)
				{
					if (int.TryParse(Values[i], out int v))
					{
						RacerDelays.Add(v);
					}
				}
			}
		}

		/// <summary>
		/// How many seconds does a service check should take to complete
		/// </summary>
		public int ServiceTime { get; set; }

		public int MinRacerXP { get; set; }
		public int MaxRacerXP { get; set; }

		public int MinRacerEventXP { get; set; }
		public int MaxRacerEventXP { get; set; }
	}

	public class PitStopProgression : Common.EventProgression
	{
		public static readonly PitStopProgression Empty = new PitStopProgression();

		/// <summary>
		/// MinLevel, MaxLevel and MaxNumRaces throw when the progression table is empty.
		/// </summary>
		public static int MinLevel => PitStops.ProgressionTable.Min(pl => pl.Level);
		public static int MaxLevel => PitStops.ProgressionTable.Max(pl => pl.Level);
		public static int MaxNumRaces => PitStops.ProgressionTable.Max(pl => pl.NumRaces);

		public int NumRaces { get; set; } = 1; // NOTE: this will derive the racer name list to use

		public int MinNumTokens { get; set; } = 2;
		public int MaxNumTokens { get; set; } = 3;

		protected override IEnumerable<Common.EventProgression> GetTable() => PitStops.ProgressionTable;
	}

	public class PitStopTeam : Generic.MenuData, GenericElement<string>
	{
		/// <summary>
		/// Shared empty instance, not to be modified.
		/// </summary>
		public static readonly PitStopTeam Empty = new PitStopTeam();

		public string Id => ID;
		public string ID { get; set; } = string.Empty;

		public string TemplatePath { get; set; } = string.Empty;
	}

	public class PitStopResource : Generic.MenuData
	{
		/// <summary>
		/// How many of this item will this have as a limit.
		/// </summary>
		public int MaxQty { get; set; }

		/// <summary>
		/// Baseline minimum to satisfy when checking the requirement.
		/// NOTE: fluctuated using BaseData.RequirementMod
		/// </summary>
		public int RequirementMin { get; set; }

		/// <summary>
		/// Baseline maximum to satisfy when checking the requirement.
		/// NOTE: fluctuated using BaseData.RequirementMod
		/// </summary>
		public int RequirementMax { get; set; }

		/// <summary>
		/// How many seconds to wait until this item resets.
		/// </summary>
		public int Cooldown { get; set; }

		/// <summary>
		/// How fast is this item replenished: value in minute, per 1.0s.
		/// Multiplied by the difference in the last time this item was updated relative to the system clock.
		/// </summary>
		public float FillRate { get; set; } = 1.0f;

		/// <summary>
		/// What is charged by the game to skip the cooldown time of this item (1:FillRate ratio).
		/// NOTE: HC only was requested, but I presumed it would also have soft cost contributions.
		/// </summary>
		public TokenTable SkipCostTable { get; set; } = new TokenTable();
	}
}

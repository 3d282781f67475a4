using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Utils;
using Game.Data.Cells;
using static Game.Data.Tokens;
using Game.Data.Cars.Cells;
using Game.Data.Cars;
using Game.Data.MiniGameEvents.Helpers;
using Game.Data.Racing;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data.Generic.Cells;
using Game.Data.MiniGameEvents.Cells;

namespace Game.Data.MiniGameEvents
{
	/// <summary>
	/// Each table is fetched by name on first access and cached once found.
	/// </summary>
	public static class SpeedControls
	{
		private static GameDataTableList<SpeedControlParams> _paramsTable;
		private static GameDataTableDict<ESpeedControlCategory, SpeedControlToken> _tokensTable;
		private static GameDataTableDict<int, SpeedControlProgression> _progTable;
		private static GameDataTableDict<string, SpeedControlCup> _cupsTable;
		private static GameDataTableDict<string, SpeedControlRace> _racesTable;
		private static GameDataTableDict<string, SpeedControlCar> _carsTable;
		private static GameDataTableList<SpeedControlScoring> _scoringTable;

		public static GameDataTableList<SpeedControlParams> ParamsTable =>
			_paramsTable ?? (_paramsTable = Game.Utils.GameDatabase.FindList<SpeedControlParams>("SpeedControlParameters"));

		/// <summary>
		/// When the parameter table is empty the shared default instance is returned, so it must
		/// not be modified.
		/// </summary>
		public static SpeedControlParams Parameters => ParamsTable.FirstOrDefault() ?? SpeedControlParams.Default;

		public static GameDataTableDict<ESpeedControlCategory, SpeedControlToken> TokensTable =>
			_tokensTable ?? (_tokensTable = Game.Utils.GameDatabase.FindDict<ESpeedControlCategory, SpeedControlToken>("SpeedControlTokens"));

		public static GameDataTableDict<int, SpeedControlProgression> ProgressionTable =>
			_progTable ?? (_progTable = Game.Utils.GameDatabase.FindDict<int, SpeedControlProgression>("SpeedControlProgression"));

		public static GameDataTableDict<string, SpeedControlCup> CupsTable =>
			_cupsTable ?? (_cupsTable = Game.Utils.GameDatabase.FindDict<string, SpeedControlCup>("SpeedControlCups"));

		public static GameDataTableDict<string, SpeedControlRace> RacesTable =>
			_racesTable ?? (_racesTable = Game.Utils.GameDatabase.FindDict<string, SpeedControlRace>("SpeedControlRaces"));

		public static GameDataTableDict<string, SpeedControlCar> CarsTable =>
			_carsTable ?? (_carsTable = Game.Utils.GameDatabase.FindDict<string, SpeedControlCar>("SpeedControlCars"));

		public static GameDataTableList<SpeedControlScoring> ScoringTable =>
			_scoringTable ?? (_scoringTable = Game.Utils.GameDatabase.FindList<SpeedControlScoring>("SpeedControlScoring"));
	}

	/// <summary>
	/// Holds the Speed Control event settings.
	/// </summary>
	public class SpeedControlParams : Common.Params
	{

		public static readonly SpeedControlParams Default = new SpeedControlParams();

		public Game.Data.Cells.TokenCell ConvertedTokenID { get; set; }
		public Token ConvertedToken => ConvertedTokenID?.Data;

		/// <summary>
		/// Total number of racers per race.
		/// </summary>
		public int NumRacers { get; set; }
	}

	/// <summary>
	/// Describes a player's inventory slot
	/// </summary>
	public class SpeedControlToken : Game.Data.Generic.BaseData, GenericElement<ESpeedControlCategory>
	{
		public ESpeedControlCategory Category { get; set; } = ESpeedControlCategory.Street;

		public ESpeedControlCategory Id => Category;

		public Game.Data.Cells.TokenCell TicketTokenID { get; set; }
		public Token TicketToken => TicketTokenID?.Data;

		public Game.Data.Cells.TokenCell DriverTokenID { get; set; }
		public Token DriverToken => DriverTokenID?.Data;

		/// <summary>
		/// How many of this resource does the player need to start an event
		/// </summary>
		public int TicketAmount { get; set; }

		/// <summary>
		/// How many of this resource does the player need to start each race
		/// </summary>
		public int DriverAmount { get; set; }

		/// <summary>
		/// How much H(ard)C(urrency) to reserve this driver 1x
		/// </summary>
		public int OneDriverHCCost { get; set; }

		/// <summary>
		/// How much H(ard)C(urrency) to reserve this driver 3x
		/// </summary>
		public int ThreeDriversHCCost { get; set; }

		/// <summary>
		/// How much H(ard)C(urrency) to reserve this driver 10x
		/// </summary>
		public int TenDriversHCCost { get; set; }

		public IEnumerable<PurchaseCost> GetDriverPurchaseCosts()
		{
			// Three purchase bundles of 1, 3 and 10 drivers, each priced in hard currency.
			yield return new PurchaseCost(DriverToken, 1, Token.HCToken, OneDriverHCCost);
			yield return new PurchaseCost(DriverToken, 3, Token.HCToken, ThreeDriversHCCost);
			yield return new PurchaseCost(DriverToken, 10, Token.HCToken, TenDriversHCCost);
		}
	}

	/// <summary>
	/// Contains the mapping between public events and the tokens that can be used.
	/// </summary>
	public class SpeedControlProgression : Common.EventProgression
	{
		/// <summary>
		/// Shared empty instance, not to be modified.
		/// </summary>
		public static readonly SpeedControlProgression Empty = new SpeedControlProgression();

		public RandomTokenTable ConversionTable { get; set; }
		public SpeedControlCupCostTable CupCostTable { get; set; }

		protected override IEnumerable<Common.EventProgression> GetTable() => SpeedControls.ProgressionTable;
	}

	/// <summary>
	/// Holds descriptor data about a race cup.
	/// </summary>
	public class SpeedControlCup : Generic.MenuData, GenericElement<string>
	{
		public string Id => ID;

		public string ID { get; set; }

		public Game.Data.Generic.Cells.TimeCell Cooldown { get; set; } = new Generic.Cells.TimeCell(Game.Data.Generic.Cells.TimeCell.ESpanType.Seconds);

		public SkipCostTokenTable SkipCost { get; set; } = new SkipCostTokenTable();

		public string BubbleBorderImagePath { get; set; }

		/// <summary>
		/// The "Beginner" category, normally Street, but could be anything else.
		/// </summary>
		public ESpeedControlCategory InitialCategory1 { get; set; } = ESpeedControlCategory.UNKNOWN;

		/// <summary>
		/// The "Intermediate" category, normally Pro, but could be anything else.
		/// </summary>
		public ESpeedControlCategory InitialCategory2 { get; set; } = ESpeedControlCategory.UNKNOWN;

		/// <summary>
		/// The "Expert" category, normally Supercar. May also remain "UNKNOWN" if the Cup is 1/1 only.
		/// </summary>
		public ESpeedControlCategory InitialCategory3 { get; set; } = ESpeedControlCategory.UNKNOWN;

		private IEnumerable<ESpeedControlCategory> _GetInitialCategories()
		{
			yield return InitialCategory1;
			yield return InitialCategory2;
			yield return InitialCategory3;
		}

		/// <summary>
		/// Unset slots are dropped, so a cup with only Category1 set yields one category.
		/// </summary>
		public IEnumerable<ESpeedControlCategory> GetInitialCategories() => _GetInitialCategories().Where(c => c != ESpeedControlCategory.UNKNOWN);
	}

	/// <summary>
	/// Holds descriptor data about a race, derived from the track.
	/// </summary>
	public class SpeedControlRace : Generic.MenuData, GenericElement<string>
	{
		public static readonly SpeedControlRace Default = new SpeedControlRace();

		public string Id => ID;

		public string ID { get; set; }

		public SpeedControlCupCell CupID { get; set; }
		public SpeedControlCup Cup => CupID?.Data;

		public TrackCell TrackID { get; set; }
		public Track Track => TrackID?.Data;

		public RacingProgression.RacingMode RacingMode { get; set; }
	}

	public class SpeedControlCupCost : Game.Data.Generic.BaseData
	{
		public SpeedControlCupCell CupID { get; set; }
		public SpeedControlCup Cup => CupID?.Data;

		public ESpeedControlCategory Category { get; set; }

		public int Weight { get; set; }
	}

	public class SpeedControlCupCostTable : Generic.DataList<SpeedControlCupCost>
	{
		public SpeedControlCupCostTable() : base()
		{ }

		public SpeedControlCupCostTable(string tableName) : base(tableName)
		{ }

		/// <summary>
		/// Entries with zero or negative weight are excluded and never picked; a null cup matches
		/// rows whose cup is null.
		/// </summary>
		public IEnumerable<SpeedControlCupCost> GetEntriesFor(SpeedControlCup cup) =>
			this.Where(c => c.Cup?.Id == cup?.Id && c.Weight > 0);

		/// <summary>
		/// Weighted random pick. For example, weights 1 and 3 give a total of 4 and a cursor in
		/// 0..3: cursor 0 picks the first entry, cursors 1 to 3 pick the second. Returns UNKNOWN
		/// when there are no entries.
		/// </summary>
		public ESpeedControlCategory PickCategory(SpeedControlCup cup, Random rng)
		{
			List<SpeedControlCupCost> Entries = GetEntriesFor(cup).ToList();
			if (Entries.Count == 0)
			{
				return ESpeedControlCategory.UNKNOWN;
			}

			// A single entry is returned without consuming a random number.
			if (Entries.Count == 1)
			{
				return Entries[0].Category;
			}

			// A fresh Random is created when none is given, so results are then not reproducible.
			rng = rng ?? new Random();
			int TotalWeight = Entries.Sum(c => c.Weight);
			int Cursor = rng.Next(TotalWeight);
			for (int i = 0, n = Entries.Count; i < n; ++i)
			{
				if (Cursor < Entries[i].Weight)
				{
					return Entries[i].Category;
				}

				Cursor -= Entries[i].Weight;
			}

			// Reached only if the weights sum beyond int range or the cursor somehow falls past
			// every entry.
			return ESpeedControlCategory.UNKNOWN;
		}
	}

	public class SpeedControlCar : Generic.BaseData, GenericElement<string>
	{
		public static readonly SpeedControlCar Default = new SpeedControlCar();

		public string Id => ID;

		public string ID { get; set; }

		/// <summary>
		/// The speed class; Can determine which cups this car is eligible for.
		/// </summary>
		public ESpeedControlCategory Category { get; set; }

		/// <summary>
		/// The opponent's car being modelled by the AI; Can be null to indicate the player's own car should be modelled.
		/// </summary>
		public CarCell RefOpponentCarID { get; set; }

		/// <summary>
		/// The player's car.
		/// NOTE: may be null in case we're about to choose a specific car
		/// </summary>
		public CarCell RefCarID { get; set; }

		/// <summary>
		/// The car object to use when referencing the player's car; NOTE: may be null
		/// </summary>
		public Car RefCar => RefCarID?.Data ?? Car.BestFakeCar;

		/// <summary>
		/// The car object to use as the opponent; NOTE: default to the player's car if none provided
		/// </summary>
		public Car RefOpponentCar => RefOpponentCarID?.Data ?? RefCar;

		/// <summary>
		/// Determines the AI car shown in the race
		/// </summary>
		public ERacingType RacingType { get; set; }

		/// <summary>
		/// The opponent's acceleration for the first lap, if RefOpponentCarID is non-null, physics mode might auto-update this.
		/// </summary>
		public float OppAcceleration { get; set; } = 35f;

		/// <summary>
		/// The player's acceleration for the first lap, physics mode might auto-update this.
		/// </summary>
		public float Acceleration { get; set; } = 35;

		/// <summary>
		/// The player's braking for the first lap, physics mode might auto-update this.
		/// </summary>
		public float Braking { get; set; } = 35f;

		/// <summary>
		/// The player's tyre grip for the first lap, physics mode might auto-update this.
		/// </summary>
		public float Grip { get; set; } = 0.7f;

		/// <summary>
		/// The opponent's tyre grip for the first lap; if RefOpponentCarID is non-null, physics mode might auto-update this.
		/// </summary>
		public float OppGrip { get; set; } = 0.8f;

		/// <summary>
		/// The opponent's tyre grip for the second lap; if RefOpponentCarID is non-null, physics mode might auto-update this.
		/// </summary>
		public float OppGripLap2 { get; set; } = 0.8f;

		/// <summary>
		/// NOTE: unused
		/// </summary>
		public float MaxSpeed { get; set; } = 187f;

		/// <summary>
		/// NOTE: unused
		/// </summary>
		public float MaxForceDrift { get; set; } = 8f;

		/// <summary>
		/// What engine starting sound to use
		/// </summary>
		public string StartSound { get; set; } = "Play_AE_Veh_Engine_I4";

		/// <summary>
		/// What engine stopping sound to use
		/// </summary>
		public string StopSound { get; set; } = "Stop_AE_Veh_Engine_I4";

		/// <summary>
		/// Automatically defined using the game's settings.
		/// </summary>
		public string CarUpgradeProgression { get; set; }

		private CarProgressionList _refCarUpgradeProgression;
		/// <summary>
		/// Resolved and cached on first read; a null result is looked up again next time.
		/// </summary>
		public CarProgressionList RefCarUpgradeProgression => _refCarUpgradeProgression ?? (_refCarUpgradeProgression = CarProgressionsDict.GetCarProgression(CarUpgradeProgression));

		public SpeedControlCar()
		{ }

		/// <summary>
		/// Copy constructor; CarUpgradeProgression and its cached list are not copied.
		/// </summary>
		public SpeedControlCar(SpeedControlCar car)
		{
			ID = car.ID;

			Category = car.Category;

			RefOpponentCarID = car.RefOpponentCarID;
			RefCarID = car.RefCarID;
			RacingType = car.RacingType;

			OppAcceleration = car.OppAcceleration;
			Acceleration = car.Acceleration;
			Braking = car.Braking;
			Grip = car.Grip;
			OppGrip = car.OppGrip;
			OppGripLap2 = car.OppGripLap2;
			MaxSpeed = car.MaxSpeed;
			MaxForceDrift = car.MaxForceDrift;
			StartSound = car.StartSound;
			StopSound = car.StopSound;
		}
	}

	/// <summary>
	/// Talks about scoring
	/// </summary>
	public class SpeedControlScoring : Generic.BaseData
	{
		public static readonly SpeedControlScoring Empty = new SpeedControlScoring();

		public SpeedControlCupCell CupID { get; set; }
		public SpeedControlCup Cup => CupID?.Data;

		public ESpeedControlCategory Category { get; set; }

		/// <summary>
		/// [Victory] The score awarded when the player times exactly on the reference timing (average)
		/// </summary>
		public int VictoryBaseScore { get; set; }

		/// <summary>
		/// [Defeat] The score awarded when the player is defeated.
		/// </summary>
		public int DefeatBaseScore { get; set; }

		/// <summary>
		/// The reference timing (average) for this cup/category
		/// </summary>
		public float AverageTime { get; set; }

		/// <summary>
		/// The maximal score for victory.
		/// </summary>
		public int MaxScore { get; set; }

		/// <summary>
		/// The best and worst times are fixed at 10 seconds either side of the average.
		/// </summary>
		public float BestTime => AverageTime - 10.0f;
		public float WorstTime => AverageTime + 10.0f;

		/// <summary>
		/// Locates a valid scoring entry, or returns the empty entry.
		/// </summary>
		public static SpeedControlScoring FindScoringFor(SpeedControlCup cup, ESpeedControlCategory category)
		{
			// Cup is matched by reference; when no row matches, the shared Empty entry scores 0.
			return SpeedControls.ScoringTable.FirstOrDefault(s => s.Cup == cup && s.Category == category) ?? Empty;
		}

		/// <summary>
		/// Calculates the amount of points to award for a victory.
		/// NOTE: Y = A*((Tc/Tx)^2)+A
		/// </summary>
		/// <param name="timeInSec">Player's time in seconds</param>
		/// <returns>((1/1) * A) + A</returns>
		public int CalcScore(double timeInSec, double totalTimeAIInSec, bool isVictory, ESpeedControlCategory category)
		{
			// A time of zero or less means disqualified and scores 0, even on victory.
			if (timeInSec <= 0.0)
			{
				return 0; // disqualified
			}

			// Victory score is A*(Tc/Tx)^2 + A, capped at MaxScore. For example, A=100, AI total
			// 60s and player 60s give 100*1+100=200; a player time of 30s gives 100*4+100=500.
			if (isVictory)
			{
				double MinScore = VictoryBaseScore;

				double Score = totalTimeAIInSec / timeInSec;
				Score *= Score;
				Score *= MinScore;
				Score += MinScore;
				
				return Math.Min(MaxScore, (int)Math.Round(Score));
			}

			return DefeatBaseScore;
		}
	}
}

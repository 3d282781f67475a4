/*
 * Racing event built from an online social event and its JSON template, racing against copies of
 * the event car. Initialize reads the car id, an optional override maker and at least three race
 * entries covering every difficulty, and so must run before LoadSave. LoadSave restores progress
 * and then builds two derived objects once each. The first is an event copy of the car, made
 * through reflection inside a SafeLoader callback. The second is a generated race chapter cloned
 * from the car's Trials chapter, stored in RaceChapters.GeneratedChapter and announced through
 * OnChapterChange. GetSave writes the event car's tier back into the save.
 */
using EngineOnline;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using static Game.Components.PlayerProfile.PlayerProgressionComponent;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils.Extensions;
using Game.Data.MiniGameEvents;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Game.Data.SemEvents
{
	public class RacingEventV2 : RacingEventBase
	{
		/// <summary>
		/// Assigned only inside the SafeLoader callback in LoadSave; GetSave skips the tier copy
		/// while it is null.
		/// </summary>
		private CarInfo _eventCarInfo;
        private RaceChapter _chapter;
		/// <summary>
		/// Race entries parsed by Initialize. It stays null when EventData is missing or the
		/// template holds fewer than three entries, and LoadSave sorts it in place.
		/// </summary>
		private List<SEMRaceData> eventRaceData;
		public string OverrideMakerId { get; set; } = string.Empty;

		bool isValid = false;

		public RacingEventV2() : base() { }

		/// <summary>
		/// A linear search on every access. It yields null when the table is missing or no row
		/// matches.
		/// </summary>
		public OverrideMakerData OverrideMaker => OverrideMakerData.MakerTable
			?.Where(d => d.Id == OverrideMakerId)
			.FirstOrDefault();

		/// <summary>
		/// EventDataId is fixed by Initialize, so every V2 event resolves the same RacingEventData
		/// row.
		/// </summary>
		public override RacingEventData EventData => RacingEventData.DataTable
			?.Where(ed => ed.Id == EventDataId)
			.FirstOrDefault();

		public override string TemplatePath => EventData?.TemplatePath;
		public override Token BPDustToken => Token.BPSECToken;
		public override CarInfo EventCarInfo => _eventCarInfo;
		public override RaceChapter Chapter => _chapter;
		/// <summary>
		/// Raised right after LoadSave stores a newly generated chapter.
		/// </summary>
		public event Action OnChapterChange;

		public override bool Initialize(SocialEvent osirisEvent, int priority, JObject template)
		{
			// Set first so that EventData resolves during the checks later in this method.
			EventDataId = "event_genericV2";

			if (!template.TryFindValue("param_CarId", out string evenCarDesc))
			{
				return false;
			}
			else
			{
				CarIdReal = evenCarDesc;
			}

			// Short-circuit order means base.Initialize never runs for an empty car id.
			if (string.IsNullOrEmpty(CarIdReal) || !base.Initialize(osirisEvent, priority, template))
			{
				return false;
			}

			Type = MiniGameEvents.EEventType.Racing;

			if (template.TryFindValue("param_OverrideMaker", out string overrideMakerId))
			{
				OverrideMakerId = overrideMakerId;
			}

			// A missing or non-array value becomes null. A null Count compared with 3 is false, so
			// no entries get parsed.
			JArray eventRaceDataList = template.GetValue("param_RaceData", StringComparison.InvariantCulture) as JArray;
			eventRaceData = null;
			if (EventData != null && eventRaceDataList?.Count >= 3)
			{
				// Entry indexes point into RaceListWithHidden of the first chapter of the Trials
				// campaign whose player car is CarIdReal.
				var baseRaceChapter = RaceCampaigns.Table.Where(c => c.Type == ChapterType.Trials && c.PlayerCarID == CarIdReal).FirstOrDefault()?.ChaptersList.FirstOrDefault();

				eventRaceData = new List<SEMRaceData>();
				foreach (JObject raceData in eventRaceDataList)
				{
					var aRace = new SEMRaceData();
					// Entries without an Index, entries whose Index is not below the base race
					// count, and all entries when no base chapter exists are dropped without
					// error.
					if (raceData.TryFindValue("Index", out aRace.Index, -1) && baseRaceChapter != null && baseRaceChapter.RaceListWithHidden.Count() > aRace.Index)
					{
						// The Difficulty string must parse to an EventRaceDifficulty name such as
						// "Hard". Enum.TryParse without the ignore-case flag matches
						// case-sensitively.
						if (raceData.TryFindValue("Difficulty", out string raceDifficulty, "") && Enum.TryParse(raceDifficulty, out aRace.Difficulty))
						{
							var opponentTeamsRaw = raceData.GetValue("OpponentCarColor", StringComparison.InvariantCulture);
							// Colors are optional. Each element's "Color" string is appended, and
							// elements without one are skipped.
							if (opponentTeamsRaw is JArray)
							{
								foreach (JObject opponentTeam in opponentTeamsRaw as JArray)
								{
									string teamColor = "";
									if (opponentTeam?.TryFindValue("Color", out teamColor) ?? false)
									{
										aRace.OpponentCarColor.Add(teamColor);
									}
								}
							}

							// Every race of one difficulty gets the same score requirement and
							// entry cost from this table.
							var perDiffData = RacingEventDataPerDifficulty.DataTable
								.Where(d => d.Difficulty == aRace.Difficulty)
								.FirstOrDefault();

							aRace.ScoreRequire = perDiffData.ScoreRequire;
							aRace.EntryCost = perDiffData.EntryCost;

							eventRaceData.Add(aRace);
						}
					}
				}
			}
			// Example: parsed entries Easy, Medium, Medium reach a count of 3 but include no Hard,
			// so the event is invalid.
			isValid = EventData != null &&
					  eventRaceData?.Count >= 3 &&
					  eventRaceData.Any(r => r.Difficulty == EventDebugRace.EventRaceDifficulty.Easy) &&
					  eventRaceData.Any(r => r.Difficulty == EventDebugRace.EventRaceDifficulty.Medium) &&
					  eventRaceData.Any(r => r.Difficulty == EventDebugRace.EventRaceDifficulty.Hard);

			// Uses the property, so the result also needs base.IsValid.
			return IsValid;
		}

		/// <summary>
		/// Maps the generic BPSE and CarDecoSE token ids to the real car's own blueprint and deco
		/// tokens. Other ids, or a car id that resolves to no car, fall through to the base
		/// conversion.
		/// </summary>
		public override Token ConvertEventRewardTokenId(string tokenId)
		{
			Car car = CarIdReal.ToCar();
			if (tokenId == Token.BPSE.Id && car != null)
			{
				return car.BlueprintToken;
			}

			if (tokenId == Token.CarDecoSE.Id && car != null)
			{
				return car.CarDeco;
			}

			return base.ConvertEventRewardTokenId(tokenId);
		}

		public override BaseSaveEvent GetSave()
		{
			if (_saveEvent != null && EventCarInfo != null)
			{
				RacingSaveEvent save = _saveEvent as RacingSaveEvent;
				save.tier = EventCarInfo.tier;
				save.tierCostState = EventCarInfo.tierCostState;
			}
			return _saveEvent;
		}

		public override bool LoadSave(BaseSaveEvent saveData)
		{
			bool b = false;
			// A save of another type or for another event id is ignored, and the base class loads
			// a fresh RacingSaveEvent instead.
			if (!(saveData is RacingSaveEvent) || saveData.Id != Id)
			{
				var racingSaveEventFix = new RacingSaveEvent();
				b = base.LoadSave(racingSaveEventFix);
			}
			else
			{
				b = base.LoadSave(saveData);
			}

			if (b)
			{
				// Built only once per instance. The callback receives the
				// PlayerProgressionComponent that CarInfo needs.
				if (EventCarInfo == null)
				{
					SafeLoader.OnLoad((PlayerProgressionComponent ppc) =>
					{
						var baseCar = CarIdReal.ToCar();
						var eventCar = new Car();
						// Copies every public readable and writable property of the base car.
						// Reference values are shared, not cloned. CarID gets an "_event" suffix,
						// so "X" becomes "X_event", and both tier tables are swapped for event
						// tables.
						foreach (PropertyInfo carProperty in baseCar.GetType().GetProperties().Where(p => p.GetSetMethod() != null && p.GetGetMethod() != null))
						{
							if (carProperty.Name == "CarID")
							{
								carProperty.SetValue(eventCar, $"{carProperty.GetValue(baseCar)}_event");
							}
							else if (carProperty.Name == "TierUpCostTable")
							{
								carProperty.SetValue(eventCar, new CarStatsTokenTable("CarTierCostTable_Event_FaceOff_01"));
							}
							else if (carProperty.Name == "TierStatsTable")
							{
								carProperty.SetValue(eventCar, new CarStatsTokenTable("CarTierCostTable_Full_Event_FaceOff_01"));
							}
							else
							{
								carProperty.SetValue(eventCar, carProperty.GetValue(baseCar));
							}
						}
						// Collapses the rank range to the car's minimum rank.
						eventCar.MaxRank = eventCar.MinRank;

						var efSaveEvent = _saveEvent as RacingSaveEvent;
						_eventCarInfo = new CarInfo(ppc, eventCar, true);
						// A tier of 0 or below means the save holds no tier yet, so the save takes
						// the new car's tier. Otherwise the car is restored from the saved tier
						// and cost state.
						if (efSaveEvent.tier <= 0)
						{
							efSaveEvent.tier = EventCarInfo.tier;
						}
						else
						{
							EventCarInfo.tier = efSaveEvent.tier;
							EventCarInfo.tierCostState = efSaveEvent.tierCostState;
						}
					});
				}

				// The chapter is generated at most once per instance, and only when EventData
				// exists.
				if (Chapter == null && EventData != null)
				{
					var baseRaceChapter = RaceCampaigns.Table.Where(c => c.Type == ChapterType.Trials && c.PlayerCarID == CarIdReal).FirstOrDefault()?.ChaptersList.FirstOrDefault();

					if (baseRaceChapter != null)
					{
						var genRaceChapter = new RaceChapter();

						// Race counts per difficulty, stored later in the order Easy, Medium,
						// Hard.
						var baseRaceCnt = 0;
						var midRaceCnt = 0;
						var hardRaceCnt = 0;
						// Clones the base chapter property by property. The trophy list, race list
						// and chapter id get replaced.
						foreach (PropertyInfo chapterProperty in baseRaceChapter.GetType().GetProperties().Where(p => p.GetSetMethod() != null && p.GetGetMethod() != null))
						{
							if (chapterProperty.Name == "TrophiesListId")
							{
								chapterProperty.SetValue(genRaceChapter, $"TrophyEvent_lamborghini_murcielago_1");
							}
							else if (chapterProperty.Name == "RaceListID")
							{
								List<Race> generatedRaceList = new List<Race>();
								// Sorts in place by enum value so that the generated list runs
								// Easy, then Medium, then Hard. List.Sort is not stable, so races
								// of equal difficulty may not keep their template order.
								eventRaceData.Sort((r1, r2) => r1.Difficulty < r2.Difficulty ? -1 : r1.Difficulty == r2.Difficulty ? 0 : 1);
								foreach (var subRace in eventRaceData)
								{
									var raceBase = baseRaceChapter.RaceListWithHidden[subRace.Index];
									var newRace = new Race();
									// Guarantees at least one opponent, so a base race with 0
									// opponents becomes 1.
									var opponentsCnt = GameMath.Max(raceBase.NumberOpponents, 1);
									foreach (PropertyInfo raceProperty in raceBase.GetType().GetProperties().Where(p => p.GetSetMethod() != null && p.GetGetMethod() != null))
									{
										if (raceProperty.Name == "NumberOpponents")
										{
											raceProperty.SetValue(newRace, opponentsCnt);
										}
										else if (raceProperty.Name == "OverrideOpponentCarID")
										{
											// Every opponent slot races the event's own car id.
											var opponentIds = new List<string>();
											for (int i = 0; i < opponentsCnt; i++)
											{
												opponentIds.Add(CarIdReal);
											}
											raceProperty.SetValue(newRace, opponentIds);
										}
										else if (raceProperty.Name == "trophyRequirements")
										{
											raceProperty.SetValue(newRace, "FaceOffBoss");
										}
										else if (raceProperty.Name == "RacingMode")
										{
											raceProperty.SetValue(newRace, Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.FaceOffBoss);
										}
										else if (raceProperty.Name == "EntryCost")
										{
											raceProperty.SetValue(newRace, subRace.EntryCost);
										}
										else if (raceProperty.Name == "OverrideOpponentCarColor")
										{
											// Template colors win. Otherwise the EventCarColors
											// row for this car and difficulty is used, and an
											// empty list is used when neither exists.
											if (subRace.OpponentCarColor.Count > 0)
											{
												raceProperty.SetValue(newRace, subRace.OpponentCarColor);
											}
											else
											{
												var opponentTeams = RacingEventCarColors.DataTable
													?.Where(cc => cc.CarId == CarIdReal)
													?.FirstOrDefault()
													?.GetColorList(subRace.Difficulty);
												raceProperty.SetValue(newRace, opponentTeams ?? new List<string>());
											}
										}
										else if (raceProperty.Name == "PlayerCarPPRequired" || raceProperty.Name == "CarClassRequired" || raceProperty.Name == "CarIdRequired")
										{ // not needed, overiden
										}
										else if (raceProperty.Name == "TrophyRequired")
										{
											// Score requirement from the per-difficulty table. The
											// three requirement properties skipped just above keep
											// their new Race defaults.
											raceProperty.SetValue(newRace, subRace.ScoreRequire);
										}
										else if (raceProperty.Name == "AffectGlobalSkillRating" || raceProperty.Name == "AutoDriveX3Enabled")
										{
											// Both flags are forced off for event races.
											raceProperty.SetValue(newRace, false);
										}
										else
										{
											raceProperty.SetValue(newRace, raceProperty.GetValue(raceBase));
										}
									}

									if (subRace.Difficulty == EventDebugRace.EventRaceDifficulty.Easy)
										baseRaceCnt++;
									else if (subRace.Difficulty == EventDebugRace.EventRaceDifficulty.Medium)
										midRaceCnt++;
									else if (subRace.Difficulty == EventDebugRace.EventRaceDifficulty.Hard)
										hardRaceCnt++;

									generatedRaceList.Add(newRace);
								}

								// The race list is supplied through OverrideRaceList rather than
								// by copying RaceListID.
								genRaceChapter.OverrideRaceList(generatedRaceList);
							}
							else if (chapterProperty.Name == "RaceChapterID")
							{
								// Suffixed like the car id, so the generated chapter's key differs
								// from the base chapter's.
								chapterProperty.SetValue(genRaceChapter, $"{chapterProperty.GetValue(baseRaceChapter)}_event");
							}
							else
							{
								chapterProperty.SetValue(genRaceChapter, chapterProperty.GetValue(baseRaceChapter));
							}
						}
						// Example: two Easy, one Medium and one Hard race give [2, 1, 1].
						genRaceChapter.EventBatchRaceCnt = new List<int>() { baseRaceCnt, midRaceCnt, hardRaceCnt };

						// An existing entry is replaced because Dictionary.Add throws when the key
						// is already present.
						if (RaceChapters.GeneratedChapter.ContainsKey(genRaceChapter.Id))
						{
							RaceChapters.GeneratedChapter[genRaceChapter.Id] = genRaceChapter;
						}
						else
						{
							RaceChapters.GeneratedChapter.Add(genRaceChapter.Id, genRaceChapter);
						}

						// The chapter is stored before listeners are notified, so handlers read
						// the new Chapter.
						_chapter = genRaceChapter;
						OnChapterChange?.Invoke();
					}
				}

			}
			return b;
		}

		/// <summary>
		/// Both the template parse result and the base class state must hold.
		/// </summary>
		public override bool IsValid => isValid && base.IsValid;
	}
}

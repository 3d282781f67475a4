using Portal;
using Ixtarex.Engine;
using Game;
using Game.Data.Cells;
using Game.Data.Cars;
using Game.Data.Generic;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils.TokenTables;
using Game.Data.Racing;
using Game.Utils.Extensions;
using Ixtarex.Atlas;
using Game.Components.PlayerProfile;

namespace Game.Data
{
    /// <summary>
    /// The Key to list races
    /// This table is used to store all lists for races taht need a random order
    /// Can be a list or serie ( special Event )
    /// Will be extended over time for new modes
    /// </summary>
    /// <remarks>
    /// UI need to Know where to Store information
    /// </remarks>
    public class RaceList : DataList<Race>
    {
        public RaceList(string tableName) : base(tableName) { }
    }

    /// <summary>
    /// Class used to store lists
    /// Select one from the key
    /// </summary>
    public static class RaceListsDict
    {
        /// <summary>
        /// Never returns null: an unknown name registers and returns an empty list under that name.
        /// </summary>
        public static RaceList GetRaceList(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }

            Table[tableName] = new RaceList(tableName);
            return Table[tableName];
        }

        /// <summary>
        /// Shared, unlocked static cache; entries persist once created.
        /// </summary>
        public static Dictionary<string, RaceList> Table = new Dictionary<string, RaceList>();
    }

    public class Race : Generic.BaseData, Ixtarex.Engine.TableLoader.GenericElement<string>
    {
        /// <summary>
        /// ValidateRequirement returns the first failing reason in its check order.
        /// </summary>
        public enum EInvalidRaceReason
        {
            None = 0,
            MissingCar = 1,
            InvalidCarClass = 2,
            MissingTrophies = 3,
            NeedFinishPreviousMap = 4,
            InsuffisantPP = 5,
            MissingToken = 6,
            // Named by the UI (010); ValidateRequirement does not return them.
            CarBroken, AllLivesSpent, RequiredSkillLevel, Other, Completed, CarAlreadyUnlocked,
            INDEX, HAS_BEEN_WON, NotBestCarForRace, PPNotEnough
        };

        public string Id => RaceID; // impl GenericElement<K> = string

        public string RaceID { get; set; } = string.Empty;

        /// <summary>
        /// The Racing Mode for this race. Can be Sprint or Faceoff
        /// </summary>
        public RacingProgression.RacingMode RacingMode { get; set; } = RacingProgression.RacingMode.Faceoff;

        public Cells.TrackCell TrackID { get; set; }
        public Track Track => TrackID?.Data;
        public string LevelPath => Track?.LevelPath;
        public string SplineRelatedTx => Track?.SplineRelatedTx;

        public List<float> TargetTime { get; set; }

        public List<float> SetupData { get; set; }

        /// <summary>
        /// in Popup , Platform use Player Car Character ( if override OK take it ) OtherCarID and associate color
        /// In Progression Map use the same icon we will add also one icon for FG and VFX if valid
        /// </summary>
        public List<string> OverrideOpponentCarID { get; set; } = new List<string>();

        public List<string> OverrideOpponentCarColor { get; set; } = new List<string>();

        public int NumberOpponents { get; set; }

        public int PlayerCarPPRequired { get; set; }

        public int PlayerCarPPRecommended { get; set; }

        public string CharacterBossID { get; set; } = string.Empty;

        /// <summary>
        /// This Empty will not check requirements.
        /// This is used generally by equipment ( Boss Race ) but also by Car chapter
        /// for car chapter Id is like M300 , M400, M500 , M600
        /// </summary>
        public string CarClassRequired { get; set; } = string.Empty;

        /// <summary>
        /// This to prevent using another car. Like BOSS race that need specific Car
        /// </summary>
        public string CarIdRequired { get; set; } = string.Empty;

        public int TrophyRequired { get; set; }

        public bool IgnoreRequirementIfCompleted { get; set; }

        public int NumLap { get; set; }

        public RacingDirection DrivingDirection { get; set; } = RacingDirection.forward;


        public int EntryCost { get; set; } = 1;

        public string StatReferenceCarID { get; set; } = string.Empty;

        /// <summary>
        /// Empty means the default condition for this race's RacingMode is used.
        /// </summary>
        public string trophyRequirements { get; set; } = string.Empty;

        /// <summary>
        /// Null when neither an explicit condition nor a default for the mode exists; such races
        /// add no trophies to chapter counts.
        /// </summary>
        public TrophyCondition ListTrophyConditions
        {
            get
            {
                //if trophy requirements is empty, we use the default for the current raceType
                if (string.IsNullOrEmpty(trophyRequirements))
                {
                    return TrophyConditionPerTypes.Table.Where((tcpt) => tcpt.RaceType == RacingMode).FirstOrDefault()?.defaultCondition;
                }

                return TrophyConditions.Table.Where((tc) => tc.Id == trophyRequirements).FirstOrDefault();
            }
        }

        public bool AutoDriveEnabled { get; set; } = false;
        public bool AutoDriveX3Enabled { get; set; } = false;
        public bool AffectGlobalSkillRating { get; set; }
        public float AutoDriveSkillOffset { get; set; } = 0.3f;
        public float MaxSkillOffset { get; set; }

        /// <summary>
        /// Per-car check used for car selection: hidden cars, a wrong required car or campaign car,
        /// and a wrong class are rejected before progression is read.
        /// </summary>
        public bool IsValidForCar(Car car, RaceCampaign campaign, RacingProgression racingProgression)
        {
            // ignore hidden car : like bot car for boss
            if (car == null || !car.ShowInCarCenter)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(CarIdRequired) && car.Id != CarIdRequired)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(campaign?.PlayerCarID) && car.Id != campaign.PlayerCarID)
            {
                return false;
            }

            // Assumes every shown car has a CarClass.
            if (!string.IsNullOrEmpty(CarClassRequired) && car.CarClass.Id != CarClassRequired)
            {
                return false;
            }

            var carInfo = racingProgression?.GetCarInfo(car.CarID);


            // The car must be unlocked; a PP requirement of zero or less is not checked, otherwise
            // the car's PR at its current rank must reach it.
            return (carInfo?.IsUnlocked ?? false) && (PlayerCarPPRequired <= 0 || (racingProgression?.GetCarPR(car.CarID, carInfo.Rank) ?? 0) >= PlayerCarPPRequired);
        }

        /// <summary>
        /// Checks run in a fixed order: required car, class, trophies, PP, previous race or
        /// chapter, then entry tokens. racingProgression must not be null.
        /// </summary>
        public EInvalidRaceReason ValidateRequirement(RaceChapter chapter, RacingProgression racingProgression)
        {
            // A race's own required car takes precedence over the campaign's car.
            string playerCarID = CarIdRequired?.Length > 0 ? CarIdRequired : chapter.PlayerCarID;
            var world = racingProgression.GameObject.World;

            if (playerCarID?.Length > 0)
            {
                var pCar = racingProgression.GetCarInfo(playerCarID);
                // A car with no progression entry counts as missing.
                if (!pCar?.IsUnlocked ?? true)
                {
                    return EInvalidRaceReason.MissingCar;
                }
            }

            // for boss race or other, we should add option race can define a  list? or tags?
            if (CarClassRequired?.Length > 0 && Cars.Cars.Table.Where(c => c.ShowInCarCenter
                                                                     && CarClassRequired == c.CarClass.Id
                                                                     && racingProgression.GetCarInfo(c.CarID) is PlayerProgressionComponent.CarInfo inf
                                                                     && inf.IsUnlocked
                                                                    ).FirstOrDefault() == null)
            {
                return EInvalidRaceReason.InvalidCarClass;
            }

            if (racingProgression.GetNbTrophies() < TrophyRequired)
            {
                return EInvalidRaceReason.MissingTrophies;
            }

            if (PlayerCarPPRequired > 0)
            {
                if (playerCarID == null || playerCarID.Length == 0)
                {
                    int maxPpDone = 0;
                    bool found = false;
                    // With no pinned car, any unlocked shown car of the required class, or any
                    // class when none is required, can satisfy the PP requirement.
                    foreach (var ci in world.GetPlayerProgression().CarInfos.Where(ci => ci.IsUnlocked
                                                                                                     && (CarClassRequired?.Length == 0 || ci.Data.CarClass.Id == CarClassRequired)
                                                                                                     && ci.Data.ShowInCarCenter))
                    {
                        int PP = racingProgression.GetCarPR(ci.Data.Id, ci.Rank);
                        if (PP >= PlayerCarPPRequired)
                        {
                            found = true;
                            break;
                        }

                        // maxPpDone tracks the best PR seen but does not affect the result.
                        maxPpDone = PP > maxPpDone ? PP : maxPpDone;
                    }

                    if (!found)
                    {
                        return EInvalidRaceReason.InsuffisantPP;
                    }
                }
                else
                {
                    // this car is used only for stats so we need to say if car is used earn progession reward and to proceed
                    var pCarInfo = racingProgression.GetCarInfo(playerCarID);
                    if (pCarInfo == null || racingProgression.GetCarPR(playerCarID, pCarInfo.Rank) < PlayerCarPPRequired)
                    {
                        return EInvalidRaceReason.InsuffisantPP;
                    }
                }
            }

            RacingProgression.RaceChapterProg rc = racingProgression.GetRaceProgression(chapter);

            // don't lock first race or map that already done
            if (rc == null || Index == 0 || !(rc.GetRaceProgress(Index - 1)?.HasBronze ?? false))
            {
                if (Index != 0)
                {
                    return EInvalidRaceReason.NeedFinishPreviousMap;
                }
                else
                {
                    // First race of a chapter: needs bronze on the last race of the previous
                    // chapter in the campaign. Assumes the chapter belongs to a campaign.
                    var prevMapIdx = chapter.campaign.ChaptersListID.FindIndex(c => c == chapter.Id) - 1;
                    RaceChapter prevC = prevMapIdx >= 0 ? chapter.campaign.ChaptersList[prevMapIdx] : null;
                    RacingProgression.RaceChapterProg prevProg = prevC != null ? racingProgression.GetRaceProgression(prevC) : null;

                    // must have finish prev map last race
                    if (prevProg != null && !prevProg.GetRaceProgress(prevC.RaceList.Count - 1).HasBronze)
                    {
                        return EInvalidRaceReason.NeedFinishPreviousMap;
                    }
                }
            }

            // Entry costs of zero or less never need key tokens.
            if (EntryCost > 0 && racingProgression.Inventory.GetToken(Token.KeyToken.Id) < EntryCost)
            {
                return EInvalidRaceReason.MissingToken;
            }

            return EInvalidRaceReason.None;
        }

        /// <summary>
        /// Trophy rewards are indexed by position in the list the player sees: the random event
        /// list for special events. A race outside that list gives index -1 and an empty reward.
        /// </summary>
        public TrophyReward GetTrophiesRewards(RaceChapter chapter)
        {
            var raceList = chapter.Type == ChapterType.SpecialEvent ? chapter.RaceEventList : chapter.RaceList;
            int idx = raceList.IndexOf(this);
            if (idx < 0 || !(idx < chapter.TrophiesList.Count))
            {
                return new TrophyReward();
            }

            return chapter.TrophiesList[idx];
        }

        public BaseTokenTable? GetTrophiesRewards(RaceChapter chapter, RacingProgression.RaceProg.RaceTrophy trophiesFlag, RacingProgression.RacingConfig raceConfig = null)
        {
            return GetTrophiesRewards(chapter)
              .GetRewards(chapter, this, trophiesFlag, raceConfig, false);
        }
    }
}

using Ixtarex.Engine;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cells;
using Game.Data.Racing;
using Game.Utils;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Game.Data
{
    public static class RaceChapters
    {
        static GameDataTableDict<string, RaceChapter> _table = null;
        /// <summary>
        /// This table holds the metadata for RaceChapters.
        /// A RaceChapter contains a list of Race objects.
        /// Each RaceChapter also contains the path of the background image and childen animation and the path for the foreground image.
        /// A RaceChapter also defines the BackgroundMusic to play and the DialogTable to use during the race in the chapter.
        /// The ParallaxBackground BackgroundSpeed is always defined PerRace.
        /// </summary>
        public static GameDataTableDict<string, RaceChapter> Table
            => _table ??= GameDatabase.FindDict<string, RaceChapter>("RaceChapters");

        /// <summary>
        /// Chapters created at runtime; kept separate from the loaded table and only merged in
        /// TableWithGenerated.
        /// </summary>
        public static Dictionary<string, RaceChapter> GeneratedChapter = new Dictionary<string, RaceChapter>();

        /// <summary>
        /// A missing table yields just the generated chapters.
        /// </summary>
        public static IEnumerable<RaceChapter> TableWithGenerated
            => (Table?.ToList() ?? new List<RaceChapter>() { }).Concat(GeneratedChapter.Select(kvp => kvp.Value));
    }

    public class RaceChapter : Generic.BaseData, Ixtarex.Engine.TableLoader.GenericElement<string>
    {
        public string Id => RaceChapterID; // impl GenericElement<K> = string

        public string RaceChapterID { get; set; } = string.Empty;

        public string RaceListID { get; set; } = string.Empty;

        private List<Race> raceList;
        // this is needed to allow ParaLess maps.
        private List<Race> raceListWithHidden;
        public DialogChapterTable DialogTablecRef => DialogsChapterTables.GetDialogsChapterTable(DialogTableID);
        public VFXTable VFXTableRef => VFXTables.GetVFXTable(VFXTableID);

        /// <summary>
        /// Series chapters expose races with Index below 10, every other chapter type below 20;
        /// races past that stay only in RaceListWithHidden.
        /// </summary>
        private int nbRaces => Type == ChapterType.Series ? 10 : 20;
        public List<Race> RaceList
        {
            get
            {
                // Cached after the first read; later changes to Type or the race list source are
                // not reflected unless OverrideRaceList replaces it.
                return raceList ?? (raceList = RaceListWithHidden.Where(r => r.Index < nbRaces).ToList());
            }
        }

        public List<Race> RaceListWithHidden
        {
            get
            {
                // Cached on first read. An unknown RaceListID creates and registers an empty list
                // rather than failing.
                return raceListWithHidden ?? (raceListWithHidden = RaceListsDict.GetRaceList(RaceListID).ToList());
            }
        }


        public string ChapterImagePath { get; set; } = string.Empty;


        public string DialogTableID { get; set; } = string.Empty;


        public string VFXTableID { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        private List<Race> _raceEventList;
        /// <summary>
        /// Picks one race from each non-empty batch of EventBatchRaceCnt, cached until
        /// ResetRandEventList. With the default {1, 1, 1} rangeEnd runs 0, 1, 2 and Next(start,
        /// end + 1) returns start each time because its upper bound is exclusive.
        /// </summary>
        public List<Race> RaceEventList
        {
            get
            {
                if (_raceEventList == null)
                {
                    int rangeStart = 0;
                    int rangeEnd = -1;
                    var rng = new Random();
                    _raceEventList = new List<Race>();
                    //skip empty batches
                    foreach (var batchRaceCnt in EventBatchRaceCnt.Where(c => c > 0))
                    {
                        // Batches are laid out back to back, so a batch of n covers indices
                        // rangeStart to rangeStart + n - 1.
                        rangeEnd = rangeEnd + batchRaceCnt;
                        int raceIndex = rng.Next(rangeStart, rangeEnd + 1);
                        // Picks past the end of RaceList are skipped, so the event list can hold
                        // fewer races than batches.
                        if (raceIndex < RaceList.Count)
                        {
                            _raceEventList.Add(RaceList[raceIndex]);
                        }

                        rangeStart = rangeEnd + 1;
                    }

                }
                return _raceEventList;
            }
        }

        /// <summary>
        /// Replaces only the filtered list; RaceListWithHidden keeps the loaded races.
        /// </summary>
        public void OverrideRaceList(List<Race> newList)
        {
            // Not very Thread friendly but only the generated map use this
            raceList = newList;
        }

        /// <summary>
        /// For special events the position in the random event list is used, since the trophy list
        /// is indexed that way; otherwise the race's own Index.
        /// </summary>
        public int GetRaceIdx(Race race)
        {
            if (Type == ChapterType.SpecialEvent && EventBatchRaceCnt?.Count > 0 && RaceEventList.Contains(race))
            {
                return RaceEventList.IndexOf(race);
            }
            else
            {
                return race.Index;
            }
        }

        // This reset the list helping displaying in main menu , reset to null will generate new one
        // Call will be done when generating a new screen for this campaign ( exiting chapter and race done )
        public void ResetRandEventList() => _raceEventList = null;

        /// <summary>
        /// Defaults to 0 when the table leaves it unset.
        /// </summary>
        public int BaseRewardMult { get; set; } = 0;

        public ChapterTrophiesList TrophiesList => ChapterTrophiesDict.GetChapterTrophiesList(TrophiesListId);

        /// <summary>
        /// Chapters in no campaign, such as generated ones, are treated as special events.
        /// </summary>
        public ChapterType Type => campaign?.Type ?? ChapterType.SpecialEvent;

        public string TrophiesListId { get; set; } = string.Empty;

        /// <summary>
        /// Scans every campaign on each read; the first campaign listing this chapter wins.
        /// </summary>
        public RaceCampaign campaign => RaceCampaigns.Table.Where(rc => rc.ChaptersListID.Contains(Id)).FirstOrDefault();
        public CarClass CarClassRef => campaign?.CarClassRef;

        public string PlayerCarID => campaign?.PlayerCarID;

        public string RaceCutsceneDecor { get; set; } = string.Empty;

        public string CompleteTrophiesReward { get; set; } = string.Empty;

        /// <summary>
        /// Each entry is a batch size; zero or negative batches are skipped.
        /// </summary>
        public List<int> EventBatchRaceCnt { get; set; } = new List<int>() { 1, 1, 1 };

        /// <summary>
        /// False when the chapter belongs to no campaign.
        /// </summary>
        public bool IsValidForClass(string forFlassId)
            => campaign?.IsValidForClass(forFlassId) ?? false;

        /// <summary>
        /// Three trophies per race that resolves a trophy condition; a chapter with 4 such races
        /// gives 12.
        /// </summary>
        public int PotentialTrophyCnt => RaceList.Select((r) => r.ListTrophyConditions).Where((ltc) => ltc != null).Count() * 3;

        /// <summary>
        /// Null when no completion reward has the CompleteTrophiesReward id.
        /// </summary>
        public ChapterReward CompletitionRewardVal => ChaptersRewardDict.GetChapterRewardsList("CompletionRewards")
                                                                        .Where(tr => tr.Id == CompleteTrophiesReward)
                                                                        .FirstOrDefault();

        public string MC_splines { get; set; } = string.Empty;

        public string MC_Background { get; set; } = string.Empty;

        public string MC_fgAndVfx { get; set; } = string.Empty;

        public string MC_racesPositions { get; set; } = string.Empty;

        public string MC_progressLines { get; set; } = string.Empty;

        public string CareerChapterMusic { get; set; } = string.Empty;
    }
}

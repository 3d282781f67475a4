using Game.Data.Cells;
using Game.Data.Generic;
using Game.Data.MiniGameEvents.Common;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System.Linq;
using System.Collections.Generic; 

namespace Game.Data.SemEvents 
{
    /// <summary>
    /// One row of the RacingEvents table, keyed by Id, describing an event's cars, screens,
    /// template and scoring.
    /// </summary>
    public class RacingEventData : BaseData, GenericElement<string>
    {
        public string CarIdDemo { get; set; } = string.Empty; //car id to showcase on the FaceOff Maker
        public string CarIdReal { get; set; } = string.Empty; //car id to use as a base for the FaceOff car
        public string HubUX { get; set; } = string.Empty; //UX to use for the HUB screen (Entry)
        public string TrackSelectionUX { get; set; } = string.Empty; //UX to use for the Track Selection screen
        public string CalendarUX { get; set; } = string.Empty; //UX to use for the Calendar screen	
        public string TemplatePath { get; set; } = string.Empty; //reference to minigame template
        public string RaceChapterId { get; set; }
        /// <summary>
        /// Looked up on each access; null when no chapter has RaceChapterId.
        /// </summary>
        public RaceChapter Chapter => RaceChapters.Table.Where(rc => rc.Id == RaceChapterId).FirstOrDefault();
        public TycoonLootTable InjectedLoot { get; set; } = new TycoonLootTable();
        public List<int> BaseScores { get; set; }
        public List<float> BonusScoresPerSec { get; set; }
        public List<int> MaxScore { get; set; }
        public TokenCell EnergyToken { get; set; }
        public TokenCell ScoreToken { get; set; }
        private static GameDataTableDict<string, RacingEventData> _faceOffTable;
        public string Id { get; set; }

        /// <summary>
        /// Loaded from the database on first access and then cached for later calls.
        /// </summary>
        public static GameDataTableDict<string, RacingEventData> DataTable => _faceOffTable ?? (_faceOffTable = GameDatabase.FindDict<string, RacingEventData>("RacingEvents"));
    }
}

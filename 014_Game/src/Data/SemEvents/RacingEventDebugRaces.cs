/*
 * Maps a car id to a named race list. RacingEventDebugRaces rows from the "DebugRaces" table hold
 * a table name in Races, and RacesList resolves that name into a DebugRacesList of EventDebugRace
 * rows keyed by RaceIndex. DebugRacesListsDict keeps one list per table name in a static
 * dictionary for the life of the process.
 */
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System.Collections.Generic;

namespace Game.Data.SemEvents
{
    public class RacingEventDebugRaces : BaseData, GenericElement<string>
    {
        private static GameDataTableDict<string, RacingEventDebugRaces> _eventRacesTable;
        public static GameDataTableDict<string, RacingEventDebugRaces> DataTable => _eventRacesTable ?? (_eventRacesTable = GameDatabase.FindDict<string, RacingEventDebugRaces>("DebugRaces"));
        public string Id => CarId;
        public string CarId { get; set; }
        public string Races { get; set; }
        public DebugRacesList RacesList => DebugRacesListsDict.GetRaceList(Races);
    }

    public class DebugRacesList : DataList<EventDebugRace>
    {
        public DebugRacesList(string tableName) : base(tableName)
        {
        }
    }
    public static class DebugRacesListsDict
    {
        /// <summary>
        /// The first call for a name constructs the list and stores it. Later calls, including each
        /// RacesList access, return that same instance.
        /// </summary>
        public static DebugRacesList GetRaceList(string tableName)
        {
            if (Table.ContainsKey(tableName))
            {
                return Table[tableName];
            }
            Table[tableName] = new DebugRacesList(tableName);
            return Table[tableName];
        }
        public static Dictionary<string, DebugRacesList> Table = new Dictionary<string, DebugRacesList>();
    }

    public class EventDebugRace : BaseData, GenericElement<int>
    {
        /// <summary>
        /// Declaration order gives Easy 0, Medium 1 and Hard 2. These values serve as table keys,
        /// and RacingEventV2 sorts races by them.
        /// </summary>
        public enum EventRaceDifficulty
        {
            Easy,
            Medium,
            Hard
        }
        public int Id => RaceIndex;
        public int RaceIndex { get; set; }
        public List<string> OpponentCarColor { get; set; }
        public EventRaceDifficulty Difficulty { get; set; }
    }
}

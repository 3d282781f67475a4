/*
 * Loads the reward calendar list once and rewrites each entry's dates in place: the text "2020"
 * becomes the current server year, and an end date on 29 February becomes the 28th when that year
 * is not a leap year. RewardCalendar holds one calendar row. RewardCalendarDays rows are loaded
 * from whichever table name the caller passes.
 */
using Game.Data.Cars;
using Game.Data.Cars.Cells;
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Misc
{
    static public class RewardsCalendar
    {
        static GameDataTableList<RewardCalendar> _paramsTable;
        static public GameDataTableList<RewardCalendar> Table
        {
            // The dates are rewritten only on this first build, so the year used is the one
            // current at first access. The cached rows keep it afterwards.
            get { return _paramsTable == null ? _paramsTable = getModifiedCalendar() : _paramsTable; }
        }

        static GameDataTableList<RewardCalendar> getModifiedCalendar()
        {
            GameDataTableList<RewardCalendar> calendarList = GameDatabase.FindList<RewardCalendar>("CalendarList");

            foreach (RewardCalendar calendar in calendarList)
            {
                System.Text.StringBuilder startDateChanges = new System.Text.StringBuilder(calendar.StartDate);
                // Replace changes every occurrence of "2020" in the string, not just the year
                // part. A date without it is left unchanged.
                startDateChanges.Replace("2020", ServerTime.Now.Year.ToString());
                calendar.StartDate = startDateChanges.ToString();

                System.Text.StringBuilder endDateChanges = new System.Text.StringBuilder(calendar.EndDate);
                endDateChanges.Replace("2020", ServerTime.Now.Year.ToString());
                calendar.EndDate = endDateChanges.ToString();

                //space for secial cases
                if (calendar.EndDate.Contains("-02-29") && !System.DateTime.IsLeapYear(ServerTime.Now.Year))
                {
                    // endDateChanges already holds the year-substituted text, so replacing on the
                    // builder keeps the new year. For example, an end date of 2020-02-29 read in
                    // 2023 becomes 2023-02-29, then 2023-02-28. Only EndDate is checked here.
                    endDateChanges.Replace("-02-29", "-02-28");
                    calendar.EndDate = endDateChanges.ToString();
                }
            }
            
            return calendarList;
        }
    }

    public class RewardCalendar : BaseData
    {
        public string StartDate { get; set; } = "";
        public string EndDate { get; set; } = "";
        public int Duration { get; set; } = 0;
        public string DatesInfo { get; set; } = "";        
        public int LevelMin { get; set; } = 0;
        public int LevelMax { get; set; } = 0;
        public string Image { get; set; } = "";
        public string BlueprintID { get; set; } = "";
        public string CalendarID { get; set; } = "";
        public string CalendarGroup { get; set; } = "";
        public string UnlockToken { get; set; } = "";        
        public string Asset3D { get; set; } = "";        
        public string Title { get; set; } = "";       
        public string Subtitle { get; set; } = "";        
        public string Background { get; set; } = "";        
        public string TabName { get; set; } = "";        
        public string CalendarType { get; set; } = "";        
        public bool DeleteOnCompletion { get; set; } = false;       
    }

    public class RewardCalendarDays : BaseData
    {
        public int Day { get; set; } = 0;
        public string Reward { get; set; } = "";
        public int Amount { get; set; } = 0;
        public bool IsSpecial { get; set; } = false;

        /// <summary>
        /// Returns whatever FindList gives for the name, without caching, so each call repeats the
        /// lookup.
        /// </summary>
        public static GameDataTableList<RewardCalendarDays> GetCalendarDays(string tableName) { return GameDatabase.FindList<RewardCalendarDays>(tableName); }
    }
}

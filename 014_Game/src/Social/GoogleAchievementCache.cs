using Game.Data;
using Game.Progression;
using Ixtarex.Util;

namespace Game.Social
{
    /// <summary>
    /// Tracks progress on one achievement by adding the deltas between successive absolute counter
    /// readings.
    /// </summary>
    public class GoogleAchievementCache
    {
        //  info about the task being count
        public GoogleAchievement CurrentData;
        //  updated achievement amount
        public int CurrentAmount;
        //  if the task is completed with the total amount
        public bool IsCompleted => CurrentData.Amount <= CurrentAmount;
        //  if the task is claimed
        public bool IsClaimed = false;
        //  store the previous amount of the task when counting
        private int _prevAmount;
        //  store the state of the cached achievement
        private bool _counting = false;

        public GoogleAchievementCache()
        {}
        internal GoogleAchievementCache(GoogleAchievement data, int NewAmount = 0)
        {
            CurrentData = data;
            CurrentAmount = NewAmount;
        }
        
        /// <summary>
        /// Only the growth since the last reading is added. Starting at 5, readings 8 then 10 add 3
        /// and then 2. Non-positive readings and calls before StartCaching are ignored.
        /// </summary>
        public void addAmount(int newCurrent)
        {
            if (newCurrent > 0 && _counting)
            {
                CurrentAmount += newCurrent - _prevAmount;
                _prevAmount = newCurrent;
            }
        }

        /// <summary>
        /// The baseline is set first so the next addAmount measures from startValue. CurrentAmount
        /// is only raised here, never lowered.
        /// </summary>
        public void StartCaching(int startValue = 0)
        {
            _prevAmount = startValue;
            _counting = true;
            if (startValue > CurrentAmount)
            {
                CurrentAmount = startValue;
            }
        }
    }
}

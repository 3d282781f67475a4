/*
 * Exposes the "AdsCompleteSkipTimer" table, loaded on first access and then cached. Each row maps
 * an ad use id to a skip time in seconds.
 */
using Game.Data.Generic;
using Game.Data.Progression;
using Game.Utils;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Economy
{
    public static class Ads
    {
        private static GameDataTableDict<string, AdsTimerSkip> _adsCompleteSkipTimer = null;
        public static GameDataTableDict<string, AdsTimerSkip> AdsCompleteSkipTimer
        {
            get { return _adsCompleteSkipTimer ?? (_adsCompleteSkipTimer = GameDatabase.FindDict<string, AdsTimerSkip>("AdsCompleteSkipTimer")); }
        }
    }

    /// <summary>
    /// Rows are keyed by AdUseID, which is exposed through Id.
    /// </summary>
    public class AdsTimerSkip : MenuData, GenericElement<string>
    {
        public string AdUseID { get; set; } = string.Empty;

        public string Id { get { return AdUseID; } }

        /// <summary>
        /// Time in seconds
        /// </summary>
        public int TimeSec { get; set; } = 0;
    }
}

/*
 * Event level progression that adds a Ranked flag and works out which reward tokens to show in a
 * menu. It takes them from the table entry for the next level (Level + 1) and otherwise falls back
 * to this entry's own RewardTokens.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data.Economy;
using Game.Utils.TokenTables;

namespace Game.Data.MiniGameEvents.Common
{
    public class EventProgression : LevelProgression
    {
        public static readonly EventProgression Default = new EventProgression();
        public bool Ranked { get; set; } = false;
        private ITokenTable _menuRewardTokens = null;

        /// <summary>
        /// Cached after the first non-null result, so later changes to Level do not refresh it.
        /// </summary>
        public ITokenTable MenuRewardTokens => _menuRewardTokens ?? (_menuRewardTokens = _GetMenuRewardTokens());

        private ITokenTable _GetMenuRewardTokens()
        {
            var levelData = GetTable()?.FirstOrDefault(l => l.Level == Level + 1);
            return levelData?.RewardTokens ?? RewardTokens;
        }

        /// <summary>
        /// Returns null here, so menu rewards fall back to RewardTokens unless a subclass supplies
        /// a table.
        /// </summary>
        protected virtual IEnumerable<EventProgression> GetTable()
        {
            return null;
        }
    }
}

/*
 * Menu data shared by mini-game events: a global menu ID, loot to inject per building, three image
 * and text pairs for a summary, and an event colour. Every property defaults to an empty value
 * rather than null.
 */
using Game.Data.Generic;
using Game.Utils;

namespace Game.Data.MiniGameEvents.Common
{
    public class Params : MenuData
    {
        /// <summary>
        /// A single shared instance; since every property has a setter, a change made through it is
        /// seen by every user of CommonDefault.
        /// </summary>
        public static readonly Params CommonDefault = new Params();

        public string GlobalMenuID { get; set; } = string.Empty;

        public TycoonLootTable InjectedLoot { get; set; } = new TycoonLootTable();

        // Summary props
        public string SummaryImage1 { get; set; } = string.Empty;
        public string SummaryText1 { get; set; } = string.Empty;
        public string SummaryImage2 { get; set; } = string.Empty;
        public string SummaryText2 { get; set; } = string.Empty;
        public string SummaryImage3 { get; set; } = string.Empty;
        public string SummaryText3 { get; set; } = string.Empty;

        public string EventColor { get; set; } = string.Empty;
    }
}

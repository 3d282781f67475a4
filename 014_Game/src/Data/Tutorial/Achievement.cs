/*
 * Tutorial achievement row keyed by AchievementID, which Id and ID both return; it links an event
 * id to an amount.
 */
using Game.Data.Generic;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Tutorial
{
    public class Achievement
        : BaseData
        , GenericElement<string>
    {
        public string Id { get { return AchievementID; } }
        public string ID { get { return AchievementID; } }
        public string AchievementID { get; set; } = string.Empty;
        public string EventID { get; set; } = string.Empty;
        public int Amount { get; set; }
    }
}

/*
 * Tutorial definition keyed by TutorialID. It holds sequence, requirement, disable and reward ids,
 * the map it is active on, and whether it ends the base tutorial.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.Data.Generic;
using Game.Utils;
using Game.Data.Cars;



namespace Game.Data.Tutorial
{
    public class Tutorial : BaseData, GenericElement<string>
    {
        //Properties
        public string Id { get { return ID; } }
        public string ID { get { return TutorialID; } }
        public string TutorialID { get; set; } = string.Empty;

        public int TutorialIndex { get; set; }
        public string SequenceID { get; set; } = string.Empty;
        
        public string RequirementID { get; set; } = string.Empty;
        public string DisableID { get; set; } = string.Empty;
        public string RewardID { get; set; } = string.Empty;
        public MapType ActiveMapType { get; set; } = MapType.PlayerMap;
        public bool IsEndOfBaseTutorial { get; set; } = false;

        /// <summary>
        /// Localizes TutorialID. If World or its localization is missing, or FormatString returns
        /// null, Name falls back to the raw TutorialID.
        /// </summary>
        public string Name { get { return (GameDll.World?.GetLocalization()?.FormatString(new LocId(TutorialID))) ?? TutorialID; } }

        private IEnumerable<Notification> _dialogues;
        /// <summary>
        /// Caches a deferred LINQ query rather than a list. Each enumeration scans
        /// Notifications.Table again and compares Owner with the current Id.
        /// </summary>
        public IEnumerable<Notification> dialogues { get { return _dialogues ?? (_dialogues = Notifications.Table.Where(x => x.Owner == Id)); } }
    }
}

/*
 * Finds the "RaceCampaigns" table and keeps it after the first lookup. A campaign lists its
 * chapters by id and may name a player car, from which its car class is derived. ChaptersList
 * resolves the ids against RaceChapters.Table on every read, and PotentialTrophyCnt and
 * GetVersionScope build on that result.
 */
using Ixtarex.Engine;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data.Cars;
using Game.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data
{
    public static class RaceCampaigns
    {
        /// <summary>
        /// If FindDict returns null, the ??= in Table leaves this null, so the next read looks it
        /// up again.
        /// </summary>
        static GameDataTableDict<string, RaceCampaign> _table;
        public static GameDataTableDict<string, RaceCampaign> Table
            => _table ??= GameDatabase.FindDict<string, RaceCampaign>("RaceCampaigns");
    }

    public class RaceCampaign : Generic.BaseData, Ixtarex.Engine.TableLoader.GenericElement<string>
    {
        public string Id => RaceCampaignID; // impl GenericElement<K> = string

        public string RaceCampaignID { get; set; } = string.Empty;

        /// <summary>
        /// Null when PlayerCarID matches no car, including the empty default, so IsValidForClass
        /// then accepts any class.
        /// </summary>
        public CarClass CarClassRef => Cars.Cars.Table.Where(c => c.Id == PlayerCarID).FirstOrDefault()?.CarClass;

        public ChapterType Type { get; set; }

        public string Name { get; set; } = string.Empty;

        public List<string> ChaptersListID { get; set; } = new List<string>();
        /// <summary>
        /// A new list is built on each read, in the order of ChaptersListID. Ids with no matching
        /// chapter are dropped, and a repeated id appears again.
        /// </summary>
        public List<RaceChapter> ChaptersList
        {
            get
            {
                var list = new List<RaceChapter>();
                foreach (var cId in ChaptersListID)
                {
                    var chapter = RaceChapters.Table.Where(rc => rc.Id == cId).FirstOrDefault();

                    if (chapter != null)
                    {
                        list.Add(chapter);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Check if this campaign is OK for this class (for car chapter progression).
        /// no CarClassRef => not conditional campaign => yes
        /// </summary>
        public bool IsValidForClass(string forFlassId)
            => CarClassRef?.Id is null || CarClassRef?.Id == forFlassId;

        public string PlayerCarID { get; set; } = string.Empty;

        public int PotentialTrophyCnt => ChaptersList.Sum(c => c.PotentialTrophyCnt);

        /// <summary>
        /// A campaign whose ids resolve to no chapters reports EVersionScope.None.
        /// </summary>
        public override EVersionScope GetVersionScope()
            => ChaptersList.Count == 0
                ? EVersionScope.None
                : base.GetVersionScope();
    }
}

/*
 * Sorts the events from AllEvents by comparing their start and end dates with ServerTime.Now, then
 * narrows them further using each event's remove date and warm-up date. The three single-event
 * properties each pick one event out of these sets. Every property queries AllEvents again on each
 * read, so results follow the current server time.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.SemEvents;
using Game.Utils;

namespace Game.Data.MiniGameEvents
{
    public abstract class BaseCalendar
    {
        public abstract IEnumerable<MiniGameEvent> AllEvents { get; }

        public IEnumerable<MiniGameEvent> PastEvents => AllEvents.Where(e => e.EndDate < ServerTime.Now);
        /// <summary>
        /// Both bounds are inclusive, so an event whose EndDate equals now counts as current, not
        /// past.
        /// </summary>
        public IEnumerable<MiniGameEvent> CurrentEvents => AllEvents.Where(e => e.StartDate <= ServerTime.Now && ServerTime.Now <= e.EndDate);
        public IEnumerable<MiniGameEvent> FutureEvents => AllEvents.Where(e => e.StartDate > ServerTime.Now);
        public IEnumerable<MiniGameEvent> UpcomingEvents => AllEvents.Where(e => e.EndDate > ServerTime.Now).OrderBy(e => e.StartDate);
        public IEnumerable<MiniGameEvent> CoolingOffEvents => PastEvents.Where(e => e.GetRemoveDate() >= ServerTime.Now);
        public IEnumerable<MiniGameEvent> WarmingUpEvents => FutureEvents.Where(e => e.GetWarmUpStartDate() <= ServerTime.Now);

        /// <summary>
        /// Prefers the first past event, in AllEvents order, that still has a reward to give, and
        /// otherwise takes the cooling-off event that ended last.
        /// </summary>
        public MiniGameEvent PreviousMiniGameEvent => PastEvents.Where(e => e?.HasRewardToGive == true).FirstOrDefault() ?? CoolingOffEvents.Where(e => e != null).OrderByDescending(e => e.EndDate).FirstOrDefault();
        public MiniGameEvent CurrentMiniGameEvent => CurrentEvents.Where(e => e != null).OrderBy(e => e.StartDate).FirstOrDefault();
        public MiniGameEvent NextMiniGameEvent => WarmingUpEvents.Where(e => e != null).OrderBy(e => e.StartDate).FirstOrDefault();
    }
}

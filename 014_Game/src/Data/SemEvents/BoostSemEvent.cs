/*
 * Builds calendar boost events from a template: Initialize turns each of five numbered eventId
 * slots that resolves to a BoostEvent into a SingleBoostSemEvent child. Children take their dates
 * and activity from the parent through a back-reference that carries no Serialize attribute, so
 * the SubEvents setter re-links it after loading. A child is active while the parent is in
 * progress and its BoostEvent is unlocked, and a day-specific child only inside its 24-hour
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EngineOnline.Engine;
using EngineOnline.Engine.Utils;
using EngineOnline.OnlinePlatform;
using Game.Data.Events;
using Game.Data.Events.Extensions;
using Game.Data.Generic.Extensions;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Game.Data.SemEvents
{
    public static class BoostSemEventExtensions
    {
        /// <summary>
        /// A null sequence gives 0, as does an empty one; boosts of 0.5 and 1.0 sum to 1.5.
        /// </summary>
        public static float CalcBoost(this IEnumerable<IBoostSemEvent> events) => events?.Sum(e => e.Boost) ?? 0f;
    }
    
    /// <summary>
    /// A SemEvent that appears in the Calendar and can grant boots to playing `BoostEvents`
    /// </summary>
    [Serializable]
    public class BoostSemEvent : TimeLimitedEvent
    {
        private const int MAX_NUM_EVENTS = 5; // Amount of "eventId" slots in the event Template

        private List<SingleBoostSemEvent> _subEvents = new List<SingleBoostSemEvent>();

        public IEnumerable<SingleBoostSemEvent> SubEvents => _subEvents;
        public bool IsValid => CanParticipate && _subEvents.Count > 0;

        [Serialize]
        public List<SingleBoostSemEvent> __SubEvents
        {
            get => _subEvents;
            set
            {
                // Without this re-link, loaded children keep a null Origin, and their dates and
                // IsActive would fail.
                _subEvents = value;
                _subEvents.ForEach(e => e.SetOrigin(this));
            }
        }

        /// <summary> Is the event active? </summary>
        public bool IsActive(World world) => IsInProgress(world);

        public override bool Initialize(SocialEvent osirisEvent, int priority, JObject template)
        {
            var isValid = base.Initialize(osirisEvent, priority, template);
            if (isValid)
            {
                // Slots with a missing or unknown id are skipped, so the list can hold fewer than
                // five children, and IsValid is false when none resolve.
                for (int idx = 0; idx < MAX_NUM_EVENTS; ++idx)
                {
                    var eventId = template.FindValue<string>($"param_eventId{idx}");
                    var data = eventId.ToBoostEvent(); // All set? Valid data?
                    if (data != null)
                    {
                        var boost = template.FindValue($"param_boostValue{idx}", 0f);
                        // A day of -1, the default, makes the child span the whole parent period
                        // instead of a single day.
                        var day = template.FindValue($"param_day{idx}", -1);
                        _subEvents.Add(new SingleBoostSemEvent(this, data, boost, day));
                    }
                }
            }

            return isValid;
        }
    }

    [Serializable]
    public class SingleBoostSemEvent : IBoostSemEvent
    {
        private BoostSemEvent _origin;

        [Serialize]
        private float _boost;

        [Serialize]
        private int _day;

        internal BoostSemEvent Origin => _origin;

        /// <summary> The Data of the BoostEvent to modify </summary>
        public BoostEvent Data { get; private set; }

        /// <summary>
        /// A template boost of 0 falls back to the BoostEvent's own Boost value.
        /// </summary>
        public float Boost => _boost != 0 ? _boost : Data.Boost;
        public bool IsDaySpecific => _day >= 0;

        /// <summary>
        /// Day 0 is the parent's start day: with a parent starting at 10:00 and day 2, the window
        /// runs from two days later at 10:00 to 10:00 on the following day.
        /// </summary>
        public DateTime StartDate => IsDaySpecific ? Origin.StartDate.AddDays(_day) : Origin.StartDate;
        public DateTime EndDate => IsDaySpecific ? StartDate.AddDays(1) : Origin.EndDate;

        [Serialize]
        public string __DataID
        {
            get => Data?.Id;
            set => Data = value.ToBoostEvent();
        }

        public SingleBoostSemEvent()
        {
        }

        public SingleBoostSemEvent(BoostSemEvent origin, BoostEvent data, float boost, int day = -1)
        {
            _origin = origin;
            _boost = boost;
            _day = day;
            Data = data;
        }

        internal void SetOrigin(BoostSemEvent origin) => _origin = origin;

        public bool IsActive(World world)
        {
            if(!Origin.IsActive(world) || !Data.IsUnlocked(world))
                return false;

            if (IsDaySpecific)
            {
                var now = EngineOnline.Engine.Utils.ServerTime.Now;
                return StartDate <= now && now < EndDate;
            }

            return true;
        }
    }
}

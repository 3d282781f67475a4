/*
 * Holds the event calendar as a dictionary keyed by event ID and passes only events whose IsValid
 * is true to the date queries of BaseCalendar. Add attaches each event's saved state from the
 * profile that SetSavedData stores, so events added before a profile is set get no saved state
 * until SetSavedData runs. Load adds the given events and drops every stored ID that is not among
 * them. The DBG methods override one event's start and end dates; Add applies the override again
 * whenever that event is re-added, and the original dates are kept for restoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.PlayerProfile;
using Game.Data.SemEvents;
using Game.Utils;
using Ixtarex.Util;

namespace Game.Data.MiniGameEvents
{
    public class SEMCalendar : BaseCalendar
    {
        private string _dbg_eventId;
        private DateTime _dbg_oriStartDate;
        private DateTime _dbg_newStartDate;
        private DateTime _dbg_oriEndDate;
        private DateTime _dbg_newEndDate;

        /// <summary>
        /// Add replaces an existing entry that has the same ID.
        /// </summary>
        private Dictionary<string, MiniGameEvent> _events = new Dictionary<string, MiniGameEvent>();

        /// <summary>
        /// Counts every stored event, including the invalid ones that AllEvents filters out.
        /// </summary>
        public int Count => _events.Count;
        public override IEnumerable<MiniGameEvent> AllEvents => _events.Values.Where(e => e?.IsValid == true);

        private PlayerProfileComponent _profile = null;


        /// <summary>
        /// Returns the event under a debug date override, or else the current, next or previous
        /// event, in that order.
        /// </summary>
        public MiniGameEvent DBG_GetDebugTimeEvent()
        {
            return AllEvents.Where(e => _dbg_eventId != null && e.Id == _dbg_eventId).FirstOrDefault()
                ?? CurrentMiniGameEvent
                ?? NextMiniGameEvent
                ?? PreviousMiniGameEvent;
        }

        public void DBG_RestoreDate()
        {
            var ev = AllEvents.Where(e => _dbg_eventId != null && e.Id == _dbg_eventId).FirstOrDefault();
            _dbg_eventId = null;

            // _dbg_eventId is cleared before this, so Add writes back the original dates instead
            // of applying the override again.
            if (ev is EngineOnline.Engine.TimeLimitedEvent tle)
            {
                tle.StartDate = _dbg_oriStartDate;
                tle.EndDate = _dbg_oriEndDate;
                Add(ev);
            }
        }

        public void DBG_SetDebugDate(DateTime start, DateTime end, string eventId)
        {
            var ev = AllEvents.Where(e => eventId != null && e.Id == eventId).FirstOrDefault();
            if (ev != null)
            {
                // The original dates are captured only when switching to a different event, so
                // repeated calls for the same event keep the first dates for DBG_RestoreDate.
                if (_dbg_eventId != eventId)
                {
                    _dbg_eventId = eventId;
                    _dbg_oriStartDate = ev.StartDate;
                    _dbg_oriEndDate = ev.EndDate;
                }
                _dbg_newStartDate = start;
                _dbg_newEndDate = end;
                Add(ev);
            }
        }

        public void Add(MiniGameEvent ev)
        {
            if (ev?.Id != null)
            {
                // Stays null while no profile has been set.
                var saveEvent = _profile?.__SavedEvents?.Where(sd => sd.Id == ev.Id).FirstOrDefault();

                if (ev.Id == _dbg_eventId && ev is EngineOnline.Engine.TimeLimitedEvent tle)
                {
                    tle.StartDate = _dbg_newStartDate;
                    tle.EndDate = _dbg_newEndDate;
                }

                ev.SaveEvent = saveEvent as BaseSaveEvent;

                if (_events.ContainsKey(ev.Id))
                {
                    _events[ev.Id] = ev;
                }
                else
                {
                    _events.Add(ev.Id, ev);
                }
            }
        }

        public void ClearEvents()
        {
            _events.Clear();
        }

        public void SetSavedData(PlayerProfileComponent profile)
        {
            _events.ForEach(e =>
                e.Value.SaveEvent = profile.__SavedEvents.Where(sd => sd.Id == e.Value.Id).FirstOrDefault()
            );
            _profile = profile;
        }

        public List<BaseSaveEvent> GetSavedData()
        {
            return _events.Select(e => e.Value.SaveEvent).Where(s => s != null).ToList();
        }

        public void Load(IEnumerable<MiniGameEvent> events)
        {
            events?.ForEach(e => Add(e));

            // removes events not in calendar
            var toRemove = _events.Where(e => events == null || !events.Any(ne => ne.Id == e.Key)).Select(e => e.Key).ToList();
            if (toRemove.Count() > 0) toRemove.ForEach(id => _events.Remove(id));

            _profile?.UpdateSavedEvents();
        }

        public bool TryGet(string id, out MiniGameEvent ev)
        {
            if (id != null && _events.TryGetValue(id, out var e))
            {
                ev = e;
                return true;
            }
            else
            {
                ev = null;
                return false;
            }
        }
    }
}

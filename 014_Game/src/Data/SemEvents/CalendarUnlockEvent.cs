/*
 * Turns a calendar-unlock template into a pending reward-calendar unlock. Once the base event
 * validates and its start time has passed, it queues a progression for the template's calendar id
 * on GameRewardCalendarComponent.ToUnlock, ending at the event end date.
 */
using System;
using EngineOnline.Engine;
using EngineOnline.Engine.Utils;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Utils;
using Game.Utils.Extensions;
using Newtonsoft.Json.Linq;

namespace Game.Data.SemEvents
{
    /// <summary>
    /// Event corresponding to the unlock of a GameRewardCalendar Calendar defined by the GameDB Id specified 
    /// </summary>
    public class CalendarUnlockEvent : TimeLimitedEvent
    {
        public override bool Initialize(SocialEvent osirisEvent, int priority, JObject template)
        {
            var isValid = base.Initialize(osirisEvent, priority, template);
            // An event that has not started yet queues nothing here but is still reported as
            // valid.
            if (isValid && Game.Utils.ServerTime.Now >= osirisEvent.StartDate)
            {
                var calendarId = template.FindValue<string>("param_CalendarId");
                if (!String.IsNullOrEmpty(calendarId))
                {
                    // get the duration from eol param.
                    var paramValueMaxDays = template.FindValue("param_duration", 0);
                    var playerCalendarProgression = new GameRewardCalendarComponent.PlayerCalendarProgression(calendarId, osirisEvent.EndDate);
                    // A missing param_duration gives MaxDays 0.
                    playerCalendarProgression.MaxDays = paramValueMaxDays;
                    GameRewardCalendarComponent.ToUnlock.Add(playerCalendarProgression);
                }
            }

            return isValid;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// This class schedules local notifications on device according to rules set in the given RuleSet.
    /// Rules are set and saved in the database.
    /// Each scheduling rule is defined by an identifier and a time at which to schedule the notification.
    /// This scheduler must also be instanced to use native notifications, otherwise notifications will not be scheduled on the device.
    /// </summary>
    public class Scheduler<TConfig> : IScheduler where TConfig : ScheduleConfig
    {
        /// <summary>
        /// Notifications go through the given system; requests are queued until ReadyToSchedule is
        /// set.
        /// </summary>
        public Scheduler(INotificationSystem system)
        {
            System = system;
            RuleSet = new RuleSet<TConfig>();
        }
        
        /// <summary>
        /// If set to true, scheduling delays are shortened to a few seconds.
        /// </summary>
        public bool IsDelayReduced { get; set; }
        public bool SimulateDelay { get; set; }
        public bool AlwaysScheduleIfInPast { get; set; }
        public TimeSpanRange TimeRange { get; set; }

        private bool _ReadyToSchedule = false;

        /// <summary>
        /// Gets the world associated with this scheduler
        /// </summary>
        public World World { get { return GameApplication.Instance.World; } }

        /// <summary>
        /// Gets or sets the event set associated to this event manager.
        /// </summary>
        public RuleSet<TConfig> RuleSet { get; set; }

        public INotificationSystem System { get; set; }

        public bool Verbose { get; set; }

        /// <summary>
        /// Schedule notification should wait until it can. If the actual scheduling of notifications should happen when "ReadyToSchedule" is set to true, it means that notifications can be safely scheduled during the game.
        /// </summary>
        public bool ReadyToSchedule
        { 
            get => _ReadyToSchedule;
            set
            {
                if (_ReadyToSchedule != value)
                {
                    _ReadyToSchedule = value;
                    // Only a false-to-true change drains the queue; setting true again does
                    // nothing.
                    if (_ReadyToSchedule)
                        ConsumeScheduleRequest();
                }
            }
        }

        /// <summary>
        /// Queue of notifications schedule requests.
        /// Some devices can only schedule notifications some time after the game starts. As such, it
        /// is important to only schedule notification when it is appropriate to do so.
        /// </summary>
        Queue<Action> PendingScheduleRequests = new Queue<Action>();

        public virtual async Task<bool> IsNotificationAuthorized(TConfig cfg)
        {
            return true;
        }

        public void Schedule(NotificationArgs args, bool cancelPrevious = true)
        {
            // The key is encoded now, but the call to the system may wait in the queue.
            args.Key = NotificationKeyCodec.Encode(args.Key, System.Context.KeyFormat);
            Action action = () =>
            {
                System.ScheduleLocalNotification(args, cancelPrevious);
            };

            if (ReadyToSchedule)
            {
                action();
            }
            else
            {
                PendingScheduleRequests.Enqueue(action);
            }
        }

        /// <summary>
        /// Sets or overrides the value of a triggering time associated with the corresponding event key in the 
        /// scheduler database at scheduler database at run-time
        /// </summary>
        /// <param name="cfgKey">The key to set a event</param>
        public void Schedule(string cfgKey, DateTime? eventDate = null, DateTime? displayDate = null, string defaultMsg = null)
        {
            if (RuleSet != null)
            {
                // An unknown key falls back to DefaultConfig while custom_type keeps the caller's
                // key, so cancel and reschedule use that key.
                var cfg = RuleSet.Get(cfgKey) ?? RuleSet.DefaultConfig;

                if (cfg != null)
                {
                    Schedule(cfg, cfgKey, eventDate, displayDate, defaultMsg);
                }
            }
        }

        public void Schedule(TConfig cfg, string custom_type = null, DateTime? eventDate = null, DateTime? displayDate = null, string defaultMsg = null)
        {
            eventDate = ToLocalTime(eventDate);
            displayDate = ToLocalTime(displayDate);

            string effectiveKey = custom_type ?? cfg.Key;

            Action action = () =>
            {
                // Posted to the application context so scheduling runs there even when the request
                // came from another thread.
                GameApplication.Instance.Context.Post((x) =>
                {
                    this._ScheduleAt(cfg, effectiveKey, eventDate, displayDate, defaultMsg).FireAndForgetTask();
                }, null);
            };

            if (ReadyToSchedule)
                action();
            else
                PendingScheduleRequests.Enqueue(action);
        }

        async Task _ScheduleAt(TConfig cfg, string custom_type = null, DateTime? eventDate = null, DateTime? displayDate = null, string defaultMsg = null)
        {
            if (World == null || System == null)
                return;

            if (cfg == null)
                return;

            // The previous notification for this key is cancelled even when the new one ends up
            // disabled or dropped, so rescheduling always replaces it.
            System.CancelLocalNotification(NotificationKeyCodec.Encode(custom_type, System.Context.KeyFormat));

            var masterKey = cfg.Key;

            bool authorized = await IsNotificationAuthorized(cfg);

            if (!cfg.Enabled || !authorized)
            {
                return;
            }

            var now = DateTime.Now;
            var eventTime = eventDate?? now;

            // A midnight-only date is moved back one second so it lands on the previous day, e.g.
            // 2:00:00 becomes 1:59:59 the day before.
            if (eventTime != now && eventTime.Date == eventTime)
            {
                // If the date received is only a date without hour/mins.
                eventTime = eventTime.SafeAddTimeSpan(TimeSpan.FromSeconds(-1));
            }
            
            TimeSpan delay;
            bool ignoreDelayIfNegative = false;

            var placement = cfg.Placement;
            var delta = eventTime - now;
            switch (placement)
            {
                case SchedulingPlacement.Before:
                    // Before subtracts the configured seconds: an event 2h away with Delay 600
                    // gives a delay of 1h50m.
                    delay = MakeTimeSpan(delta - TimeSpan.FromSeconds(cfg.Delay));
                    ignoreDelayIfNegative = true;
                    break;
                case SchedulingPlacement.After:
                    delay = MakeTimeSpan(delta + TimeSpan.FromSeconds(cfg.Delay));
                    break;
                case SchedulingPlacement.ExactlyAt:
                case SchedulingPlacement.At:
                default:
                    delay = MakeTimeSpan(delta);
                    break;
            }

            // Past delays are dropped, except with IsDelayReduced, where they are pushed 5 seconds
            // ahead.
            if (delay < TimeSpan.Zero)
            {
                if (IsDelayReduced)
                {
                    delay = TimeSpan.FromSeconds(5);
                }
                else
                {
                    return;
                }
            }

            if (TimeRange != null)
            {
                // Before may be pulled back to the same day's window end, while other placements
                // move on to the next day's window start.
                var reframedDelay = ReframeDelay(now, delay, ignoreDelayIfNegative);
                // Reframing must keep the placement promise: Before may not move later, After may
                // not move earlier, ExactlyAt may not move at all.
                if (!ValidateTimePlacement(reframedDelay, delay, placement))
                {
                    return;
                }
                delay = reframedDelay;
            }


            var date = now.SafeAddTimeSpan(delay);

            // Checked again because reframing can change the date.
            if (date < now && !AlwaysScheduleIfInPast)
                return;

            var ns = new NotificationArgs();

            
            ns.Message = cfg.GetLocalizedMessage(defaultMsg, displayDate ?? date);
            // Without a message nothing is scheduled, so a config without a localized string and
            // no defaultMsg is silent.
            if (String.IsNullOrEmpty(ns.Message))
            {
                return;
            }

            ns.Key = NotificationKeyCodec.Encode(custom_type, System.Context.KeyFormat);
            ns.Data = MakeJsonPayload(cfg);
            ns.IconBadgeNumber = System.BadgeNumber;
            ns.SoundName = System.SoundName;


            if (SimulateDelay)
            {
                // Waits here and then fires at once; the wait is capped at Int32.MaxValue
                // milliseconds, about 24.8 days.
                await Task.Delay((int)Math.Min(delay.TotalMilliseconds, Int32.MaxValue));
                ns.Offset = TimeSpan.FromSeconds(0);
            }
            else
            {
                ns.Offset = delay;
            }


            System.ScheduleLocalNotification(ns, false);
        }

        /// <summary>
        /// Cancel queued event (local & remote) in the device notification center with the specified CfgKey.
        /// </summary>
        /// <param name="cfgKey">The ID of the event to remove from the queue.  May be a master key or a specific key (full key = masterKey+customValue)</param>
        public void Cancel(string cfgKey, bool forceOnMainContext = true)
        {
            cfgKey = NotificationKeyCodec.Encode(cfgKey, System.Context.KeyFormat);

            if (forceOnMainContext)
            {
                Action action = () =>
                {
                    System.CancelLocalNotification(cfgKey);
                };

                // Runs inline when already on the context thread, so the cancel is not deferred
                // behind other posted work.
                if (GameApplication.Instance.Context.IsOnExecutingThread)
                {
                    action();
                }
                else
                {
                    GameApplication.Instance.Context.Post((x) =>
                    {
                        action();
                    }, null);
                }
            }
            else
            {
                System.CancelLocalNotification(cfgKey);
            }
        }

        /// <summary>
        /// Cancel all events in the device notification center.
        /// </summary>
        void IScheduler.CancelAll(bool forceOnMainContext)
        {
            if (forceOnMainContext)
            {
                Action action = () =>
                {
                    System.CancelAllLocalNotifications();
                };

                if (GameApplication.Instance.Context.IsOnExecutingThread)
                {
                    action();
                }
                else
                {
                    GameApplication.Instance.Context.Post((x) =>
                    {
                        action();
                    }, null);
                }
            }
            else
            {
                System.CancelAllLocalNotifications();
            }
        }

        protected virtual JObject MakeJsonPayload(TConfig cfg)
        {
            return new JObject()
            {
                { "type", cfg.Key }
            };
        }
        protected virtual bool ValidateTimePlacement(TimeSpan reframedDelay, TimeSpan expectedDelay, SchedulingPlacement placement)
        {
            if (reframedDelay < TimeSpan.Zero)
                return false;

            if (placement == SchedulingPlacement.Before && reframedDelay > expectedDelay)
                return false;

            if (placement == SchedulingPlacement.After && reframedDelay < expectedDelay)
                return false;
            if (placement == SchedulingPlacement.ExactlyAt && reframedDelay != expectedDelay)
                return false;

            return true;
        }
        TimeSpan MakeTimeSpan(int hours)
        {
            return MakeTimeSpan(TimeSpan.FromHours(hours));
        }

        TimeSpan MakeTimeSpan(TimeSpan timespan)
        {
            if (IsDelayReduced)
            {
                // Shrinks a delay to 1/360, capped at 10 s, plus 5 s: one hour becomes 15 s, and
                // anything 1h or more becomes at most 15 s.
                return TimeSpan.FromSeconds(Math.Min(timespan.TotalSeconds / 360.0, 10.0)) + TimeSpan.FromSeconds(5);
            }
            else
                return timespan;
        }


        /// <summary>
        /// Consumes all schedule requests made before this point.
        /// This function can be invoked even if the scheduler is already operational, it has no adverse effect
        /// </summary>
        void ConsumeScheduleRequest()
        {
            // The lock stops two drains overlapping; actions posted from here run later on the
            // application context.
            lock(PendingScheduleRequests)
            {
                // Consume all scheduling requests
                while (PendingScheduleRequests.Count > 0)
                {
                    var action = PendingScheduleRequests.Dequeue();
                    action();
                }
            }
        }

        /// <summary>
        /// Fix the scheduling delay to comply with Placements/Time restrictions
        /// </summary>
        /// <param name="now">Now of when the delay was computed, usually when SchedulingAt is called</param>
        /// <param name="delay">The time delay</param>
        /// <param name="trySameDayIfTooLate">True if delay can be rescheduled in order to happen the same day (mostly used for Before placement). False force the scheduler to fix delay the next day</param>
        /// <returns>The fixed delay</returns>
        TimeSpan ReframeDelay(DateTime now, TimeSpan delay, bool trySameDayIfTooLate = false)
        {
            if (IsDelayReduced || TimeRange == null)
            {
                return delay;
            }

            var target = now + delay;
            var targetTime = target.TimeOfDay;

            var compare = TimeRange.Compare(targetTime);

            if (compare == 0)
                return delay;

            DateTime fixedTarget = target;
            // Too early moves to the same day's window start; too late moves to window end or the
            // next day's start.
            if (compare < 0)
            {
                fixedTarget = target.Date + TimeRange.Min;
            }
            else
            {
                if (trySameDayIfTooLate)
                    fixedTarget = target.Date + TimeRange.Max;
                else
                    fixedTarget = target.Date + TimeSpan.FromDays(1) + TimeRange.Min;
            }

            // A delay worked out from a past window end can be negative, which
            // ValidateTimePlacement then rejects.
            return fixedTarget - now;
        }

        DateTime? ToLocalTime(DateTime? dateTime)
        {
            if (dateTime.HasValue)
            {
                var d = dateTime.Value;
                // Unspecified kinds are treated as UTC by DateTime.ToLocalTime, and local values
                // are returned as they are.
                return d.ToLocalTime();
            }

            return null;
        }
    }


    /// <summary>
    /// Default scheduler class handling common schedule event configurations.
    /// </summary>
    public class Scheduler : Scheduler<ScheduleConfig>
    {
        public Scheduler(INotificationSystem system)
            : base(system)
        {
        }
    }
}

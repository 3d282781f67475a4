using System;
using System.Linq;
using EngineOnline.Engine;
using Game.Data.MiniGameEvents;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;
using Game.Data.MiniGameEvents.Common;

namespace Game.Data.MiniGameEvents.Extensions
{
    using Ixtarex.Engine;

    /// <summary>
    /// Date and state helpers for IEvent, plus lookups that find the mini-game event in play and
    /// resolve speed-control and pit-stop table keys.
    /// </summary>
    public static class EventExtensions
    {
        /// <summary>
        /// Prefix for the names built by EventName.
        /// </summary>
        private const string EVENT_NAME = "Event";

        #region IEvent methods

        /// <summary> Get the date when the event is visible in the drawer before its start. </summary>
        public static DateTime GetWarmUpStartDate(this IEvent e) =>
            e.StartDate.AddDays(-e.UpcomingDuration);

        /// <summary> Get the start time of an event. </summary>
        public static DateTime GetStartDate(this IEvent e) =>
            e.StartDate;

        /// <summary> Get the end time of an event. </summary>
        public static DateTime GetEndDate(this IEvent e) =>
            e.EndDate;

        /// <summary> Get the date the results screen will be hidden (ie. end of the results period). </summary>
        public static DateTime GetRemoveDate(this IEvent e) =>
            e.EndDate.AddDays(e.ResultsDuration);

        /// <summary> Check if the event is in "upcoming" state </summary>
        public static bool IsWarmingUp(this IEvent e) =>
            e.GetWarmUpStartDate().IsPast() && e.GetStartDate().IsFutur();

        /// <summary> Check if the event is in "running" state </summary>
        public static bool IsRunning(this IEvent e) =>
            e.StartDate.IsPast() && e.EndDate.IsFutur();

        /// <summary> Check if the event is in "finishing" state </summary>
        public static bool IsCoolingOff(this IEvent e) =>
            e.GetEndDate().IsPast() && e.GetRemoveDate().IsFutur();

        /// <summary>
        /// Builds "Event_{Type}_{Id}"; for example, type PitStop with id "42" gives
        /// "Event_PitStop_42".
        /// </summary>
        public static string EventName(this IEvent e) =>
            string.Format("{0}_{1}_{2}", EVENT_NAME, e.Type, e.Id);

        /// <summary> The event as the mini-game event type wanted, or null when it is another kind. </summary>
        public static T GetMiniGameEvent<T>(this IEvent e) where T : class, IEvent =>
            e as T;

        #endregion


        /// <summary>
        /// Return the current event played component
        /// </summary>
        /// <returns>Current event or null</returns>
        public static Game.Components.Gameplay.MiniGames.Events.EventComponent CurrentMiniGameComponent(this World world)
        {
            // A null world gives null rather than throwing.
            if (world == null)
            {
                return null;
            }
            var eventManager = Game.Components.Gameplay.Buildings.Events.EventManagerComponent.SafeLoader.GetInst(world);
            // When an event manager exists, its ActiveEvent is returned even if that is null. The
            // component scan below only runs when there is no manager.
            if (eventManager != null)
            {
                return eventManager.ActiveEvent;
            }
            // With no manager, search every component in the world tree.
            var events = world.Root.AllComponents.OfType<Components.Gameplay.MiniGames.Events.EventComponent>();
            if (events.Count() < 0)
            {
                return null;
            }
            // A single component is returned whatever its state.
            if (events.Count() == 1)
            {
                return events.First();
            }
            // With several components, the order is: cooling off with a reward still to give, then
            // in progress, then cooling off before its remove date. If none match, the result is
            // null.
            return events
                       .Where(ec => ec.State == Components.Gameplay.MiniGames.Events.EventComponent.EEventState.CoolOff && ec.Data?.HasRewardToGive == true).FirstOrDefault()
                   ?? events.Where(ec => ec.State == Components.Gameplay.MiniGames.Events.EventComponent.EEventState.InProgress).FirstOrDefault()
                   ?? events.Where(ec => ec.State == Components.Gameplay.MiniGames.Events.EventComponent.EEventState.CoolOff && ec.Data?.GetRemoveDate().IsFutur() == true).FirstOrDefault();
        }

        /// <summary>
        /// Retrun the event of the current played component
        /// </summary>
        /// <returns>Current event or null</returns>
        public static IEvent CurrentMiniGameEvent(this World world)
        {
            // Null when no component is found or the component has no data.
            return CurrentMiniGameComponent(world)?.Data;
        }

        /// <summary>
        /// Get an event in EngineOnline by its id
        /// </summary>
        public static IEvent GetMiniGameEvent(this World world, string eventId)
        {
            // Every step is null-conditional, so a missing CRM, user component or event list gives
            // null. With duplicate ids the first match wins.
            return world.GetCRM()?
                .GetUserComponent<EngineOnline.Engine.TimeLimitedEventsComponent>(world.LocalCredential())?
                .GetEvents<Data.SemEvents.MiniGameEvent>()?
                .Where(e => e.Id == eventId)
                .FirstOrDefault();
        }

        #region Extensions
        /// <summary>
        /// Returns the parameters for the event's type. A null event, or a type other than PitStop
        /// or SpeedControl, gets the common defaults.
        /// </summary>
        public static Params GetParams(this IEvent e)
        {
            if (e != null)
            {
                switch (e.Type)
                {
                    case EEventType.PitStop:
                        return MiniGameEvents.PitStops.Parameters;
                    case EEventType.SpeedControl:
                        return MiniGameEvents.SpeedControls.Parameters;
                }
            }
            return Data.MiniGameEvents.Common.Params.CommonDefault;
        }
        /// <summary>
        /// Key lookups into the speed-control tables. The variants without "Data" give null when
        /// the row is missing.
        /// </summary>
        public static GameData<SpeedControlToken> ToSpeedControlTokenData(this ESpeedControlCategory self) =>
            SpeedControls.TokensTable.GetByKey(self);

        public static SpeedControlToken ToSpeedControlToken(this ESpeedControlCategory self) =>
            self.ToSpeedControlTokenData()?.Data;

        public static GameData<SpeedControlCup> ToSpeedControlCupData(this string self) =>
            SpeedControls.CupsTable.GetByKey(self);

        public static SpeedControlCup ToSpeedControlCup(this string self) =>
            self.ToSpeedControlCupData()?.Data;

        public static GameData<SpeedControlRace> ToSpeedControlRaceData(this string self) =>
            SpeedControls.RacesTable.GetByKey(self);

        public static SpeedControlRace ToSpeedControlRace(this string self) =>
            self.ToSpeedControlRaceData()?.Data;

        public static GameData<SpeedControlCar> ToSpeedControlCarData(this string self) =>
            SpeedControls.CarsTable.GetByKey(self);

        public static SpeedControlCar ToSpeedControlCar(this string self) =>
            self.ToSpeedControlCarData()?.Data;

        /// <summary>
        /// Key lookup into the pit-stop teams table. ToPitStopTeam gives null when the row is
        /// missing.
        /// </summary>
        public static GameData<PitStopTeam>  ToPitStopTeamData(this string self) =>
            PitStops.TeamsTable.GetByKey(self);
        
        public static PitStopTeam ToPitStopTeam(this string self)
            => self.ToPitStopTeamData()?.Data;
        
        /// <summary>
        /// Never returns null: an unknown team falls back to PitStopTeam.Empty.
        /// </summary>
        public static PitStopTeam ToSafePitStopTeam(this string self)
            => self.ToPitStopTeam() ?? PitStopTeam.Empty;

        /// <summary>
        /// Looks up the id in the SEM calendar and gives null when it is not found.
        /// </summary>
        public static Data.SemEvents.MiniGameEvent ToEvent(this string self, World w)
        {
            return Calendar.SemCalendar.Get(w, true).TryGet(self, out var ev) ? ev : null;
        }
        #endregion Extensions
    }
}

/*
 * Exposes the game's time-limited events: boost events flattened into their sub-events and
 * competition events, each filterable by validity and by whether they are running in the world. It
 * also keeps the mini-game calendar in step with received events. On start it subscribes to the
 * base component's notifications. When events arrive it loads the calendar and signals its static
 * SafeLoader so callbacks waiting for this component run. A debug switch can disable the events,
 * and the IFastAccess members map member names to numeric tokens, passing unknown names and deeper
 * levels to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using EngineOnline.Engine;
using Game.Data.SemEvents;
using System.Threading.Tasks;
using Game.Utils;
using Ixtarex.Util;
using Game.Data.Extensions;
using Game.Data;
using EngineOnline.OnlinePlatform;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using Game.Components.Gameplay.MiniGames.Events;
using System;
using static Game.Data.MiniGameEvents.Calendar;
using Ixtarex.Engine.UI.Diagnostics;

namespace Game.Components.CRM
{
    [Ixtarex.Engine.Component("CRM/", false)]
    public class GameTleComponent : TimeLimitedEventsComponent, Ixtarex.Aspects.IFastAccess
    {
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        
        /// <summary>
        /// Only valid boost events contribute, and each contributes all its sub-events; whether a
        /// sub-event is running is checked separately in ActiveBoostEvents.
        /// </summary>
        private IEnumerable<SingleBoostSemEvent> _AllBoostEvents => GetEvents<BoostSemEvent>().Where(e => e.IsValid).SelectMany(e => e.SubEvents);
        public IEnumerable<IBoostSemEvent> AllBoostEvents => _AllBoostEvents;

        public IEnumerable<IBoostSemEvent> ActiveBoostEvents => _AllBoostEvents.Where(e => e.IsActive(World));



        public IEnumerable<CompetitionEvent> AllCompetitionEvents => GetEvents<CompetitionEvent>();
        public IEnumerable<CompetitionEvent> ValidCompetitionEvents => AllCompetitionEvents.Where(e => e.IsValid);

        public IEnumerable<CompetitionEvent> ActiveCompetitionEvents => AllCompetitionEvents.Where(e => e.IsValid && e.IsInProgress(World));

        /// <summary>
        /// Fetches this user's CRM component by FedId and reruns event retrieval with its current
        /// config, both under the component's cancellation token.
        /// </summary>
        public async Task ForceRefresh()
        {
            var crm = await World.GetCRM().GetUserComponentAsync<CRMComponent>(FedId, CancellationToken);

            await RetrieveEventsAsync(crm.CrmConfig, CancellationToken);
        }

        
        void _SetMiniGameCalendar()
        {
            // Load sem calendar
            SemCalendar.Get(World, true).Load(GetEvents<MiniGameEvent>());

        }


        public override void OnStart()
        {
            base.OnStart();

            OnEventsReceived += TimeLimitedEventsComponent_OnEventsReceived;
            OnEventsStarted += TimeLimitedEventsComponent_OnEventsStarted;
            OnEventsFinished += TimeLimitedEventsComponent_OnEventsFinished;

            // When no load is in progress, the handler runs at once so the calendar and SafeLoader
            // pick up events already held before the subscription.
            if (!IsLoadingEvents)
            {
                TimeLimitedEventsComponent_OnEventsReceived(this, EventArgs.Empty);
            }
        }

        public override void OnStop()
        {
            OnEventsReceived -= TimeLimitedEventsComponent_OnEventsReceived;
            OnEventsStarted -= TimeLimitedEventsComponent_OnEventsStarted;
            OnEventsFinished -= TimeLimitedEventsComponent_OnEventsFinished;

            // Handlers are removed before the calendar is cleared below, so a late notification
            // cannot refill it from this stopped component.
            SafeLoader.ClearInstance(this);

            SemCalendar.Get(World, true)?.ClearEvents();

            base.OnStop();
        }

        private void TimeLimitedEventsComponent_OnEventsReceived(object sender, EventArgs e)
        {
            // The calendar is loaded before RaiseLoad, so code resumed by the loader finds the
            // mini-game events already in place.
            _SetMiniGameCalendar();

            SafeLoader.RaiseLoad(this);
        }

        private void TimeLimitedEventsComponent_OnEventsFinished(object sender, IEnumerable<TimeLimitedEvent> events)
        {
        }

        private void TimeLimitedEventsComponent_OnEventsStarted(object sender, IEnumerable<TimeLimitedEvent> newEvents)
        {
        }

        [Debug("Racing")]
        public static bool EVT_SEMDisabled
        {
            // Reads only the static flag; the per-instance flag is copied from it in
            // AddPersistentEvents.
            get => DGB_StaticSEMDisabled;
            set
            {
                DGB_StaticSEMDisabled = value;
                // Forwards the new value to the loaded component, or to the component once it
                // loads.
                SafeLoader.OnClientLoad(l => l.DBG_SetSEMDisabledState(value));
            }
        }

        /// <summary>
        /// Compares against the instance flag before storing the new value, so a refetch is fired
        /// only on a real change. The refetch is not awaited, runs under the world's cancellation
        /// token with the local credential's CRM config, and is skipped when no config is found.
        /// </summary>
        public void DBG_SetSEMDisabledState(bool isDisabled)
        {
            //If we are toggling SEM
            if (DGB_SEMDisabled != isDisabled)
            {
                //We need to reload events
                var crm = World.GetCRM()?.GetUserComponent<CRMComponent>(Components.PlayerProfile.WorldExtensions.LocalCredential(World));
                var config = crm?.CrmConfig;
                
                if (config   != null) { Ixtarex.Util.MoreAsync.FireAndForgetTask(RetrieveEventsAsync(config, World.CancellationToken)); }            
                 
            }

            DGB_SEMDisabled = isDisabled;
        }

        protected override async Task AddPersistentEvents(ICollection<string> eventIds, System.Threading.CancellationToken ct)
        {
            // The assignment copies the static debug flag into the instance field and then tests
            // it; when disabled, every requested id is removed and the method returns without
            // waiting for the profile.
            if ((DGB_SEMDisabled = DGB_StaticSEMDisabled) == true)
            {
                eventIds.Clear();
                return;
            }

            // Turns the callback-based profile loader into an awaitable step: the task completes
            // once the profile callback has run.
            var tcs = new TaskCompletionSource<bool>();

            // Wait for player component to load
            PlayerProfileComponent.SafeLoader.OnClientLoad((profile) =>
            {
                profile.__SavedEvents?.ForEach(e =>
                {
                    // Adds only saved events whose end date has passed and whose score is
                    // positive, and never adds an id twice.
                    if (e.EndDate.IsPast() && e.Score > 0 && !eventIds.Contains(e.Id))
                    {
                        eventIds.Add(e.Id);
                    }
                });

                // TrySetResult does not throw if the callback runs again after the task has
                // completed.
                tcs.TrySetResult(true);
            });

            await tcs.Task;
        }

        private bool DGB_SEMDisabled = false;
        public static readonly SafeLoader<GameTleComponent> SafeLoader = new SafeLoader<GameTleComponent>();
        public static bool DGB_StaticSEMDisabled = false;

        /// <summary>
        /// Handles tokens from GetFastAccessToken: a level above zero goes to the base class one
        /// level down, and token 1 writes the debug flag. Tokens 2 to 7 are read-only properties,
        /// so writes to them are ignored, and any other token throws.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level > 0) {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else {
            switch (token)
    {
        
            case 1:
                this.DGB_SEMDisabled = (System.Boolean)value;
                break;
        
            case 2:
                break;
        
            case 3:
                break;
        
            case 4:
                break;
        
            case 5:
                break;
        
            case 6:
                break;
        
            case 7:
                break;
        
    default:throw new Ixtarex.Aspects.FastAccessException(token);
    }
            }
        }

 
        /// <summary>
        /// Reads use the same dispatch: token 1 returns the debug flag and tokens 2 to 7 return the
        /// event properties, evaluated at the time of the call.
        /// </summary>
        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level > 0) {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            else {
            switch (token)
    {
        
            case 1:
                return this.DGB_SEMDisabled;
        
            case 2:
                return this._AllBoostEvents;
        
            case 3:
                return this.AllBoostEvents;
        
            case 4:
                return this.ActiveBoostEvents;
        
            case 5:
                return this.AllCompetitionEvents;
        
            case 6:
                return this.ValidCompetitionEvents;
        
            case 7:
                return this.ActiveCompetitionEvents;
        
    default:throw new Ixtarex.Aspects.FastAccessException(token);
    }
            }
        }
        
        /// <summary>
        /// Synchronized on a static method locks on the type, so lazy map creation and lookups run
        /// one caller at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // Keys pair the assembly-qualified type name with the member name; the map is built
            // once, on the first call.
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(7) { { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.CRM.GameTleComponent", "DGB_SEMDisabled"), 1 }, { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.CRM.GameTleComponent", "_AllBoostEvents"), 2 }, { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.CRM.GameTleComponent", "AllBoostEvents"), 3 }, { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.CRM.GameTleComponent", "ActiveBoostEvents"), 4 }, { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.CRM.GameTleComponent", "AllCompetitionEvents"), 5 }, { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.CRM.GameTleComponent", "ValidCompetitionEvents"), 6 }, { new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.CRM.GameTleComponent", "ActiveCompetitionEvents"), 7 } };
            int token;
            // The base class resolves unknown members with the level increased by one. A known
            // token gets the level stored from bit 24 upward, so token 3 at level 1 becomes 3 |
            // 0x1000000, and at level 0 it stays 3.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = EngineOnline.Engine.TimeLimitedEventsComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else token |= (level << 24);
            return token;
        }
    }
}

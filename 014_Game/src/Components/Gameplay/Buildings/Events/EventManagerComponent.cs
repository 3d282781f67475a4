/*
 * Drives the building that hosts timed mini-game events. It picks one event from the calendar,
 * loads that event's template under a shared container object, and keeps the event component's
 * state (Pending, InProgress, CoolOff, Completed) in step with server time. Control enters through
 * _Refresh, which runs on post-start, when the TLE component reports events, when server time is
 * validated, and from timers set at the next date boundary; it merges overlapping calls and runs
 * _InitEvent, which starts, reuses or tears down the instance. State changes go out through
 * OnStateWillChange and OnStateChanged, and reward readiness through OnRewardReady on a separate
 * timer. The component also converts two reward token kinds for racing events, drives the CanRace
 * bubble from the energy token, and offers debug commands that fabricate, persist, reload and
 * time-shift test racing events, plus a fast-access table mapping member names to integer tokens.
 */
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Util;
using Ixtarex.Sequences;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.CRM;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Components.Cheats;
using Game.Data;
using Game.Data.Tutorial;
using static Game.Data.Building;
using Game.Data.Cars;
using Game.Data.SemEvents;
using Game.Data.MiniGameEvents;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.Extensions;
using Game.Utils;
using Game.Utils.TokenTables;
using Game.UI;
using Game.Tutorial;
using Game.Utils.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using EngineOnline;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.IO;
using System;
using System.Linq;
using System.Collections.Generic;
using Game.Data.Cars.Extensions;
using Calendar = Game.Data.MiniGameEvents.Calendar;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Events
{
    /// <summary>
    /// Building component of type Event that is also registered as an inventory token converter and
    /// exposes its members through integer fast-access tokens.
    /// </summary>
    [Component( "Buildings/Events/" )]
    [Scriptable]
    public class EventManagerComponent : BuildingComponent, ITokenConverter, IFastAccess
    {
        /// <summary>
        /// Signature shared by both state events; the third argument is the state being entered for
        /// OnStateWillChange and the state just left for OnStateChanged, as _UpdateEventState and
        /// _DestroyEvent pass them.
        /// </summary>
        public delegate void EventStateHandler( EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState );
        public delegate void EventRewardReadyHandler( EventComponent ev );

        /// <summary>
        /// Raised just before the active event's state is written, so handlers still see the
        /// outgoing State on the event and receive the incoming one as the third argument.
        /// </summary>
        public event EventStateHandler OnStateWillChange;
        /// <summary>
        /// Raised after the state is written, with the previous state; _DestroyEvent may raise it
        /// with a null event when the container held no instance.
        /// </summary>
        public event EventStateHandler OnStateChanged;
        /// <summary>
        /// Raised by RewardReady when the timer set at SavedData.RewardReadyDate fires, with
        /// whatever event is active at that moment.
        /// </summary>
        public event EventRewardReadyHandler OnRewardReady;

        public EventComponent ActiveEvent { get { return _event; } }
        /// <summary>
        /// Both fall back to neutral values (UNKNOWN, None) while no event is instantiated, so
        /// callers need not null-check ActiveEvent first.
        /// </summary>
        public EEventType Type { get { return _event?.Type ?? EEventType.UNKNOWN; } }
        public EventComponent.EEventState State { get { return _event?.State ?? EventComponent.EEventState.None; } }

        /// <summary>
        /// Read from the calendar on each access, so it may list events that have no instance under
        /// the container yet.
        /// </summary>
        public IEnumerable<MiniGameEvent> UpcomingEvents { get { return Calendar.Get( World ).UpcomingEvents; } }

        /// <summary>
        /// Interaction is offered only while an event instance exists, on top of the base building
        /// rules.
        /// </summary>
        public override bool IsInteractive { get { return base.IsInteractive && _event != null; } }

        /// <summary>
        /// Name of the child object under which every event template is loaded; OnStart reuses an
        /// existing object with this name before creating one.
        /// </summary>
        private const string CONTAINER_NAME = "EventContainer";

        //==========================================================================================
        public static readonly SafeLoader<EventManagerComponent> SafeLoader = new SafeLoader<EventManagerComponent>();

        //==========================================================================================
        private GameObject _container;
        /// <summary>
        /// The event component currently driven; cleared by _DestroyEvent and found again by
        /// _GetEvent through the container's child names.
        /// </summary>
        private EventComponent _event;

        /// <summary>
        /// _isInitializing stays true from the moment _Refresh queues _InitEvent until that pass
        /// ends; _shoudRecallInitEvent records that another refresh arrived meanwhile, so
        /// _InitEvent reruns once at its end instead of two passes overlapping.
        /// </summary>
        private bool _isInitializing = false;
        private bool _shoudRecallInitEvent = false;

        /// <summary>
        /// True until the first _UpdateEventState after post-start, letting that first pass arm the
        /// reward timer even when the state is unchanged; _waitRewardReadyTask holds the scheduled
        /// update handle, with zero meaning no timer is pending.
        /// </summary>
        private bool _isFirstUpdateSinceStart = true;
        private uint _waitRewardReadyTask = 0;

        // FOR DEBUG
        [Debug( "Events" )]
        public static bool EVT_RacingPersistent { get; set; } = false;

        /// <summary>
        /// Minutes between a fabricated event's start and end dates; each Choice name in this group
        /// matches a static dictionary further down that lists the selectable values, here
        /// Durations.
        /// </summary>
        [Debug( "Events" ), Choice( "Durations" )]
        public static int EVT_RacingDuration { get; set; } = 10; // In Min.

        /// <summary>
        /// Minutes from now until the first fabricated event starts; 0 starts it at once.
        /// </summary>
        [Debug( "Events" ), Choice( "Delays" )]
        public static int EVT_RacingDelay { get; set; } = 0; // In Min.

        /// <summary>
        /// Sent as param_rank_computing, clamped by DEBUG_AddEventImpl to at most the cool-off
        /// minutes.
        /// </summary>
        [Debug( "Events" ), Choice( "Delays" )]
        public static int EVT_RankComputeMin { get; set; } = 1; // In Min.

        /// <summary>
        /// Cool-off in minutes, converted to days for param_results_duration; 5 becomes 5 / 1440,
        /// about 0.0035 days.
        /// </summary>
        [Debug( "Events" ), Choice( "Cooloff" )]
        public static int EVT_RacingCooloffMin { get; set; } = 5; // In Min.

        /// <summary>
        /// When set, only the first fabricated event of a batch carries a tournament leaderboard
        /// block.
        /// </summary>
        [Debug( "Events" )]
        public static bool EVT_RacingUseLeaderboard { get; set; } = true;

        /// <summary>
        /// Spacing in days between successive fabricated events when extra future ones are
        /// requested; 1 places them 1440 minutes apart.
        /// </summary>
        [Debug( "Events" ), Choice( "EventConsecutiveDelays" )]
        public static int EVT_RacingConsecutiveDelayDays { get; set; } = 1; // In Days.

        /// <summary>
        /// Construction may queue a reload of a persisted debug event; _ReloadSavedEvent does
        /// nothing unless EVT_RacingPersistent is set and the backup file exists.
        /// </summary>
        public EventManagerComponent()
            : base( EType.Event )
        {
            _ReloadSavedEvent();
        }

        /// <summary>
        /// Returns the instance for data, keeping _event when its data id already matches and
        /// otherwise looking for the container child named by data.EventName() and its first
        /// EventComponent. The result is null when no such child or component exists, and any found
        /// instance gets RefreshData before it is returned, on the cached path too.
        /// </summary>
        private EventComponent _GetEvent( MiniGameEvent data )
        {
            if ( _event?.__DataId != data.Id )
            {
                var goContainer = _container.GetChildByName( data.EventName() );
                _event = goContainer?.Components.OfType<EventComponent>().FirstOrDefault();
            }

            _event?.RefreshData();

            return _event;
        }

        /// <summary>
        /// Derives the state from dates only: a future start gives Pending, else a future end gives
        /// InProgress, else a future remove date gives CoolOff, else Completed. Example: start and
        /// end passed, remove date tomorrow, gives CoolOff. Notifications fire only when the
        /// derived state differs from the stored one.
        /// </summary>
        private void _UpdateEventState()
        {
            if ( _event != null )
            {
                var oldEvState = _event.State;
                var newEvState = _event.Data.StartDate.IsFutur() ? EventComponent.EEventState.Pending :
                                 _event.Data.EndDate.IsFutur() ? EventComponent.EEventState.InProgress :
                                 _event.Data.GetRemoveDate().IsFutur() ? EventComponent.EEventState.CoolOff : EventComponent.EEventState.Completed;

                if ( oldEvState != newEvState )
                {
                    // Raised before SetState so handlers can still read the outgoing state from
                    // the event itself.
                    OnStateWillChange?.Invoke( this, _event, newEvState );

                    _event.SetState( newEvState );

                    OnStateChanged?.Invoke( this, _event, oldEvState );

                    // Entering cool-off or completion arms a one-shot reward timer, but only when
                    // there is a leaderboard reward or pending clean-up items and no timer is
                    // already pending.
                    if ( newEvState == EventComponent.EEventState.CoolOff
                         || newEvState == EventComponent.EEventState.Completed )
                    {
                        if ( ( _event.SavedData?.HasLeaderboardReward == true || _event.SavedData?.CleanUpToGived?.Count > 0 )
                             && _waitRewardReadyTask == 0 )
                        {
                            _waitRewardReadyTask = ScheduleUpdate( _event.SavedData.RewardReadyDate, RewardReady );
                        }
                    }

                    // Tutorials are re-initialised each time an event goes live.
                    if ( newEvState == EventComponent.EEventState.InProgress )
                    {
                        World.GetTutorialProfile()?.InitTutorials();
                    }
                }
                else if ( _isFirstUpdateSinceStart && ( _event.SavedData?.HasLeaderboardReward == true || _event.SavedData?.CleanUpToGived?.Count > 0 ) && _waitRewardReadyTask == 0 )
                {
                    // Covers a restart while already in cool-off or completed: the stored state
                    // already matches, so the branch above never runs, and this first pass arms
                    // the reward timer instead.
                    _waitRewardReadyTask = ScheduleUpdate( _event.SavedData.RewardReadyDate, RewardReady );
                }
            }

            // Cleared even when no event exists, so only the first call after post-start can take
            // the branch above.
            _isFirstUpdateSinceStart = false;
        }

        /// <summary>
        /// Timer callback; zeroing the handle first lets a later state change schedule a new reward
        /// timer.
        /// </summary>
        void RewardReady()
        {
            _waitRewardReadyTask = 0;
            OnRewardReady?.Invoke( ActiveEvent );
        }

        /// <summary>
        /// Builds a fresh instance: resets FaceOff tutorial progress, loads data.TemplatePath under
        /// the container with the event name, enables it, then binds data and evaluates its state.
        /// If the template holds no EventComponent a warning is logged and _event stays null.
        /// </summary>
        private async Task _CreateEventAsync( MiniGameEvent data )
        {
            World.GetTutorialProfile()?.ResetProgression( Tutorials_FaceOff.Table?.ToList() );

            var go = await _container.LoadTemplateAsync( data.TemplatePath, data.EventName() );
            go.Enabled = true;

            // _GetEvent has to search the container by name here because the _DestroyEvent call in
            // _StartEvent cleared _event just before.
            _event = _GetEvent( data );
            Log.WarningWhen( _event is null, "'" + data.TemplatePath + "' doesn't contain any EventComponent." );
            _event?.SetData( data );

            _UpdateEventState();
        }

        /// <summary>
        /// Takes down every event instance. Unforced (the default), all instances are destroyed and
        /// detached. Forced, instances are only disabled unless one of them has already ended, so
        /// _StartEvent can re-enable the same one later; and when the container holds no event,
        /// listeners still get an OnStateChanged with a null event.
        /// </summary>
        private void _DestroyEvent( bool forceSendStateChange = false )
        {
            ShutAllEmotes();

            // destroyAll becomes true once any instance is visited; destroyEvents becomes true if
            // any visited instance has a past end date. Example: forced call with one instance
            // ending tomorrow leaves the children disabled, not destroyed.
            bool destroyAll = !forceSendStateChange;
            bool destroyEvents = !forceSendStateChange;

            // A snapshot list is iterated, and each instance is moved to None between a
            // will-change and a changed notification.
            foreach ( var evt in _container.AllComponents.OfType<EventComponent>().ToList() )
            {
                var oldState = evt.State;

                destroyEvents = destroyEvents || evt.Data?.EndDate.IsPast() == true;
                OnStateWillChange?.Invoke( this, _event, EventComponent.EEventState.None );

                evt.SetState( EventComponent.EEventState.None );

                OnStateChanged?.Invoke( this, evt, oldState );

                destroyAll = true;
            }

            // Reached only in the forced case with no instances, so a state-change notification
            // still goes out.
            if ( !destroyAll )
            {
                ActiveEvent?.SetState( EventComponent.EEventState.None );
                OnStateChanged?.Invoke( this, null, EventComponent.EEventState.None );
            }

            // Cleared before the children are removed or disabled, so the next _GetEvent must
            // search the container again.
            _event = null;

            if ( destroyEvents )
            {
                // Children still listed after destruction are detached as well, leaving the
                // container empty for the next template load.
                _container.DestroyAllChildren();
                _container.Children.ToList().ForEach( c => c.Parent = null );
            }
            else
            {
                // Disabled instances stay under the container, where _GetEvent can find them again
                // by name.
                _container.Children.ToList().ForEach( c => c.Enabled = false );
            }
        }

        /// <summary>
        /// Reuses the instance when it already carries data.Id: re-enables the container's children
        /// and re-evaluates state. Otherwise does an unforced destroy followed by a fresh template
        /// load.
        /// </summary>
        private async Task _StartEvent( MiniGameEvent data )
        {
            var cmp = _GetEvent( data );
            if ( cmp == null || cmp.Data?.Id != data.Id )
            {
                _DestroyEvent();

                await _CreateEventAsync( data );
            }
            else
            {
                _container.Children.ForEach( c => c.Enabled = true );
                _UpdateEventState();
            }
        }

        /// <summary>
        /// Only cancels the pending date-boundary refresh; the instance itself stays in place.
        /// </summary>
        private void _StopEvent()
        {
            CancelUpdate( _Refresh );
        }

        /// <summary>
        /// Public entry to the same merged refresh used internally; the TLE events-received handler
        /// and the debug commands call it.
        /// </summary>
        public void RefreshClient()
        {
            _Refresh();
        }

        /// <summary>
        /// Acts only for unlocked buildings. The first call marks initialisation busy and, once
        /// GameTleComponent has loaded for the world, launches _InitEvent without awaiting it;
        /// calls arriving while busy only set the recall flag, so a burst of refreshes costs at
        /// most one extra pass.
        /// </summary>
        private void _Refresh()
        {
            if ( IsUnlocked )
            {
                if ( _isInitializing == false )
                {
                    _isInitializing = true;

                    GameTleComponent.SafeLoader.OnLoad( World, ( GameTleComponent ) =>
                    {
                        // Cleared here because the pass about to start reads the latest calendar
                        // anyway.
                        _shoudRecallInitEvent = false;
                        _InitEvent().FireAndForgetTask();
                    } );
                }
                else
                {
                    _shoudRecallInitEvent = true;
                }
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself before refreshing, so later server-time changes
        /// do not refresh through it.
        /// </summary>
        private void OnServerTimeValidated( object sender, EventArgs args )
        {
            ServerTime.OnServerTimeSet -= OnServerTimeValidated;
            _Refresh();
        }

        /// <summary>
        /// Chooses which calendar event to present and schedules the next refresh at its next date
        /// boundary, then notifies loaders and updates the CanRace bubble. Every path clears
        /// _isInitializing and replays a queued refresh, except the early return while server time
        /// is unvalidated, which instead waits for OnServerTimeValidated.
        /// </summary>
        private async Task _InitEvent()
        {
            _isInitializing = true;

            var calendar = Calendar.Get( World );
            if ( calendar != null )
            {
                // Drops any earlier scheduled refresh so at most one date-boundary timer is
                // pending after this pass.
                CancelUpdate( _Refresh );

                var profileMgr = World.GetGlobalComponent<ProfileManagerComponent>();

                MiniGameEvent data = null;
                // Dates cannot be used before server time is validated, so the instance is taken
                // down in forced mode and the pass waits for the validation event; removing the
                // handler before adding it keeps a single subscription.
                if ( ServerTime.IsServerTimeValidate == false )
                {
                    _DestroyEvent( true );

                    ServerTime.OnServerTimeSet -= OnServerTimeValidated;
                    ServerTime.OnServerTimeSet += OnServerTimeValidated;

                    _isInitializing = false;
                    return;
                }
                else
                {
                    // Priority: a previous event still owing rewards, then the current one, then
                    // the next one, then a previous one still inside its remove window. Example:
                    // no current event, the next one starting in a week and the previous owing
                    // nothing, so the next event is shown in its warm-up.
                    data = calendar.PreviousMiniGameEvent?.HasRewardToGive == true ?
                                calendar.PreviousMiniGameEvent :
                                calendar.CurrentMiniGameEvent ??
                                calendar.NextMiniGameEvent ??
                                ( calendar.PreviousMiniGameEvent != null && calendar.PreviousMiniGameEvent.GetRemoveDate().IsFutur() ? calendar.PreviousMiniGameEvent : null );

                    if ( data is null )
                    {
                        _DestroyEvent( true );
                    }
                    else if ( data.EndDate.IsPast() && data.HasRewardToGive )
                    {
                        // An ended event that still owes rewards is shown with no refresh
                        // scheduled.
                        await _StartEvent( data );
                    }
                    else if ( data.IsRunning() )
                    {
                        // Running: refresh again at its end date, which moves it out of
                        // InProgress.
                        await _StartEvent( data );
                        ScheduleUpdate( data.EndDate, _Refresh );
                    }
                    else if ( data.IsWarmingUp() )
                    {
                        // Warming up: refresh again at its start date.
                        await _StartEvent( data );
                        ScheduleUpdate( data.StartDate, _Refresh );
                    }
                    else if ( data.EndDate.IsPast() && data.GetRemoveDate().IsFutur() )
                    {
                        // In cool-off: refresh at whichever comes first, the next event's start or
                        // this event's remove date. Example: remove date in 2 days and next start
                        // in 1 day gives a refresh in 1 day.
                        await _StartEvent( data );

                        if ( calendar.NextMiniGameEvent != null && calendar.NextMiniGameEvent.StartDate < data.GetRemoveDate() )
                        {
                            ScheduleUpdate( calendar.NextMiniGameEvent.StartDate, _Refresh );
                        }
                        else
                        {
                            ScheduleUpdate( data.GetRemoveDate(), _Refresh );
                        }
                    }
                    else
                    {
                        // Any other timing, such as an event already past its remove date, leaves
                        // nothing to show.
                        _DestroyEvent( true );
                    }
                }

                profileMgr = null;
            }
            else
            {
                _DestroyEvent( true );
            }

            RefreshConditionContexts();

            // Signals anything waiting on this component through SafeLoader, at the end of each
            // full pass.
            SafeLoader.RaiseLoad( this );

            UpdateBubble( EBubbleType.CanRace );

            _isInitializing = false;

            // Replays one refresh requested during this pass, clearing the flag first so the new
            // pass starts clean.
            if ( _shoudRecallInitEvent )
            {
                _shoudRecallInitEvent = false;
                _Refresh();
            }
        }

        /// <summary>
        /// When operational the building opens its menu; otherwise the base handles the
        /// interaction.
        /// </summary>
        protected override void DoInteraction()
        {
            if ( IsOperational ) RaiseOpenMenu();
            else base.DoInteraction();
        }

        #region GameObject Messages
        public override void OnStart()
        {
            base.OnStart();

            // Keeps an existing container, else reuses an object found by CONTAINER_NAME, else
            // creates one; the container must exist before any refresh, which starts only in
            // OnPostStart.
            _container = _container ?? GameObject.FindObject( CONTAINER_NAME ) ?? GameObject.AddGameObject( null, CONTAINER_NAME );
        }

        public override void OnPostStart()
        {
            base.OnPostStart();

            // NPC and visited-player buildings neither subscribe to anything nor load events.
            if ( IsNPC || VisitedPlayer )
            {
                return;
            }

            // Nested loaders make sure TLE, TLE data and inventory are all loaded before
            // subscribing and running the first refresh; the level-up hook is added whenever the
            // player profile loads. OnStop removes the same handlers.
            GameTleComponent.SafeLoader.OnLoad( this, tleCmp =>
            {
                GameTleDataComponent.SafeLoader.OnLoad( this, tleDataCmp =>
                {
                    InventoryComponent.SafeLoader.OnLoad( this, invCmp =>
                    {
                        invCmp.OnTokenChanged += OnInventoryChange;
                        tleCmp.OnEventsReceived += Tle_OnEventsReceived;
                        PlayerProfileComponent.SafeLoader.OnLoad( this, player =>
                        {
                            player.OnPlayerLeveledUp += Player_OnPlayerLeveledUp;
                        } );

                        // Re-armed here so the first state pass after a restart can schedule a
                        // pending reward timer.
                        _isFirstUpdateSinceStart = true;
                        _Refresh();
                    } );
                } );
            } );
        }

        /// <summary>
        /// Registers this component as converter for the BPSE and CarDecoSE tokens once the
        /// inventory loads, before the base creation step; ConvertToken decides per call whether to
        /// convert, and OnDestroy unregisters it.
        /// </summary>
        protected override void OnCreate()
        {
            InventoryComponent.SafeLoader.OnLoad( this, inv =>
            {
                inv.RegisterConverter( this, Token.BPSE );
                inv.RegisterConverter( this, Token.CarDecoSE );
            } );

            base.OnCreate();
        }

        protected override void OnDestroy()
        {
            InventoryComponent.SafeLoader.Client?.UnregisterConverter( this );

            base.OnDestroy();
        }
        #endregion

        #region ITokenConverter
        /// <summary>
        /// Converts a reward token only while a RacingEvent is in progress or in cool-off and the
        /// event maps its id to a different token; the result table holds that token with the same
        /// amount. In every other case, including a null token or a mapping onto itself, an empty
        /// table and NoConversions are returned.
        /// </summary>
        ETokenConversionResult ITokenConverter.ConvertToken( Token token, int amount, System.Random rng, out Game.Utils.TokenTables.ITokenTable outTable )
        {
            if ( token != null && ActiveEvent?.Data is RacingEvent racingEvent && ( ActiveEvent.IsInProgress || ActiveEvent.IsInCooloff ) )
            {
                var invToken = racingEvent.ConvertEventRewardTokenId( token.Id );
                if ( invToken != null && invToken.Id != token.Id )
                {
                    outTable = new Game.Utils.TokenTables.BaseTokenTable
                    {
                        { invToken, amount }
                    };
                    return ETokenConversionResult.Converted;
                }
            }

            outTable = new Data.TokenTable();
            return ETokenConversionResult.NoConversions;
        }
        #endregion

        /// <summary>
        /// Only changes to the active racing event's energy token re-evaluate the CanRace bubble;
        /// other tokens and non-racing events are ignored.
        /// </summary>
        private void OnInventoryChange( Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason )
        {
            if ( ActiveEvent is null ) return;

            var racingEvent = ActiveEvent as Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent;
            if ( racingEvent is object && token.Id == racingEvent.EventData.EnergyToken.Value )
            {
                UpdateBubble( EBubbleType.CanRace );
            }
        }

        /// <summary>
        /// CanRace is required when the active racing event's chapter has at least one race whose
        /// entry cost is strictly below the energy held. Example: energy 5 with costs 5 and 8 gives
        /// no bubble; energy 6 gives one. Every other case, including an unaffordable chapter,
        /// defers to the base.
        /// </summary>
        protected override bool RequiresBubble( EBubbleType type )
        {
            if ( type == EBubbleType.CanRace )
            {
                if ( ActiveEvent is object && ActiveEvent is Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent { } rEvent )
                {
                    if ( rEvent.Event.Chapter != null && rEvent.Event.Chapter.RaceList is object && rEvent.Event.Chapter.RaceList.Count > 0 )
                    {
                        var energy = Inventory.GetToken( rEvent.EventData.EnergyToken.Value );
                        for ( int i = 0; i < rEvent.Event.Chapter.RaceList.Count; ++i )
                        {
                            if ( rEvent.Event.Chapter.RaceList[i].EntryCost < energy )
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return base.RequiresBubble( type );
        }

        #region OnStop
        /// <summary>
        /// Component references are read once up front, and each unsubscription is skipped when its
        /// component is gone. The reward timer and the date-boundary refresh are cancelled, the
        /// bubble cleared and the SafeLoader instance released before the base stops.
        /// </summary>
        public override void OnStop()
        {
            var player = Player;
            var tleCmp = TLE;
            var inventory = Inventory;

            if ( inventory != null )
            {
                inventory.OnTokenChanged -= OnInventoryChange;
            }

            if ( player != null )
            {
                player.OnPlayerLeveledUp -= Player_OnPlayerLeveledUp;
            }

            if ( tleCmp != null )
            {
                tleCmp.OnEventsReceived -= Tle_OnEventsReceived;
            }

            CancelUpdate( _waitRewardReadyTask );
            _waitRewardReadyTask = 0;

            BubbleManager.SetBubble( this, null );

            _StopEvent();
            ServerTime.OnServerTimeSet -= OnServerTimeValidated;
            SafeLoader.ClearInstance( this );

            base.OnStop();
        }
        #endregion

        /// <summary>
        /// A level-up forces a TLE refresh, started without awaiting.
        /// </summary>
        private void Player_OnPlayerLeveledUp( int previousLevel, int newLevel )
        {
            TLE?.ForceRefresh().FireAndForgetTask();
        }

        /// <summary>
        /// New TLE events trigger a merged refresh.
        /// </summary>
        private void Tle_OnEventsReceived( object sender, EventArgs e ) => RefreshClient();

        /// <summary>
        /// Disabling cancels the date-boundary refresh and destroys instances unforced; enabling
        /// runs a normal refresh.
        /// </summary>
        private void _DEBUG_EnableEventInst( bool enable )
        {
            if ( enable )
            {
                _Refresh();
            }
            else
            {
                CancelUpdate( _Refresh );
                _DestroyEvent();
            }
        }

        /// <summary>
        /// Simulates time passing by moving the debug event's start and end back by dt, keeping its
        /// length. Example: start in 10 min with dt 10 min puts the start at now, so the refresh
        /// finds it running.
        /// </summary>
        private void _DEBUG_AdvanceTime( TimeSpan dt )
        {
            var calendar = Calendar.Get( GameObject.World );
            var currentEvent = calendar?.DBG_GetDebugTimeEvent();
            if ( currentEvent != null )
            {
                calendar.DBG_SetDebugDate( currentEvent.StartDate.Add( -dt ), currentEvent.EndDate.Add( -dt ), currentEvent.Id );
                RefreshClient();
            }
        }

        #region DEBUG
        /// <summary>
        /// Advances by the chosen number of minutes, since TimeSpan(0, time, 0) reads as hours,
        /// minutes, seconds; a loaded client instance is assumed.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_AdvanceTime( [DebugMethodParam( "Times" )] int time )
        {
            var calendar = Calendar.Get( SafeLoader.Client.GameObject.World );
            var currentEvent = calendar?.DBG_GetDebugTimeEvent();
            if ( currentEvent != null )
            {
                SafeLoader.Client._DEBUG_AdvanceTime( new TimeSpan( 0, time, 0 ) );
            }
        }

        /// <summary>
        /// Labels mapped to minutes for EVT_AdvanceTime; "8h" maps to 480.
        /// </summary>
        public static Dictionary<string, object> Times
        {
            get
            {
                return new Dictionary<string, object>
                {
                    { "1min", 1 },
                    { "5min", 5 },
                    { "30min", 30 },
                    { "2h", 2 * 60 },
                    { "8h", 8* 60 },
                    { "1d", 24 * 60 }
                };
            }
        }

        /// <summary>
        /// Jumps the debug event to its next boundary: a pending event starts now, a running one
        /// ends now, one in cool-off (end plus ResultsDuration days) reaches the cool-off end now,
        /// and one past cool-off is moved to start UpcomingDuration days from now.
        /// </summary>
        public static void EVT_Step()
        {
            var calendar = Calendar.Get( SafeLoader.Client.GameObject.World );
            var currentEvent = calendar?.DBG_GetDebugTimeEvent();
            if ( currentEvent != null )
            {
                if ( currentEvent.StartDate.IsFutur() )
                {
                    SafeLoader.Client._DEBUG_AdvanceTime( currentEvent.StartDate - ServerTime.Now );
                }
                else if ( currentEvent.StartDate.IsPast() && currentEvent.EndDate.IsFutur() )
                {
                    SafeLoader.Client._DEBUG_AdvanceTime( currentEvent.EndDate - ServerTime.Now );
                }
                else if ( currentEvent.EndDate.IsPast() )
                {
                    var coolOffEnd = currentEvent.EndDate.AddDays( currentEvent.ResultsDuration );
                    if ( coolOffEnd.IsFutur() )
                    {
                        SafeLoader.Client._DEBUG_AdvanceTime( coolOffEnd - ServerTime.Now );
                    }
                    else
                    {
                        // Shift = start − (now + UpcomingDuration days); subtracting it from the
                        // start leaves now + UpcomingDuration. Example: UpcomingDuration 1 makes
                        // the event start in one day.
                        SafeLoader.Client._DEBUG_AdvanceTime( currentEvent.StartDate - ServerTime.Now.AddDays( currentEvent.UpcomingDuration ) );
                    }
                }
            }
        }

        /// <summary>
        /// Starts the chosen race on the active racing event without awaiting.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_StartRace( [DebugMethodParam( "EventRaces" )] Race race )
        {
            if ( SafeLoader.Client?.ActiveEvent is RacingEventComponent eventComp )
            {
                eventComp.StartRace( race ).FireAndForgetTask();
            }
        }

        /// <summary>
        /// Races unlocked by the current score (TrophyRequired ≤ Score), keyed by their index in
        /// the chapter's race list, offered only while the event has not ended; otherwise the
        /// single entry "None" mapping to -1.
        /// </summary>
        static Dictionary<string, object> EventRaces
        {
            get
            {
                var result = new Dictionary<string, object>();

                var eventComp = SafeLoader.Client?.ActiveEvent as Components.Gameplay.MiniGames.Events.FaceOff.RacingEventComponent;
                if ( eventComp?.Event?.Chapter is object && eventComp.Data?.EndDate.IsFutur() == true )
                {
                    var raceList = eventComp?.Event?.Chapter?.RaceList;
                    var list = raceList?.Where( r => eventComp.Score >= r.TrophyRequired );
                    foreach ( var race in list )
                    {
                        result.Add( raceList.IndexOf( race ).ToString(), race );
                    }
                }

                if ( result.Count <= 0 )
                    result.Add( "None", -1 );

                return result;
            }
        }

        /// <summary>
        /// Minute choices for EVT_RacingDuration, keyed by their decimal text, so "60" maps to 60.
        /// </summary>
        static Dictionary<string, object> Durations
        {
            get
            {
                var timeList = new List<int> { 5, 10, 20, 60, 2 * 60, 12 * 60 };
                return timeList.ToDictionary( e => e.ToString(), e => ( object ) e );
            }
        }

        /// <summary>
        /// Minute choices for EVT_RacingDelay and EVT_RankComputeMin.
        /// </summary>
        static Dictionary<string, object> Delays
        {
            get
            {
                var timeList = new List<int> { 0, 1, 5, 10 };
                return timeList.ToDictionary( e => e.ToString(), e => ( object ) e );
            }
        }

        /// <summary>
        /// Minute choices for EVT_RacingCooloffMin.
        /// </summary>
        static Dictionary<string, object> Cooloff
        {
            get
            {
                var timeList = new List<int> { 1, 5, 10, 1 * 60, 2 * 60 };
                return timeList.ToDictionary( e => e.ToString(), e => ( object ) e );
            }
        }

        /// <summary>
        /// Car used by the V2 start commands; empty falls back to the first car in the debug race
        /// table.
        /// </summary>
        [Debug( "Events" )]
        [Choice( "EventCarIds" )]
        public static string EVT_RacingCarId { get; set; }

        /// <summary>
        /// Cars with a blueprint token, shown in the car center and not named with the unknown-car
        /// key, keyed by id; a missing table gives "none" mapping to an empty string.
        /// </summary>
        static Dictionary<string, object> EventCarIds
        {
            get
            {
                return Cars.Table?.Where( c => c.BlueprintToken != null && c.ShortName != "cars.UNKNOWN_CAR" && c.ShowInCarCenter )?
                                 .ToDictionary( e => e.Id, e => ( object ) e.Id ) ??
                       new Dictionary<string, object> { { "none", "" } };
            }
        }

        /// <summary>
        /// The setter keeps a value only if it names an existing event data row; anything else
        /// becomes the first row's id, or empty when the table is missing.
        /// </summary>
        [Debug( "Events" ), Choice( "EventDataIds" )]
        public static string EVT_RacingEventIds { get=> _RacingEventIds; set => _RacingEventIds = RacingEventData.DataTable?.Where( e => e.Id == value )?.Any() == true ? value : RacingEventData.DataTable?.First()?.Id ?? ""; }
        public static string _RacingEventIds;

        /// <summary>
        /// Every event data id, or "none" mapping to an empty string when the table is missing or
        /// empty; the start commands take its first value when no id is chosen.
        /// </summary>
        static Dictionary<string, object> EventDataIds => RacingEventData.DataTable?.Count > 0 ? RacingEventData.DataTable?.ToDictionary( e => e.Id, e => ( object ) e.Id ) : new Dictionary<string, object> { { "none", "" } };

        /// <summary>
        /// Same validation as EVT_RacingEventIds, checked against the sponsor table.
        /// </summary>
        [Debug( "Events" ), Choice( "EventSponsorIds" )]
        public static string EVT_RacingSponsorIds { get=> _RacingSponsorIds; set => _RacingSponsorIds = SponsorData.DataTable?.Where( e => e.Id == value )?.Any() == true ? value : SponsorData.DataTable?.First()?.Id ?? ""; }
        public static string _RacingSponsorIds;

        static Dictionary<string, object> EventSponsorIds => SponsorData.DataTable?.Count > 0 ? SponsorData.DataTable?.ToDictionary( e => e.Id, e => ( object ) e.Id ) : new Dictionary<string, object> { { "none", "" } };

        /// <summary>
        /// Day choices for EVT_RacingConsecutiveDelayDays.
        /// </summary>
        static Dictionary<string, object> EventConsecutiveDelays
        {
            get
            {
                var delays = new List<int> { 1, 7, 14, 30 };
                return delays.ToDictionary( e => e.ToString(), e => (object)e );
            }
        }

        /// <summary>
        /// Fabricates one event without a debug car, so DEBUG_AddEventImpl uses the event data's
        /// own car and a RacingEvent instance; empty ids fall back to the first available.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_RacingStartOld()
        {
            var mgr = SafeLoader.Client ?? GameDll.World?.Root?.AllComponents?.OfType<EventManagerComponent>().FirstOrDefault();
            mgr?.DEBUG_AddEvent( EVT_RacingDuration, EVT_RacingDelay, EVT_RacingCooloffMin, null,
                                ( string.IsNullOrEmpty( EVT_RacingEventIds ) ? ( string ) EventDataIds.FirstOrDefault().Value : EVT_RacingEventIds ),
                                ( string.IsNullOrEmpty( EVT_RacingSponsorIds ) ? ( string ) EventSponsorIds.FirstOrDefault().Value : EVT_RacingSponsorIds ),
                                EVT_RacingUseLeaderboard, EVT_RankComputeMin, 0 );
        }

        /// <summary>
        /// Fabricates one event with a debug car and the fixed event id "event_genericV2", which
        /// produces a RacingEventV2 instance.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_RacingStartV2()
        {
            var mgr = SafeLoader.Client ?? GameDll.World?.Root?.AllComponents?.OfType<EventManagerComponent>().FirstOrDefault();
            mgr?.DEBUG_AddEvent(   EVT_RacingDuration, EVT_RacingDelay, EVT_RacingCooloffMin, string.IsNullOrEmpty( EVT_RacingCarId ) ? RacingEventDebugRaces.DataTable.FirstOrDefault()?.CarId : EVT_RacingCarId, "event_genericV2",
                                  ( string.IsNullOrEmpty( EVT_RacingSponsorIds ) ? ( string ) EventSponsorIds.FirstOrDefault().Value : EVT_RacingSponsorIds ),
                                  EVT_RacingUseLeaderboard, EVT_RankComputeMin, 0 );
        }

        /// <summary>
        /// Like EVT_RacingStartV2 but with the chosen event id and five extra future events spaced
        /// by EVT_RacingConsecutiveDelayDays.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_RacingStartWith5Future()
        {
            var mgr = SafeLoader.Client ?? GameDll.World?.Root?.AllComponents?.OfType<EventManagerComponent>().FirstOrDefault();
            mgr?.DEBUG_AddEvent(   EVT_RacingDuration, EVT_RacingDelay, EVT_RacingCooloffMin, string.IsNullOrEmpty( EVT_RacingCarId ) ? RacingEventDebugRaces.DataTable.FirstOrDefault()?.CarId : EVT_RacingCarId, ( string.IsNullOrEmpty( EVT_RacingEventIds ) ? ( string ) EventDataIds.FirstOrDefault().Value : EVT_RacingEventIds ),
                                  ( string.IsNullOrEmpty( EVT_RacingSponsorIds ) ? ( string ) EventSponsorIds.FirstOrDefault().Value : EVT_RacingSponsorIds ),
                                  EVT_RacingUseLeaderboard, EVT_RankComputeMin, 5 );
        }

        /// <summary>
        /// Returns null in every case, because the event is built later once the TLE client loads.
        /// Unknown event or sponsor ids are rejected up front, and a game error is raised when a
        /// started mini-game event is still running or owes rewards. When IsDevelopment() is true
        /// the generated JSON is written to backupDebugEvent.json for _ReloadSavedEvent; write
        /// failures are ignored.
        /// </summary>
        public JObject DEBUG_AddEvent( int durationMin, int delayMin, int cooloffMin, string carId, string eventId, string sponsorId, bool useLeaderboard, int rankComputeMin, int dummyFutureCnt = 0 )
        {
            var eventData = RacingEventData.DataTable.FirstOrDefault( e => e.Id == eventId );
            if ( eventData is null || SponsorData.DataTable?.Where( e => e.Id == sponsorId ).Any() != true )
            {
                return null;
            }

            GameTleComponent.SafeLoader.OnClientLoad( async tle =>
            {
                if ( tle.GetEvents<MiniGameEvent>().Where( e => e.StartDate.IsPast() && ( e.EndDate.IsFutur() || e.HasRewardToGive ) ).Count() == 0 )
                {
                    var saveObj = DEBUG_AddEventImpl(durationMin, delayMin, cooloffMin, carId, eventId, sponsorId, useLeaderboard, rankComputeMin, dummyFutureCnt, eventData);

                    if ( PlatformInfo.IsDevelopment() && saveObj is object )
                    {
                        var savePath = System.IO.Path.Combine( TalrolinStream.SavePath, "backupDebugEvent.json" );
                        try
                        {
                            using ( var stream = File.Open( savePath, FileMode.OpenOrCreate ) )
                            {
                                var saveData = Encoding.UTF8.GetBytes( saveObj.ToCompactString() );
                                stream.Write( saveData, 0, saveData.Length );
                                stream.Close();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    var ex = new SimpleGameError( "Fail to add a debug event since an event is already running" );
                    GameDll.World?.GetGlobalComponent<GameComponent>()?.RaiseGameError( ex );
                }
            } );

            return null;
        }

        /// <summary>
        /// Builds dummyFutureCnt + 1 events as JSON, registers each with the TLE client and returns
        /// the first event's JSON and template, or null when debug race data cannot be assembled.
        /// Without a car id the event data's real car is used.
        /// </summary>
        private static JObject DEBUG_AddEventImpl( int durationMin, int delayMin, int cooloffMin, string carId, string eventId, string sponsorId, bool useLeaderboard, int rankComputeMin, int dummyFutureCnt, RacingEventData eventData )
        {
            var root = new JObject();
            bool usingDbgCar = !string.IsNullOrEmpty(carId);
            if ( !usingDbgCar )
            {
                carId = eventData.CarIdReal;
            }

            // Inclusive bound: dummyFutureCnt 5 gives six events.
            for ( int i = 0; i <= dummyFutureCnt; ++i )
            {
                var jsonEvent = new JObject
                {
                    ["id"] = (new FastRandom().Next()).ToString(),
                    ["name"] = "testRacingEvent",
                    ["start_date"] = ServerTime.Now.AddMinutes( delayMin ).ToString( "yyyy-MM-dd HH:mm:ssZ", CultureInfo.InvariantCulture ),
                    ["end_date"] = ServerTime.Now.AddMinutes( durationMin + delayMin ).ToString( "yyyy-MM-dd HH:mm:ssZ", CultureInfo.InvariantCulture )
                };
                // Each later event starts EVT_RacingConsecutiveDelayDays further out. Example:
                // delay 0, duration 10 and 1 day give a first event from now to +10 min and a
                // second from +1440 to +1450 min.
                delayMin += EVT_RacingConsecutiveDelayDays * 24 * 60;

                jsonEvent["_version"] = "1";

                var eventReward = RacingEventDebugReward.DataTable?.Where( e => e.Id == eventId )?.FirstOrDefault();

                var tournamentAwards = new JArray();
                // Only the first event gets a tournament; its awards come from the debug reward
                // row for eventId when that row has rank data, else from the built-in table below.
                if ( useLeaderboard && i == 0 )
                {
                    var jsonTournament = new JObject();
                    jsonTournament["delivery"] = "on_demand";
                    jsonTournament["league_preregister"] = false;
                    jsonTournament["type"] = "award_by_rank";

                    var leaderboard = new JObject();

                    leaderboard["requirement"] = null;
                    leaderboard["group_size"] = 200;
                    leaderboard["expiration_duration"] = 2 * 24 * 3600; // 2 days
                    leaderboard["type"] = "league";
                    leaderboard["order"] = "desc";
                    leaderboard["name"] = "Leaderboard_" + jsonEvent["id"];

                    jsonTournament["leaderboard"] = leaderboard;

                    // Gifts whose key does not resolve to a token are dropped, and each interval
                    // is written as [MinRank, MaxRank].
                    if ( eventReward?.RanksData is not null )
                    {
                        foreach ( var e in eventReward.RanksData )
                        {
                            var ranking = new JObject();

                            var intervals = new JArray
                            {
                                e.MinRank,
                                e.MaxRank
                            };
                            var items = new JArray();
                            foreach ( var r in e.Rewards.Where( r => r.Key.ToToken() != null ) )
                            {
                                var item = new JObject
                                {
                                    ["name"] = r.Key,
                                    ["value"] = r.Value
                                };
                                items.Add( item );
                            }

                            ranking["gifts"] = items;
                            ranking["rank_interval"] = intervals;

                            tournamentAwards.Add( ranking );
                        }
                    }
                    else
                    {
                        // Built-in rank table keyed by inclusive (first, last) rank pairs that
                        // together cover ranks 1 to 200, the group size set above.
                        var rankingsTest = new Dictionary<Tuple<int, int>, List<BaseTokenTableEntry>>
                        {
                            {
                                new Tuple<int, int>(1, 1),
                                new List<BaseTokenTableEntry>
                                {
                                    new BaseTokenTableEntry( Token.BPSE, 10 ),
                                    new BaseTokenTableEntry( Token.HCToken, 24 ),
                                    new BaseTokenTableEntry( "building_trophy_car_lamborghini_murcielago_gold", 1 ),
                                }
                            },
                            {
                                new Tuple<int, int>(2, 5),
                                new List<BaseTokenTableEntry>
                                {
                                    new BaseTokenTableEntry( Token.BPSE, 6 ),
                                    new BaseTokenTableEntry( Token.HCToken, 18 ),
                                    new BaseTokenTableEntry( "building_trophy_car_lamborghini_murcielago_gold", 1 ),
                                }
                            },
                            {
                                new Tuple<int, int>(6, 20),
                                new List<BaseTokenTableEntry>
                                {
                                    new BaseTokenTableEntry( Token.BPSE, 3 ),
                                    new BaseTokenTableEntry( Token.HCToken, 12),
                                    new BaseTokenTableEntry( "building_trophy_car_lamborghini_murcielago_silver", 1 ),
                                }
                            },
                            {
                                new Tuple<int, int>(21, 45),
                                new List<BaseTokenTableEntry>
                                {
                                    new BaseTokenTableEntry( Token.BPSE, 1 ),
                                    new BaseTokenTableEntry( Token.HCToken, 6 ),
                                    new BaseTokenTableEntry( "building_trophy_car_lamborghini_murcielago_bronze", 1 ),
                                }
                            },
                            {
                                new Tuple<int, int>(46, 80),
                                new List<BaseTokenTableEntry>
                                {
                                    new BaseTokenTableEntry( Token.HCToken, 3 ),
                                    new BaseTokenTableEntry( Token.SCToken, 20 )
                                }
                            },
                            {
                                new Tuple<int, int>(81, 125),
                                new List<BaseTokenTableEntry>
                                {
                                    new BaseTokenTableEntry( Token.SCToken, 18 )
                                }
                            },
                            {
                                new Tuple<int, int>(126, 200),
                                new List<BaseTokenTableEntry>
                                {
                                    new BaseTokenTableEntry( Token.SCToken, 15 )
                                }
                            }
                        };

                        foreach ( var r in rankingsTest )
                        {
                            var ranking = new JObject();

                            var intervals = new JArray
                            {
                                r.Key.Item1,
                                r.Key.Item2
                            };
                            var items = new JArray();
                            foreach ( var t in r.Value )
                            {
                                var item = new JObject
                                {
                                    ["name"] = t.Token.Id,
                                    ["value"] = t.Amount
                                };
                                items.Add( item );
                            }

                            ranking["gifts"] = items;
                            ranking["rank_interval"] = intervals;

                            tournamentAwards.Add( ranking );
                        }
                    }

                    jsonTournament["awards"] = tournamentAwards;
                    jsonEvent["tournament"] = jsonTournament;
                }

                // Wraps the event JSON; it is passed together with the template below to
                // Initialize.
                var socialEvent = new SocialEvent( jsonEvent );

                // Results duration is the cool-off in days (minutes / 1440), and rank computing is
                // clamped to the cool-off: rankComputeMin 10 with cooloffMin 5 sends 5.
                var template = new JObject
                {
                    ["lang"] = "en",
                    ["template_version"] = 0,

                    ["title"] = "Racing Event",
                    ["description"] = "Special event of type minigame.",

                    ["param_repeated_last_milestone"] = true,
                    ["param_upcoming_duration"] = 1,
                    ["param_results_duration"] = cooloffMin / 24.0f / 60.0f,

                    ["param_EventId"] = eventId,
                    ["param_SponsorId"] = sponsorId,
                    ["param_rank_computing"] = ( rankComputeMin <= cooloffMin ) ? rankComputeMin : cooloffMin
                };

                // Milestones come from the debug reward row when present, else from the built-in
                // score table; each reward is written as an item and quantity pair, dropping keys
                // that are not tokens.
                var milestones = new JArray();
                if ( eventReward?.MilestonesData is not null )
                {
                    foreach ( var eData in eventReward.MilestonesData )
                    {
                        var milestone = new JObject { ["Score"] = eData.Score };
                        var itemsArray = new JArray();
                        foreach ( var r in eData.Rewards.Where( r => r.Key.ToToken() != null ) )
                        {
                            var item = new JObject
                            {
                                ["item"] = r.Key,
                                ["quantity"] = r.Value,
                            };
                            itemsArray.Add( item );
                        }
                        milestone["reward"] = itemsArray;
                        milestones.Add( milestone );
                    }
                }
                else
                {
                    var milestonesTest = new Dictionary<int, List<BaseTokenTableEntry>>
                    {
                        {
                            150, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( Token.BPSE, 3 )
                            }
                        },
                        {
                            500, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( Token.SCToken, 25 )
                            }
                        },
                        {
                            1000, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( Token.HCToken, 3 )
                            }
                        },
                        {
                            1900, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( Token.BPSE, 3)
                            }
                        },
                        {
                            3200, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( "tool_storage_1a", 1 ),
                                new BaseTokenTableEntry( "tool_storage_1b", 1 ),
                                new BaseTokenTableEntry( "tool_storage_1c", 1 )
                            }
                        },
                        {
                            5000, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( Token.HCToken, 6 ),
                                new BaseTokenTableEntry( Token.CarDecoSE, 1 )
                            }
                        },
                        {
                            7500, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( Token.BPSE, 6 )
                            }
                        },
                        {
                            9000, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( "unlock_event_lambo_murcielago_randomreward", 1 )
                            }
                        },
                        {
                            10700, new List<BaseTokenTableEntry>
                            {
                                new BaseTokenTableEntry( "unlock_event_lambo_murcielago_randomreward", 1 )
                            }
                        }
                    };

                    foreach ( var m in milestonesTest )
                    {
                        var milestone = new JObject
                        {
                            ["Score"] = m.Key
                        };
                        var itemsArray = new JArray();

                        foreach ( var t in m.Value )
                        {
                            var item = new JObject
                            {
                                ["item"] = t.Token.Id,
                                ["quantity"] = t.Amount
                            };
                            itemsArray.Add( item );
                        }
                        milestone["reward"] = itemsArray;
                        milestones.Add( milestone );
                    }
                }
                template["param_milestone_rewards"] = milestones;

                // Every fabricated event grants ten units of the event's energy token as a start
                // gift.
                var startGift = new JArray();
                var giftItem = new JObject
                {
                    ["item"] = eventData.EnergyToken.Value,
                    ["quantity"] = 10
                };
                startGift.Add( giftItem );
                template["param_start_gift"] = startGift;

                // Debug-car events carry explicit race data: taken from the debug race table when
                // it lists more than three races for the car, else derived from the car's Trials
                // campaign.
                if ( usingDbgCar )
                {
                    template["param_CarId"] = carId;
                    var raceList = RacingEventDebugRaces.DataTable?.Where( e => e.CarId == carId ).FirstOrDefault();
                    var raceList2 = new JArray();

                    if ( raceList is object && raceList?.RacesList?.Count > 3 )
                    {
                        foreach ( var r in raceList.RacesList )
                        {
                            JObject rObj = new JObject();
                            rObj["Index"] = r.RaceIndex;
                            if ( r.OpponentCarColor is object )
                            {
                                var colors = new JArray();
                                foreach ( var color in r.OpponentCarColor )
                                {
                                    JObject c = new JObject();
                                    c["Color"] = color;
                                    colors.Add( c );
                                }
                                rObj["OpponentCarColor"] = colors;
                            }
                            rObj["Difficulty"] = r.Difficulty.ToString();

                            raceList2.Add( rObj );
                        }
                    }
                    else
                    {
                        // Derivation needs a first chapter with at least 20 races, of which at
                        // least three use TickingClock; the first, middle (Count / 2) and last of
                        // those become Easy, Medium and Hard. Example: five such races make the
                        // third one Medium. Failing either check returns null, so the caller
                        // writes no backup.
                        var starterCampaign = RaceCampaigns.Table.FirstOrDefault(c => c.Type == ChapterType.Trials && c.PlayerCarID == carId );
                        var raceChainList = starterCampaign?.ChaptersList.FirstOrDefault()?.RaceList;
                        if ( raceChainList is not object || raceChainList.Count < 20 )
                        {
                            return null;
                        }

                        var raceChainListIndex = raceChainList.Where( r => r.RacingMode == Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.TickingClock ).Select( r => r.Index );
                        if ( raceChainListIndex.Count() < 3 )
                        {
                            return null;
                        }

                        var racesDiff = new Dictionary<int, EventDebugRace.EventRaceDifficulty>
                        {
                            { raceChainListIndex.First(), EventDebugRace.EventRaceDifficulty.Easy },
                            { raceChainListIndex.ElementAt(raceChainListIndex.Count()/2), EventDebugRace.EventRaceDifficulty.Medium },
                            { raceChainListIndex.Last(), EventDebugRace.EventRaceDifficulty.Hard }
                        };

                        foreach ( var races in racesDiff )
                        {
                            JObject race = new JObject();
                            race["Index"] = races.Key;
                            race["Difficulty"] = races.Value.ToString();

                            raceList2.Add( race );
                        }
                    }

                    template["param_RaceData"] = raceList2;
                }

                // Plain events use RacingEvent and debug-car events RacingEventV2; only
                // successfully initialised events are added, and every event after the first is
                // flagged through the second argument.
                var tleEvent = ( !usingDbgCar ) ? ( RacingEventBase ) new RacingEvent() : new RacingEventV2();
                var initReturn = tleEvent.Initialize( socialEvent, 1, template );
                if ( initReturn )
                {
                    GameTleComponent.SafeLoader.Client.DBG_addEvent( tleEvent, i != 0 ).FireAndForgetTask();
                }

                // Only the first event is kept in the returned backup object.
                if ( i == 0 )
                {
                    root["SocialEvent"] = jsonEvent;
                    root["template"] = template;
                }
            }

            return root;
        }

        /// <summary>
        /// Restores a persisted debug event once the TLE client loads. The file is read only when
        /// TLE has no mini-game events; when it already has some, the backup is deleted instead. An
        /// empty file yields an empty object, and both the SocialEvent and template parts must be
        /// present for a reload.
        /// </summary>
        private void _ReloadSavedEvent( JObject saveObj = null )
        {
            var savePath = System.IO.Path.Combine( TalrolinStream.SavePath, "backupDebugEvent.json" );
            if ( EVT_RacingPersistent && File.Exists( savePath ) )
            {
                GameTleComponent.SafeLoader.OnClientLoad( async tle =>
                {
                    if ( tle.GetEvents<MiniGameEvent>().Count() == 0 )
                    {
                        using ( var stream = File.Open( savePath, FileMode.Open ) )
                        {
                            saveObj = new JObject();
                            if ( stream.Length > 0 )
                            {
                                var readData = new byte[stream.Length];
                                stream.Read( readData, 0, ( int ) stream.Length );
                                var dataStr = Encoding.UTF8.GetString( readData );
                                saveObj = Json.LoadObject( dataStr );
                            }
                            stream.Close();

                            var d = saveObj["SocialEvent"] as JObject;
                            var template = saveObj["template"] as JObject;
                            if ( d is object && template is object )
                            {
                                ReloadSavedEventRequest( saveObj );
                            }
                        }
                    }
                    else
                    {
                        File.Delete( savePath );
                    }
                } );
            }
        }

        /// <summary>
        /// Rebuilds the event as a RacingEventV2, attaches the player's saved progress with the
        /// same id, and re-adds it only while it is unfinished, owes rewards or still needs
        /// cleaning.
        /// </summary>
        private void ReloadSavedEventRequest(JObject saveObj)
        {
            if (saveObj != null)
            {
                var d = saveObj["SocialEvent"] as JObject;
                var template = saveObj["template"] as JObject;

                var socialEvent = new SocialEvent(d);

                var racingEvent = new RacingEventV2();
                var initReturn = racingEvent.Initialize(socialEvent, 1, template);
                if (initReturn)
                {
                    racingEvent.SaveEvent = PlayerProfileComponent.SafeLoader.Client?.__SavedEvents?.FirstOrDefault(se => se.Id == racingEvent.Id);
                    if (racingEvent.EndDate.IsFutur() || racingEvent.HasRewardToGive || ( racingEvent.SaveEvent?.NeedToBeClean == true ))
                    {
                        GameTleComponent.SafeLoader.OnClientLoad(tle =>
                        {
                            tle.DBG_addEvent(racingEvent, false).FireAndForgetTask();

                        });
                    }
                }
            }
        }

        /// <summary>
        /// Removes the debug events from the TLE client and, when IsDevelopment() is true, deletes
        /// the backup file so it is not reloaded.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_RemoveDebugEvent()
        {
            SafeLoader.Client?.DEBUG_RemoveEvent();
        }

        public void DEBUG_RemoveEvent()
        {
            GameTleComponent.SafeLoader.Client.DBG_removeDebugEvents();

            var savePath = System.IO.Path.Combine( TalrolinStream.SavePath, "backupDebugEvent.json" );
            if ( PlatformInfo.IsDevelopment() && File.Exists( savePath ) )
            {
                File.Delete( savePath );
            }
        }

        /// <summary>
        /// Adds 30 of every token whose EventType matches the active event's type.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_GiveTokens()
        {
            var evt = GameDll.World.GetEventMgr()?.ActiveEvent;
            var cheatCmp = GameDll.World?.Root.FindComponent<ProfileCheatComponent>();
            if ( evt is object && cheatCmp is object )
            {
                foreach ( var t in Tokens.Table.Where( t => t.EventType == evt.Type ) )
                {
                    cheatCmp.AddToInventory( t.Id, 30 );
                }
            }
        }

        /// <summary>
        /// Adds 100 of the active racing event's energy token when that token resolves.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_GiveEnergy()
        {
            var evt = GameDll.World.GetEventMgr()?.ActiveEvent as RacingEventComponent;
            var cheatCmp = GameDll.World?.Root.FindComponent<ProfileCheatComponent>();
            if ( evt?.EventData?.EnergyToken?.Data?.ID != null && cheatCmp is object )
            {
                cheatCmp.AddToInventory( evt.EventData.EnergyToken.Data.ID, 100 );
            }
        }

        /// <summary>
        /// Adds 100 of each distinct token that appears in the event car's tier-up cost table.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_GiveUpgradeToken()
        {
            var evt = GameDll.World.GetEventMgr()?.ActiveEvent as RacingEventComponent;
            var cheatCmp = GameDll.World?.Root.FindComponent<ProfileCheatComponent>();
            var car = evt?.Event?.EventCarInfo?.Data;
            if ( car?.TierUpCostTable?.Count > 0 )
            {
                var tokens = car.TierUpCostTable.Select( ct => ct.Token ).Distinct();
                foreach ( var token in tokens )
                {
                    cheatCmp.AddToInventory( token.ID, 100 );
                }
            }
        }

        /// <summary>
        /// Assumes a loaded client instance.
        /// </summary>
        public static void EVT_RestoreTime()
        {
            SafeLoader.Client._DEBUG_RestoreTime();
        }

        /// <summary>
        /// The instance is torn down before the calendar's debug dates are restored and rebuilt
        /// after, so the refresh derives state from the restored dates.
        /// </summary>
        private void _DEBUG_RestoreTime()
        {
            var calendar = Calendar.Get( GameObject.World );
            var currentEvent = calendar?.DBG_GetDebugTimeEvent();
            if ( currentEvent != null )
            {
                _DEBUG_EnableEventInst( false );
                calendar.DBG_RestoreDate();
                _DEBUG_EnableEventInst( true );
            }
        }

        /// <summary>
        /// Adds score by depositing the active event's score token through the cheat component.
        /// </summary>
        static void _AddScore( int quantity )
        {
            var evt = GameDll.World.GetEventMgr()?.ActiveEvent;
            var cheatCmp = GameDll.World?.Root.FindComponent<ProfileCheatComponent>();

            if ( evt is object && cheatCmp is object )
            {
                cheatCmp.AddToInventory( evt.ScoreToken.Id, quantity );
            }
        }

        [Debug( "Events" )]
        public static void EVT_ScoreAdd( [DebugMethodParam( "Scores" )]int Score )
        {
            _AddScore( Score );
        }

        /// <summary>
        /// Score amounts offered only while an event is active; otherwise "none" mapping to 0.
        /// </summary>
        static Dictionary<string, object> Scores
        {
            get
            {
                if ( GameDll.World.GetEventMgr()?.ActiveEvent is object )
                {
                    return new Dictionary<string, object>
                    {
                        { "100", 100 },
                        { "300", 300 },
                        { "1000", 1000 },
                        { "5000", 5000 },
                        { "50000", 50000 }
                    };
                }

                return new Dictionary<string, object> { { "none", 0 } };
            }
        }

        /// <summary>
        /// Deposits the ranked rewards for rank, or for null, into the inventory with the CHEAT
        /// reason; does nothing without an active event or inventory.
        /// </summary>
        async Task _DEBUG_GiveRewardsOP(int? rank = null)
        {
            if ( ActiveEvent != null && Inventory != null )
            {
                var rewards = await ActiveEvent.GetRankedRewards( rank );
                var opContext = new InventoryComponent.OperationContext( rewards, InventoryComponent.OperationContext.EReason.CHEAT );
                Inventory.Deposit( opContext );
            }
        }
        
        /// <summary>
        /// Negative ranks are passed on as null.
        /// </summary>
        void _DEBUG_GiveRewards( int rank )
        {
            _DEBUG_GiveRewardsOP( rank >= 0 ? rank : ( int? ) null ).FireAndForgetTask();
        }

        [Debug( "Events" )]
        public static void EVT_GiveRewards( [DebugMethodParam( "Tiers" )]int tier )
        {
            SafeLoader.Client?._DEBUG_GiveRewards( tier );
        }

        /// <summary>
        /// Numbers each ranked reward tier from "1" and maps it to the first rank of its interval.
        /// Example: intervals [1,1] and [2,5] give {"1": 1, "2": 2}. Without tiers the single entry
        /// "none" maps to 0.
        /// </summary>
        static Dictionary<string, object> Tiers
        {
            get
            {
                int idx = 0;
                return GameDll.World.GetEventMgr()?.ActiveEvent?.Data?.RankedRewards?.Count() > 0 ? GameDll.World.GetEventMgr().ActiveEvent.Data.RankedRewards.ToDictionary( e => ( ++idx ).ToString(), e => ( object ) e.RankInterval[0] ) : new Dictionary<string, object> { { "none", 0 } };
            }
        }

        /// <summary>
        /// Only when IsDevelopment() is true: writes SEMDefinition.json listing a Default colour
        /// with an empty id plus one entry per static material preset, and one entry per eligible
        /// car with its localised long name and car id.
        /// </summary>
        [Debug( "Events" )]
        public static void EVT_GenerateSEMDefinition()
        {
            var materials = GameDll.World.GetCustomizationProfile()?.StaticMaterialPresets;
            var carList = Cars.Table.Where( c => c.Token != null && c.ShortName != "cars.UNKNOWN_CAR" && c.ShowInCarCenter );
            if ( PlatformInfo.IsDevelopment() && materials?.Count > 0 && carList.Count() > 0 )
            {
                var saveData = new JObject();

                var colorsCode = new JArray();
                {
                    var defaultColor = new JObject
                    {
                        { "label", "Default" },
                        { "_id", "" }
                    };
                    colorsCode.Add( defaultColor );

                    foreach ( var material in materials )
                    {
                        var color = new JObject { { "label", material.Key }, { "_id", material.Key } };
                        colorsCode.Add( color );
                    }

                    saveData["_DEF_CAR_COLOR"] = colorsCode;
                }

                var carsId = new JArray();
                foreach ( var car in carList )
                {
                    var carCode = new JObject { { "label", car.LongName.LocString() }, { "_id", car.CarID } };
                    carsId.Add( carCode );
                }
                saveData["_DEF_SPECIAL_EVENTS_CARID"] = carsId;

                using ( var stream = SaveStream.OpenWrite( "SEMDefinition.json" ) )
                {
                    stream.Write( saveData.ToString() );
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets a member by fast-access token. A non-zero level is passed to the base with one
        /// level less, so level n reaches the n-th ancestor's table. Tokens 10 to 14 are computed
        /// properties and are accepted but ignored; unknown tokens throw.
        /// </summary>
        void IFastAccess.SetFastValue( int token, int level, object value )
        {
            if ( level != 0 ) { base.SetFastValue( token, level - 1, value ); return; }
            switch ( token )
            {
                case 10: break;
                case 11: break;
                case 12: break;
                case 13: break;
                case 14: break;
                case 1:
                    OnStateWillChange = (EventStateHandler) value;
                    break;
                case 2:
                    OnStateChanged = (EventStateHandler) value;
                    break;
                case 3:
                    OnRewardReady = (EventRewardReadyHandler) value;
                    break;
                case 4:
                    _container = (GameObject) value;
                    break;
                case 5:
                    _event = (EventComponent) value;
                    break;
                case 6:
                    _isInitializing = (bool) value;
                    break;
                case 7:
                    _shoudRecallInitEvent = (bool) value;
                    break;
                case 8:
                    _isFirstUpdateSinceStart = (bool) value;
                    break;
                case 9:
                    _waitRewardReadyTask = (uint) value;
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Reads a member by token with the same level delegation; tokens 1 to 9 return fields and
        /// events, 10 to 14 the public properties.
        /// </summary>
        object IFastAccess.GetFastValue( int token, int level )
        {
            if ( level != 0 ) { return base.GetFastValue( token, level - 1 ); }
            switch ( token )
            {
                case 1: return OnStateWillChange;
                case 2: return OnStateChanged;
                case 3: return OnRewardReady;
                case 4: return _container;
                case 5: return _event;
                case 6: return _isInitializing;
                case 7: return _shoudRecallInitEvent;
                case 8: return _isFirstUpdateSinceStart;
                case 9: return _waitRewardReadyTask;
                case 10: return ActiveEvent;
                case 11: return Type;
                case 12: return State;
                case 13: return UpcomingEvents;
                case 14: return IsInteractive;
                default: throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Lazily built map from type-qualified member names to this class's tokens.
        /// </summary>
        static Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// Resolves a member name to a token. A hit returns the token with the level packed into
        /// bit 24 and above; a miss is resolved by BuildingComponent with level + 1. Example:
        /// "_event" at level 1 gives 5 | 1 &lt;&lt; 24 = 16777221. Synchronized lets only one
        /// thread at a time build the lazy map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        protected static new int __FastAccessProxy( FastTokenKey fastTokenKey, int level )
        {
            if( __FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(14){[new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "OnStateWillChange")] = 1, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "OnStateChanged")] = 2, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "OnRewardReady")] = 3, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "_container")] = 4, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "_event")] = 5, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "_isInitializing")] = 6, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "_shoudRecallInitEvent")] = 7, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "_isFirstUpdateSinceStart")] = 8, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "_waitRewardReadyTask")] = 9, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "ActiveEvent")] = 10, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "Type")] = 11, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "State")] = 12, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "UpcomingEvents")] = 13, [new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventManagerComponent", "IsInteractive")] = 14};
            int t;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out t)) t = BuildingComponent.GetFastToken( fastTokenKey, level + 1 );
            else t |= level<<24;
            return t;
        }
    }
}

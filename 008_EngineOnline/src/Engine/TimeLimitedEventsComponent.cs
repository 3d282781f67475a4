namespace EngineOnline.Engine {
    using EngineOnline.OnlinePlatform;

    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Util;

    using Newtonsoft.Json.Linq;

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Component that provides data about Advertisement and Participation Time Limited Events.
    /// </summary>
    [KeepInHeadlessMode(true)]
    [Component("Online Platform/Business/Time Limited Events", false)]
    public class TimeLimitedEventsComponent : CrmBaseComponent {
        #region events
        /// <summary>
        /// Event triggered when events are retrieved from the server.
        /// NOTE: this event is always triggered after initialization.
        /// </summary>
        /// <remarks>
        /// Arguments for the event listening methods will contain an <see cref="System.EventArgs.Empty"/> object.
        /// Retrieve events from the property <see cref="EventsList"/>.
        /// </remarks>
        public event EventHandler OnEventsReceived;
        /// <summary>
        /// Event triggered when time limited events are started.
        /// <para>Triggered when an event reaches its starting date.</para>
        /// </summary>
        /// <remarks>
        /// Arguments for the event listening methods will contain a collection (<see cref="IEnumerable&gt;T(&lt;&gt;)"/>) with all the started events.
        /// </remarks>
        public event EventHandler<IEnumerable<TimeLimitedEvent>> OnEventsStarted;
        /// <summary>
        /// Event triggered when time limited events are finished.
        /// <para>Triggered when an event reaches its ending date.</para>
        /// </summary>
        /// <remarks>
        /// Arguments for the event listening methods will contain a collection (<see cref="IEnumerable&gt;T(&lt;&gt;)"/>) with all the finished events.
        /// </remarks>
        public event EventHandler<IEnumerable<TimeLimitedEvent>> OnEventsFinished;
        #endregion
        #region properties
        /// <summary>
        /// Gets or sets a value indicating whether event ordering should be performed after a new list is loaded.
        /// </summary>
        public bool ForceEventOrdering { get; set; } = true;
        /// <summary>
        /// This property stores the time limited events that we received from the server.
        /// <para><b>NOTE:</b> If any changes are needed, set this property to the new value, because it updates internal timers.</para>
        /// </summary>
        protected List<TimeLimitedEvent> EventsList {
            get => eventsList;
            set {
                lock (eventsList_access) {
                    if (DBG_events?.Count > 0 && value != null) {
                        // Debug events are appended to every newly assigned list, so they survive
                        // a server reload. The caller's list is changed in place.
                        value.AddRange(DBG_events);
                    }

                    // NotifySet raises OnPropertyChanged, which fires OnEventsReceived and
                    // recalculates the start and finish timers. Assigning this property is
                    // therefore how the timers stay in step with the list.
                    NotifySet(ref eventsList, value);
                }
            }
        }
        /// <summary>
        /// Is component still loading events?
        /// </summary>
        public bool IsLoadingEvents {
            get => isLoadingEvents;
            set => NotifySet(ref isLoadingEvents, value);
        }
        /// <summary>
        /// Highest event template version accepted; events with a newer template version are skipped.
        /// </summary>
        public int TemplateVersion { get; set; } = 0;

        #endregion
        #region implementation
        protected override async Task InitAsync(CancellationToken ct) {
            try {
                if (World.GetCRM() != null) {
                    CRMComponent crm = await World.GetCRM().GetUserComponentAsync<CRMComponent>(FedId, ct);
                    ct.ThrowIfCancellationRequested();
                    if (crm != null) {
                        crm.CrmDataSet += CRM_OnCRMDataSet;

                        if (crm.CrmConfig != null) {
                            await RetrieveEventsAsync(crm.CrmConfig, ct);
                            ct.ThrowIfCancellationRequested();
                        }
                    }
                }

                await base.InitAsync(ct);
            } catch (OperationCanceledException) { }
        }

        private object eventsList_access = new object();
        protected override void OnDestroy() {
            base.OnDestroy();

            //Unregister events
            if (IsInitialized) {
                CRMComponent crm = World.GetCRM()?.GetUserComponent<CRMComponent>(FedId);
                if (crm != null) {
                    crm.CrmDataSet -= CRM_OnCRMDataSet;
                }
            }
        }

        protected override void OnPropertyChanged(string propertyName) {
            base.OnPropertyChanged(propertyName);

            if (Active) {
                switch (propertyName) {
                    case nameof(EventsList):
                    case nameof(IsLoadingEvents):
                        // Both properties come through here, so listeners hear about a new list
                        // only once loading is finished and a list exists. Each assignment made
                        // while IsLoadingEvents is false raises OnEventsReceived again.
                        if (!IsLoadingEvents && EventsList != null) {
                            OnEventsReceived?.Invoke(this, EventArgs.Empty);

                            // Finished events are announced every time a list is received. This is
                            // needed because an event that ended before loading will never be
                            // found by RefreshNextEventTimers, which only looks at future end
                            // dates.
                            if (GetFinishedEvents<TimeLimitedEvent>().Any())
                            {
                                OnEventsFinished?.Invoke(this, GetFinishedEvents<TimeLimitedEvent>());
                            }

                            // The timers must be rebuilt from the new list, or OnConstantUpdate
                            // keeps comparing against dates from the previous list.
                            RefreshNextEventTimers();
                        }

                        break;
                }
            }
        }

        private DateTime nextStartingEventTime = DateTime.MaxValue;
        private DateTime nextEndingEventTime = DateTime.MaxValue;

        public override void OnConstantUpdate() {
            base.OnConstantUpdate();

            if (eventsList == null)
                return;

            DateTime pendingEndingTime = nextEndingEventTime;

            // Only events whose StartDate equals the cached time exactly are reported. Several
            // events that share the same start instant are reported together in one call.
            if (nextStartingEventTime <= DateTime.UtcNow) {
                OnEventsStarted?.Invoke(this, eventsList.Where(x => x.StartDate == nextStartingEventTime));
                // Recalculating moves the timer past the dates that just fired, because only dates
                // later than now are kept. Without it the same events would be raised again on
                // every update.
                RefreshNextEventTimers();
            }

            // WARNING: never allow OnEventsStarted to block time limited event functionality.
            if (pendingEndingTime <= DateTime.UtcNow) {
                // The finish check runs even when the start branch has fired in the same update,
                // so a start handler never holds back the finish notification.
                OnEventsFinished?.Invoke(this, eventsList.Where(x => x.EndDate == pendingEndingTime));
                RefreshNextEventTimers();
            }
        }

        /// <summary>
        /// This is an extension point for subclasses to add event ids before the server request. It
        /// runs even when the CRM has no time limited events, and it may add to the set passed in.
        /// </summary>
        protected virtual Task AddPersistentEvents(ICollection<string> eventIds, CancellationToken ct) => Task.CompletedTask;

        /// <summary>
        /// This is called again every time the CRM data changes. It is fire-and-forget, so two
        /// loads can overlap, and whichever finishes last sets EventsList.
        /// </summary>
        private void CRM_OnCRMDataSet(object sender, CRMComponent.CrmDataSetArgs crm) =>
            RetrieveEventsAsync(crm.NewData, World.LevelCancellationToken).FireAndForgetTask();

        protected async Task RetrieveEventsAsync(OnlinePlatform.StandardCrm.Data crm, CancellationToken ct) {
            // Setting this to true holds back OnEventsReceived until the finally block sets it to
            // false again.
            IsLoadingEvents = true;
            try {
                //load the list of events a player can participate
                HashSet<string> eventIds = new HashSet<string>();
                if (crm.TimeLimitedEvents != null) {
                    eventIds.UnionWith(crm.TimeLimitedEvents.Participation);
                    eventIds.UnionWith(crm.TimeLimitedEvents.Advertisement);
                }

                await AddPersistentEvents(eventIds, ct);
                ct.ThrowIfCancellationRequested();

                if (eventIds.Count == 0) {
                    // An empty list is assigned here rather than null, so that listeners are still
                    // notified and the timers are reset.
                    EventsList = new List<TimeLimitedEvent>();
                    return;
                }

                //retrieve the events from the server
                StandardProfile profile = await Session.GetService<StorageService>().GetProfile().GetStandardProfile(ct);
                ct.ThrowIfCancellationRequested();
                // The profile language is used for both the request and template localisation. It
                // falls back to "en" when the profile has no language.
                string language = string.IsNullOrEmpty(profile.Language) ? "en" : profile.Language;
                var osirisEvents = await Session.GetService<SocialService>().GetEvents(eventIds, language, ct);
                ct.ThrowIfCancellationRequested();

                var events = new List<TimeLimitedEvent>();
                foreach (var osirisEvent in osirisEvents) {
                    // The "_template" field is cast with as, so if it is not a string, null is
                    // passed and ParseTemplate returns an empty object.
                    var semTemplate = ParseTemplate(osirisEvent.Fields["_template"] as string, language);

                    var className = semTemplate.SafeGetString("event_type", "");
                    if (!String.IsNullOrEmpty(className)) {

                        Type classType = TypeUtil.GetType(className);
                        // The event class is named by the template's "event_type" value. Events
                        // whose type cannot be resolved are skipped.
                        TimeLimitedEvent tle = classType != null ? (TimeLimitedEvent)Activator.CreateInstance(classType) : null;
                        if (tle == null) continue;

                        if (osirisEvent.ParticipationType == SocialEvent.EParticipationType.Clan)
                        {
                            continue;
                        }

                        // Only ids in the Participation list can be joined. An id that appears
                        // only in Advertisement, or was added only by AddPersistentEvents, gets
                        // CanParticipate false.
                        tle.CanParticipate = crm.TimeLimitedEvents != null && crm.TimeLimitedEvents.Participation.Contains(osirisEvent.Id);

                        //Events with higher priorities are shown on top.
                        int priority = int.Parse(osirisEvent.Fields.GetValueOrDefault("_priority", "1") as string, CultureInfo.InvariantCulture);

                        // Initialize runs before the version check, so an event that fails to
                        // initialise is dropped. An event whose template version is newer than
                        // TemplateVersion is also dropped.
                        if (tle.Initialize(osirisEvent, priority, semTemplate) && tle.TemplateVersion <= TemplateVersion)
                        {
                            events.Add(tle);
                        }
                    }
                }

                if (ForceEventOrdering)
                {
                    // The sort is ascending on Priority, then on EndDate when priorities are
                    // equal. For example, priorities 1, 3 and 1 with end dates of day 5, day 2 and
                    // day 4 give the order: 1 on day 4, 1 on day 5, then 3 on day 2.
                    EventsList = events.OrderBy(x => x.Priority).ThenBy(x => x.EndDate).ToList();
                }
                else
                {
                    EventsList = events;
                }
            } catch (Exception e) {
                // Only online request failures are swallowed, and EventsList is left unchanged in
                // that case. All other errors, including cancellation, are thrown again.
                if (!(e is IOnlineRequestException))
                    throw;
            } finally {
                // This always runs, so a failed or cancelled load still releases listeners. If
                // EventsList is not null, it also raises OnEventsReceived again.
                IsLoadingEvents = false;
            }
        }
        /// <summary>
        /// Used for Debugging: Add an event that will be merged with the received data.
        /// Each time an add operation is done, a new item operation is required afterwards
        /// The component will notify other components, ui-systems etc. that it has changed
        /// </summary>
        /// <param name="ev">The event</param>
        /// <param name="keepPrevious">Should previous events be kept?</param>
        public async Task DBG_addEvent(TimeLimitedEvent ev, bool keepPrevious = false) {
            if (ev != null) {
                if(!keepPrevious)
                    DBG_removeDebugEvents();// only allow 1 event at a time

                IsLoadingEvents = true;
                // The copy leaves out the new debug event. It is added when the EventsList setter
                // merges DBG_events into the list. This copy throws if EventsList is still null.
                List<TimeLimitedEvent> events = new List<TimeLimitedEvent>(EventsList);
                ev.CanParticipate = true;
                DBG_events.Add(ev);
                // Because IsLoadingEvents is true here, listeners are notified only by the
                // assignment on the next line, which comes after the list is complete.
                EventsList = events; // force json update
                IsLoadingEvents = false;
            }
        }
        /// <summary>
        /// Used for Debugging: Remove debug events from the event list
        /// </summary>
        public void DBG_removeDebugEvents() {
            // The loop works on a snapshot because DBG_events is changed inside it.
            foreach (var ev in DBG_events.ToList()) {
                IsLoadingEvents = true;
                var events = new List<TimeLimitedEvent>(EventsList);
                // A debug event that is no longer in the current list is not removed here, but the
                // Clear after the loop removes it anyway.
                if (events.Contains(ev)) {
                    events.Remove(ev);
                    DBG_events.Remove(ev);

                    if (ForceEventOrdering)
                    {
                        // Once an event is removed from DBG_events, the setter merges back only
                        // the ones still left. That is why each debug event is removed from the
                        // list one at a time.
                        EventsList = events.OrderBy(x => x.Priority).ThenBy(x => x.EndDate).ToList();
                    }
                    else
                    {
                        EventsList = events;
                    }

                    
                }
                IsLoadingEvents = false;
            }
            DBG_events.Clear();
        }

        /// <summary>
        /// Recalculates when the next time limited event(s) start and finish, to accommodate <see cref="OnEventsStarted"/> and 
        /// <see cref="OnEventsFinished"/> events.
        /// </summary>
        protected void RefreshNextEventTimers() {
            lock (eventsList_access) {
                nextStartingEventTime = DateTime.MaxValue;
                nextEndingEventTime = DateTime.MaxValue;

                // Events that have already started or ended are left out, and a MaxValue timer
                // never fires. For example, at 10:00 with starts at 09:00 and 11:00, the next
                // start becomes 11:00.
                foreach (TimeLimitedEvent e in eventsList) {
                    if (e.StartDate > DateTime.UtcNow && e.StartDate < nextStartingEventTime) {
                        //e is in the future
                        nextStartingEventTime = e.StartDate;
                    }
                    if (e.EndDate > DateTime.UtcNow && e.EndDate < nextEndingEventTime) {
                        //e is in the future & hasn't ended
                        nextEndingEventTime = e.EndDate;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all events that fit the given type of <typeparamref name="T"/>.
        /// </summary>
        /// <returns>Events that fit the given <typeparamref name="T"/> criteria.</returns>
        private IEnumerable<TimeLimitedEvent> GetAllEvents<T>() where T : TimeLimitedEvent {
            // This returns an empty sequence instead of null before the first load.
            return eventsList?.Where(tle => tle is T) ?? Enumerable.Empty<TimeLimitedEvent>();
        }

        /// <summary>
        /// Gets first ocurrence of a <see cref="TimeLimitedEvent"/>, using its <paramref name="id"/>.
        /// </summary>
        /// <returns>Event with the given <b>id</b> and its type is <typeparamref name="T"/>.</returns>
        public T GetEventById<T>(string id) where T : TimeLimitedEvent => GetAllEvents<T>().FirstOrDefault(x => x.Id == id) as T;

        /// <summary>
        /// Gets events of a given <typeparamref name="T"/> type.
        /// </summary>
        /// <returns>All events that fit the given type.</returns>
        public IEnumerable<T> GetEvents<T>() where T : TimeLimitedEvent => GetAllEvents<T>().Cast<T>();

        /// <summary>
        /// Gets all events which are in progress before <see cref="TimeLimitedEvent.EndDate"/>.
        /// </summary>
        /// <param name="world">World used to check whether the events are finished (optional).</param>
        /// <returns>All in progress events of type <typeparamref name="T"/>.</returns>
        public IEnumerable<T> GetUnfinishedEvents<T>(World world = null) where T: TimeLimitedEvent =>
            GetAllEvents<T>().
            Where(x => !x.IsFinished(world ?? World)).OrderBy(x => x.StartDate).Cast<T>();

        /// <summary>
        /// Adds events of a given type <typeparamref name="T"/> to a given <paramref name="list"/>.
        /// </summary>
        /// <param name="list">List in which to add the events to (<paramref name="list"/> will be modified).</param>
        public void GetEventsTo<T>(ref List<T> list, Func<T, bool> predicate = null) where T : TimeLimitedEvent {
            if (eventsList == null) return;

            lock (eventsList_access) {
                foreach (var ev in eventsList.Where(x => x is T).Cast<T>()) {
                    if (predicate == null || predicate(ev)) list.Add(ev);
                }
            }
        }

        /// <summary>
        /// Performs an operation on each event in this component.
        /// </summary>
        /// <param name="action">The <see cref="Action"/> to perform</param>
        public void ForEach<T>(Action<T> action) where T : TimeLimitedEvent {
            if (eventsList == null) return;

            lock (eventsList_access) {
                // Cast throws if any event in the list is not of type T. This differs from
                // GetEventsTo, which filters by type first.
                foreach (T ev in eventsList.Cast<T>()) {
                    action(ev);
                }
            }
        }

        /// <summary>
        /// Gets events which are in progress.
        /// </summary>
        /// <returns>All in progress events of type <typeparamref name="T"/>.</returns>
        public IEnumerable<T> GetInProgressEvents<T>() where T : TimeLimitedEvent => GetAllEvents<T>().Where(x => x.IsInProgress(World)).Cast<T>();
        /// <summary>
        /// Gets events which aren't in progress and awaiting to be started.
        /// </summary>
        /// <returns>All events which fit the given <typeparamref name="T"/> and are set to start in the future.</returns>
        public IEnumerable<T> GetFutureEvents<T>() where T : TimeLimitedEvent => GetAllEvents<T>().Where(x => !x.IsInProgress(World) && !x.IsFinished(World)).Cast<T>();
        /// <summary>
        /// Gets events which have already ended its life time.
        /// </summary>
        /// <returns>A collection of events which fit the given <typeparamref name="T"/> and already ended.</returns>
        public IEnumerable<T> GetFinishedEvents<T>() where T : TimeLimitedEvent => GetAllEvents<T>().Where(x => x.IsFinished(World)).Cast<T>();

        private JToken ParseListSingle(JToken element, string lang) {
            var value = element["value"];
            if (value != null && value.HasValues) {
                if (value.Type == JTokenType.Array) {
                    // For an array, the first element is parsed. If it is not a typed element, the
                    // raw first element is returned.
                    var parsedToken = ParseElement(value.ToObject<JArray>().First, lang);
                    return parsedToken != null ? parsedToken : value.ToObject<JArray>().First;
                } else {
                    var multi =
                        value as JObject;

                    var first =
                        multi is JObject ? multi.Properties().FirstOrDefault() : null;

                    // For an object value, the first property is used. If its value does not
                    // parse, the property name itself is returned.
                    var parsedToken = ParseElement(first.Value, lang);
                    return parsedToken != null ? parsedToken : first.Name;
                }
            }

            return null;
        }

        private JArray ParseListAppend(JToken element, string lang) {
            var result = new JArray();

            var value = element["value"];
            if (value != null)
            {
                foreach (var el in value)
                {
                    // Elements that do not parse are added to the array as null, so the positions
                    // in the result still match the positions in the source.
                    result.Add(ParseElement(el, lang));
                }
            }

            return result;
        }

        private JArray ParseListMulti(JToken element, string lang) {
            var result = new JArray();

            var value = element["value"];
            if (value != null)
            {
                foreach (var el in (value as JObject)?.Properties())
                {
                    var parsedToken = ParseElement(el.Value, lang);

                    if (parsedToken != null) result.Add(parsedToken);
                    else result.Add(el.Name);
                }
            }
            

            return result;
        }

        private JObject ParseGameItem(JToken element) {
            var result =
                new JObject();

            var consumable =
                element.Value<bool?>("consumable") ?? false;

            result["item"] = element.Value<string>("id") ?? string.Empty;
            result["category"] = element.Value<string>("category") ?? string.Empty;
            result["type"] = element.Value<string>("itemtype") ?? string.Empty;

            result["consumable"] = consumable;

            // For consumable items give them a quantity, otherwise just put 1.
            if (consumable) {
                // For consumable items, the "value" field holds the quantity. Non-consumable items
                // always get a quantity of 1.
                result["quantity"] = element.Value<int>("value");
            } else {
                result["quantity"] = 1;
            }

            return result;
        }

        private JToken ParseRange(JToken element) {
            // A range that carries both "id" and "category" is treated as a game item and not as a
            // plain value.
            if (element["id"] != null && element["category"] != null) {
                return ParseGameItem(element);
            }
            return element.Value<JToken>("value");
        }

        private string ParseText(JToken element, string lang) {
            var text = element["value"];
            if (text != null) {
                // The localised text for lang is used first, then "text_plain". If neither is
                // present, an empty string is returned, never null.
                var localized = text[lang];
                if (localized != null) return localized.ToObject<string>();

                if (text["text_plain"] != null) return text.Value<string>("text_plain");
            }

            return string.Empty;
        }

        private JObject ParseSub(JToken element, string lang) {
            var result = new JObject();

            var sub = element["sub"];
            if (sub != null) {
                if (sub.Type == JTokenType.Array) {
                    // When "sub" is an array, only its first element is used.
                    sub = sub.ToObject<JArray>()?.First;
                }

                foreach (var property in (sub as JObject)?.Properties()) {
                    result[property.Name] = ParseElement(property.Value, lang);
                }
            }


            return result;
        }

        private int ParseTime(JToken element) {
            var value = element["value"];
            if (value != null) {
                var duration = value["duration"];
                if (duration != null) {
                    // An explicit "duration" is returned as it is. Otherwise the value is read as
                    // hours, minutes and seconds, so [1, 30, 15] gives 3600 + 1800 + 15 = 5415.
                    return duration.ToObject<int>();
                } else {
                    var time = value.SafeGet("time", new[] { 0, 0, 0 });

                    return time[0] * (60 * 60) + time[1] * 60 + time[2];
                }
            }

            return 0;
        }

        private JToken ParseElement(JToken element, string lang) {
            if (element != null && element.Type == JTokenType.Object) {
                var type = element.Value<string>("type");

                if (type != null) {
                    switch (type) {
                        case "text":
                        case "text_plain":
                            return ParseText(element, lang);
                        case "list_single":
                            return ParseListSingle(element, lang);
                        case "list_append":
                            return ParseListAppend(element, lang);
                        case "list_multi":
                            return ParseListMulti(element, lang);
                        case "range":
                            return ParseRange(element);
                        case "time":
                            return ParseTime(element);
                        case "duration":
                            return ParseTime(element);
                        default:
                            // An unknown type throws. This is not a request exception, so it
                            // escapes RetrieveEventsAsync.
                            throw new Exception("Unhandled SEM type !");
                    }
                }

                // Untyped objects are checked in this order: sub, itemtype, private, then _id. The
                // first matching key decides how the object is read.
                if (element.Value<JObject>("sub") != null) {
                    return ParseSub(element, lang);
                }
                if (element.Value<JToken>("itemtype") != null) {
                    return ParseGameItem(element);
                }
                if (element.Value<string>("private") != null) {
                    return element.Value<JToken>("value");
                }
                if (element.Value<string>("_id") != null) {
                    return element.Value<JToken>("_id");
                }
            }

            return null;
        }

        public JObject ParseTemplate(string encodedTemplate, string lang) {
            var result = new JObject();

            if (encodedTemplate != null) {
                var template = Json.LoadObject(encodedTemplate);

                if (template != null) {
                    var tuning = template.Value<JToken>("event_tuning");
                    if (tuning is JObject) {
                        var tuningObject = (JObject)tuning;
                        foreach (var property in tuningObject.Properties()) {
                            var parsed = ParseElement(property.Value, lang);
                            // Tuning entries that do not parse are left out of the result instead
                            // of being stored as null.
                            if (parsed != null) {
                                result[property.Name] = parsed;
                            }
                        }
                    }

                    var milestones = template.Value<JToken>("milestones");
                    if (milestones is JObject) {
                        if (milestones.HasValues) {
                            result["milestones"] = ParseElement(milestones, lang);
                        }
                    }

                    // The language is written only when the template was loaded successfully.
                    result["lang"] = lang;
                }
            }

            return result;
        }
        #endregion
        #region fields
        private List<TimeLimitedEvent> eventsList;
        public bool isLoadingEvents = true;
        #endregion

        private List<TimeLimitedEvent> DBG_events = new List<TimeLimitedEvent>();
    }
}

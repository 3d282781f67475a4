/*
 * Keeps one section of a remote profile as a JSON object and moves it to and from the storage
 * backend through the session's federation requests. Each section compares its current JsonProfile
 * against a saved baseline string to decide whether a write is needed, and keeps the entity tag
 * from responses for later writes. Load, Delete and Save go through per-instance task objects
 * before reaching the overridable Implementation methods. A profile answered with NotFound or
 * Forbidden is replaced by CreateProfile, which seeds content and saves it. The static
 * LoadSections and SaveSections batch sections that share one session and credential into a single
 * get or merge request, splitting or assembling the JSON by each section's selector.
 */
namespace Ixtarex.OnlinePlatform
{
    using Ixtarex.Collections;
    using Ixtarex.Util;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Derived classes supply the selector, scope, visibility and include fields; this base class
    /// supplies the load, save, delete and batching protocol around them.
    /// </summary>
    public abstract class ProfileSection
    {
        /// <summary>
        /// Names one child property of the section; a ReadOnly field is still requested on load but
        /// is skipped when Merge writes are built in SaveImplementation and SaveSections.
        /// </summary>
        public struct Field
        {
            public string FieldName { get; }

            public bool ReadOnly { get; }

            public Field(string fieldName, bool readOnly = false)
            {
                FieldName = fieldName;
                ReadOnly = readOnly;
            }
        }

        /// <summary>
        /// The owning profile supplies both Session and Credential; only the constructor sets it.
        /// </summary>
        private Profile Profile { get; set; }
        public Session Session => Profile.Session;

        /// <summary>
        ///<c>IsModified</c> compare <c>SavedProfileString</c> and <c>ProfileString</c> for any modification
        /// </summary>
        /// <value>True if <c>ProfileString</c> is different from <c>SavedProfileString</c></value>
        public bool IsModified => Json.NormalizeJsonString(SavedProfileString) != Json.NormalizeJsonString(ProfileString);

        /// <summary>
        /// Becomes true in SetProfile and at the end of LoadImplementation, including when the
        /// profile had to be created.
        /// </summary>
        public bool IsLoaded { get; protected set; } = false;

        public Credential Credential { get => Profile.Credential; }

        /// <summary>
        /// Stays null until a single-section load, delete or save returns a response header;
        /// LoadSections passes null explicitly.
        /// </summary>
        private EntityTagHeaderValue etag;

        public virtual bool IsReadOnly { get => false; }

        /// <summary>
        /// Space-separated list; ExtractScopes splits it on spaces to build the union across
        /// several sections.
        /// </summary>
        public virtual string Scope { get => "storage_ro storage_restricted"; }

        public virtual StorageApi.Visibility? Visibility { get => StorageApi.Visibility.Restricted; }

        public virtual JObject JsonProfile { get; protected set; } = null;

        /// <summary>
        /// When empty, the whole subtree at Selector is the section; when filled, only these named
        /// children are requested and written.
        /// </summary>
        protected List<Field> includeFields = new List<Field>();
        internal IReadOnlyList<Field> IncludeFields
        {
            get => includeFields.AsReadOnly();
        }

        /// <summary>
        /// LoadSections also runs through each section's loadTask, so a batch load and a single
        /// Load share the same wrapper.
        /// </summary>
        private SharedTask loadTask = new SharedTask(false);
        private SharedTask deleteTask = new SharedTask(false);
        private NonConcurrentTask saveTask = new NonConcurrentTask(1);

        /// <summary>
        /// Selector for backend to access this section.
        /// Empty string means everything, nested select using '.' ex profile.minigame
        /// </summary>
        public string Selector { get; private set; }

        /// <summary>
        /// Set to '1' to alert associated Kairos campaigns based on profile modification
        /// </summary>
        /// <value><c>true</c> will alert campaigns, <c>false</c> otherwise</value>
        public bool AlertKairos { get; set; }

        /// <summary>
        /// The setter logs only when the comparison sees a different value, but always stores the
        /// new one.
        /// </summary>
        protected virtual EntityTagHeaderValue Etag
        {
            get { return etag; }
            private set
            {
                if (etag != value)
                {
                    Log.Info($"Setting etag from {etag} to {value}");
                }
                etag = value;
            }
        }

        protected virtual string SavedProfileString { get; set; }
        /// <summary>
        /// Compact serialization of JsonProfile, or null when there is none; setting it replaces
        /// JsonProfile with whatever Json.LoadObject returns for the string.
        /// </summary>
        protected virtual string ProfileString
        {
            get
            {
                JObject json = JsonProfile;
                return json == null ? null : json.ToCompactString();
            }
            set => JsonProfile = Json.LoadObject(value);
        }

        protected ProfileSection(Profile profile, string selector)
        {
            Profile = profile;
            Selector = selector;
            IsLoaded = false;
        }

        /// <summary>
        /// Only drops the reference to the JSON object; no backend call happens here.
        /// </summary>
        ~ProfileSection()
        {
            if (this.JsonProfile != null)
            {
                this.JsonProfile = null;
            }
        }

        /// <summary>
        /// Uses the section's own Scope; the other overload lets the caller request a different
        /// scope.
        /// </summary>
        public Task Load(CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return Load(Scope, ct, file, member, line);
        }

        public Task Load(string scope, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return loadTask.RunTask(() => LoadImplementation(scope, ct, file, member, line));
        }

        /// <summary>
        /// Requests Selector plus the include field names; on success SetProfile stores both body
        /// and etag, and a NotFound or Forbidden failure leads to CreateProfile instead of an
        /// exception.
        /// </summary>
        protected virtual async Task LoadImplementation(string scope, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Log.Debug($"LoadImplementation {Credential}");
            using (FedRequestMessage request = StorageApi.GetProfileRequest(Session, Credential, scope, Selector, includeFields.Select(x => x.FieldName).ToList()))
            {
                try
                {
                    HttpResponseMessage response = await Session.Federation.SendRequest(request, ct, file, member, line);

                    string profile = await response.Content.ReadAsStringAsync();
                    SetProfile(profile, response.Headers.ETag);
                }
                catch (OnlineRequestFailedException e)
                {
                    if (ShouldCreateProfile(e.Response))
                    {
                        await CreateProfile(ct);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Whichever path ran, the current content becomes the baseline, so IsModified starts
            // out false after a load.
            SavedProfileString = ProfileString;
            IsLoaded = true;
        }

        public Task Delete(CancellationToken ct, string scope, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return deleteTask.RunTask(() => DeleteImplementation(ct, scope, file, member, line));
        }

        protected async Task DeleteImplementation(CancellationToken ct, string scope, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Log.Debug($"DeleteImplementation {Credential}");
            // Sends a Delete operation with an empty body and no visibility, then resets the local
            // content and baseline to an empty object with the returned etag.
            using (FedRequestMessage request = StorageApi.SetProfileRequest(Session, Credential, scope, "", Selector, null, StorageApi.Operation.Delete))
            {
                HttpResponseMessage response = await Session.Federation.SendRequest(request, ct, file, member, line);
                await response.Content.ReadAsStringAsync();

                SetProfile("{}", response.Headers.ETag);
            }
        }

        /// <summary>
        /// A null response gives false for both checks, because the lifted comparison against null
        /// is false, so the exception is rethrown.
        /// </summary>
        protected virtual bool ShouldCreateProfile(HttpResponseMessage response)
        {
            return response?.StatusCode == HttpStatusCode.NotFound || //Profile does not exist
                   response?.StatusCode == HttpStatusCode.Forbidden;  //Profile exist but can't be read as it don't have the profile's scopes

        }

        /// <summary>
        /// These overloads fill in the defaults Operation.Set and useEtag true before reaching the
        /// last form, which also hands the token to saveTask.
        /// </summary>
        public virtual Task Save(CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return Save(true, ct, file, member, line);
        }

        public virtual Task Save(bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return Save(StorageApi.Operation.Set, useEtag, ct, file, member, line);
        }

        public virtual Task Save(StorageApi.Operation operation, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return Save(operation, true, ct, file, member, line);
        }

        public virtual Task Save(StorageApi.Operation operation, bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            return saveTask.RunTask(() => SaveImplementation(operation, useEtag, ct, file, member, line), ct);
        }

        /// <summary>
        /// Base implementation for saving data to the backend. Compare <c>ProfileString</c> and <c>SavedProfileString</c> to see if there's any local modification to avoid unnecessary backend operation
        /// </summary>
        protected virtual async Task SaveImplementation(StorageApi.Operation operation, bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Log.Debug($"SaveImplementation {Credential}");
            // Nothing is sent when content matches the baseline, so calling Save repeatedly costs
            // no request.
            if (!IsModified)
            {
                Log.Debug($"Profile section {Selector} did not changed, skip save for {Credential}");
                return;
            }

            string profileString = ProfileString;
            // A Merge writes only writable include fields: with fields a (writable) and b
            // (read-only) and content {"a":1,"b":2,"c":3}, the body is {"a":1}; with no include
            // fields it is an empty object.
            if (operation == StorageApi.Operation.Merge)
            {
                JObject profileWrite = new JObject();
                foreach (var include in IncludeFields.Where(x => !x.ReadOnly).Select(x => x.FieldName))
                {
                    profileWrite[include] = JsonProfile[include];
                }
                profileString = profileWrite.ToCompactString();
            }
            // When useEtag is false no entity tag is passed to the request.
            using (FedRequestMessage request = StorageApi.SetProfileRequest(Session, Credential, Scope, profileString, Selector, Visibility, operation, useEtag ? Etag : null, AlertKairos))
            {
                try
                {
                    HttpResponseMessage response = await Session.Federation.SendRequest(request, ct, file, member, line);

                    // Any status other than 200, including other 2xx codes such as 204, is raised
                    // as OnlineRequestFailedException, so the following check only ever sees 200.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new OnlineRequestFailedException($"[{request.Session?.FedId}] Request failed with code {response.StatusCode} failed when trying to save profile section {Selector}", response, request);
                    }
                    response.EnsureSuccessStatusCode();

                    // The baseline becomes exactly the string that was sent, and the returned etag
                    // replaces the old one.
                    Etag = response.Headers.ETag;
                    SavedProfileString = profileString;
                }
                catch (OperationCanceledException)
                {
                    Log.Debug("Save profile canceled");
                    throw;
                }
            }
        }

        /// <summary>
        /// Set the initial profile for this section. Override in derived class (you should call this base implementation for data synchronisation consistency)
        /// </summary>
        public virtual async Task CreateProfile(CancellationToken ct)
        {
            // Existing content is kept; only a section with no JSON is seeded with an empty object
            // before the default Set save.
            if (ProfileString == null)
            {
                ProfileString = "{}";
            }
            await Save(ct);
        }

        /// <summary>
        /// Current content and baseline are set to the same string, so IsModified is false right
        /// after this call.
        /// </summary>
        protected void SetProfile(string profile, EntityTagHeaderValue etag)
        {
            this.ProfileString = profile;
            this.SavedProfileString = profile;
            this.Etag = etag;
            IsLoaded = true;
        }

        /// <summary>
        /// Single throws if the list is empty or the sections hold more than one distinct Session;
        /// ExtractCredential applies the same rule to credentials.
        /// </summary>
        private static Session ExtractSession(List<ProfileSection> sections)
        {
            return sections.Select(x => x.Session).Distinct().Single();
        }

        private static Credential ExtractCredential(List<ProfileSection> sections)
        {
            return sections.Select(x => x.Credential).Distinct().Single();
        }

        /// <summary>
        /// Union keeps first-seen order and drops duplicates: "storage_ro storage_restricted" and
        /// "storage_ro x" give "storage_ro storage_restricted x".
        /// </summary>
        private static string ExtractScopes(List<ProfileSection> sections)
        {
            List<string> scopes = new List<string>();
            sections.ForEach(section =>
            {
                scopes = scopes.Union(section.Scope.Split(' ')).ToList();
            });
            return string.Join(" ", scopes);
        }

        /// <summary>
        /// Builds one include path per field by prefixing the selector: selector "game" with fields
        /// lvl and xp gives "game.lvl" and "game.xp", an empty selector gives just "lvl", and a
        /// section without fields adds "game" itself.
        /// </summary>
        public static async Task LoadSections(List<ProfileSection> sections, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Session session = ExtractSession(sections);
            Credential credential = ExtractCredential(sections);
            string scope = ExtractScopes(sections);
            HashSet<string> includeFields = new HashSet<string>();

            foreach (ProfileSection section in sections)
            {
                string selector = section.Selector;
                if (section.IncludeFields?.Count > 0)
                {
                    section.IncludeFields.ForEach(x => includeFields.Add(selector + (!string.IsNullOrEmpty(selector) ? "." : "") + x.FieldName));
                }
                else
                {
                    includeFields.Add(selector);
                }
            }

            Log.Debug($"Load Sections {credential}");

            // The request selector is empty because every include path already carries its
            // section's full selector.
            using (FedRequestMessage request = StorageApi.GetProfileRequest(session, credential, scope, "", includeFields.ToList()))
            {
                // The request starts once; every section awaits this same task, so a single
                // failure reaches every section.
                Task<JObject> requestTask = SendRequest(ct, file, member, line, session, request);

                await Task.WhenAll(sections.Select(section =>
                {

                    // Each section's extraction runs through its own loadTask.
                    return section.loadTask.RunTask(async () =>
                    {
                        string sectionSelector = section.Selector;
                        JObject json = null;
                        try
                        {
                            json = await requestTask;
                            // Cancellation is checked only after the shared response has arrived.
                            ct.ThrowIfCancellationRequested();
                        }
                        catch (OnlineRequestFailedException e)
                        {
                            // NotFound or Forbidden leaves json null, which makes res null,
                            // and that section is then created instead of failing.
                            if (!section.ShouldCreateProfile(e.Response))
                            {
                                throw e;
                            }
                        }

                        string res = null;
                        // A null json, left by a NotFound or Forbidden response, leaves res null
                        // here too and sends the section to CreateProfile.
                        if (section.IncludeFields?.Count > 0)
                        {
                            if (json != null)
                            {
                                JObject profileJson = new JObject();
                                foreach (Field include in section.IncludeFields)
                                {
                                    string selector = sectionSelector + (!string.IsNullOrEmpty(sectionSelector) ? "." : "") + include.FieldName;
                                    JToken token = json.SelectToken(selector);
                                    // Fields missing from the response are simply left out of the
                                    // section's object rather than set to null.
                                    if (token != null)
                                    {
                                        profileJson[include.FieldName] = token;
                                    }
                                }
                                res = profileJson.ToCompactString();
                            }
                        }
                        else
                        {
                            // Without include fields the whole subtree is taken; a missing subtree
                            // gives null and the section is created.
                            res = json?.SelectToken(sectionSelector)?.ToCompactString();
                        }

                        if (res != null)
                        {
                            // The batch response carries no per-section etag, so null is stored.
                            section.SetProfile(res, null);
                        }
                        else
                        {
                            await section.CreateProfile(ct);
                        }
                    });
                }).ToList());
            }
        }

        private static async Task<JObject> SendRequest(CancellationToken ct, string file, string member, int line, Session session, FedRequestMessage request)
        {
            // The response status is not checked here; the body is parsed as a JSON object for all
            // sections to read.
            HttpResponseMessage response = await session.Federation.SendRequest(request, ct, file, member, line);
            return Json.LoadObject(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Save a list of profile section in a sigle request (client side merging) sacrificing concurrency for performance
        /// </summary>
        public static async Task SaveSections(List<ProfileSection> sections, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {

            /// <summary>
            /// Get Session - Profile and Scope must all be the same across section
            /// </summary>
            Session session = ExtractSession(sections);
            // Credential and scope go through the same extraction rules as in LoadSections, so
            // mixed sections throw before any request.
            Credential credential = ExtractCredential(sections);
            string scope = ExtractScopes(sections);

            /// <summary>
            /// Merge profile section, can contains several section
            /// </summary>
            IEnumerable<ProfileSection> sectionsToSave = sections.Where(section => section.IsModified);
            // The query is lazy: it is evaluated here and again after the request, checking
            // IsModified each time.
            JObject profileWrite = new JObject();
            foreach (ProfileSection section in sectionsToSave)
            {
                // Starts at the root and walks the dotted selector, creating empty objects as
                // needed: "a.b" yields {"a":{"b":{}}} with sectionWrite pointing at the inner
                // object.
                JObject sectionWrite = profileWrite;
                if (!string.IsNullOrEmpty(section.Selector))
                {
                    /// <summary>
                    /// Replace section in global profile JObject
                    /// </summary>
                    foreach (var selector in section.Selector.Split('.'))
                    {
                        if (!sectionWrite.TryGetValue(selector, out JToken value))
                        {
                            value = new JObject();
                            sectionWrite[selector] = value;
                        }
                        sectionWrite = value as JObject;
                    }
                    // A section without include fields replaces the whole object at its path with
                    // its JsonProfile.
                    if (section.IncludeFields.Count == 0)
                    {
                        sectionWrite.Replace(section.JsonProfile);
                    }
                }

                // A section with include fields copies only its writable fields into the object at
                // its path.
                foreach (var include in section.IncludeFields.Where(x => !x.ReadOnly).Select(x => x.FieldName))
                {
                    sectionWrite[include] = section.JsonProfile[include];
                }
            }

            /// <summary>
            /// Send Request
            /// </summary>
            string profileString = profileWrite.ToCompactString();
            // One Merge request covers all modified sections, with no selector, visibility, entity
            // tag or AlertKairos flag.
            using (FedRequestMessage request = StorageApi.SetProfileRequest(session, credential, scope, profileString, null, null, StorageApi.Operation.Merge))
            {
                try
                {
                    HttpResponseMessage response = await session.Federation.SendRequest(request, ct, file, member, line);

                    // As in SaveImplementation, anything other than 200 is raised as
                    // OnlineRequestFailedException.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new OnlineRequestFailedException($"[{credential}] Request failed with code {response.StatusCode} failed when trying to saving profile section", response, request);
                    }
                    response.EnsureSuccessStatusCode();

                    // After success each saved section's baseline becomes its full current string,
                    // unlike SaveImplementation, which stores the string that was sent.
                    foreach (ProfileSection section in sectionsToSave)
                    {
                        section.SavedProfileString = section.ProfileString;
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Debug("Save profile canceled");
                    throw;
                }
            }
        }
    }
}

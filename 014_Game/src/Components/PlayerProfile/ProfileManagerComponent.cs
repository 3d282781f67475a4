/*
 * Loads, saves and builds the player profile. At startup an anonymous session is opened and a
 * locally saved profile, stored per datacenter, is pushed to the portal; when there is no usable
 * local file, the portal copy is fetched instead. Either way the result is written back locally
 * and turned into a game object under the MetaGame "Profiles" node. That object is built from
 * storage profile sections and a template merged with the default profile. Other players' profiles
 * are fetched through the portal's visit call. Loads are deduplicated per credential through a
 * shared-task dictionary, and portal saves resolve etag conflicts by adopting the server copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Online;
using Game.Prompt;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Google.Protobuf;
using Newtonsoft.Json.Linq;
using Portal.Common.Matcher;
using LocalProfile = Portal.Common.LocalProfile;

namespace Game.Components.PlayerProfile
{
    [Ixtarex.Engine.ComponentAttribute("Game Specific/MetaGame/Profile Manager")]
    public class ProfileManagerComponent : EngineOnline.Engine.ProfileManagerComponentBase
    {
        /// <summary>
        /// Signature of the hook raised after a portal save, receiving the profile that was sent
        /// together with the portal's response.
        /// </summary>
        public delegate void PostPortalSaveHookDelegate(PostSavePortalEvent hookEvent);

        private int isFirstUpdate = 2;

        /// <summary>
        /// One SharedTask per credential, so concurrent loads of the same profile share a single
        /// run; entries are added here but never removed.
        /// </summary>
        private Dictionary<Credential, SharedTask<GameObject>> loadPlayerProfiles
            = new Dictionary<Credential, SharedTask<GameObject>>();

        public int ProfileVersion { get; set; }
        /// <summary>
        /// The file name includes the datacenter, so each datacenter keeps its own local profile;
        /// for a datacenter "eu" the path is "Profile_eu".
        /// </summary>
        public string LocalProfilePath => "Profile_" + World.GetOnlinePlatform().Datacenter;
        /// <summary>
        /// Raised at the end of SaveProfileToPortal for every result that reaches the end, after
        /// the server time is updated.
        /// </summary>
        public event PostPortalSaveHookDelegate PostSavePortalEvent;
        /// <summary>
        /// Raised before the portal request is sent.
        /// </summary>
        public event System.Action PreSavePortalEvent;
        /// <summary>
        /// Raised only through PreSaveLocalProfile; SaveLocalProfile itself does not raise it, so
        /// callers that want it must call PreSaveLocalProfile first.
        /// </summary>
        public event System.Action PreSaveLocalEvent;
        /// <summary>
        /// Raised after each successful write of the local profile file.
        /// </summary>
        public event System.Action PostSaveLocalEvent;

        protected override void OnCreate()
        {
            base.OnCreate();
			
			// In standalone mode two layer names are added to the global exclude list; the Exists
			// checks keep repeated component creation from adding duplicates.
			if( MainLoop.IsStandalone )
			{
				if( !Ixtarex.Engine.World.GlobalExcludeLayers.Exists( x => x == "StaticSprites" ) )
					Ixtarex.Engine.World.GlobalExcludeLayers.Add( "StaticSprites" );

				if( !Ixtarex.Engine.World.GlobalExcludeLayers.Exists( x => x == "StaticOfflineBatching" ) )
					Ixtarex.Engine.World.GlobalExcludeLayers.Add( "StaticOfflineBatching" );
			}
		}

        /// <summary>
        /// A local profile takes priority over the portal one. A local file that fails to parse or
        /// validate is only tracked as an error, so the portal copy is fetched instead. The session
        /// opened here is the one whose FedId keys the loaded profile object.
        /// </summary>
        public async Task<GameObject> LoadProfileAsync(CancellationToken ct)
        {
            var auth = World.GetAuthentication();
            await auth.OpenAnonymousSession(ct);
            LocalProfile localProfile = null;

            if (SaveStream.Exists(LocalProfilePath))
            {
                try
                {
                    localProfile = LoadLocalProfile();
                }
                catch (Exception e)
                {
                    World.GetGlobalComponent<ErrorTrackingSystem>().TrackError("loadingProfile", "Profile", e?.Message);
                }
            }
            if (localProfile != null)
            {
                try
                {
                    var response = await SaveProfileToPortal(localProfile, ct);
                    // On any non-Valid result SaveProfileToPortal has already written a
                    // replacement local file, either the server copy on a conflict or the sent
                    // copy otherwise, so reading the file again picks that up.
                    if (response.Result == Portal.Common.SetProfileResult.Valid)
                    {
                        localProfile.OnlineProfile.Etag = response.Etag;
                    }
                    else
                    {
                        localProfile = LoadLocalProfile();
                    }
                }
                catch (Ixtarex.Rpc.Core.RpcException e)
                {
                    World.GetGlobalComponent<ErrorTrackingSystem>().TrackConnectionError(e, $"Failed to save to portal: {e.StatusCode}");
                }
            }
            else
            {
                // No usable local profile exists, so the portal copy is used and wrapped in a new
                // LocalProfile.
                var profileResponse = await GetProfileAsync(ct);
                EngineOnline.Engine.Utils.ServerTime.SetServerTime(profileResponse.ServerTime.ToDateTime());
                localProfile =
                    new LocalProfile
                    {
                        OnlineProfile = (await GetProfileAsync(ct)).OnlineProfile
                    };
            }

            // Writing here in every branch means the next launch takes the local path;
            // SaveLocalProfile throws if the profile does not validate.
            SaveLocalProfile(localProfile);
            return await LoadPlayerProfile(auth.Session, localProfile.OnlineProfile, ct);
        }

        /// <summary>
        /// Builds the profile object from the template, attaches the already loaded sections and
        /// marks the component initialized. A failed version check or an invalid level section
        /// triggers a CRM config refresh first.
        /// </summary>
        async Task<GameObject> LoadProfile(Credential credential, Session session, TObject template, GameProfileSection gameProfileSection, LevelProfileSection levelProfileSection, SharedProfileSection sharedProfileSection, CancellationToken ct)
        {
			Ixtarex.Engine.GameApplication.sLoadingTracker.PushScope("LoadProfile");

			// The session's FedId is preferred; the credential is used only when the session is
			// null.
			var fedId = session?.FedId ?? credential;
			bool isValid = false;

			template = ValidateProfileVersion( template, out isValid, out var templateVersion, fedId:fedId );

			Ixtarex.Engine.GameApplication.sLoadingTracker.PushScope("InitProfile");
            var go = InitProfile(credential, template, session);
			Ixtarex.Engine.GameApplication.sLoadingTracker.PopScope("InitProfile");


            var playerProfile = go.GetComponent<PlayerProfileComponent>();
            
            playerProfile.GameProfileSection = gameProfileSection;
            playerProfile.LevelProfileSection = levelProfileSection;
            playerProfile.SharedProfileSection = sharedProfileSection;

            bool isLevelValid = playerProfile.LevelProfileSection.IsValid();

            // Either failure means data was replaced or is unusable, so the CRM config for this
            // credential is refreshed when a CRM component exists.
            if( !isValid || !isLevelValid )
            {
                var crm = World.GetCRM()?.GetUserComponent<CRMComponent>(credential);

                if (crm != null)
                {
                    await crm.RefreshCrmConfig(ct);
                }
            }

            // Stamps the running client version on the profile before it is flagged initialized.
            playerProfile.CurrentClientVersion = Ixtarex.Engine.GameApplication.Instance.Version;
            playerProfile.IsInitialized = true;
			
			Ixtarex.Engine.GameApplication.sLoadingTracker.PopScope("LoadProfile");
			
			return go;
        }

        /// <summary>
        /// Ensures the "Profiles" container and a child named by the credential exist. The child is
        /// created with SuspendCreate, so FinishCreate runs only after the merged template is
        /// applied and the session is assigned.
        /// </summary>
        GameObject InitProfile(Credential credential, TObject template, Session session)
        {
            var profiles = World.GetMetaGame().GetChildByName("Profiles");
            if (profiles == null)
            {
                profiles = World.GetMetaGame().AddGameObject(null, "Profiles");
            }
            var profile = profiles;
            var existingProfile = profile.GetChildByName(credential);
            if (existingProfile == null)
            {
                existingProfile = profile.AddGameObject(null, credential, null, null, Ixtarex.Engine.CreateOptions.Local | Ixtarex.Engine.CreateOptions.SuspendCreate);
            }
            profile = existingProfile;                  
            
            TemplateContext context = new TemplateContext(true);
            context["World"] = profile.World;

            var defaultProfile = LoadDefaultProfile( credential, "DefaultProfile.tx" );
            // Exclude nodes from database that overwrite the archetype.
            foreach (var node in defaultProfile.Nodes())
            {
                var toRemove = template.Nodes().FirstOrDefault(n => n.ExtendedType == null && n.Path == node.Path);
                toRemove?.RemoveSelf();
                var archetypeExists = template.Nodes().Where(n => n.Path == node.Path).Any();
                if (!archetypeExists)
                {
                    template.Add(node);
                }
            }

            // Overwrite flags make template nodes and values replace whatever the existing profile
            // object already holds.
            if (template != null)
                template.ApplyTo(profile, ApplyOptions.OverwriteNodes | ApplyOptions.OverwriteValues, context);

			var playerProfile = profile.GetComponent<PlayerProfileComponent>();
			// The session is assigned before FinishCreate completes the suspended creation.
			playerProfile.Session = session;
            profile.FinishCreate();
            return profile;
        }


        /// <summary>
        /// The version check always passes and reports ProfileVersion as the version.
        /// </summary>
        protected bool ValidateProfileVersion(TObject template, out int? version)
        {
            version = ProfileVersion;
            return true;
        }

        /// <summary>
        /// When the check fails, the template is replaced by a fresh default profile whose
        /// PlayerProfileComponent Version node is set to ProfileVersion. valid is returned as
        /// false, which makes LoadProfile refresh the CRM config.
        /// </summary>
        protected TObject ValidateProfileVersion(TObject template, out bool valid, out int? version, Credential fedId)
        {
            if (!ValidateProfileVersion(template, out version))
            {
                template = LoadDefaultProfile(fedId, "DefaultProfile.tx" );
				template.First(x => x.DeclaredType == "Components.PlayerProfile.PlayerProfileComponent")
					.First(x => x.Name == "Version").SetValue(ProfileVersion);
                valid = false;
				return template;
            }

            valid = true;
			return template;
		}

        /// <summary>
        /// Ensures the inventory node has a "__Tokens" child and adds one value per
        /// startup-inventory token whose data scope is active. Token IDs already present are
        /// skipped, so amounts from the file win. Nothing is added when the file has no inventory
        /// node.
        /// </summary>
        static void AddStartupInventoryEntries(TObject file)
        {
            string InventoryNodeName = GetDefaultName(typeof(InventoryComponent));
            var inventory = file.Nodes().FirstOrDefault(t => t.Name.Name == InventoryNodeName);
            string TokensNodeName = "__Tokens";
            var tokens = inventory?.Nodes().FirstOrDefault(t => t.Name.Name == TokensNodeName);
            if (inventory != null && tokens == null)
            {
                TObject t = new TObject(TokensNodeName);
                inventory.Add(t);
                tokens = t;
            }

            if (tokens != null)
            {
                Game.Data.Economy.Progressions.StartupInventory.ForEach(entry =>
                {
                    if (entry.Token != null)
                    {
                        string id = entry.Token.ID;
                        if (entry.Token.IsDataScopeActive)
                        {
                            int amount = entry.Amount;
                            var tokentemplate = tokens.FirstOrDefault(t => id == t.Name.Name);
                            if (tokentemplate == null)
                            {
                                TValue tokenTemplate = new TValue(id, amount);
                                tokens.Add(tokenTemplate);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Reads the file on every call, so each caller gets its own tree and can modify it, as
        /// InitProfile does.
        /// </summary>
        public static TObject LoadDefaultProfile(Credential fedId, string file = "DefaultProfile.tx")
        {
			TObject defaultProfile = TObject.FromFile(file);
            AddStartupInventoryEntries(defaultProfile);
            return defaultProfile;
        }


        private static string VERSION_KEY => "_profile_version";
        private static string PROFILE_VERSION => "1.0";
        
        public virtual string Scope => "storage_ro storage_restricted";

        /// <summary>
        /// Sends the local profile to the portal and updates local state from the result. Valid
        /// stores the new etag. EtagMismatch and ReloadRequired replace the local online profile
        /// with the server copy, prompt the user and kill the app when a profile object is already
        /// loaded. During the initial load no profile object exists yet, so there is no prompt or
        /// kill and the caller reloads the file.
        /// </summary>
        public async Task<Portal.Common.SetProfileResponse> SaveProfileToPortal(Portal.Common.LocalProfile profile, CancellationToken ct)
        {
            PreSavePortalEvent?.Invoke();

            var portalHost = World.WorldComponents.GetComponent<Game.Online.PortalClientComponent>();
            var response = await portalHost.Profile.SetProfileAsync(new Portal.Common.SetProfileRequest { LocalProfile = profile }, ct);

            var newProfile = new Portal.Common.LocalProfile(profile);

            PlayerProfileComponent playerProfile = GetPlayerProfile();

            switch (response.Result)
            {
                // The etag is stored both in the file and in the live game section, so later saves
                // send the current etag.
                case Portal.Common.SetProfileResult.Valid:
                    newProfile.OnlineProfile.Etag = response.Etag;
                    playerProfile?.GameProfileSection?.SetProfileEtag(response.Etag);
                    SaveLocalProfile(newProfile);
                    break;
                case Portal.Common.SetProfileResult.EtagMismatch:
                case Portal.Common.SetProfileResult.ReloadRequired:
                    // In-memory car washer data is reset because the server copy about to be
                    // adopted overwrites it.
                    World.GetCarWasherAT()?.ResetAtCarWasherData(); //As we are overwriting the car washer data with the ones from the server, we should reset the in memory data as well 

                    var getProfileResponse = await GetProfileAsync(ct);

                    var promptHandler = World.GetGameClient().PromptHandler;
                    // The prompt is shown only when a prompt handler exists and a profile object
                    // is loaded.
                    if (promptHandler != null && playerProfile != null)
                    {
                        var prompt = new Game.Prompt.Prompt(Button.Accept(), null, "menu.SNS_ACCOUNT_CONFLICT_DETECTED", string.Empty, "menu.SNS_REQUIRE_OLD_DEVICE_RESTART", false, ResultValue.PromptResult.Cancel);
                        await promptHandler.ShowPromptAsync(prompt, ct);
                    }

                    newProfile.OnlineProfile = getProfileResponse.OnlineProfile;
                    SaveLocalProfile(newProfile);
                    // The server copy is saved before the app is killed, so the next launch starts
                    // from it.
                    if(playerProfile != null)
                        World.KillApp();
                    break;
            }

            // Runs for every result that reaches it, including results the switch does not handle,
            // which are saved unchanged.
            SaveLocalProfile(newProfile);

            EngineOnline.Engine.Utils.ServerTime.SetServerTime(response.ServerTime.ToDateTime());
            PostSavePortalEvent?.Invoke(new PostSavePortalEvent(profile, response));
            return response;
        }
        public void PreSaveLocalProfile()
        {
            PreSaveLocalEvent?.Invoke();
        }

        /// <summary>
        /// Validation comes first, so an invalid profile throws ArgumentException and the existing
        /// file is left untouched; otherwise the file is overwritten through SaveStream.
        /// </summary>
        public void SaveLocalProfile(LocalProfile profile)
        {
            if (!profile.IsValid())
            {
                throw new ArgumentException("profile is invalid");
            }
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            using (var stream = SaveStream.OpenWrite(LocalProfilePath))
            {
                profile.WriteTo(stream);
            }
            sw.Stop();
            PostSaveLocalEvent?.Invoke();
        }

        /// <summary>
        /// Parses the protobuf file and throws InvalidDataException when the parsed profile does
        /// not validate; LoadProfileAsync catches this on its first read.
        /// </summary>
        LocalProfile LoadLocalProfile()
        {
            LocalProfile profile;
            using (var stream = SaveStream.OpenRead(LocalProfilePath))
            {
                profile = LocalProfile.Parser.ParseFrom(stream);
                if (!profile.IsValid())
                {
                    throw new InvalidDataException($"{LocalProfilePath} contains an invalid profile {profile?.ToString() ?? "NULL"}");
                }

                return profile;
            }
        }

        /// <summary>
        /// Each fetch also updates the global server time from the response.
        /// </summary>
        public async Task<Portal.Common.GetProfileResponse> GetProfileAsync(CancellationToken ct)
        {
            var portalHost = World.WorldComponents.GetComponent<Game.Online.PortalClientComponent>();
            var response = await portalHost.Profile.GetProfileAsync(new Portal.Common.GetProfileRequest(), ct);
            EngineOnline.Engine.Utils.ServerTime.SetServerTime(response.ServerTime.ToDateTime());
            return response;
        }
 

        /// <summary>
        /// The portal data is compressed JSON. Its "Profile" subtree feeds the game section along
        /// with the portal etag, and its "Level" subtree feeds the level section with no etag.
        /// FixAntiCheatData is applied only here, not to shared profiles.
        /// </summary>
        private void InitProfileSections(GameProfileSection gameProfileSection, LevelProfileSection levelProfileSection, Portal.Common.OnlineProfile onlineProfile)
        {
            string decompressedAccProfile = Portal.Common.CompressionUtils.Decompress(onlineProfile.Data.ToByteArray());
            JObject fullAccProfile = Json.LoadObject(decompressedAccProfile);
            var profile = Json.ToCompactString(fullAccProfile["Profile"]);
            profile = FixAntiCheatData(profile);
            gameProfileSection.InitSection(profile, onlineProfile.Etag);
            var levelProfile = Json.ToCompactString(fullAccProfile["Level"]);
            levelProfileSection.InitSection(levelProfile, null);
        }

        public async Task<GameObject> LoadPlayerProfile(Session session, Portal.Common.OnlineProfile onlineProfile,  CancellationToken ct)
        {
			//game object can be loaded if the player was loaded as a shared profile first and now is loaded as a local profile
			var player = GetUserGameObject(session.FedId, true);
			// An existing object is returned without reloading sections, even if it was built as a
			// shared profile.
			if (player != null)
				return player;

            if (!loadPlayerProfiles.ContainsKey(session.FedId))
            {
                loadPlayerProfiles[session.FedId] = new SharedTask<GameObject>();
            }


            // The shared task lets concurrent callers for the same FedId await a single load
            // instead of building the object twice.
            return await loadPlayerProfiles[session.FedId].RunTask( async () =>
            {
                Ixtarex.Engine.GameApplication.sLoadingTracker.PushScope("GetSections");

                var profile = session.GetService<StorageService>().GetProfile();

                var gameProfileSection = profile.GetProfileSection<GameProfileSection>("game");
                var levelProfileSection = profile.GetProfileSection<LevelProfileSection>( LevelProfileSection.LevelProfileKey );

                InitProfileSections(gameProfileSection, levelProfileSection, onlineProfile);

                // The shared section is loaded asynchronously on its own, while the game and level
                // sections were filled from the portal data above.
                var sharedProfileSection = await profile.GetProfileSection<SharedProfileSection>(SharedProfileSection.SharedProfileKey, ct);
                ct.ThrowIfCancellationRequested();

                List<ProfileSection> sections = new List<ProfileSection>
                {
                    profile.GetProfileSection<StandardProfile>("standard"),
                    profile.GetProfileSection<SnapshotSection>("snapshot"),
                    profile.GetProfileSection<EngineOnline.Engine.IapStoreComponent.InventorySection>("inventory"),
                    profile.GetProfileSection<EngineOnline.Engine.AdsComponent.AdsInventorySection>("adsInventory"),
                };
                // Standard, snapshot, store inventory and ads inventory sections are loaded
                // together before the profile object is built.
                await ProfileSection.LoadSections(sections, ct);
                ct.ThrowIfCancellationRequested();

                Ixtarex.Engine.GameApplication.sLoadingTracker.PopScope("GetSections");

                // The template comes from the game section that InitProfileSections just filled.
                return await LoadProfile(session.FedId, session, gameProfileSection.GetTemplate(), gameProfileSection, levelProfileSection, sharedProfileSection, ct);
            });
        }

        /// <summary>
        /// Fetches another player's profile through the portal visit call and builds a profile
        /// object for it under "Profiles". The object gets the game, level and shared sections plus
        /// generated matchers.
        /// </summary>
        public async Task<GameObject> LoadSharedPlayerProfile(Session session, Credential credential, CancellationToken ct)
        {
            // The local player must go through LoadPlayerProfile; passing the session's own FedId
            // throws InvalidOperationException.
            if (credential == session.FedId)
            {
                throw new InvalidOperationException("LoadSharedPlayerProfile should be used only when we visit other players ");
            }

            if (!loadPlayerProfiles.ContainsKey(credential))
            {
                loadPlayerProfiles[credential] = new SharedTask<GameObject>();
            }

            return await loadPlayerProfiles[credential].RunTask(async () =>
            {
                var portalHost = World.WorldComponents.GetComponent<Game.Online.PortalClientComponent>();
                var response = await portalHost.Profile.VisitProfileAsync(new Portal.Common.VisitProfileRequest { AccountId = credential.ToString() }, ct);



                // Unlike the local path, no FixAntiCheatData is applied and no etag is stored for
                // the game section.
                string decompressedAccProfile = Portal.Common.CompressionUtils.Decompress(response.Data.ToByteArray());
                JObject fullAccProfile = Json.LoadObject(decompressedAccProfile);

                var profile = session.GetService<StorageService>().GetProfile(credential);

                var gameProfileSection = profile.GetProfileSection<GameProfileSection>("game");
                var onlineProfileString = Json.ToCompactString(fullAccProfile["Profile"]);
                gameProfileSection.InitSection(onlineProfileString, null);

                var levelProfileSection = profile.GetProfileSection<LevelProfileSection>(LevelProfileSection.LevelProfileKey);
                var levelProfile = Json.ToCompactString(fullAccProfile["Level"]);
                levelProfileSection.InitSection(levelProfile, null);

                var sharedProfileSection = profile.GetProfileSection<SharedProfileSection>(SharedProfileSection.SharedProfileKey);
                await sharedProfileSection.Load(ct);
                ct.ThrowIfCancellationRequested();

                var profiles = World.GetMetaGame().GetChildByName("Profiles");
                if (profiles == null)
                {
                    profiles = World.GetMetaGame().AddGameObject(null, "Profiles");
                }

                var existingPlayer = profiles.GetChildByName(credential);
                // An existing object is returned as it is, so sections fetched in this run are not
                // attached to it.
                if (existingPlayer == null)
                {
                    existingPlayer = profiles.AddGameObject(null, credential, null, null, Ixtarex.Engine.CreateOptions.Local | Ixtarex.Engine.CreateOptions.SuspendCreate);

                    TemplateContext context = new TemplateContext(true);
                    context["World"] = existingPlayer.World;

                    var template = gameProfileSection.GetTemplate();
                    if (template != null)
                        template.ApplyTo(existingPlayer, ApplyOptions.OverwriteNodes | ApplyOptions.OverwriteValues, context);

                    var playerProfileComponent = existingPlayer.GetComponent<PlayerProfileComponent>();

                    // FedId is set through reflection on the component rather than through a
                    // regular assignment.
                    FieldOrPropertyInfo fedIdProperty = MoreReflection.GetFieldOrProperty(typeof(PlayerProfileComponent), "FedId", BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
                    fedIdProperty.SetValue(playerProfileComponent, credential);
                    playerProfileComponent.GameProfileSection = gameProfileSection;
                    playerProfileComponent.LevelProfileSection = levelProfileSection;
                    playerProfileComponent.SharedProfileSection = sharedProfileSection;
                    // adding the matchers to load from portal
                    JObject accMatcher = null;
                    // Matchers are generated from the visited player's "Profile" JSON and stored
                    // on the component.
                    MatcherSection.GenerateMatchers((JObject)fullAccProfile["Profile"], 0, out accMatcher);
                    playerProfileComponent.MatchersProfileSection = accMatcher;
                    existingPlayer.FinishCreate();
                }
                return existingPlayer;
            });
        }

        /// <summary>
        /// Destroys every child of "Profiles" except the one named by the local player's
        /// credential; it does nothing when the container is missing.
        /// </summary>
        public void UnloadAllSharedPlayerProfiles(Credential localPlayerCredential)
        {
            var profiles = ManagerRoot.GetChildByName("Profiles");
            if (profiles == null)
            {
                return;
            }

            foreach (var item in profiles.Children.Where( x => x.Name != localPlayerCredential ) )
            {
                item.Destroy();
            }
        }

        public GameObject GetGameObject(Credential credential = default(Credential))
        {
            // A default credential means the current authenticated session's FedId.
            if (credential == default(Credential))
            {
                credential = World.GetAuthentication().Session.FedId;
            }
            return World.GetMetaGame().GetChildByName("Profiles")?.GetChildByName(credential);
        }

        public PlayerProfileComponent GetPlayerProfile(Credential credential = default(Credential))
        {
            return GetGameObject(credential)?.GetComponent<PlayerProfileComponent>();
        }
        /// <summary>
        /// Replaces every "ClientEvent|" with "ClientEvent_" in the profile JSON before it reaches
        /// the game section; for example "ClientEvent|Buy" becomes "ClientEvent_Buy".
        /// </summary>
        private string FixAntiCheatData(string profile)
        {
            return profile.Replace("ClientEvent|", "ClientEvent_");
        }
    }
}

/*
 * Holds the local player's profile-wide state (IAP and shop purchase records, tutorial and
 * tracking counters, empire name and logo, friend lists, saved calendar events, client-version
 * flags) and drives how it is saved. Level and XP are not stored here: they are read from and
 * written to special tokens in the sibling InventoryComponent, whose token-change callback clamps
 * the level, rolls overflowing XP into levels, pays level rewards and records newly unlocked
 * buildings. Save builds the game and level profile sections, compresses them into a portal
 * profile and writes it locally; on a slower timer, or when the app loses focus, it also pushes it
 * to the portal and refreshes CRM config afterwards. OnStart subscribes to inventory,
 * event-manager and alert events, and OnStop removes those subscriptions. The IFastAccess members
 * read and write most members by integer token.
 */
using Ixtarex.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.DeltaDNA;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.StorageApi;
using Game.Attributes;
using Game.Components.CustomerCare;
using Game.Components.Cheats;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Market;
using Game.Components.Messaging;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Misc;
using static Game.Data.MiniGameEvents.Calendar;
using Game.Online;
using Game.Social;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Google.Protobuf;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Rpc.Core;
using Ixtarex.Templates;
using Ixtarex.Util;
using Portal.Common;
using Ixtarex.Logs;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Portal.Common.IDs;
using BuildingsEvents = Game.Components.Gameplay.Buildings.Events;
using PortalProfile = Portal.Common.LocalProfile;

namespace Game.Components.PlayerProfile
{
	/// <summary>
	/// Besides the profile logic, the class also provides CRM standard data and integer-token fast
	/// access; base.PrepareStandard and base.Get/SetFastValueAtLevel are the explicit calls into
	/// MainProfileComponent.
	/// </summary>
	public class PlayerProfileComponent : MainProfileComponent, ICrmStandardDataProvider, IFastAccess
	{
		/// <summary>
		/// Built from a fixed prefix plus the compatibility string for IsDeveloper and IsCheater,
		/// so the id changes whenever either flag changes.
		/// </summary>
		public string TROPHY_LEADERBOARD_ID => $"GLOBAL_TROPHY_live{CommonIDs.GetCompatibilityString(IsDeveloper, IsCheater)}";

		/// <summary>
		/// One static loader shared by every instance; OnPostStart calls RaiseLoad with this
		/// instance and OnStop calls ClearInstance, mirroring how OnStart waits on
		/// InventoryComponent.SafeLoader.OnLoad.
		/// </summary>
		public static SafeLoader<PlayerProfileComponent> SafeLoader { get; } = new SafeLoader<PlayerProfileComponent>();

		/// <summary>
		/// These three strings carry no logic here; they travel through templates and fast-access
		/// tokens 27 to 29 only.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public string __DlcRevision { get; set; }
		[TemplateOverride]
		[Browsable(false)]
		public string __DlcConfig { get; set; }
		[TemplateOverride]
		[Browsable(false)]
		public string __DlcABTest { get; set; }

		/// <summary>
		/// Reads the flag from another component on the same GameObject and reports false when that
		/// component is absent.
		/// </summary>
		public bool IsCheater => GameObject.GetComponent<ATCarWasher>()?.IsCheater ?? false;

		/// <summary>
		/// Raw JSON kept out of the template; in this file it is only ever assigned through
		/// fast-access token 3.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public JObject MatchersProfileSection = null;

		#region EmoteCounters (to be saved in data2)
		/// <summary>
		/// The double-underscore collection is the persisted form; EmoteCounters below returns this
		/// same instance.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public Dictionary<string, int> __EmoteCounters { get; set; } = new Dictionary<string, int>();
		/// <summary>
		/// Returns the live dictionary, not a copy, so callers' edits are saved; if __EmoteCounters
		/// is replaced on load, later calls see the new instance.
		/// </summary>
		public Dictionary<string, int> EmoteCounters => __EmoteCounters;
		#endregion

		#region EmoteCooldown (to be saved in data2)
		/// <summary>
		/// Cooldown end times keyed by string; nothing in this class reads or writes entries.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public Dictionary<string, DateTime> __EmoteCooldowns { get; set; } = new Dictionary<string, DateTime>();
		#endregion

		#region TutoriaVars (to be saved in data2)
		/// <summary>
		/// Persisted tutorial variables; TutoVars hands out this same dictionary instance.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public Dictionary<string, int> __TutoVariables { get; set; } = new Dictionary<string, int>();
		public Dictionary<string, int> TutoVars => __TutoVariables;
		#endregion
		#region IAP Promo
		/// <summary>
		/// Persisted list of promo pack ids; IAPPromoPackSeen exposes the same list instance, so
		/// appends through it are saved.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public List<string> __IAPPromoPackSeen { get; set; } = new List<string>();
		public List<string> IAPPromoPackSeen => __IAPPromoPackSeen;



		/// <summary>
		/// Holds each FullPackId at most once; AddIAPPackBought keeps it free of duplicates, while
		/// __IAPPackBoughtInfo keeps one entry per purchase.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public List<string> __IAPPackBought { get; set; } = new List<string>();

		/// <summary>
		/// A value type, so a failed LastOrDefault lookup yields a default struct rather than null.
		/// </summary>
		public struct IAPPackInfo
		{
			public string PackId { get; set; }
			public string FullPackId { get; set; }
			public DateTime TransactionTime { get; set; }
			public int PlayerLevel{ get; set; }
		}

		[TemplateOverride]
		[Browsable(false)]
		public List<IAPPackInfo> __IAPPackBoughtInfo { get; set; } = new List<IAPPackInfo>();

		/// <summary>
		/// Example: buying full id "X" twice leaves one "X" in __IAPPackBought and two records in
		/// __IAPPackBoughtInfo.
		/// </summary>
		public void AddIAPPackBought(IAPPackInfo packInfo)
		{
			if (!__IAPPackBought.Contains(packInfo.FullPackId))
			{
				__IAPPackBought.Add(packInfo.FullPackId);
			}
			__IAPPackBoughtInfo.Add(packInfo);
		}
		
		/// <summary>
		/// Matches on PackId, whereas the distinct list above is keyed by FullPackId.
		/// </summary>
		public bool IAPPackExists(string packId) => __IAPPackBoughtInfo.Any(x => x.PackId == packId);

		/// <summary>
		/// Returns the most recently appended match; when none exists it returns the default struct
		/// (null ids, DateTime.MinValue, level 0), so test PackId or call IAPPackExists first.
		/// </summary>
		public IAPPackInfo FindLastPurchaseOfPack(string packId) => __IAPPackBoughtInfo.LastOrDefault(x=> x.PackId == packId);
		#endregion

		#region HC Shop
		/// <summary>
		/// One purchase record per HC shop slot; the parameterless constructor leaves ItemID null
		/// and the date at DateTime.MinValue.
		/// </summary>
		public class HCShopPurchase
		{
			public string ItemID { get; set; } = null;
			public DateTime PurchaseDate { get; set; } = DateTime.MinValue;

			public HCShopPurchase()
			{ }

			public HCShopPurchase(string itemID)
			{
				ItemID = itemID;
				// Only the date part of server time is kept, which lets IsNewHCSlotItem compare
				// purchases per server day.
				PurchaseDate = ServerTime.Now.Date;
			}
		}

		/// <summary>
		/// Indexed by slot number; SetHCSlotPurchase fills skipped slots with null placeholders.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public List<HCShopPurchase> __HCShopSlotPurchased { get; set; } = new List<HCShopPurchase>();
		/// <summary>
		/// Counts list entries including null placeholders, so it equals the highest slot written
		/// plus one; buying only slot 3 gives 4.
		/// </summary>
		public int HCShopSlotBoughCount => __HCShopSlotPurchased.Count;
		#endregion

		#region GameRating

		/// <summary>
		/// Starts at -1; this class only changes it through fast-access token 42.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public int GameRating { get; set; } = -1;

		#endregion

		#region FlyingHCConfirm
		/// <summary>
		/// Expiry for skipping HC spend confirmation; HasSkipHCSpendConfirmation is true only while
		/// this lies after server now.
		/// </summary>
		public DateTime SkipHCSpendConfirmationEndData { get; set; } = DateTime.MinValue;
		public bool HasSkipHCSpendConfirmation => SkipHCSpendConfirmationEndData > ServerTime.Now;


		/// <summary>
		/// Sets the expiry to server now plus durationDay days; the default window is 7 days.
		/// </summary>
		public async Task SetSkipHCSpendConfirmation(int durationDay = 7)
		{
			SkipHCSpendConfirmationEndData = ServerTime.Now.AddDays(durationDay);
		}

		/// <summary>
		/// Passing -1 puts the expiry one day in the past, so HasSkipHCSpendConfirmation becomes
		/// false at once.
		/// </summary>
		public async Task ReSetSkipHCSpendConfirmation()
		{
			await SetSkipHCSpendConfirmation(-1);
		}
		#endregion

		#region TrackingLogs.
		/// <summary>
		/// Persisted tracking counters; TrackingVars exposes this same dictionary.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public Dictionary<string, int> __TrackingVariables { get; set; } = new Dictionary<string, int>();

		public Dictionary<string, int> TrackingVars => __TrackingVariables;

		#region SetVars and Logs
		/// <summary>
		/// Only updates the in-memory dictionary through SafeAdd and always reports success; no
		/// request is sent from here.
		/// </summary>
		public async Task<RequestResponse> SetTrackingVarAsync(string name, int value)
		{
			TrackingVars.SafeAdd(name, value);
			var response = new RequestResponse();
			response.SetSuccess();

			return response;
		}

		/// <summary>
		/// Synchronous wrapper that starts the task and does not wait for it.
		/// </summary>
		public void SetTrackingVar(string name, int value) => SetTrackingVarAsync(name, value).FireAndForgetTask();

		#endregion
		#endregion

		#region EMPIRE_NAME
		/// <summary>
		/// When no name has been set, the getter returns the localized default, and assigning null
		/// brings that default back. The setter raises no event; SetEmpireNameTask raises
		/// OnEmpireNameChanged after validation.
		/// </summary>
		public string EmpireName
		{
			get
			{
				return _empireName ?? "menu.DEFAULT_EMPIRE_NAME".LocString();
			}
			set
			{
				_empireName = value;
			}
		}
		#endregion

		#region LOGO

		public delegate void EmpireNameChangedDelegate(string name);
		public delegate void EmpireLogoChangedDelegate(EmpireLogoData logoData);

		/// <summary>
		/// Raised only by SetEmpireNameTask once NameIsValid accepts the name, never by the
		/// EmpireName setter.
		/// </summary>
		public event EmpireNameChangedDelegate OnEmpireNameChanged;
		/// <summary>
		/// Raised by SetEmpireLogo; assigning EmpireLogo directly stays silent.
		/// </summary>
		public event EmpireLogoChangedDelegate OnEmpireLogoChanged;

		/// <summary>
		/// Stores the reference it is given; no copy is made and no event is raised.
		/// </summary>
		public EmpireLogoData EmpireLogo
		{
			get
			{
				return _empireLogo;
			}
			set
			{
				_empireLogo = value;
			}
		}

		/// <summary>
		/// Four ids, two image ids and two colour ids, that are resolved against static data tables
		/// whenever a path or colour is read. Field initializers take defaults from
		/// BrandLogoDefault and fall back to 0 when a default entry is missing.
		/// </summary>
		public class EmpireLogoData
		{
			public int BackgroundId = BrandLogoDefault.BackgroundDefault?.Image ?? 0;
			public int IconId = BrandLogoDefault.IconDefault?.Image ?? 0;
			public int ColorIdBG = BrandLogoDefault.BackgroundDefault?.Colour ?? 0;
			public int ColorIdIcon = BrandLogoDefault.IconDefault?.Colour ?? 0;

			/// <summary>
			/// Scans the background table on every access and returns an empty string when the
			/// table is missing or no row has this id; the three properties below resolve the same
			/// way.
			/// </summary>
			public string BackgroundPath => BrandLogoBackground.Table?.Where(b => b.ID == BackgroundId)?.FirstOrDefault()?.Path ?? "";
			public string ComposeSide => BrandLogoBackground.Table?.Where(b => b.ID == BackgroundId)?.FirstOrDefault()?.ComposeSide ?? "";
			public string ComposeTop => BrandLogoBackground.Table?.Where(b => b.ID == BackgroundId)?.FirstOrDefault()?.ComposeTop ?? "";
			public string ComposeReflection => BrandLogoBackground.Table?.Where(b => b.ID == BackgroundId)?.FirstOrDefault()?.ComposeRefection ?? "";
			public string IconPath => BrandLogoIcon.Table?.Where(i => i.ID == IconId)?.FirstOrDefault()?.Path ?? "";
			/// <summary>
			/// Falls back to a fixed colour constant when the colour table is missing or has no row
			/// for the id; ColorIcon below uses a different constant.
			/// </summary>
			public uint ColorBG => BrandLogoColors.Table?.Where(c => c.ID == ColorIdBG)?.FirstOrDefault()?.Color ?? 0xFFFF0000;
			public uint ColorIcon => BrandLogoColors.Table?.Where(c => c.ID == ColorIdIcon)?.FirstOrDefault()?.Color ?? 0xFF00FF00;


			public EmpireLogoData() { }

			public EmpireLogoData(int backgroundId, int iconId, int colorIdBG, int colorIdIcon)
			{
				BackgroundId = backgroundId;
				IconId = iconId;
				ColorIdBG = colorIdBG;
				ColorIdIcon = colorIdIcon;
			}

			/// <summary>
			/// Copies the four ids, so later edits to either object do not affect the other.
			/// </summary>
			public EmpireLogoData(EmpireLogoData fromData)
			{
				BackgroundId = fromData.BackgroundId;
				IconId = fromData.IconId;
				ColorIdBG = fromData.ColorIdBG;
				ColorIdIcon = fromData.ColorIdIcon;
			}

			/// <summary>
			/// Field initializers run first, so a null, empty or short string leaves the default
			/// ids in place.
			/// </summary>
			public EmpireLogoData(string dataString)
			{
				FromString(dataString);
			}

			/// <summary>
			/// Produces the form FromString reads back: ids 3, 7, 1 and 2 give "3|7|1|2".
			/// </summary>
			public string AsString()
			{
				return $"{BackgroundId}|{IconId}|{ColorIdBG}|{ColorIdIcon}";
			}

			/// <summary>
			/// Needs at least four pipe-separated parts and ignores any extras. Each TryParse
			/// writes 0 on failure, so "3|7|x|2" sets ColorIdBG to 0 rather than keeping its old
			/// value; with fewer than four parts nothing changes.
			/// </summary>
			public void FromString(string dataString)
			{
				if (!string.IsNullOrEmpty(dataString))
				{
					string[] data = dataString?.Split('|');
					if (data.Count() >= 4)
					{
						int.TryParse(data[0], out BackgroundId);
						int.TryParse(data[1], out IconId);
						int.TryParse(data[2], out ColorIdBG);
						int.TryParse(data[3], out ColorIdIcon);
					}
				}
			}

			/// <summary>
			/// Value equality over the four ids; the casts to object make the null checks skip this
			/// operator and avoid recursion. Two nulls compare equal, and one null does not.
			/// </summary>
			public static bool operator ==(EmpireLogoData logo1, EmpireLogoData logo2)
			{
				if ((object)logo1 == null && (object)logo2 == null) return true;
				if ((object)logo1 == null || (object)logo2 == null) return false;
				return logo1.BackgroundId == logo2.BackgroundId &&
				       logo1.IconId == logo2.IconId &&
				       logo1.ColorIdBG == logo2.ColorIdBG &&
				       logo1.ColorIdIcon == logo2.ColorIdIcon;
			}

			public static bool operator !=(EmpireLogoData logo1, EmpireLogoData logo2)
			{
				return !(logo1 == logo2);
			}

			public override bool Equals(object obj) => base.Equals(obj);

			public override int GetHashCode() => base.GetHashCode();
		}

		#region properties
		/// <summary>
		/// Excluded from template saving; read and written only through this property or
		/// fast-access tokens 7 and 52.
		/// </summary>
		[TemplateIgnore(true)]
		public Boolean ShowAgeBlock
		{
			get
			{
				return _showAgeBlock;
			}
			set
			{
				_showAgeBlock = value;
			}
		}
		#endregion

		private Boolean _showAgeBlock = false;
		#endregion

		/// <summary>
		/// Int flag with no logic in this class beyond storage and fast-access token 64.
		/// </summary>
		public int IsTutorialCompleted { get; set; } = 0;

		private string _empireName;
		private EmpireLogoData _empireLogo = new EmpireLogoData();

		#region SAVE_EVENTS
		/// <summary>
		/// Persisted list of saved calendar events. Loading through this setter also pushes the
		/// list into SemCalendar, but only when this profile belongs to the local credential;
		/// profiles of visited players just store it.
		/// </summary>
		[TemplateOverride]
		[Browsable(false)]
		public List<BaseSaveEvent> __SavedEvents
		{
			get
			{
				return _savedEvents;
			}

			set
			{
				_savedEvents = value;

				if((string)this.World.LocalCredential() == (string)this.FedId)
				{
					var calendar = SemCalendar.Get(World);
					calendar.SetSavedData(this);
				}
			}
		}

		/// <summary>
		/// Working list that UpdateSavedEvents rebuilds on every save preparation and that token 2
		/// can overwrite directly.
		/// </summary>
		private List<BaseSaveEvent> _savedEvents = new List<BaseSaveEvent>();

		/// <summary>
		/// Used by both the event-manager load callback and OnPostStart; it merges first and then
		/// hands the merged result back to the calendar, and does nothing for a visited player's
		/// profile.
		/// </summary>
		private void _LoadSavedEvents()
		{
			if ((string)this.World.LocalCredential() == (string)this.FedId)
			{
				UpdateSavedEvents();
				SemCalendar.Get(World).SetSavedData(this);
			}
		}

		/// <summary>
		/// Builds the merged list from the calendar's data. Stored events whose Id the calendar
		/// lacks are appended, so on a duplicate Id the calendar's copy wins. Events past their end
		/// that need cleaning lose their tokens, and finished events are then dropped.
		/// </summary>
		public void UpdateSavedEvents()
		{
			var newSavedEvents = SemCalendar.Get(World).GetSavedData();

			_savedEvents?.ForEach(se =>
			{
				if (newSavedEvents.Find(ne => ne.Id == se.Id) == null)
					newSavedEvents.Add(se);
			});

			newSavedEvents
				.Where(se => se.EndDate.IsPast() && se.NeedToBeClean)
				.ForEach(se => se.RemoveTokens(Inventory, false));

			// An event with a reward is dropped only after its delete date and only if collecting
			// its compensation succeeds; otherwise it stays for a later pass. An event with no
			// reward is dropped after its clear date. The query is evaluated once, before
			// RemoveAll.
			var eventsToRemove = newSavedEvents
				.Where(se => se.HasRewardToGive
					? se.DeleteMaxDate.IsPast() && se.CollectCompensations(Inventory, false)
					: se.ClearEventDate.IsPast())
				.Select(se => se.Id)
				.ToList();

			// Removes by Id, so every entry that shares a listed Id goes at once.
			newSavedEvents.RemoveAll(se => eventsToRemove.Contains(se.Id));
			// Assigns the field rather than the __SavedEvents property, so the calendar is not
			// re-notified here.
			_savedEvents = newSavedEvents;
		}
		#endregion

		#region PROFILE_SECTIONS
		/// <summary>
		/// Backing fields for the three profile sections; fast-access tokens 4 to 6 write these
		/// fields directly, bypassing NotifySet.
		/// </summary>
		private GameProfileSection gameSection;
		private LevelProfileSection levelSection;
		private SharedProfileSection _sharedProfileSection;

		/// <summary>
		/// Filled by PrepareGameProfileSection and read in GetLocalProfile for its sanity check,
		/// template and Etag.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public GameProfileSection GameProfileSection
		{
			get
			{
				return gameSection;
			}
			set
			{
				NotifySet(ref gameSection, value, "GameProfileSection");
			}
		}

		/// <summary>
		/// Filled from the world template in PrepareLevelProfileSection just before GetLocalProfile
		/// serializes it.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public LevelProfileSection LevelProfileSection
		{
			get
			{
				return levelSection;
			}
			set
			{
				NotifySet(ref levelSection, value, "LevelProfileSection");
			}
		}

		/// <summary>
		/// Only used here to forward SetProfile alerts in OnNewAlertEvent.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public SharedProfileSection SharedProfileSection
		{
			get
			{
				return _sharedProfileSection;
			}
			set
			{
				NotifySet(ref _sharedProfileSection, value, "SharedProfileSection");
			}
		}

		/// <summary>
		/// Comes from the game client; when true, level checks, saving and the newspaper setters
		/// are skipped.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public bool VisitedPlayer => GameClient.VisitedPlayer;
		#endregion

		#region OnUnlockBuilding

		/// <summary>
		/// Persisted list, exposed by reference. Entries are added on unlock-token changes and on
		/// IAP or racing deposits, and removed by MarkBuildingAsSeen.
		/// </summary>
		[Browsable(false)]
		public List<string> NeverSeenBuildings_v2
        {
			get => _neverSeenBuildings;
			set => _neverSeenBuildings = value;
		}

		private List<string> _neverSeenBuildings = new List<string>();

		/// <summary>
		/// Receives a localization key such as the empire-name rejection key.
		/// </summary>
		public delegate void ErrorDelegate(string errorLocKey);

		public event EventHandler OnNeverSeenBuildingsChanged;
		#endregion

		/// <summary>
		/// Raised after every successful Save and SaveToPortalAsync, once the local write has
		/// finished.
		/// </summary>
		public event EventHandler ProfileSaved;

		public delegate void PreLocalSaveHookDelegate(PreSaveLocalEvent hookEvent);

		/// <summary>
		/// Invoked from GetLocalProfile with the freshly built portal profile before
		/// SaveLocalProfile writes it.
		/// </summary>
		public event PreLocalSaveHookDelegate PreSaveLocalEvent;

		#region TabsNotifications
		/// <summary>
		/// Runtime set, kept out of the template; NewFriendsSave below is the list form that gets
		/// persisted.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(false)]
		public HashSet<string> NewFriends { get; set; } = new HashSet<string>();

		[Browsable(false)]
		public List<string> NewFriendsSave
		{
			// The getter builds a new list on each call; the setter replaces the whole set and
			// drops duplicates, and a null list throws from the HashSet constructor. The two Save
			// properties below behave the same way.
			get => NewFriends.ToList();
			set => NewFriends = new HashSet<string>(value);
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		public HashSet<string> NewFriendRequests { get; set; } = new HashSet<string>();

		[Browsable(false)]
		public List<string> NewFriendRequestsSave
		{
			get => NewFriendRequests.ToList();
			set => NewFriendRequests = new HashSet<string>(value);
		}

		[TemplateIgnore(true)]
		[Browsable(false)]
		public HashSet<string> HiddenFriends { get; set; } = new HashSet<string>();

		[Browsable(false)]
		public List<string> HiddenFriendsSave
		{
			get => HiddenFriends.ToList();
			set => HiddenFriends = new HashSet<string>(value);
		}

		/// <summary>
		/// Last refusal time per friend id; LastFriendRefusal reports DateTime.MinValue for ids
		/// with no entry.
		/// </summary>
		[Browsable(false)]
		public Dictionary<string, DateTime> FriendRefusals { get; set; } = new Dictionary<string, DateTime>();
		#endregion

		#region IsTutorial
		/// <summary>
		/// Defaults to "none" and is excluded from the template.
		/// </summary>
		[TemplateIgnore(true)]
		public string Avatar { get; set; } = "none";
		#endregion

		#region Survey
		
		/// <summary>
		/// The setter raises OnOpenedSurveyChanged on every assignment, even when the value does
		/// not change; fast-access token 15 writes the field without raising it, while token 65
		/// goes through this setter.
		/// </summary>
		public bool OpenedSurvey
		{
			get
			{
				return _openedSurvey;
			}
			set
			{
				_openedSurvey = value;
				OnOpenedSurveyChanged?.Invoke(_openedSurvey);
			}
		}

		private bool _openedSurvey;

		public delegate void OpenedSurveyChangedDelegate(bool openedSurvey);

		public event OpenedSurveyChangedDelegate OnOpenedSurveyChanged;

		#endregion

		#region Event Handlers
		public delegate void PlayerLevelUpHandler(int previousLevel, int newLevel);
		public delegate void UnlockHandler(Token unlockToken, int unlockLevel);

		public event ErrorDelegate OnError;
		/// <summary>
		/// Raised from the _CheckLevel callback only when the new level exceeds
		/// _maxLevelEncountered.
		/// </summary>
		public event PlayerLevelUpHandler OnPlayerLeveledUp;
		/// <summary>
		/// Raised for every change of an Unlock-type token, after AddNeverSeenBuildingList has run.
		/// </summary>
		public event UnlockHandler OnUnlock;
		#endregion Event Handlers

		/// <summary>
		/// Private setter; outside construction it is replaced only through fast-access token 25.
		/// </summary>
		[TemplateIgnore(false)]
		public CrmStandardData CrmStandardData { get; private set; } = new CrmStandardData();

		/// <summary>
		/// Both default to "0.0.1"; SetNewContentSeen copies the first into the second.
		/// </summary>
		public string CurrentClientVersion { get; set; } = "0.0.1";
		public string LastNewContentClientVersion { get; set; } = "0.0.1";
		/// <summary>
		/// False when the two versions match and no cheat version is forced, or when no slide set
		/// exists for the current major.minor. Otherwise true when the cheat forces it or when
		/// major or minor differ. Current 2.4.0 against last 2.3.5 gives true; 2.3.1 against 2.3.0
		/// gives false because only later parts differ.
		/// </summary>
		public bool ShouldShowNewVersionContent
		{
			get
			{
				bool forceNewContentForCheat = !string.IsNullOrEmpty(ProfileCheatComponent.ForceNewContentVersion);
				string currentClientVersion = forceNewContentForCheat ? ProfileCheatComponent.ForceNewContentVersion : CurrentClientVersion;
				GameVersion currentCV = new GameVersion(currentClientVersion);

				if (currentClientVersion == LastNewContentClientVersion && !forceNewContentForCheat || string.IsNullOrEmpty(newVersionSlideSet))
					return false;

				GameVersion lastCV = new GameVersion(LastNewContentClientVersion);

				return (forceNewContentForCheat || currentCV.MajorVersion != lastCV.MajorVersion) || currentCV.MinorVersion != lastCV.MinorVersion;
			}
		}

		/// <summary>
		/// First NewVersionPopups row whose Major and Minor match the current version (or the
		/// cheat-forced one); empty when the table is missing or has no such row.
		/// </summary>
		public string newVersionSlideSet
		{
			get
			{
				string currentClientVersion = string.IsNullOrEmpty(ProfileCheatComponent.ForceNewContentVersion) ? CurrentClientVersion : ProfileCheatComponent.ForceNewContentVersion;
				GameVersion currentCV = new GameVersion(currentClientVersion);
				return Game.Data.Misc.NewVersionPopups.Table?.FirstOrDefault(vp => vp.Major == currentCV.MajorVersion && vp.Minor == currentCV.MinorVersion)?.SlidesSet ?? "";
			}
		}

		/// <summary>
		/// Copies the real client version even when the cheat version is set, so with the cheat
		/// active the popup stays due as long as a slide set exists.
		/// </summary>
		public void SetNewContentSeen()
		{
			LastNewContentClientVersion = CurrentClientVersion;
		}

		/// <summary>
		/// Looked up on the same GameObject at every access and may be null, which most level
		/// helpers guard against.
		/// </summary>
		InventoryComponent Inventory => GameObject.GetComponent<InventoryComponent>();

		#region LevelUp
		/// <summary>
		/// XP needed to finish the current level; int.MaxValue when the table row has no data.
		/// </summary>
		public int MaxXP => _GetMaximumXP();

		/// <summary>
		/// Progression row for the current level, or null when the table has no entry for it.
		/// </summary>
		public PrimaryProgression Progression => _GetLevelData();

		/// <summary>
		/// Stored in the inventory's primary XP token; reads 0 without an inventory. The setter
		/// writes through SetSpecialToken, and XP rollover itself is done in
		/// Inventory_OnTokenChanged.
		/// </summary>
		[TemplateIgnore(true)]
		[Browsable(true)]
		public int XP
		{
			get => Inventory?.GetToken(Token.PrimaryXPToken) ?? 0;
			set => _SetSyncToken(Token.PrimaryXPToken, value);
		}

		[TemplateIgnore(true)]
		[ContextualValue("PlayerLevel")]
		[Browsable(true)]
		public int Level
		{
			get => _GetLevel();
			set => _SetSyncToken(Token.PrimaryLevelToken, value);
		}
		/// <summary>
		/// Only stored and returned through CheatTimeOffset; nothing else in this class reads it.
		/// </summary>
		private int _timeOffsetSeconds = 0;
		/// <summary>
		/// Highest level already reported; the level-up callback fires only above it, so dropping
		/// and regaining a level raises no second event or tracking call.
		/// </summary>
		private int _maxLevelEncountered = 0;

		/// <summary>
		/// Reads Level; the setter just assigns Level through _CHEAT_SetLevel.
		/// </summary>
		[TemplateIgnore(true)]
		public int CheatLevel { get => Level; set => _CHEAT_SetLevel(value); }
		

		public int CheatTimeOffset
		{
			get { return _timeOffsetSeconds; }
			set
			{
				_timeOffsetSeconds = value; ;
			}
		}



		/// <summary>
		/// Does nothing for a null token or a missing inventory.
		/// </summary>
		void _SetSyncToken(Token t, int value)
		{
			if (t == null)
				return;

			Inventory?.SetSpecialToken(t, value);
		}

		/// <summary>
		/// Example: with MinLevel 1, a missing inventory or a stored 0 both yield 1.
		/// </summary>
		int _GetLevel()
		{
			var min = PrimaryProgression.MinLevel;
			var lvl = Inventory?.GetToken(Token.PrimaryLevelToken) ?? min;
			return Math.Max(lvl, min);
		}

		void _CHEAT_SetLevel(int newLevel)
		{
			Level = newLevel;
		}

		/// <summary>
		/// A level can be passed so _CheckXP can look up later levels during rollover; a row
		/// without data gives int.MaxValue, which stops any level-up.
		/// </summary>
		int _GetMaximumXP(int? lvl = null)
		{
			var level = (lvl ?? _GetLevel());
			var lvlData = Progressions.PlayerXpTable[level];
			return lvlData?.Data.XP ?? int.MaxValue;
		}

		/// <summary>
		/// Uses GetByKey, so a missing level returns null instead of throwing.
		/// </summary>
		PrimaryProgression _GetLevelData(int? lvl = null)
		{
			var level = (lvl ?? _GetLevel());
			return Progressions.PlayerXpTable.GetByKey(level)?.Data;
		}

		delegate void LevelIncCB(int qty);

		/// <summary>
		/// Deposits the level's RewardTokens with reason LevelUp; a null progression passes null
		/// tokens into the context.
		/// </summary>
		void _GiveLevelUpRewardFor(int level, GetLevelProgression getProgression)
		{
			var progression = getProgression(level);
			var details = new InventoryComponent.OperationContext(progression?.RewardTokens, InventoryComponent.OperationContext.EReason.LevelUp);
			Inventory.Deposit(details);
		}

		/// <summary>
		/// Getter delegates let _CheckXP work from supplied level, max-XP and progression
		/// functions.
		/// </summary>
		delegate LevelProgression GetLevelProgression(int? v = null);

		private delegate int GetLevelValue();
		private delegate int GetXPValue(int? level = null);

		/// <summary>
		/// Out-of-range values are rewritten to the nearest bound with no rewards paid; a value
		/// equal to minLevel does nothing. Above minLevel, each level from oldQty+1 to newQty is
		/// rewarded once and the handler is then invoked. Example: 4 to 7 pays levels 5, 6 and 7
		/// and calls handler(4, 7); a drop within range pays nothing but still calls the handler.
		/// </summary>
		void _CheckLevel(
			Token token,
			int oldQty, int newQty,
			int minLevel, int maxLevel,
			PlayerLevelUpHandler handler = null)
		{
			if (newQty > maxLevel)
			{
				Inventory.SetSpecialToken(token, maxLevel);
			}
			else if (newQty < minLevel)
			{
				Inventory.SetSpecialToken(token, minLevel);
			}
			else if (newQty > minLevel)
			{
				for (var i = oldQty + 1; i <= newQty; i++)
				{
					_GiveLevelUpRewardFor(i, _GetLevelData);
				}
				handler?.Invoke(oldQty, newQty);
			}
		}

		/// <summary>
		/// Does nothing until XP reaches the current level's maximum. At max level, XP is pinned to
		/// one below the maximum. Otherwise each full bar moves up one level, and the remaining XP
		/// is measured against the next level's maximum.
		/// </summary>
		void _CheckXP(
			Token xpToken, Token levelToken,
			int oldQty, int newQty,
			int maxLevel,
			GetLevelValue getLevel, GetXPValue getMaxXP,
			GetLevelProgression getProgression
			)
		{
			var xp = newQty;
			var maxXP = getMaxXP();

			if (xp >= maxXP)
			{
				var lvl = getLevel();

				if (lvl >= maxLevel)
				{
					Inventory.SetSpecialToken(xpToken, maxXP - 1);
					return;
				}

				var levelResult = lvl;
				// Example: level 3 needs 100 and level 4 needs 150; new XP 280 becomes level 4
				// with 180, then level 5 with 30, and stops if level 5 needs more than 30.
				for (; (xp >= maxXP) && (levelResult < maxLevel); maxXP = getMaxXP(levelResult))
				{
					++levelResult;
					xp -= maxXP;
				}

				// XP is written before the level and capped one below the last maximum checked, in
				// case the loop stopped at maxLevel with XP still in excess.
				Inventory.SetSpecialToken(xpToken, Math.Min(xp, maxXP - 1));
				Inventory.SetSpecialToken(levelToken, levelResult);
			}
		}
		#endregion

		#region Inventory
		/// <summary>
		/// Entry point for all inventory token changes, branching on the token's hardcode type; it
		/// returns at once when no inventory is attached.
		/// </summary>
		void Inventory_OnTokenChanged(Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason)
		{
			if (Inventory == null)
				return;

			if (token.HardcodeType == Token.EHardcodeType.PrimaryLevel)
			{
				//Check the new building
				AddNeverSeenBuildingList(Token.PrimaryLevelToken, newQuantity);

				// Set only when the callback recorded a level-up, which triggers a save with CRM
				// refresh below.
				bool didLevelUp = false;
				// Clamping, rewards and level-up events are skipped while a visited player's
				// profile is shown.
				if (!VisitedPlayer)
					_CheckLevel(
						token,
						oldQuantity, newQuantity,
						PrimaryProgression.MinLevel, PrimaryProgression.MaxLevel,
						(oldLvl, newLvl) => {
							if (newLvl > _maxLevelEncountered) {
								if (_maxLevelEncountered != -1) {
									_TRACK_LevelUp(newLvl);
									didLevelUp = true;
								}
								OnPlayerLeveledUp?.Invoke(oldLvl, newLvl);
								_maxLevelEncountered = newLvl;
							}
						});

				// Runs on every primary-level change, visited or not, so the next level's DLC tag
				// is requested right away.
				_PreloadNextLevelDLC();

				//Update standard level in SP, level links to lb using resolver
				var sp = this.Session?.GetService<StorageService>()?.GetProfile()?.GetProfileSection<StandardProfile>("standard");
				if (sp != null)
				{
					sp.Level = newQuantity;
				}

				// Saving only on tracked level-ups keeps ordinary level token writes from causing
				// a save.
				if (didLevelUp)
				{
					Save(refreshCRMOnSave: true);
				}
			}

			else if (token.HardcodeType == Token.EHardcodeType.PrimaryXP)
			{
				// XP rollover; any level token it writes is handled by the branch above only if
				// the inventory reports that change.
				_CheckXP(
					token, Token.PrimaryLevelToken,
					oldQuantity, newQuantity,
					PrimaryProgression.MaxLevel,
					_GetLevel, _GetMaximumXP,
					_GetLevelData
				);
			}

			else if (token.HardcodeType == Token.EHardcodeType.SecondaryLevel)
			{
				// Secondary level changes are ignored; the secondary XP branch below handles that
				// progression.
				return;
			}

			else if (token.HardcodeType == Token.EHardcodeType.SecondaryXP)
			{
				// After HandleXPRepeat updates the secondary level and XP, the score token becomes
				// GetPreviousMaxXP for the current level plus the current XP: 250 plus 40 gives
				// 290.
				var inventory = Inventory;
				LevelProgression.HandleXPRepeat(token, Token.SecondaryLevelToken, inventory, Progressions.SecondaryXpTable);
				var currentSecondaryLevel = inventory.GetToken(Token.SecondaryLevelToken);
				var currentSecondaryXPForCurrentLevel = inventory.GetToken(Token.SecondaryXPToken);
				var secondaryScoreXP = LevelProgression.GetPreviousMaxXP(currentSecondaryLevel, Progressions.SecondaryXpTable) + currentSecondaryXPForCurrentLevel;
				inventory.SetSpecialToken(Token.SecondaryScoreToken, secondaryScoreXP);
			}
			else if (token.IsScore())
			{
				return;
			}
			else if (token.Type == Token.EType.Unlock)
			{
                AddNeverSeenBuildingList(token, newQuantity);
				OnUnlock?.Invoke(token, newQuantity);
			}
		}
		#endregion

		#region BuildingsEvents
		/// <summary>
		/// Subscribed to OnStateWillChange. When an event enters InProgress, every other saved
		/// event that has started and needs cleaning has its tokens removed, with true as the
		/// second argument.
		/// </summary>
		void EvMgr_OnStateChanged(BuildingsEvents.EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState newState)
		{
			if(newState == EventComponent.EEventState.InProgress)
				_savedEvents?.Where(se => se.Id != ev.__DataId && se.StartDate.IsPast() && se.NeedToBeClean).ForEach(se => se.RemoveTokens(Inventory, true));
		}
		#endregion

		/// <summary>
		/// First, buildings whose unlock level equals amount are listed as new with a count of 1,
		/// ordered by Index. Then earlier-unlocked buildings are checked with fake inventories at
		/// amount-1 and amount, and any rise in MaxNumInstances is added as a non-new entry.
		/// </summary>
		public List<BuildingInfo> GetNewBuildingsFor(Token token, int amount)
		{
			var result = Buildings.Table
				.Where(b => b.IsDataScopeActive && b.UnlockLevel == amount && b.UnlockToken == token && b.ShowInLevelUp && b.ShowForLevelUp())
				.OrderBy(b => b.Index)
				.Select(b => new BuildingInfo(b, true, 1))
				.ToList();

			var sorted = Buildings.Table
				.Where(b => b.IsDataScopeActive && b.UnlockLevel < amount && b.UnlockToken == token && b.ShowInLevelUp && b.ShowForLevelUp())
				.OrderBy(b => b.UnlockLevel)
				.ThenBy(b => b.Index)
				.ToList();

			// The two fake inventories are built from the real one at the previous and the given
			// amount, so SelectBest can be compared before and after.
			var inventory1 = new FakeInventory(amount - 1, Inventory);
			var inventory2 = new FakeInventory(amount, Inventory);
			for (int i = 0, l = sorted.Count; i < l; ++i)
			{
				var b = sorted[i];
				var ctx = new ContextualValue(this, "Data", b);
				var lastProg = b.ProgressionTable.SelectBest(inventory1, ctx);
				var newProg = b.ProgressionTable.SelectBest(inventory2, ctx);
				int lastAmount = lastProg.MaxNumInstances;
				int numUnlocked = newProg.MaxNumInstances;

				// Example: a building allowing 1 instance at amount 4 and 3 at amount 5 adds a
				// non-new entry with amount 2 when called with 5.
				if (lastAmount != numUnlocked)
				{
					result.Add(new BuildingInfo(b, false, numUnlocked - lastAmount));
				}
			}

			return result;
		}

		/// <summary>
		/// Shorthand for the primary level token.
		/// </summary>
		public List<BuildingInfo> GetBuildingsForLevel(int level)
		{
			return GetNewBuildingsFor(Token.PrimaryLevelToken, level);
		}

		/// <summary>
		/// Tokens unlocking at this level start as new with amount 1, keyed by token. Level rewards
		/// then overwrite the amount of a matching entry or add a non-new entry. Ordering by IsNew
		/// puts rewards (false) before new unlocks, then sorts by unlock level. The result is a
		/// deferred query over a dictionary already built.
		/// </summary>
		public IEnumerable<TokenInfo> GetTokensForLevel(int level)
		{
			var result = Tokens.Table
				.Where(t => t.IsDataScopeActive && t.UnlockLevel == level && t.ShowInLevelUp)
				.Select(t => new TokenInfo(t, true, 1))
				.ToDictionary(t => t.Data);

			var rewards = _GetLevelData(level).RewardTokens;
			foreach (var r in rewards)
			{
				if (result.ContainsKey(r.Token))
				{
					result[r.Token].Amount = r.Amount;
				}
				else
				{
					result[r.Token] = new TokenInfo(r.Token, false, r.Amount);
				}
			}

			var ret = result
				.Select(pair => pair.Value)
				.Where(t => t.Data.IsDataScopeActive)
				.OrderBy(t => t.IsNew)
				.ThenBy(t => (int)(t.Data.UnlockLevel));

			return ret;
		}

		/// <summary>
		/// Same as GetTokensForLevel except that new unlocks skip the ShowInLevelUp filter and only
		/// Currency-type rewards are merged; non-currency tokens unlocking at this level are still
		/// listed.
		/// </summary>
		public IEnumerable<TokenInfo> GetCurrencyForLevel(int level)
		{
			var result = Tokens.Table
				.Where(t => t.IsDataScopeActive && t.UnlockLevel == level)
				.Select(t => new TokenInfo(t, true, 1))
				.ToDictionary(t => t.Data);

			var rewards = _GetLevelData(level).RewardTokens;
			foreach (var r in rewards)
			{
				if (r.Token.Type == Token.EType.Currency)
				{
					if (result.ContainsKey(r.Token))
					{
						result[r.Token].Amount = r.Amount;
					}
					else
					{
						result[r.Token] = new TokenInfo(r.Token, false, r.Amount);
					}
				}
			}

			var ret = result
				.Select(pair => pair.Value)
				.Where(t => t.Data.IsDataScopeActive)
				.OrderBy(t => t.IsNew)
				.ThenBy(t => (int)(t.Data.UnlockLevel));

			return ret;
		}

		/// <summary>
		/// Inclusive range; fromLevel greater than toLevel returns an empty list.
		/// </summary>
		public List<BuildingInfo> GetAllUnlockedBuildings(int fromLevel, int toLevel)
		{
			var ret = new List<BuildingInfo>();
			for (var i = fromLevel; i <= toLevel; ++i)
			{
				ret.AddRange(GetBuildingsForLevel(i));
			}
			return ret;
		}
		
		/// <summary>
		/// Inclusive range like GetAllUnlockedBuildings; each level's tokens keep their own
		/// ordering.
		/// </summary>
		public List<TokenInfo> GetAllUnlockedTokens(int fromLevel, int toLevel)
		{
			var ret = new List<TokenInfo>();
			for (var i = fromLevel; i <= toLevel; ++i)
			{
				ret.AddRange(GetTokensForLevel(i));
			}
			return ret;
		}

		#region Current Level
		/// <summary>
		/// Uses the clamped current level.
		/// </summary>
		public List<BuildingInfo> GetJustUnlockedBuildings() => GetBuildingsForLevel(_GetLevel());

        #endregion

        #region NextLevel
        /// <summary>
        /// Looks one level past the clamped current level.
        /// </summary>
        public List<BuildingInfo> GetNextUnlockedBuildings() => GetBuildingsForLevel(_GetLevel() + 1);

        #endregion

        #region New Tokens
        public IEnumerable<TokenInfo> GetJustUnlockedTokens() => GetTokensForLevel(_GetLevel());

		public IEnumerable<TokenInfo> GetJustUnlockedCurrencies() => GetCurrencyForLevel(_GetLevel());

		public IEnumerable<TokenInfo> GetNextUnlockedTokens() => GetTokensForLevel(_GetLevel() + 1);

		#region Infos
		/// <summary>
		/// Shared display shape so BuildingInfo and TokenInfo can be handled through one interface.
		/// </summary>
		public interface ILevelUpInfo
		{
			bool IsNew { get; }
			int Amount { get; }

			// Display Data
			string Image { get; }
			string Name { get; }
			string Desc { get; }
			string ID { get; }
			int Duration { get; }
		}

		/// <summary>
		/// Amount stays settable so GetTokensForLevel can replace it with a level reward's amount.
		/// </summary>
		public class LevelUpInfo<T> where T : class
		{
			public T Data { get; }
			public bool IsNew { get; }
			public int Amount { get; set; }

			protected LevelUpInfo(T data, bool isNew, int amount)
			{
				Data = data;
				IsNew = isNew;
				Amount = amount;
			}
		}

		/// <summary>
		/// Adapts a Building row for level-up display; Duration is its build time.
		/// </summary>
		public class BuildingInfo : LevelUpInfo<Building>, ILevelUpInfo
		{
			public string Image => Data.ShopImagePath;
			public string Name => Data.Name;
			public string Desc => Data.Desc;
			public string ID => Data.ID;
			public int Duration => Data.TimeToBuild;

			public BuildingInfo(Building data, bool isNew, int inc)
				: base(data, isNew, inc)
			{ }
		}

		/// <summary>
		/// Adapts a Token row; Image uses the production wheel icon and Duration comes from its
		/// recipe.
		/// </summary>
		public class TokenInfo : LevelUpInfo<Token>, ILevelUpInfo
		{
			public string Image => Data.ProductionWheelIcon;
			public string Name => Data.Name;
			public string Desc => Data.Desc;
			public string ID => Data.ID;
			public int Duration => (int)(Data.Recipe.TimeToProduce.Seconds);
			public Token.EType Type => Data.Type;

			public TokenInfo(Token data, bool isNew, int inc)
				: base(data, isNew, inc)
			{ }
		}
		#endregion
		#endregion
		#region Level Up
		/// <summary>
		/// Called from OnPostStart so a loaded profile below the minimum level is raised before
		/// SafeLoader listeners run.
		/// </summary>
		void _PostStartExperience()
		{
			if (Inventory != null)
			{
				// Check current level against profile template level
				var q = Inventory.GetToken(Token.PrimaryLevelToken);
				var min = PrimaryProgression.MinLevel;

				// If profile version is low ie under default level 1
				// Force level into inventory
				if (q < min)
				{
					Inventory.SetSpecialToken(Token.PrimaryLevelToken, min);
				}
			}
		}
		#endregion

		/// <summary>
		/// Only in the default play mode. Example: at level 7 it requests tag "level8" and erases
		/// "level6".
		/// </summary>
		private void _PreloadNextLevelDLC()
		{
			if (World.PlayMode == default(PlayMode))
			{
				var gd = World.GetGameDLC();
				var level = Level;
				gd?.DownloadTag($"level{level + 1}");
				gd?.EraseTag($"level{level - 1}");
			}
		}

		/// <summary>
		/// Null when there is no session.
		/// </summary>
		private EngineOnline.OnlinePlatform.LeaderboardService LeaderboardSvc => Session?.GetService<EngineOnline.OnlinePlatform.LeaderboardService>();

		#region GlobalLeaderboards

		/// <summary>
		/// Deferred query over every score token, so it is evaluated again on each enumeration.
		/// </summary>
		public IEnumerable<string> LeaderboardNames =>
			from t in Tokens.Table
			where t.IsScore()
			select t.GetLeaderboardID(World);

		/// <summary>
		/// Sorts descending around the player; a blank id or a failed online request returns null.
		/// </summary>
		public async Task<EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData> GetMyLeaderboardScore(string leaderboardId)
		{
			if (!string.IsNullOrWhiteSpace(leaderboardId))
			{
				try
				{
					return await LeaderboardSvc.GetLeaderboard(leaderboardId, EngineOnline.OnlinePlatform.Leaderboard.LeaderboardSort.Descending).AroundMe();
				}
				catch (OnlineRequestFailedException)
				{ }
			}
			return null;
		}

		/// <summary>
		/// Sorts ascending from the top, unlike GetMyLeaderboardScore. Every
		/// OnlineRequestFailedException, NotFound or not, ends in a null result.
		/// </summary>
		public async Task<EngineOnline.OnlinePlatform.Leaderboard.LeaderboardData> GetLeaderboard(string leaderboardId)
		{
			if (!string.IsNullOrWhiteSpace(leaderboardId))
			{
				try
				{
					return await LeaderboardSvc.GetLeaderboard(leaderboardId, EngineOnline.OnlinePlatform.Leaderboard.LeaderboardSort.Ascending).Top();

				}
				catch (EngineOnline.OnlinePlatform.OnlineRequestFailedException e)
				{
					if (e.Response?.StatusCode == HttpStatusCode.NotFound)
					{
						return null;
					}
				}
			}
			return null;
		}
		#endregion

		#region Component Lifecycle
		/// <summary>
		/// Stamping both save times now makes the first local autosave wait one minute and the
		/// first portal push five minutes.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();
			lastSave = DateTime.UtcNow;
			lastPortalSave = DateTime.UtcNow;
			GameApplication.Instance.AppFocusLost += Instance_AppFocusLost;
            GameApplication.Instance.AppMinimized += Instance_AppMinimized;
		}

        private void Instance_AppMinimized()
        {
            TrySaveOnFocusLost();
		}

        private void Instance_AppFocusLost()
		{
            TrySaveOnFocusLost();
        }

        /// <summary>
        /// Skipped when the last portal save was less than 5000 ms ago. Otherwise it blocks the
        /// caller in Join, pumping native tasks, until a portal save finishes or the same 5000 ms
        /// cancellation fires. Cancellation and RPC errors are only tracked; other exception types
        /// propagate to the app event raiser.
        /// </summary>
        void TrySaveOnFocusLost()
        {
	        if (DateTime.UtcNow > lastPortalSave.AddMilliseconds(FocusLostTimeoutMilliseconds))
	        {
		        using (var cts = new CancellationTokenSource(FocusLostTimeoutMilliseconds))
		        {
			        try
			        {
				        if (CanSaveProfile)
				        {
					        var t = SaveToPortalAsync(cts.Token);
					        GameSynchronizationContext.Join(t, ()=> GameApplication.Instance.ConsumeNativeTasks(0.033));
				        }
			        }
			        catch (OperationCanceledException) //means playerprofile could not be saved in alloted time
			        {
			        }
			        catch (RpcException e)
			        {
				        World.GetGlobalComponent<ErrorTrackingSystem>().TrackConnectionError(e, $"Failed to save profile to portal on app focus lost: {e.StatusCode}");
			        }
			        catch (AggregateException e) when (e.InnerException is RpcException e2)
			        {
				        World.GetGlobalComponent<ErrorTrackingSystem>().TrackConnectionError(e, $"Failed to save profile to portal on app focus lost: {e2.StatusCode}");
			        }
		        }
	        }
        }

		/// <summary>
		/// Removes the app focus and minimize handlers added in OnCreate.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			GameApplication.Instance.AppFocusLost -= Instance_AppFocusLost;
            GameApplication.Instance.AppMinimized -= Instance_AppMinimized;

        }

        /// <summary>
        /// Subscribes to inventory events only once the inventory is loaded. Removing the
        /// event-manager handler before adding it prevents double subscription if the callback runs
        /// again. An already active event is replayed synchronously through the app context before
        /// saved events are loaded.
        /// </summary>
        public override void OnStart()
		{
			base.OnStart();

			InventoryComponent.SafeLoader.OnLoad(this, (inv) => {
				inv.OnTokenChanged += Inventory_OnTokenChanged;
				inv.OnDeposit += InventoryOnDeposit;
			});

			BuildingsEvents.EventManagerComponent.SafeLoader.OnLoad(this, (EventMgr) =>
			{
				EventMgr.OnStateWillChange -= EvMgr_OnStateChanged;
				EventMgr.OnStateWillChange += EvMgr_OnStateChanged;

				if (EventMgr.ActiveEvent != null)
				{
					GameApplication.Instance.Context.Send(_ =>
					{
						EvMgr_OnStateChanged(EventMgr, EventMgr.ActiveEvent,
							EventComponent.EEventState.None);
					}, null);
				}

				_LoadSavedEvents();
			});

			// Alerts come from the Messaging child named by this profile's FedId; nothing is
			// subscribed when that path is missing.
			if (AlertsComponent != null)
			{
				AlertsComponent.NewAlert += OnNewAlertEvent;
			}
		}

		/// <summary>
		/// Only IAP and Racing deposits count. Building ids not already in the never-seen list are
		/// appended, and the change event fires once whenever the deposit contained any building,
		/// even if all were already listed.
		/// </summary>
		private void InventoryOnDeposit(InventoryComponent.OperationContext context)
		{

			if (context.Reason == InventoryComponent.OperationContext.EReason.IAP ||
				context.Reason == InventoryComponent.OperationContext.EReason.Racing)
			{
				/// Handle new building unlocked
				var newBuilding = context.Tokens.Select(t => t.Token.ToBuilding()).Where(t => t != null)
                    .ToList().Select(b => b.Id).ToList();
                if (newBuilding.Count != 0)
				{
					for (var i = 0; i < newBuilding.Count; ++i)
					{
						var id = newBuilding[i];
						if (_neverSeenBuildings.IndexOf(id) == -1)
						{
							_neverSeenBuildings.Add(id);
						}
					}
					OnNeverSeenBuildingsChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Order matters: the level is normalized and saved events merged before RaiseLoad, so
		/// SafeLoader listeners see a settled profile.
		/// </summary>
		public override void OnPostStart()
		{
			base.OnPostStart();
			_PostStartExperience();
			_PreloadNextLevelDLC();
			_LoadSavedEvents();
			SafeLoader.RaiseLoad(this);
		}

		/// <summary>
		/// Reverses OnStart's subscriptions and clears SafeLoader before the base stops.
		/// </summary>
		public override void OnStop()
		{

			var inventory = Inventory;
			if (inventory != null)
			{
				inventory.OnTokenChanged -= Inventory_OnTokenChanged;
				inventory.OnDeposit -= InventoryOnDeposit;
			}

			var eventMgr = this.World.GetEventMgr();
			if (eventMgr != null)
			{
				eventMgr.OnStateWillChange -= EvMgr_OnStateChanged;
			}

			if (AlertsComponent != null)
			{
				AlertsComponent.NewAlert -= OnNewAlertEvent;
			}

			SafeLoader.ClearInstance(this);
			base.OnStop();
		}
		#endregion

		/// <summary>
		/// Resolved from the world on each access.
		/// </summary>
		private GameClientComponent GameClient => this.World.GetGameClient();

		/// <summary>
		/// Minimum gap between portal pushes, checked in ShouldAutoSaveToPortal against
		/// lastPortalSave.
		/// </summary>
		public TimeSpan PortalAutoSaveInterval => TimeSpan.FromMinutes(5);
		/// <summary>
		/// Minimum gap between local autosaves, checked against lastSave.
		/// </summary>
		public TimeSpan AutoSaveInterval => TimeSpan.FromMinutes(1);
		/// <summary>
		/// Used both as the minimum time since the last portal save and as the cancellation timeout
		/// in TrySaveOnFocusLost.
		/// </summary>
		const int FocusLostTimeoutMilliseconds = 5000;

		/// <summary>
		/// All five conditions must hold; a visited player, a disabled save or a non-tycoon client
		/// blocks every save path.
		/// </summary>
		public bool CanSaveProfile => IsInitialized && GameClient.InitialLoadCompleted && !IsSaveDisabled && GameClient.IsTycoon && !VisitedPlayer;
		private bool CanAutoSave => CanSaveProfile && !Cheat_DisableAutoSaving;
		private bool ShouldAutoSaveToPortal => CanAutoSave && DateTime.UtcNow - lastPortalSave > PortalAutoSaveInterval;
		private bool ShouldAutoSave                 => CanAutoSave && !Cheat_DisableAutoSaving && DateTime.UtcNow - lastSave > AutoSaveInterval;

		/// <summary>
		/// The first CRM refresh comes 30 minutes after construction; saves with refreshCRMOnSave,
		/// ForceRefreshCRM and RefreshCRMAsync move it.
		/// </summary>
		private DateTime CrmConfigRefreshTimer = DateTime.UtcNow.AddMinutes(30);
		private DateTime lastSave = default(DateTime);
		private DateTime lastPortalSave = default(DateTime);

		/// <summary>
		/// Checked on every update; Save itself decides whether a portal push is also due.
		/// </summary>
		public override void OnUpdate()
		{
			if (ShouldAutoSave)
			{
				Save();
			}
		}

		/// <summary>
		/// When no CRM component exists the timer is not advanced, so the lookup is retried on each
		/// constant update.
		/// </summary>
		public override void OnConstantUpdate()
		{
			base.OnConstantUpdate();

			//check CRM every 30mins or so
			if (DateTime.UtcNow >= CrmConfigRefreshTimer)
			{
				var crm = World?.GetCRM()?.GetUserComponent<CRMComponent>(FedId);
				if (crm != null)
				{
					crm.RefreshCrmConfig(CancellationToken).FireAndForgetTask();
					CrmConfigRefreshTimer = DateTime.UtcNow.AddMinutes(30);
				}
			}
		}

		#region SAVE_MECHANISM

		/// <summary>
		/// Looked up each time along Messaging, then a child named by FedId; any missing step gives
		/// null.
		/// </summary>
		private Game.Components.Messaging.GameAlertsComponent AlertsComponent => World?.WorldComponents
			?.GetChildByName("Messaging", false)
			?.GetChildByName(FedId, false)
			?.GetComponent<GameAlertsComponent>();

        /// <summary>
        /// Goes through the property setter, so OnOpenedSurveyChanged fires.
        /// </summary>
        public void OpenSurvey()
		{
			OpenedSurvey = true;
		}


		/// <summary>
		/// Schedules the next CRM refresh delaySec seconds from now; with 10, the first constant
		/// update 10 s later or the next save after then refreshes.
		/// </summary>
		public void ForceRefreshCRM(int delaySec = 0)
		{
			CrmConfigRefreshTimer = DateTime.UtcNow.AddSeconds(delaySec);
		}

        /// <summary>
        /// IsSaveDisabled is static, so disabling through any instance blocks saving for every
        /// profile.
        /// </summary>
        public void DisableSave() => IsSaveDisabled = true;

		public void EnableSave() => IsSaveDisabled = false;

		[Debug("Profile")] public static bool IsSaveDisabled { get; private set; } = false;

		[Debug("Profile")] private static bool Cheat_DisableAutoSaving { get; set; } = false;

		/// <summary>
		/// Returns silently when saving is not allowed. Every call writes the local profile; a
		/// portal push starts only once five minutes have passed since the last one and is not
		/// awaited, so ProfileSaved fires before the portal answers. With refreshCRMOnSave the
		/// timer is set to now, SaveProfile then stamps lastSave at or after it, and OnProfileSaved
		/// refreshes CRM.
		/// </summary>
		public void Save(bool refreshCRMOnSave = false)
		{
			if (!CanSaveProfile)
			{
				return;
			}

			if (refreshCRMOnSave)
			{
				CrmConfigRefreshTimer = DateTime.UtcNow;
			}

			var localProfile = SaveProfile();

			// Save to the portal
			if (ShouldAutoSaveToPortal)
			{
				TrySaveToPortal(localProfile, CancellationToken).FireAndForgetTask();
			}

			OnProfileSaved();
		}

		/// <summary>
		/// Swallows InvalidOperationException, raised when saving is not allowed, and tracks RPC
		/// failures; cancellation and other exceptions reach the caller.
		/// </summary>
		public async Task TrySaveToPortalAsync(CancellationToken ct, bool refreshCRMOnSave = false)
		{
			try
			{
				await SaveToPortalAsync(ct, refreshCRMOnSave);
			}
			catch (InvalidOperationException) // when the profile couldn't/doesn't need to be saved
			{
			}
			catch (RpcException e)
			{
				World.GetGlobalComponent<ErrorTrackingSystem>().TrackConnectionError(e, $"Failed to save profile to portal: {e.StatusCode}");
				//fail silently
			}
		}

		/// We need to manually save, for instance when going to MP
		public async Task SaveToPortalAsync(CancellationToken ct, bool refreshCRMOnSave = false)
		{
			// Unlike Save, it throws when saving is not allowed and awaits the portal write, so
			// ProfileSaved fires only after the portal accepted or reloaded the profile.
			if (!CanSaveProfile)
			{
				throw new InvalidOperationException();
			}

			if (refreshCRMOnSave)
			{
				CrmConfigRefreshTimer = DateTime.UtcNow;
			}

			var localProfile = SaveProfile();
			await SaveToPortal(localProfile, ct);
			OnProfileSaved();

		}

		/// <summary>
		/// Order: Reset, the manager's pre-save step, building the profile, the local write, then
		/// stamping lastSave. Any sanity-check exception from GetLocalProfile escapes before
		/// lastSave moves.
		/// </summary>
		PortalProfile SaveProfile()
		{
			var client = this.World.GetGameClient();
			if (!CanSaveProfile)
			{
				throw new InvalidOperationException("Cannot save a this time");
			}
			Reset(); //ensure sys profile matches the wat we see

			(World.GetProfileManager() as ProfileManagerComponent).PreSaveLocalProfile();

			var localProfile = GetLocalProfile();

			(World.GetProfileManager() as ProfileManagerComponent).SaveLocalProfile(localProfile);

			lastSave = DateTime.UtcNow;

			return localProfile;
		}

		/// <summary>
		/// CRM refresh is due when the last save happened at or after the scheduled time.
		/// </summary>
		void OnProfileSaved()
		{
			if (lastSave >= CrmConfigRefreshTimer)
			{
				RefreshCRMAsync(CancellationToken).FireAndForgetTask();
			}
			ProfileSaved?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// On success the next refresh is set 30 minutes after the save that triggered it; without
		/// a CRM component the timer stays put and the next save tries again.
		/// </summary>
		async Task RefreshCRMAsync(CancellationToken ct)
		{
			var crm = World?.GetCRM()?.GetUserComponent<CRMComponent>(FedId);
			if (crm != null)
			{
				await crm.RefreshCrmConfig(ct);
				CrmConfigRefreshTimer = lastSave.AddMinutes(30);
			}
		}

		/// <summary>
		/// Turns RPC failures into their status code after tracking them; other exceptions stay in
		/// the returned task.
		/// </summary>
		async Task<StatusCode> TrySaveToPortal(PortalProfile localProfile, CancellationToken ct)
		{
			try
			{
				await SaveToPortal(localProfile, ct);
				return StatusCode.Ok;
			}
			catch (RpcException e)
			{
				World.GetGlobalComponent<ErrorTrackingSystem>().TrackConnectionError(e, $"Failed to save profile to portal: {e.StatusCode}");
				return e.StatusCode;
			}
		}

		/// <summary>
		/// The profile section is always left in finally, even when the portal call fails, and
		/// lastPortalSave advances only on success. If the portal rejects the profile, the app is
		/// killed when a player level is loaded, and the tycoon is reloaded for FedId.
		/// </summary>
		async Task SaveToPortal(PortalProfile localProfile, CancellationToken ct)
		{
			var client = World.GetGameClient();
			await client.EnterProfileSectionAsync(ct);

			SetProfileResponse newLocalProfile;
			try
			{
				var profileManager = (World.GetProfileManager() as ProfileManagerComponent);

				newLocalProfile = await profileManager.SaveProfileToPortal(localProfile, ct);

				lastPortalSave = DateTime.UtcNow;
			}
			finally
			{
				client.LeaveProfileSection();
			}

			if(newLocalProfile.Result != Portal.Common.SetProfileResult.Valid)
			{
				if(World.GetGameClient().IsPlayerLevelLoaded)
				{
					World.KillApp();
				}

				await World.GetGameClient().LoadTycoonAsync(FedId, false, ct);
			}
		}

		/// <summary>
		/// Prepares the game section, then the level section, and runs both sanity checks; a
		/// failure throws a plain Exception that none of the save methods catch. The Profile and
		/// Level JSON go under one object, are compacted and compressed into the online profile,
		/// and carry the game section's Etag and the app version.
		/// </summary>
		PortalProfile GetLocalProfile()
		{
			if (!CanSaveProfile)
			{
				throw new InvalidOperationException("Cannot save a this time");
			}

			#region Profiling
			Stopwatch s = new Stopwatch();
			s.Start();
			#endregion

			PrepareGameProfileSection();

			#region Profiling
			s.Stop();
			s.Restart();
			#endregion

			PrepareLevelProfileSection();

			#region Profiling
			s.Stop();
			s.Restart();
			#endregion

			// The game section must pass its check before the level section is checked; the level
			// check also names the missing element in the message.
			if (!GameProfileSection.IsPassingSanityCheckForSaving())
			{
				throw new Exception($"User fed_id={FedId} skipped saving because if failed sanity check");
			}

			string missingEL;
			if (!LevelProfileSection.IsPassingSanityCheckForSaving(out missingEL))
			{
				throw new Exception($"User fed_id={FedId} skipped saving because if failed sanity check, missing El {missingEL}");
			}

			var profileGameObjectToken = Json.Load(GameProfileSection.ProfileGameObjectTemplate);
			var levelGameObjectToken   = Json.Load(LevelProfileSection.LevelGameObjectTemplate);

			var dataToken = new JObject();
			dataToken["Profile"] = profileGameObjectToken;
			dataToken["Level"]   = levelGameObjectToken;

			var localProfile = new PortalProfile()
			{
				OnlineProfile = new Portal.Common.OnlineProfile()
				{
					Data = ByteString.CopyFrom(CompressionUtils.Compress(Json.ToCompactString(dataToken))),
					Etag = GameProfileSection.ProfileEtag
				},
				ClientVersion = GameApplication.Instance.Version
			};
			// Handlers receive the profile before it is returned to SaveProfile for the local
			// write.
			PreSaveLocalEvent?.Invoke(new PreSaveLocalEvent(localProfile));

			#region Profiling
			s.Stop();
			#endregion

			return localProfile;
		}


        /// <summary>
        /// Refreshes saved events first so the base preparation of the standard profile sees the
        /// merged list.
        /// </summary>
        protected override void PrepareStandard(StandardProfile profile)
        {
			UpdateSavedEvents();

			base.PrepareStandard(profile);
        }
        /// <summary>
        /// Six named root objects are marked not saveable before the world is turned into a
        /// template; nothing here sets them back.
        /// </summary>
        void PrepareLevelProfileSection()
		{
			#region Change Saving System
			GameObject animated_prop = World.Root.GetChildByName("Animated_Props");
			if (animated_prop != null)
			{
				animated_prop.SetCanSave(false);
			}

			GameObject ART = World.Root.GetChildByName("ART");
			if (ART != null)
			{
				ART.SetCanSave(false);
			}

			GameObject cinematics = World.Root.GetChildByName("Cinematics");
			if (cinematics != null)
			{
				cinematics.SetCanSave(false);
			}

			GameObject MenuRoom = World.Root.GetChildByName("MenuRoom");
			if (MenuRoom != null)
			{
				MenuRoom.SetCanSave(false);
			}

			GameObject MenuCareer = World.Root.GetChildByName("MenuCareer");
			if (MenuCareer != null)
			{
				MenuCareer.SetCanSave(false);
			}

			GameObject MenuRoomCutScenes = World.Root.GetChildByName("MenuRoomCutScenes");
			if (MenuRoomCutScenes != null)
			{
				MenuRoomCutScenes.SetCanSave(false);
			}

			#endregion

			// The Editor.Settings child is stripped from the template before it is stored in the
			// level section.
			var template1 = World.SaveToTemplate();

			// Remove useless data from the saving file
			template1.Child("Editor.Settings")?.RemoveSelf();

			LevelProfileSection.FromTemplate(template1);

		}

		/// <summary>
		/// Saved events are merged first so the game section snapshot taken from the GameObject
		/// includes them.
		/// </summary>
		void PrepareGameProfileSection()
		{
			UpdateSavedEvents();
			GameProfileSection.FromGameObject(GameObject);
		}
		#endregion

		#region NEVER_SEEN_BUILDINGS
		/// <summary>
		/// List.Remove drops only the first matching entry for each id; the change event fires even
		/// when nothing was removed.
		/// </summary>
		public void MarkBuildingAsSeen(List<string> newBuildings)
		{
			newBuildings.ForEach(b => _neverSeenBuildings.Remove(b));
			OnNeverSeenBuildingsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Appends ids from GetNewBuildingsFor, skipping buildings whose MenuTypeID is empty. It
		/// does not check for ids already listed, unlike InventoryOnDeposit, and raises no change
		/// event.
		/// </summary>
		private void AddNeverSeenBuildingList(Token token, int level)
		{
			GetNewBuildingsFor(token, level)
				.Where(b => b.Data.MenuTypeID != string.Empty)
				.Select(b => b.Data.Id)
				.ForEach(b => _neverSeenBuildings.Add(b));
		}

		#endregion

		#region ALERTS
		/// <summary>
		/// Only SetProfile alerts are forwarded, with the world's cancellation token.
		/// </summary>
		public void OnNewAlertEvent(object sender, Alert alert)
		{
			if (alert.Type == AlertType.SetProfile)
			{
				this.SharedProfileSection?.OnSetProfileAlert(World.CancellationToken);
			}
		}

		#region FrenchPopup's mechanism

		/// <summary>
		/// Clears all new-friend markers at once; the saved list form empties with it.
		/// </summary>
		public void MarkFriendsAsSeen()
		{
			if (NewFriends.Count > 0)
			{
				NewFriends.Clear();
			}
		}

		public bool IsNewFriend(string friend)
		{
			return NewFriends.Contains(friend);
		}

		/// <summary>
		/// Clears all new-request markers at once.
		/// </summary>
		public void MarkFriendRequestsAsSeen()
		{
			if (NewFriendRequests.Count > 0)
			{
				NewFriendRequests.Clear();
			}
		}

		public bool IsNewFriendRequest(string request)
		{
			return NewFriendRequests.Contains(request);
		}
		#endregion

		#region Friends
		/// <summary>
		/// Hidden ids persist through HiddenFriendsSave until UnhideFriend removes them.
		/// </summary>
		public void HideFriend(string friend)
		{
			if (HiddenFriends.Contains(friend))
				return;

			HiddenFriends.Add(friend);
		}

		public void UnhideFriend(string friend)
		{
			if (!HiddenFriends.Contains(friend))
				return;

			HiddenFriends.Remove(friend);
		}

		public bool IsHiddenFriend(string friend)
		{
			return HiddenFriends.Contains(friend);
		}

		/// <summary>
		/// DateTime.MinValue for friends never refused, so any cooldown comparison treats them as
		/// long past.
		/// </summary>
		public DateTime LastFriendRefusal(string friend)
		{
			if (FriendRefusals.ContainsKey(friend))
			{
				return FriendRefusals[friend];
			}

			return DateTime.MinValue;
		}

		/// <summary>
		/// Overwrites an existing time, so only the latest refusal per friend is kept.
		/// </summary>
		public void AddFriendRefusal(string friend, DateTime time)
		{
			if (FriendRefusals.ContainsKey(friend))
			{
				FriendRefusals[friend] = time;

			}
			else
			{
				FriendRefusals.Add(friend, time);
			}
		}

		public void RemoveFriendRefusal(string friend)
		{
			if (!FriendRefusals.ContainsKey(friend))
				return;

			FriendRefusals.Remove(friend);
		}

		public void CheatResetAllFriendRefusals()
		{
			FriendRefusals.Clear();
		}
		#endregion
        #endregion

        /// <summary>
        /// Starts validation without waiting; the outcome arrives through OnEmpireNameChanged or
        /// OnError.
        /// </summary>
        public void SetEmpireName(string name)
		{
			// Start task
			SetEmpireNameTask(World.CancellationToken, name).FireAndForgetTask();
		}

		/// <summary>
		/// Stores the given object by reference and raises the event with it; no validation is
		/// done.
		/// </summary>
		public void SetEmpireLogo(EmpireLogoData data)
		{
			EmpireLogo = data;
			OnEmpireLogoChanged?.Invoke(EmpireLogo);
		}

		/// <summary>
		/// A rejected name reports the rejection key. Cancellation is silent, and any other
		/// exception, including NameIsValid's throw when offline, reports the offline key.
		/// </summary>
		async Task SetEmpireNameTask(CancellationToken ct, string empireName)
		{
			try
			{
				bool isValid = await NameIsValid(ct, empireName);

				if (isValid)
				{
					// Name is valid
					EmpireName = empireName;
					OnEmpireNameChanged?.Invoke(EmpireName);
                }
				else
				{
					OnError?.Invoke("menu.ERROR_EMPIRE_NAME_REJECTED");
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
				OnError?.Invoke("menu.OFFLINE_FAIL_TO_SET_CITI_NAME");
			}
		}


		/// <summary>
		/// Trims first and requires 2 to 20 characters, so "  A " fails on length 1. It then needs
		/// a session with storage and profanity services, throwing a plain Exception without them.
		/// The name passes if the filter finds no bad words.
		/// </summary>
		public async Task<bool> NameIsValid(CancellationToken ct, string name)
		{
			name = name?.Trim() ?? "";
			// Cleanup name
			if (string.IsNullOrEmpty(name) ||
				 name.Length < 2 || name.Length > 20)
			{
                return false;
			}

			// We should be online
			if (Session == null)
				throw new Exception();

			string tempName = name;

			// Chain filter with profanity filter if needed

			tempName = (tempName ?? "").Trim();

			if (tempName != "")
			{
				// Send to online
				var storage = Session.GetService<StorageService>();
				var profanity = Session.GetService<ProfanityService>();

				// Check profiles
				if (storage == null || profanity == null)
					throw new Exception();

				// Each awaited online call is followed by a cancellation check, so a cancelled
				// token throws OperationCanceledException.
				var profile = await storage.GetProfile().GetStandardProfile(ct);
				ct.ThrowIfCancellationRequested();

				var result = await profanity.FilterMessage("", tempName, ct);
				ct.ThrowIfCancellationRequested();

				if (result.HasBadWords)
					return false;
			}

			return true;
		}

		#region Other Misc Data (Newspaper)
		/// <summary>
		/// The getter serializes the newspaper manager's array; the setter parses JSON into it, or
		/// stores null, and is skipped for visited players.
		/// </summary>
		public string NewspaperSave
		{
			get => World.GetGlobalComponent<NewspaperManager>().Newspaper.ToCompactString();
			set
			{
				if (!VisitedPlayer)
					World.GetGlobalComponent<NewspaperManager>().Newspaper = value != null ? JArray.Parse(value) : null;
			}
		}

		/// <summary>
		/// Proxies the newspaper manager's timestamp; writes are ignored for visited players.
		/// </summary>
		public DateTime LastFreeNewspaperTimestampSave
		{
			get => World.GetGlobalComponent<NewspaperManager>().LastFreeNewspaperTimestamp;
			set
			{
				if (!VisitedPlayer)
					World.GetGlobalComponent<NewspaperManager>().LastFreeNewspaperTimestamp = value;
			}
		}
		#endregion

		#region DeltaDNA
		/// <summary>
		/// Runs only when the DDNA singleton exists. It records a levelUp event carrying the
		/// level's reward tokens and player progress, then reports the level to the game CRM.
		/// </summary>
		private void _TRACK_LevelUp(int newLevel)
		{
			if (Singleton<DDNA>.Instance != null)
			{
				var p = new Product();

				ITokenTable toks = _GetLevelData(newLevel).RewardTokens;

				p.AddTokens(toks);
				var reward = new Params();
				reward.AddParam("rewardName", newLevel.ToString());
				reward.AddParam("rewardProducts", p.AsDictionary());
				GameEvent evt = new GameEvent("levelUp")
					.AddPlayerProgress(this)
					.AddParam("levelUpName", newLevel.ToString())
					.AddParam("userLevel", newLevel)
					.AddParam("reward", reward);
				evt.Record();
				World.GetGameCRM().LevelUp(newLevel);
			}
		}
		#endregion

		#region Other Misc Data

		/// <summary>
		/// The three currencies and the key come from the inventory's raw token dictionary through
		/// SafeGet, alongside name, level and credential type, and the JObject is then converted to
		/// SocialAccoutData.
		/// </summary>
		public SocialAccoutData GetLocalAccountData()
		{
			var profileToken = new JObject();
			profileToken["HardCurrency"] = Inventory.__Tokens.SafeGet(Token.HCToken.Id);
			profileToken["PlayerName"] = this.EmpireName;
			profileToken["PlayerLevel"] = this.Level;
			profileToken["SoftCurrency"] = Inventory.__Tokens.SafeGet(Token.SCToken.Id);
			profileToken["Key"] = Inventory.__Tokens.SafeGet(Token.KeyToken.Id);
			profileToken["CredType"] = this.FedId.CredentialType.ToString();
			profileToken["BPCToken"] = Inventory.__Tokens.SafeGet(Token.BPCToken.Id);

			return profileToken.ToObject<SocialAccoutData>();
		}

		/// <summary>
		/// Age 30 becomes today's date moved back 30 years, so the 100-year check in
		/// SetBirthdateAndGender rejects ages above about 100.
		/// </summary>
		public Task<bool> SetAgeAndGender(int age, string gender, CancellationToken ct)
		{
			// Convert age to birthdate before sendind it
			return SetBirthdateAndGender(DateTime.Today.AddYears(-age), gender, ct);
		}
		/// <summary>
		/// Rejects birthdates more than 36500 days ago unless they equal default(DateTime); null is
		/// accepted and clears it. Any gender other than "male" or "female" is stored as null.
		/// Cancellation or online failure during the save returns false, but failures while
		/// fetching the profile propagate.
		/// </summary>
		public async Task<bool> SetBirthdateAndGender(DateTime? birthdate, string gender, CancellationToken ct)
		{
			if (birthdate != null && DateTime.Now - TimeSpan.FromDays(36500) > birthdate && birthdate != default(DateTime))
					return false; // Invalid date of birth (older than 100 years)

			if(gender != "male" && gender != "female")
				gender = null;

			var storage = Session.GetService<StorageService>();
			var profile = await storage.GetProfile().GetStandardProfile(ct);
			ct.ThrowIfCancellationRequested();

			profile.Birthdate = birthdate;
			profile.Gender = gender;

			try
			{
				await profile.Save(Operation.Set, ct);
				ct.ThrowIfCancellationRequested();
			}
			catch (OperationCanceledException)
			{
				return false;
			}
			catch (OnlineRequestFailedException)
			{
				return false;
			}
			return true;
		}
		#endregion

		#region HC Shop
		/// <summary>
		/// Null for slots past the end or holding a placeholder; a negative slot passes the first
		/// check and throws from the indexer.
		/// </summary>
		public string GetHCShopItemPurchased(int slot)
		{
			if (slot >= __HCShopSlotPurchased.Count || __HCShopSlotPurchased[slot] == null)
			{
				return null;
			}
			else
			{
				return __HCShopSlotPurchased[slot].ItemID;
			}
		}

		/// <summary>
		/// Pads with nulls up to the slot: an empty list with slot 2 becomes null, null, then the
		/// purchase.
		/// </summary>
		public void SetHCSlotPurchase(int slot, string itemID)
		{
			while (__HCShopSlotPurchased.Count <= slot)
			{
				__HCShopSlotPurchased.Add(null);
			}
			__HCShopSlotPurchased[slot] = new HCShopPurchase(itemID);
		}

		/// <summary>
		/// New when the slot is empty, holds a different item, or was bought on another server day.
		/// </summary>
		public bool IsNewHCSlotItem(int slot, string itemID)
		{
			if (GetHCShopItemPurchased(slot) == null)
			{
				return true;
			}
			else
			{
				string formerID = __HCShopSlotPurchased[slot].ItemID;
				DateTime formerDate = __HCShopSlotPurchased[slot].PurchaseDate;
				return formerID != itemID || formerDate.Date != ServerTime.Now.Date;
			}
		}
		#endregion


		#region fastaccess

		/// <summary>
		/// Built lazily by GetFastAccessToken and shared by all instances.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// A non-zero level forwards to the base with level minus one. Read-only tokens are ignored
		/// and unknown tokens throw. Field tokens write backing fields and skip setter logic, while
		/// property tokens run their setters.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if(level != 0)
				base.SetFastValueAtLevel(token, level - 1, value);
			else switch (token)
            {
                case 26:
                    break; //TROPHY_LEADERBOARD_ID has no set accessor, so no fast access support
                case 30:
                    break; //IsCheater has no set accessor, so no fast access support
                case 32:
                    break; //EmoteCounters has no set accessor, so no fast access support
                case 35:
                    break; //TutoVars has no set accessor, so no fast access support
                case 37:
                    break; //IAPPromoPackSeen has no set accessor, so no fast access support
                case 41:
                    break; //HCShopSlotBoughCount has no set accessor, so no fast access support
                case 44:
                    break; //HasSkipHCSpendConfirmation has no set accessor, so no fast access support
                case 46:
                    break; //TrackingVars has no set accessor, so no fast access support
                case 51:
                    break; //VisitedPlayer has no set accessor, so no fast access support
                case 61:
                    break; //AlertsComponent has no set accessor, so no fast access support
                case 68:
                    break; //ShouldShowNewVersionContent has no set accessor, so no fast access support
                case 69:
                    break; //newVersionSlideSet has no set accessor, so no fast access support
                case 70:
                    break; //Inventory has no set accessor, so no fast access support
                case 71:
                    break; //MaxXP has no set accessor, so no fast access support
                case 72:
                    break; //Progression has no set accessor, so no fast access support
                case 78:
                    break; //LeaderboardSvc has no set accessor, so no fast access support
                case 79:
                    break; //LeaderboardNames has no set accessor, so no fast access support
                case 80:
                    break; //GameClient has no set accessor, so no fast access support
                case 81:
                    break; //PortalAutoSaveInterval has no set accessor, so no fast access support
                case 82:
                    break; //AutoSaveInterval has no set accessor, so no fast access support
                case 83:
                    break; //CanSaveProfile has no set accessor, so no fast access support
                case 84:
                    break; //CanAutoSave has no set accessor, so no fast access support
                case 85:
                    break; //ShouldAutoSaveToPortal has no set accessor, so no fast access support
                case 86:
                    break; //ShouldAutoSave has no set accessor, so no fast access support
                // Assigning an event token replaces the whole invocation list, dropping handlers
                // added with +=.
                case 1:
                    PreSaveLocalEvent = (PreLocalSaveHookDelegate) value;
                    break;
                case 2:
                    // Writes the field directly, so unlike token 47 the calendar is not updated.
                    _savedEvents = (List<BaseSaveEvent>) value;
                    break;
                case 3:
                    MatchersProfileSection = (JObject) value;
                    break;
                case 4:
                    gameSection = (GameProfileSection) value;
                    break;
                case 5:
                    levelSection = (LevelProfileSection) value;
                    break;
                case 6:
                    _sharedProfileSection = (SharedProfileSection) value;
                    break;
                case 7:
                    _showAgeBlock = (Boolean) value;
                    break;
                case 8:
                    ProfileSaved = (EventHandler) value;
                    break;
                case 9:
                    OnNeverSeenBuildingsChanged = (EventHandler) value;
                    break;
                case 10:
                    _neverSeenBuildings = (List<string>) value;
                    break;
                case 11:
                    _empireName = (String) value;
                    break;
                case 12:
                    OnEmpireNameChanged = (EmpireNameChangedDelegate) value;
                    break;
                case 13:
                    OnEmpireLogoChanged = (EmpireLogoChangedDelegate) value;
                    break;
                case 14:
                    _empireLogo = (EmpireLogoData) value;
                    break;
                case 15:
                    _openedSurvey = (Boolean) value;
                    break;
                case 16:
                    OnOpenedSurveyChanged = (OpenedSurveyChangedDelegate) value;
                    break;
                case 17:
                    OnError = (ErrorDelegate) value;
                    break;
                case 18:
                    OnPlayerLeveledUp = (PlayerLevelUpHandler) value;
                    break;
                case 19:
                    OnUnlock = (UnlockHandler) value;
                    break;
                case 20:
                    _timeOffsetSeconds = (int) value;
                    break;
                case 21:
                    _maxLevelEncountered = (int) value;
                    break;
                case 22:
                    CrmConfigRefreshTimer = (DateTime) value;
                    break;
                case 23:
                    lastSave = (DateTime) value;
                    break;
                case 24:
                    lastPortalSave = (DateTime) value;
                    break;
                case 25:
                    CrmStandardData = (CrmStandardData) value;
                    break;
                case 27:
                    __DlcRevision = (string) value;
                    break;
                case 28:
                    __DlcConfig = (string) value;
                    break;
                case 29:
                    __DlcABTest = (string) value;
                    break;
                case 31:
                    __EmoteCounters = (Dictionary<string, int>) value;
                    break;
                case 33:
                    __EmoteCooldowns = (Dictionary<string, DateTime>) value;
                    break;
                case 34:
                    __TutoVariables = (Dictionary<string, int>) value;
                    break;
                case 36:
                    __IAPPromoPackSeen = (List<string>) value;
                    break;
                case 38:
                    __IAPPackBought = (List<string>) value;
                    break;
                case 39:
                    __IAPPackBoughtInfo = (List<IAPPackInfo>) value;
                    break;
                case 40:
                    __HCShopSlotPurchased = (List<HCShopPurchase>) value;
                    break;
                case 42:
                    GameRating = (Int32) value;
                    break;
                case 43:
                    SkipHCSpendConfirmationEndData = (DateTime) value;
                    break;
                case 45:
                    __TrackingVariables = (Dictionary<string, int>) value;
                    break;
                case 47:
                    // Goes through the __SavedEvents setter, which pushes the list to the calendar
                    // for the local player.
                    __SavedEvents = (List<BaseSaveEvent>) value;
                    break;
                case 48:
                    GameProfileSection = (GameProfileSection) value;
                    break;
                case 49:
                    LevelProfileSection = (LevelProfileSection) value;
                    break;
                case 50:
                    SharedProfileSection = (SharedProfileSection) value;
                    break;
                case 52:
                    ShowAgeBlock = (Boolean) value;
                    break;
                case 53:
                    NeverSeenBuildings_v2 = (List<string>) value;
                    break;
                case 54:
                    NewFriends = (HashSet<string>) value;
                    break;
                case 55:
                    NewFriendsSave = (List<string>) value;
                    break;
                case 56:
                    NewFriendRequests = (HashSet<string>) value;
                    break;
                case 57:
                    NewFriendRequestsSave = (List<string>) value;
                    break;
                case 58:
                    HiddenFriends = (HashSet<string>) value;
                    break;
                case 59:
                    HiddenFriendsSave = (List<string>) value;
                    break;
                case 60:
                    FriendRefusals = (Dictionary<string, DateTime>) value;
                    break;
                case 62:
                    EmpireName = (String) value;
                    break;
                case 63:
                    EmpireLogo = (EmpireLogoData) value;
                    break;
                case 64:
                    IsTutorialCompleted = (Int32) value;
                    break;
                case 65:
                    OpenedSurvey = (Boolean) value;
                    break;
                case 66:
                    CurrentClientVersion = (string) value;
                    break;
                case 67:
                    LastNewContentClientVersion = (string) value;
                    break;
                case 73:
                    // XP and Level tokens write inventory special tokens, so the inventory must be
                    // present for them to take effect.
                    XP = (Int32) value;
                    break;
                case 74:
                    Level = (Int32) value;
                    break;
                case 75:
                    Avatar = (string) value;
                    break;
                case 76:
                    CheatLevel = (Int32) value;
                    break;
                case 77:
                    CheatTimeOffset = (Int32) value;
                    break;
                case 87:
                    NewspaperSave = (string) value;
                    break;
                case 88:
                    LastFreeNewspaperTimestampSave = (DateTime) value;
                    break;
                default:
                    // Any token not mapped above throws, including numbers past 88.
                    throw new FastAccessException(token);
            }
		}

		/// <summary>
		/// Synchronized so the lazy map is built once even with concurrent callers. Keys pair the
		/// assembly-qualified type string with a member name. Unknown keys go to the base with
		/// level plus one; known ones carry the level from bit 24 up: "XP" at level 2 gives 73 | (2
		/// &lt;&lt; 24) = 33554505.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected new static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>() {
				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "PreSaveLocalEvent")] = 1,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_savedEvents")] = 2,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "MatchersProfileSection")] = 3,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "gameSection")] = 4,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "levelSection")] = 5,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_sharedProfileSection")] = 6,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_showAgeBlock")] = 7,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "ProfileSaved")] = 8,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "OnNeverSeenBuildingsChanged")] = 9,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_neverSeenBuildings")] = 10,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_empireName")] = 11,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "OnEmpireNameChanged")] = 12,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "OnEmpireLogoChanged")] = 13,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_empireLogo")] = 14,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_openedSurvey")] = 15,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "OnOpenedSurveyChanged")] = 16,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "OnError")] = 17,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "OnPlayerLeveledUp")] = 18,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "OnUnlock")] = 19,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_timeOffsetSeconds")] = 20,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "_maxLevelEncountered")] = 21,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "CrmConfigRefreshTimer")] = 22,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "lastSave")] = 23,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "lastPortalSave")] = 24,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "CrmStandardData")] = 25,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "TROPHY_LEADERBOARD_ID")] = 26,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__DlcRevision")] = 27,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__DlcConfig")] = 28,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__DlcABTest")] = 29,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "IsCheater")] = 30,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__EmoteCounters")] = 31,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "EmoteCounters")] = 32,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__EmoteCooldowns")] = 33,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__TutoVariables")] = 34,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "TutoVars")] = 35,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__IAPPromoPackSeen")] = 36,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "IAPPromoPackSeen")] = 37,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__IAPPackBought")] = 38,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__IAPPackBoughtInfo")] = 39,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__HCShopSlotPurchased")] = 40,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "HCShopSlotBoughCount")] = 41,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "GameRating")] = 42,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "SkipHCSpendConfirmationEndData")] = 43,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "HasSkipHCSpendConfirmation")] = 44,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__TrackingVariables")] = 45,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "TrackingVars")] = 46,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "__SavedEvents")] = 47,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "GameProfileSection")] = 48,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "LevelProfileSection")] = 49,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "SharedProfileSection")] = 50,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "VisitedPlayer")] = 51,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "ShowAgeBlock")] = 52,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "NeverSeenBuildings_v2")] = 53,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "NewFriends")] = 54,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "NewFriendsSave")] = 55,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "NewFriendRequests")] = 56,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "NewFriendRequestsSave")] = 57,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "HiddenFriends")] = 58,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "HiddenFriendsSave")] = 59,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "FriendRefusals")] = 60,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "AlertsComponent")] = 61,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "EmpireName")] = 62,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "EmpireLogo")] = 63,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "IsTutorialCompleted")] = 64,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "OpenedSurvey")] = 65,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "CurrentClientVersion")] = 66,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "LastNewContentClientVersion")] = 67,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "ShouldShowNewVersionContent")] = 68,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "newVersionSlideSet")] = 69,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "Inventory")] = 70,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "MaxXP")] = 71,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "Progression")] = 72,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "XP")] = 73,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "Level")] = 74,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "Avatar")] = 75,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "CheatLevel")] = 76,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "CheatTimeOffset")] = 77,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "LeaderboardSvc")] = 78,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "LeaderboardNames")] = 79,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "GameClient")] = 80,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "PortalAutoSaveInterval")] = 81,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "AutoSaveInterval")] = 82,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "CanSaveProfile")] = 83,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "CanAutoSave")] = 84,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "ShouldAutoSaveToPortal")] = 85,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "ShouldAutoSave")] = 86,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "NewspaperSave")] = 87,

				[new FastTokenKey("[Game.dll]Game.Components.PlayerProfile.PlayerProfileComponent", "LastFreeNewspaperTimestampSave")] = 88,
            };

			int value;

			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
				value = MainProfileComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				value |= level << 24;

			return value;
		}

		/// <summary>
		/// Mirrors SetFastValue for reads. Computed properties are evaluated at call time, so token
		/// 83 reflects current save conditions and token 79 returns a fresh deferred query.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			object value;

			if(level != 0)
				value = base.GetFastValueAtLevel(token, level - 1);
			else switch (token)
            {
                case 1:
                    value = PreSaveLocalEvent;
                    break;
                case 2:
                    value = _savedEvents;
                    break;
                case 3:
                    value = MatchersProfileSection;
                    break;
                case 4:
                    value = gameSection;
                    break;
                case 5:
                    value = levelSection;
                    break;
                case 6:
                    value = _sharedProfileSection;
                    break;
                case 7:
                    value = _showAgeBlock;
                    break;
                case 8:
                    value = ProfileSaved;
                    break;
                case 9:
                    value = OnNeverSeenBuildingsChanged;
                    break;
                case 10:
                    value = _neverSeenBuildings;
                    break;
                case 11:
                    value = _empireName;
                    break;
                case 12:
                    value = OnEmpireNameChanged;
                    break;
                case 13:
                    value = OnEmpireLogoChanged;
                    break;
                case 14:
                    value = _empireLogo;
                    break;
                case 15:
                    value = _openedSurvey;
                    break;
                case 16:
                    value = OnOpenedSurveyChanged;
                    break;
                case 17:
                    value = OnError;
                    break;
                case 18:
                    value = OnPlayerLeveledUp;
                    break;
                case 19:
                    value = OnUnlock;
                    break;
                case 20:
                    value = _timeOffsetSeconds;
                    break;
                case 21:
                    value = _maxLevelEncountered;
                    break;
                case 22:
                    value = CrmConfigRefreshTimer;
                    break;
                case 23:
                    value = lastSave;
                    break;
                case 24:
                    value = lastPortalSave;
                    break;
                case 25:
                    value = CrmStandardData;
                    break;
                case 26:
                    value = TROPHY_LEADERBOARD_ID;
                    break;
                case 27:
                    value = __DlcRevision;
                    break;
                case 28:
                    value = __DlcConfig;
                    break;
                case 29:
                    value = __DlcABTest;
                    break;
                case 30:
                    value = IsCheater;
                    break;
                case 31:
                    value = __EmoteCounters;
                    break;
                case 32:
                    value = EmoteCounters;
                    break;
                case 33:
                    value = __EmoteCooldowns;
                    break;
                case 34:
                    value = __TutoVariables;
                    break;
                case 35:
                    value = TutoVars;
                    break;
                case 36:
                    value = __IAPPromoPackSeen;
                    break;
                case 37:
                    value = IAPPromoPackSeen;
                    break;
                case 38:
                    value = __IAPPackBought;
                    break;
                case 39:
                    value = __IAPPackBoughtInfo;
                    break;
                case 40:
                    value = __HCShopSlotPurchased;
                    break;
                case 41:
                    value = HCShopSlotBoughCount;
                    break;
                case 42:
                    value = GameRating;
                    break;
                case 43:
                    value = SkipHCSpendConfirmationEndData;
                    break;
                case 44:
                    value = HasSkipHCSpendConfirmation;
                    break;
                case 45:
                    value = __TrackingVariables;
                    break;
                case 46:
                    value = TrackingVars;
                    break;
                case 47:
                    value = __SavedEvents;
                    break;
                case 48:
                    value = GameProfileSection;
                    break;
                case 49:
                    value = LevelProfileSection;
                    break;
                case 50:
                    value = SharedProfileSection;
                    break;
                case 51:
                    value = VisitedPlayer;
                    break;
                case 52:
                    value = ShowAgeBlock;
                    break;
                case 53:
                    value = NeverSeenBuildings_v2;
                    break;
                case 54:
                    value = NewFriends;
                    break;
                case 55:
                    value = NewFriendsSave;
                    break;
                case 56:
                    value = NewFriendRequests;
                    break;
                case 57:
                    value = NewFriendRequestsSave;
                    break;
                case 58:
                    value = HiddenFriends;
                    break;
                case 59:
                    value = HiddenFriendsSave;
                    break;
                case 60:
                    value = FriendRefusals;
                    break;
                case 61:
                    value = AlertsComponent;
                    break;
                case 62:
                    value = EmpireName;
                    break;
                case 63:
                    value = EmpireLogo;
                    break;
                case 64:
                    value = IsTutorialCompleted;
                    break;
                case 65:
                    value = OpenedSurvey;
                    break;
                case 66:
                    value = CurrentClientVersion;
                    break;
                case 67:
                    value = LastNewContentClientVersion;
                    break;
                case 68:
                    value = ShouldShowNewVersionContent;
                    break;
                case 69:
                    value = newVersionSlideSet;
                    break;
                case 70:
                    value = Inventory;
                    break;
                case 71:
                    value = MaxXP;
                    break;
                case 72:
                    value = Progression;
                    break;
                case 73:
                    value = XP;
                    break;
                case 74:
                    value = Level;
                    break;
                case 75:
                    value = Avatar;
                    break;
                case 76:
                    value = CheatLevel;
                    break;
                case 77:
                    value = CheatTimeOffset;
                    break;
                case 78:
                    value = LeaderboardSvc;
                    break;
                case 79:
                    value = LeaderboardNames;
                    break;
                case 80:
                    value = GameClient;
                    break;
                case 81:
                    value = PortalAutoSaveInterval;
                    break;
                case 82:
                    value = AutoSaveInterval;
                    break;
                case 83:
                    value = CanSaveProfile;
                    break;
                case 84:
                    value = CanAutoSave;
                    break;
                case 85:
                    value = ShouldAutoSaveToPortal;
                    break;
                case 86:
                    value = ShouldAutoSave;
                    break;
                case 87:
                    value = NewspaperSave;
                    break;
                case 88:
                    value = LastFreeNewspaperTimestampSave;
                    break;
                default:
                    throw new FastAccessException(token);
            }


			return value;
		}
		#endregion
	}
}

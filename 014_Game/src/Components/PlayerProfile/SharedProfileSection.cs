/*
 * Shared profile section held as JSON under the key "_shared", with constant names for market
 * offer and pending-transaction fields. Setting ProfileString parses the text and makes sure a
 * "market" object exists. Save does nothing here. ReloadSharedProfileSection loads the section and
 * raises UpdateSharedProfileSectionEvent with the fresh JSON, and OnSetProfileAlert starts that
 * reload without waiting for it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Util;
using Ixtarex.Engine;
using EngineOnline.OnlinePlatform;
using Newtonsoft.Json.Linq;

using Game.Data;

namespace Game.Components.PlayerProfile
{
	public class SharedProfileSection : ProfileSection {
		public const string CLAN_INVITATIONS_KEY = "clan_invitations";

		public static readonly string SharedProfileKey = "_shared";
		public static readonly string MarketProfileKey = "market";

		public static readonly string PendingTransactions = "pending_transactions";
		public static readonly string OfferGUIDKey = "id";
		public static readonly string OperationTypeKey = "type";
		public static readonly string TokenIdKey = "tokenId";
		public static readonly string QuantityKey = "quantity";
		public static readonly string PriceKey = "price";
		public static readonly string SoldKey = "sold";
		public static readonly string BuyerFedId = "fedId";
		public static readonly string SellerFedId = "fed_id";
		public static readonly string DisplayName = "name";
		public static readonly string Level = "level";
		public static readonly string Avatar = "avatar";
		public static readonly string AdvertiseTimeStamp = "ad";
		public static readonly string CreateTimestamp = "create";
		public static readonly string NeedsHelpKey = "help";
		public static readonly string TokenLevelKey = "tokenLevel";
		public static readonly string CompatibilityString = "compa";
		public static readonly string SlotsCountKey = "slots";

		/// <summary>
		/// Reads and writes go straight into JsonProfile, so a null JsonProfile throws.
		/// </summary>
		public JToken ClanInvitations {
			get => JsonProfile[CLAN_INVITATIONS_KEY];
			set => JsonProfile[CLAN_INVITATIONS_KEY] = value;
		}
		
		protected override string ProfileString
		{
			get => JsonProfile == null ? null : JsonProfile.ToCompactString();
			set {
				// null, "{}" and "[]" all yield an empty object. Any other text must parse as a
				// JSON object, or JObject.Parse throws.
				if ( value == null || value == "{}" || value == "[]" )
					JsonProfile = new JObject();
				else
					JsonProfile = JObject.Parse( value );
				// This runs after either branch, so even Clear leaves {"market":{}}.
				if ( JsonProfile[ MarketProfileKey ] == null )
					JsonProfile[ MarketProfileKey ] = new JObject();
			}
		}
		
		public event UpdateSharedProfileSectionDelegate UpdateSharedProfileSectionEvent;
		
		public SharedProfileSection (Profile profile) : base(profile, SharedProfileKey ?? "")
		{
			AlertKairos = true;
		}
		
		public void Clear () => ProfileString = null;
		
		/// <summary>
		/// Returns a completed task without calling the base, so Save writes nothing for this
		/// section.
		/// </summary>
		public override Task Save (StorageApi.Operation operation, bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
			=> Task.CompletedTask;
		
		public async Task ReloadSharedProfileSection (CancellationToken ct) {
			try {
				await Load( ct );
				// The event fires only after a successful load. An OnlineRequestFailedException is
				// swallowed, so no event fires; other exceptions propagate.
				UpdateSharedProfileSectionEvent?.Invoke( this, new UpdateSharedProfileSectionEventArgs( JsonProfile ) );
			} catch ( OnlineRequestFailedException ) {
			}
		}
		
		public void OnSetProfileAlert(CancellationToken ct) {
			// The reload is not awaited, so this method returns before the reload completes.
			ReloadSharedProfileSection( ct ).FireAndForgetTask();
		}
	}
}

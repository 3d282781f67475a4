/*
 * Holds the game profile section as a serialized template string rather than as JSON.
 * FromGameObject serializes a game object into the string, GetTemplate parses it back, and
 * ToGameObject applies the parsed template onto a game object. JsonProfile always returns null and
 * its setter throws, so the string is the only stored form. The load and save implementations do
 * nothing. InitSection supplies the string and etag, and IsPassingSanityCheckForSaving checks that
 * expected object paths are present.
 */
using System;
using Ixtarex.Util;
using Ixtarex.Engine;
using Ixtarex.Templates;
using EngineOnline.OnlinePlatform;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http.Headers;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace Game.Components.PlayerProfile
{
	public class GameProfileSection : ProfileSection {
		public static string GameProfileKey = "_game";

		string profileString;

		protected override string ProfileString {
			get { return profileString; }
			set { profileString = value; }
		}

		public void SetProfileEtag (string etag) {
			ProfileEtag = etag;
		}

		public string ProfileEtag {
			get;
			private set;
		}

		public GameProfileSection (Profile profile) : base(profile, GameProfileKey ?? "")
		{
		}

		public override Newtonsoft.Json.Linq.JObject JsonProfile {
			get { return null; }
			protected set { throw new NotSupportedException("The profile is loaded and saved as a template and only the string is required by TObject"); }
		}

		/// <summary>
		/// This is a plain substring search: it passes only when all nine paths occur somewhere in
		/// the string. A null ProfileString throws instead of returning false.
		/// </summary>
		public bool IsPassingSanityCheckForSaving ()
		{
			bool status =
				ProfileString.IndexOf( "/Customization" ) != -1 &&
				ProfileString.IndexOf( "/DirtTrack" ) != -1 &&
				ProfileString.IndexOf( "/Inbox" ) != -1 &&
				ProfileString.IndexOf( "/Market" ) != -1 &&
				ProfileString.IndexOf( "/Inventory" ) != -1 &&
				ProfileString.IndexOf( "/Profile" ) != -1 &&
				ProfileString.IndexOf( "/Progression" ) != -1 &&
				ProfileString.IndexOf( "/RacingProgression" ) != -1 &&
				ProfileString.IndexOf( "/Tutorial" ) != -1;

			return status;
		}

		public void FromGameObject (GameObject go)
		{
			var template = TObject.FromObject( go );
			// The previous string is replaced wholesale; nothing is merged.
			ProfileString = template.ToString( "j" );
		}

		public void ToGameObject (GameObject go)
		{
			var tctx = new TemplateContext( true );
			// tctx.World is required, because go ultimately can be a World thanks to WorldSerializer, but the property
			// is not set automatically on deserialization, and since we call it directly for game always,
			// we need to set it explicitly. Actually World is our context at all times, so leave it there
			// for more flexibility.
			tctx[ "World" ] = go.World;
			GetTemplate()?.ApplyTo( go, ApplyOptions.All, tctx );
		}

		public TObject GetTemplate ()
		{
			// Blank text, the literal "null" and an empty object "{}" all count as no profile. In
			// that case ToGameObject applies nothing, because of its null-conditional call.
			if ( ! string.IsNullOrWhiteSpace( ProfileString ) && ProfileString != "null" && ProfileString != "{}" ) {
				// The template is rebuilt from the string on every call and nothing is cached. The
				// stream is disposed once it has been read.
				using ( var ms = new MemoryStream( Encoding.UTF8.GetBytes( ProfileString ) ) )
					return TemplateReader.FromStream( ms, "DefaultProfile.tx", null ).ReadDefaultTemplate();
			}
			return null;
		}

		public string ProfileGameObjectTemplate => ProfileString;

		public void InitSection (string profile, string etag)
		{
			// ProfileEtag keeps the raw etag even when it is empty. The base receives null
			// instead, because EntityTagHeaderValue rejects a null or empty tag.
			ProfileEtag = etag;
			SetProfile( profile, string.IsNullOrEmpty( etag ) ? null : new EntityTagHeaderValue( etag ) );
		}

		/// <summary>
		/// Performs no work and completes immediately.
		/// </summary>
		protected override async Task LoadImplementation (string scope, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
		}

		protected override async Task SaveImplementation (StorageApi.Operation operation, bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
		}
	}
}

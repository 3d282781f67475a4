/*
 * Holds the player's level as a template string, the same way the game section does. FromTemplate
 * serializes a TObject into the string, GetTemplate parses it back using the world's global
 * exclude layers, and InitSection sets the string. JsonProfile is always null with a throwing
 * setter, and load and save do nothing. IsValid and IsPassingSanityCheckForSaving test the string
 * for the level template path and for required object paths.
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
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Game.Components.PlayerProfile
{
	public class LevelProfileSection : ProfileSection {
		public static string LevelProfileKey = "_level";

		string profileString;

		protected override string ProfileString {
			get { return profileString; }
			set { profileString = value; }
		}

		public bool IsValid ()
		{
			// A null string is invalid. Otherwise the section is valid whenever the level template
			// path appears anywhere in the string.
			bool status = ProfileString != null &&
						ProfileString.IndexOf( "Scenes/templates/actionphase_tycoon.level" ) != -1;
			return status;
		}

		public void FromTemplate (TObject template)
		{
			ProfileString = template.ToString( "j" );
		}

		public TObject GetTemplate ()
		{
			return GetTemplate(ProfileString);
		}

		/// <summary>
		/// Static, so a raw template string can be parsed without a section instance.
		/// </summary>
		public static TObject GetTemplate (string template)
		{
			// The global exclude layers are read on each call and handed to the template reader.
			var globalExcludeLayers = Ixtarex.Engine.World.GlobalExcludeLayers;
			// Blank text, "null" and "{}" give null instead of a template.
			if ( ! string.IsNullOrWhiteSpace( template ) && template != "null" && template != "{}" ) {
				using ( var ms = new MemoryStream( Encoding.UTF8.GetBytes( template ) ) )
					return TemplateReader.FromStream( ms, "Scenes/templates/actionphase_tycoon.level", globalExcludeLayers ).ReadDefaultTemplate();
			}
			return null;
		}

		public string LevelGameObjectTemplate => ProfileString;

		public LevelProfileSection (Profile profile) : base(profile, LevelProfileKey ?? "")
		{
		}

		public override Newtonsoft.Json.Linq.JObject JsonProfile {
			get { return null; }
			protected set { throw new NotSupportedException("The level section is loaded and saved as a template and only the string is required by TObject"); }
		}

		public void InitSection (string profile, string etag)
		{
			// Unlike the game section, this one keeps no etag of its own. A null or empty etag
			// reaches the base as null.
			SetProfile( profile, string.IsNullOrEmpty( etag ) ? null : new EntityTagHeaderValue( etag ) );
		}

		protected override async Task LoadImplementation (string scope, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
		}

		protected override async Task SaveImplementation (StorageApi.Operation operation, bool useEtag, CancellationToken ct, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
		{
		}

		/// <summary>
		/// Checks every required path and reports each missing one prefixed by "|". For example, a
		/// missing camera and obstruction gives "|/'Main Camera'|/Expansion_Obstruction" and false.
		/// A null ProfileString throws.
		/// </summary>
		public bool IsPassingSanityCheckForSaving (out string missingObject)
		{
			var objectsToFind = new List<string>{ "/TycoonManagers", "/'Main Camera'", "/Expansion_Obstruction"};
			// Starts empty, so a passing check yields "".
			missingObject = "";
			bool status = true;
			foreach (string objectPath in objectsToFind) {
				if (ProfileString.IndexOf( objectPath ) == -1)
				{
					status = false;
					missingObject += "|" + objectPath;
				}
			}
			return status;
		}
	}
}

/*
 * Holds game-wide settings as a component: name, profile selector, framerate and physics limits,
 * render options and headless-mode settings, with defaults set in the constructor. The constructor
 * also reads the JSON file at PathsSettingsComponent.GlueFilePath and fills the read-only identity
 * values (client ID, bundle ID, revision, version, game code, DLC slots) from it, so each new
 * instance rereads that file. ClientID is handled as colon-separated fields, and the five
 * ClientID_ properties read or rewrite a single field through the two private helpers at the end.
 */
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    [Component("Game Definition/Game Definition")]
    [KeepInHeadlessMode]
    public class GameDefinitionComponent : Component
    {
        /// <summary>
        /// Raw "slot" value from the dlc object; it stays null when that object is absent, and
        /// DlcSlot then falls back to Version.
        /// </summary>
        private readonly string dlcSlot;

        public string GameName { get; set; }
        public string GameProfileSelector { get; set; }

        /// <summary>
        /// Field 0 of the colon-separated ClientID; the sibling properties map to fields 1 to 4,
        /// and writing any of them rebuilds the whole ClientID string.
        /// </summary>
        [TemplateIgnore]
        public string ClientID_PID { get { return GetClientIDPart(0); } set { SetClientIDPart(0, value); } }
        [TemplateIgnore]
        public string ClientID_GGI { get { return GetClientIDPart(1); } set { SetClientIDPart(1, value); } }
        [TemplateIgnore]
        public string ClientID_Version { get { return GetClientIDPart(2); } set { SetClientIDPart(2, value); } }
        [TemplateIgnore]
        public string ClientID_Platform { get { return GetClientIDPart(3); } set { SetClientIDPart(3, value); } }
        [TemplateIgnore]
        public string ClientID_Store { get { return GetClientIDPart(4); } set { SetClientIDPart(4, value); } }

        [TemplateIgnore]
        public string Version { get; }
        [TemplateIgnore]
        public string Revision { get; }
        [TemplateIgnore]
        public string ClientID { get; private set; }
        [TemplateIgnore]
        public string BundleId { get; }
        [TemplateIgnore]
        public string GameCode { get; }

        /// <summary>
        /// An empty or missing slot yields Version, e.g. version "1.2" with slot "" gives "1.2".
        /// </summary>
        [TemplateIgnore]
        public string DlcSlot { get { return string.IsNullOrEmpty(dlcSlot) ? Version : dlcSlot; } }
        [TemplateIgnore]
        public string PreviousDlcSlot { get; }

        public float FramerateLimit { get; set; }
        public float EditorFramerateLimit { get; set; }
        public float LoadingFramerateLimit { get; set; }
        public float HeadlessFramerateLimit { get; set; }

        public float PhysicsFramerate { get; set; }
        public bool PhysicsMultithreaded { get; set; }

        public int PhysicsMaxFramesPerUpdate { get; set; }
        public int SkipRenderFrames { get; set; }

        public bool RenderThreadEnabled { get; set; }

        /// <summary>
        /// The value lives in a static member of MeshComponent rather than on this instance, so it
        /// is shared instead of being per component.
        /// </summary>
        public bool CastShadowDefaultValue
        {
            get { return MeshComponent.CastShadowDefaultValue; }
            set { MeshComponent.CastShadowDefaultValue = value; }
        }

        public bool UseObfuscatedFileSystem { get; set; }

        public string SplashScreenFilename { get; set; }

        public List<string> HeadlessLayersToExclude { get; set; } = new List<string>();

        public bool HeadlessInhibitCollada { get; set; }

        /// <summary>
        /// Full text of the file read in the constructor, kept alongside the values parsed from it.
        /// </summary>
        internal string GlueConfig { get; private set; }


        public GameDefinitionComponent()
        {
            GameName = "Game";
            GameProfileSelector = "game";

            FramerateLimit = -1;
            EditorFramerateLimit = -1;
            LoadingFramerateLimit = 20;
            HeadlessFramerateLimit = 40;

            PhysicsFramerate = 30;
            PhysicsMaxFramesPerUpdate = 4;
            PhysicsMultithreaded = false;

            UseObfuscatedFileSystem = true;

            SkipRenderFrames = 2;

            RenderThreadEnabled = false;

            // load glue config
            string filename = PathsSettingsComponent.GlueFilePath;
            GlueConfig = AssetStream.ReadAllText(filename, false);

            JObject glue = Json.LoadObject(GlueConfig);
            ClientID = glue.SafeGetString("clientID");
            BundleId = glue.SafeGetString("bundleID");
            Revision = glue.SafeGetString("revision");
            Version = glue.SafeGetString("version");

            JToken jGameCodeToken;
            // gameCodes must be a JSON object keyed by device type; any other shape, or no entry,
            // leaves GameCode empty here.
            if (glue.TryGetValue("gameCodes", out jGameCodeToken) && jGameCodeToken is JObject)
            {
                GameCode = (jGameCodeToken as JObject).SafeGetString(PlatformInfo.GetDeviceType());
            }
            else
            {
                GameCode = "";
            }

            // The slot values are read from inside the "dlc" object of the glue object.
            JObject jDlc = glue["dlc"] as JObject;
            // Without a dlc object both PreviousDlcSlot and dlcSlot keep their default null.
            if (jDlc != null)
            {
                PreviousDlcSlot = jDlc.SafeGetString("previousSlot");
                dlcSlot = jDlc.SafeGetString("slot");
            }
        }

        private string GetClientIDPart(int id)
        {
            // Example: ClientID "a:b" splits into ["a","b"], so asking for part 3 returns "".
            string[] ids = ClientID.Split(new[] { ':' });
            if (id >= ids.Length)
                return "";
            return ids[id];
        }

        private void SetClientIDPart(int id, string part)
        {
            string[] ids = ClientID.Split(new[] { ':' });
            // Setting part 3 to "x" on "a:b" appends 3-2+1 = 2 empty fields, giving
            // ["a","b","",""], and the assignment below then produces "a:b::x".
            if (ids.Length <= id)
            {
                // append missing parts
                ids = ids.Concat(Enumerable.Repeat("", id - ids.Length + 1)).ToArray();
            }
            ids[id] = part;
            ClientID = string.Join(":", ids);
        }
    }
}

/*
 * Holds a player snapshot as a JSON object and persists it as a profile section. JsonStr is the
 * text form used for serialization, and setting it parses the text back into Data. PlayerName
 * reads and writes the "PlayerName" key. SnapshotSection starts as "{}" and builds a Snapshot from
 * its JSON on request.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.OnlinePlatform;
    using EngineOnline.OnlinePlatform;
    using Ixtarex.Util;
    using Ixtarex.Templates;
    using Newtonsoft.Json.Linq;

	public class Snapshot
	{
        [TemplateIgnore(false)]
        public string JsonStr { get => Data.ToString(); private set => Data = Json.LoadObject(value); }

        [TemplateIgnore(true)]
		[SerializeIgnore]
        public JObject Data {get; private set;}

        /// <summary>
        /// Valid needs a name plus at least one other key. For example, {"PlayerName":"a"} has
        /// Count 1, so it is not valid.
        /// </summary>
        public bool Valid => (string.IsNullOrEmpty(PlayerName) == false) && (Data != null && Data.Count > 1);

        [TemplateIgnore(true)]
        public string PlayerName
        {
            // A missing key yields null rather than throwing.
            get => Data["PlayerName"]?.ToString();
            set => Data["PlayerName"] = value;
        }

        private Snapshot()
		{
			Data = new JObject();
		}

        public Snapshot(string jsonData) : this(Json.LoadObject(jsonData))
        {
        }

        public Snapshot(JObject data)
        {
            Data = data;
        }

        public static Snapshot WithPlayerName(string playerName)
        {
            // The private constructor supplies an empty JObject, so the setter has somewhere to
            // write. The result holds one key and stays invalid until more data is added.
            return new Snapshot{PlayerName = playerName};
        }
    }

    public class SnapshotSection : ProfileSection
    {
        /// <summary>
        /// The section key is the game profile selector followed by ".snapshot", e.g. "main" gives
        /// "main.snapshot".
        /// </summary>
        public SnapshotSection(Profile profile) : base(profile, GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameProfileSelector + ".snapshot")
        {
            ProfileString = "{}";
        }

        public Snapshot GetSnapshot() => new Snapshot(JsonProfile);
    }
}

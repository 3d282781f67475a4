/*
 * Holds a player snapshot as a JSON object whose PlayerName property is read and written directly
 * in the object. The snapshot can also be exposed as a JSON string. SnapshotSection stores it in a
 * profile section keyed by the game's profile selector plus ".snapshot", and builds a Snapshot
 * from that section's JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace EngineOnline.Engine;

public class Snapshot
{
    /// <summary>
    /// save as string representing json
    /// </summary>
    [TemplateIgnore(false)]
    public string JsonStr
    {
        // Serializes the current Data, so edits made through PlayerName appear here.
        get => this.Data.ToString();
        private set => this.Data = Json.LoadObject(value);
    }

    [SerializeIgnore]
    [TemplateIgnore(true)]
    public JObject Data { get; private set; }

    public bool Valid
    {
        get
        {
            if (string.IsNullOrEmpty(this.PlayerName)) return false;

            // Requires a property besides the name. {"PlayerName":"A"} has Count 1 and is invalid;
            // adding one more property makes Count 2 and valid.
            return this.Data != null && this.Data.Count > 1;
        }
    }

    [TemplateIgnore(true)]
    public string? PlayerName
    {
        // A missing key returns null from the JObject indexer, which makes PlayerName null.
        get => this.Data["PlayerName"]?.ToString();
        set => this.Data["PlayerName"] = value;
    }

    private Snapshot()
    {
        this.Data      = new();
    }

    public Snapshot(string jsonData) : this(Json.LoadObject(jsonData))
    {
    }

    public Snapshot(JObject data)
    {
        this.Data   = data;
    }

    public static Snapshot WithPlayerName(string playerName)
    {
        // Starts from an empty object, so the result holds only the name and is not Valid.
        return new Snapshot { PlayerName = playerName };
    }
}

public class SnapshotSection : ProfileSection
{
    public SnapshotSection(Profile profile) : base(profile, GameApplication.Instance.GetSystem<GameDefinitionSystem>().GameProfileSelector + ".snapshot")
    {
        // Starts the section as an empty JSON object.
        this.ProfileString = "{}";
    }

    public Snapshot GetSnapshot()
    {
        return new Snapshot(this.JsonProfile);
    }
}

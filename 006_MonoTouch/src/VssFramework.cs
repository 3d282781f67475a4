/*
 * Bridges managed game code to a native sound library loaded as NativeVSSFramework. Thin static
 * wrappers forward contexts, actors, listeners, variables, data banks and sync references to Cdecl
 * imports, while managed callbacks serve the library's logging, file access and TCP socket
 * requests. The static constructor registers those callbacks once, unless the headless argument is
 * set, and CleanShutdown shuts the native side down before closing every TCP object the callbacks
 * created. Editor JSON for setup and banks fills static label-to-GUID maps, which the label-based
 * helpers read before calling GUID-based natives, so the loaders must run first. An instance only
 * wraps one native pointer with dispose logic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Net;
using Ixtarex.Engine;
using Ixtarex.Templates;
using MonoTouch;

using HANDLE = System.IntPtr;

namespace MonoTouch
{
/// <summary>
/// Marks static methods that are passed to native code as callbacks. The constructor takes the
/// callback's delegate type and stores nothing, so the attribute has its effect only by being
/// present on a method.
/// </summary>
[global::System.AttributeUsage (global::System.AttributeTargets.Method)]
sealed class MonoPInvokeCallbackAttribute : global::System.Attribute {
    public MonoPInvokeCallbackAttribute (global::System.Type type)
    {
    }
}
}

namespace Ixtarex.VSS
{
/// <summary>
/// Combines two roles. The static members form the whole bridge to the native library, and each
/// instance owns one native pointer, set through InitSelf and released through Dispose.
/// </summary>
public class VoxSoundSystemFramework : IDisposable, INativeReference
{
    /// <summary>
    /// Severity values the native side passes to the log callback. Invalid is pinned at -1 and the
    /// rest count upward from Debug = 0 to None = 5. NativeLog maps them onto Logs.LogLevel.
    /// </summary>
    public enum LogLevel
    {
        Invalid = -1,
        Debug,
        Info,
        Warning,
        Error,
        Fatal,
        None
    };

    /// <summary>
    /// Signatures of the callbacks handed to the native library. Each is marshaled as a function
    /// pointer, so parameter types and order here must match what the native side calls.
    /// </summary>
    public delegate void LogFunc(string tag, LogLevel errorLevel, string message);
    /// <summary>
    /// File callbacks pass an opened file around as the opaque pointer that OpenFile returned. The
    /// int results are byte counts or positions, and the managed implementations below choose the
    /// fallback values.
    /// </summary>
    public delegate IntPtr FileSystemOpenFileFunc(string filename, int openMode);
    public delegate void FileSystemCloseFileFunc(IntPtr file);
    public delegate int FileReadFunc(IntPtr file, IntPtr outBuffer, uint readSize);
    public delegate int FileWriteFunc(IntPtr file, IntPtr inBuffer, uint writeSize);
    public delegate int FileSeekFunc(IntPtr file, int offset, int seekMode);
    public delegate int FileTellFunc(IntPtr file);
    public delegate int FileGetSizeFunc(IntPtr file);

    /// <summary>
    /// TCP callbacks also pass listeners and clients as IntPtr, but these are small integer handles
    /// into the static dictionaries, not memory addresses.
    /// </summary>
    public delegate IntPtr TcpListenerCreateFunc();
    public delegate void TcpListenerDestroyFunc(IntPtr tcpListener);
    /// <summary>
    /// The bool result is marshaled as a single byte, so the native side reads one byte and not a
    /// four-byte integer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool TcpListenerListenFunc(IntPtr tcpListener, string host, int port);
    public delegate IntPtr TcpListenerAcceptFunc(IntPtr tcpListener);

    public delegate void TcpClientCloseFunc(IntPtr tcpClient);
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool TcpClientIsConnectedFunc(IntPtr tcpClient);
    public delegate int TcpClientReadFunc(IntPtr tcpClient, IntPtr outBuffer, uint readSize);
    public delegate int TcpClientWriteFunc(IntPtr tcpClient, IntPtr inBuffer, uint writeSize);

    /// <summary>
    /// All 64 bits set, 18446744073709551615 (0xFFFFFFFFFFFFFFFF), from reinterpreting -1 as
    /// unsigned. Outside unchecked, a constant conversion of a negative value is rejected.
    /// </summary>
    public const UInt64		invalidComponentId				= unchecked((UInt64)(-1));

    /// <summary>
    /// Label and GUID maps come in pairs that LoadEditorSetupInfo and LoadEditorBankInfo fill
    /// together. Each load removes an existing key before adding, so the last entry seen wins. If
    /// two items share label X with ids a then b, LabeltoGUID[X] ends as b, while GUIDtoLabel keeps
    /// both a -&gt; X and b -&gt; X.
    /// </summary>
    public static Dictionary<string, string> actorTemplateLabeltoGUID = new Dictionary<string, string>();
    public static Dictionary<string, string> actorTemplateGUIDtoLabel = new Dictionary<string, string>();

    public static Dictionary<string, string> actionLabeltoGUID = new Dictionary<string, string>();
    public static Dictionary<string, string> actionGUIDtoLabel = new Dictionary<string, string>();

    public static Dictionary<string, string> containerLabeltoGUID = new Dictionary<string, string>();
    public static Dictionary<string, string> containerGUIDtoLabel = new Dictionary<string, string>();

    public static Dictionary<string, string> platformProfilesLabeltoGUID = new Dictionary<string, string>();
    public static Dictionary<string, string> platformProfilesGUIDtoLabel = new Dictionary<string, string>();

    /// <summary>
    /// Only LoadEditorSetupInfo fills these, keyed by label. A game parameter without a properties
    /// object, or a state set without a states array, is never stored.
    /// </summary>
    public static Dictionary<string, AudioVariableDefinition> variableDefinitions = new Dictionary<string, AudioVariableDefinition>();
    public static Dictionary<string, AudioStateSetDefinition> stateSetDefinitions = new Dictionary<string, AudioStateSetDefinition>();

    /// <summary>
    /// Context components keyed by their Id. AddContext throws on a duplicate Id because
    /// Dictionary.Add does, and GetContexts hands out this same dictionary.
    /// </summary>
    private static Dictionary<UInt64, AudioContextComponent> audioContextComponents = new Dictionary<UInt64, AudioContextComponent>();

	/// <summary>
	/// The delegate instances live in static fields so they stay reachable for as long as the
	/// native library may call the function pointers made from them. Passing method groups straight
	/// to the register calls would create delegates that nothing holds.
	/// </summary>
	static LogFunc NativeLogDelegate = NativeLog;
	static FileSystemOpenFileFunc   OpenFileDelegate   = OpenFile;
	static FileSystemCloseFileFunc  CloseFileDelegate  = CloseFile;
	static FileReadFunc             FileReadDelegate  = FileRead;
	static FileWriteFunc            FileWriteDelegate = FileWrite;
	static FileSeekFunc             FileSeekDelegate  = FileSeek;
    static FileTellFunc             FileTellDelegate  = FileTell;
    static FileGetSizeFunc          FileGetSizeDelegate  = FileGetSize;

    static TcpListenerCreateFunc    TcpListenerCreateDelegate  = TcpListenerCreate;
    static TcpListenerDestroyFunc   TcpListenerDestroyDelegate = TcpListenerDestroy;
    static TcpListenerListenFunc    TcpListenerListenDelegate  = TcpListenerListen;
    static TcpListenerAcceptFunc    TcpListenerAcceptDelegate  = TcpListenerAccept;
    
    static TcpClientCloseFunc       TcpClientCloseDelegate        = TcpClientClose;
    static TcpClientIsConnectedFunc TcpClientIsConnectedDelegate  = TcpClientIsConnected;
    static TcpClientReadFunc        TcpClientReadDelegate         = TcpClientRead;
    static TcpClientWriteFunc       TcpClientWriteDelegate        = TcpClientWrite;

    /// <summary>
    /// The handle counters start at zero and are incremented before use, so the first listener or
    /// client gets handle 1 and zero can mean failure. Nothing resets them, not even CleanShutdown,
    /// so no handle is reused.
    /// </summary>
    static nint                                       s_tcpClientIdx        = 0;
    static nint                                       s_tcpListnerIdx       = 0;
    /// <summary>
    /// Maps from handle to socket object. A listener slot holds null from TcpListenerCreate until
    /// TcpListenerListen succeeds.
    /// </summary>
    static Dictionary<nint, TcpClient>               s_tcpClientInstances  = new Dictionary<nint, TcpClient>();
    static Dictionary<nint, TcpListener>             s_tcpListenerInstances = new Dictionary<nint, TcpListener>();

    /// <summary>
    /// Threshold that NativeLog checks. It starts at Warning and only SetLogLevel changes it.
    /// </summary>
    static Logs.LogLevel s_currentLogLevel = Logs.LogLevel.Warning;

    /// <summary>
    /// Native pointer owned by this instance. Zero means not yet set or already released, and Self
    /// throws in that state.
    /// </summary>
    [TemplateIgnore(true)]
    private nint self;
    /// <summary>
    /// Set once Dispose2 has run, so later dispose calls return early.
    /// </summary>
    private bool disposed;
    /// <summary>
    /// When false, CloseHandle leaves the native object alone and InitSelf suppresses the
    /// finalizer, so another owner must release the native object.
    /// </summary>
    private bool autoDestroy = true;

    /// <summary>
    /// Raised at most once, from Dispose2 on an explicit dispose and before the native handle is
    /// closed. The finalizer never raises it.
    /// </summary>
    protected event Action Disposing;

#region VSS methods

    /// <summary>
    /// Runs once, on the first use of the type, and hands the callback delegates to the native
    /// library. With the headless argument set, no registration call is made. The boolean results
    /// of the register calls are not checked.
    /// </summary>
    static VoxSoundSystemFramework()
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            RegisterLogCallbacks(NativeLogDelegate);
            RegisterFileSystemCallbacks(OpenFileDelegate,
                                        CloseFileDelegate,
                                        FileReadDelegate,
                                        FileWriteDelegate,
                                        FileSeekDelegate,
                                        FileTellDelegate,
                                        FileGetSizeDelegate);
            RegisterTcpSocketCallbacks(TcpListenerCreateDelegate,
                                        TcpListenerDestroyDelegate,
                                        TcpListenerListenDelegate,
                                        TcpListenerAcceptDelegate,
                                        TcpClientCloseDelegate,
                                        TcpClientIsConnectedDelegate,
                                        TcpClientReadDelegate,
                                        TcpClientWriteDelegate);
        }
    }

    /// <summary>
    /// Calls native Shutdown first, then stops every listener and closes every client, and clears
    /// both maps. Handles issued earlier no longer resolve afterwards, so any later callback with
    /// them takes its exception path. Headless mode does nothing here.
    /// </summary>
    public static void CleanShutdown()
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            Shutdown();

            foreach (var instance in s_tcpListenerInstances)
            {
                // Slots still holding the null placeholder from TcpListenerCreate are skipped.
                if (instance.Value != null) instance.Value.Stop();
            }

            s_tcpListenerInstances.Clear();

            foreach (var instance in s_tcpClientInstances)
            {
                if (instance.Value != null) instance.Value.Close();
            }

            s_tcpClientInstances.Clear();
        }
    }

    /// <summary>
    /// Pins both out variables and passes their addresses, so the native call writes the new
    /// context ID and global actor ID straight into them. The int return is the native status,
    /// passed through unchanged.
    /// </summary>
    public static int CreateContext(out ulong outContextID, out ulong outGlobalActorID)
    {
        unsafe
        {
            fixed (ulong* pCtxId = &outContextID)
            {
                fixed (ulong* pActorId = &outGlobalActorID)
                {
                    return CreateContext_private((nint)pCtxId, (nint)pActorId);
                }
            }
        }
    }

    public static void DestroyContext(ulong contextID)
    {
        DestroyContext_private(contextID);
    }

    /// <summary>
    /// Registers the component under its own Id. A second component with the same Id raises
    /// ArgumentException and leaves the first in place.
    /// </summary>
    public static void AddContext(AudioContextComponent audioContextComponent)
    {
        audioContextComponents.Add(audioContextComponent.Id, audioContextComponent);
    }

    /// <summary>
    /// Removing an Id that is not present does nothing.
    /// </summary>
    public static void RemoveContext(UInt64 audioContextComponentId)
    {
        audioContextComponents.Remove(audioContextComponentId);
    }

    /// <summary>
    /// Returns the live dictionary, not a copy. Callers see later Add and Remove calls, and any
    /// change they make applies here too.
    /// </summary>
    public static Dictionary<UInt64, AudioContextComponent> GetContexts()
    {
        return audioContextComponents;
    }

    /// <summary>
    /// Same pinning pattern as CreateContext: the native side fills outListenerID through the
    /// passed address, and its status code is returned.
    /// </summary>
    public static int CreateListener(out UInt64 outListenerID, UInt64 inContextId)
    {
        unsafe
        {
            fixed (ulong* pCtxId = &outListenerID)
            {
                return CreateListener_private((nint)pCtxId, inContextId);
            }
        }
    }

    public static void DestroyListener(UInt64 listenerID)
    {
        DestroyListener_private(listenerID);
    }

    /// <summary>
    /// Reads the editor's setup JSON and fills game parameter definitions, platform profiles, state
    /// sets, actor templates and actions. Nothing happens when headless or when the file does not
    /// exist. The top-level token is expected to be an array whose element at index 1 is the object
    /// holding named sections. Any section that object lacks is skipped.
    /// </summary>
    public static void LoadEditorSetupInfo(string setupBankFileName)
    {
        if(GameApplication.Instance.Args.Headless)
        {
            return;
        }

        if (!TalrolinStream.Exists(setupBankFileName))
        {
            return;
        }

        // Both using blocks close the readers whether parsing finishes or throws.
        using (var reader = new System.IO.StreamReader(AssetStream.OpenRead(setupBankFileName)))
        using (var jsonReader = new Newtonsoft.Json.JsonTextReader(reader))
        {
            var root = Newtonsoft.Json.Linq.JToken.ReadFrom(jsonReader) as Newtonsoft.Json.Linq.JArray;

            // Index 1 of the top-level array holds the section object. Element 0 is not read.
            var jsonRoot = root[1] as Newtonsoft.Json.Linq.JObject;
            // Reused for every TryGetValue below. Each foreach evaluates its collection once at
            // the start, so overwriting this variable inside a loop body does not change which
            // array is being walked.
            Newtonsoft.Json.Linq.JToken jsonSection;

            if (jsonRoot.TryGetValue("game_parameters", out jsonSection))
            {
                foreach (var item in jsonSection as Newtonsoft.Json.Linq.JArray)
                {
                    var jsonGameParameter = item as Newtonsoft.Json.Linq.JObject;
                    // Default, Maximum and Minimum keep the values AudioVariableDefinition starts
                    // with when properties lacks the matching key.
                    var gameParameter = new AudioVariableDefinition();

                    {
                        gameParameter.Label = (string)jsonGameParameter["label"];

                        if (jsonGameParameter.TryGetValue("properties", out jsonSection))
                        {
                            var jsonGameParameterProperties = jsonSection as Newtonsoft.Json.Linq.JObject;

                            if (jsonGameParameterProperties.TryGetValue("default_value", out jsonSection))
                            {
                                // Convert.ToSingle takes integer or fractional JSON numbers alike,
                                // so a default_value of 100 becomes 100.0f.
                                gameParameter.Default = Convert.ToSingle(jsonSection);
                            }
                            if (jsonGameParameterProperties.TryGetValue("max_value", out jsonSection))
                            {
                                gameParameter.Maximum = Convert.ToSingle(jsonSection);
                            }
                            if (jsonGameParameterProperties.TryGetValue("min_value", out jsonSection))
                            {
                                gameParameter.Minimum = Convert.ToSingle(jsonSection);
                            }

                            // Remove and then Add replaces a definition with the same label
                            // instead of throwing, so reloading the file or repeating a label
                            // overwrites. The definition is stored only inside the properties
                            // branch.
                            variableDefinitions.Remove(gameParameter.Label);
                            variableDefinitions.Add(gameParameter.Label, gameParameter);
                        }
                    }
                }
            }

            // Platforms
            if (jsonRoot.TryGetValue("platforms", out jsonSection))
            {
                foreach (var item in jsonSection as Newtonsoft.Json.Linq.JArray)
                {
                    // Each platform entry supplies label and id. Both directions are updated with
                    // the same remove-then-add replacement as the other maps.
                    var label = (string)item["label"];
                    var guid = (string)item["id"];

                    platformProfilesLabeltoGUID.Remove(label);
                    platformProfilesLabeltoGUID.Add(label, guid);
                    platformProfilesGUIDtoLabel.Remove(guid);
                    platformProfilesGUIDtoLabel.Add(guid, label);
                }
            }

            // State sets
            if (jsonRoot.TryGetValue("state_sets", out jsonSection))
            {
                foreach (var item in jsonSection as Newtonsoft.Json.Linq.JArray)
                {
                    var jsonStateSet = item as Newtonsoft.Json.Linq.JObject;
                    var stateSet = new AudioStateSetDefinition();

                    stateSet.Label = (string)jsonStateSet["label"];

                    if (jsonStateSet.TryGetValue("states", out jsonSection))
                    {
                        var jsonStates = jsonSection as Newtonsoft.Json.Linq.JArray;
                        // The states list is created only when the set has a states array. State
                        // order follows the JSON array.
                        stateSet.States = new List<string>();
                        foreach (var subItem in jsonStates)
                        {
                            // Only each state's label is kept, as a plain string.
                            var state = ((Newtonsoft.Json.Linq.JObject)subItem).GetValue("label").ToObject<string>();
                            stateSet.States.Add(state);
                        }

                        // The set is stored only inside this branch, so a set without a states
                        // array is dropped. A set with an empty array is stored with an empty
                        // list.
                        stateSetDefinitions.Remove(stateSet.Label);
                        stateSetDefinitions.Add(stateSet.Label, stateSet);
                    }
                }
            }

            // Create labels
            if (jsonRoot.TryGetValue("actor_templates", out jsonSection))
            {
                foreach (var item in jsonSection as Newtonsoft.Json.Linq.JArray)
                {
                    // Actor templates from the setup file land in the same maps that bank files
                    // later extend or overwrite.
                    var label = (string)item["label"];
                    var guid = (string)item["id"];

                    actorTemplateLabeltoGUID.Remove(label);
                    actorTemplateLabeltoGUID.Add(label, guid);
                    actorTemplateGUIDtoLabel.Remove(guid);
                    actorTemplateGUIDtoLabel.Add(guid, label);
                }
            }

            if (jsonRoot.TryGetValue("actions", out jsonSection))
            {
                foreach (var item in jsonSection as Newtonsoft.Json.Linq.JArray)
                {
                    var label = (string)item["label"];
                    var guid = (string)item["id"];

                    actionLabeltoGUID.Remove(label);
                    actionLabeltoGUID.Add(label, guid);
                    actionGUIDtoLabel.Remove(guid);
                    actionGUIDtoLabel.Add(guid, label);
                }
            }
        }
    }

    /// <summary>
    /// Reads a bank's editor JSON, expecting the same layout and applying the same guards as
    /// LoadEditorSetupInfo. It fills only the actor template, action and container maps. Entries
    /// are never cleared here, so loading several banks accumulates their labels, and later banks
    /// win on clashes.
    /// </summary>
    public static void LoadEditorBankInfo(string bankFileName)
    {
        if (GameApplication.Instance.Args.Headless)
        {
            return;
        }

        if (!TalrolinStream.Exists(bankFileName))
        {
            return;
        }

        using (var reader = new System.IO.StreamReader(AssetStream.OpenRead(bankFileName)))
        using (var jsonReader = new Newtonsoft.Json.JsonTextReader(reader))
        {
            var root = Newtonsoft.Json.Linq.JToken.ReadFrom(jsonReader) as Newtonsoft.Json.Linq.JArray;

            var jsonRoot = root[1] as Newtonsoft.Json.Linq.JObject;
            Newtonsoft.Json.Linq.JToken jsonSection;

            // Create labels
            if (jsonRoot.TryGetValue("actor_templates", out jsonSection))
            {
                foreach (var item in jsonSection as Newtonsoft.Json.Linq.JArray)
                {
                    var label = (string)item["label"];
                    var guid = (string)item["id"];

                    actorTemplateLabeltoGUID.Remove(label);
                    actorTemplateLabeltoGUID.Add(label, guid);
                    actorTemplateGUIDtoLabel.Remove(guid);
                    actorTemplateGUIDtoLabel.Add(guid, label);
                }
            }

            if (jsonRoot.TryGetValue("actions", out jsonSection))
            {
                foreach (var item in jsonSection as Newtonsoft.Json.Linq.JArray)
                {
                    var label = (string)item["label"];
                    var guid = (string)item["id"];

                    actionLabeltoGUID.Remove(label);
                    actionLabeltoGUID.Add(label, guid);
                    actionGUIDtoLabel.Remove(guid);
                    actionGUIDtoLabel.Add(guid, label);
                }
            }

            // Only bank files supply containers. GetGUIDFromLabel checks this map before actions
            // and actor templates.
            if (jsonRoot.TryGetValue("containers", out jsonSection))
            {
                foreach (var item in jsonSection as Newtonsoft.Json.Linq.JArray)
                {
                    var label = (string)item["label"];
                    var guid = (string)item["id"];

                    containerLabeltoGUID.Remove(label);
                    containerLabeltoGUID.Add(label, guid);
                    containerGUIDtoLabel.Remove(guid);
                    containerGUIDtoLabel.Add(guid, label);
                }
            }
        }
    }

    /// <summary>
    /// Name of the audio folder that GetAudioResourcesRootFullPath appends to the data path.
    /// </summary>
    internal static string GetAudioResourcesRootName()
    {
        return "Audio";
    }

    /// <summary>
    /// Joins the file system's data path and the audio folder name with a forward slash: a data
    /// path of /data gives /data/Audio. Returns null when headless or when the data path is null or
    /// empty.
    /// </summary>
    internal static string GetAudioResourcesRootFullPath()
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            string root = GameApplication.Instance.GetSystem<FileSystemManager>().DataPath;

            if (!String.IsNullOrEmpty(root))
            {
                return root + "/" + GetAudioResourcesRootName();
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the text after the last forward slash or backslash. For a/b\c.wav the split gives a,
    /// b and c.wav, so the result is c.wav. A path without separators comes back whole, and a path
    /// ending in a separator gives an empty string. Returns null when headless or when path is
    /// null.
    /// </summary>
    internal static string ExtractFileNameFromPath(string path)
    {
        if (GameApplication.Instance.Args.Headless)
        {
            return null;
        }
        if (path == null)
        {
            return null;
        }

        char[] separators = { '/', '\\' };
        var splitted = path.Split(separators);
        var count = splitted.GetLength(0);
        var lastItem = (count - 1);

        return splitted[lastItem];
    }

    /// <summary>
    /// Resolves the label through GetGUIDFromLabel and calls the native function with the GUID.
    /// Returns false without a native call when headless or when no map holds the label.
    /// </summary>
    public static bool AddVssExposedInternalParameters(UInt64 inContactID, string targetObjectLabel,ulong inParametersMask)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            string guid = GetGUIDFromLabel(targetObjectLabel);
            if (!String.IsNullOrEmpty(guid))
            {
                return AddExposedInternalParameters(inContactID, guid, inParametersMask);
            }
        }

        return false;

    }
    /// <summary>
    /// Same label lookup as AddVssExposedInternalParameters. An unknown label returns false without
    /// a native call.
    /// </summary>
    public static bool RemoveVssExposedInternalParameters(UInt64 inContactID, string targetObjectLabel,ulong inParametersMask)
    {
        string guid = GetGUIDFromLabel(targetObjectLabel);
        if (!String.IsNullOrEmpty(guid))
        {
            return RemoveExposedInternalParameters(inContactID, guid, inParametersMask);
        }
        return false;
    }

    /// <summary>
    /// outValue is -1.0 unless the native call reports success, in which case it receives the value
    /// the native side wrote.
    /// </summary>
    public static bool GetVssInternalParameterValue(UInt64 inContactID, string targetObjectLabel, UInt64 parameterId, out float outValue)
    {
        outValue = -1.0f;

        string guid = GetGUIDFromLabel(targetObjectLabel);
        if (!String.IsNullOrEmpty(guid))
        {
            unsafe
            {
                // The native side writes through a pointer to this stack copy. It is copied to the
                // out parameter only on success, so a failing call leaves -1.0.
                var outValueTemp = outValue;
                var result = GetExposedInternalParameterValue(inContactID, guid, parameterId, (nint)(&outValueTemp));

                if (result)
                {
                    outValue = outValueTemp;
                }

                return result;
            }
        }

        return false;
    }

    /// <summary>
    /// Starts the action at a point within a context. If the label is missing from
    /// actionLabeltoGUID, or the headless argument is set, nothing happens. The native result is
    /// dropped.
    /// </summary>
    public static void StartVssAction(string actionLabel, float x, float y,float z, ulong contextId)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            if (actionLabeltoGUID.ContainsKey(actionLabel))
            {
                VoxSoundSystemFramework.StartAction(actionLabeltoGUID[actionLabel], x, y, z, contextId);
            }
        }
    }

    /// <summary>
    /// Searches containers first, then actions, then actor templates, so a label present in more
    /// than one map resolves to the container's GUID. Returns null when no map has it.
    /// </summary>
    private static string GetGUIDFromLabel(string label)
    {
        if (containerLabeltoGUID.ContainsKey(label))
        {
            return containerLabeltoGUID[label];
        }
        else if (actionLabeltoGUID.ContainsKey(label))
        {
            return actionLabeltoGUID[label];
        }
        else if (actorTemplateLabeltoGUID.ContainsKey(label))
        {
            return actorTemplateLabeltoGUID[label];
        }

        return null;
    }

    /// <summary>
    /// Each of these three helpers starts the action with the given label on an actor, through
    /// StartActionFromLabel. The label must already be in actionLabeltoGUID from a loaded setup or
    /// bank file, or nothing happens.
    /// </summary>
    public static void StopAllContainers(ulong actorId)
    {
        StartActionFromLabel("$stop_all_containers", actorId);
    }

    public static void PauseMasterBus(ulong actorId)
    {
        StartActionFromLabel("$pause_master_bus", actorId);
    }

    public static void ResumeMasterBus(ulong actorId)
    {
        StartActionFromLabel("$resume_master_bus", actorId);
    }

    /// <summary>
    /// An unloaded label makes the dictionary indexer throw KeyNotFoundException. The exception is
    /// caught, so the call does nothing. The native start result is discarded.
    /// </summary>
    private static void StartActionFromLabel(string actionLabel, UInt64 actorId)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            try
            {
                StartAction(actionLabeltoGUID[actionLabel], actorId);
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {

            }
        }
    }

#endregion

    /// <summary>
    /// Receives native log lines and forwards them to Ixtarex.Log. With the threshold at None
    /// nothing is logged. Otherwise each native level maps to the Logs.LogLevel of the same name,
    /// and Invalid or None fall through to the Info default.
    /// </summary>
    [MonoPInvokeCallback(typeof(LogFunc))]
    static void NativeLog(string category, LogLevel errorLevel, string log)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            if (s_currentLogLevel == Logs.LogLevel.None)
                return;

            var vsslogLevel = Logs.LogLevel.Info;

            switch(errorLevel)
            {
                case LogLevel.Debug:
                    vsslogLevel = Logs.LogLevel.Debug;
                    break;
                case LogLevel.Info:
                    vsslogLevel = Logs.LogLevel.Info;
                    break;
                case LogLevel.Warning:
                    vsslogLevel = Logs.LogLevel.Warning;
                    break;
                case LogLevel.Fatal:
                    vsslogLevel = Logs.LogLevel.Fatal;
                    break;
                case LogLevel.Error:
                    vsslogLevel = Logs.LogLevel.Error;
                    break;
            }

            // Logged only when the threshold compares greater than or equal to the mapped level
            // under the ordering of Logs.LogLevel.
            if (s_currentLogLevel >= vsslogLevel)
             Ixtarex.Log.AddEntry(vsslogLevel, log, category);
        }
    }

    public static Logs.LogLevel GetLogLevel()
    {
        return s_currentLogLevel;
    }

    /// <summary>
    /// Ignored when the headless argument is set, so the threshold keeps its previous value.
    /// </summary>
    public static void SetLogLevel(Logs.LogLevel errorLevel)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            s_currentLogLevel = errorLevel;
        }
    }
	
	/// <summary>
	/// The file callbacks call NativeFileSystem and NativeFile. When headless they skip those calls
	/// and return fixed values: a zero handle here, zero for read, write and size, and -1 for seek
	/// and tell.
	/// </summary>
	[MonoPInvokeCallback(typeof(FileSystemOpenFileFunc))]
    static IntPtr OpenFile(string filename, int openMode)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            return NativeFileSystem.OpenFile(filename, openMode);
        }

        return IntPtr.Zero;
    }
	
	/// <summary>
	/// When headless, the close request is ignored.
	/// </summary>
	[MonoPInvokeCallback(typeof(FileSystemCloseFileFunc))]
    static void CloseFile(IntPtr file)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            NativeFileSystem.CloseFile(file);
        }
    }

	/// <summary>
	/// Returns what NativeFile.Read returns when asked for up to size bytes into the native buffer.
	/// </summary>
	[MonoPInvokeCallback(typeof(FileReadFunc))]
    static int FileRead(IntPtr file, IntPtr buffer, uint size)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            return NativeFile.Read(file, buffer, size);
        }

        return 0;
    }

	[MonoPInvokeCallback(typeof(FileWriteFunc))]
    static int FileWrite(IntPtr file, IntPtr buffer, uint size)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            return NativeFile.Write(file, buffer, size);
        }

        return 0;
    }

	/// <summary>
	/// Passes offset and seekMode through unchanged, so their meaning is whatever NativeFile.Seek
	/// defines.
	/// </summary>
	[MonoPInvokeCallback(typeof(FileSeekFunc))]
    static int FileSeek(IntPtr file, int offset, int seekMode)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            return NativeFile.Seek(file, offset, seekMode);
        }

        return -1;
    }

	[MonoPInvokeCallback(typeof(FileTellFunc))]
    static int FileTell(IntPtr file)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            return NativeFile.Tell(file);
        }

        return -1;
    }

	/// <summary>
	/// The size comes back as int, as the native signature expects.
	/// </summary>
	[MonoPInvokeCallback(typeof(FileGetSizeFunc))]
    static int FileGetSize(IntPtr file)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            return NativeFile.GetSize(file);
        }

        return 0;
    }


    /// <summary>
    /// Hands out a new handle and reserves a null slot for it; TcpListenerListen builds the real
    /// TcpListener later. The first call returns 1 and the next returns 2. When headless it returns
    /// zero and reserves nothing.
    /// </summary>
    [MonoPInvokeCallback(typeof(TcpListenerCreateFunc))]
    static IntPtr TcpListenerCreate()
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            s_tcpListnerIdx++;
            s_tcpListenerInstances[s_tcpListnerIdx] = null;
            return s_tcpListnerIdx;
        }

        return IntPtr.Zero;
    }

    /// <summary>
    /// Stops the listener if one was started, then removes the slot. An unknown handle makes the
    /// indexer throw, and the exception is swallowed, so destroying a handle twice has no effect.
    /// </summary>
    [MonoPInvokeCallback(typeof(TcpListenerDestroyFunc))]
    static void TcpListenerDestroy(IntPtr tcpListener)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            try
            {
                TcpListener listnerInstance = s_tcpListenerInstances[tcpListener];

                if (listnerInstance != null) listnerInstance.Stop();

                s_tcpListenerInstances.Remove(tcpListener);
            }
            catch (System.Exception)
            {
            }
        }
    }

    [MonoPInvokeCallback(typeof(TcpListenerListenFunc))]
    static Boolean TcpListenerListen(IntPtr tcpListener, string host, int port)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            TcpListener instance = s_tcpListenerInstances[tcpListener];
            try
            {
                if (host == "0.0.0.0")
                {
                    instance = new TcpListener(IPAddress.Any, port);
                }
                else
                {
                    instance = new TcpListener(Dns.GetHostEntry(host).AddressList[0], port);
                }

                if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.GameCore)
                {
                    instance.Server.SetSocketOption(
                        System.Net.Sockets.SocketOptionLevel.Socket,
                        System.Net.Sockets.SocketOptionName.IpTimeToLive, 1);
                }

                instance.Start();
                s_tcpListenerInstances[tcpListener] = instance;
                return true;
            }
            catch (System.Exception)
            {
            }
        }

        return false;
    }

    /// <summary>
    /// Polls without blocking. Pending is checked first, and only then is a client accepted and
    /// stored under a new handle: 1 first, then 2, and so on. No pending connection, an unknown
    /// handle, or a null slot from a listener that never started all return zero.
    /// </summary>
    [MonoPInvokeCallback(typeof(TcpListenerAcceptFunc))]
    static IntPtr TcpListenerAccept(IntPtr tcpListener)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            try
            {
                TcpListener listnerInstance = s_tcpListenerInstances[tcpListener];

                if (listnerInstance.Pending())
                {
                    s_tcpClientIdx++;
                    s_tcpClientInstances[s_tcpClientIdx] = listnerInstance.AcceptTcpClient();
                    return s_tcpClientIdx;
                }
            }
            catch (System.Exception)
            {
            }
        }

        return IntPtr.Zero;
    }

    /// <summary>
    /// Closes the client and removes its handle. An unknown handle is ignored through the swallowed
    /// exception.
    /// </summary>
    [MonoPInvokeCallback(typeof(TcpClientCloseFunc))]
    static void TcpClientClose(HANDLE tcpClient)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            try
            {
                TcpClient clientInstance = s_tcpClientInstances[tcpClient];
                clientInstance.Close();
                s_tcpClientInstances.Remove(tcpClient);
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Reports the client's Connected flag. An unknown handle gives false.
    /// </summary>
    [MonoPInvokeCallback(typeof(TcpClientIsConnectedFunc))]
    static Boolean TcpClientIsConnected(HANDLE tcpClient)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            try
            {
                TcpClient clientInstance = s_tcpClientInstances[tcpClient];
                return clientInstance.Connected;
            }
            catch (System.Exception)
            {
            }
        }

        return false;
    }

    /// <summary>
    /// Reads up to readSize bytes into a new managed buffer, copies exactly the bytes received into
    /// the native buffer, and returns that count. The stream read blocks until data arrives, may
    /// return fewer bytes than asked, and returns 0 once the peer has closed. Any exception,
    /// including an unknown handle, gives -1.
    /// </summary>
    [MonoPInvokeCallback(typeof(TcpClientReadFunc))]
    static Int32 TcpClientRead(IntPtr tcpClient, IntPtr outBuffer, uint readSize)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            try
            {
                TcpClient clientInstance = s_tcpClientInstances[tcpClient];

                Byte[] buffer = new Byte[readSize];

                Int32 length = clientInstance.GetStream().Read(buffer, 0, (int)readSize);

                Marshal.Copy(buffer, 0, outBuffer, length);

                return length;
            }
            catch (System.Exception)
            {
            }
        }

        return -1;
    }

    /// <summary>
    /// Copies writeSize bytes out of the native buffer, writes them all to the stream and returns
    /// writeSize. A writeSize of 512 copies 512 bytes and returns 512. Any failure gives -1.
    /// </summary>
    [MonoPInvokeCallback(typeof(TcpClientWriteFunc))]
    static Int32 TcpClientWrite(IntPtr tcpClient, IntPtr inBuffer, uint writeSize)
    {
        if (!GameApplication.Instance.Args.Headless)
        {
            try
            {
                TcpClient clientInstance = s_tcpClientInstances[tcpClient];

                Byte[] buffer = new Byte[writeSize];

                Marshal.Copy(inBuffer, buffer, 0, (int)writeSize);

                clientInstance.GetStream().Write(buffer, 0, (int)writeSize);

                return (int)writeSize;
            }
            catch (System.Exception)
            {
            }
        }

        return -1;
    }

#region Native reference

    /// <summary>
    /// Throws ObjectDisposedException when no pointer is held, so callers get an exception instead
    /// of a zero pointer.
    /// </summary>
    [TemplateIgnore(true)]
    nint INativeReference.Self
    {
        get
        {
            if (self == IntPtr.Zero)
            {
                throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
            }

            return self;
        }
    }

    /// <summary>
    /// Stores the native pointer. With autoDestroy false this instance does not own the pointer, so
    /// the finalizer is suppressed and CloseHandle will not destruct it.
    /// </summary>
    protected void InitSelf(nint _self, bool autoDestroy = true)
    {
        self = _self;
        this.autoDestroy = autoDestroy;

        if (!autoDestroy)
        {
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Destructs the native object only when a pointer is held and this instance owns it, then
    /// zeroes the pointer so a second call does nothing.
    /// </summary>
    private void CloseHandle()
    {
        if (self != IntPtr.Zero && autoDestroy)
        {
            VoxSoundSystemFramework_Destruct(self);
            self = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Runs the disposing path and suppresses the finalizer, so a disposed object never prints the
    /// warning.
    /// </summary>
    void IDisposable.Dispose()
    {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Public entry point that goes through the explicit interface implementation, so both paths
    /// share one body.
    /// </summary>
    public void Dispose()
    {
        ((IDisposable)this).Dispose();
    }

    /// <summary>
    /// The disposed flag makes repeated calls return early. The Disposing event fires only on the
    /// explicit path, before CloseHandle releases the native object.
    /// </summary>
    protected virtual void Dispose2(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            Disposing?.Invoke();
        }

        CloseHandle();
        disposed = true;
    }

    /// <summary>
    /// Runs only for instances that were neither disposed nor initialized with autoDestroy false.
    /// It writes the warning and does not call Dispose2.
    /// </summary>
    ~VoxSoundSystemFramework()
    {
        Console.WriteLine("WARNING: Object of type VoxSoundSystemFramework was not disposed");
    }

#endregion

#region Native bindings

    /// <summary>
    /// Wrappers in this region forward to the imports below. The ones that take strings follow the
    /// single pattern described at LoadDataBank.
    /// </summary>
    public static void Commit()
    {
        VoxSoundSystemFramework_Commit();
    }

    /// <summary>
    /// Returns the native success flag. The delegate passed must stay referenced after the call, as
    /// the static fields in this class keep theirs.
    /// </summary>
    public static bool RegisterLogCallbacks(LogFunc logFunc)
    {
        return VoxSoundSystemFramework_RegisterLogCallbacks(logFunc);
    }

    public static bool RegisterFileSystemCallbacks(FileSystemOpenFileFunc fileSystemOpenFileFunc,
                                                   FileSystemCloseFileFunc fileSystemCloseFileFunc,
                                                   FileReadFunc fileReadFunc,
                                                   FileWriteFunc fileWriteFunc,
                                                   FileSeekFunc fileSeekFunc,
                                                   FileTellFunc fileTellFunc,
                                                   FileGetSizeFunc fileGetSizeFunc)
    {
        return VoxSoundSystemFramework_RegisterFileSystemCallbacks(fileSystemOpenFileFunc,
                                                                   fileSystemCloseFileFunc,
                                                                   fileReadFunc,
                                                                   fileWriteFunc,
                                                                   fileSeekFunc,
                                                                   fileTellFunc,
                                                                   fileGetSizeFunc);
    }

    public static bool RegisterTcpSocketCallbacks(TcpListenerCreateFunc tcpListenerCreateFunc,
                                                  TcpListenerDestroyFunc tcpListenerDestroyFunc,
                                                  TcpListenerListenFunc tcpListenerListenFunc,
                                                  TcpListenerAcceptFunc tcpListenerAcceptFunc,
                                                  TcpClientCloseFunc tcpClientCloseFunc,
                                                  TcpClientIsConnectedFunc tcpClientIsConnectedFunc,
                                                  TcpClientReadFunc tcpClientReadFunc,
                                                  TcpClientWriteFunc tcpClientWriteFunc)
    {
        return VoxSoundSystemFramework_RegisterTcpSocketCallbacks(tcpListenerCreateFunc,
                                                                  tcpListenerDestroyFunc,
                                                                  tcpListenerListenFunc,
                                                                  tcpListenerAcceptFunc,
                                                                  tcpClientCloseFunc,
                                                                  tcpClientIsConnectedFunc,
                                                                  tcpClientReadFunc,
                                                                  tcpClientWriteFunc);
    }

    /// <summary>
    /// The flag crosses to native code as a single byte.
    /// </summary>
    public static void SetEnabled([MarshalAs(UnmanagedType.U1)] bool enabled)
    {
        VoxSoundSystemFramework_SetEnabled(enabled);
    }

    public static void Initialize()
    {
        VoxSoundSystemFramework_Initialize();
    }

    public static int InitializeVss()
    {
        return VoxSoundSystemFramework_InitializeVss();
    }

    public static void Shutdown()
    {
        VoxSoundSystemFramework_Shutdown();
    }

    public static void SetAndroidJavaVM(nint javaVM)
    {
        VoxSoundSystemFramework_SetAndroidJavaVM(javaVM);
    }

    public static void SetAndroidMainActivity(nint androidMainActivity)
    {
        VoxSoundSystemFramework_SetAndroidMainActivity(androidMainActivity);
    }

    /// <summary>
    /// String pattern: UTF8StringMarshaler turns the path into a native buffer. If that buffer is
    /// non-zero, the string is replaced by an ANSI re-read of it, and the import marshals that
    /// replacement. The buffer is released after the call, and CleanUpNativeData is called even
    /// when the buffer is zero. Returns the uint that UnloadDataBank accepts.
    /// </summary>
    public static uint LoadDataBank(string inBankFilePath)
    {
        nint nativePath = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inBankFilePath);
        if (nativePath != IntPtr.Zero) inBankFilePath = Marshal.PtrToStringAnsi(nativePath);

        uint result = VoxSoundSystemFramework_LoadDataBank(inBankFilePath);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativePath);
        return result;
    }

    public static void UnloadDataBank(uint inDataBank)
    {
        VoxSoundSystemFramework_UnloadDataBank(inDataBank);
    }

    /// <summary>
    /// Protected so that outside code goes through CreateContext, which supplies pinned addresses.
    /// Both nint values must point to writable 64-bit slots.
    /// </summary>
    protected static int CreateContext_private(nint outContextID, nint outGlobalActorID)
    {
        return VoxSoundSystemFramework_CreateContext_private(outContextID, outGlobalActorID);
    }

    protected static void DestroyContext_private(ulong inContextID)
    {
        VoxSoundSystemFramework_DestroyContext_private(inContextID);
    }

    /// <summary>
    /// Starts an action by GUID on an actor. The action maps supply GUIDs for labels. Returns the
    /// native ulong result unchanged.
    /// </summary>
    public static ulong StartAction(string inActionGUID, ulong inActorID)
    {
        nint nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActionGUID);
        if (nativeGuid != IntPtr.Zero) inActionGUID = Marshal.PtrToStringAnsi(nativeGuid);

        ulong result = VoxSoundSystemFramework_StartAction(inActionGUID, inActorID);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
        return result;
    }

    /// <summary>
    /// Overload that starts the action at a point within a context instead of on an actor.
    /// </summary>
    public static ulong StartAction(string inActionGUID, float x, float y, float z, ulong inContextID)
    {
        nint nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActionGUID);
        if (nativeGuid != IntPtr.Zero) inActionGUID = Marshal.PtrToStringAnsi(nativeGuid);

        ulong result = VoxSoundSystemFramework_StartAction0(inActionGUID, x, y, z, inContextID);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
        return result;
    }

    /// <summary>
    /// The CreateActor overloads pick one of four imports: context only, template GUID, label, or
    /// both. Each string argument uses the LoadDataBank conversion pattern.
    /// </summary>
    public static ulong CreateActor(ulong inContextID)
    {
        return VoxSoundSystemFramework_CreateActor(inContextID);
    }

    public static ulong CreateActor(string inActorTemplateGUID, ulong inContextID)
    {
        nint nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActorTemplateGUID);
        if (nativeGuid != IntPtr.Zero) inActorTemplateGUID = Marshal.PtrToStringAnsi(nativeGuid);

        ulong result = VoxSoundSystemFramework_CreateActor0(inActorTemplateGUID, inContextID);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
        return result;
    }

    public static ulong CreateActor(ulong inContextID, string inActorLabel)
    {
        nint nativeLabel = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActorLabel);
        if (nativeLabel != IntPtr.Zero) inActorLabel = Marshal.PtrToStringAnsi(nativeLabel);

        ulong result = VoxSoundSystemFramework_CreateActor1(inContextID, inActorLabel);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeLabel);
        return result;
    }

    /// <summary>
    /// Two buffers are allocated, one for each string, and both are released after the native call.
    /// </summary>
    public static ulong CreateActor(string inActorTemplateGUID, ulong inContextID, string inActorLabel)
    {
        nint nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActorTemplateGUID);
        if (nativeGuid != IntPtr.Zero) inActorTemplateGUID = Marshal.PtrToStringAnsi(nativeGuid);
        nint nativeLabel = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActorLabel);
        if (nativeLabel != IntPtr.Zero) inActorLabel = Marshal.PtrToStringAnsi(nativeLabel);

        ulong result = VoxSoundSystemFramework_CreateActor2(inActorTemplateGUID, inContextID, inActorLabel);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeLabel);
        return result;
    }

    /// <summary>
    /// The remaining actor calls take the id a CreateActor overload returned.
    /// </summary>
    public static void DestroyActor(ulong inActorId)
    {
        VoxSoundSystemFramework_DestroyActor(inActorId);
    }

    public static void SetActorPosition(ulong inActorID, float x, float y, float z)
    {
        VoxSoundSystemFramework_SetActorPosition(inActorID, x, y, z);
    }

    public static void SetActorDirection(ulong inActorID, float x, float y, float z)
    {
        VoxSoundSystemFramework_SetActorDirection(inActorID, x, y, z);
    }

    public static void SetActorVelocity(ulong inActorID, float x, float y, float z)
    {
        VoxSoundSystemFramework_SetActorVelocity(inActorID, x, y, z);
    }

    /// <summary>
    /// Same contract as CreateContext_private: outListenerID must be the address of a writable
    /// 64-bit slot, as CreateListener provides.
    /// </summary>
    protected static int CreateListener_private(nint outListenerID, ulong inContextId)
    {
        return VoxSoundSystemFramework_CreateListener_private(outListenerID, inContextId);
    }

    protected static void DestroyListener_private(ulong inListenerId)
    {
        VoxSoundSystemFramework_DestroyListener_private(inListenerId);
    }

    public static void SetListenerPosition(ulong inListenerID, float x, float y, float z)
    {
        VoxSoundSystemFramework_SetListenerPosition(inListenerID, x, y, z);
    }

    /// <summary>
    /// Orientation is given as a front vector and an up vector, three components each, in that
    /// order.
    /// </summary>
    public static void SetListenerOrientation(ulong inListenerID, float front_x, float front_y, float front_z, float up_x, float up_y, float up_z)
    {
        VoxSoundSystemFramework_SetListenerOrientation(inListenerID, front_x, front_y, front_z, up_x, up_y, up_z);
    }

    public static void SetListenerVelocity(ulong inListenerID, float x, float y, float z)
    {
        VoxSoundSystemFramework_SetListenerVelocity(inListenerID, x, y, z);
    }

    /// <summary>
    /// The SetVariable overloads pick one of six imports by key kind (uint id or name) and value
    /// kind (int, float or string). String keys and values use the LoadDataBank conversion pattern.
    /// </summary>
    public static void SetVariable(uint inVariableId, int inIntValue, ulong objectId)
    {
        VoxSoundSystemFramework_SetVariable(inVariableId, inIntValue, objectId);
    }

    public static void SetVariable(uint inVariableId, float inFloatValue, ulong objectId)
    {
        VoxSoundSystemFramework_SetVariable0(inVariableId, inFloatValue, objectId);
    }

    public static void SetVariable(uint inVariableId, string inStringValue, ulong objectId)
    {
        nint nativeValue = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inStringValue);
        if (nativeValue != IntPtr.Zero) inStringValue = Marshal.PtrToStringAnsi(nativeValue);

        VoxSoundSystemFramework_SetVariable1(inVariableId, inStringValue, objectId);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeValue);
    }

    public static void SetVariable(string inVariableName, int inIntValue, ulong objectId)
    {
        nint nativeName = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inVariableName);
        if (nativeName != IntPtr.Zero) inVariableName = Marshal.PtrToStringAnsi(nativeName);

        VoxSoundSystemFramework_SetVariable2(inVariableName, inIntValue, objectId);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeName);
    }

    public static void SetVariable(string inVariableName, float inFloatValue, ulong objectId)
    {
        nint nativeName = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inVariableName);
        if (nativeName != IntPtr.Zero) inVariableName = Marshal.PtrToStringAnsi(nativeName);

        VoxSoundSystemFramework_SetVariable3(inVariableName, inFloatValue, objectId);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeName);
    }

    /// <summary>
    /// Both name and value get their own buffer, and both buffers are released after the call.
    /// </summary>
    public static void SetVariable(string inVariableName, string inStringValue, ulong objectId)
    {
        nint nativeName = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inVariableName);
        if (nativeName != IntPtr.Zero) inVariableName = Marshal.PtrToStringAnsi(nativeName);
        nint nativeValue = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inStringValue);
        if (nativeValue != IntPtr.Zero) inStringValue = Marshal.PtrToStringAnsi(nativeValue);

        VoxSoundSystemFramework_SetVariable4(inVariableName, inStringValue, objectId);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeName);
        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeValue);
    }

    /// <summary>
    /// Takes a GUID directly. AddVssExposedInternalParameters is the label-based route to it.
    /// </summary>
    public static bool AddExposedInternalParameters(ulong inContactID, string inExposedObjectGUID, ulong inParametersMask)
    {
        nint nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inExposedObjectGUID);
        if (nativeGuid != IntPtr.Zero) inExposedObjectGUID = Marshal.PtrToStringAnsi(nativeGuid);

        bool result = VoxSoundSystemFramework_AddExposedInternalParameters(inContactID, inExposedObjectGUID, inParametersMask);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
        return result;
    }

    public static bool RemoveExposedInternalParameters(ulong inContactID, string inExposedObjectGUID, ulong inParametersMask)
    {
        nint nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inExposedObjectGUID);
        if (nativeGuid != IntPtr.Zero) inExposedObjectGUID = Marshal.PtrToStringAnsi(nativeGuid);

        bool result = VoxSoundSystemFramework_RemoveExposedInternalParameters(inContactID, inExposedObjectGUID, inParametersMask);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
        return result;
    }

    /// <summary>
    /// outValue must point to a writable float. GetVssInternalParameterValue passes a stack
    /// temporary for it.
    /// </summary>
    public static bool GetExposedInternalParameterValue(ulong inContactID, string inExposedObjectGUID, ulong inParameterId, nint outValue)
    {
        nint nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inExposedObjectGUID);
        if (nativeGuid != IntPtr.Zero) inExposedObjectGUID = Marshal.PtrToStringAnsi(nativeGuid);

        bool result = VoxSoundSystemFramework_GetExposedInternalParameterValue(inContactID, inExposedObjectGUID, inParameterId, outValue);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
        return result;
    }

    public static int GetUserParametersCount()
    {
        return VoxSoundSystemFramework_GetUserParametersCount();
    }

    public static int GetUserParameterType(int index)
    {
        return VoxSoundSystemFramework_GetUserParameterType(index);
    }

    public static int GetUserParameterDefinition(int index)
    {
        return VoxSoundSystemFramework_GetUserParameterDefinition(index);
    }

    /// <summary>
    /// Converts the returned native pointer to a managed string through the custom marshaler. The
    /// native buffer is not released here.
    /// </summary>
    public static string GetUserParameterValue(int index)
    {
        return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(VoxSoundSystemFramework_GetUserParameterValue(index));
    }

    public static void SetUserParameter(int definition, int type, string value)
    {
        nint nativeValue = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(value);
        if (nativeValue != IntPtr.Zero) value = Marshal.PtrToStringAnsi(nativeValue);

        VoxSoundSystemFramework_SetUserParameter(definition, type, value);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeValue);
    }

    /// <summary>
    /// The engine control calls pass the native int status through unchanged.
    /// </summary>
    public static int SuspendEngine()
    {
        return VoxSoundSystemFramework_SuspendEngine();
    }

    public static int ResumeEngine()
    {
        return VoxSoundSystemFramework_ResumeEngine();
    }

    public static int ResetDriver()
    {
        return VoxSoundSystemFramework_ResetDriver();
    }

    public static int AllowAudioRecording([MarshalAs(UnmanagedType.U1)] bool isAudioRecordingAllowed)
    {
        return VoxSoundSystemFramework_AllowAudioRecording(isAudioRecordingAllowed);
    }

    /// <summary>
    /// Sync references: create returns an id, and start, pause, cursor query and destroy take that
    /// id.
    /// </summary>
    internal static ulong AudioSyncReferenceCreate(string inActionGUID, ulong inActorID)
    {
        nint nativeGuid = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(inActionGUID);
        if (nativeGuid != IntPtr.Zero) inActionGUID = Marshal.PtrToStringAnsi(nativeGuid);

        ulong result = VoxSoundSystemFramework_AudioSyncReferenceCreate(inActionGUID, inActorID);

        UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(nativeGuid);
        return result;
    }

    internal static void AudioSyncReferenceStart(ulong audioSyncReferenceId)
    {
        VoxSoundSystemFramework_AudioSyncReferenceStart(audioSyncReferenceId);
    }

    internal static void AudioSyncReferencePause(ulong audioSyncReferenceId)
    {
        VoxSoundSystemFramework_AudioSyncReferencePause(audioSyncReferenceId);
    }

    /// <summary>
    /// Both nint arguments are addresses the native side may write through. The returned bool is
    /// the native success flag.
    /// </summary>
    internal static bool AudioSyncReferenceGetCursorPosition(ulong audioSyncReferenceId, nint outCursorPosition, nint outStatus)
    {
        return VoxSoundSystemFramework_AudioSyncReferenceGetCursorPosition(audioSyncReferenceId, outCursorPosition, outStatus);
    }

    internal static void AudioSyncReferenceDestroy(ulong audioSyncReferenceId)
    {
        VoxSoundSystemFramework_AudioSyncReferenceDestroy(audioSyncReferenceId);
    }

#endregion

#region Native imports

    /// <summary>
    /// Every import binds by explicit entry point in NativeVSSFramework with the Cdecl convention.
    /// Bool arguments and results marked U1 cross as one byte, and string parameters use the
    /// default string marshaling.
    /// </summary>
    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_Destruct", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_Destruct(nint self);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_Commit", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_Commit();

    /// <summary>
    /// Delegate parameters become native function pointers at call time. The managed delegates must
    /// stay referenced afterwards for those pointers to remain callable.
    /// </summary>
    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_RegisterLogCallbacks", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VoxSoundSystemFramework_RegisterLogCallbacks(LogFunc logFunc);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_RegisterFileSystemCallbacks", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VoxSoundSystemFramework_RegisterFileSystemCallbacks(FileSystemOpenFileFunc fileSystemOpenFileFunc,
                                                                                    FileSystemCloseFileFunc fileSystemCloseFileFunc,
                                                                                    FileReadFunc fileReadFunc,
                                                                                    FileWriteFunc fileWriteFunc,
                                                                                    FileSeekFunc fileSeekFunc,
                                                                                    FileTellFunc fileTellFunc,
                                                                                    FileGetSizeFunc fileGetSizeFunc);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_RegisterTcpSocketCallbacks", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VoxSoundSystemFramework_RegisterTcpSocketCallbacks(TcpListenerCreateFunc tcpListenerCreateFunc,
                                                                                   TcpListenerDestroyFunc tcpListenerDestroyFunc,
                                                                                   TcpListenerListenFunc tcpListenerListenFunc,
                                                                                   TcpListenerAcceptFunc tcpListenerAcceptFunc,
                                                                                   TcpClientCloseFunc tcpClientCloseFunc,
                                                                                   TcpClientIsConnectedFunc tcpClientIsConnectedFunc,
                                                                                   TcpClientReadFunc tcpClientReadFunc,
                                                                                   TcpClientWriteFunc tcpClientWriteFunc);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetEnabled", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetEnabled([MarshalAs(UnmanagedType.U1)] bool enabled);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_Initialize", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_Initialize();

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_InitializeVss", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_InitializeVss();

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_Shutdown", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_Shutdown();

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetAndroidJavaVM", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetAndroidJavaVM(nint javaVM);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetAndroidMainActivity", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetAndroidMainActivity(nint androidMainActivity);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_LoadDataBank", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint VoxSoundSystemFramework_LoadDataBank(string inBankFilePath);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_UnloadDataBank", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_UnloadDataBank(uint inDataBank);

    /// <summary>
    /// The output IDs cross as raw addresses that the native side fills.
    /// </summary>
    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateContext_private", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_CreateContext_private(nint outContextID, nint outGlobalActorID);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_DestroyContext_private", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_DestroyContext_private(ulong inContextID);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_StartAction", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong VoxSoundSystemFramework_StartAction(string inActionGUID, ulong inActorID);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_StartAction0", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong VoxSoundSystemFramework_StartAction0(string inActionGUID, float x, float y, float z, ulong inContextID);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateActor", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong VoxSoundSystemFramework_CreateActor(ulong inContextID);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateActor0", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong VoxSoundSystemFramework_CreateActor0(string inActorTemplateGUID, ulong inContextID);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateActor1", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong VoxSoundSystemFramework_CreateActor1(ulong inContextID, string inActorLabel);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateActor2", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong VoxSoundSystemFramework_CreateActor2(string inActorTemplateGUID, ulong inContextID, string inActorLabel);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_DestroyActor", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_DestroyActor(ulong inActorId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetActorPosition", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetActorPosition(ulong inActorID, float x, float y, float z);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetActorDirection", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetActorDirection(ulong inActorID, float x, float y, float z);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetActorVelocity", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetActorVelocity(ulong inActorID, float x, float y, float z);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_CreateListener_private", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_CreateListener_private(nint outListenerID, ulong inContextId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_DestroyListener_private", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_DestroyListener_private(ulong inListenerId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetListenerPosition", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetListenerPosition(ulong inListenerID, float x, float y, float z);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetListenerOrientation", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetListenerOrientation(ulong inListenerID, float front_x, float front_y, float front_z, float up_x, float up_y, float up_z);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetListenerVelocity", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetListenerVelocity(ulong inListenerID, float x, float y, float z);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetVariable(uint inVariableId, int inIntValue, ulong objectId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetVariable0(uint inVariableId, float inFloatValue, ulong objectId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable1", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetVariable1(uint inVariableId, string inStringValue, ulong objectId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable2", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetVariable2(string inVariableName, int inIntValue, ulong objectId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable3", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetVariable3(string inVariableName, float inFloatValue, ulong objectId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetVariable4", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetVariable4(string inVariableName, string inStringValue, ulong objectId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AddExposedInternalParameters", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VoxSoundSystemFramework_AddExposedInternalParameters(ulong inContactID, string inExposedObjectGUID, ulong inParametersMask);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_RemoveExposedInternalParameters", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VoxSoundSystemFramework_RemoveExposedInternalParameters(ulong inContactID, string inExposedObjectGUID, ulong inParametersMask);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetExposedInternalParameterValue", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VoxSoundSystemFramework_GetExposedInternalParameterValue(ulong inContactID, string inExposedObjectGUID, ulong inParameterId, nint outValue);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetUserParametersCount", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_GetUserParametersCount();

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetUserParameterType", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_GetUserParameterType(int index);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetUserParameterDefinition", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_GetUserParameterDefinition(int index);

    /// <summary>
    /// Returns a raw pointer, which GetUserParameterValue converts to a string.
    /// </summary>
    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_GetUserParameterValue", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint VoxSoundSystemFramework_GetUserParameterValue(int index);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SetUserParameter", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_SetUserParameter(int definition, int type, string value);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_SuspendEngine", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_SuspendEngine();

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_ResumeEngine", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_ResumeEngine();

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_ResetDriver", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_ResetDriver();

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AllowAudioRecording", CallingConvention = CallingConvention.Cdecl)]
    private static extern int VoxSoundSystemFramework_AllowAudioRecording([MarshalAs(UnmanagedType.U1)] bool isAudioRecordingAllowed);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferenceCreate", CallingConvention = CallingConvention.Cdecl)]
    private static extern ulong VoxSoundSystemFramework_AudioSyncReferenceCreate(string inActionGUID, ulong inActorID);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferenceStart", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_AudioSyncReferenceStart(ulong audioSyncReferenceId);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferencePause", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_AudioSyncReferencePause(ulong audioSyncReferenceId);

    /// <summary>
    /// Takes two output addresses, one for the cursor position and one for the status.
    /// </summary>
    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferenceGetCursorPosition", CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool VoxSoundSystemFramework_AudioSyncReferenceGetCursorPosition(ulong audioSyncReferenceId, nint outCursorPosition, nint outStatus);

    [DllImport("NativeVSSFramework", EntryPoint = "VoxSoundSystemFramework_AudioSyncReferenceDestroy", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VoxSoundSystemFramework_AudioSyncReferenceDestroy(ulong audioSyncReferenceId);

#endregion

}

}

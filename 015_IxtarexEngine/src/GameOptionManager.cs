/*
 * Loads a flat JSON file of game options when the system is created and offers them to
 * PerformanceOptionSystem as an option provider. OnCreate fills the dictionary before registering,
 * so the provider's options are already loaded when it is added; OnDestroy removes the provider
 * again.
 */
using System;
namespace Ixtarex.Engine{
	[DependsOn(typeof(SystemLoader))]
	[DependsOn(typeof(FileSystemManager))]
	[DependsOn(typeof(GameDefinitionSystem))]
	[DependsOf(typeof(PerformanceOptionSystem))]
	public class GameOptionManager : ISystem, IPerformanceOptionProvider
	{
		[Ixtarex.Util.PreserveAttribute]
		public GameOptionManager()
		{
		}

		void ISystem.OnCreate()
		{			
			LoadGameOptions();
			GameApplication.Instance.GetSystem<PerformanceOptionSystem>().AddProvider(this);
		}

		void ISystem.OnUpdate(double dt)
		{
		}

		void ISystem.OnDestroy()
		{
			GameApplication.Instance.GetSystem<PerformanceOptionSystem>().RemoveProvider(this);
		}

		/// <summary>
		/// Only LoadGameOptions reads this, and it runs in OnCreate, so a change made later does
		/// not affect options already loaded.
		/// </summary>
		public string GameOptionsDefaultStringValue { get; set; } = "GAMEOPTION_NONE";
		public string GameOptionsDefaultJson { get { return "GameOptions_android.json"; } }
        /// <summary>
        /// Keyed by JSON property name; the interface property below returns this same dictionary
        /// as read-only.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> options = new System.Collections.Generic.Dictionary<string, object>();

        System.Collections.Generic.IReadOnlyDictionary<string, object> IPerformanceOptionProvider.Options
        {
            get
            {
                return options;
            }
        }

        /// <summary>
        /// Reads a native string and then destroys it, so the pointer is consumed and must not be
        /// used afterwards.
        /// </summary>
        private string ConvertToString(System.IntPtr ptr)
        {
            string v = MoreMarshal.NativeStringToString(ptr);
            MoreMarshal.DestroyNativeString(ptr);
            return v;
        }

        /// <summary>
        /// Reads the options file, a flat JSON object [fullpath -> value]. A missing file leaves no
        /// options; a string option that is empty or null takes GameOptionsDefaultStringValue.
        /// </summary>
        private void LoadGameOptions()
        {
            // Cleared first so that a load never keeps options from an earlier one.
            options.Clear();
            var json = FileUtils.LoadJsonFromFile(GameOptionsDefaultJson) as Newtonsoft.Json.Linq.JObject;
            if (json == null)
                return;
            foreach (var option in json.Properties())
            {
                // Arrays and nested objects are not JValue, so they are skipped.
                var value = option.Value as Newtonsoft.Json.Linq.JValue;
                if (value == null)
                    continue;
                if (value.Type == Newtonsoft.Json.Linq.JTokenType.String || value.Type == Newtonsoft.Json.Linq.JTokenType.Null)
                {
                    string text = (string)value;
                    options[option.Name] = string.IsNullOrEmpty(text) ? GameOptionsDefaultStringValue : text;
                }
                else
                {
                    // Numbers and booleans keep the JValue's boxed value; for
                    // {"fps":30,"name":""}, fps is stored as 30 (an Int64 inside JValue) and name
                    // as GAMEOPTION_NONE.
                    options[option.Name] = value.Value;
                }
            }
        }
	}
}

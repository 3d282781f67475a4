using Newtonsoft.Json.Linq;
using Game.Data.MiniGameEvents;
using System;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;

namespace Game.Data.SemEvents
{

	/// <summary>
	/// DebugEvent is a standard time limited event , with an added new property "prettyName"
	/// </summary>

    public class DebugEvent : TimeLimitedEvent
    {
		public string PrettyName { get; set; } = String.Empty;

		///<summary>
		/// Used to create the Event from the config file
		///</summary>
		public override bool Initialize (SocialEvent osirisEvent, int priority, JObject template) {
			// PrettyName is read only after the base initialization succeeds, so a failed event
			// keeps the empty default.
			bool ret = base.Initialize (osirisEvent, priority, template);
				if (ret) {
					// Defaults to "na" when the template has no param_pretty_name; '.' separates
					// nested keys.
					PrettyName = Game.Utils.Extensions.GameExt.FindValue<string> (template, "param_pretty_name", "na", '.');
				}
            return ret;
        }
    }
}

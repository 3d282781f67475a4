/*
 * Registers Firebase analytics event definitions on first use and logs events with typed
 * parameters. CreateAndPostEvent and CreateEvent look a definition up by name in the shared event
 * storage. If none exists, they build one from the given parameter names and register it, so later
 * calls with the same name reuse that first definition. LogEvent, an extension on EventDefinition,
 * turns a dictionary into typed EventParameter values and sends them only when the game CRM
 * component reports analytics as started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.Utils.Extensions;
using Ixtarex.Firebase.Analytics;

namespace Game.Utils
{
    public static class Analytics
    {
        public static void CreateAndPostEvent (string name, Dictionary<string, object> parameters, Dictionary<string, object> optionalParameters = null)
        {
            // Required names come from the keys of parameters and optional names from the keys of
            // optionalParameters; an existing definition is kept even if its names differ from
            // these.
            var event_def = FirebaseAnalytics.Instance.EventStorageObject.TryGetDefinitionByName (name) ?? new EventDefinition (name, parameters.Keys.ToArray(), optionalParameters?.Keys.ToArray());

            if (FirebaseAnalytics.Instance.EventStorageObject.TryGetDefinitionByName (name) == null) {
                FirebaseAnalytics.Instance.EventStorageObject.RegisterEventByName (event_def);
            }

            // Optional values are merged into the caller's own parameters dictionary, overwriting
            // entries with the same key, so the caller sees the merged dictionary afterwards.
            if (optionalParameters != null) {
                foreach (var kvParams in optionalParameters) {
                    parameters[kvParams.Key] = kvParams.Value;
                }
            }

            event_def.LogEvent (parameters);
        }

        public static EventDefinition CreateEvent (string name, string[] neededParameters, string[] optionalParameters = null)
        {
            var event_def = FirebaseAnalytics.Instance.EventStorageObject.TryGetDefinitionByName (name) ?? new EventDefinition (name, neededParameters, optionalParameters);

            if (FirebaseAnalytics.Instance.EventStorageObject.TryGetDefinitionByName (name) == null) {
                FirebaseAnalytics.Instance.EventStorageObject.RegisterEventByName (event_def);
            }
            return event_def;
        }

        public static void LogEvent (this EventDefinition self, Dictionary<string, object> parameters)
        {
            GameCrmComponent gameCRM = GameDll.World?.GetGameCRM();
            // With no world, no CRM component, or analytics not started, the event is dropped
            // without any error.
            if (gameCRM?.AnalyticsStated == true) {
                List<EventParameter> listParameters = new List<EventParameter>();
                foreach (var parameter in parameters)
                {
                    // Only exact int and long become INT_PARAM, and only float and double become
                    // FLOAT_PARAM; any other type, such as short 3 or bool true, is sent as the
                    // string "3" or "True".
                    if (parameter.Value is int || parameter.Value is long)
                        listParameters.Add (new EventParameter (parameter.Key, EventParameter.E_Type.INT_PARAM, Convert.ToInt64 (parameter.Value)));
                    else if (parameter.Value is float || parameter.Value is double)
                        listParameters.Add (new EventParameter (parameter.Key, EventParameter.E_Type.FLOAT_PARAM, Convert.ToDouble (parameter.Value)));
                    else
                        listParameters.Add (new EventParameter (parameter.Key, EventParameter.E_Type.STRING_PARAM, parameter.Value.ToString ()));
                }

                FirebaseAnalytics.Instance.LogEvent (self, listParameters.ToArray ());
            }
        }
    }
}

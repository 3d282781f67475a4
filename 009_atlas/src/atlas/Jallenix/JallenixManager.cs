/*
 * Logs an event's JSON, then hands that text to the native library and returns its ResponseValue
 * unchanged.
 */
using System.Runtime.InteropServices;

namespace atlas.Jallenix
{
    public class JallenixManager
    {
        [DllImport("NativeAtlas")]
        private static extern ResponseValue ATLAS_AddTrackingEvent(string eventJson);

        public static ResponseValue AddTrackingEvent(Event eventToAdd)
        {
            Bridge.PrintLog("JALLENIX: In function AddTrackingEvent from JALLENIX api.");
            Bridge.PrintLog(eventToAdd.ToJsonString());

            return ATLAS_AddTrackingEvent(eventToAdd.ToJsonString());
        }
    }
}

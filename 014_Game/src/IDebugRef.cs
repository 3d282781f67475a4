/*
 * Debug contract to check a reference's validity, print it, and list other named references it
 * holds.
 */
using System.Collections.Generic;

namespace Game
{
    public interface IDebugRef
    {
        bool DEBUG_IsRefValid();
        string DEBUG_RefToString();
        IEnumerable<OtherDebugRef> DEBUG_GetOtherRefs();
    }

    public struct OtherDebugRef
    {
        public string name;
        public object reference;
    }
}

/*
 * Declares only an abstract contract with no shared state; each derived class supplies all three
 * members.
 */
using System.Runtime.CompilerServices;
using Ixtarex.Util;

namespace Ixtarex.Templates
{
    public abstract class GBPerfMonitorV2T
    {
        public abstract GBPerfMonitorV2T GetInstanceNS();
        public abstract void PushStack(string s);
        public abstract void PopStack();
    }
}

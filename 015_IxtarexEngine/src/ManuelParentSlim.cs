/*
 * A ManualResetEventSlim subtype with nothing added; GameSynchronizationContext uses it to wake
 * blocked Send callers.
 */
using System.Threading;

namespace Ixtarex.Engine
{
    public class ManuelParentSlim : ManualResetEventSlim
    {
    }
}

/*
 * Event data with an IsInit flag and a read-only string-to-int Diff map.
 */
using System.Collections.Generic;


namespace Ixtarex.Engine
{
    public interface IDiffEvent
    {
        bool IsInit { get; }
        IReadOnlyDictionary<string, int> Diff { get; }
    }
}

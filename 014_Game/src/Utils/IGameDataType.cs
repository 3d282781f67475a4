/*
 * Data items expose a table index, an index and their version scope.
 */
using Game.Components;
using Game.Data;
using Ixtarex.Engine;

namespace Game.Utils
{
    public interface IGameDataType
    {
        int TableIndex { get; }

        int Index { get; }

        EVersionScope GetVersionScope();
    }
}

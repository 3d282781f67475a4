/*
 * Exposes a dirty flag and a setter; SetDirtyDelegate matches SetDirty's signature.
 */
using Ixtarex.Engine;

namespace Game.Utils
{
    public delegate void SetDirtyDelegate(bool Dirty);

    public interface ISyncType
    {
        bool IsDirty { get; }
        void SetDirty(bool dirty);
    }
}

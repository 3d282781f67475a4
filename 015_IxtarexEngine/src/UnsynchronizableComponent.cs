using Ixtarex.Templates;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Component used to exclude specific game objects and components from serialization.
    /// </summary>
    [Component("Network/Unsynchronizable", false)]
    [KeepInHeadlessMode(true)]
    public class UnsynchronizableComponent : Component
    {
    }
}

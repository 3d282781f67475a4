/*
 * Adds no members; exposes the inherited performance-option applier as its own component type.
 */
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode]
    [Component("Game Definition/GameOption Perf Profile")]
    public class GameOptionPerformanceProfileComponent : PerformanceOptionApplierComponent
    {
    }
}

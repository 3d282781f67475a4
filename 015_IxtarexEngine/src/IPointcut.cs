/*
 * Internal contract for reacting to a PointCutTrigger passed to TriggerPointCut.
 */
namespace Ixtarex.Engine
{
    internal interface IPointCut
    {
        void TriggerPointCut(PointCutTrigger pointCutTrigger);
    }

}

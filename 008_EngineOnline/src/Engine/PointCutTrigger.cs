/*
 * Pairs a PointCutData with an unsigned delay that defaults to 1. Convenience constructors build
 * the PointCutData from a location and either JSON text or an object.
 */
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
    public class PointCutTrigger
    {
        public uint Delay { get; set; }

        public PointCutData PointCut { get; private set; }

        public PointCutTrigger(PointCutData pointCut, uint delay = 1)
        {
            PointCut = pointCut;

            Delay = delay;
        }

        /// <summary>
        /// Leaves PointCut null and Delay at 0.
        /// </summary>
        public PointCutTrigger() { }

        public PointCutTrigger(string location, string jsonData, uint delay = 1)
            : this(new PointCutData(location, jsonData), delay)
        {
        }

        public PointCutTrigger(string location, object data, uint delay = 1)
            : this(new PointCutData(location, data), delay)
        {
        }
    }
}

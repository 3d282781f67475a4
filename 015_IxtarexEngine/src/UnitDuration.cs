/*
 * A count together with the localization id used to name its unit.
 */
using Newtonsoft.Json;
using Ixtarex.Logs;
using Ixtarex.Engine;


namespace Ixtarex.Engine
{
    public class UnitDuration
    {
        public int Amount { get; set; }
        public LocId LocId { get; set; }
    }
}

/*
 * Adds a World extension that fetches the world's global CrmManager component.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
    public static class CRMExtensions
    {
        public static CrmManager GetCRM(this World world)
        {
            return world.GetGlobalComponent<CrmManager>();
        }
    }
}

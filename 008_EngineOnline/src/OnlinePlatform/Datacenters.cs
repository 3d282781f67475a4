/*
 * Builds a list of datacenters from a JSON array and picks the preferred one. Each object element
 * becomes a Datacenter whose fields fall back to an empty string or false when absent. Array
 * elements that are not objects are skipped. Prefered returns the first entry flagged preferred,
 * or a default Datacenter with null strings when no entry is flagged.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;
using System.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class Datacenters
    {
        List<Datacenter> datacenters = new List<Datacenter>();
        public Datacenters(string datacenters)
        {
            FromJson(Json.LoadArray(datacenters));
        }

        public Datacenters(JArray datacenters)
        {
            FromJson(datacenters);
        }

        public IReadOnlyList<Datacenter> AllDatacenters => datacenters.AsReadOnly();

        public Datacenter Prefered => AllDatacenters.FirstOrDefault(x => x.Preferred);

        private void FromJson(JArray datacenters)
        {
            foreach (var datacenter in datacenters.Children<JObject>())
            {
                this.datacenters.Add(new Datacenter(datacenter));
            }
        }
    }

    public struct Datacenter
    {
        public string Status { get; }
        public bool Preferred { get; }
        public string Name { get; }
        public string Country { get; }
        public Datacenter(JObject datacenter)
        {
            Status = datacenter.SafeGetString("status", "");
            Preferred = datacenter.SafeGetBool("preferred", false);
            Name = datacenter.SafeGetString("name", "");
            Country = datacenter.SafeGetString("country_code", "");
        }
    }
}

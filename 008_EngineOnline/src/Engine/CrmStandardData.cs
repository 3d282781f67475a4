/*
 * Holds CRM state: inventory counts and ads inventory counts keyed by string, CRM limits keyed by
 * string, and a first-launch flag. A new instance starts with three empty dictionaries and
 * FirstLaunch set to true; templates ignore the dictionaries.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;

namespace EngineOnline.Engine
{
    [FastAccess]
    public class CrmStandardData
    {
        #region Properties
        [Ixtarex.Templates.TemplateIgnore]
        public Dictionary<string, int> Inventory { get; private set; }
        [Ixtarex.Templates.TemplateIgnore]
        public Dictionary<string, int> AdsInventory { get; private set; }
        [Ixtarex.Templates.TemplateIgnore]
        public Dictionary<string, CRMLimit> CRMLimits { get; private set; }
        public bool FirstLaunch { get; set; }
        #endregion
        public CrmStandardData()
        {
            Inventory = new Dictionary<string, int>();
            AdsInventory = new Dictionary<string, int>();
            CRMLimits = new Dictionary<string, CRMLimit>();
            FirstLaunch = true;
        }
    }
}

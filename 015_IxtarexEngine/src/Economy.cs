/*
 * Plain data holders for CRM state: item counts in the main and ads inventories, per-key lists of
 * timestamps for limits, and a first-launch flag.
 */
using System;
using System.Collections.Generic;

using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    public class CRMLimit
    {
        /// <summary>
        /// Starts empty, so callers can add timestamps without a null check.
        /// </summary>
        public List<DateTime> TimeStamps { get; set; }

        public CRMLimit()
        {
            TimeStamps = new List<DateTime>();
        }
    }
    
	/// <summary>
	/// Every collection is created in the constructor and has a private setter, so callers change
	/// the contents but cannot replace or null them.
	/// </summary>
	public class CrmStandardData
	{
        [TemplateIgnore(false)]
		public Dictionary<string, int> Inventory { get; private set; }
        
        [TemplateIgnore(false)]
	    public Dictionary<string, int> AdsInventory { get; private set; }


        [TemplateIgnore(false)]
		public Dictionary<string, CRMLimit> CRMLimits { get; private set; }
        
		public bool FirstLaunch { get; set; }

        public CrmStandardData()
		{
            Inventory = new Dictionary<string, int>();
            AdsInventory = new Dictionary<string, int>();
            CRMLimits = new Dictionary<string, CRMLimit>();
            // A new instance counts as a first launch until it is set to false.
            FirstLaunch = true;
		}
	}
}

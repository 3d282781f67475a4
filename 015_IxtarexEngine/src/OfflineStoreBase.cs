/*
 * Keeps Data in step with the offline store section of the CRM component's configuration, which
 * subclasses use when they implement BuyItem. OnStart subscribes to CrmDataSet and applies any
 * configuration already loaded, and OnStop removes the subscription.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public abstract class OfflineStoreBase : CrmBaseComponent
	{
	    public OfflineStoreData Data { get; private set; }

        public abstract void BuyItem (string item, int quantity);

	    #region CRM_methods
	    protected virtual void OnNewCrmData (object sender, CRMComponent.CrmDataSetArgs crm)
	    {
	        this.Data = crm.NewData.OfflineStore;
	    }

        public override void OnStart()
        {
            base.OnStart();
            var crm = this.GetComponent<CRMComponent>();
            crm.CrmDataSet += OnNewCrmData;

            // The event only reports later changes, so a configuration loaded before OnStart is
            // applied here right away rather than waiting for the next CrmDataSet.
            if (crm.CrmConfig != null)
                this.OnNewCrmData(crm, new CRMComponent.CrmDataSetArgs(null, crm.CrmConfig));
        }

        public override void OnStop()
        {
            base.OnStop();

            var crm = this.GetComponent<CRMComponent>();
            crm.CrmDataSet -= OnNewCrmData;
        }
	    #endregion // CRM_methods
	}
}

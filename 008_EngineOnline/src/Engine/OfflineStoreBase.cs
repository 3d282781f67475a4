/*
 * Base for store components that mirror the offline-store part of CRM data: it subscribes to
 * refresh attempts on start and unsubscribes on stop; subclasses implement buying.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
	public abstract class OfflineStoreBase : CrmBaseComponent
	{
		public OfflineStoreData Data
		{
			get;
			private set;
		}

		protected virtual void OnNewCrmData(object sender, StandardCrm.Data e)
		{
			Data = e.OfflineStore;
		}

		public override void OnStart()
		{
			base.OnStart();
			var crmComponent = GetComponent<CRMComponent>();
			crmComponent.CrmRefreshAttempted += OnNewCrmData;

			// Without this, Data stays null until the next refresh attempt.
			if (crmComponent.CrmConfig != null)
			{
				OnNewCrmData(crmComponent, crmComponent.CrmConfig);
			}
		}

		public override void OnStop()
		{
			base.OnStop();
			GetComponent<CRMComponent>().CrmRefreshAttempted -= OnNewCrmData;
		}

		public abstract void BuyItem(string item, int quantity);
	}
}

/*
 * Extension methods that read the player's age and gender, preferring the CRM user's AdsComponent
 * and falling back to local storage keys; missing data yields 0 or an empty string.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
	public static class AdsComponentExtension
	{
		public static int GetAge(this World world)
		{
			var adsComponent = world.GetCRM()?.GetUserComponent<AdsComponent>();
			// An Age that is null, zero or negative counts as missing.
			if (adsComponent == null || adsComponent.Age == null || adsComponent.Age <= 0)
			{
				if (world.GetLocalStorage() != null)
				{
					return world.GetLocalStorage().Get<int>("age", 0);
				}
			}

			// Reached with no local storage, so a CRM Age of -3 is returned unchanged.
			return adsComponent?.Age ?? 0;
		}

		public static string GetGender(this World world)
		{
			var adsComponent = world.GetCRM()?.GetUserComponent<AdsComponent>();
			if (string.IsNullOrEmpty(adsComponent?.Gender))
			{
				if (world.GetLocalStorage() != null)
				{
					var gender = world.GetLocalStorage().Get<string>("gender", null);
					return gender ?? "";
				}
			}

			return adsComponent?.Gender ?? "";
		}
	}
}

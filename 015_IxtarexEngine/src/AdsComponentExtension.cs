/*
 * Reads the player's age and gender for ads from the CRM user's AdsComponent, and falls back to
 * the World's local storage under "age" and "gender" when that component is missing or has no
 * usable value.
 */
namespace Ixtarex.Engine
{
    /// <summary>
    /// Contains ads specific gameplay related data.
    /// </summary>
    public static class AdsComponentExtension
    {
        public static int GetAge(this World world)
        {
            // The CRM or its component may be absent, so the null-conditional chain yields null
            // rather than throwing.
            var adsComponent = world.GetCRM()?.GetUserComponent<AdsComponent>();
            // An Age that is null, zero or negative counts as unusable and sends the lookup to
            // local storage.
            if (adsComponent is null || !(adsComponent.Age is {} age) || age <= 0)
            {
                var storage = world.GetLocalStorage();
                if (!(storage is null))
                {
                    // With storage present, its value wins, defaulting to 0 when the "age" key is
                    // absent.
                    return storage.Get<int>("age", 0);
                }
            }

            // Reached when the component's age is positive, or when storage is missing; in the
            // latter case a zero or negative component age is returned as is.
            return adsComponent?.Age ?? 0;
        }

        public static string GetGender(this World world)
        {
            var adsComponent = world.GetCRM()?.GetUserComponent<AdsComponent>();
            if (string.IsNullOrEmpty(adsComponent?.Gender))
            {
                var storage = world.GetLocalStorage();
                if (!(storage is null))
                {
                    // A stored null becomes "", so callers never get null back.
                    return storage.Get<string>("gender", null) ?? "";
                }
            }
            
            return adsComponent?.Gender ?? "";
        }
    }
}

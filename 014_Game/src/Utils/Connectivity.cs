using atlas;

namespace Game.Utils
{
    public static class Connectivity
    {
        // NOTE: Treat as having connectivity if we couldn't determine it, so the preloader works
        // Mostly targeted for the Editor
        public static bool HasConnectivity => OnlineLibsUtils.GetConnectivityType() != OnlineLibsUtils.OnlineNetworkType.ON_NETWORKTYPE_NON;

    }
}

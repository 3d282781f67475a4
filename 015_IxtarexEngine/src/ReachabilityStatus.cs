namespace Ixtarex.Engine
{
    /// <summary>
    /// Invalid is -1, set apart from the real statuses, so an unset status can be told from
    /// NotReachable.
    /// </summary>
    public enum ReachabilityStatus
    {
        /// <summary>
        /// Placeholder value until actual one is determined. Inspect the underlying system before continuing.
        /// </summary>
        Invalid = -1,

        /// <summary>
        /// No way to reach destination.
        /// </summary>
        NotReachable = 0,

        /// <summary>
        /// Destination is reachable via WiFi.
        /// </summary>
        ReachableViaWiFi = 1,

        /// <summary>
        /// Destination is reachable via network in the WWAN category (3G, EDGE, GPRS...).
        /// </summary>
        ReachableViaWWAN = 2
    }
}

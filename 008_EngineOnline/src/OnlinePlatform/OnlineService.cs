/*
 * Names the online services a client can reach, as a small value type that wraps a service name
 * and a flag saying whether it is a federation service. Predefined instances are exposed through
 * static properties, and FromName covers names not listed here. The implicit string conversion
 * lets an instance be passed wherever the name string is expected. FedServices gathers the
 * federation entries into one list.
 */
using System.Collections.Generic;

namespace EngineOnline.OnlinePlatform
{
	public struct OnlineService
    {
        /// <summary>
        /// Null only for default(OnlineService); in that case ToString returns an empty string, but
        /// the implicit string conversion returns null.
        /// </summary>
        private string service;

		// Define all the available Online Services with their propper Names 
	    private static readonly OnlineService environmentSwitcher = new OnlineService("eve", true);
	    /// <summary>
	    /// The second argument sets IsFedService. In this first group every entry passes false
	    /// except the environment switcher.
	    /// </summary>
	    private static readonly OnlineService discovery = new OnlineService("pandora", false);
	    private static readonly OnlineService gameportal = new OnlineService("game_portal", false);
        private static readonly OnlineService adsAgency = new OnlineService("ads_agency", false);
        private static readonly OnlineService marketing = new OnlineService("marketing_site", false);
		private static readonly OnlineService ecommerce = new OnlineService("ecomm_api_root", false);
        private static readonly OnlineService crmIap = new OnlineService("crm_iap", false);
        private static readonly OnlineService tracking = new OnlineService("etsv2", false);

        // Federation Services
        private static readonly OnlineService authentication = new OnlineService("auth", true);
	    private static readonly OnlineService storage = new OnlineService("storage", true);
	    private static readonly OnlineService leaderboard = new OnlineService("leaderboard", true);
	    private static readonly OnlineService alert = new OnlineService("alert", true);
	    private static readonly OnlineService configuration = new OnlineService("config", true);
	    private static readonly OnlineService groupchat = new OnlineService("groupchat", true);
	    private static readonly OnlineService lobby = new OnlineService("lobby", true);
	    private static readonly OnlineService matchmaker = new OnlineService("matchmaker", true);
	    private static readonly OnlineService message = new OnlineService("message", true);
	    private static readonly OnlineService social = new OnlineService("social", true);
	    private static readonly OnlineService asset = new OnlineService("asset", true);
	    private static readonly OnlineService gameStats = new OnlineService("game_stats", true);

	    /// <summary>
	    /// Its initializer reads the private fields through their properties, so it must stay below
	    /// them. Static initializers run in text order, and a field declared later would still hold
	    /// its default value. The list holds twelve entries, and it omits the environment switcher
	    /// even though that service is flagged as federated. The list is public and can be changed
	    /// by callers.
	    /// </summary>
	    public static List<OnlineService> FedServices = new List<OnlineService>()
	        {
	            Authentication, Storage, Leaderboard, Alert, Configuration, GroupChat, Lobby, Matchmaker, Message, Social, Asset, GameStats
	        };

        internal bool IsFedService { get; private set; }

	    /// <summary>
	    /// Private, so instances come only from the fields here or from FromName. FromName passes
	    /// no flag, so fedService falls back to true.
	    /// </summary>
	    private OnlineService(string service, bool fedService = true)
        {
            this.service = service;
            IsFedService = fedService;
        }

        /// <summary>
        /// Gets the service name.
        /// </summary>
        public static implicit operator string(OnlineService service) => service.service;

        /// <summary>
        /// Define a custom Service (in case we add a new one that isnt defined in the client codebase, but already available in the EVE Selector).
        /// </summary>
        /// <param name="service">service's name.</param>
        public static OnlineService FromName(string service) => new OnlineService(service);

        /// <summary>
        /// returns the service name
        /// </summary>
        public override string ToString() => service ?? "";


        /// <summary>
        /// Each property returns a copy of the stored struct, so callers cannot alter the shared
        /// instances.
        /// </summary>
        public static OnlineService EnvironmentSwitcher => environmentSwitcher;
	    public static OnlineService Discovery => discovery;
        public static OnlineService GamePortal => gameportal;
        public static OnlineService AdsAgency => adsAgency;
        public static OnlineService Marketing => marketing;
        public static OnlineService Ecommerce => ecommerce;

        public static OnlineService CrmIap => crmIap;

        public static OnlineService Tracking => tracking;

        public static OnlineService Authentication => authentication;
	    public static OnlineService Storage => storage;
	    public static OnlineService Leaderboard => leaderboard;
	    public static OnlineService Alert => alert;
	    public static OnlineService Configuration => configuration;
	    public static OnlineService GroupChat => groupchat;
	    public static OnlineService Lobby => lobby;
	    public static OnlineService Matchmaker => matchmaker;
	    public static OnlineService Message => message;
	    public static OnlineService Social => social;
	    public static OnlineService Asset => asset;

	    public static OnlineService GameStats => gameStats;
    }
}

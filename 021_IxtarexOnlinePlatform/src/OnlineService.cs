/*
 * Names the back-end services the platform talks to, as a struct that wraps a service name and a
 * flag marking it as a federation service. Predefined instances are exposed through static
 * properties, and FedServices collects the flagged ones. The implicit string conversion lets an
 * instance stand wherever a service name string is expected. FromName builds an instance for any
 * other name.
 */
using System.Collections.Generic;
namespace Ixtarex.OnlinePlatform {	
public struct OnlineService
{
	public static OnlineService EnvironmentSwitcher { get { return environmentSwitcher; } }

	public static OnlineService GamePortal { get { return gameportal; } }
	public static OnlineService AdsAgency { get { return adsAgency; } }
	public static OnlineService Marketing { get { return marketing; } }
	public static OnlineService Ecommerce { get { return ecommerce; } }
	public static OnlineService CrmIap { get { return crmIap; } }
	public static OnlineService Tracking { get { return tracking; } }
	public static OnlineService Discovery { get { return discovery; } }

	public static OnlineService Authentication { get { return authentication; } }
	public static OnlineService Storage { get { return storage; } }
	public static OnlineService Leaderboard { get { return leaderboard; } }
	public static OnlineService Alert { get { return alert; } }
	public static OnlineService Configuration { get { return configuration; } }
	public static OnlineService GroupChat { get { return groupchat; } }
	public static OnlineService Lobby { get { return lobby; } }
	public static OnlineService Matchmaker { get { return matchmaker; } }
	public static OnlineService Message { get { return message; } }
	public static OnlineService Social { get { return social; } }
	public static OnlineService Asset { get { return asset; } }
	public static OnlineService GameStats { get { return gameStats; } }

	/// <summary>
	/// Flagged as a federation service, yet not listed in FedServices, so code walking that list
	/// skips it.
	/// </summary>
	static readonly OnlineService environmentSwitcher = new OnlineService("eve", true);

	static readonly OnlineService discovery = new OnlineService("pandora", false);
	static readonly OnlineService gameportal = new OnlineService("game_portal", false);
	static readonly OnlineService adsAgency = new OnlineService("ads_agency", false);
	static readonly OnlineService marketing = new OnlineService("marketing_site", false);
	static readonly OnlineService ecommerce = new OnlineService("ecomm_api_root", false);
	static readonly OnlineService crmIap = new OnlineService("crm_iap", false);
	static readonly OnlineService tracking = new OnlineService("etsv2", false);

	/// <summary>
	/// Every flagged service from here down also appears in FedServices.
	/// </summary>
	static readonly OnlineService authentication = new OnlineService("auth", true);
	static readonly OnlineService storage = new OnlineService("storage", true);
	static readonly OnlineService leaderboard = new OnlineService("leaderboard", true);
	static readonly OnlineService alert = new OnlineService("alert", true);
	static readonly OnlineService configuration = new OnlineService("config", true);
	static readonly OnlineService groupchat = new OnlineService("groupchat", true);
	static readonly OnlineService lobby = new OnlineService("lobby", true);
	static readonly OnlineService matchmaker = new OnlineService("matchmaker", true);
	static readonly OnlineService message = new OnlineService("message", true);
	static readonly OnlineService social = new OnlineService("social", true);
	static readonly OnlineService asset = new OnlineService("asset", true);
	static readonly OnlineService gameStats = new OnlineService("game_stats", true);

	/// <summary>
	/// Static fields initialize in textual order, so the readonly fields above are set before this
	/// list reads them through the properties. Moving this declaration above them would fill the
	/// list with default instances whose name is null.
	/// </summary>
	public static List<OnlineService> FedServices = new List<OnlineService>
	{
		Authentication, Storage, Leaderboard, Alert, Configuration, GroupChat, Lobby, Matchmaker, Message, Social, Asset, GameStats
	};

	string service;
	internal bool IsFedService { get; private set; }

	/// <summary>
	/// fedService defaults to true, so FromName always yields an instance flagged as a federation
	/// service.
	/// </summary>
	OnlineService(string service, bool fedService = true)
	{
		this.service = service;
		IsFedService = fedService;
	}

	/// <summary>
	/// Returns the raw name, which is null for default(OnlineService).
	/// </summary>
	public static implicit operator string(OnlineService service)
	{
		return service.service;
	}

	public static OnlineService FromName(string service)
	{
		return new OnlineService(service);
	}

	/// <summary>
	/// Unlike the implicit conversion, a null name, as in default(OnlineService), comes out as an
	/// empty string here.
	/// </summary>
	public override string ToString()
	{
		return service ?? "";
	}
}
}

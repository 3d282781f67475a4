// Stand-in for the DeltaDNA analytics library (Ixtarex.DeltaDNA), which is not here: the DDNA
// component the game derives from, its events, products and engagements. There is no collect or
// engage server: recorded events are stamped and kept in memory (RecordedEvents), events recorded
// before Init wait until it, and an engagement is answered with no decision. The configuration
// reports the live environment, so the game's live-only checks stay on.
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Ixtarex.DeltaDNA
{
	public enum EnvironmentKey
	{
		DEV,
		LIVE,
	}

	public class DDNAConfiguration
	{
		public EnvironmentKey environmentKey = EnvironmentKey.LIVE;
	}

	public class DDNASettings
	{
		public bool OnInitSendGameStartedEvent = true;
		public bool OnInitSendClientDeviceEvent = true;
		public bool OnFirstRunSendNewPlayerEvent = true;
	}

	/// <summary>
	/// The library's entry for the launcher, which looks for an OnInitialize to call: this
	/// stand-in has no native side, so there is none.
	/// </summary>
	public static class NativeDeltaDNADll
	{
	}

	/// <summary>
	/// The one live instance of T, set while it exists.
	/// </summary>
	public static class Singleton<T> where T : class
	{
		public static T Instance { get; internal set; }
	}

	public class Params
	{
		private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		/// <summary>
		/// Nested parameters and products are kept as their dictionaries, as they are sent.
		/// </summary>
		public Params AddParam(string key, object value)
		{
			if (value is Params nested)
				value = nested.AsDictionary();
			else if (value is Product product)
				value = product.AsDictionary();
			parameters[key] = value;
			return this;
		}

		public Dictionary<string, object> AsDictionary() => new Dictionary<string, object>(parameters);
	}

	public class GameEvent
	{
		public GameEvent(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public Params Parameters { get; } = new Params();

		public GameEvent AddParam(string key, object value)
		{
			Parameters.AddParam(key, value);
			return this;
		}

		public Dictionary<string, object> AsDictionary() => new Dictionary<string, object>
		{
			["eventName"] = Name,
			["eventParams"] = Parameters.AsDictionary(),
		};
	}

	/// <summary>
	/// What a transaction gives or takes: real currency and items.
	/// </summary>
	public class Product
	{
		private Dictionary<string, object> realCurrency;
		private readonly List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();

		// ISO 4217 currencies whose minor unit is not the hundredth.
		private static readonly Dictionary<string, int> MinorUnitExceptions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
		{
			["BIF"] = 0, ["CLP"] = 0, ["DJF"] = 0, ["GNF"] = 0, ["ISK"] = 0, ["JPY"] = 0, ["KMF"] = 0, ["KRW"] = 0,
			["PYG"] = 0, ["RWF"] = 0, ["UGX"] = 0, ["UYI"] = 0, ["VND"] = 0, ["VUV"] = 0, ["XAF"] = 0, ["XOF"] = 0, ["XPF"] = 0,
			["BHD"] = 3, ["IQD"] = 3, ["JOD"] = 3, ["KWD"] = 3, ["LYD"] = 3, ["OMR"] = 3, ["TND"] = 3,
		};

		/// <summary>
		/// The amount in the currency's minor units, e.g. 4.99 USD is 499 and 500 JPY is 500.
		/// </summary>
		public static int ConvertCurrency(string code, decimal value)
		{
			int exponent = MinorUnitExceptions.TryGetValue(code ?? "", out var e) ? e : 2;
			for (int i = 0; i < exponent; i++)
				value *= 10;
			return (int)decimal.Round(value, MidpointRounding.AwayFromZero);
		}

		public Product SetRealCurrency(string type, int amount)
		{
			realCurrency = new Dictionary<string, object> { ["realCurrencyType"] = type, ["realCurrencyAmount"] = amount };
			return this;
		}

		public Product AddItem(string name, string type, int amount = 1)
		{
			items.Add(new Dictionary<string, object>
			{
				["item"] = new Dictionary<string, object> { ["itemName"] = name, ["itemType"] = type, ["itemAmount"] = amount },
			});
			return this;
		}

		public Dictionary<string, object> AsDictionary()
		{
			var result = new Dictionary<string, object>();
			if (realCurrency != null)
				result["realCurrency"] = new Dictionary<string, object>(realCurrency);
			if (items.Count > 0)
				result["items"] = items.ToList();
			return result;
		}
	}

	/// <summary>
	/// A request for a decision at a decision point of the game.
	/// </summary>
	public class Engagement
	{
		public Engagement(string decisionPoint)
		{
			DecisionPoint = decisionPoint;
		}

		public string DecisionPoint { get; }

		public Params Parameters { get; } = new Params();

		public Engagement AddParam(string key, object value)
		{
			Parameters.AddParam(key, value);
			return this;
		}
	}

	/// <summary>
	/// An image message a decision may carry; there is none in a response without an "image".
	/// </summary>
	public class ImageMessage
	{
		private readonly Dictionary<string, object> image;

		private ImageMessage(Dictionary<string, object> image)
		{
			this.image = image;
		}

		public event Action OnDidReceiveResources;

		public bool IsReady { get; private set; }

		public static ImageMessage Create(Dictionary<string, object> response)
		{
			return response != null && response.TryGetValue("image", out var image) && image is Dictionary<string, object> content
				? new ImageMessage(content)
				: null;
		}

		public void FetchResources()
		{
			IsReady = true;
			OnDidReceiveResources?.Invoke();
		}

		/// <summary>
		/// There is no screen here to show it on.
		/// </summary>
		public void Show()
		{
		}
	}

	/// <summary>
	/// The analytics component: it stamps each recorded event with the user id, a session id and
	/// the time, and keeps it; events recorded before Init wait for it.
	/// </summary>
	public class DDNA : Component
	{
		private readonly List<Dictionary<string, object>> recordedEvents = new List<Dictionary<string, object>>();
		private readonly List<GameEvent> pendingEvents = new List<GameEvent>();
		private Func<DateTime> timestampFunc = () => DateTime.UtcNow;

		public static DDNA Instance => Singleton<DDNA>.Instance;

		public DDNAConfiguration Config { get; } = new DDNAConfiguration();

		public EnvironmentKey EnvironmentKey => Config.environmentKey;

		public DDNASettings Settings { get; } = new DDNASettings();

		/// <summary>
		/// The user id given to the last Init; empty until the first one, which marks a first run.
		/// </summary>
		public string UserID { get; private set; } = string.Empty;

		public string SessionID { get; private set; }

		public bool HasStarted { get; private set; }

		public bool IsDeveloperIP { get; set; }

		public string ServerVersion { get; set; }

		public List<KeyValuePair<string, object>> InitialParameters { get; } = new List<KeyValuePair<string, object>>();

		public List<KeyValuePair<string, object>> DeviceInfosParameters { get; } = new List<KeyValuePair<string, object>>();

		public IReadOnlyList<Dictionary<string, object>> RecordedEvents => recordedEvents;

		protected override void OnCreate()
		{
			base.OnCreate();
			Singleton<DDNA>.Instance = this;
		}

		protected override void OnDestroy()
		{
			if (Singleton<DDNA>.Instance == this)
				Singleton<DDNA>.Instance = null;
			base.OnDestroy();
		}

		protected void SetTimestampFunc(Func<DateTime> func)
		{
			timestampFunc = func ?? (() => DateTime.UtcNow);
		}

		/// <summary>
		/// Starts a session for the user: a first run (no user id before) records newPlayer when
		/// the settings ask for it, then the init events the settings ask for, then the events that
		/// waited for the start.
		/// </summary>
		public void Init(string userID)
		{
			bool firstRun = string.IsNullOrEmpty(UserID);
			UserID = userID;
			SessionID = Guid.NewGuid().ToString();
			HasStarted = true;
			if (firstRun && Settings.OnFirstRunSendNewPlayerEvent)
				RecordEvent(new GameEvent("newPlayer"));
			if (Settings.OnInitSendGameStartedEvent)
				RecordEvent(GameStartedEvent());
			if (Settings.OnInitSendClientDeviceEvent)
				RecordEvent(ClientDeviceEvent());
			var waiting = pendingEvents.ToList();
			pendingEvents.Clear();
			foreach (var gameEvent in waiting)
				RecordEvent(gameEvent);
		}

		/// <summary>
		/// Records the default events held back at Init, with the initial and device parameters
		/// gathered since.
		/// </summary>
		public void TriggerDefaultEvents(bool willSendGameStartedEvent, bool willSendClientDeviceEvent, bool willSendInitSaltEvent, bool firstrunEventTriggered)
		{
			if (willSendGameStartedEvent || !Settings.OnInitSendGameStartedEvent)
				RecordEvent(GameStartedEvent());
			if (willSendClientDeviceEvent || !Settings.OnInitSendClientDeviceEvent)
				RecordEvent(ClientDeviceEvent());
			if (willSendInitSaltEvent)
				RecordEvent(new GameEvent("initSalt").AddParam("salt", Guid.NewGuid().ToString("N")));
			if (firstrunEventTriggered)
				RecordEvent(new GameEvent("firstRun"));
		}

		private GameEvent GameStartedEvent()
		{
			var gameEvent = new GameEvent("gameStarted").AddParam("developerIP", IsDeveloperIP);
			if (ServerVersion != null)
				gameEvent.AddParam("serverVersion", ServerVersion);
			foreach (var parameter in InitialParameters)
				gameEvent.AddParam(parameter.Key, parameter.Value);
			return gameEvent;
		}

		private GameEvent ClientDeviceEvent()
		{
			var gameEvent = new GameEvent("clientDevice");
			foreach (var parameter in DeviceInfosParameters)
				gameEvent.AddParam(parameter.Key, parameter.Value);
			return gameEvent;
		}

		public void RecordEvent(GameEvent gameEvent)
		{
			if (gameEvent == null)
				return;
			if (!HasStarted)
			{
				pendingEvents.Add(gameEvent);
				return;
			}
			var record = gameEvent.AsDictionary();
			record["userID"] = UserID;
			record["sessionID"] = SessionID;
			record["eventTimestamp"] = timestampFunc();
			recordedEvents.Add(record);
		}

		/// <summary>
		/// There is no engage service: the answer is a decision with no content.
		/// </summary>
		public void RequestEngagement(Engagement engagement, Action<Dictionary<string, object>> onCompleted, Action<Exception> onError)
		{
			if (engagement == null)
			{
				onError?.Invoke(new ArgumentNullException(nameof(engagement)));
				return;
			}
			onCompleted?.Invoke(new Dictionary<string, object> { ["decisionPoint"] = engagement.DecisionPoint });
		}
	}
}

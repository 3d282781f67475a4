/*
 * Describes one call to an online service: HTTP method, target service, path, session, OAuth
 * scopes, protocol, parameters and timeout. Until it is sent, the request holds a placeholder URI.
 * FedRequestHandler calls ResolveUri, which asks the Federation for the service address.
 * PrepareToSend then adds an access token when scopes are needed and builds the final URI or body.
 * MakeRetryRequest clones the request while carrying forward the responses and exceptions seen so
 * far. Clones are tracked so that disposing this request also disposes them. The overloaded
 * constructors all funnel into the last one, which sets the Cache-Control and User-Agent headers.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Ixtarex;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Net.Http;
using Ixtarex.Engine;
using System.Threading.Tasks;
using System.Threading;
using System.Text;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// Generates all calls to online services, stores parameters, protocol, session, scopes...
	/// </summary>
	public class FedRequestMessage : HttpRequestMessage
	{

		/// <summary>
		/// Client ID
		/// </summary>
		private string clientId;

		/// <summary>
		/// Id de la datacenter de la session
		/// </summary>
		private string datacenter;

		/// <summary>
		/// Construct a new call to a full url
		/// <param name="path">Url to call</param>
		/// <param name="session">Session</param>
		/// </summary>
		public FedRequestMessage(string path, Session session) : this(default(OnlineService), path, session, new List<string>()) { }

		/// <summary>
		/// A space-separated scope string becomes several scopes, e.g. "social chat" gives
		/// ["social", "chat"].
		/// </summary>
		public FedRequestMessage(string url, Session session, string scope) : this(default(OnlineService), url, session, new List<string>(scope?.Split(' '))) { }

		/// <summary>
		/// Construct a new call without session.
		/// </summary>
		/// <param name="path">Url to call</param>
		/// <param name="datacenter">Data center.</param>
		/// <param name="clientId">Client identifier.</param>
		public FedRequestMessage(string path, string datacenter, string clientId) : this(default(OnlineService), path, null as Session, new List<string>(), datacenter, clientId) { }

		public FedRequestMessage(OnlineService service, string path, string datacenter, string clientId) : this(service, path, null as Session, new List<string>(), datacenter, clientId) { }

		public FedRequestMessage(OnlineService service, string path, Session session) : this(service, path, session, new List<string>()) { }

		public FedRequestMessage(OnlineService service, string path, Session session, string scope) : this(service, path, session, new List<string>(scope?.Split(' '))) { }

		/// <summary>
		/// Datacenter and client id come from the session; with a null session both stay null.
		/// </summary>
		public FedRequestMessage(OnlineService service, string path, Session session, List<string> scopes) : this(service, path, session, scopes, session?.Federation.DatacenterName, session?.ClientId) { }


		/// <summary>
		/// Initializes a new instance of the <see cref="EngineOnline.OnlinePlatform.FedRequestMessage"/> class.
		/// </summary>
		/// <param name="service">Service to call</param>
		/// <param name="path">Path to function to call</param>
		/// <param name="session">Session</param>
		/// <param name="scopes">Scopes</param>
		/// <param name="datacenter">Populated from the session by default</param>
		/// <param name="clientId">Populated from the session by default</param>
		public FedRequestMessage(OnlineService service, string path, Session session, List<string> scopes, string datacenter, string clientId) : this(service, path, session, scopes, datacenter, clientId, HttpMethod.Get, Federation.Protocol.Unspecified)
		{
	

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EngineOnline.OnlinePlatform.FedRequestMessage"/> class.
		/// </summary>
		/// <param name="service">Service.</param>
		/// <param name="path">Path.</param>
		/// <param name="session">Session.</param>
		/// <param name="scopes">Scopes.</param>
		/// <param name="datacenter">Datacenter.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <param name="method">Method.</param>
		/// <param name="protocol">Protocol.</param>
		public FedRequestMessage(OnlineService service, string path, Session session, List<string> scopes, string datacenter, string clientId, HttpMethod method, Federation.Protocol protocol)
		{
			this.Method = method;
			this.Service = service;
			this.Session = session;
			this.Path = path;
			this.Scopes = scopes;
			this.Protocol = protocol;

			this.datacenter = datacenter;
			this.clientId = clientId;

			// Add headers
			this.Headers.Add("Cache-Control", "NO-CACHE");

			string userAgent = "";
			if (this.Session != null)
			{
                // With a session, the Federation's client id and datacenter are used, not the
                // clientId/datacenter arguments, e.g. "UA (id; dc)".
                userAgent = this.Session.UserAgent + " (" + this.Session.Federation.ClientId + "; " + this.Session.Federation.DatacenterName + ")";
            }
            else
			{
				userAgent = "(" + clientId + "; " + datacenter + ")";
			}

			try
			{
				Headers.UserAgent.ParseAdd(userAgent);
			}
			catch (FormatException e)
			{
				// ParseAdd rejects malformed agents; the rethrow keeps the offending string in the
				// message for diagnosis.
				throw new FormatException("FedRequestMessage : Invalid request argument format : '" + userAgent + "' .", e);
			}

			// Starts from the localhost placeholder; UnencodedRequestUri detects it to print
			// service/path instead of a real address.
			ResetURI();
		}

		/// <summary>
		/// Responses and exceptions from earlier attempts, filled only by MakeRetryRequest on the
		/// new copy.
		/// </summary>
		private List<HttpResponseMessage> responses = new List<HttpResponseMessage>();
		private List<Exception> exceptions = new List<Exception>();

		/// <summary>
		/// Each instance, clones included, gets its own source, so Cancel on one request does not
		/// reach its retries.
		/// </summary>
		private CancellationTokenSource cts = new CancellationTokenSource();

		public AsyncTimeout Timeout { get; set; } = 100000;

		private readonly RequestParameters parameters = new RequestParameters();

		/// <summary>
		/// Clones made with bounded=true, owned by this request and disposed with it.
		/// </summary>
		private List<FedRequestMessage> boundedRequests = new List<FedRequestMessage>();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				boundedRequests.ForEach(x => x.Dispose());
			}
			base.Dispose(disposing);
		}

		protected virtual async Task<Uri> PrepareToSend(Uri baseUri, string path, CancellationToken ct)
		{
			// A token is added only when a session and at least one scope exist and the base
			// address carries no query of its own.
			if (this.Session != null && Scopes.Count > 0)
			{
				if (string.IsNullOrEmpty(baseUri.Query))
				{
					Parameters["access_token"] = await this.Session.GetAccessToken(Scopes, true, null, ct);
					ct.ThrowIfCancellationRequested();
				}
			}

			// POST sends the parameters as the body and keeps the URI bare; other methods put them
			// in the query string.
			if (Method == HttpMethod.Post)
			{
				RequestUri = new Uri(baseUri, path);
				Content = Parameters.Content;
			}
			else
			{
				// The "?" appears only when there are parameters, so a GET with none resolves to
				// just base+path.
				string questionMarkNeeded = Parameters.Count > 0 ? "?" : "";
				RequestUri = new Uri(baseUri, path + questionMarkNeeded + Parameters.ToString());
			}
			return RequestUri;
		}

		public void ResetURI()
		{
			RequestUri = new Uri("http://localhost");
		}

		public async Task<Uri> ResolveUri(Federation fed, System.Threading.CancellationToken ct)
		{
			// With no service, Path must be a full absolute URL; it becomes the base and the
			// relative part is empty.
			if (Service == default(OnlineService))
				return await PrepareToSend(new Uri(Path), "", ct);
			string serviceAdress = await fed.LocateService(Service, Protocol, ct);
			ct.ThrowIfCancellationRequested();
			return await PrepareToSend(new Uri(serviceAdress), Path, ct);
		}

		private async Task<string> ResolveService(Federation fed, System.Threading.CancellationToken ct)
		{
			string serviceAdress = await fed.LocateService(Service, Protocol, ct);
			if (string.IsNullOrEmpty(serviceAdress))
				throw new OnlineRequestFailedException($"Failed to locate service {Service}");
			return serviceAdress;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Credential: ");
			sb.Append(this.Session?.Credential ?? "");
			sb.Append(", Method: ");
			sb.Append(Method);
			sb.Append(", RequestUri: '");
			sb.Append(UnencodedRequestUri);
			sb.Append(", Content: ");
			sb.Append(Content);
			sb.Append(", Service: ");
			sb.Append(Service.ToString());
			sb.Append(", Scopes: ");
			sb.Append(String.Join(",", Scopes));
			return sb.ToString();
		}

		public string UnencodedRequestUri
		{
			get
			{
				if (RequestUri?.ToString() == "http://localhost/")
				{
					return $"{Service}/{Path}?{Parameters.ToUnencodedString()}";
				}
				else
					return Uri.UnescapeDataString(RequestUri?.ToString() ?? "");
			}
		}

		public LogContext LogContext
		{
			get
			{
				// The access_token parameter is dropped and the query cut from the URL, so the
				// token stays out of logs.
				return new LogContext("FedRequest", new { Url = UnencodedRequestUri.Split('?')[0], Method = Method.Method, Content = Content, Service = Service.ToString(), Parameters = Parameters.Where(x => x.Key != "access_token").ToDictionary(x => x.Key, x => x.Value.Value), Scopes=Scopes, Protocol=Protocol.ToString(), Timeout = Timeout.TimeSpan.ToString() });
			}
		}


		private FedRequestMessage Clone(bool bounded = true)
		{
			// The constructor adds its own Cache-Control and User-Agent headers, so the copy's
			// headers are cleared and replaced by this request's full set below.
			var req = new FedRequestMessage(Service, Path, Session, Scopes, datacenter, clientId, Method, Protocol) { Version = Version };

			// copy Properties
			foreach (KeyValuePair<string, object> property in Properties)
			{
				req.Properties.Add(property);
			}

			// copy Headers
			req.Headers.Clear();
			foreach (KeyValuePair<string, System.Collections.Generic.IEnumerable<string>> header in Headers)
			{
				req.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}

			// copy parameters
			foreach (var param in Parameters)
			{
				req.parameters[param.Key] = param.Value;
			}

			req.Protocol = Protocol;

			req.Timeout = Timeout;

			// Tracked clones are disposed by this request's Dispose; pass false to hand ownership
			// to the caller.
			if (bounded)
			{
				boundedRequests.Add(req);
			}

			return req;
		}

		public FedRequestMessage MakeRetryRequest(HttpResponseMessage response) => MakeRetryRequest(response, null);

		/// <summary>
		/// The copy records this request's earlier responses and exceptions followed by the given
		/// ones.
		/// </summary>
		public FedRequestMessage MakeRetryRequest(HttpResponseMessage response, Exception exception)
		{
			// History accumulates: if this request holds [r1] and the call passes r2, the copy
			// holds [r1, r2].
			var req = this.Clone();
			req.exceptions.AddRange(exceptions);
			req.responses.AddRange(responses);

			if (exception != null)
			{
				req.exceptions.Add(exception);
			}
			if (response != null)
			{
				req.responses.Add(response);
			}
			return req;
		}

		public IReadOnlyList<HttpResponseMessage> Responses => responses.AsReadOnly();

		public IReadOnlyList<Exception> Exceptions => exceptions.AsReadOnly();

		public CancellationToken CancellationToken => cts.Token;

		public void Cancel() => cts.Cancel();

		public Session Session
		{
			get;
			private set;
		}

		public OnlineService Service
		{
			get;
			private set;
		}


		public string Path
		{
			get;
			private set;
		}

		public List<string> Scopes
		{
			get;
			private set;
		}

		public Federation.Protocol Protocol
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the request parameters
		/// </summary>
		/// <value>
		/// The parameters.
		/// </value>
		public RequestParameters Parameters
		{
			get
			{
				return parameters;
			}
		}
	}
}

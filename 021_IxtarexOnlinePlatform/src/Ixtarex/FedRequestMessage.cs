/*
 * Models one HTTP request to an online service that is found through a federation. Callers build
 * it with a path, session, scopes and parameters; until ResolveUri runs, RequestUri is only a
 * localhost placeholder. ResolveUri asks the federation for the service's base address, then
 * PrepareToSend fetches an access token when scopes are set and places the parameters in the query
 * or, for POST, in the body. MakeRetryRequest clones the request and extends its history of
 * responses and exceptions, and the request keeps its clones and disposes them with itself.
 */
namespace Ixtarex
{
using Collections;
using Json;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Util;

namespace OnlinePlatform
{
	public class FedRequestMessage : HttpRequestMessage
	{
		public FedRequestMessage(string path, Session session) : this(default(OnlineService), path, session, new List<string>()) { }
		/// <summary>
		/// A space-separated scope string is split into the scope list, so "read write" gives two
		/// scopes; a null scope gives an empty list, and PrepareToSend then fetches no token.
		/// </summary>
		public FedRequestMessage(string path, Session session, string scope) : this(default(OnlineService), path, session, new List<string>(scope?.Split(' ') ?? new string[0])) { }
		public FedRequestMessage(string path, string datacenter, string clientId) : this(default(OnlineService), path, (Session)null, new List<string>(), datacenter, clientId) { }
		public FedRequestMessage(OnlineService service, string path, string datacenter, string clientId) : this(service, path, (Session) null, new List<string>(), datacenter, clientId) { }
		public FedRequestMessage(OnlineService service, string path, Session session) : this(service, path, session, new List<string>()) { }
		public FedRequestMessage(OnlineService service, string path, Session session, string scope) : this(service, path, session, new List<string>(scope?.Split(' ') ?? new string[0])) { }
		/// <summary>
		/// Datacenter and client id come from the session's federation; a null session leaves both
		/// null.
		/// </summary>
		public FedRequestMessage(OnlineService service, string path, Session session, List<string> scopes) : this(service, path, session, scopes, session?.Federation.DatacenterName, session?.ClientId) { }
		/// <summary>
		/// Requests default to GET with an unspecified federation protocol.
		/// </summary>
		public FedRequestMessage(OnlineService service, string path, Session session, List<string> scopes, string datacenter, string clientId) : this(service, path, session, scopes, datacenter, clientId, HttpMethod.Get, Federation.Protocol.Unspecified) { }
		public FedRequestMessage(OnlineService service, string path, Session session, List<string> scopes, string datacenter, string clientId, HttpMethod method, Federation.Protocol protocol)
		{
			Method = method;
			Service = service;
			Session = session;
			Path = path;
			Scopes = scopes;
			Protocol = protocol;
			this.datacenter = datacenter;
			this.clientId = clientId;

			Headers.Add("Cache-Control", "NO-CACHE");

			// With a session the agent reads like "App/1.0 (client; dc)", built from the session's
			// federation even when other datacenter or client id values were passed in; without
			// one only the parenthesised part is used.
			string userAgent = "";
			if (Session != null)
			{
				userAgent = Session.UserAgent + " (" + Session.Federation.ClientId + "; " + Session.Federation.DatacenterName + ")";
			}
			else
			{
				userAgent = "(" + clientId + "; " + datacenter + ")";
			}
			try
			{
				// ParseAdd rejects text that is not a valid User-Agent value; the rethrown
				// FormatException names the offending string.
				Headers.UserAgent.ParseAdd(userAgent);
			}
			catch (FormatException e)
			{
				throw new FormatException("FedRequestMessage : Invalid request argument format : '" + userAgent + "' .", e);
			}
			// Starts at the placeholder address that UnencodedRequestUri recognises as not yet
			// resolved.
			ResetURI();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Retry copies made by Clone belong to this request and are disposed with it.
				boundedRequests.ForEach(x => x.Dispose());
			}
			base.Dispose(disposing);
		}

		///
		/// <summary>
		/// Called early in SendAsync in RequestHandler. This function is responsible for binding a session state and return a valid request Uri
		/// </summary>
		///
		protected virtual async Task<Uri> PrepareToSend(Uri baseUri, string path, CancellationToken ct)
		{
			// A token is added only when there is a session, at least one scope and a base address
			// with no query yet; it becomes the access_token parameter, so it travels in the query
			// for GET and in the body for POST.
			if (Session != null && Scopes.Count > 0 && string.IsNullOrEmpty(baseUri.Query))
			{
				Parameters["access_token"] = await Session.GetAccessToken(Scopes, true, null, ct);
				ct.ThrowIfCancellationRequested();
			}
			if (Method == HttpMethod.Post)
			{
				// POST sends the parameters as the body, serialized by Parameters.FormatType, and
				// leaves the path without a query.
				RequestUri = new Uri(baseUri, path);
				Content = Parameters.Content;
				Log.Info($"[{this.Session?.FedId}] Send POST request {HideAccessToken(RequestUri.ToString())} with parameters {HideAccessToken(Parameters.ToString())}", LogContext, "Online");
			}
			else
			{
				// Other methods append the parameters as a query, adding "?" only when any exist:
				// path "items" with q=1 becomes "items?q=1", resolved against the base address.
				string separator = Parameters.Count > 0 ? "?" : "";
				RequestUri = new Uri(baseUri, path + separator + Parameters.ToString());
				Log.Info($"[{this.Session?.FedId}] Send {Method} request {HideAccessToken(RequestUri.ToString())}", LogContext, "Online");
			}
			return RequestUri;
		}

		internal static string HideAccessToken(string text)
		{
			if (text == null)
			{
				return null;
			}
			// The value after access_token= or "access_token":" is replaced up to the next & or
			// quote, so "a?access_token=xyz&b=1" becomes "a?access_token=***&b=1"; null text
			// returns null.
			return Regex.Replace(text, @"(access_token""?\s*[=:]\s*""?)[^&""]*", "$1***");
		}

		public void ResetURI()
		{
			// UnencodedRequestUri compares against this exact address to spot an unresolved
			// request.
			var mockBaseUri = new Uri("http://localhost");
			RequestUri = mockBaseUri;
		}

		public async Task<Uri> ResolveUri(Federation fed, CancellationToken ct)
		{
			// this works even if Service is not initialized (in which case, we have a
			// URI ready)
			if ((string)Service == (string)default(OnlineService))
			{
				// With no service, the path must be a complete absolute URI; it becomes the base
				// that PrepareToSend builds on.
				return await PrepareToSend(new Uri(Path), "", ct);
			}
			// The federation supplies the base address for this service and protocol, and the
			// request path is resolved against it.
			string baseUri = await fed.LocateService(this.Service, Protocol, ct);
			ct.ThrowIfCancellationRequested();

			return await PrepareToSend(new Uri(baseUri), Path, ct);
		}

		/// <summary>
		/// Locates the service the same way, logs the address and turns a null or empty address
		/// into OnlineRequestFailedException.
		/// </summary>
		private async Task<string> ResolveService(Federation fed, CancellationToken ct)
		{
			var serviceBase = await fed.LocateService(this.Service, Protocol, ct);
			Log.Debug("Address of [" + this.Service.ToString() + "]: [" + serviceBase + "]", this.LogContext, "Online");
			if (string.IsNullOrEmpty(serviceBase))
			{
				throw new OnlineRequestFailedException(
					$"Failed to locate service {Service}",
					(HttpResponseMessage)null, null, null);
			}
			return serviceBase;
		}

		public override string ToString()
		{
			var request = new StringBuilder();
			request.Append("Credential: ");
			request.Append((string)(this.Session?.Credential ?? ""));
			request.Append(", Method: ");
			request.Append(Method);
			request.Append(", RequestUri: '");
			request.Append(UnencodedRequestUri);
			request.Append(", Content: ");
			request.Append(Content);
			request.Append(", Service: ");
			request.Append(Service.ToString());
			request.Append(", Scopes: ");
			request.Append(string.Join(",", Scopes));
			return request.ToString();
		}

        public string UnencodedRequestUri
        {
            get{
                // Before resolution this shows "Service/Path?params" with raw parameter text, e.g.
                // "catalog/items?q=a b"; afterwards it unescapes the real request address.
                return (RequestUri?.ToString() == "http://localhost/") ? $"{Service}/{Path}?{Parameters.ToUnencodedString()}" : Uri.UnescapeDataString(RequestUri?.ToString() ?? "");
            }
        }




        #region clone
        /// <summary>
        /// Rebuilds the request through the full constructor, which resets RequestUri to the
        /// placeholder, so a clone must be resolved again before sending; Content is not copied.
        /// The Scopes list and the parameter values are shared with this request, not duplicated.
        /// </summary>
        private FedRequestMessage Clone(bool bounded = true)
		{
			var request = new FedRequestMessage(Service, Path, Session, Scopes, datacenter, clientId, Method, Protocol);
			request.Version = this.Version;
			foreach (KeyValuePair<string, object> property in Properties)
			{
				request.Properties.Add(property);
			}
			// Drops the headers the constructor just added so the original's headers, User-Agent
			// included, are copied exactly once.
			request.Headers.Clear();
			foreach (KeyValuePair<string, IEnumerable<string>> header in Headers)
			{
				request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			foreach (KeyValuePair<string, RequestValue> parameter in Parameters)
			{
				request.parameters[parameter.Key] = parameter.Value;
			}
			request.Protocol = this.Protocol;
			request.Timeout = this.Timeout;
			if (bounded)
			{
				boundedRequests.Add(request);
			}
			return request;
		}

		///
		/// <inheritdoc cref="MakeRetryRequest(HttpResponseMessage,Exception)" />
		///
		public FedRequestMessage MakeRetryRequest(HttpResponseMessage response)
		{
			return MakeRetryRequest(response, null);
		}

		///
		/// <summary>
		/// Creates a copy of this request and returns it.
		/// If supplied, adds a new response and a new exception to the copy.
		/// </summary>
		///
		public FedRequestMessage MakeRetryRequest(HttpResponseMessage response, Exception exception)
		{
			// The clone's history holds this request's earlier entries followed by the
			// response and exception given here.
			var newRequest = Clone();
			newRequest.exceptions.AddRange(exceptions);
			newRequest.responses.AddRange(responses);
			// Null arguments are skipped, so the history holds only real responses and exceptions.
			if (exception != null)
				newRequest.exceptions.Add(exception);
			if (response != null)
				newRequest.responses.Add(response);
			return newRequest;
		}
		#endregion


		///
		/// <summary>
		/// Gets a read-only copy of the responses of all previous requests. Items
		/// are added each time FedRequest.MakeRetryRequest(HttpResponseMessage response) is called.
		/// </summary>
		///
		public IReadOnlyList<HttpResponseMessage> Responses
		{
			// AsReadOnly wraps the live list, so the view shows entries added later rather than a
			// snapshot.
			get { return responses.AsReadOnly(); }
		}

		///
		/// <summary>
		/// Gets a read-only copy of the exceptions of all previous requests. Items
		/// are added each time FedRequest.MakeRetryRequest(HttpResponseMessage response, Exception exception) is called.
		/// </summary>
		///
		public IReadOnlyList<Exception> Exceptions
		{
			get { return exceptions.AsReadOnly(); }
		}

		private List<HttpResponseMessage> responses = new List<HttpResponseMessage>();
		private List<Exception> exceptions = new List<Exception>();
		/// <summary>
		/// One source per request; CancellationToken exposes its token and Cancel fires it.
		/// </summary>
		private CancellationTokenSource cts = new CancellationTokenSource();

		///
		/// <summary>
		/// Gets the CancellationToken used to cancel this specific request.
		/// </summary>
		///
		public CancellationToken CancellationToken
		{
			get { return cts.Token; }
		}


		///
		/// <summary>
		/// Cancel this specific request
		/// </summary>
		///
		public void Cancel()
		{
			cts.Cancel();
		}

		public Session Session { private set; get; }
		public OnlineService Service { private set; get; }
		public string Path { private set; get; }
		///<summary>Gets the list of OAuth scopes that will be appended to the request</summary>
		public List<string> Scopes { private set; get; }
		public AsyncTimeout Timeout { get; set; } = 100000;
		public Federation.Protocol Protocol { get; set; }

		/// <summary>
		/// The field is read-only but the dictionary is mutable; Clone fills a clone's dictionary
		/// through this field.
		/// </summary>
		private readonly RequestParameters parameters = new RequestParameters();
		private string clientId;
		private string datacenter;
		public RequestParameters Parameters
		{
			get { return parameters; }
		}
		private List<FedRequestMessage> boundedRequests = new List<FedRequestMessage>();

        #region LogContext
        public LogContext LogContext
        {
            get
            {
                // Built anew on each access; the URL goes through HideAccessToken and an
                // access_token parameter is logged as ***.
                return new LogContext("FedRequest",
                    new {
                        url = HideAccessToken(UnencodedRequestUri),
                        method = Method.Method,
                        content = Content,
                        service = Service.ToString(),
                        parameters = Parameters.ToDictionary(x => x.Key, x => x.Key == "access_token" ? (object)"***" : x.Value.Value),
                        scopes = Scopes,
                        protocol = Protocol.ToString(),
                        timeout = Timeout.TimeSpan.ToString()
                    });
            }
        }
        #endregion
    }
}
}

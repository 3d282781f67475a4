/*
 * Keeps a long-lived streaming HTTP request open and turns each "data:" line of the body into an
 * Alert, or a subclass picked by its "type" field, raised through AlertReceived. A retry loop
 * wraps a reconnect loop, which wraps a line reader. A stream that ends is reopened at once, while
 * a failure waits with doubling backoff before retrying. All loops share one token, linked to the
 * session's token, which StopListening and Dispose cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using Ixtarex.Logs;
using Ixtarex.Collections;
using Ixtarex.Util;

using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.OnlinePlatform
{
	public class Alert
	{
		[JsonProperty("type")]
		public AlertType Type { get; private set; }

		/// <summary>
		/// JValue.ToString returns the raw text, which converts implicitly to AlertType; the JSON
		/// must contain "type".
		/// </summary>
		public Alert(JObject obj)
		{
			Type = obj["type"].ToString();
		}
	}

	/// <summary>
	/// Built by CreateAlertObject for "message" alerts; the JSON must also carry "transport".
	/// </summary>
	public class MessageAlert : Alert
	{
		public string Transport { get; private set; }

		public MessageAlert(JObject obj) : base(obj)
		{
			Transport = obj["transport"].ToString();
		}
	}

	public class ConnectionRequestAlert : Alert
	{
		public string ConnectionType { get; private set; }

		public ConnectionRequestAlert(JObject obj) : base(obj)
		{
			ConnectionType = obj["connection_type"].ToString();
		}
	}

	/// <summary>
	/// Built for "invitation" alerts; reads "room" and "credential", both required.
	/// </summary>
	public class InvitationAlert : Alert
	{
		public string Room { get; private set; }
		public Credential Credential { get; private set; }

		public InvitationAlert(JObject obj) : base(obj)
		{
			Room = obj["room"].ToString();
			Credential = obj["credential"].ToString();
		}
	}

	public class AlertListener : IDisposable
	{
		private Session session;
		CancellationTokenSource cancellationSource;

		CancellationToken cancellationToken
		{
			// The source is created on first use and linked to session.CancellationToken, so
			// cancelling either the session or this listener stops every loop below.
			get { return (cancellationSource ?? (cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(session.CancellationToken))).Token; }
		}

		Task listenTask;
		/// <summary>
		/// Read by StartListen on every connect and reconnect, so a change takes effect at the next
		/// reconnect.
		/// </summary>
		public bool GetTargetAlerts = false;

		public event EventHandler<Alert> AlertReceived;

		public AlertListener(Session session)
		{
			this.session = session;
		}

		/// <summary>
		/// Only cancels; unlike StopListening it does not wait for the listen task to finish.
		/// </summary>
		public void Dispose()
		{
			if(cancellationSource != null)
			{
				MoreAsync.CancelAndDispose(ref cancellationSource);
			}
		}

		public void StartListening()
		{
			StartListening(Enumerable.Empty<Credential>());
		}

		public void StartListening(IEnumerable<AlertType> alertType)
		{
			StartListening(Enumerable.Empty<Credential>(), alertType);
		}

		public void StartListening(IEnumerable<Credential> targets)
		{
			StartListening(targets, AlertType.All);
		}

		public void StartListening(IEnumerable<Credential> targets, IEnumerable<AlertType> types)
		{
			// Not awaited: the loop runs in the background until the token is cancelled, and
			// listenTask keeps it for StopListening.
			listenTask = StartListening(targets, types, cancellationToken);
		}

		public async Task StopListening(CancellationToken ct)
		{
			Log.Info(GetType().Name + "." + MoreReflection.GetCaller(), GetType().Name);
			if(cancellationSource != null) { MoreAsync.CancelAndDispose(ref cancellationSource); }
			if(listenTask != null)
			{
				// Waits for the cancelled loop to wind down, passing ct to WithCancellation;
				// listenTask is cleared only after this await returns.
				await listenTask.WithCancellation(false, ct);
				listenTask = null;
			}
		}

		async Task StartListening(IEnumerable<Credential> targets, IEnumerable<AlertType> types, CancellationToken ct)
		{
			int delay = 0;
			// Listen returns normally only after cancellation, so this loop ends on cancellation
			// and otherwise only leaves through the catches.
			while(!ct.IsCancellationRequested)
			{
				try
				{
					await Listen(targets, types, ct);
					delay = 0;
				}
				catch(OperationCanceledException)
				{
					Log.Info("Kairos listen cancelled");
				}
				catch(Exception ex)
				{
					// Backoff from 0: failures give 1, 2, 4, ... 256 seconds, then 512 is clamped
					// to 300, capping the wait at five minutes.
					delay = Clamp(delay * 2, 1, 300);
					Log.Warning(string.Format("Kairos listen failed with error : {0}. Retry in {1} seconds.", ex.Message, delay), exception: ex);
				}
				if(!ct.IsCancellationRequested)
				{
					// After a cancellation inside Listen the delay keeps its last value, but this
					// check skips the wait once the token is cancelled.
					await Task.Delay(TimeSpan.FromSeconds(delay), ct);
				}
			}
		}

		async Task Listen(IEnumerable<Credential> targets, IEnumerable<AlertType> types, CancellationToken ct)
		{
			// Swallowing OperationCanceledException here lets the while test decide whether to
			// reconnect or stop; other exceptions escape to the backoff loop.
			while(!ct.IsCancellationRequested)
			{
				try
				{
					using(var response = await StartListen(targets, types, ct))
					{
						ct.ThrowIfCancellationRequested();
						using(var listeningStream = await response.Content.ReadAsStreamAsync(ct))
						{
							ct.ThrowIfCancellationRequested();
							using(var listeningStreamReader = new StreamReader(listeningStream))
							{
								while(!ct.IsCancellationRequested)
								{
									Alert alert = await Read(listeningStreamReader, ct);
									if(ct.IsCancellationRequested)
									{
										break;
									}
									// Read returns null at end of stream; breaking here disposes
									// the response and the outer loop opens a new request without
									// delay.
									if(alert == null)//stream end
									{
										break;
									}
									OnAlertReceived(alert);
								}
							}
						}
					}
				}
				catch(OperationCanceledException)
				{

				}
			}
		}

		protected virtual void OnAlertReceived(Alert alert)
		{
			AlertReceived?.Invoke(this, alert);
		}

		private async Task<HttpResponseMessage> StartListen(IEnumerable<Credential> targets, IEnumerable<AlertType> types, CancellationToken ct)
		{
			// The request is disposed once sent; the returned response, and its body stream,
			// belong to the caller.
			using(var request = GetTargetAlerts ? AlertsApi.GetTargetAlerts(session, types, targets) : AlertsApi.ListenRequest(session, types, targets))
			{
				// An infinite timeout, because the event stream stays open for as long as the
				// listener runs.
				request.Timeout = (AsyncTimeout)Timeout.Infinite;
				// ResponseHeadersRead returns as soon as headers arrive, so the unbounded body can
				// be read line by line instead of buffered.
				return await session.Federation.SendRequest(request, HttpCompletionOption.ResponseHeadersRead, ct);
			}
		}

		private static Alert CreateAlertObject(JObject jObject)
		{
			// Only three types get subclasses; every other name, including ones not in AlertType,
			// falls back to a plain Alert.
			switch(jObject["type"].ToString())
			{
				case "message": return new MessageAlert(jObject);
				case "connection_request": return new ConnectionRequestAlert(jObject);
				case "invitation": return new InvitationAlert(jObject);
				default: return new Alert(jObject);
			}
		}

		/// <summary>
		/// Skips lines until one starts with "data:", e.g.
		/// data:{"type":"invitation","room":"r","credential":"c"} gives an InvitationAlert, and
		/// returns null at end of stream or on cancellation.
		/// </summary>
		async Task<Alert> Read(StreamReader streamReader, CancellationToken ct)
		{
			Alert alert = null;
			while(!ct.IsCancellationRequested)
			{
				try
				{
					string dataString = await streamReader.ReadLineAsync(ct);
					if(dataString == null)
					{
						break;
					}
					if(dataString.StartsWith("data:"))
					{
						// Each event must fit on one "data:" line; the JSON after the prefix is
						// parsed as a whole object.
						var jObject = Json.LoadObject(dataString.Substring("data:".Length));
						alert = CreateAlertObject(jObject);
						break;
					}
				}
				catch(TaskCanceledException) { break; }
			}
			return alert;
		}


		/// <summary>
		/// With min above max the result is always max, because Math.Min is applied last.
		/// </summary>
		public static int Clamp(int f, int min, int max)
		{
			return Math.Min(max, Math.Max(min, f));
		}
	}
}

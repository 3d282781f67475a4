/*
 * Keeps a long-lived HTTP request open to the platform's alert endpoint and turns each streamed
 * "data:" line into an Alert raised through AlertReceived. StartListening stores a background task
 * whose outer loop retries with a growing delay. Inside it, Listen reopens the request whenever
 * the stream ends, and Read pulls lines until it reaches a data line or the end of the stream. All
 * loops watch one token that is linked to the session's token and that StopListening and Dispose
 * cancel.
 */
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace EngineOnline.OnlinePlatform
{
	/// <summary>
	/// Each alert constructor reads its keys through the JObject indexer and ToString, so a JSON
	/// object missing "type", or the key a subclass adds, makes construction throw.
	/// </summary>
	public class Alert
	{
		[JsonProperty("type")]
		public AlertType Type{ get; private set; }
		public Alert(JObject obj)
		{
			this.Type = (AlertType)obj["type"].ToString();
		}
	}
	public class MessageAlert : Alert
	{
		public string Transport { get; private set; }
		public MessageAlert(JObject obj) : base(obj)
		{
			this.Transport = obj["transport"].ToString();
		}
	}
	public class ConnectionRequestAlert : Alert
	{
		public string ConnectionType { get; private set; }
		public ConnectionRequestAlert(JObject obj) : base(obj)
		{
			this.ConnectionType = obj["connection_type"].ToString();
		}
	}
	public class InvitationAlert : Alert
	{
		public string Room { get; private set; }

		public Credential Credential { get; private set; }
		public InvitationAlert(JObject obj) : base(obj)
		{
			this.Room = obj["room"].ToString();
			this.Credential = (Credential)obj["credential"].ToString();
		}
	}
	public class AlertListener : IDisposable
	{
		public event EventHandler<Alert> AlertReceived;

		private Session session;
		private CancellationTokenSource cancellationSource;
		/// <summary>
		/// Created on first read as a source linked to the session's token, so cancelling either
		/// the session or this listener stops the loops; a new source is made whenever the field is
		/// null.
		/// </summary>
		private CancellationToken cancellationToken => (cancellationSource ?? (cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(session.CancellationToken))).Token;
		private Task listenTask;
		/// <summary>
		/// Chooses which request StartListen sends: the target-alerts request when true, otherwise
		/// the plain listen request. It is read again each time a request is opened.
		/// </summary>
		public bool GetTargetAlerts = false;
		public AlertListener(Session session)
		{
			this.session = session;
		}


		public void Dispose()
		{
			if (cancellationSource != null)
			{
				MoreAsync.CancelAndDispose(ref cancellationSource);
			}
		}
		public void StartListening() => StartListening(new Credential[0]);
		public void StartListening(IEnumerable<AlertType> alertType) =>
			StartListening(new Credential[0], alertType);
		public void StartListening(IEnumerable<Credential> targets) =>
			StartListening(targets, AlertType.All);
		public void StartListening(IEnumerable<Credential> targets, IEnumerable<AlertType> types)
		{
			this.listenTask = StartListening(targets, types, this.cancellationToken);
		}
		public async Task StopListening(CancellationToken ct)
		{
			if (cancellationSource != null)
			{
				MoreAsync.CancelAndDispose(ref cancellationSource);
			}
			if (this.listenTask != null)
			{
				await this.listenTask.WithCancellation(false, ct);
				this.listenTask = null;
			}
		}

		private async Task StartListening(IEnumerable<Credential> targets, IEnumerable<AlertType> types, CancellationToken ct)
		{
			// Delay in seconds before the next attempt. A failed attempt doubles it within 1 to
			// 300, so repeated failures wait 1, 2, 4 ... 256, then 300 seconds. An attempt that
			// returns normally resets it to 0, and a cancellation leaves it unchanged.
			int delay = 0;
			while (!ct.IsCancellationRequested)
			{
				try
				{
					await Listen(targets, types, ct);

					// No interrupt exception ?
					//  Reset delay
					delay = 0;
				}
				catch (OperationCanceledException) { }
				catch (Exception)
				{
					//  Exponnential back off delay
					delay = Clamp(delay * 2, 1, 300);
				}
				// Checked again so a cancelled listener exits without one more wait; Task.Delay
				// itself throws if the token is cancelled during the wait.
				if (!ct.IsCancellationRequested)
				{
					await Task.Delay(TimeSpan.FromSeconds(delay), ct);
				}
			}
		}

		/// <summary>
		/// Reconnects at once, with no delay, each time the stream ends, and only cancellation ends
		/// the loop. Any exception other than OperationCanceledException escapes to the retry loop
		/// above.
		/// </summary>
		private async Task Listen(IEnumerable<Credential> targets, IEnumerable<AlertType> types, CancellationToken ct)
		{
			while (!ct.IsCancellationRequested)
			{
				try
				{
					using (var response =
						await StartListen(targets, types, ct))
					{
						ct.ThrowIfCancellationRequested();

						using (var listeningStream = await response.Content.ReadAsStreamAsync())
						{
							ct.ThrowIfCancellationRequested();

							using (var listeningStreamReader = new System.IO.StreamReader(listeningStream))
							{
								while (!ct.IsCancellationRequested)
								{
									Alert alert = await Read(listeningStreamReader, ct);
									if (ct.IsCancellationRequested)
									{
										return;
									}
									else if (alert != null)
									{
										OnAlertReceived(alert);
									}
									else
									{
										// null alert means end of stream, interrupt exception
										break;
									}
								}
							}
						}
					}
				}
				catch (OperationCanceledException) { }
			}
		}
		protected virtual void OnAlertReceived(Alert alert)
		{
			this.AlertReceived?.Invoke(this, alert);
		}
		private async Task<HttpResponseMessage> StartListen(IEnumerable<Credential> targets, IEnumerable<AlertType> types, CancellationToken ct)
		{
			using (var request =  this.GetTargetAlerts ? AlertsApi.GetTargetAlerts(this.session, types, targets) :  AlertsApi.ListenRequest(this.session, types, targets))
			{
				// The stream stays open indefinitely, so the request timeout is switched off.
				// ResponseHeadersRead lets the call return as soon as the headers arrive, so the
				// body can be read as a stream.
				request.Timeout = (AsyncTimeout)Timeout.Infinite;
				return await this.session.Federation.SendRequest(request, HttpCompletionOption.ResponseHeadersRead, ct);
			}
		}
		private static Alert CreateAlertObject(JObject jObject)
		{
			switch(jObject["type"].ToString())
			{
				case "message":
					return new MessageAlert(jObject);
				case "connection_request":
					return new ConnectionRequestAlert(jObject);
				case "invitation":
					return new InvitationAlert(jObject);
				default:
					return new Alert(jObject);
			}
		}
		/// <summary>
		/// Skips every line not starting with "data:" and parses the rest of the first data line as
		/// JSON, so "data:{\"type\":\"message\",\"transport\":\"t\"}" yields a MessageAlert.
		/// Returns null at end of stream or on cancellation, which Listen treats as the stream
		/// ending.
		/// </summary>
		private async Task<Alert> Read(System.IO.StreamReader streamReader, CancellationToken ct)
		{
			Alert alert = null;
			while (!ct.IsCancellationRequested)
			{
				try
				{
					var alertInfo = await streamReader.ReadLineAsync();
					if (alertInfo == null)
					{
						break;
					}

					if (alertInfo.StartsWith("data:"))
					{
						var alertObject = Json.LoadObject(alertInfo.Substring("data:".Length));
						alert = CreateAlertObject(alertObject);
						break;
					}
				}
				catch (TaskCanceledException)
				{
					break;
				}
			}
			return alert;
		}


		public static int Clamp(int f, int min, int max)
		{
			return Math.Min(max, Math.Max(min, f));
		}
	}
}

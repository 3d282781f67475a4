/*
 * Builds FedRequestMessage objects for the alert service. The two streaming GET subscriptions
 * share every parameter and differ only in resource path, "alerts/me" or "alerts/targets"; a third
 * method sends an alert by POST.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;

namespace Ixtarex.OnlinePlatform
{
	public static class AlertsApi
	{
		public static FedRequestMessage ListenRequest(Session session, IEnumerable<AlertType> alertTypes, IEnumerable<Credential> targets)
		{
			string resource = "alerts/me";
			var message = new FedRequestMessage(OnlineService.Alert, resource, session, "alert");
			message.Parameters.FormatType = RequestParametersSerializationFormat.FormUrlEncodedCustom;
			message.Method = HttpMethod.Get;
			message.Parameters["push_method"] = "streaming";
			// string.Join calls ToString on each AlertType, e.g. Message and Invitation give
			// "message,invitation".
			message.Parameters["alert_types"] = string.Join(",", alertTypes);
			message.Parameters["content_type"] = "event-stream";
			// Credentials are joined with spaces, so two targets a and b become "a b".
			message.Parameters.TryAdd("targets", string.Join(" ", targets));

			return message;
		}

		public static FedRequestMessage GetTargetAlerts(Session session, IEnumerable<AlertType> alertTypes, IEnumerable<Credential> targets)
		{
			string resource = "alerts/targets";
			var message = new FedRequestMessage(OnlineService.Alert, resource, session, "alert");
			message.Parameters.FormatType = RequestParametersSerializationFormat.FormUrlEncodedCustom;
			message.Method = HttpMethod.Get;
			message.Parameters["push_method"] = "streaming";
			message.Parameters["alert_types"] = string.Join(",", alertTypes);
			message.Parameters["content_type"] = "event-stream";
			message.Parameters.TryAdd("targets", string.Join(" ", targets));

			return message;
		}

		/// <summary>
		/// JsonConvert writes Type as "type" through AlertType's converter; subclass public
		/// properties such as Transport are also written, under their C# names.
		/// </summary>
		public static FedRequestMessage PostAlert(Session session, Credential receiver, Alert alert)
		{
			string resource = string.Format("/alerts/{0}", receiver);
			var request = new FedRequestMessage(OnlineService.Alert, resource, session, "alert_send")
			{
				Method = HttpMethod.Post,
				Parameters = { ["alert"] = JsonConvert.SerializeObject(alert) }
			};
			return request;
		}
	}
}

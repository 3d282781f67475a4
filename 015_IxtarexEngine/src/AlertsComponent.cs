/*
 * Relays alerts for the credentials in Targets to whoever subscribes to NewAlert. When the
 * component is initialized while enabled, StartListening gets an AlertListener from the session's
 * AlertService, hooks OnAlertReceived and starts it. Each received alert is raised again through
 * NewAlert, with this component as sender. StopListening, called on stop and by Reload, detaches
 * and drops the listener. Listening starts only on the server with a non-null Session.
 */
using Ixtarex.Aspects;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Alerts", withUpdate: false)]
    public class AlertsComponent : MessagingBaseComponent, IFastAccess
    {
        /// <summary>
        /// Passed to the listener only when listening starts, so changes take effect after Reload.
        /// </summary>
        public List<Credential> Targets { get; set; } = new List<Credential>();

        private AlertListener alertListener;

        public event EventHandler<Alert> NewAlert;

        public AlertsComponent()
        {
            Initialized += AlertsComponent_Initialized;
        }

        protected override void OnDestroy()
        {
            Initialized -= AlertsComponent_Initialized;
            // StopListening nulls the field, so this disposes only a listener that was never
            // stopped.
            alertListener?.Dispose();
            alertListener = null;
            base.OnDestroy();
        }

        private void AlertsComponent_Initialized(object sender, EventArgs e)
        {
            if (Enabled)
                StartListening(Targets);
        }

        public override void OnStop()
        {
            StopListening();
            base.OnStop();
        }

        public void Reload()
        {
            // Stopping first detaches the old handler; otherwise the old listener would stay
            // subscribed and each alert could be raised twice.
            StopListening();
            StartListening(Targets);
        }

        private void StartListening(IEnumerable<Credential> targets)
        {
            if (World.IsServer == true && Session != null)
            {
                alertListener = Session.GetService<AlertService>().GetAlert();
                if (alertListener != null)
                {
                    alertListener.AlertReceived += OnAlertReceived;
                    alertListener.StartListening(targets);
                }
            }
        }

        public void StopListening()
        {
            if (alertListener != null)
            {
                // The stop is not awaited; the handler is detached and the field cleared at once,
                // so alerts arriving meanwhile are not raised.
                alertListener.StopListening(CancellationToken.None).FireAndForgetTask();
                alertListener.AlertReceived -= OnAlertReceived;
                alertListener = null;
            }
        }

        private void OnAlertReceived(object sender, Alert alertInfo)
        {
            RaiseNewAlert(alertInfo);
        }

        private void RaiseNewAlert(Alert alertInfo)
        {
            NewAlert?.Invoke(this, alertInfo);
        }
    }
}

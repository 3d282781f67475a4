/*
 * Listens for alerts from the online session's alert service for the credentials in Targets and
 * re-raises each one as NewAlert. Listening starts once the component is initialized, if it is
 * enabled. It also starts again on OnStart when no listener is active, and is replaced on Reload.
 * OnStop and OnDestroy drop the listener. The alertListener field is the shared state: it is
 * non-null exactly while a listener is subscribed, and StartListening and StopListening keep it
 * that way.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace EngineOnline.Engine;

[Component("Online Platform/Alerts", false)]
public class AlertsComponent : MessagingBaseComponent
{
    /// <summary>
    /// Read at each start of listening, so changes take effect only on Reload or on the next start.
    /// </summary>
    public List<Credential> Targets { get; set; } = new();

    public AlertsComponent()
    {
        this.Initialized += AlertsComponent_Initialized;
    }

    protected override void OnDestroy()
    {
        this.Initialized -= AlertsComponent_Initialized;
        this.alertListener?.Dispose();
        this.alertListener = null;
        base.OnDestroy();
    }

    void AlertsComponent_Initialized(object? sender, EventArgs e)
    {
        if (Enabled)
        {
            this.StartListening(this.Targets);
        }
    }

    public override void OnStop()
    {
        this.StopListening();
        base.OnStop();
    }

    public override void OnStart()
    {
        base.OnStart();
        // A level load stops the world's components and starts them again: listening resumes.
        if (this.IsInitialized && this.Enabled && this.alertListener == null)
            this.StartListening(this.Targets);
    }

    public void Reload()
    {
        this.StopListening();
        this.StartListening(this.Targets);
    }

    void StartListening(IEnumerable<Credential> targets)
    {
        if (this.Session != null)
        {
            // GetAlert can return null. Then nothing subscribes and alertListener stays null, so a
            // later OnStart tries again.
            this.alertListener = this.Session.GetService<AlertService>().GetAlert();
            if (this.alertListener != null)
            {
                this.alertListener.AlertReceived += this.OnAlertReceived;
                this.alertListener.StartListening(targets);
            }
        }
    }

    public void StopListening()
    {
        if (this.alertListener != null)
        {
            // The stop is not awaited, and the handler is detached right away, so alerts that
            // arrive while stopping are not raised.
            MoreAsync.FireAndForgetTask(this.alertListener.StopListening(CancellationToken.None));
            this.alertListener.AlertReceived -= this.OnAlertReceived;
            this.alertListener = null;
        }
    }


    void OnAlertReceived(object? sender, Alert alertInfo)
    {
        this.RaiseNewAlert(alertInfo);
    }

    void RaiseNewAlert(Alert alertInfo)
    {
        this.NewAlert?.Invoke(this, alertInfo);
    }

    AlertListener? alertListener;

    public event EventHandler<Alert>? NewAlert;
}

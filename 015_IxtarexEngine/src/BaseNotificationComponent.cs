/*
 * Wraps a platform notification system, supplied by subclasses through the abstract System
 * property, as an engine component that re-raises that system's events and adds badge and
 * local-scheduling helpers. OnStart builds the BadgeManager and, when none exists yet, the
 * Scheduler, then subscribes to three System events; OnStop drops the badges, clears the cached
 * token and unsubscribes again. Token updates flow from System through the DeviceToken setter,
 * which fans them out as revoked, received and changed events. Register and unregister calls go to
 * System first and then raise this component's Registered or Unregistered events.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.Notifications;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
#pragma warning disable 0067
#pragma warning disable 0414
public abstract class BaseNotificationComponent : Component
{
#region Event

    public event EventHandler<string> Registered;
    public event EventHandler<string> Unregistered;
    public event EventHandler<string> DeviceTokenReceived;
    public event EventHandler<string> DeviceTokenRevoked;
    public event EventHandler<string> DeviceTokenChanged;
    public event EventHandler<Notification> NotificationReceived;
    protected void NotifyNotificationReceived(Notification notification) => NotificationReceived?.Invoke(this, notification);
    public event EventHandler<int> AlertWasDismissed;
    protected void NotifyAlertWasDismissed(int tag) => AlertWasDismissed?.Invoke(this, tag);

#endregion

#region Properties

    /// <summary>
    /// Cached token last pushed from System; OnStop clears it directly instead of going through the
    /// setter.
    /// </summary>
    private string _DeviceToken;

    [Browsable(false)]
    public string DeviceToken
    {
        get => _DeviceToken;
        protected set
        {
            // Assigning the same value raises nothing. On a change the events fire in a fixed
            // order: revoked for a non-null old token, received for a non-null new one, then
            // changed every time, even for null. Example: "a" to "b" raises revoked("a"),
            // received("b"), changed("b"); "b" to null raises revoked("b") and changed(null).
            if (value != _DeviceToken)
            {
                // Revoke the old token:
                var revoked = _DeviceToken;
                if (revoked != null)
                    DeviceTokenRevoked?.Invoke(this, revoked);

                _DeviceToken = value;

                // Call the "Register" events:
                if (_DeviceToken != null)
                    DeviceTokenReceived?.Invoke(this, _DeviceToken);

                DeviceTokenChanged?.Invoke(this, _DeviceToken);
            }
        }

    }
    /// <summary>
    /// Created in OnStart and set to null in OnStop, so it only exists while the component runs.
    /// </summary>
    public BadgeManager Badges { get; protected set; }
    [Obsolete("Use LaunchNotifications instead.")]
    public IEnumerable<Notification> LaunchedNotifications => System?.LaunchNotifications ?? Enumerable.Empty<Notification>();
    /// <summary>
    /// Yields an empty sequence instead of null when there is no System.
    /// </summary>
    public virtual IEnumerable<Notification> LaunchNotifications => System?.LaunchNotifications ?? Enumerable.Empty<Notification>();
    public virtual IScheduler Scheduler { get; protected set; }
    /// <summary>
    /// Forwards to Scheduler, so Scheduler must already be set, which OnStart ensures.
    /// </summary>
    public virtual bool ReadyToSchedule
    {
        get => Scheduler.ReadyToSchedule;
        protected set { Scheduler.ReadyToSchedule = value; }
    }

    /// <summary>
    /// Reads the token held by System rather than the cached DeviceToken, so the two can differ,
    /// for example after OnStop cleared the cache.
    /// </summary>
    public virtual bool IsRegistered => System?.DeviceToken != null;

    public int BadgeCount
    {
        get
        {
            if (System == null)
            {
                return Badges.Total;
            }
            // The platform badge number is used only when the system reports an icon badge;
            // otherwise the BadgeManager total is returned, which needs Badges to be set.
            if (System.Context.IconBadgeAvailable)
            {
                return System.BadgeNumber;
            }
            return Badges.Total;
        }
    }

    public string SoundName
    {
        get { return System?.SoundName; }
        set { if (System != null) System.SoundName = value; }
    }

    private bool _Verbose;
    public virtual bool Verbose { get
        { return _Verbose; }
        // A value set before OnStart is copied onto the badge manager and scheduler made there;
        // later changes are pushed to whichever of them exists.
        set { _Verbose = value;
            if (Scheduler != null) Scheduler.Verbose = value;
            if (Badges != null) Badges.Verbose = value;
        }
    }

#endregion

#region APIs

    // Life Cycle
    public override void OnStart()
    {
        base.OnStart();

        Badges = InitBadgeManager();
        if (Badges != null) Badges.Verbose = Verbose;

        // The scheduler survives OnStop, so a restart reuses it and keeps its ReadyToSchedule
        // state; only a newly made scheduler is marked ready.
        if (Scheduler == null)
        {
            // A null from InitScheduler falls back to the default Scheduler over System.
            Scheduler = InitScheduler() ?? new Scheduler(System);
            Scheduler.Verbose = Verbose;
            ReadyToSchedule = true;
        }

        // All three handlers are unsubscribed in OnStop and attached again here on restart.
        System.NotificationReceived += OnSystemNotificationReceived;
        System.AlertWasDismissed += OnSystemAlertWasDismissed;
        System.DeviceTokenReceived += OnSystemDeviceTokenReceived;
    }

    public override void OnStop()
    {
        base.OnStop();

        // Bypasses the setter, so only DeviceTokenChanged with null is raised, not
        // DeviceTokenRevoked.
        _DeviceToken = null;
        DeviceTokenChanged?.Invoke(this, _DeviceToken);

        Badges = null;

        System.NotificationReceived -= OnSystemNotificationReceived;
        System.AlertWasDismissed -= OnSystemAlertWasDismissed;
        System.DeviceTokenReceived -= OnSystemDeviceTokenReceived;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        InvokeActions();
    }

    /// <summary>
    /// Queue of actions for the main thread, drained once per OnUpdate by InvokeActions.
    /// </summary>
    protected MainThreadInvoker Invoker = new MainThreadInvoker();

    protected virtual void OnSystemDeviceTokenReceived(object sender, string token)
    {
        // The setter raises DeviceTokenRevoked, DeviceTokenReceived and DeviceTokenChanged once each
        // as they apply.
        DeviceToken = token;
    }

    protected virtual void OnSystemDeviceRegistered(INotificationSystem system, string token)
    {
        Registered?.Invoke(this, token);
    }

    protected virtual void OnSystemDeviceUnregistered(INotificationSystem system, string token)
    {
        Unregistered?.Invoke(this, token);
    }

    protected virtual void OnSystemNotificationReceived(object sender, Notification notification)
    {
        NotificationReceived?.Invoke(this, notification);
    }

    protected virtual void OnSystemAlertWasDismissed(object sender, int tag)
    {
        AlertWasDismissed?.Invoke(this, tag);
    }

    protected virtual void OnSystemDeviceTokenRevoked(object sender, string token)
    {
        DeviceTokenRevoked?.Invoke(this, token);
    }

    private void OnSystemDeviceTokenChanged(object sender, string token)
    {
        DeviceTokenChanged?.Invoke(this, token);
    }

    // System
    public async Task<bool> RegisterAsync(CancellationToken ct)
    {
        if (System == null)
            return false;
        await System.RegisterAsync(ct);
        // Registered fires after the await with whatever token System now holds, possibly null;
        // the return value tells the caller whether a token was obtained.
        OnSystemDeviceRegistered(System, System.DeviceToken);
        return System.DeviceToken != null;
    }

    public async Task<bool> UnregisterAsync(CancellationToken ct)
    {
        if (System == null)
            return false;
        // Captured before unregistering so Unregistered handlers receive the token that was
        // dropped.
        var token = System.DeviceToken;
        await System.UnregisterAsync(ct);
        OnSystemDeviceUnregistered(System, token);
        return true;
    }

    public async Task ReregisterAsync(CancellationToken ct)
    {
        if (System != null)
        {
            // Calls System directly, so neither Registered nor Unregistered is raised here.
            await System.UnregisterAsync(ct);
            await System.RegisterAsync(ct);
        }
    }

    public void StartReceivingNotifications()
    {
        System?.Start();
    }

    public void PauseReceivingNotifications()
    {
        System?.Pause();
    }

    // Scheduler
    public void ScheduleLocalNotification(NotificationArgs settings, bool cancelPrevious = true)
    {
        // Needs the Scheduler created in OnStart.
        Scheduler.Schedule(settings, cancelPrevious);
    }

    public void CancelAllLocalNotifications()
    {
        // Goes to System directly instead of the Scheduler and does nothing without a System.
        System?.CancelAllLocalNotifications();
    }

    public void CancelLocalNotification(string key)
    {
        Scheduler.Cancel(key, true);
    }

#endregion

#region Pending Actions

    private void InvokeActions()
    {
        if (Invoker.CanExecuteInvokes)
        {
            // Runs pending actions with the component's CancellationToken, only when the invoker
            // reports it can.
            Invoker.ExecuteInvokes(CancellationToken);            
        }
    }

#endregion

#region Methods To Be Overridden

    /// <summary>
    /// Called on start to create the <see cref="BadgeManager"/>.
    /// </summary>
    protected virtual BadgeManager InitBadgeManager()
    {
        // Throws when System is missing; OnStart also needs System to subscribe to its events.
        if (System == null)
            throw new NullReferenceException("System is null.");
        return new BadgeManager(System);
    }

    /// <summary>
    /// Called on start to create the <see cref="Scheduler"/> when none is set.
    /// </summary>
    protected virtual IScheduler InitScheduler()
    {
        if (System == null)
            throw new NullReferenceException("System is null.");
        return new Scheduler(System);
    }

    public abstract INotificationSystem System { get; }

    /// <summary>
    /// Default hooks finish at once.
    /// </summary>
    protected virtual async Task OnRegistered(string token, CancellationToken ct) => await Task.FromResult(true);
    protected virtual async Task OnUnregistered(CancellationToken ct) => await Task.FromResult(true);

    protected virtual void OnAlertWasDismissed(int tag) { NotifyAlertWasDismissed(tag); }

#endregion

#region Obsolete Methods

    /// <summary>
    /// Both obsolete unregister overloads end in UnregisterAsync, so they raise Unregistered just
    /// as it does.
    /// </summary>
    [Obsolete("Use UnregistersAsync(CancellationToken) instead.")]
    public async Task UnregisterForRemoteNotificationsAsync(CancellationToken ct)
    {
        await UnregisterAsync(ct);
    }

    [Obsolete("Use UnregistersAsync(CancellationToken) instead.")]
    public async Task UnregisterForRemoteNotificationsAsync(bool forceFedIdFromClient, CancellationToken ct)
    {
        await UnregisterForRemoteNotificationsAsync(ct);
    }

    [Obsolete("Use RegistersAsync(CancellationToken) instead.")]
    public async Task RegisterForRemoteNotificationsAsync(CancellationToken ct)
    {
        await RegisterAsync(ct);
    }

#endregion
}
}

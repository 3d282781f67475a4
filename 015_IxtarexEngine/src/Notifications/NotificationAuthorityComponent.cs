/*
 * Serves lookups on a schedule data table, loaded during async initialization from DatabasePath
 * and TableName through the controller. Each public remote method first asks RemoteRequest whether
 * to forward the call; if so, it sends the key as the only argument and casts the returned object,
 * and otherwise it answers from the local table. The local enabled and localization checks give
 * false or null unless World.IsServer() is true. DatabasePath and TableName must be set before
 * InitAsync runs, because Load is called only from there.
 */
using System;
using System.Threading.Tasks;
using EngineOnline.Engine;

namespace Ixtarex.Engine.Notifications
{
    using System.Threading;
    using Templates;

    /// <summary>
    /// TConfig must derive from ScheduleDataTableItem, so that Enabled, Id and LocalizedMessageId
    /// are available on every looked-up entry.
    /// </summary>
    public class BaseNotificationAuthorityComponent<TConfig> : MessagingBaseComponent where TConfig: ScheduleDataTableItem
    {
        public delegate void OnReadyDelegate(BaseNotificationAuthorityComponent<TConfig> sender);

        public string DatabasePath           { get; set; }
        public string TableName              { get; set; }

        /// <summary>
        /// Reads through Controller on each access, so it shows whatever the controller last
        /// loaded.
        /// </summary>
        public ScheduleDataTable<TConfig> Table      { get => Controller.Table; }
        public ScheduleDataTableController<TConfig> Controller { get; private set; } = new ScheduleDataTableController<TConfig>();
        
        protected override async Task InitAsync(CancellationToken ct) 
        {
            await base.InitAsync(ct);

            // Load runs only after base initialization has completed.
            Load();
        }

        private void Load()
        {
            // Combines FedId with the configured path and table name.
            Controller.LoadDatabase(FedId, DatabasePath, TableName);
        }

        [Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Client, true)]
        public async Task<TConfig> GetEntry(string key)
        {
            var request = this.RemoteRequest(nameof(GetEntry));
            // When ShouldInvoke is true, the forwarded call's result is returned and the local
            // table is not consulted.
            if (request.ShouldInvoke)
            {
                return (TConfig)await request.InvokeAsync(new object[] { key });
            }

            if (TryGetConfig(key, out TConfig config))
            {			    
			    return config;
            }

            // A missing key yields default(TConfig), which is null for class types.
            return default(TConfig);
        }

        private bool TryGetConfig(string key, out TConfig entry) 
        {
            return Table.TryGet(key, out entry);
        }

        [Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Client, true)]
        public async Task<bool> IsEnabledOnServer(string key)
        {
            var request = this.RemoteRequest(nameof(IsEnabledOnServer));
            if (request.ShouldInvoke)
            {
                return (bool)await request.InvokeAsync(new object[] { key });
            }

            return IsEnabled(key);
        }
        
        private bool IsEnabled(string key) 
        {
            // Off the server this always answers false, whatever the table holds.
            if (!World.IsServer()) 
            {
                return false;
            }

            if (TryGetConfig(key, out TConfig config))
            {
                // A null Enabled counts as disabled: null gives false, true gives true, false
                // gives false.
                if (!config.Enabled.HasValue)
                {
                    return false;
                }
                return config.Enabled.Value;
            }

            return false;
        }

        [Remote(RemoteAttribute.Permission.Server, RemoteAttribute.Permission.Client, true)]
        public async Task<string> GetLocalizationIDOnServer(string key)
        {
            var request = this.RemoteRequest(nameof(GetLocalizationIDOnServer));
            if (request.ShouldInvoke)
            {
                return (string)await request.InvokeAsync(new object[] { key });
            }
            return GetLocalizationID(key);
        }
        private string GetLocalizationID(string key)
        {
            if (!World.IsServer())
            {
                return null;
            }

            if (TryGetConfig(key, out TConfig config))
            {
                if (string.IsNullOrEmpty(config.LocalizedMessageId))
                {
                    // Example: an entry with Id 42 and an empty LocalizedMessageId yields "PN.42".
                    return $"PN.{config.Id}";
                }
                return config.LocalizedMessageId;
            }

            return null;
        }
    }

    [Component("Online Platform/Social/Notification", false)]
    public class NotificationAuthorityComponent : BaseNotificationAuthorityComponent<ScheduleDataTableItem>
    {

    }

    public static class NotificationAuthorityExtension 
    {
        public static NotificationAuthorityComponent GetNotificationAuthority(this World world) 
        {
            // Resolves only the concrete NotificationAuthorityComponent, not other subclasses of
            // the generic base.
            return world.GetGlobalComponent<NotificationAuthorityComponent>();
        }
    }
}

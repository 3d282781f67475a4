using System;
using System.Collections.Generic;

namespace Ixtarex.Engine.Notifications
{
    /// <summary>
    /// Maps master keys to configs; NotificationKeySet resolves any key, including ones matching a
    /// config's regex, to its master key.
    /// </summary>
    public class RuleSet<T> : IDisposable where T : ScheduleConfig
    {
        #region Events
        public delegate void RuleSetChangedDelegate(RuleSet<T> ruleSet);
        public event RuleSetChangedDelegate Changed;

        public delegate void ConfigSetDelegate(RuleSet<T> ruleSet, T config);
        public event ConfigSetDelegate ConfigSet;

        public delegate void ConfigRemovedDelegate(RuleSet<T> ruleSet, T config);
        public event ConfigRemovedDelegate ConfigRemoved;

        public event ScheduleConfig.PropertyChangedDelegate ConfigPropertyChanged;

        public virtual void Dispose()
        {
        }
        #endregion

        public Dictionary<string, T> ScheduleConfigs { get; private set; } = new Dictionary<string, T>();
        NotificationKeySet NotificationKeySet = new NotificationKeySet();

        /// <summary>
        /// Returns the master key associated to a key, if any.
        /// E.g. if you set a rule with master key "MasterKey", with a value regex "MasterKey_.*",
        /// "MasterKey_Test" will return "MasterKey", and "MasterKey" will return "MasterKey" as well.
        /// If a key is not associated to any master key, null is returned.
        /// E.g. GetMasterKey("Value") will return <c>null</c>.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetMasterKey(string key)
        {
            return NotificationKeySet.Find(key);
        }

        /// <summary>
        /// Checks if a key is registered in the ruleset.
        /// </summary>
        /// <param name="key">A key to check for</param>
        /// <returns><c>True</c> if the key has a config associated.</returns>
        public bool Contains(string key)
        {
            string masterKey = NotificationKeySet.Find(key);
            // Both checks are needed: the key set may resolve a key that has no config stored.
            return masterKey != null && ScheduleConfigs.ContainsKey(masterKey);
        }

        /// <summary>
        /// Adds a new schedule config to this ruleset.
        /// </summary>
        /// <param name="cfg">The config to insert</param>
        public void Add(T cfg)
        {
            // Dictionary.Add throws on a duplicate key before the key set or events are touched;
            // use Set to replace a config.
            ScheduleConfigs.Add(cfg.Key, cfg);
            NotificationKeySet.Add(cfg.Key, cfg.Regex);

            // Lets the rule set relay config property changes through ConfigPropertyChanged.
            cfg.PropertyChanged += Cfg_PropertyChanged;

            Changed?.Invoke(this);
            ConfigSet?.Invoke(this, cfg);
        }

        private void Cfg_PropertyChanged(ScheduleConfig sender, string propName)
        {
            ConfigPropertyChanged?.Invoke(sender, propName);
        }

        /// <summary>
        /// Sets or replace the config associated to a key, possibly overwriting an existing config.
        /// If no config key-corresponding entry is found, it is insead inserted.
        /// </summary>
        /// <param name="cfg">The schedule config to replace or set into this ruleset</param>
        public void Set(T cfg)
        {
            if (ScheduleConfigs.ContainsKey(cfg.Key))
            {
                // The handler on the old config is detached first, or that config would keep
                // raising ConfigPropertyChanged after it has been replaced.
                ScheduleConfigs[cfg.Key].PropertyChanged -= Cfg_PropertyChanged;
                ScheduleConfigs[cfg.Key] = cfg;
                cfg.PropertyChanged += Cfg_PropertyChanged;
                // The key is removed and added again so the new config's regex replaces the old
                // one.
                NotificationKeySet.Remove(cfg.Key);
                NotificationKeySet.Add(cfg.Key, cfg.Regex);

                Changed?.Invoke(this);
                ConfigSet?.Invoke(this, cfg);
            }
            else
            {
                Add(cfg);
            }
        }

        /// <summary>
        /// Removes the config associated with the given key from this ruleset
        /// </summary>
        /// <param name="key">The key of the schedule config to remove</param>
        public void Remove(string key)
        {
            if (ScheduleConfigs.ContainsKey(key))
            {
                // The config is fetched before removal so ConfigRemoved can still pass it to
                // handlers.
                var cfg = Get(key);
                cfg.PropertyChanged -= Cfg_PropertyChanged;
                ScheduleConfigs.Remove(key);
                NotificationKeySet.Remove(key);

                Changed?.Invoke(this);
                ConfigRemoved?.Invoke(this, cfg);
            }
        }


        /// <summary>
        /// Gets the configuration defined for the given key, or the default configuration.
        /// If no default configuration is set in the rule set, return value is <c>null</c>
        /// </summary>
        /// <param name="key">The key to obtain the configuration for</param>
        /// <returns><c>ScheduleConfig</c></returns>
        public T Get(string key)
        {
            T cfg;
            if (TryGet(key, out cfg))
            {
                return cfg;
            }
            // Returns null on a miss and does not fall back to DefaultConfig; callers such as
            // Scheduler.Schedule apply the fallback themselves.
            return default(T);
        }

        /// <summary>
        /// Gets the configuration defined for the given key, or the default configuration.
        /// </summary>
        /// <param name="key">The config indexer</param>
        /// <returns>The config registered for the given key</returns>
        public T this[string key]
        {
            get { return Get(key); }
        }


        /// <summary>
        /// Try and grab a scheduling configuration.
        /// </summary>
        /// <param name="key">The key to obtain the configuration for.</param>
        /// <param name="cfg">The configuration assotiated to the key</param>
        /// <returns><c>True</c> if the configuration is found or if a default configuration exists.</returns>
        public bool TryGet(string key, out T cfg)
        {
            // Lookups go through the master key, so "MasterKey_Test" finds the "MasterKey" config
            // when the regex matches.
            var masterKey = NotificationKeySet.Find(key);
            if (masterKey == null)
            {
                cfg = default(T);
                return false;
            }
            return ScheduleConfigs.TryGetValue(masterKey, out cfg);
        }

        /// <summary>
        /// Sets the key of a configuration to enabled or disabled mode.
        /// If a schedule configuration exists for the given key, it will be enabled
        /// If the configuration doesn't exist, nothing happens.
        /// </summary>
        /// <param name="key">The master key of the configuration</param>
        /// <param name="enabled">True to enable the configuration, false to disable it</param>
        public virtual void SetEnabled(string key, bool enabled)
        {
           var masterKey = NotificationKeySet.Find(key);
           if (masterKey != null)
            {
                // Assumes a resolved master key always has a config; a key-set entry without one
                // would throw KeyNotFoundException.
                ScheduleConfigs[masterKey].Enabled = enabled;
            }
        }

        /// <summary>
        /// Return true if the given key points to an enabled schedule configuration.
        /// </summary>
        /// <param name="key">The key of the schedule configuration to check for state</param>
        /// <returns></returns>
        public virtual bool IsEnabled(string key)
        {
            var cfg = Get(key) as ScheduleConfig;
            if (cfg == null)
                return false;
            return cfg.Enabled;
        }

        /// <summary>
        /// Returns the timeout value defined for the given key.
        /// If no config is registered for the key and no default config is set, <c>null</c> is returned.
        /// </summary>
        /// <param name="key">The key of the config</param>
        /// <returns></returns>
        public long? GetTimeout(string key)
        {
            // Unlike Get, this checks only the exact key, not regex matches, before falling back
            // to DefaultConfig.
            if (ScheduleConfigs.ContainsKey(key))
                return ScheduleConfigs[key].Timeout;

            var cfg = DefaultConfig as ScheduleConfig;
            if (cfg == null)
                return null;

            return cfg.Timeout;
        }


        /// <summary>
        /// Returns the registered default configuration.
        /// Schedule queries that doesn't match anything will fallback to the default configuration.
        /// If no configuration was set in the ruleset, return value is <c>null</c>
        /// </summary>
        public virtual T DefaultConfig { get; set; } 

    }



    public class RuleSet : RuleSet<ScheduleConfig>
    {
        public RuleSet()
        {
            // Default rule: localization id "PN.default", no delay, timeout -1, enabled, placed At
            // the requested time.
            DefaultConfig = ScheduleConfig.MakeConfig("default", null, 0, -1, null, true, SchedulingPlacement.At);
        }
    }
}

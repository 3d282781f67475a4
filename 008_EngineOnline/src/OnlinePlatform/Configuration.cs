/*
 * Parses a configuration JSON object into a status value and a flat map of service entries. The
 * constructor reads the status from a "status" key, or failing that from a "code" key, and removes
 * that key from Config. It then copies every remaining top-level property into Services as a
 * string, so the status key that was read never appears as a service. Config stays exposed in its
 * reduced form.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace EngineOnline.OnlinePlatform
{
    public class Configuration
    {
        public JObject Config { get; }

        public Configuration(string eveConfig)
        {
            Config = Ixtarex.Util.Json.LoadObject(eveConfig);

            // "status" takes precedence. When both keys exist, "code" stays in Config and ends up
            // in Services. When neither exists, Status keeps its default, None.
            if (Config.Property("status") != null)
            {
                Status = ParseStatus(Config["status"].ToString());
                Config.Remove("status");
            }
            else if (Config.Property("code") != null)
            {
                Status = ParseStatus(Config["code"].ToString());
                Config.Remove("code");
            }

            Services = new Dictionary<string, string>();
            foreach(var pair in Config)
            {
                // JToken.ToString gives a string value without quotes, while a nested object or
                // array is stored as its JSON text.
                Services[pair.Key.ToString()] = pair.Value.ToString();
            }
        }

        public enum ConfigStatus
        {
            None,
            Maintenance,
            MaintenanceBlock,
            MaintenanceNotice,
            Optional,
            OptionalWithWifi,
            Required,
            UpgradeRequired,
            UpgradeRequiredWithWifi
        }

        public Dictionary<string, string> Services { get; private set; }
        public ConfigStatus Status { get; private set; }

        /// <summary>
        /// Matches exact lowercase strings only. Any other value, such as "Maintenance", throws
        /// FormatException out of the constructor.
        /// </summary>
        private ConfigStatus ParseStatus(string status)
        {
            switch (status)
            {
                case "none": return ConfigStatus.None;
                case "maintenance": return ConfigStatus.Maintenance;
                case "maintenance_block": return ConfigStatus.MaintenanceBlock;
                case "maintenance_notice": return ConfigStatus.MaintenanceNotice;
                case "optional": return ConfigStatus.Optional;
                case "optional_with_wifi": return ConfigStatus.OptionalWithWifi;
                case "required": return ConfigStatus.Required;
                case "upgrade_required": return ConfigStatus.UpgradeRequired;
                case "upgrade_required_with_wifi": return ConfigStatus.UpgradeRequiredWithWifi;
            }
            throw new FormatException("Invalid status format : " + status);
        }

    }
}

/*
 * Holds developer-side launch preferences as string and flag properties, each shown in the app
 * preferences editor and exported under its own name to the profile file. Values can be saved,
 * dumped to JSON through the template system, or filled back from JSON. ApplySettingsToArgs then
 * pushes selected non-empty overrides into the running application's arguments, so it must run
 * after the preferences are loaded to have any effect.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using Ixtarex.Templates;

namespace Game.Components.Util
{
    [Component("Util/Game Debug App Preference")]
    [AppPreferencesClass(true)]
    class GameDebugAppPreferenceComponent : AbstractSettingsComponent
    {
        /// <summary>
        /// Each property pairs two attributes: one for the preferences editor control and its
        /// default, one for the profile export key; both use the property name.
        /// </summary>
        [AppPreferencesTextBoxProperty("ClientIdVersion", "ClientIdVersion", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "ClientIdVersion")]
        public string ClientIdVersion { get; set; } = "";

        /// <summary>
        /// The combo box offers the empty string as its first choice; this property has no
        /// initializer, so until set it is null, which ApplySettingsToArgs treats as no override.
        /// </summary>
        [AppPreferencesComboBoxProperty("OverrideSilo", "OverrideSilo", "", new string[] { "", "mdb", "asa", "apa" },
    new object[] { "", "mdb", "asa", "apa" })]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "OverrideSilo")]
        public string OverrideSilo { get; set; }

        [AppPreferencesTextBoxProperty("OverrideCountry", "OverrideCountry", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "OverrideCountry")]
        public string OverrideCountry { get; set; }

        [AppPreferencesTextBoxProperty("DLCRevision", "DLCRevision", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "DLCRevision")]
        public string DLCRevision { get; set; }

        [AppPreferencesTextBoxProperty("Silo", "Silo", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "Silo")]
        public string Silo { get; set; } = "";

        [AppPreferencesTextBoxProperty("Credential", "Credential", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "Credential")]
        public string Credential { get; set; } = "";

        [AppPreferencesTextBoxProperty("DeviceId", "DeviceId", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "DeviceId")]
        public string DeviceId { get; set; } = "";

        [AppPreferencesTextBoxProperty("FriendCode", "FriendCode", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "FriendCode")]
        public string FriendCode { get; set; } = "";

        [AppPreferencesTextBoxProperty("OverrideClientIdVersion", "OverrideClientIdVersion", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "OverrideClientIdVersion")]
        public string OverrideClientIdVersion { get; set; } = "";

        [AppPreferencesCheckBoxProperty("UsePortalStaging", "UsePortalStaging", false)]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "UsePortalStaging")]
        public bool UsePortalStaging { get; set; } = false;

        [AppPreferencesTextBoxProperty("OverrideCredential", "OverrideCredential", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "OverrideCredential")]
        public string OverrideCredential { get; set; } = "";

        [AppPreferencesTextBoxProperty("OverridePassword", "OverridePassword", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "OverridePassword")]
        public string OverridePassword { get; set; } = "";

        [AppPreferencesCheckBoxProperty("ResetProfile", "ResetProfile", false)]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "ResetProfile")]
        public bool ResetProfile { get; set; } = false;

        /// <summary>
        /// Unlike the silo override, this one starts at "Undefined", matching the combo box
        /// default.
        /// </summary>
        [AppPreferencesComboBoxProperty("ClientMode", "ClientMode", "Undefined", new string[] { "Undefined", "QuickLaunch", "Embedded", "Remote" },
            new object[] { "Undefined", "QuickLaunch", "Embedded", "Remote" })]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "ClientMode")]
        public string ClientMode { get; set; } = "Undefined";

        [AppPreferencesTextBoxProperty("RemoteIp", "RemoteIp", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "RemoteIp")]
        public string RemoteIp { get; set; } = "";

        [AppPreferencesTextBoxProperty("Port", "Port", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "Port")]
        public string Port { get; set; } = "";

        [AppPreferencesTextBoxProperty("CommandArguments", "CommandArguments", "")]
        [ExportSettings(ExporterSettingsComponent.FileType.File, ExporterSettingsComponent.FileId.Profile, "CommandArguments")]
        public string CommandArguments { get; set; } = "";

        [Verb]
        public void Save()
        {
            // Persists through the shared AppPreferences store rather than through this component.
            AppPreferences.SavePreferences();
        }

        /// <summary>
        /// Converts this component to a template object, renders it as text in the "j" format and
        /// parses that text, so the JObject reflects only what the template writer emits.
        /// </summary>
        public JObject DumpToJObject()
        {
            TObject template = TObject.FromObject(this);
            string jsonVal = template.ToString("j");
            return JObject.Parse(jsonVal);
        }

        /// <summary>
        /// The token is turned back into text and read as a default template under the name
        /// "AppPreference.tx", then applied onto this object recursively with a context from World.
        /// </summary>
        public void SyncFromJToken(JToken data)
        {
            TemplateContext ctx = World.CreateTemplateContext();
            var reader = TemplateReader.FromString(data.ToString(), "AppPreference.tx");
            TObject source = reader.ReadDefaultTemplate();
            // The current template is captured before applying and restored after it, so importing
            // values leaves this component's template reference unchanged.
            TObject template = Template;
            source.ApplyTo(this, ApplyOptions.Auto | ApplyOptions.Recursive, ctx);
            ((ITemplatable)this).Template = template;
        }
        /// <summary>
        /// Only four overrides are copied, each only when non-empty: country, credential, password,
        /// and the silo value, which lands in DataCenter.
        /// </summary>
        public void ApplySettingsToArgs()
        {
			if (!string.IsNullOrEmpty(OverrideCountry)) GameApplication.Instance.Args.Country = OverrideCountry;
            if (!string.IsNullOrEmpty(OverrideCredential)) GameApplication.Instance.Args.Credential = OverrideCredential;
            if (!string.IsNullOrEmpty(OverridePassword)) GameApplication.Instance.Args.Password = OverridePassword;
			if (!string.IsNullOrEmpty(OverrideSilo)) GameApplication.Instance.Args.DataCenter = OverrideSilo;
		}
    }
}

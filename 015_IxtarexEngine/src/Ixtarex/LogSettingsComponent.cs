/*
 * A settings component for engine logging. It mirrors the log category switches, the
 * file/member/line toggle and the file and member filters as editable properties. On creation it
 * reads the current log state, overlays values from a JSON settings file when one is found, and
 * pushes the result into Log. Apply pushes the current properties and then writes them back to the
 * file, but only when running in the editor.
 */
using Ixtarex.Sequences;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Templates;
using System.IO;
using Ixtarex.Aspects;

namespace Ixtarex
{
    [Engine.ComponentAttribute("Settings/LogSettingsComponent", true)]
    [Engine.KeepInHeadlessModeAttribute(true)]
    [FastAccess]
    public class LogSettingsComponent : Ixtarex.Engine.AbstractSettingsComponent
    {
        /// <summary>
        /// The same relative path is tried first through SaveStream and then as an asset.
        /// </summary>
        private const string SettingsFilename = "Config/Log.json";


        [Templates.TemplateIgnore(true)]
        [Browsable(true)]
        public bool Warning { get; set; } = true;

        [Browsable(true)]
        [Templates.TemplateIgnore(true)]
        public bool Debug { get; set; } = true;

        [Browsable(true)]
        [TemplateIgnore(true)]
        public bool Info { get; set; } = true;

        [Browsable(true)]
        [TemplateIgnore(true)]
        public bool Server { get; set; } = true;

        [Browsable(true)]
        [TemplateIgnore(true)]
        public bool FileMemberLine { get; set; } = true;


        /// <summary>
        /// These go straight to Log.LogFilesFilter and LogMembersFilter when ApplyImpl runs.
        /// </summary>
        [TemplateIgnore(true)]
        [Browsable(true)]
        public List<string> Files { get; set; } = new List<string>();

        [TemplateIgnore(true)]
        [Browsable(true)]
        public List<string> Members { get; set; } = new List<string>();


        [Util.Verb]
        public void Apply()
        {
            ApplyImpl();
            SaveSettings();
        }

        /// <summary>
        /// Load comes before apply, so values from the file replace the engine's current log state
        /// at startup.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            LoadSettings();
            ApplyImpl();
        }

        /// <summary>
        /// Each flag turns its category on or off explicitly. FileMemberLine is inverted because
        /// Log stores a disable flag.
        /// </summary>
        void ApplyImpl()
        {
            bool warning = this.Warning;
            bool debug = this.Debug;
            bool info = this.Info;
            bool server = this.Server;
            if (warning) Ixtarex.Log.EnableLogCategory(Logs.LogLevel.Warning); else Ixtarex.Log.DisableLogCategory(Logs.LogLevel.Warning);
            if (debug) Ixtarex.Log.EnableLogCategory(Logs.LogLevel.Debug); else Ixtarex.Log.DisableLogCategory(Logs.LogLevel.Debug);
            if (info) Ixtarex.Log.EnableLogCategory(Logs.LogLevel.Info); else Ixtarex.Log.DisableLogCategory(Logs.LogLevel.Info);
            if (server) Ixtarex.Log.EnableLogCategory(Logs.LogLevel.Server); else Ixtarex.Log.DisableLogCategory(Logs.LogLevel.Server);

            Ixtarex.Log.DisableLogFileMemberLine = !FileMemberLine;
            Ixtarex.Log.LogFilesFilter = Files;
            Ixtarex.Log.LogMembersFilter = Members;
        }

        
        void SaveSettings()
        {
            // JSON keys here must match the tags read back in LoadSettings.
            if (Engine.MainLoop.IsEditor)
            {
                JObject json = new JObject();
                json.Add("warning", Warning);
                json.Add("debug", Debug);
                json.Add("info", Info);
                json.Add("server", Server);

                json.Add("file_member_line", FileMemberLine);
                json.Add("files", JToken.FromObject(Files));
                json.Add("members", JToken.FromObject(Members));

                Engine.FileUtils.WriteJsonInFile(SettingsFilename, json);
            }
        }

        /// <summary>
        /// The live log state is read first, so a missing file leaves the properties matching what
        /// Log already does. FileMemberLine is not read from Log and keeps its current value as the
        /// default.
        /// </summary>
        void LoadSettings()
        {
            this.Warning = Ixtarex.Log.TestLogCategory(Logs.LogLevel.Warning);
            this.Debug = Ixtarex.Log.TestLogCategory(Logs.LogLevel.Debug);
            this.Info = Ixtarex.Log.TestLogCategory(Logs.LogLevel.Info);
            this.Server = Ixtarex.Log.TestLogCategory(Logs.LogLevel.Server);

            Files = Ixtarex.Log.LogFilesFilter;
            Members = Ixtarex.Log.LogMembersFilter;

            var json = LoadJsonFromFile();
            if (json == null)
            {
                return;
            }

            Warning = LoadValue(json, "warning", this.Warning);
            Debug = LoadValue(json, "debug", this.Debug);
            Info = LoadValue(json, "info", this.Info);
            Server = LoadValue(json, "server", this.Server);

            FileMemberLine = LoadValue(json, "file_member_line", FileMemberLine);
            // The list loader takes no default, so a file that lacks "files" or "members" yields
            // an empty list rather than the current filter.
            Files = LoadValue(json, "files");
            Members = LoadValue(json, "members");
        }

        /// <summary>
        /// The saved copy wins. The asset copy is read only when the save stream did not open and
        /// TalrolinStream reports the file exists. Returns null when neither source gives content.
        /// </summary>
        private JToken LoadJsonFromFile()
        {
            string content = null;

            using (var ss = Engine.SaveStream.OpenRead(SettingsFilename))
            {
                if (ss.IsOpen)
                {
                    using (StreamReader sr = new StreamReader(ss))
                    {
                        content = sr.ReadToEnd();
                    }
                }
            }

            if (content == null && Engine.TalrolinStream.Exists(SettingsFilename))
            {
                content = Engine.AssetStream.ReadAllText(SettingsFilename, false);
            }

            if (content != null)
            {
                return Json.Load(content);
            }

            return null;
        }

        /// <summary>
        /// A missing tag, or a value that cannot convert to bool, leaves defaultValue. Exceptions
        /// are swallowed.
        /// </summary>
        bool LoadValue(JToken token, string tag, bool defaultValue)
        {
            bool setting = defaultValue;
            try
            {
                JToken v = token[tag];
                if (v != null)
                {
                    setting = (bool)v;
                }
            }
            catch(Exception)
            {

            }
            return setting;
        }

        /// <summary>
        /// Only a JSON array is accepted. The finally block makes sure the result is never null,
        /// even after a failed conversion.
        /// </summary>
        List<string> LoadValue(JToken token, string tag)
        {
            List<string> setting = null;
            try
            {
                JToken v = token[tag];
                if (v is JArray)
                {
                    setting = v.ToObject <List<string>>();
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                if(setting == null)
                    setting = new List<string>();
            }
            return setting;
        }
    }
}

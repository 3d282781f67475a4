/*
 * Decides which datacenter and environment the online platform uses, and creates the Federation
 * client from them. Datacenter is chosen in this order: the Federation's own datacenter name, then
 * a cached value. The cache is filled once from the save file, then replaced by the command-line
 * datacenter if one is given, and otherwise set to empty. If no datacenter is known when the
 * component is created, the first non-empty datacenter the Federation reports is written to the
 * save file. InitializeAsync must run after OnCreate. It loads the Federation config and then
 * passes the datacenter to the native layer if that layer has none.
 */
using System;
using System.ComponentModel;
using Component = Ixtarex.Engine.Component;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Templates;
using EngineOnline.OnlinePlatform;

namespace EngineOnline.Engine
{
    [ComponentAttribute("Online Platform/Online Platform")]
    [KeepInHeadlessMode(true)]
    public class OnlinePlatformComponent : Component
    {

        private string datacenter;
        
        /// <summary>
        /// Name of the save entry that both ReadDataCenterFromSavefile and SetDatacenter use.
        /// </summary>
        private const string DATACENTER_SAVEFILENAME = "datacenter";

        [TemplateIgnore]
        public string Datacenter
        {
            get
            {
                // Federation is still null while OnCreate builds it, so during creation the
                // null-conditional sends this to the fallback path.
                if (string.IsNullOrEmpty(Federation?.DatacenterName))
                {
                    // Cached after the first read; "" is not null, so an empty result is never
                    // looked up again.
                    if (datacenter == null)
                    {
                        datacenter = ReadDataCenterFromSavefile();
                        // A command-line datacenter takes precedence over the saved one.
                        if (!string.IsNullOrEmpty(GameApplication.Instance.Args.DataCenter))
                        {
                            datacenter = GameApplication.Instance.Args.DataCenter;
                        }
                        if (datacenter == null)
                        {
                            datacenter = "";
                        }
                    }
                    return datacenter;
                }
                else
                {
                    return Federation.DatacenterName;
                }
            }
        }

        private string ReadDataCenterFromSavefile()
        {
            if (SaveStream.Exists(DATACENTER_SAVEFILENAME))
            {
                string datacenter = SaveStream.ReadAllText(DATACENTER_SAVEFILENAME);

                //sanity check
                if (datacenter == "mdb" || datacenter == "apa" || datacenter == "asa")
                {
                    return datacenter;
                }
            }

            return null;
        }

        private string environmentSwitcher;

        [Browsable(true)]
        public string EnvironmentSwitcher
        {
            // A command-line switcher URL, when given, takes precedence over the stored field.
            get => GameApplication.Instance.Args.EnvironmentSwitcherUrl ?? environmentSwitcher;
            private set => NotifySet<string>(ref environmentSwitcher, value);
        }

        private Federation.Protocol defaultProtocol = Federation.Protocol.HTTPS;

        [Browsable(true)]
        public Federation.Protocol DefaultProtocol
        {
            get => defaultProtocol;
            private set => NotifySet<Federation.Protocol>(ref defaultProtocol, value);
        }

        [Browsable(true)]
        [TemplateIgnore]
        public Federation Federation { get; private set; }

        /// <summary>
        /// Sixty seconds, passed to the Federation as its request timeout.
        /// </summary>
        public int DefaultFedRequestTimeoutMS { get; set; } = 60000;

        protected override void OnCreate()
        {
            base.OnCreate();
            
            Federation = new Federation(GameApplication.Instance.ClientId, OnlineLibsSettingsComponent.EnvironmentSwitcherUrl, Datacenter, DefaultFedRequestTimeoutMS, 3, DefaultProtocol);

            // With no datacenter known yet, wait for the Federation to report one so it can be
            // saved.
            if (string.IsNullOrEmpty(Datacenter))
            {
                Federation.DatacenterChanged += Federation_DatacenterChanged;
            }
        }
        
        public async Task<Federation> InitializeAsync(CancellationToken ct)
        {
            // The config fetch has to finish before InitializeNative, which waits on that same
            // config.
            await Federation.GetConfig(ct);
            
            await InitializeNative(ct);

            return Federation;
        }
        
        private async Task InitializeNative(CancellationToken ct)
        {
            try
            {
                var config = await Federation.WaitForConfig(ct);
                ct.ThrowIfCancellationRequested();

                string datacenter = Datacenter;
                string eveConfig = config.Config.ToString();

                //only set the datacenter if it is not already set by the user of by the ini / save file
                if (!string.IsNullOrEmpty(datacenter) && string.IsNullOrEmpty(atlas.Gaia.GetDataCenter()))
                {
                    atlas.Gaia.SetDataCenter(datacenter);
                }
            }
            catch (UpgradeRequiredException)
            {
            }
        }

        protected override void OnDestroy()
        {
            if (Federation != null)
            {
                // Unsubscribing is harmless even if the handler was never attached or already
                // removed itself.
                Federation.DatacenterChanged -= Federation_DatacenterChanged;
            }
            base.OnDestroy();
        }

        private void Federation_DatacenterChanged(object sender, string datacenter)
        {
            // Empty reports are ignored and the handler stays attached until a real name arrives.
            if (!string.IsNullOrEmpty(datacenter))
            {
                SetDatacenter(datacenter);
                (sender as Federation).DatacenterChanged -= Federation_DatacenterChanged;
            }
        }

        public void SetDatacenter(string datacenter)
        {
            using (var saveStream = SaveStream.OpenWrite(DATACENTER_SAVEFILENAME))
            {
                saveStream.Write(datacenter);
            }

            // Update the cache as well, so Datacenter returns the new value without reading the
            // file again.
            this.datacenter = datacenter;
        }
    }
}

/*
 * Loads the default game templates in the background when the component is created. OnCreate
 * starts the work only if the component is enabled, the main loop runs standalone and the tycoon
 * level file exists. The task runs on the thread pool and is not awaited, so OnCreate returns
 * before any template is read. It reads the default profile template before the level template,
 * and both reads sit inside one loading-tracker scope pushed and popped under the same name.
 */
using System;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game.Templates
{
    class GameTemplateInitializer : Component, IFastAccess
    {
        protected override void OnCreate()
        {
            base.OnCreate();

            if (Enabled && MainLoop.IsStandalone)
            {
                if (TalrolinStream.Exists("Scenes/templates/actionphase_tycoon.level"))
                {
                    MoreAsync.FireAndForgetTask(InitGameTemplatesAsync());
                }
            }
        }

        private async Task InitGameTemplatesAsync()
        {
            await Task.Run(() => InitGameTemplates());
        }

        private void InitGameTemplates()
        {
            Ixtarex.Engine.GameApplication.sLoadingTracker.PushScope("InitGameTemplates");
            TemplateReader.FromFile("DefaultProfile.tx").ReadDefaultTemplate();
            TemplateReader.FromFile("Scenes/templates/actionphase_tycoon.level").ReadDefaultTemplate();
            Ixtarex.Engine.GameApplication.sLoadingTracker.PopScope("InitGameTemplates");
        }
    }
}

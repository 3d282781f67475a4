/*
 * Game definition component that, on activation, loads app preferences and then applies any debug
 * settings found on a child object named "Settings".
 */
using Ixtarex.Engine;
using Ixtarex.Aspects;
using System;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Components.Util;

namespace Game
{
    class GreaseGameDefinitionComponent : GameDefinitionComponent
    {
        protected override void OnCreate()
        {
            base.OnCreate();

            //**** SETTINGS
            GameDebugAppPreferenceComponent settings = GameObject.GetChildByName("Settings")?.GetComponent<GameDebugAppPreferenceComponent>();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            AppPreferences.LoadPreferences();

            //**** SETTINGS
            GameDebugAppPreferenceComponent settings = GameObject.GetChildByName("Settings")?.GetComponent<GameDebugAppPreferenceComponent>();
            if (settings != null)
            {
                // A non-empty override replaces ClientID_Version, while an empty or null one keeps
                // the current value; the settings are then applied to the arguments either way.
                if (!String.IsNullOrEmpty(settings.OverrideClientIdVersion))
                    ClientID_Version = settings.OverrideClientIdVersion;
                settings.ApplySettingsToArgs();
            }
        }
    }
}

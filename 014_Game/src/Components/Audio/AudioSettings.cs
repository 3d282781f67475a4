/*
 * Maps the player's saved on/off choices for sound effects and music onto volume variables of the
 * global audio actor, setting every listed channel to 100 when on and 0 when off. OnStart applies
 * the saved values, and the setters write the choice back to the saved settings and, when asked,
 * to file.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Components.Settings;
using Ixtarex.VSS;
using Ixtarex.Aspects;

namespace Game.Components.Audio
{
    [KeepInHeadlessMode(false)]
    [Component("AudioSettings")]
    public class AudioSettings : Component, IFastAccess
    {
        AudioGlobalActorComponent _audioGlobalActorComponent;
        const float VOLUME_OFF_VALUE = 0f;
        const float VOLUME_ON_VALUE = 100f;

        /// <summary>
        /// Channel names are variable names on the global actor; editing these lists changes which
        /// variables the toggles drive.
        /// </summary>
        public List<string> SFX_Channels { get; set; } = new List<string>{"Effect", "Voice"};
        public List<string> Music_Channels { get; set; } = new List<string>{"Music", "AmbianceVolume", "Tycoon_Volume"};

        /// <summary>
        /// Looks up the global actor on first use and caches it; a failed lookup stays null and is
        /// retried on the next access.
        /// </summary>
        public AudioGlobalActorComponent AudioGlobalActorComponent
        {
            get
            {
                _audioGlobalActorComponent = _audioGlobalActorComponent ?? World.GetGlobalComponent<AudioGlobalActorComponent>();
                return _audioGlobalActorComponent;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            GreaseSettingsComponent greaseSettingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();

            SetSFXEnable(greaseSettingsComponent.SavedSettings.IsSFXEnabled);
            SetMusicEnable(greaseSettingsComponent.SavedSettings.IsMusicEnabled);
        }

        public override void OnStop()
        {
            base.OnStop();
            // Clearing the cache makes the next access look the actor up again.
            _audioGlobalActorComponent = null;
        }

        /// <summary>
        /// Applies the volume before updating the saved flag; save defaults to false, so OnStart
        /// replays the saved value without rewriting the file.
        /// </summary>
        public void SetSFXEnable(bool isEnabled, bool save = false)
        {
            float newVal = isEnabled ? VOLUME_ON_VALUE : VOLUME_OFF_VALUE;
            SetActorVariablesTo(SFX_Channels, newVal);

            GreaseSettingsComponent greaseSettingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
            greaseSettingsComponent.SavedSettings.IsSFXEnabled = isEnabled;

            if (save)
            {
                greaseSettingsComponent.SaveToFile();
            }
        }
        public void SetMusicEnable(bool isEnabled, bool save = false)
        {
            float newVal = isEnabled ? VOLUME_ON_VALUE : VOLUME_OFF_VALUE;
            SetActorVariablesTo(Music_Channels, newVal);

            GreaseSettingsComponent greaseSettingsComponent = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
            greaseSettingsComponent.SavedSettings.IsMusicEnabled = isEnabled;

            if (save)
            {
                greaseSettingsComponent.SaveToFile();
            }
        }

        /// <summary>
        /// Returns without change when no global actor exists, while the setters still record the
        /// flag.
        /// </summary>
        public void SetActorVariablesTo(List<string> varList, float value)
        {
            if (AudioGlobalActorComponent is null)
                return;

            foreach(var var in varList)
            {
                AudioGlobalActorComponent.SetVariable(var, value);
            }
        }
    }
}

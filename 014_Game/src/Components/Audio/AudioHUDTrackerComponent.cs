/*
 * Drives global audio from the HUD. Three static debug toggles set a global actor variable to 0.1
 * when muted and 100 when not, tracked menu events start an action named after the menu id, and
 * cutscene start or end switches global audio states. The global actor is looked up lazily, cached
 * and dropped on stop.
 */
using System.Collections.Generic;
using Game.Components.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Sequences;
using Ixtarex.VSS;
using JetBrains.Annotations;

namespace Game.Components.Audio
{
    [KeepInHeadlessMode(false)]
    [UsedImplicitly]
    [Scriptable]
    [ComponentAttribute("HUD/AudioHUDTrackerComponent")]
    public class AudioHUDTrackerComponent : HUDTrackerComponent, IFastAccess
    {
        /// <summary>
        /// Looks up the global actor through GameApplication.Instance.World on every set with no
        /// null check, so a world with an AudioGlobalActorComponent must be loaded.
        /// </summary>
        [Debug("VSS")]
        public static bool MuteMusic
        {
            get => _musicMuted;
            set
            {
                _musicMuted = value;

                if (_musicMuted)
                {
                    GameApplication.Instance.World.GetGlobalComponent<AudioGlobalActorComponent>().SetVariable("Music", 0.1f);
                }
                else
                {
                    GameApplication.Instance.World.GetGlobalComponent<AudioGlobalActorComponent>().SetVariable("Music", 100);
                }
            }
        }
        /// <summary>
        /// Same pattern as MuteMusic, driving "AmbianceVolume".
        /// </summary>
        [Debug("VSS")]
        public static bool MuteAmbiance
        {
            get => _ambianceMuted;
            set
            {
                _ambianceMuted = value;

                if (_ambianceMuted)
                {
                    GameApplication.Instance.World.GetGlobalComponent<AudioGlobalActorComponent>().SetVariable("AmbianceVolume", 0.1f);
                }
                else
                {
                    GameApplication.Instance.World.GetGlobalComponent<AudioGlobalActorComponent>().SetVariable("AmbianceVolume", 100);
                }
            }
        }
        /// <summary>
        /// Same pattern as MuteMusic, driving "Tycoon_Volume".
        /// </summary>
        [Debug("VSS")]
        public static bool MuteTycoon
        {
            get => _tycoonMuted;
            set
            {
                _tycoonMuted = value;

                if (_tycoonMuted)
                {
                    GameApplication.Instance.World.GetGlobalComponent<AudioGlobalActorComponent>().SetVariable("Tycoon_Volume", 0.1f);
                }
                else
                {
                    GameApplication.Instance.World.GetGlobalComponent<AudioGlobalActorComponent>().SetVariable("Tycoon_Volume", 100);
                }
            }
        }

        /// <summary>
        /// Static, so shared by every instance; the getters return the last value set, not one read
        /// back from the audio system.
        /// </summary>
        private static bool _musicMuted = false;
        private static bool _ambianceMuted = false;
        private static bool _tycoonMuted = false;

        private AudioGlobalActorComponent _audioGlobalActorComponent;
        /// <summary>
        /// A null lookup result is not cached, so the lookup repeats on each access until it
        /// succeeds.
        /// </summary>
        public AudioGlobalActorComponent AudioGlobalActorComponent => _audioGlobalActorComponent ?? (_audioGlobalActorComponent = World.GetGlobalComponent<AudioGlobalActorComponent>());
        
        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnStop()
        {
            base.OnStop();

            // Cleared so the next access looks the actor up again instead of holding one from a
            // stopped world.
            _audioGlobalActorComponent = null;
        }

        protected override void OnEvent(ref string MenuTrackedId)
        {
            // Only ids present in the tracked set trigger audio, and the id itself is used as the
            // action name.
            if (_menusTrackedHS.Contains(MenuTrackedId))
            {
                AudioGlobalActorComponent?.StartAction(MenuTrackedId);
            }
        }

        /// <summary>
        /// Starting sets the cutscene state to the video name before switching the global state to
        /// "Cutscene"; ending only restores "Ingame" and leaves the cutscene state as it was.
        /// </summary>
        public void OnCutscenePlayed(bool play, string nameVideo = "")
        {
            if (play)
            {
                AudioGlobalActorComponent?.SetState("AE_ST_Cutscenes", nameVideo);
                AudioGlobalActorComponent?.SetState("AE_ST_Global", "Cutscene");
            }
            else
            {
                AudioGlobalActorComponent?.SetState("AE_ST_Global", "Ingame");
            }
        }
        /// <summary>
        /// Level 0 writes the cached field; token 1156 is a read-only property and is ignored;
        /// unknown tokens throw.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0) switch (token)
            {
                case 1155: /* audioGlobalActorComponent */ _audioGlobalActorComponent = (AudioGlobalActorComponent)value; break;
                case 1156: /* AudioGlobalActorComponent */ break;
                default: throw new FastAccessException(token);
            }
            else base.SetFastValueAtLevel(token, level - 1, value);
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0) switch (token)
            {
                case 1155: /* audioGlobalActorComponent */ return _audioGlobalActorComponent;
                case 1156: /* AudioGlobalActorComponent */ return AudioGlobalActorComponent;
                default: throw new FastAccessException(token);
            }
            else return base.GetFastValueAtLevel(token, level - 1);
        }
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(2) {
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioHUDTrackerComponent", "_audioGlobalActorComponent")] = 1155,
[new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Audio.AudioHUDTrackerComponent", "AudioGlobalActorComponent")] = 1156,
};
            int r;
            // Names not found here are resolved by HUDTrackerComponent one level up; found tokens
            // carry the level from bit 24.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out r)) r = Game.Components.Utils.HUDTrackerComponent.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else r |= level << 24;
            return r;
        }
    }
}

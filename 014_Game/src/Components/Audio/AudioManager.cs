/*
 * Drives global game audio through the world's global audio actor. Once started in the tycoon
 * action-phase level, it sets the game-mode audio state from tutorial progress and starts the
 * global music, and it lets buildings request one-shot sound actions for order and reveal events.
 * OnStart fetches the global actor, which OnPostStart and PlayBuildingSound then use.
 */
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Tutorial;
using Game.Data.Tutorial;
using Game.Components.PlayerProfile;
using Ixtarex.Aspects;

namespace Game.Components.Audio
{
    [KeepInHeadlessMode(false)]
    [Component("Audio/")]
    public class AudioManager : Component, IFastAccess
    {
        public enum SoundSituation
        {
            orderIsFulfillable,
            orderCompleted,
            onReveal
        }

        AudioGlobalActorComponent _audioGlobalActorComponent;
        /// <summary>
        /// Guards the music start so it happens at most once per component instance, even if
        /// OnPostStart runs again.
        /// </summary>
        bool _playMusicActionTriggered = false;

        public override void OnStart()
        {
            base.OnStart();
            _audioGlobalActorComponent = World.GetGlobalComponent<AudioGlobalActorComponent>();
        }

        public override void OnPostStart()
        {
            if (!_playMusicActionTriggered && World.CurrentLevelPath == "Scenes/templates/actionphase_tycoon.level")
            {
                _playMusicActionTriggered = true;

                // Tuto not completed yet, play tuto music
                var tutorialComponent = World?.GetTutorialProfile(World.SceneCredential());
                // The tutorial state is chosen only when a profile exists and the second entry of
                // the tutorial table is not completed; a missing profile falls through to the
                // tycoon state.
                if(tutorialComponent != null && !tutorialComponent.IsCompleted(Tutorials.Table.ElementAt(1).TutorialID, TutorialComponent.TutoFlags.NoneFlag))
                {
                    _audioGlobalActorComponent?.SetState("AE_ST_GameMode", "ST_GameMode_Tuto");
                }
                else
                {
                    _audioGlobalActorComponent?.SetState("AE_ST_GameMode", "ST_GameMode_Tycoon");
                }

                // The game-mode state is set before the music action starts, so the music begins
                // in the chosen mode.
                _audioGlobalActorComponent?.StartAction("Play_Global_Music");
            }
        }

        /// <summary>
        /// Passing init as true silences every situation, so buildings can be set up without
        /// sounds. The two order sounds play only for the building with ID "atomic_part_orders",
        /// while the reveal sound plays for any building.
        /// </summary>
        public void PlayBuildingSound(BuildingComponent buildingComponent, SoundSituation soundSituation, bool init = false)
        {;
            switch (soundSituation)
            {
                case SoundSituation.orderIsFulfillable:
                    {
                        if (!init && buildingComponent.BuildingID == "atomic_part_orders")
                        {
                            _audioGlobalActorComponent.StartAction("Play_AE_car_needs_service");
                        }
                    }
                    break;

                case SoundSituation.orderCompleted:
                    {
                        if (!init && buildingComponent.BuildingID == "atomic_part_orders")
                        {
                            _audioGlobalActorComponent.StartAction("Play_AE_car_serviced_take_off");
                        }
                    }
                    break;

                case SoundSituation.onReveal:
                    {
                        if(!init) 
                        {
                            _audioGlobalActorComponent.StartAction("Play_sfx_unveil_building");
                        }
                    }
                    break;

                default:
                    //dummy case default
                    break;
            }
        }
    }
}

/*
 * Plays named audio actions when its game object starts and stops. On start it finds the object's
 * AudioActorComponent, adding one if none exists, and starts OnStartAction. On stop it starts
 * OnStopAction before the base stop, and it skips empty action names.
 */
using System.ComponentModel.Design;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.VSS;
using Ixtarex.Aspects;


namespace Game.Components.Audio
{
    [Component("Audio/_3dAudioSound", true)]
    [KeepInHeadlessMode(false)]
    internal partial class _3dAudioSound : Component, IFastAccess
    {
        CameraComponent _mainCamera;
        public string OnStartAction = "";
        public string OnStopAction = "";

        AudioActorComponent _audioActorComponent;


        public override void OnStart()
        {
            base.OnStart();
            _audioActorComponent = GameObject.GetComponent<AudioActorComponent>() ?? GameObject.AddComponent<AudioActorComponent>();
            if (OnStartAction.Length > 0)
            {
                _audioActorComponent.StartAction(OnStartAction);
            }
        }

        public override void OnStop()
        {
            // The actor reference is set only in OnStart, so this relies on OnStart having run
            // first.
            if (OnStopAction.Length > 0)
            {
                _audioActorComponent.StartAction(OnStopAction);
            }
            base.OnStop();
        }
    }


    
}

using Ixtarex.Engine;

namespace Ixtarex.VSS
{
    /// <summary>
    /// The world's global VSS actor: the one the audio context creates with itself, for sounds,
    /// variables and states not bound to an object. It has no position of its own.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("Audio/VSS/AudioGlobalActor")]
    public class AudioGlobalActorComponent : AudioActorComponent
    {
        public AudioGlobalActorComponent()
        {
            FollowGameObject = false;
            CanMove = false;
        }

        protected override ulong CreateActor()
        {
            var context = World?.GetGlobalComponent<AudioContextComponent>();
            return context != null ? context.GlobalActorId : VoxSoundSystemFramework.invalidComponentId;
        }

        /// <summary>
        /// The global actor belongs to the context, which destroys it with itself.
        /// </summary>
        protected override void DestroyActor(ulong id)
        {
        }
    }
}

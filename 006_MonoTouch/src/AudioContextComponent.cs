using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.VSS
{
    /// <summary>
    /// Owns one native VSS context for the time the component exists and registers it with
    /// VoxSoundSystemFramework under its ID.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("Audio/VSS/AudioContext")]
    public class AudioContextComponent : Component
    {
        [TemplateIgnore(true)]
        public ulong Id { get; private set; } = VoxSoundSystemFramework.invalidComponentId;

        /// <summary>
        /// Actor the native side creates with the context, for sounds not bound to an object.
        /// </summary>
        [TemplateIgnore(true)]
        public ulong GlobalActorId { get; private set; } = VoxSoundSystemFramework.invalidComponentId;

        /// <summary>
        /// The bank file whose labels (actions, state sets) the game's sounds are started by, read when the
        /// context is made; without it every label is unknown and starts nothing.
        /// </summary>
        public string SetupBank { get; set; }

        protected override void OnCreate()
        {
            base.OnCreate();

            if (SetupBank != null)
                VoxSoundSystemFramework.LoadEditorSetupInfo(SetupBank);

            ulong contextId, globalActorId;
            VoxSoundSystemFramework.CreateContext(out contextId, out globalActorId);
            Id = contextId;
            GlobalActorId = globalActorId;
            VoxSoundSystemFramework.AddContext(this);
        }

        protected override void OnDestroy()
        {
            if (Id != VoxSoundSystemFramework.invalidComponentId)
            {
                VoxSoundSystemFramework.RemoveContext(Id);
                VoxSoundSystemFramework.DestroyContext(Id);
                Id = GlobalActorId = VoxSoundSystemFramework.invalidComponentId;
            }

            base.OnDestroy();
        }
    }
}

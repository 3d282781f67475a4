using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.VSS
{
    /// <summary>
    /// A VSS actor placed on a game object: actions, variables and states sent through it play at
    /// the object's position, in the world's audio context.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("Audio/VSS/AudioActor")]
    public class AudioActorComponent : Component
    {
        [TemplateIgnore(true)]
        public ulong Id { get; private set; } = VoxSoundSystemFramework.invalidComponentId;

        /// <summary>
        /// While set, the actor takes the object's world position each update; otherwise it stays
        /// at Position.
        /// </summary>
        public bool FollowGameObject { get; set; } = true;

        /// <summary>
        /// An actor that can't move is placed once, when it is created.
        /// </summary>
        public bool CanMove { get; set; } = true;

        private Vector3 position;

        [TemplateIgnore(true)]
        public Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                if (Id != VoxSoundSystemFramework.invalidComponentId)
                    VoxSoundSystemFramework.SetActorPosition(Id, value.X, value.Y, value.Z);
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            Id = CreateActor();
            if (FollowGameObject && GameObject != null)
                Position = GameObject.WorldPosition;
        }

        protected override void OnDestroy()
        {
            if (Id != VoxSoundSystemFramework.invalidComponentId)
            {
                DestroyActor(Id);
                Id = VoxSoundSystemFramework.invalidComponentId;
            }

            base.OnDestroy();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            if (FollowGameObject && CanMove && GameObject != null)
            {
                var worldPosition = GameObject.WorldPosition;
                if (worldPosition != position)
                    Position = worldPosition;
            }
        }

        /// <summary>
        /// Without an audio context in the world no actor is made, and the calls below do nothing.
        /// </summary>
        protected virtual ulong CreateActor()
        {
            var context = World?.GetGlobalComponent<AudioContextComponent>();
            if (context == null || context.Id == VoxSoundSystemFramework.invalidComponentId)
                return VoxSoundSystemFramework.invalidComponentId;

            return VoxSoundSystemFramework.CreateActor(context.Id);
        }

        protected virtual void DestroyActor(ulong id)
        {
            VoxSoundSystemFramework.DestroyActor(id);
        }

        /// <summary>
        /// Starts the action of that label from the loaded banks; an unknown label starts nothing.
        /// </summary>
        public void StartAction(string actionLabel)
        {
            string guid;
            if (Id != VoxSoundSystemFramework.invalidComponentId && actionLabel != null
                && VoxSoundSystemFramework.actionLabeltoGUID.TryGetValue(actionLabel, out guid))
            {
                VoxSoundSystemFramework.StartAction(guid, Id);
            }
        }

        public void SetVariable(string variableName, float value)
        {
            if (Id != VoxSoundSystemFramework.invalidComponentId)
                VoxSoundSystemFramework.SetVariable(variableName, value, Id);
        }

        /// <summary>
        /// A state set is a variable of the actor whose value is the state's label.
        /// </summary>
        public void SetState(string stateSetLabel, string state)
        {
            if (Id != VoxSoundSystemFramework.invalidComponentId)
                VoxSoundSystemFramework.SetVariable(stateSetLabel, state, Id);
        }
    }
}

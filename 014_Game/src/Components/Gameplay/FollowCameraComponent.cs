/*
 * Keeps a camera at a fixed offset from its target on each post-update, rotating the offset by the
 * target's world rotation when ApplyTargetRotationToCamera is set. A zero offset is first captured
 * from the current positions. Two verbs apply the offset at once or recapture it on demand.
 */
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Aspects;
using Game.Components.Gameplay.Camera;

namespace Game.Components.Gameplay
{
    [Component("Gameplay/Camera/FollowCameraComponent"), KeepInHeadlessMode(false)]
    public class FollowCameraComponent : CameraBehaviorComponent
    {
        [FastAccess]
        public Vector3 Translation { get; set; } = Vector3.Zero;
        [FastAccess]
        public bool ApplyTargetRotationToCamera { get; set; } = true;

        protected override void OnCreate()
        {
            base.OnCreate();
            _targetSupported = true;
        }

        [Verb]
        public void SetCameraPositionWithTranslation()
        {
            GameObject.WorldPosition = Target != null ? Target.WorldPosition + Translation : GameObject.WorldPosition;
        }

        [Verb]
        public void InitTranslation()
        {
            Translation = Target != null ? GameObject.WorldPosition - Target.WorldPosition : Vector3.Zero;
        }

        public override void OnPostUpdate()
        {
            if (GameObject.Enabled && _camera != null && Target != null)
            {
                // A zero offset is read as not yet captured, so a camera sitting exactly on its
                // target recaptures zero every update.
                if (Translation == Vector3.Zero)
                {
                    Translation = GameObject.WorldPosition - Target.WorldPosition;
                }

                if (!Idle && Target != null)
                {
                    GameObject.WorldPosition = Target.WorldPosition + (ApplyTargetRotationToCamera ? Target.WorldRotation * Translation : Translation);
                }
            }
        }
    }
}

/*
 * Changes properties of an effect that already exists once the inherited distance check reports
 * the trigger as done. The target is the vfxSpawned object kept by a linked RacingTriggerVFXSpawn.
 * When that link or its reference is missing, the target is a directly assigned VFX GameObject
 * that has not been destroyed. VFXManager.UpdateVfx receives each property that has a matching
 * Change flag only when that flag is set, so one trigger can change just the properties it
 * chooses. AnimClip and Speed are always passed. The first path applies only if the spawn trigger
 * has already fired with KeepTheReference enabled.
 */
using Game.Components.Graphics.VFX;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components.Gameplay.MiniGames.racing
{
    class RacingTriggerVFXUpdate : RacingTrigger
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            triggerType = TriggerCheckType.ForAllProgressRange;
        }

        [FileName("Vfx", "*.bdae;*.tx")]
        public RacingTriggerVFXSpawn racingTriggerVFX { get; set; } = null;
        /// <summary>
        /// Fallback target, used only when the linked spawn trigger gives no object and this one is
        /// not Destroyed.
        /// </summary>
        public GameObject VFX { get; set; } = null;
        public string AnimClip { get; set; } = string.Empty;
        public Vector3 Offset { get; set; }
        public bool ChangeOffset { get; set; } = false;
        public Vector3 PositionToSpawn { get; set; }
        public bool ChangePositionToSpawn { get; set; } = false;
        public Quaternion Rotation { get; set; } = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(0), Angle.FromDegrees(0));
        public bool ChangeRotation { get; set; } = false;
        public float Scale { get; set; } = 1;
        public bool ChangeScale { get; set; } = false;
        public bool Loop { get; set; } = true;
        public bool ChangeLoop { get; set; } = false;
        public VFXManager.Vfx.vfxDestroyOption DestroyOption { get; set; } = VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd;
        public bool ChangeDestroyOption { get; set; } = false;
        public float Speed { get; set; } = 1;

        public string ParticleSystemName { get; set; } = string.Empty;
        public bool ChangeParticleSystem { get; set; } = false;
        public bool PS_Enable { get; set; } = true;

        public override bool CheckDistance()
        {
            var isDone = base.CheckDistance();

            if (isDone)
            {
                if (racingTriggerVFX != null && racingTriggerVFX.vfxSpawned != null)
                {
                    if (ChangeParticleSystem)
                    {
                        // Only the named particle system is switched to PS_Enable. The final
                        // argument is false here and true in the fallback branch.
                        World.GetGlobalComponent<VFXManager>()?.UpdateParticleSystem(racingTriggerVFX.vfxSpawned, ParticleSystemName, null, null, PS_Enable, false);
                    }
                    // Each flag chooses between its value and null. With ChangeScale false and
                    // Scale 2, null is passed for scale. With ChangeScale true, 2 is passed.
                    World.GetGlobalComponent<VFXManager>()?.UpdateVfx(racingTriggerVFX.vfxSpawned,
                                                                        ChangeScale ? Scale : (float?)null,
                                                                        ChangeLoop ? Loop : (bool?)null,
                                                                        ChangeRotation ? Rotation : (Quaternion?)null,
                                                                        ChangeDestroyOption ? DestroyOption : (VFXManager.Vfx.vfxDestroyOption?)null,
                                                                        ChangeOffset ? Offset : (Vector3?)null,
                                                                        AnimClip,
                                                                        Speed,
                                                                        true);
                }
                else if (VFX != null && !VFX.Destroyed)
                {
                    // The same particle-system and property update as above, applied to the
                    // directly assigned object.
                    if (ChangeParticleSystem)
                    {
                        World.GetGlobalComponent<VFXManager>()?.UpdateParticleSystem(VFX, ParticleSystemName, null, null, PS_Enable, true);
                    }
                    World.GetGlobalComponent<VFXManager>()?.UpdateVfx(VFX,
                                                                        ChangeScale ? Scale : (float?)null,
                                                                        ChangeLoop ? Loop : (bool?)null,
                                                                        ChangeRotation ? Rotation : (Quaternion?)null,
                                                                        ChangeDestroyOption ? DestroyOption : (VFXManager.Vfx.vfxDestroyOption?)null,
                                                                        ChangeOffset ? Offset : (Vector3?)null,
                                                                        AnimClip,
                                                                        Speed,
                                                                        true);
                }
            }
            return isDone;
        }
    }
}

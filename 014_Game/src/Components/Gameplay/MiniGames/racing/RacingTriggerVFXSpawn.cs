/*
 * Spawns a visual effect through the global VFXManager once the inherited distance check reports
 * the trigger as done. The effect goes on a GameObject found by path from the world root, or at
 * that object's world position, or else at a fixed PositionToSpawn. The spawned object stays in
 * vfxSpawned only when KeepTheReference is set, which lets a RacingTriggerVFXUpdate linked to this
 * trigger change the effect later. If no VFXManager is registered, the null-conditional call
 * leaves vfxSpawned null.
 */
using Game.Components.Graphics.VFX;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components.Gameplay.MiniGames.racing
{
    class RacingTriggerVFXSpawn : RacingTrigger
    {
        protected override void OnCreate()
        {
            base.OnCreate();

            triggerType = TriggerCheckType.ForAllProgressRange;
        }

        [FileName("Vfx", "*.bdae;*.tx")]
        public string VfxToSpawn { get; set; } = string.Empty;
        public string AnimClip { get; set; } = string.Empty;
        public bool Attached { get; set; } = true;
        public Vector3 Offset { get; set; }
        public Quaternion Rotation { get; set; } = GameExQuat.FromEuler(Angle.FromDegrees(0), Angle.FromDegrees(0), Angle.FromDegrees(0));
        public float Scale { get; set; } = 1;
        public bool Loop { get; set; } = true;
        public VFXManager.Vfx.vfxDestroyOption DestroyOption { get; set; } = VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd;
        public Vector3 PositionToSpawn { get; set; } = Vector3.Zero;

        public string AttachedGameObjectPath { get; set; } = string.Empty;
        public bool KeepTheReference { get; set; } = false;

        public GameObject vfxSpawned = null;

        public override bool CheckDistance()
        {
            var isDone = base.CheckDistance();

            if (isDone)
            {
                // The path takes precedence over PositionToSpawn. With an empty path and a zero
                // PositionToSpawn nothing is spawned, so this route cannot place an effect exactly
                // at the origin. Offset is passed only in the attached branch.
                if (AttachedGameObjectPath != string.Empty)
                {
                    GameObject go = World.Root.FindObject(AttachedGameObjectPath);
                    if (Attached)
                    {
                        vfxSpawned = World.GetGlobalComponent<VFXManager>()?.SpawnVFXOnObject(go, VfxToSpawn, AnimClip, Scale, true, Loop, Offset, Rotation, DestroyOption);
                    }
                    else
                    {
                        vfxSpawned = World.GetGlobalComponent<VFXManager>()?.SpawnVFXAtPosition(go.WorldPosition, VfxToSpawn, AnimClip, Scale, true, Loop, Rotation, DestroyOption);
                    }
                }
                else if (PositionToSpawn != Vector3.Zero)
                {
                    vfxSpawned = World.GetGlobalComponent<VFXManager>()?.SpawnVFXAtPosition(PositionToSpawn, VfxToSpawn, AnimClip, Scale, true, Loop, Rotation, DestroyOption);
                }
                // Clearing the reference makes a linked RacingTriggerVFXUpdate skip this trigger
                // and fall back to its own VFX object.
                if (KeepTheReference == false)
                    vfxSpawned = null;
            }
            return isDone;
        }
    }
}

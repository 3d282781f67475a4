/*
 * Turns a touch release on the career menu into selecting a decoration. It binds a
 * "CareerBuilding" input preset that maps the touch state and the absolute touch coordinates onto
 * its three actions. Each update it watches for the release edge, then casts a line from the touch
 * point into the world to find a DecorationLockComponent. Selection changes are reported through
 * the selected and deselected delegates. Lock and unlock requests are broadcast to subscribed
 * decorations along with an ignore filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Inputs;
using Ixtarex.Engine;
using Ixtarex.Engine.Input;
using Ixtarex.Aspects;

using Game.Extensions;
using Game.Utils.Extensions;

using Game.Components.Graphics;
using Game.Components.Graphics.MenuRoom;
using Ixtarex.Logs;

namespace Game.Components.Gameplay
{
    [KeepInHeadlessMode(false), Component("Level/CareerLayoutManagement")]
    public class CareerLayoutManagement : GameInputComponent
    {
        public readonly InputAction Touch;
        public readonly InputAction CurX;
        public readonly InputAction CurY;
        /// <summary>
        /// The preset is filled in the constructor and bound in OnPostStart and OnActivate, so the
        /// bindings must exist before either runs.
        /// </summary>
        private readonly GameInputPreset buildingpreset = new GameInputPreset("CareerBuilding");
        /// <summary>
        /// Holds last frame's WasReleased value, so OnUpdate reacts only when it changes from false
        /// to true.
        /// </summary>
        protected bool prevTouchValue = false;
        public Action<DecorationLockComponent> OnDecorationSelected;
        public Action<DecorationLockComponent> OnDecorationDeselected;
        public Action<string> OnLockAllDecorations;
        public Action<string> OnUnlockAllDecorations;
        public DecorationLockComponent SelectedDecoration { get; set; }
        public CareerLayoutManagement()
        {
            Touch = CreateInputAction("Touch");
            CurX = CreateInputAction("CurX");
            CurY = CreateInputAction("CurY");
            // Touch0 drives the press state, while the absolute X and Y sources supply the screen
            // position that SelectDecoration reads later.
            buildingpreset.AddBinding("Touch", new FlashDevice.Binding(FlashDevice.InputSource.Touch0));
            buildingpreset.AddBinding("CurX", new FlashDevice.Binding(FlashDevice.InputSource.Touch0AbsX));
            buildingpreset.AddBinding("CurY", new FlashDevice.Binding(FlashDevice.InputSource.Touch0AbsY));
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
            GameInputManagerComponent gameInputManagerComponent = World.GetGlobalComponent<GameInputManagerComponent>();
            // Null-conditional, so without a global input manager the component stays unbound and
            // receives no touches.
            gameInputManagerComponent?.BindGameInput(this, buildingpreset);
        }

        public override void OnStop()
        {
            base.OnStop();
            CleanupStates();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            CleanupStates();
        }

        /// <summary>
        /// Shared by OnStop and OnDeactivate, so input is unbound whether the component stops or is
        /// only deactivated; OnActivate binds it again.
        /// </summary>
        private void CleanupStates()
        {
            GameInputManagerComponent gameInputManagerComponent = World.GetGlobalComponent<GameInputManagerComponent>();
            gameInputManagerComponent?.UnbindGameInput(this);
        }

        public override void OnActivate()
        {
            base.OnActivate();

            GameInputManagerComponent gameInputManagerComponent = World.GetGlobalComponent<GameInputManagerComponent>();
            gameInputManagerComponent?.BindGameInput(this, buildingpreset);
        }
        
        public override void OnUpdate()
        {
            // Fires once per release. For example, frames reading false, true, true call
            // SelectDecoration only on the second frame.
            if(Touch.WasReleased&&prevTouchValue!=Touch.WasReleased)
            {
                SelectDecoration();
            }
            prevTouchValue = Touch.WasReleased;
        }

        
        /// <summary>
        /// Any current selection is deselected first. Tapping empty space therefore clears it, and
        /// tapping the same decoration again raises deselect and then select.
        /// </summary>
        private void SelectDecoration()
        {
            if(SelectedDecoration!=null)
            {
                OnDecorationDeselected?.Invoke(SelectedDecoration);
                SelectedDecoration = null;
            }
            SelectedDecoration = RaycastHitAny(new Vector2(CurX.Value.Value, CurY.Value.Value));
            if(SelectedDecoration!=null)
            {
                OnDecorationSelected?.Invoke(SelectedDecoration);
            }
        }

        /// <summary>
        /// Hits arrive sorted by distance to the line's end, and each match overwrites the previous
        /// one. The result is the matching hit farthest from that end, or null when none matches.
        /// </summary>
        public static DecorationLockComponent RaycastHitAny(Vector2 screenPos)
        {
            var raycastHits = RaycastHit(screenPos);

            DecorationLockComponent decoration = null;
            foreach (var hit in raycastHits)
            {
                if (hit.Collided)
                {
                    var go = hit.Collider.GameObject;

                    var decorationLock = go?.FindComponent<DecorationLockComponent>(GameExt.FindDirection.Root);

                    if (decorationLock != null)
                    {
                        decoration = decorationLock;
                    }
                }
            }

            return decoration;
        }
        /// <summary>
        /// Projects the screen position to a 3D line and collects every collision under the given
        /// mask. It sorts them by distance from the line's end point and yields a single
        /// CollisionResult.False when nothing is hit, so the sequence is never empty.
        /// </summary>
        public static IEnumerable<CollisionResult> RaycastHit(Vector2 screenPos)
        {
            var line = screenPos.To3dLine();

            return GameApplication.Instance.World.CollideAllWithLine(
                    line,
                    unchecked((CollisionMask)(-385)))
            .OrderBy(x => (line.End - x.CollisionPoint).Length).DefaultIfEmpty(CollisionResult.False);
        }
        /// <summary>
        /// Each subscribed decoration skips itself when its ID occurs as a substring of
        /// IgnoreFilter, so only IDs absent from the filter change state.
        /// </summary>
        public void UnlockAllDecorations(string IgnoreFilter="")
        {
            OnUnlockAllDecorations?.Invoke(IgnoreFilter);
        }
        public void LockAllDecorations(string IgnoreFilter="")
        {
            OnLockAllDecorations?.Invoke(IgnoreFilter);
        }

    }
}

/*
 * Creates a FlashDevice when the component starts, registers it with the world's global
 * GameInputManagerComponent, and resets its bindings whenever the application gains or loses
 * focus. OnStop undoes the focus subscriptions and removes the same device, so it relies on
 * OnStart having created touchpad first. On Android the manager's cursor is also set at start.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Inputs
{
   [KeepInHeadlessMode(false)]
   [Component("UI/")]
   public class InputHandler : Component
   {
      public FlashDevice touchpad = null;
      public override void OnStart()
      {
         base.OnStart();

         touchpad = new FlashDevice();

         GameInputManagerComponent inputManager = base.World.GetGlobalComponent<GameInputManagerComponent>();
         // The null-conditional skips registration when the world has no input manager; the device
         // is still created and still gets focus resets.
         inputManager?.AddDevice(touchpad);

         if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
         {
            inputManager?.SetCursor(106);
         }

         GameApplication.Instance.AppFocusGained += Input_AppFocusGained;
         GameApplication.Instance.AppFocusLost += Input_AppFocusLost;
      }

      private void Input_AppFocusLost()
      {
         touchpad.ResetBindings();
      }

      private void Input_AppFocusGained()
      {
         touchpad.ResetBindings();
      }

      public override void OnStop()
      {
         GameApplication.Instance.AppFocusGained -= Input_AppFocusGained;
         GameApplication.Instance.AppFocusLost -= Input_AppFocusLost;

         base.OnStop();

         GameInputManagerComponent inputManager = base.World.GetGlobalComponent<GameInputManagerComponent>();
         inputManager?.RemoveDevice(touchpad);
      }
   }
}

/*
 * A HUD layer registered under the control name "tutorial_menu". Its Init and listener overrides
 * only call the TycoonHUDBase versions, so all setup and event wiring comes from that base class.
 */
namespace UserInterface.Menus.HUD
{
    using Ixtarex.Engine.UI.Flash.Display;
    using UserInterface.Controls;
    using Game;
    using Ixtarex.Engine.UI.Flash.Geom;
    using UserInterface.Components;
    using Ixtarex.Engine.UI.Flash.Events;
    using UserInterface.Assets;
    using Ixtarex.Engine.UI.Flash.Text;

    internal class TutorialLayer : TycoonHUDBase
    {
        public static string ControlName = "tutorial_menu";

        protected override void Init()
        {
            base.Init();
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
        }
    }
}

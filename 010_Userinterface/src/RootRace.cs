/*
 * Root of the race scene. It registers only the RacingHUD menu, pushes it at the start of the flow
 * and pops every menu on teardown. PlayerUtils is set up after base.Init and shut down after
 * base.Destroy, which is the opposite order to RootAction.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Managers;

namespace UserInterface
{
    public class RootRace : RootManager
    {
        public RootRace() : base()
        {
        }

        protected override void Init()
        {
            base.Init();
            // The extra true argument is the only PlayerUtils difference from RootAction's Init
            // call.
            Utilities.PlayerUtils.Init(this, true);
        }

        protected override void RegisterMenus()
        {
            base.RegisterMenus();
            MenuStack.RegisterMenuType(typeof(Menus.SpecialEvents.Racing.RacingHUD), layer_menus);
        }

        protected override void CreateBridges()
        {
            base.CreateBridges();
        }

        protected override void Destroy(object sender, System.EventArgs e)
        {
            MenuStack.PopAll();
            base.Destroy(sender, e);
            // Runs after base.Destroy, whereas RootAction shuts PlayerUtils down before it.
            Utilities.PlayerUtils.Destroy();
        }

        protected override void InitiateFlow()
        {
            base.InitiateFlow();
            MenuStack.Push(typeof(Menus.SpecialEvents.Racing.RacingHUD));
        }
    }
}

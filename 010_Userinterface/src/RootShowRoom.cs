/*
 * Sets up the showroom screen on top of RootManager. It starts PlayerUtils after the base init and
 * releases it after the base teardown. It also registers ShowRoomHUD and opens it when the flow
 * starts.
 */
using System;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Menus;
using UserInterface.Managers;

namespace UserInterface
{
    public class RootShowRoom : RootManager
    {
        public RootShowRoom()
        {
        }

        override protected void Init()
        {
            base.Init();
            PlayerUtils.Init(this, false);
        }

        override protected void RegisterMenus()
        {
            base.RegisterMenus();

            // ShowRoomHUD is registered on the menus layer so that InitiateFlow can later push it
            // by this same type.
            MenuStack.RegisterMenuType(typeof(ShowRoomHUD), layer_menus);
        }

        override protected void CreateBridges()
        {
            base.CreateBridges();
        }

        override protected void Destroy(object sender, System.EventArgs e)
        {
            base.Destroy(sender, e);
            // PlayerUtils is released after the base teardown, the reverse of the order Init uses.
            PlayerUtils.Destroy();
        }

        override protected void InitiateFlow()
        {
            base.InitiateFlow();

            //Push Menu
            MenuStack.Push(typeof(ShowRoomHUD));
        }
    }
}

/*
 * Runs the event car upgrade screen. Init finds the event menu room and its orbit camera, loads
 * the UI template as a child, and hooks up a view stack and a stage tap handler. A tap that lands
 * on the stage itself pushes a camera orbit view. The stack's change handler lets that view show
 * or hide the whole menu UI. Focus changes report the shown or hidden state and move the room
 * camera in or out. Removal from the stage unhooks both handlers, and the back key closes the UI.
 */
using System;
using System.Linq;
using Game.Components.Gameplay;
using Game.Tutorial;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Widgets;

namespace UserInterface.Menus.EventMenu
{
    public partial class EventCarUpgradeMenu : MenuBase, IFastAccess
    {
        private CarDetailViewStack _carDetailViewStack;
        private Game.Components.Graphics.MenuRoom.MenuRoomComponent _menuRoom;
        private OrbitCameraBehavior _orbitCamera;
        private OrbitCameraController _cameraController;
        private EventCarUpgradeMenuUI _menuUI;

        public EventCarUpgradeMenu() : base()
        {
            IsKeepingBelowVisible = false;
            RemovedFromStage += OnRemovedFromStage;
        }

        protected override void Init()
        {
            base.Init();

            // The null-conditional lookups leave _menuRoom and _orbitCamera null when the stage,
            // room or camera is missing. The focus handlers call _menuRoom directly, so the room
            // must exist before focus arrives.
            _menuRoom = Stage?.World.Root.FindComponent("/MenuRoom:EventRoom") as Game.Components.Graphics.MenuRoom.MenuRoomComponent;
            _orbitCamera = _menuRoom?.MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>(GameExt.FindDirection.Down).FirstOrDefault();
            _carDetailViewStack = new CarDetailViewStack();
            // Ties CameraOrbitView pushes made later in OnStageTouchTap to this menu as their
            // container.
            _carDetailViewStack.RegisterTypeContainer(typeof(CameraOrbitView), this);

            // If the template does not yield an EventCarUpgradeMenuUI, _menuUI stays null. Stage
            // taps are then ignored, and the back key does nothing.
            _menuUI = Ixtarex.Engine.UI.Flash.Display.DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/event_car_upgrade.ui") as EventCarUpgradeMenuUI;
            if (_menuUI != null)
            {
                AddChild(_menuUI);
                _menuUI.Init();
            }

            // Both subscriptions made here are undone in OnRemovedFromStage, which the constructor
            // hooks to RemovedFromStage.
            _carDetailViewStack.Change += OnStackChange;
            Stage.CaptureTouchTap += OnStageTouchTap;
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            Interactions?.StateChanged(MenusTypes.EventUpgradeMenu, MenuStates.Shown);

            _menuRoom.CameraTransitionIn(false);
        }

        protected override void OnFocusOut(object sender, EventArgs e)
        {
            base.OnFocusOut(sender, e);
            Interactions?.StateChanged(MenusTypes.EventUpgradeMenu, MenuStates.Hidden);

            _menuRoom.CameraTransitionOut(false, null);
        }

        /// <summary>
        /// A pushed orbit view asks its host to hide its close controls while it has the focus and
        /// to show them again when it leaves; here that is the whole menu UI.
        /// </summary>
        private void OnStackChange(object sender, ViewsStackActionArgs<CarDetailView> args)
        {
            // Only pushes of orbit views matter. Pops and other view types leave the callback
            // unset.
            if (args.Action == ViewsStackActionArgs<CarDetailView>.ActionType.Push && args.Target is CameraOrbitView orbitView)
            {
                orbitView.ToggleCloseButton = shown =>
                {
                    if (_menuUI != null)
                        _menuUI.Visible = shown;
                };
            }
        }

        private void OnStageTouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The orbit view opens only for taps whose target is the stage itself, so taps that
            // land on UI controls never start it.
            if (_menuUI == null || touchEvent.Target != Stage)
                return;

            // The orbit view drives the room's orbit camera found in Init, which may be null, and
            // is pushed without a back button.
            CameraOrbitViewArgs args = new CameraOrbitViewArgs()
            {
                orbitCameraBehavior = _orbitCamera,
                backButton = false
            };
            _carDetailViewStack.Push(typeof(CameraOrbitView), args);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Unsubscribing before the base call keeps a detached menu from reacting to later taps
            // or stack changes.
            _carDetailViewStack.Change -= OnStackChange;
            Stage.CaptureTouchTap -= OnStageTouchTap;

            base.OnRemovedFromStage(sender, e);
        }

        public override void OnBackKeyPress()
        {
            _menuUI?.Close();
        }
    }
}

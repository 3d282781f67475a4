/*
 * Push arguments for CameraOrbitView: the orbit camera to drive and whether its back button shows.
 */
using Game.Components.Gameplay;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface.Menus.CarCenter
{
    public class CameraOrbitViewArgs
    {
        public OrbitCameraBehavior orbitCameraBehavior;
        public bool backButton = true;
    }
}

/*
 * Component with one settable GameObject reference, LookAt, listed under "Camera/" and marked
 * KeepInHeadlessMode(false).
 */
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game.Components.Gameplay
{
    [Component("Camera/", false)]
    [KeepInHeadlessMode(false)]
    public class CameraTarget : Ixtarex.Engine.Component
    {
        public GameObject LookAt
        {
            get;
            set;
        }
    }
}

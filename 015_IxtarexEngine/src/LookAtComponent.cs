/*
 * Each update turns the object to face TargetGameObject, using the object's current up vector as
 * the up hint. In the editor it does the same only while the world is not running.
 */
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    using Ixtarex.Sequences;
    using Ixtarex.Util;
    using Ixtarex.Templates;

    /// <summary>
    /// Keeps an object facing another object.
    /// </summary>
    [Scriptable]
    [KeepInHeadlessMode(false)]
    [Component("Animation/Look At", false)]
    public class LookAtComponent : Component, IFastAccess
    {
        public GameObject TargetGameObject { get; set; }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (TargetGameObject != null)
            {
                var quat = Quaternion.LookRotation((TargetGameObject.WorldPosition - GameObject.WorldPosition).GetNormalized(), GameObject.Up.GetNormalized());
                // A NaN or invalid rotation leaves the current rotation unchanged.
                if (!quat.IsNaN && quat.IsValid)
                    GameObject.WorldRotation = quat;
            }
        }

        public override void OnEditorUpdate()
        {
            if (!World.IsRunning)
            {
                base.OnEditorUpdate();
                OnUpdate();
            }
        }
    }
}

using System;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Component used to correct the orientation of a body with respect to the Camera's view space.
    /// To be added on a GameObject that has other components on itself or on other GameObjects in a parent relationship. 
    /// It will change the orientation of hierarchy GameObjects owning Renderable components. 
    /// Note: The camera doesn't need to have this component on it for it to work. The component will use its transform to perform the calculations.
    /// </summary>
    [Component("Editor/ViewspaceComponent", false)]
    public class ViewspaceComponent : Component
    {
        private bool initialized;
        private Vector3 originalTranslation;
        private Quaternion originalRotation;
        private bool affectTrans;
        private bool affectRot;

        /// <summary>
        /// Turning this on saves the current world position; turning it off puts the object back
        /// there. Before construction ends, initialized is false, so only the flag changes.
        /// </summary>
        public bool AffectTranslation
        {
            get
            {
                return affectTrans;
            }

            set
            {
                if (initialized)
                {
                    if (value)
                    {
                        originalTranslation = GameObject.WorldPosition;
                    }
                    else
                    {
                        GameObject.WorldPosition = originalTranslation;
                    }
                }

                affectTrans = value;
            }
        }

        /// <summary>
        /// Works the same way as AffectTranslation but for world rotation.
        /// </summary>
        public bool AffectRotation
        {
            get
            {
                return affectRot;
            }

            set
            {
                if (initialized)
                {
                    if (value)
                    {
                        originalRotation = GameObject.WorldRotation;
                    }
                    else
                    {
                        GameObject.WorldRotation = originalRotation;
                    }
                }

                affectRot = value;
            }
        }

        [Obsolete]
        public bool DelayToBefore3DRender { get; set; }

        public ViewspaceComponent()
        {
            AffectTranslation = true;
            AffectRotation = false;
            // The originals are stored after the flags are set, because the setters skip saving
            // while initialized is false.
            originalTranslation = GameObject.WorldPosition;
            originalRotation = GameObject.WorldRotation;
            initialized = true;
        }

        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            SetTransform(renderInfo.Camera);
        }

        private void SetTransform(CameraComponent camera)
        {
            // this function is called from OnBeforeRender since it has to change the ViewspaceComponentGameObject
            // before the renderable components attached to it are drawn.
            if (camera != null && !camera.GameObject.IsDisposed())
            {
                if (AffectTranslation)
                {
                    GameObject.WorldPosition =
                        camera.GameObject.WorldPosition;
                }

                if (AffectRotation)
                {
                    GameObject.WorldRotation = camera.GameObject.WorldRotation;
                }
            }
        }
    }
}

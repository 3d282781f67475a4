using System;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Sprites;

namespace Ixtarex.Engine.UI.VFX
{
    /// <summary>
    /// A 3D effect placed in the user interface: the effect's game object, loaded from its file by
    /// the VFXManager, drawn at this object's place through the WorldDisplay that holds it.
    /// </summary>
    public class VFX : BaseSprite
    {
        public VFX(string path, GameObject gameObject, VFXManager.ReleaseMode releaseMode)
        {
            Path = path;
            GameObject = gameObject;
            ReleaseMode = releaseMode;
            AnimatorComponent = gameObject?.AllComponents?.OfType<EmbeddedAnimatorComponent>().FirstOrDefault() ?? gameObject?.AddComponent<EmbeddedAnimatorComponent>(IntPtr.Zero);
        }

        /// <summary>
        /// The effect file the instance was loaded from.
        /// </summary>
        public string Path { get; }

        public GameObject GameObject { get; private set; }

        /// <summary>
        /// The animator of the effect; an effect file without one gets one with nothing to play, as
        /// every caller drives it.
        /// </summary>
        public EmbeddedAnimatorComponent AnimatorComponent { get; }

        /// <summary>
        /// What VFXManager.ReleaseInstance does with the instance.
        /// </summary>
        public VFXManager.ReleaseMode ReleaseMode { get; set; }

        public bool Loop
        {
            get { return AnimatorComponent != null && AnimatorComponent.Loop; }
            set
            {
                if (AnimatorComponent != null)
                    AnimatorComponent.Loop = value;
            }
        }

        /// <summary>
        /// The animation time of the effect.
        /// </summary>
        public float Time
        {
            get { return AnimatorComponent != null ? AnimatorComponent.Time : 0f; }
            set
            {
                if (AnimatorComponent != null)
                    AnimatorComponent.Time = value;
            }
        }

        /// <summary>
        /// One scale for both axes.
        /// </summary>
        public float UniformScale
        {
            get { return ScaleX; }
            set { ScaleX = ScaleY = value; }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (GameObject != null && !GameObject.IsDisposed())
                GameObject.Destroy();
            GameObject = null;
        }

        internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams)
        {
            // Like Video: with a callback list the effect queues itself and is drawn when the list
            // is played back; otherwise it is drawn now through the nearest WorldDisplay above it.
            if (displayParams.displayCallbackList != null)
            {
                displayParams.displayCallbackList.Add(new DisplayCallback(this, displayParams));
                base.DoDisplay(renderHandler, displayParams);
                return;
            }
            for (DisplayObject parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent is WorldDisplay worldDisplay)
                {
                    worldDisplay.Render(GameObject, renderHandler, displayParams);
                    break;
                }
            }
        }
    }
}

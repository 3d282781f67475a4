/*
 * Lets a camera cut pick one camera from the world: the choice list holds every non-editor camera
 * component, keyed by its path, and assigning a camera sets its Main flag.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Util;
using System.IO;
using Ixtarex.Templates;
using System.ComponentModel;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
	[Component("Camera Cut", true, null, null)]
	public class CameraCutComponent : Component
	{
        private CameraComponent camera;

        private Dictionary<string, CameraComponent> Camera_Values
        {
            get
            {
                // Rebuilt on every read; ToDictionary throws if two cameras share a path.
                return GameApplication.Instance.World.Root.AllComponents.OfType<CameraComponent>().Where(x => !x.IsEditorOnly()).ToDictionary(x => x.Path, t => t);
            }
        }

        [Choice("Camera_Values")]
        public CameraComponent Camera
        {
            set
            {                
                camera = value;
                camera.Main = true;
            } 
            get 
            {
                return camera;
            }
        }
        
    }
}

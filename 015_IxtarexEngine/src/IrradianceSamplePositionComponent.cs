/*
 * Redirects irradiance sampling for components on this object or its descendants to
 * TrackedGameObject, which falls back to this object when unset.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.Irradiance;
using Ixtarex.Logs;
using Ixtarex.Util;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Irradiance Sample Position")]
    public class IrradianceSamplePositionComponent : Component
    {
        private GameObject trackedGameObject;

        public GameObject TrackedGameObject
        {
            get => this.trackedGameObject ?? this.GameObject;
            set => this.trackedGameObject = value;
        }
    }
}

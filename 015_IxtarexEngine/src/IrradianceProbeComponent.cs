/*
 * A placed irradiance source that the manager blends over its module data. The influence volume
 * decides where it applies and by what weight. The stored point is built from 27 coefficients, and
 * GetIrradiancePoint returns it whatever position is asked for.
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
    [Component("Graphics/Irradiance Probe")]
    public class IrradianceProbeComponent : Component, IIrradianceProvider
    {
        public Vector3 Position
        {
            get => this.GameObject.WorldPosition;
        }

        public VolumeComponent InfluenceVolume { get; set; }

        /// <summary>
        /// With no influence volume, the probe reports no influence and a weight of 0. The weight
        /// it does report is inverted from the volume's outer influence.
        /// </summary>
        public bool GetInfluenceWeight(Vector3 pos, out float weight)
        {
            if (this.InfluenceVolume != null)
            {
                float surf;
                var ret = this.InfluenceVolume.GetOuterInfluence(pos, out surf, out weight);
                weight = 1 - weight;
                return ret;
            }
            weight = 0f;
            return false;
        }

        public IrradiancePoint GetIrradiancePoint(Vector3 position)
        {
            return this.IrradiancePoint;
        }

        [Category("External Source"), FileName("Equirectangular Panorama", "*.dds;*.exr")]
        public string PanoramaPath
        {
            get; set;
        }

        public float[] Coefficients
        {
            get => this.IrradiancePoint.Data;
            set
            {
                // Only an array of exactly 27 floats builds a point. The point captures the
                // object's world position at the moment of assignment. Any other length, or null,
                // resets it to the default point.
                if (value != null && value.Length == 27)
                    this.IrradiancePoint = new IrradiancePoint(this.Position, 3, 3, value, default, default);
                else
                    this.IrradiancePoint = IrradiancePoint.Default;
            }
        }

        [Browsable(false), Ixtarex.Templates.TemplateIgnore(true)]
        public IrradiancePoint IrradiancePoint
        {
            get;
            private set;
        } = IrradiancePoint.Default;
    }
}

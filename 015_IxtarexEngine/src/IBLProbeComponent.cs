/*
 * Image-based lighting probes that act as volume components and load a cube-map texture from a
 * file path. Activation registers a probe with the world's IBL manager and loads its map, and
 * deactivation unregisters it. The EnvMap setter owns the texture and disposes the previous one
 * when it is replaced. Reflection probes can hand influence and transform queries to another
 * volume.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;

namespace Ixtarex.Engine
{
    public abstract class IBLProbeComponent : VolumeComponent, IDisposable
    {
        protected string envMapPath = string.Empty;
        private Texture envMap;

        [Browsable(false)]
        public Texture EnvMap
        {
            get { return envMap; }
            set
            {
                // Assigning the texture already held does nothing, so it is not disposed while
                // still in use. Any other value disposes the old texture, so the probe owns
                // whatever is assigned.
                if (envMap != value)
                {
                    envMap?.Dispose();
                    envMap = null;

                    envMap = value;
                    if (envMap != null)
                        envMap.Filter = TextureFilter.Linear;

                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Referenced by name from the EnabledIf attributes below.
        /// </summary>
        private bool False { get { return false; } }

        [EnabledIf("False")]
        [FileName("DDS Cube Map", "*.dds")]
        public string EnvMapPath
        {
            get { return envMapPath; }
            set
            {
                if (envMapPath != value)
                {
                    envMapPath = value;
                    // While the probe is inactive the path is only stored, and OnActivate loads it
                    // later.
                    if (Active)
                        LoadEnvMap();
                }
            }
        }

        [Category("Generation"), FileName("Equirectangular Panorama", "*.dds;*.exr")]
        public string PanoramaPath { get; set; }

        [EnabledIf("False")]
        public Color EnvMapAverageColor { get; set; } = Color.White;

        [Category("Generation")]
        public int EnvMapSize { get; set; } = 256;

        [Category("Generation")]
        public int EnvMapSupersamplingOrder { get; set; } = 2;

        [Category("Generation")]
        public GameObject EnvGameObject { get; set; }

        [Browsable(false)]
        public override float TransitionLength { get; set; }

        public void Dispose()
        {
            envMap?.Dispose();
            envMap = null;
        }

        public override void OnActivate()
        {
            var iblMgr = World.GetIBLManager();
            if (iblMgr != null)
                iblMgr.RegisterProbe(this);

            LoadEnvMap();
        }

        public override void OnDeactivate()
        {
            var iblMgr = World.GetIBLManager();
            if (iblMgr != null)
                iblMgr.UnregisterProbe(this);
        }

        public void LoadEnvMap()
        {
            // In low-end mode only the global probe loads a map, and other probes keep their
            // current texture. A path that does not exist also leaves the current texture in
            // place.
            if (!IBLManagerComponent.LowEndMode || IsGlobalProbe())
            {
                if (TalrolinStream.Exists(envMapPath))
                {
                    // Clearing first makes the setter compare against null, so it disposes nothing
                    // more and always raises OnChanged for the loaded texture.
                    envMap?.Dispose();
                    envMap = null;
                    EnvMap = Texture.FromFile(envMapPath, Texture.CreateOptions.SRGB);
                }
            }
        }

        public bool IsGlobalProbe()
        {
            return (this is IBLGlobalProbeComponent);
        }
    }

    [KeepInHeadlessMode(false), Component("Graphics/Lighting/IBL Reflection Probe", false)]
    public class IBLReflectionProbeComponent : IBLProbeComponent
    {
        [Category("Influence")]
        public VolumeComponent InfluenceVolume { get; set; }

        public override bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight)
        {
            // With no influence volume set, the base volume's own shape is used. Otherwise all
            // three queries go to InfluenceVolume, so influence and transform come from the same
            // volume.
            if (InfluenceVolume == null)
                return base.GetInnerInfluence(pos, out innerDist, out innerWeight);

            return InfluenceVolume.GetInnerInfluence(pos, out innerDist, out innerWeight);
        }

        public override bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight)
        {
            if (InfluenceVolume == null)
                return base.GetOuterInfluence(pos, out outerDist, out outerWeight);

            return InfluenceVolume.GetOuterInfluence(pos, out outerDist, out outerWeight);
        }

        public override Matrix4 GetVolumeToWorld()
        {
            if (InfluenceVolume == null)
                return base.GetVolumeToWorld();

            return InfluenceVolume.GetVolumeToWorld();
        }
    }

    /// <summary>
    /// IsGlobalProbe tests for this type, which exempts it from the low-end loading skip.
    /// </summary>
    [KeepInHeadlessMode(false), Component("Graphics/Lighting/IBL Probe (Global)", true)]
    public class IBLGlobalProbeComponent : IBLProbeComponent
    {

    }
}

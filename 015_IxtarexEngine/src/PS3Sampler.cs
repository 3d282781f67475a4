using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A sampler of a particle-system kernel: the managed settings of one native sampler, which
    /// belongs to its kernel. The subclasses hold the settings of each sampler type.
    /// </summary>
    public class PS3Sampler
    {
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.ps3.E_SAMPLER_TYPE PS3Sampler_GetSamplerType_private(IntPtr sampler);

        protected PS3Sampler()
        {
        }

        /// <summary>
        /// The native sampler this one was last bound to; zero until the first Bind.
        /// </summary>
        public IntPtr Handle { get; private set; }

        /// <summary>
        /// With init, the settings are read from the native sampler; otherwise the subclasses write
        /// their settings into it.
        /// </summary>
        public virtual void Bind(IntPtr glitchSampler, bool init)
        {
            Handle = glitchSampler;
        }

        public void Bind(IntPtr glitchSampler)
        {
            Bind(glitchSampler, false);
        }

        /// <summary>
        /// The wrapper of the sampler's type, bound with its native settings. A type without
        /// settings of its own gets a plain PS3Sampler. The wrapper never releases the sampler,
        /// which its kernel owns, so autoRelease changes nothing.
        /// </summary>
        public static PS3Sampler FromHandle(IntPtr handle, bool autoRelease)
        {
            PS3Sampler sampler;
            switch (PS3Sampler_GetSamplerType_private(handle))
            {
                case glitch.ps3.E_SAMPLER_TYPE.EST_CONSTANT:
                    sampler = new PS3ConstantSampler();
                    break;
                case glitch.ps3.E_SAMPLER_TYPE.EST_IMAGE:
                    sampler = new PS3ImageSampler();
                    break;
                case glitch.ps3.E_SAMPLER_TYPE.EST_ANIMATION:
                    sampler = new PS3AnimationSampler();
                    break;
                case glitch.ps3.E_SAMPLER_TYPE.EST_NOISE:
                    sampler = new PS3NoiseSampler();
                    break;
                case glitch.ps3.E_SAMPLER_TYPE.EST_GEOMETRY:
                    sampler = new PS3GeometrySampler();
                    break;
                default:
                    sampler = new PS3Sampler();
                    break;
            }
            sampler.Bind(handle, true);
            return sampler;
        }
    }
}

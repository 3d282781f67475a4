using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine.UI.Flash.Filters
{
    /// <summary>
    /// Filter kinds, numbered as in the SWF filter list.
    /// </summary>
    public enum FilterID
    {
        DropShadow = 0,
        Blur = 1,
        Glow = 2,
        Bevel = 3,
        GradientGlow = 4,
        Convolution = 5,
        ColorMatrix = 6,
        GradientBevel = 7
    }

    /// <summary>
    /// A display filter as the native renderer takes it: the parameter block of its kind, plus the
    /// blur parameters for the kinds that blur.
    /// </summary>
    public class Filter
    {
        internal FilterData data;

        internal Filter(FilterData data)
        {
            this.data = data;
        }

        public FilterID ID { get { return (FilterID)data.id; } }

        /// <summary>
        /// The whole parameter block; the parameters of the filter's kind start at byte 0.
        /// </summary>
        public byte[] ToByteArray()
        {
            return ToBytes(data);
        }

        internal static byte[] ToBytes<T>(T value) where T : struct
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
            IntPtr buffer = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.StructureToPtr(value, buffer, false);
                Marshal.Copy(buffer, bytes, 0, bytes.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }

        /// <summary>
        /// Builds the filter class of the kind read from a SWF file.
        /// </summary>
        internal static Filter Create(FilterData data)
        {
            switch ((FilterID)data.id)
            {
                case FilterID.DropShadow:
                    return new DropShadowFilter(data);
                case FilterID.Blur:
                    return new BlurFilter(data);
                case FilterID.Glow:
                    return new GlowFilter(data);
                case FilterID.ColorMatrix:
                    return new ColorMatrixFilter(data);
                default:
                    return new Filter(data);
            }
        }
    }

    public class BlurFilter : Filter
    {
        internal BlurFilter(FilterData data) : base(data)
        {
        }

        public byte[] BlurParamsToByteArray()
        {
            return ToBytes(data.blur);
        }
    }

    public class DropShadowFilter : BlurFilter
    {
        internal DropShadowFilter(FilterData data) : base(data)
        {
        }
    }

    public class GlowFilter : BlurFilter
    {
        internal GlowFilter(FilterData data) : base(data)
        {
        }
    }

    public class ColorMatrixFilter : Filter
    {
        internal ColorMatrixFilter(FilterData data) : base(data)
        {
        }
    }
}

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

        public float BlurX
        {
            get { return data.blur.blur_x; }
            set { data.blur.blur_x = value; }
        }

        public float BlurY
        {
            get { return data.blur.blur_y; }
            set { data.blur.blur_y = value; }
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

        /// <summary>
        /// A black shadow at the given distance and angle (radians), one blur pass of 4 pixels.
        /// </summary>
        public DropShadowFilter(float distance, float angle, float strength = 1, bool inner = false)
            : base(new FilterData { id = (int)FilterID.DropShadow })
        {
            data.drop_shadow.drop_shadow_color = new Color32(0, 0, 0, 255);
            data.drop_shadow.distance = distance;
            data.drop_shadow.angle = angle;
            data.drop_shadow.strength = strength;
            data.drop_shadow.inner_shadow = inner;
            data.blur = new FilterData.BlurParams { blur_x = 4, blur_y = 4, passes = 1 };
        }

        /// <summary>
        /// The same shadow in the given colour.
        /// </summary>
        public DropShadowFilter(Color32 color, float distance, float angle, float strength, bool inner)
            : this(distance, angle, strength, inner)
        {
            data.drop_shadow.drop_shadow_color = color;
        }
    }

    public class GlowFilter : BlurFilter
    {
        internal GlowFilter(FilterData data) : base(data)
        {
        }

        public GlowFilter(Color32 color, float blurX, float blurY, float strength = 2f, bool inner = false)
            : base(new FilterData { id = (int)FilterID.Glow })
        {
            data.glow.glow_color = color;
            data.glow.strength = strength;
            data.glow.inner_glow = inner;
            data.blur = new FilterData.BlurParams { blur_x = blurX, blur_y = blurY, passes = 1 };
        }

        public float Strength
        {
            get { return data.glow.strength; }
            set { data.glow.strength = value; }
        }
    }

    public class ColorMatrixFilter : Filter
    {
        internal ColorMatrixFilter(FilterData data) : base(data)
        {
        }

        public ColorMatrixFilter() : base(new FilterData { id = (int)FilterID.ColorMatrix })
        {
        }

        /// <summary>
        /// The 4x4 part of the colour matrix, applied to (r, g, b, a).
        /// </summary>
        public Ixtarex.Engine.UI.Flash.Geom.Matrix Matrix
        {
            get { return data.color.matrix; }
            set { data.color.matrix = value; }
        }

        /// <summary>
        /// The offsets added to r, g, b and a after the matrix.
        /// </summary>
        public Vector4 Matrix4
        {
            get { return data.color.matrix2; }
            set { data.color.matrix2 = value; }
        }
    }
}

/*
 * Stores order-3 spherical harmonics irradiance as 27 floats, channel-major: red in 0 to 8, green
 * in 9 to 17, blue in 18 to 26, nine coefficients each. Points are built from arrays, strings or
 * default values. They can be blended linearly, bilinearly or with arbitrary weights, usually in
 * place into a reused destination. GetFoldedParameters rearranges the coefficients into the
 * 27-float layout that SetMaterialParameters uploads and that GetDiffuse evaluates against a
 * normal. ComputeDominant derives a direction from the linear terms and a colour by evaluating
 * that direction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine.Physics;
using Ixtarex.Util;

namespace Ixtarex.Engine.Irradiance
{
    public class IrradiancePoint
    {
        /// <summary>
        /// Its length is set by the constructor, while Order and Channels always return 3. Every
        /// method here indexes it as 27 values.
        /// </summary>
        float[] data;

        const int order = 3;
        const int channels = 3;

        /// <summary>
        /// A single static instance shared by all callers. IrradianceManager only copies its data.
        /// </summary>
        public static readonly IrradiancePoint Default = CreateDefault();

        static float SqrtPi = GameMath.Sqrt(GameMath.PI);

        static public float C0 = 1.0f / (2.0f * SqrtPi);
        static float C1 = GameMath.Sqrt(3.0f) / (3.0f * SqrtPi);
        static float C2 = GameMath.Sqrt(15.0f) / (8.0f * SqrtPi);
        static float C3 = GameMath.Sqrt(5.0f) / (16.0f * SqrtPi);
        static float C4 = 0.5f * C2;

        /// <summary>
        /// One factor per coefficient index 0 to 8, applied identically to each channel by
        /// PremultiplyConstants.
        /// </summary>
        public static float[] NormalizationConstants =
        {
            C0, -C1, C1, -C1, C2, -C2, C3, -C2, C4
        };

        /// <summary>
        /// Only coefficient 0 of red and of blue is non-zero, and blue's value is twice red's.
        /// Green is all zero.
        /// </summary>
        public static IrradiancePoint CreateDefault()
        {
            return new IrradiancePoint(Vector3.Zero, order, channels, new[]
            {
                GameMath.Sqrt(GameMath.PI), 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 
                0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 
                2.0f * GameMath.Sqrt(GameMath.PI), 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f, 0.000000000000000f
            });
        }

        public IrradiancePoint(Vector3 position, int order, int channels, Color dominantColor = new Color(), Vector3 dominantDirection = new Vector3())
        {
            Position = position;
            DominantColor = dominantColor;
            DominantDirection = dominantDirection;
            data = new float[order * order * channels];
        }

        /// <summary>
        /// Copies the array, so later changes to the caller's array do not reach this point.
        /// </summary>
        public IrradiancePoint(Vector3 position, int order, int channels, float[] coefficients, Color dominantColor = new Color(), Vector3 dominantDirection = new Vector3())
        {
            if (coefficients.Length != order * order * channels)
                throw new InvalidOperationException("Invalid number of coefficients.");

            if (order != 3 || channels != 3)
                throw new NotSupportedException("Order and channels count other than 3 not supported.");

            this.Position = position;
            this.data = coefficients.ToArray();
        }

        /// <summary>
        /// r, g and b fill the red, green and blue blocks. Each must have order × order entries.
        /// </summary>
        public IrradiancePoint(Vector3 position, int order, float[] r, float[] g, float[] b, Color dominantColor = new Color(), Vector3 dominantDirection = new Vector3()) : this(position, order, 3, dominantColor, dominantDirection)
        {
            if (r.Length != order * order || g.Length != order * order || b.Length != order * order)
                throw new InvalidOperationException("Invalid number of coefficients.");

            r.CopyTo(data, 0);
            g.CopyTo(data, order * order);
            b.CopyTo(data, order * order * 2);
        }

        /// <summary>
        /// Reads data.Length floats starting at index. For example, index 27 takes the second point
        /// of a packed 27-per-point array.
        /// </summary>
        public IrradiancePoint(Vector3 position, int order, int channels, float[] coefficients, int index, Color dominantColor = new Color(), Vector3 dominantDirection = new Vector3()) : this(position, order, 3, dominantColor, dominantDirection)
        {
            if (order != 3 || channels != 3)
                throw new NotSupportedException("Order and channels count other than 3 not supported.");

            Array.Copy(coefficients, index, data, 0, data.Length);
        }

        public IrradiancePoint(Vector3 position, int order, int channels, string coefficients, Color dominantColor = new Color(), Vector3 dominantDirection = new Vector3())
        {
            this.Position = position;
            this.DominantColor = dominantColor;
            this.DominantDirection = dominantDirection;

            // float.Parse uses the current culture. Strings from GetCoefficientsString parse back
            // reliably only under the same culture.
            var floats = coefficients.Split(';').ToList().ConvertAll(x => float.Parse(x));

            if (floats == null || floats.Count != order * order * channels)
                throw new InvalidOperationException("Invalid number of coefficients.");

            this.data = floats.ToArray();
        }

        /// <summary>
        /// Copies coefficients only. Position and dominant values of dest are left unchanged.
        /// </summary>
        public void CopyDataTo(IrradiancePoint dest)
        {
            Array.Copy(data, dest.data, data.Length);
        }

        public string GetCoefficientsString()
        {
            return string.Join(";", data);
        }

        public int Order => order;

        public int Channels => channels;

        public Vector3 Position { get; private set; }

        /// <summary>
        /// Multiplies each value in place; calling it twice applies the factors twice.
        /// </summary>
        public void PremultiplyConstants()
        {
            int coefficientsPerChannel = order * order;

            for (int i = 0, k = 0; i < channels; ++i)
            {
                for (int j = 0; j < coefficientsPerChannel; ++j)
                {
                    data[k++] *= NormalizationConstants[j];
                }
            }
        }

        public void ComputeDominant()
        {
            DominantDirection = ExtractDominantLightDirection();
            // The colour is the diffuse response with white albedo at the dominant direction, so
            // the coefficients must already be in their final premultiplied form.
            DominantColor = GetDiffuse(DominantDirection, Color.White, order);
        }

        /// <summary>
        /// Writes 27 floats. The first 12 are, per channel, (c3, c1, c2, c0 - c6), to be dotted
        /// with (x, y, z, 1). The next 12 are (c4, c5, 3·c6, c7), dotted with (xy, yz, zz, zx). The
        /// last 3 are c8 for each channel, scaled by x² - y². Splitting c6 this way adds up to
        /// c6·(3z² - 1).
        /// </summary>
        public void GetFoldedParameters(int order, float[] parameters)
        {
            int coefficientsPerChannel = order * order;
            int c = 0;

            for (int channel = 0; channel < channels; ++channel)
            {
                int index = channel * coefficientsPerChannel;

                parameters[c++] = data[index + 3];
                parameters[c++] = data[index + 1];
                parameters[c++] = data[index + 2];
                parameters[c++] = data[index + 0] - data[index + 6];
            }

            for (int channel = 0; channel < channels; ++channel)
            {
                int index = channel * coefficientsPerChannel;

                parameters[c++] = data[index + 4];
                parameters[c++] = data[index + 5];
                parameters[c++] = data[index + 6] * 3.0f;
                parameters[c++] = data[index + 7];
            }

            for (int channel = 0; channel < channels; ++channel)
            {
                int index = channel * coefficientsPerChannel;

                parameters[c++] = data[index + 8];
            }
        }

        /// <summary>
        /// order 0 returns albedo unchanged and order 1 keeps only the constant terms. order 2 adds
        /// the linear terms and anything above 2 adds the quadratic terms. The coefficients are
        /// always folded with Order = 3, whatever the argument.
        /// </summary>
        public Color GetDiffuse(Vector3 normal3, Color albedo, int order)
        {
            if (order == 0)
                return albedo;

            var parameters = new float[27];
            GetFoldedParameters(Order, parameters);

            Vector4 redParams = new Vector4(parameters[0], parameters[1], parameters[2], parameters[3]);
            Vector4 greenParams = new Vector4(parameters[4], parameters[5], parameters[6], parameters[7]);
            Vector4 blueParams = new Vector4(parameters[8], parameters[9], parameters[10], parameters[11]);
            Vector4 redParams2 = new Vector4(parameters[12], parameters[13], parameters[14], parameters[15]);
            Vector4 greenParams2 = new Vector4(parameters[16], parameters[17], parameters[18], parameters[19]);
            Vector4 blueParams2 = new Vector4(parameters[20], parameters[21], parameters[22], parameters[23]);
            // Despite its name, this holds the c8 term of red, green and blue, in that order.
            Vector3 blueParams3 = new Vector3(parameters[24], parameters[25], parameters[26]);

            var normal = new Vector4(normal3.X, normal3.Y, normal3.Z, 1.0f);

            Color d = new Color();
            Color m = new Color();
            Color s = new Color();

            if (order == 1)
                normal = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);

            d.R = redParams.Dot(normal);
            d.G = greenParams.Dot(normal);
            d.B = blueParams.Dot(normal);

            if (order > 2)
            {
                // Their component-wise product gives (xy, yz, zz, zx), matching the second
                // parameter block.
                Vector4 shEnchancement1 = new Vector4(normal.X, normal.Y, normal.Z, normal.Z);
                Vector4 shEnchancement2 = new Vector4(normal.Y, normal.Z, normal.Z, normal.X);

                Vector4 shEnchacement = shEnchancement1 * shEnchancement2;

                m.R = redParams2.Dot(shEnchacement);
                m.G = greenParams2.Dot(shEnchacement);
                m.B = blueParams2.Dot(shEnchacement);

                float scVarSq = normal.X * normal.X - normal.Y * normal.Y;
                Vector3 v = blueParams3 * scVarSq;
                s = new Color(v.X, v.Y, v.Z, 1.0f);
            }
            else
            {
                m = Color.Black;
                s = Color.Black;
            }

            // Alpha is forced to 1 regardless of albedo.
            return (albedo * (d + m + s)).WithA(1.0f);
        }

        /// <summary>
        /// Rec. 709 luminance weights, used by InPlaceSaturate.
        /// </summary>
        static readonly float[] LumWeights = new[] { 0.2126f, 0.7152f, 0.0722f };


        /// <summary>
        /// Returns a new point. f is not clamped, so values outside 0 to 1 extrapolate. The
        /// dominant values of the result stay at their defaults.
        /// </summary>
        public IrradiancePoint Lerp(IrradiancePoint b, float f)
        {
            if (Order != b.Order || Channels != b.Channels)
                throw new InvalidOperationException("Irradiance point order or channels missmatch.");

            IrradiancePoint dest = new IrradiancePoint(GameMath.Lerp(Position, b.Position, f), Order, Channels);

            for (int i = 0; i < data.Length; ++i)
            {
                float start = data[i];
                float end = b.data[i];

                dest.data[i] = start + (end - start) * f;
            }

            return dest;
        }

        /// <summary>
        /// Pulls each coefficient index toward its luminance across the three channels. A factor of
        /// 0 gives grey and 1 leaves the data unchanged. For example, r = 1, g = 0, b = 0 has lum
        /// 0.2126, so factor 0.5 gives r = 0.6063.
        /// </summary>
        public void InPlaceSaturate(float factor)
        {
            int componentCount = 9;

            for(int i = 0; i < componentCount; ++i)
            {
                int iR = i;
                int iG = componentCount + i;
                int iB = componentCount * 2 + i;

                float r = data[iR];
                float g = data[iG];
                float b = data[iB];

                float lum = r * LumWeights[0] + g * LumWeights[1] + b * LumWeights[2];

                data[iR] = lum + (r - lum) * factor;
                data[iG] = lum + (g - lum) * factor;
                data[iB] = lum + (b - lum) * factor;
            }
        }

        public void InPlaceScale(float factor)
        {
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] *= factor;
            }
        }

        /// <summary>
        /// Each index is read from a and b before it is written, so this may be a or b itself.
        /// </summary>
        public void InPlaceLerp(IrradiancePoint a, IrradiancePoint b, float f)
        {
            if (Order != a.Order || Order != b.Order || Channels != a.Channels || Channels != b.Channels)
                throw new InvalidOperationException("Irradiance point order or channels missmatch.");

            Position = GameMath.Lerp(a.Position, b.Position, f);

            for (int i = 0; i < data.Length; ++i)
            {
                float start = a.data[i];
                float end = b.data[i];

                data[i] = start + (end - start) * f;
            }
        }

        public void InPlaceSquareLerp(IrradiancePoint a, IrradiancePoint b, IrradiancePoint c, IrradiancePoint d, float mx, float mz)
        {
            if (Order != a.Order || Order != b.Order || Order != c.Order || Order != d.Order || Channels != a.Channels || Channels != b.Channels || Channels != c.Channels || Channels != d.Channels)
                throw new InvalidOperationException("Irradiance point order or channels missmatch.");

            // The weights are (1-mx)(1-mz), mx(1-mz), (1-mx)mz and mx·mz, and they sum to 1. For
            // example, mx = 0.25 and mz = 0.5 give 0.375, 0.125, 0.375 and 0.125.
            float Amul = mx * mz;

            float A = 1.0f - mx - mz + Amul;
            float B = mx - Amul;
            float C = mz - Amul;
            float D = Amul;

            Position = new Vector3(
                A * a.Position.X + B * b.Position.X + C*c.Position.X + D*d.Position.X,
                A * a.Position.Y + B * b.Position.Y + C * c.Position.Y + D * d.Position.Y,
                A * a.Position.Z + B * b.Position.Z + C * c.Position.Z + D * d.Position.Z);

            for(int i = 0; i < a.data.Length; ++i)
            {
                data[i] = A * a.data[i] + B * b.data[i] + C * c.data[i] + D * d.data[i];
            }
        }

        /// <summary>
        /// The weights are used as given, without normalisation. Position is not updated.
        /// </summary>
        public void InPlaceTetrahedralInterpolation(IrradiancePoint a, IrradiancePoint b, IrradiancePoint c, IrradiancePoint d, Vector4 weights)
        {
            for (int i = 0; i < a.data.Length; ++i)
            {
                data[i] = weights.X * a.data[i] + weights.Y * b.data[i] + weights.Z * c.data[i] + weights.W * d.data[i];
            }
        }

        /// <summary>
        /// As with the tetrahedral blend, the weights are not normalised and Position is left
        /// unchanged.
        /// </summary>
        public void InPlaceTriangularInterpolation(IrradiancePoint a, IrradiancePoint b, IrradiancePoint c, Vector3 weights)
        {
            for (int i = 0; i < a.data.Length; ++i)
            {
                data[i] = weights.X * a.data[i] + weights.Y * b.data[i] + weights.Z * c.data[i];
            }
        }

        /// <summary>
        /// The flat index is channel × 9 + coefficient.
        /// </summary>
        public float this[int index]
        {
            get { return data[index]; }
            set { data[index] = value; }
        }

        static float SnapToZero(float v)
        {
            // Values within 0.00001 of zero become exactly 0.
            return GameMath.Abs(v) > 0.00001f ? v : 0f;
        }

        public Vector3 ExtractDominantLightDirection()
        {
            // Indices 3, 1 and 2 are each channel's linear terms, taken in the same x, y, z order
            // as GetFoldedParameters. Green and blue repeat this at offsets 9 and 18.
            var redColor = new Vector3(SnapToZero(data[3]), SnapToZero(data[1]), SnapToZero(data[2]));
            var greenColor = new Vector3(SnapToZero(data[12]), SnapToZero(data[10]), SnapToZero(data[11]));
            var blueColor = new Vector3(SnapToZero(data[21]), SnapToZero(data[19]), SnapToZero(data[20]));
            // Weights the channels 0.3, 0.59 and 0.11 before normalising the sum.
            return Vector3.Normalize(redColor * 0.3f + greenColor * 0.59f + blueColor * 0.11f);
        }

        public Color DominantColor { get; set; }
        public Vector3 DominantDirection { get; set; }

        /// <summary>
        /// Exposes the live array rather than a copy.
        /// </summary>
        public float[] Data => data;
    }
}

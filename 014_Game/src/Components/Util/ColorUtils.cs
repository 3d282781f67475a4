using System;
using Ixtarex.Engine;

namespace Game.Components.Util
{
    /// <summary>
    /// Conversions between Color32 and HSL, in the units the colour pickers use: hue in degrees
    /// (0-360), saturation and lightness in percent (0-100).
    /// </summary>
    public static class ColorUtils
    {
        /// <summary>
        /// X is the hue, Y the saturation and Z the lightness. Alpha is not part of the result.
        /// </summary>
        public static Vector3 GetHSLFromColor(Color32 color)
        {
            float r = color.R / 255f, g = color.G / 255f, b = color.B / 255f;
            float max = Math.Max(r, Math.Max(g, b));
            float min = Math.Min(r, Math.Min(g, b));
            float l = (max + min) / 2f;
            float h = 0f, s = 0f;

            float d = max - min;
            if (d > 0f)
            {
                s = l > 0.5f ? d / (2f - max - min) : d / (max + min);
                if (max == r)
                    h = (g - b) / d + (g < b ? 6f : 0f);
                else if (max == g)
                    h = (b - r) / d + 2f;
                else
                    h = (r - g) / d + 4f;
                h *= 60f;
            }

            return new Vector3(h, s * 100f, l * 100f);
        }

        /// <summary>
        /// An opaque colour; the hue wraps around 360 and saturation and lightness are clamped to
        /// 0-100.
        /// </summary>
        public static Color32 GetColorFromHSL(float hue, float saturation, float lightness)
        {
            float h = ((hue % 360f) + 360f) % 360f / 360f;
            float s = Math.Max(0f, Math.Min(100f, saturation)) / 100f;
            float l = Math.Max(0f, Math.Min(100f, lightness)) / 100f;

            float r = l, g = l, b = l;
            if (s > 0f)
            {
                float q = l < 0.5f ? l * (1f + s) : l + s - l * s;
                float p = 2f * l - q;
                r = _HueToChannel(p, q, h + 1f / 3f);
                g = _HueToChannel(p, q, h);
                b = _HueToChannel(p, q, h - 1f / 3f);
            }

            return new Color32(_ToByte(r), _ToByte(g), _ToByte(b), 255);
        }

        /// <summary>
        /// The pure colour of the hue at the given angle in degrees (full saturation, half
        /// lightness).
        /// </summary>
        public static Color32 GetHueFromAngle(float angle) => GetColorFromHSL(angle, 100f, 50f);

        static float _HueToChannel(float p, float q, float t)
        {
            if (t < 0f) t += 1f;
            if (t > 1f) t -= 1f;
            if (t < 1f / 6f) return p + (q - p) * 6f * t;
            if (t < 1f / 2f) return q;
            if (t < 2f / 3f) return p + (q - p) * (2f / 3f - t) * 6f;
            return p;
        }

        static byte _ToByte(float v) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
    }
}

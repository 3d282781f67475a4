using Ixtarex.Engine;

namespace Ixtarex.Imaging
{
    /// <summary>
    /// A colour as hue, saturation and value, each from 0 to 1 (a hue of 1 is red again).
    /// </summary>
    public struct HsvColor
    {
        public float H;
        public float S;
        public float V;

        public HsvColor(float h, float s, float v)
        {
            H = h;
            S = s;
            V = v;
        }

        /// <summary>
        /// The opaque RGB colour.
        /// </summary>
        public Color ToRgb()
        {
            float h = (H - (float)System.Math.Floor(H)) * 6;
            int sector = (int)h;
            float f = h - sector;
            float p = V * (1 - S), q = V * (1 - S * f), t = V * (1 - S * (1 - f));
            switch (sector)
            {
                case 0: return new Color(V, t, p, 1);
                case 1: return new Color(q, V, p, 1);
                case 2: return new Color(p, V, t, 1);
                case 3: return new Color(p, q, V, 1);
                case 4: return new Color(t, p, V, 1);
                default: return new Color(V, p, q, 1);
            }
        }
    }
}

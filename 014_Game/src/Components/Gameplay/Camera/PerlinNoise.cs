using System;

namespace Game.Components.Gameplay.Camera
{
    /// <summary>
    /// One-dimensional Perlin (gradient) noise: smooth, repeating every 256 units, 0 at whole
    /// numbers and within -1..1 elsewhere.
    /// </summary>
    public static class PerlinNoise
    {
        private static readonly int[] s_perm = BuildPermutation();

        private static int[] BuildPermutation()
        {
            // A fixed shuffle of 0..255 (seeded), doubled so that index + 1 never wraps.
            var values = new int[256];
            for (int i = 0; i < 256; i++)
                values[i] = i;
            var rng = new Random(0x5EED);
            for (int i = 255; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                (values[i], values[j]) = (values[j], values[i]);
            }
            var perm = new int[512];
            for (int i = 0; i < 512; i++)
                perm[i] = values[i & 255];
            return perm;
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        private static float Gradient(int hash, float x) => (hash & 1) == 0 ? x : -x;

        public static float Generate(float x)
        {
            int cell = (int)Math.Floor(x);
            float t = x - cell;
            int i = cell & 255;
            float a = Gradient(s_perm[i], t);
            float b = Gradient(s_perm[i + 1], t - 1f);
            // The two slopes meet halfway at most 0.5 high, so the sum is doubled into -1..1.
            return 2f * (a + Fade(t) * (b - a));
        }
    }
}

/*
 * Holds two floats, Bias and SlopeScale, which its constructor sets together.
 */
namespace Ixtarex.Engine
{
    public struct DepthOffset
    {
        public float Bias;
        public float SlopeScale;

        public DepthOffset(float b, float s)
        {
            Bias = b;
            SlopeScale = s;
        }
    }
}

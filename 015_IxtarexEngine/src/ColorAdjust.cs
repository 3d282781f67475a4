/*
 * Builds a post-process color adjustment by scaling and then offsetting the black point, white
 * point and saturation it receives, with Amount fading how much of that change is applied. The
 * struct carries the three values in, and the explicit interface method returns a new set built
 * from them.
 */
namespace Ixtarex.Engine
{
	using Ixtarex;

    public struct ColorAdjustParameters
    {
        public Vector3 BlackPoint { get; set; }
        public Vector3 WhitePoint { get; set; }
        public float Saturation { get; set; }
    }

    [Component("Graphics/Post Process/Color Adjust")]
    public class ColorAdjustComponent : Component, IColorAdjuster 
    {
        /// <summary>
        /// These defaults of unit scale and zero offset leave the incoming values unchanged at any
        /// Amount.
        /// </summary>
        public ColorAdjustComponent()
        {
            BlackPointScale = Vector3.One;
            WhitePointScale = Vector3.One;
            SaturationScale = 1.0f;

            BlackPointOffset = Vector3.Zero;
            WhitePointOffset = Vector3.Zero;
            SaturationOffset = 0.0f;

            Amount = 1f;
        }

		public float Amount { get; set; }

		public Vector3 BlackPointOffset { get; set; }
		public Vector3 WhitePointOffset { get; set; }
		public float SaturationOffset { get; set; }

        public Vector3 BlackPointScale { get; set; }
        public Vector3 WhitePointScale { get; set; }
        public float SaturationScale { get; set; }

        ColorAdjustParameters IColorAdjuster.ApplyColorAdjustParameters(ColorAdjustParameters previous)
        {
            // At Amount 0, Lerp returns one and the offset drops out, so the previous values pass
            // through unchanged; at Amount 0.5 with SaturationScale 0 and no offset, saturation s
            // becomes s times 0.5.
            return new ColorAdjustParameters()
            {
                BlackPoint = previous.BlackPoint * Vector3.Lerp(Vector3.One, BlackPointScale, Amount) + BlackPointOffset * Amount,
                WhitePoint = previous.WhitePoint * Vector3.Lerp(Vector3.One, WhitePointScale, Amount) + WhitePointOffset * Amount,
                Saturation = previous.Saturation * GameMath.Lerp(1f, SaturationScale, Amount) + SaturationOffset * Amount
            };
        }
    }
}

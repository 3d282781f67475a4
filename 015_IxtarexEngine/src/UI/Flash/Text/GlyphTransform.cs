/*
 * Per-glyph position, rotation, scale and alpha, kept as plain mutable fields.
 */
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Text
{
	public struct GlyphTransform
	{
		public float X;
		public float Y;
		public float Z;
		public float RotationX;
		public float RotationY;
		public float Rotation;
		public float ScaleX;
		public float ScaleY;
		public float Alpha;

		/// <summary>
		/// Both scales and alpha are 1; every position and rotation field stays zero.
		/// </summary>
		public static readonly GlyphTransform Identity =
			new GlyphTransform
			{
				ScaleX = 1.0f,
				ScaleY = 1.0f,
				Alpha = 1.0f
			};
	}
}

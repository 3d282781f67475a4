using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;

namespace UserInterface.Utilities
{
	/// <summary>
	/// Colour effects on display objects: a tint through the colour transform, saturation and
	/// brightness through a colour matrix filter (built with TweenMax's matrix helpers).
	/// </summary>
	public static class Colorize
	{
		private const float LuminanceR = .212671f;
		private const float LuminanceG = .71516f;
		private const float LuminanceB = .072169f;

		/// <summary>
		/// Blends the object's colours toward the RGB colour by amount percent (0 leaves them,
		/// 100 paints the colour); the alpha is kept.
		/// </summary>
		public static void Tint(this DisplayObject target, uint color, float amount = 100)
		{
			if (target == null)
				return;
			float ratio = Math.Max(0f, Math.Min(1f, amount / 100f));
			float keep = 1f - ratio;
			ColorTransform current = target.ColorTransform;
			target.ColorTransform = new ColorTransform(
				new Vector2(keep, ((color >> 16) & 0xFF) * ratio),
				new Vector2(keep, ((color >> 8) & 0xFF) * ratio),
				new Vector2(keep, (color & 0xFF) * ratio),
				current.alpha);
		}

		public static void Tint(this DisplayObject target, int color, float amount = 100)
		{
			Tint(target, unchecked((uint)color), amount);
		}

		public static void Tint(this DisplayObject target, Color32 color, float amount = 100)
		{
			Tint(target, ((uint)color.R << 16) | ((uint)color.G << 8) | color.B, amount);
		}

		/// <summary>
		/// Puts the colour transform back to identity, keeping the alpha.
		/// </summary>
		public static void ClearColorTransform(this DisplayObject target)
		{
			if (target == null)
				return;
			ColorTransform cleared = ColorTransform.Identity;
			cleared.alpha = target.ColorTransform.alpha;
			target.ColorTransform = cleared;
		}

		/// <summary>
		/// Turns the object grey; the luminance weights of red, green and blue may be given
		/// (NaN keeps the standard weight).
		/// </summary>
		public static void Desaturate(this DisplayObject target, float red = float.NaN, float green = float.NaN, float blue = float.NaN)
		{
			ApplySaturation(target, 0f, float.IsNaN(red) ? LuminanceR : red, float.IsNaN(green) ? LuminanceG : green, float.IsNaN(blue) ? LuminanceB : blue);
		}

		/// <summary>
		/// 1 shows the object's own colours, 0 turns it grey, above 1 strengthens them.
		/// </summary>
		public static void SetSaturation(this DisplayObject target, float saturation)
		{
			ApplySaturation(target, saturation, LuminanceR, LuminanceG, LuminanceB);
		}

		/// <summary>
		/// Adds the amount to red, green and blue (0 leaves the object as it is).
		/// </summary>
		public static void SetBrightness(this DisplayObject target, float brightness)
		{
			if (target == null)
				return;
			ApplyMatrix(target, TweenMax.SetBrightness(Identity(), brightness));
		}

		/// <summary>
		/// Brightness, contrast and saturation offsets together, 0 each leaving the object as it is.
		/// </summary>
		public static void SetColorMatrix(this DisplayObject target, float brightness, float contrast, float saturation)
		{
			if (target == null)
				return;
			TweenMax.SetColorMatrix(target, brightness, contrast, saturation);
		}

		/// <summary>
		/// Removes every filter from the object.
		/// </summary>
		public static void ClearFilters(this DisplayObject target)
		{
			if (target == null)
				return;
			target.Filters = new Filter[0];
		}

		private static void ApplySaturation(DisplayObject target, float saturation, float weightR, float weightG, float weightB)
		{
			if (target == null)
				return;
			float inv = 1f - saturation;
			float[] matrix = new float[]
			{
				inv * weightR + saturation, inv * weightG, inv * weightB, 0, 0,
				inv * weightR, inv * weightG + saturation, inv * weightB, 0, 0,
				inv * weightR, inv * weightG, inv * weightB + saturation, 0, 0,
				0, 0, 0, 1, 0
			};
			ApplyMatrix(target, matrix);
		}

		private static float[] Identity()
		{
			return new float[]
			{
				1, 0, 0, 0, 0,
				0, 1, 0, 0, 0,
				0, 0, 1, 0, 0,
				0, 0, 0, 1, 0
			};
		}

		/// <summary>
		/// Sets the object's colour matrix filter (reusing the one it has) to the raw 4x5 matrix.
		/// </summary>
		private static void ApplyMatrix(DisplayObject target, float[] rawMatrix)
		{
			ColorMatrixFilter filter = TweenMax.GetColorMatrixFilter(target);
			TweenMax.CopyRawToCMF(rawMatrix, filter);
			target.Filters = new Filter[] { filter };
		}
	}
}

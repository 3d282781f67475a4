/*
 * Represents a blend setup as four Blend factors (source and destination, for color and for alpha)
 * and offers four presets. Each preset getter builds a new instance on every access, so callers
 * never share one object through them. IsOpaque sorts the factors by whether any of them reads the
 * destination.
 */
using Ixtarex.Templates;

namespace Ixtarex.Engine.Graphics
{
	public class BlendStates
	{
		public static BlendStates Additive { get { return new BlendStates(Blend.One, Blend.One, Blend.One, Blend.Zero); } }
		public static BlendStates AlphaBlend { get { return new BlendStates(Blend.SourceAlpha, Blend.InverseSourceAlpha, Blend.One, Blend.Zero); } }
		public static BlendStates Opaque { get { return new BlendStates(Blend.One, Blend.Zero, Blend.One, Blend.Zero); } }
		public static BlendStates Screen { get { return new BlendStates(Blend.InverseDestinationColor, Blend.One, Blend.One, Blend.Zero); } }

		Blend AlphaSourceBlend;
		Blend AlphaDestinationBlend;
		Blend ColorSourceBlend;
		Blend ColorDestinationBlend;

		/// <summary>
		/// The defaults (One, Zero, One, Zero) match the Opaque preset. Color factors come first in
		/// the parameter list, even though the alpha fields are declared first.
		/// </summary>
		public BlendStates(Blend colorSource = Blend.One, Blend colorDest = Blend.Zero, Blend alphaSource = Blend.One, Blend alphaDest = Blend.Zero)
		{
			ColorSourceBlend = colorSource;
			ColorDestinationBlend = colorDest;
			AlphaSourceBlend = alphaSource;
			AlphaDestinationBlend = alphaDest;
		}

		static bool IsDestination(Blend blend)
		{
			switch(blend)
			{
			case Blend.DestinationAlpha: case Blend.DestinationColor: case Blend.InverseDestinationAlpha: case Blend.InverseDestinationColor:
				return true;
			default:
				return false;
			}
		}

		public bool IsOpaque
		{
			get
			{
				// True only when both destination factors are Zero, BlendFactor or
				// InverseBlendFactor and neither source factor reads destination values. For
				// example, Opaque (One, Zero, One, Zero) passes, while AlphaBlend fails on its
				// color destination InverseSourceAlpha and Screen fails on its source
				// InverseDestinationColor.
				if (((ColorDestinationBlend == Blend.Zero) || (ColorDestinationBlend == Blend.BlendFactor) || (ColorDestinationBlend == Blend.InverseBlendFactor)) &&
					((AlphaDestinationBlend == Blend.Zero) || (AlphaDestinationBlend == Blend.BlendFactor) || (AlphaDestinationBlend == Blend.InverseBlendFactor)) &&
					(!IsDestination(ColorSourceBlend) && !IsDestination(AlphaSourceBlend)))
				{
					return true;
				}
				return false;
			}
		}
	}
}

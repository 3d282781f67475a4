/*
 * Classifies grid sides as horizontal or vertical and rotates them a quarter turn.
 */
namespace Game.Data.Misc.Extensions
{
	public static class GroundUVExtensions
	{
		public static bool IsHorizontal(this GroundUV3.ESide side) => side == GroundUV3.ESide.Top || side == GroundUV3.ESide.Bottom;
		public static bool IsVertical(this GroundUV3.ESide side) => side == GroundUV3.ESide.Left || side == GroundUV3.ESide.Right;

		public static GroundUV3.ESide RotateLeft(this GroundUV3.ESide side)
		{
			// Top and Left are treated as the two ends of the enum's numeric order: rotating left
			// from Top wraps to Left, rotating right from Left wraps to Top, and every other side
			// steps by one.
			if (side == GroundUV3.ESide.Top)
				return GroundUV3.ESide.Left;

			return (GroundUV3.ESide) ((int)side - 1);
		}

		public static GroundUV3.ESide RotateRight(this GroundUV3.ESide side)
		{
			if (side == GroundUV3.ESide.Left)
				return GroundUV3.ESide.Top;

			return (GroundUV3.ESide) ((int)side + 1);
		}
	}
}

/*
 * Positioning helpers: GetPointPosition turns one of nine named points of a display object's
 * bounds into coordinates. MoveTo uses it twice to place a chosen point of one object onto a
 * chosen point of another.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utilities.Extensions
{
	public static class UIExt
	{
		public enum EPoint
		{
			TopLeft, // 0
			Top,
			TopRight,
			Left,
			Center,
			Right,
			BottomLeft,
			Bottom,
			BottomRight, // 8
		}

		/// <summary>
		/// Points come from X, Y, Width and Height. A null object, or a value outside the nine
		/// names, yields (0, 0). For X = 10 and Width = 100, Top gives posX = 60.
		/// </summary>
		public static void GetPointPosition(DisplayObject obj, EPoint point, out float posX, out float posY)
		{
			posX = 0;
			posY = 0;

			if (obj != null)
			{
				switch (point)
				{
					case EPoint.TopLeft:
						{
							posX = obj.X;
							posY = obj.Y;
						} break;
					case EPoint.Top:
						{
							posX = obj.X + obj.Width * .5f;
							posY = obj.Y;
						} break;
					case EPoint.TopRight:
						{
							posX = obj.X + obj.Width;
							posY = obj.Y;
						} break;
					case EPoint.Left:
						{
							posX = obj.X;
							posY = obj.Y + obj.Height * .5f;
						} break;
					case EPoint.Center:
						{
							posX = obj.X + obj.Width * .5f;
							posY = obj.Y + obj.Height * .5f;
						} break;
					case EPoint.Right:
						{
							posX = obj.X + obj.Width;
							posY = obj.Y + obj.Height * .5f;
						} break;
					case EPoint.BottomLeft:
						{
							posX = obj.X;
							posY = obj.Y + obj.Height;
						} break;
					case EPoint.Bottom:
						{
							posX = obj.X + obj.Width * .5f;
							posY = obj.Y + obj.Height;
						} break;
					case EPoint.BottomRight:
						{
							posX = obj.X + obj.Width;
							posY = obj.Y + obj.Height;
						} break;
				}
			}
		}

		public static void MoveTo(
			this DisplayObject self, DisplayObject refObject,
			EPoint refPoint = EPoint.Center, EPoint point = EPoint.Center,
			float offsetX = 0, float offsetY = 0)
		{
			// If either object is null, nothing moves.
			if (self != null && refObject != null)
			{
				float px, py;
				GetPointPosition(refObject, refPoint, out px, out py);

				float px2, py2;
				GetPointPosition(self, point, out px2, out py2);

				// ox and oy are the distance from self's chosen point back to its own X and Y.
				// Adding them keeps that point, not the origin, on the reference point: self at X
				// = 0 and Width = 20 with Center gives px2 = 10 and ox = -10, so a reference
				// center at 50 sets self.X to 40.
				float ox = self.X - px2;
				float oy = self.Y - py2;

				self.X = px + ox + offsetX;
				self.Y = py + oy + offsetY;
			}
		}

		public static void Tint(this DisplayObject self, uint colour, int strength = 50)
		{
			// A null target is skipped rather than passed to Colorize.
			if (self != null)
			{
				Colorize.Tint(self, colour, strength);
			}
		}
	}
}

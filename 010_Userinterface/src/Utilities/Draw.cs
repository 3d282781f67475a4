using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Utilities
{
	/// <summary>
	/// Plain shapes built in code: filled rectangles (blockers, backgrounds, separators) and lines.
	/// A colour is 0xRRGGBB (opaque) or 0xAARRGGBB; a given container receives the shape as a child.
	/// </summary>
	public static class Draw
	{
		public static RectangleSprite DrawRectangle(Rectangle rect, uint color = 0, DisplayObjectContainer parent = null)
		{
			var shape = new RectangleSprite(new Rectangle(0f, 0f, rect.Width, rect.Height), Color32.FromARGB(0), ToColor32(color), 0f);
			shape.X = rect.X;
			shape.Y = rect.Y;
			parent?.AddChild(shape);
			return shape;
		}

		public static RectangleSprite DrawRectangle(float width, float height, uint color = 0, DisplayObjectContainer parent = null)
		{
			return DrawRectangle(new Rectangle(0f, 0f, width, height), color, parent);
		}

		public static RectangleSprite DrawRectangle(float x, float y, float width, float height, uint color = 0, DisplayObjectContainer parent = null)
		{
			return DrawRectangle(new Rectangle(x, y, width, height), color, parent);
		}

		/// <summary>
		/// A rectangle with an outline of the line colour and thickness; unfilled shows the outline only.
		/// </summary>
		public static RectangleSprite DrawRectangleWithOutline(float x, float y, float width, float height, uint fillColor, uint lineColor, float lineThickness, bool filled, DisplayObjectContainer parent = null)
		{
			var shape = new RectangleSprite(new Rectangle(0f, 0f, width, height), ToColor32(lineColor), filled ? ToColor32(fillColor) : Color32.FromARGB(0), lineThickness);
			shape.X = x;
			shape.Y = y;
			parent?.AddChild(shape);
			return shape;
		}

		/// <summary>
		/// A line from the origin to (x, y).
		/// </summary>
		public static Sprite DrawLine(float x, float y, float thickness, uint color = 0, DisplayObjectContainer parent = null)
		{
			var line = new Sprite();
			line.Graphics.LineStyle(ToColor32(color), thickness);
			line.Graphics.MoveTo(0f, 0f);
			line.Graphics.LineTo(x, y);
			parent?.AddChild(line);
			return line;
		}

		private static Color32 ToColor32(uint color)
		{
			return color > 0xFFFFFF ? Color32.FromARGB(color) : Color32.FromARGB(0xFF000000 | color);
		}
	}
}

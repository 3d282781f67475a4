using System;
using System.Globalization;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	/// <summary>
	/// A screen rectangle, Y pointing down: Left and Top are X and Y, Right is X + Width and
	/// Bottom is Y + Height. Setting an edge moves that edge alone, so the opposite edge stays.
	/// A negative (or NaN) width or height makes it invalid; Expand then takes the other
	/// rectangle as it is.
	/// </summary>
	public struct Rectangle : IEquatable<Rectangle>
	{
		public float X;
		public float Y;
		public float Width;
		public float Height;

		public static readonly Rectangle Invalid = new Rectangle(0, 0, -1, -1);

		public Rectangle(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public bool IsValid => Width >= 0 && Height >= 0;

		public float Left
		{
			get { return X; }
			set
			{
				Width += X - value;
				X = value;
			}
		}

		public float Top
		{
			get { return Y; }
			set
			{
				Height += Y - value;
				Y = value;
			}
		}

		public float Right
		{
			get { return X + Width; }
			set { Width = value - X; }
		}

		public float Bottom
		{
			get { return Y + Height; }
			set { Height = value - Y; }
		}

		/// <summary>
		/// The top-left corner; setting it moves the rectangle and keeps its size.
		/// </summary>
		public Vector2 Min
		{
			get { return new Vector2(X, Y); }
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}

		/// <summary>
		/// The bottom-right corner.
		/// </summary>
		public Vector2 Max => new Vector2(X + Width, Y + Height);

		public Vector2 Size
		{
			get { return new Vector2(Width, Height); }
			set
			{
				Width = value.X;
				Height = value.Y;
			}
		}

		public Vector2 Center => new Vector2(X + Width * 0.5f, Y + Height * 0.5f);

		/// <summary>
		/// Left and top edges are inside, right and bottom edges are not.
		/// </summary>
		public bool ContainsPoint(Vector2 p)
		{
			return p.X >= X && p.X < X + Width && p.Y >= Y && p.Y < Y + Height;
		}

		/// <summary>
		/// True when the two share some area; touching edges do not count.
		/// </summary>
		public bool Intersects(Rectangle r)
		{
			return IsValid && r.IsValid && X < r.Right && r.X < Right && Y < r.Bottom && r.Y < Bottom;
		}

		/// <summary>
		/// Grows to hold r as well; an invalid r adds nothing, and an invalid rectangle becomes r.
		/// </summary>
		public void Expand(Rectangle r)
		{
			if (!r.IsValid)
				return;
			if (!IsValid)
			{
				this = r;
				return;
			}
			float right = System.Math.Max(Right, r.Right);
			float bottom = System.Math.Max(Bottom, r.Bottom);
			X = System.Math.Min(X, r.X);
			Y = System.Math.Min(Y, r.Y);
			Width = right - X;
			Height = bottom - Y;
		}

		/// <summary>
		/// Grows to hold the point; an invalid rectangle becomes that point.
		/// </summary>
		public void Expand(float x, float y)
		{
			Expand(new Rectangle(x, y, 0, 0));
		}

		/// <summary>
		/// Grows each edge outwards by its border.
		/// </summary>
		public static Rectangle operator +(Rectangle r, Borders b)
		{
			return new Rectangle(r.X - b.Left, r.Y - b.Top, r.Width + b.Left + b.Right, r.Height + b.Top + b.Bottom);
		}

		public static bool operator ==(Rectangle a, Rectangle b) => a.Equals(b);
		public static bool operator !=(Rectangle a, Rectangle b) => !a.Equals(b);

		public bool Equals(Rectangle other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;

		public override bool Equals(object obj) => obj is Rectangle r && Equals(r);

		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2}, {3})", X, Y, Width, Height);
		}
	}
}

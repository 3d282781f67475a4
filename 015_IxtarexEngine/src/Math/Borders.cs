using System;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	/// <summary>
	/// Four edge widths (padding, margins, nine-slice borders).
	/// </summary>
	public struct Borders : IEquatable<Borders>
	{
		public float Top;
		public float Right;
		public float Bottom;
		public float Left;

		/// <summary>
		/// In the order top, right, bottom, left.
		/// </summary>
		public Borders(float top, float right, float bottom, float left)
		{
			Top = top;
			Right = right;
			Bottom = bottom;
			Left = left;
		}

		/// <summary>
		/// Top, then left and right alike, then bottom.
		/// </summary>
		public Borders(float top, float horizontal, float bottom)
			: this(top, horizontal, bottom, horizontal)
		{
		}

		/// <summary>
		/// Left and right alike, then top and bottom alike (like x and y).
		/// </summary>
		public Borders(float horizontal, float vertical)
			: this(vertical, horizontal, vertical, horizontal)
		{
		}

		/// <summary>
		/// All four alike.
		/// </summary>
		public Borders(float all)
			: this(all, all, all, all)
		{
		}

		/// <summary>
		/// Edge by edge.
		/// </summary>
		public static Borders operator *(Borders a, Borders b)
		{
			return new Borders(a.Top * b.Top, a.Right * b.Right, a.Bottom * b.Bottom, a.Left * b.Left);
		}

		public static bool operator ==(Borders a, Borders b) => a.Equals(b);
		public static bool operator !=(Borders a, Borders b) => !a.Equals(b);

		public bool Equals(Borders other) => Top == other.Top && Right == other.Right && Bottom == other.Bottom && Left == other.Left;

		public override bool Equals(object obj) => obj is Borders b && Equals(b);

		public override int GetHashCode() => HashCode.Combine(Top, Right, Bottom, Left);
	}
}

/*
 * Represents a 2D segment as two stored points, start and end, and computes the midpoint, Dx, Dy,
 * Angle and Magnitude from them on every read. Every derived setter keeps start fixed and moves
 * only end. The Angle and Magnitude setters each read the other value first, so one is kept while
 * the other changes. The IFastAccess members read and write the same fields and properties by
 * integer token.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.Templates;

namespace Ixtarex.Engine.UI.Flash.Geom
{
	[FastAccess]
	public struct Line2D : IFastAccess
	{
		public Vector2 Start
		{
			get
			{
				return start;
			}
			set
			{
				start = value;
			}
		}

		public Vector2 End
		{
			get
			{
				return end;
			}
			set
			{
				end = value;
			}
		}

		/// <summary>
		/// Midpoint as start plus half the delta, e.g. start (0,0), end (4,2) gives (2,1).
		/// </summary>
		public Vector2 Middle
		{
			get
			{
				return new Vector2(start.X + (end.X - start.X) * .5f, start.Y + (end.Y - start.Y) * .5f);
			}
		}

		/// <summary>
		/// Setting Dx or Dy writes only end on that axis, so start and the other axis stay put.
		/// </summary>
		public float Dx
		{
			get
			{
				return end.X - start.X;
			}
			set
			{
				end.X = start.X + value;
			}
		}

		public float Dy
		{
			get
			{
				return end.Y - start.Y;
			}
			set
			{
				end.Y = start.Y + value;
			}
		}

		/// <summary>
		/// Radians from Math.Atan2, in -π..π. The setter keeps the length: start (0,0), end (3,4),
		/// Angle = 0 gives end (5,0); a zero-length line keeps end on start.
		/// </summary>
		public float Angle
		{
			get
			{
				return (float)Math.Atan2(Dy, Dx);
			}
			set
			{
				float m = Magnitude;
				Dx = m * (float)Math.Cos(value);
				Dy = m * (float)Math.Sin(value);
			}
		}

		/// <summary>
		/// The setter keeps the direction: start (0,0), end (3,4), Magnitude = 10 gives end (6,8).
		/// On a zero-length line Atan2(0,0) is 0, so end goes along +X.
		/// </summary>
		public float Magnitude
		{
			get
			{
				float x = Dx;
				float y = Dy;
				return (float)Math.Sqrt(x * x + y * y);
			}
			set
			{
				// Read before Dx is written, since changing Dx first would change the angle used
				// for Dy.
				float a = Angle;
				Dx = value * (float)Math.Cos(a);
				Dy = value * (float)Math.Sin(a);
			}
		}

		/// <summary>
		/// init line with start and end points
		/// </summary>
		/// <param name="start">line start</param>
		/// <param name="end">line end</param>
		public Line2D(Vector2 start, Vector2 end)
		{
			this.start = start;
			this.end = end;
		}

		public Line2D(float beginX = 0, float beginY = 0, float endX = 0, float endY = 0)
		: this(new Vector2(beginX, beginY), new Vector2(endX, endY))
		{ }

		/// <summary>
		/// x is an absolute end coordinate clamped to start.X plus or minus Magnitude, and end.Y is chosen
		/// to keep the length. yUp takes the negative root. Example: start (0,0), end (3,4):
		/// RotateToEndX(0) gives end (0,5), or (0,-5) with yUp.
		/// </summary>
		public void RotateToEndX(float x, bool yUp = false)
		{
			float mag = Magnitude; //get vector length
			x = Math.Min(Math.Max(x, start.X - mag), start.X + mag);
			end.X = x;
			float d = Dx;
			int dir = yUp ? -1 : 1;
			end.Y = (float)Math.Sqrt(mag * mag - d * d) * dir + start.Y;
		}

		/// <summary>
		/// Mirror of RotateToEndX: y is an absolute end coordinate clamped to start.Y ± Magnitude,
		/// and end.X keeps the length. Example: start (0,0), end (3,4): RotateToEndY(0) gives end
		/// (5,0), or (-5,0) with xLeft.
		/// </summary>
		public void RotateToEndY(float y, bool xLeft = false)
		{
			float mag = Magnitude; //get vector length
			y = Math.Min(Math.Max(y, start.Y - mag), start.Y + mag);
			end.Y = y;
			float d = Dy;
			int dir = xLeft ? -1 : 1;
			end.X = (float)Math.Sqrt(mag * mag - d * d) * dir + start.X;
		}

		public void Copy(Line2D uiVector)
		{
			start = uiVector.start;
			end = uiVector.end;
		}

		public static float GetMagnitude(float x, float y)
		{
			return (float)Math.Sqrt(x * x + y * y); //get vector length
		}

		public static float GetAngle(float x, float y)
		{
			return (float)Math.Atan2(y, x);
		}

		/// <summary>
		/// A zero vector is returned unchanged, since it has no direction to rescale.
		/// </summary>
		public static Vector2 SetMagnitude(float x, float y, float magnitude)
		{
			Vector2 startVector = new Vector2(x, y);
			if (startVector.Length > 0) startVector.SetLength(magnitude);
			return startVector;
		}

		/// <summary>
		/// Token 5 (Middle) has no setter, so writing it does nothing; a nonzero level is ignored.
		/// The value must be a boxed Vector2 or float matching the member, or the unboxing cast
		/// throws.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0) return;
			switch (token)
			{
				case 5:
					break;
				case 1:
					start = (Vector2)value;
					break;
				case 2:
					end = (Vector2)value;
					break;
				case 3:
					Start = (Vector2)value;
					break;
				case 4:
					End = (Vector2)value;
					break;
				case 6:
					Dx = (float)value;
					break;
				case 7:
					Dy = (float)value;
					break;
				case 8:
					Angle = (float)value;
					break;
				case 9:
					Magnitude = (float)value;
					break;
				default:
					throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0) return null;
			switch (token)
			{
				case 1:
					return start;
				case 2:
					return end;
				case 3:
					return Start;
				case 4:
					return End;
				case 5:
					return Middle;
				case 6:
					return Dx;
				case 7:
					return Dy;
				case 8:
					return Angle;
				case 9:
					return Magnitude;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Builds the map on first call. An unknown key leaves value at 0, as TryGetValue sets its
		/// out parameter to default. The level goes into bit 24 and up: Dx at level 1 gives 6 | (1
		/// &lt;&lt; 24) = 16777222.
		/// </summary>
		private static int __getToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap =
				new Dictionary<FastTokenKey, int>(9)
				{
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "start"), 1 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "end"), 2 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "Start"), 3 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "End"), 4 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "Middle"), 5 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "Dx"), 6 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "Dy"), 7 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "Angle"), 8 },
					{ new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Flash.Geom.Line2D", "Magnitude"), 9 }
				};
			int value;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
			{ }
			return value |= level << 24;
		}

		Vector2 start;//!< line start
		Vector2 end;//!< line end
		static Dictionary<FastTokenKey, int> __FastAccessMap;
	}
}

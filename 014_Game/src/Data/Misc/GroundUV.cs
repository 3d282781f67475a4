/*
 * Describes rectangular texture regions for ground tiles. GroundTexCoord holds one u,v pair, and
 * GroundUV holds four corners plus a midpoint. Flip and rotate mutate the corners in place and
 * return this so calls can be chained. GenerateForLayer1 picks a tile from the layer-1 ground
 * parameters according to which neighbour sides are connected.
 */
namespace Game.Data.Misc
{
	public struct GroundTexCoord
	{
		public float u, v;

		public void WriteTo(ref Ixtarex.Engine.Vector2 vec)
		{
			vec.X = u;
			vec.Y = v;
		}

		public void Set( float u, float v )
		{
			this.u = u;
			this.v = v;
		}

		public override string ToString()
		{
			return string.Format("<{0}, {1}>", u, v);
		}
	}

	public class GroundUV
	{
		[System.Flags]
		public enum EConnection
		{
			Left = 0x1,
			Top = 0x2,
			Right = 0x4,
			Bottom = 0x8
		}

		/// <summary>
		/// The constructor puts v_min on the top corners and u_min on the left ones. Flips and
		/// rotations leave mid untouched because the centre of the rectangle does not move.
		/// </summary>
		public GroundTexCoord tl, tr, bl, br, mid;

		public GroundUV( float u_min, float u_max, float v_min, float v_max )
		{
			tl.Set(u_min, v_min);
			tr.Set(u_max, v_min);
			bl.Set(u_min, v_max);
			br.Set(u_max, v_max);
			// For example, the range 0..1 on both axes gives mid (0.5, 0.5).
			mid.Set((u_min + u_max) * 0.5f, (v_min + v_max) * 0.5f);
		}

		private void _Exchange(ref float one, ref float two)
		{
			float t = one;
			one = two;
			two = t;
		}

		/// <summary>
		/// Flips the UV horizontally.
		/// </summary>
		/// <returns>this</returns>
		public GroundUV FlipU()
		{
			_Exchange(ref tl.u, ref tr.u);
			_Exchange(ref bl.u, ref br.u);
			return this;
		}

		/// <summary>
		/// Flips the UV vertically.
		/// </summary>
		/// <returns>this</returns>
		public GroundUV FlipV()
		{
			_Exchange(ref tl.v, ref bl.v);
			_Exchange(ref tr.v, ref br.v);
			return this;
		}

		/// <summary>
		/// Rotates the UV Clock-wise.
		/// </summary>
		/// <returns>this</returns>
		public GroundUV RotateCW()
		{
			// Each corner takes the coordinate of its counter-clockwise neighbour: tl takes bl, bl
			// takes br, br takes tr, and tr takes the old tl, which is kept in t.
			GroundTexCoord t = tl;
			tl = bl;
			bl = br;
			br = tr;
			tr = t;
			return this;
		}

		/// <summary>
		/// Rotates the UV Counter-Clock-wise.
		/// </summary>
		/// <returns>this</returns>
		public GroundUV RotateCCW()
		{
			GroundTexCoord t = tl;
			tl = tr;
			tr = br;
			br = bl;
			bl = t;
			return this;
		}

		public override string ToString()
		{
			return string.Format("TopLeft={0}, BottomRight={1}", tl, br);
		}

		/// <summary>
		/// Because FlipU, FlipV, RotateCW and RotateCCW mutate in place, calling them on this
		/// shared instance would change it for every reader.
		/// </summary>
		public static readonly GroundUV DontMatter = new GroundUV(0.0f, 1.0f, 0.0f, 1.0f);

		public static GroundUV GenerateForLayer1( Ground center, EConnection connection )
		{
			GroundParameters ground_params = Grounds.ParamsLayer1;
			// With invalid parameters, the method returns a fresh full 0..1 region instead of
			// consulting the table.
			if (!ground_params.IsValid) return new GroundUV(0.0f, 1.0f, 0.0f, 1.0f);
			if (center == null)
			{
				return ground_params.CalcUV(int.MaxValue, int.MaxValue, true);
			}
			int x = center.TileX;
			int y = center.TileY;
			int pos = ground_params.ToIndex(x, y);
			int connected_count = 0;
			// The increment runs only when the flag is set and always yields a value above zero.
			// Each bool therefore equals its flag, and connected_count ends up counting the set
			// sides.
			bool left = (connection & EConnection.Left) != 0 && ++connected_count > 0;
			bool top = (connection & EConnection.Top) != 0 && ++connected_count > 0;
			bool right = (connection & EConnection.Right) != 0 && ++connected_count > 0;
			bool bottom = (connection & EConnection.Bottom) != 0 && ++connected_count > 0;
			// Tile offsets are relative to pos, the index of the centre tile. Connected on all
			// sides gives +10, one side gives +11 to +14, three sides give +6 to +9 depending on
			// the missing side, and two sides give +0 to +5. FromIndex turns the result back into
			// x,y for CalcUV.
			if (connected_count == 0)
			{
				ground_params.FromIndex(pos + 15, out x, out y);
				return ground_params.CalcUV(x, y, center.ApplyEpsilon);
			}
			if (connected_count == 4)
			{
				ground_params.FromIndex(pos + 10, out x, out y);
				return ground_params.CalcUV(x, y, center.ApplyEpsilon);
			}
			if (connected_count == 1)
			{
				if (left) ground_params.FromIndex(pos + 14, out x, out y);
				else if (right) ground_params.FromIndex(pos + 13, out x, out y);
				else if (top) ground_params.FromIndex(pos + 12, out x, out y);
				else ground_params.FromIndex(pos + 11, out x, out y);
				return ground_params.CalcUV(x, y, center.ApplyEpsilon);
			}
			if (connected_count == 3)
			{
				if (!left) ground_params.FromIndex(pos + 7, out x, out y);
				else if (!right) ground_params.FromIndex(pos + 9, out x, out y);
				else if (!top) ground_params.FromIndex(pos + 6, out x, out y);
				else ground_params.FromIndex(pos + 8, out x, out y);
				return ground_params.CalcUV(x, y, center.ApplyEpsilon);
			}
			// Here exactly two sides are set, so top equals bottom only for the opposite pairs:
			// top and bottom (+0) or left and right (+1). The remaining cases are corners. For
			// example, Left|Top gives count 2 with top != bottom, top and left are both set, so
			// pos+5 is used.
			if (top == bottom)
			{
				if (top) ground_params.FromIndex(pos + 0, out x, out y);
				else ground_params.FromIndex(pos + 1, out x, out y);
				return ground_params.CalcUV(x, y, center.ApplyEpsilon);
			}
			if (top)
			{
				if (left) ground_params.FromIndex(pos + 5, out x, out y);
				else ground_params.FromIndex(pos + 4, out x, out y);
			}
			else
			{
				if (left) ground_params.FromIndex(pos + 2, out x, out y);
				else ground_params.FromIndex(pos + 3, out x, out y);
			}
			return ground_params.CalcUV(x, y, center.ApplyEpsilon);
		}
	}
}

/*
 * Stores a per-area ground tile layout parsed from a text signature. Load fills a tile buffer from
 * the first layout that matches both an area and the buffer's length.
 */
using System.Linq;
using Game.Data.Generic;

namespace Game.Data.Misc
{
	public class GroundLayout : BaseData
	{
		public int AreaID { get; private set; } = -1;

		public ushort[] Data { get; private set; }

		private string _sig;

		public string Signature
		{
			get { return _sig; }
			set
			{
				_sig = value;
				// The format is length:area:values, so "3:7:1,2,3" gives Length 3, AreaID 7 and
				// Data 1, 2, 3. A value count that differs from Length sets Length to -1, and
				// unparsable values become 0. A signature without three parts changes nothing but
				// the stored signature.
				var split = _sig.Split(':');

				if (split.Length == 3)
				{
					if (int.TryParse(split[0], out int i))
						Length = i;

					if (int.TryParse(split[1], out i))
						AreaID = i;

					var values = split[2].Split(',');
					if (Length == values.Length)
					{
						Data = new ushort[Length];
						for (int j = 0, c = Length; j < c; ++j)
							ushort.TryParse(values[j], out Data[j]);
					}
					else
						Length = -1;
				}
			}
		}

		public int Length { get; private set; } = -1;

		#region Static

		public static void Load(int id, ushort[] tiles)
		{
			var layout = Grounds.Layouts.FirstOrDefault(l => l.AreaID == id && l.Length == tiles.Length);

			if (layout != null)
				System.Array.Copy(layout.Data, tiles, tiles.Length);
			else
			{
				// With no matching layout, the buffer is zeroed.
				for (int i = 0, c = tiles.Length; i < c; ++i)
					tiles[i] = 0;
			}
		}

		#endregion
	}
}

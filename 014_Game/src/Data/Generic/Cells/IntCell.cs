/*
 * Table cell holding a scrambled int; null input, or text int.TryParse rejects such as "12.5",
 * becomes 0.
 */
using Game.Utils;

namespace Game.Data.Generic.Cells
{
	public class IntCell : ScrambledCell<int, ScrambledInt>
	{
		public IntCell() : base(_Parse) { }
		public IntCell(int value) : base(value, _Parse) { }
		private static int _Parse(object v) => v == null || !int.TryParse(v.ToString(), out int i) ? 0 : i;
	}
}

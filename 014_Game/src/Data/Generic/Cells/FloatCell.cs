/*
 * Table cell holding a scrambled float. Raw cell values are parsed with invariant culture and
 * thousands separators allowed, so "1,234.5" becomes 1234.5; null or unparsable input becomes 0.
 */
using System.Globalization;
using Game.Utils;

using Convert = System.Convert;

namespace Game.Data.Generic.Cells
{
	public class FloatCell : ScrambledCell<float, ScrambledFloat>
	{
		public FloatCell() : base(_Parse) { }
		public FloatCell(float value) : base(value, _Parse) { }
		private static float _Parse(object v) => v == null || !float.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float f) ? 0 : f;
	}
}

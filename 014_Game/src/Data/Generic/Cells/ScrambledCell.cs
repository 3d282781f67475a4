/*
 * Base for table cells whose value lives inside a ScrambledValue. The table loader hands raw cell
 * objects to SetValue, the subclass parser turns them into TValue, and both reads and writes go
 * through the scrambled holder.
 */
using Game.Utils;

namespace Game.Data.Generic.Cells
{
	public abstract class ScrambledCell<TValue, TScrambled> : SmartTableLoader.ISmartCell
	where TScrambled : ScrambledValue<TValue>, new()
	{
		protected delegate TValue Parser(object value);

		#region Core

		private readonly TScrambled _v;
		private readonly Parser _p;

		protected ScrambledCell(Parser parser) : this(default(TValue), parser) { }
		protected ScrambledCell(TValue value, Parser parser)
		{
			// The holder must exist before Value is assigned below, because the setter writes
			// through it.
			_v = new TScrambled();
			_p = parser;

			Value = value;
		}

		void SmartTableLoader.ISmartCell.SetValue(object v) => Value = _p(v);

		#endregion

		#region Accessors

		public TValue Value
		{
			get => _v.Value;
			set => _v.Value = value;
		}

		public TValue ScrambledValue => _v.Scrambled;

		#endregion

		#region Operators

		public static implicit operator TValue(ScrambledCell<TValue, TScrambled> self) => self != null ? self.Value : default(TValue);

		#endregion

		public override string ToString() => $"{GetType().Name} : {Value}";
	}
}

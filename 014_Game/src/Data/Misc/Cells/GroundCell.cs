/*
 * Cell referring to a ground by string id; its data is resolved by hashing that id into the
 * grounds table.
 */
using Game.Data.Generic.Cells;
using Game.Data.Misc.Extensions;
using Game.Utils;

namespace Game.Data.Misc.Cells
{
	public class GroundCell : GameDataCell<Ground>
	{
		public GroundCell() { }

		public GroundCell(string groundId) : base(groundId) { }

		public GroundCell(GroundCell other) : base(other) { }

		protected override GameData<Ground> GetGameData() => Value.ToGroundData();
	}
}

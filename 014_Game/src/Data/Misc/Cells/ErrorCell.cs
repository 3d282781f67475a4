/*
 * Cell referring to an error by string id, resolved through the errors table when its game data is
 * requested.
 */
using Game.Data.Generic.Cells;
using Game.Data.Misc.Extensions;
using Game.Utils;

namespace Game.Data.Misc.Cells
{
	public class ErrorCell : GameDataCell<Error>
	{
		public ErrorCell() { }

		public ErrorCell(string id) : base(id) { }

		public ErrorCell(ErrorCell other) : base(other) { }

		protected override GameData<Error> GetGameData() => Value.ToErrorData();
	}
}

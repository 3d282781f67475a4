/*
 * Resolves a string key to an error row or, null-propagating, to its data.
 */
using Game.Utils;

namespace Game.Data.Misc.Extensions
{
	public static class ErrorExtensions
	{
		public static GameData<Error> ToErrorData(this string self) => Errors.Table.GetByKey(self);
		public static Error ToError(this string self) => self.ToErrorData()?.Data;
	}
}

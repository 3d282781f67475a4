using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.Cheats
{
	/// <summary>
	/// Shared base for the cheat components, kept empty so each cheat derives from one type.
	/// </summary>
	[Component("Cheats/", true)]
	public class BaseCheatComponent : GameComponent
	{
		// Fast access: no member of its own, so no level of its own either.
		protected void __SetFastValue(int token, int level, object value) => SetFastValue(token, level, value);
		protected object __GetFastValue(int token, int level) => GetFastValue(token, level);
		protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level) => GameComponent.GetFastAccessToken(fastTokenKey, level);
	}
}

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
	}
}

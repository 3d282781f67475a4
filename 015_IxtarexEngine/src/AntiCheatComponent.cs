/*
 * Declares an empty component, registered under the "Online Platform/Anti Cheat" path, with no
 * behavior of its own.
 */
using Ixtarex.Aspects;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[Component("Online Platform/Anti Cheat", false)]
	public class AntiCheatComponent : Component
	{
	}
}

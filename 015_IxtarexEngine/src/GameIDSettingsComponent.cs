/*
 * Declares a settings component, kept in headless mode, that adds no members to its base.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[Component("Settings/GameIDSettingsComponent", true)]
	[KeepInHeadlessMode(true)]
	public class GameIDSettingsComponent : AbstractSettingsComponent
	{
	}
}

using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The game's own settings in the game definition: which font files stand for each virtual font
	/// in each language, read from the glue file's font language mappings when the menus start.
	/// </summary>
	[Component("Settings/GameSettingsComponent", true)]
	[KeepInHeadlessMode(true)]
	public class GameSettingsComponent : AbstractSettingsComponent
	{
		/// <summary>
		/// Language code to (virtual font to font file).
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> FontLanguageMappings { get; set; } = new Dictionary<string, Dictionary<string, string>>();
	}
}

using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Levels of detail grouped by preset name. SkipLodByPreset holds, per preset name, how many of
	/// the most detailed levels the performance options leave out.
	/// </summary>
	public class LODPresetComponent : Component
	{
		public static readonly Dictionary<string, int> SkipLodByPreset = new Dictionary<string, int>();
	}
}

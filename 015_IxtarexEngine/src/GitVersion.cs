using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The engine's version description, read from the JSON of EngineVersion.json; a malformed
	/// text throws.
	/// </summary>
	public class GitVersion
	{
		private readonly JObject values;

		public GitVersion(string json)
		{
			values = JObject.Parse(json);
		}

		public override string ToString() => values.ToString(Newtonsoft.Json.Formatting.None);
	}
}

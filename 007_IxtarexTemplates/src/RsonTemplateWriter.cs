using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Templates
{
	/// <summary>
	/// Used for writing Ixtarex Templates in Rson format.
	/// </summary>
	public class RsonTemplateWriter : JsonTemplateWriter
	{
		/// <summary>
		/// Rson output goes through the binary JSON writer rather than a Newtonsoft writer.
		/// </summary>
		public RsonTemplateWriter (Stream stream, string targetName) : base(stream, targetName, JsonTemplateFormat.Rson)
		{

		}
	}
}

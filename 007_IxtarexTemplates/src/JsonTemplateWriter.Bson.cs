using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Ixtarex.Templates
{
	/// <summary>
	/// Used for writing Ixtarex Templates in Bson format.
	/// </summary>
	public class BsonTemplateWriter : JsonTemplateWriter
	{
		/// <summary>
		/// Uses the Newtonsoft BSON data writer in place of the text writer.
		/// </summary>
		public BsonTemplateWriter (Stream stream, string targetName) : base(stream, targetName, JsonTemplateFormat.Bson)
		{

		}
	}
}

namespace Ixtarex.Templates
{
	/// <summary>
	/// Data format of a JSON template source or target.
	/// </summary>
	public enum JsonTemplateFormat
	{
		/// <summary>
		/// Detected from the first bytes of the source; only for reading.
		/// </summary>
		Auto,

		/// <summary>
		/// JSON text.
		/// </summary>
		Json,

		/// <summary>
		/// BSON, through the Newtonsoft BSON reader and writer.
		/// </summary>
		Bson,

		/// <summary>
		/// The compact binary JSON format of <see cref="Serialization.BinaryJsonReader"/>.
		/// </summary>
		Rson
	}
}

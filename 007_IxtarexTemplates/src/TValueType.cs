namespace Ixtarex.Templates
{
	/// <summary>
	/// Kind of the value held by a <see cref="TValue"/>. Null is first, so a value node that was
	/// never assigned reads as Null.
	/// </summary>
	public enum TValueType
	{
		Null,
		Integer,
		Float,
		Bool,
		String,
		DateTime,
		Enum,
		Unknown
	}
}

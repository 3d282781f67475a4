using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a field or property to be written when its owner is serialized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class SerializeAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a field or property to be left out when its owner is serialized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class SerializeIgnoreAttribute : Attribute
	{
	}
}

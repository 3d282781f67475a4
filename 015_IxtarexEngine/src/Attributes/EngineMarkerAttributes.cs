using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a profile property that holds a player statistic.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class StatsAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property whose value is kept in step between the peers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SyncedAttribute : Attribute
	{
	}

	/// <summary>
	/// Asks for fast access (IFastAccess tokens) to be generated for the member or type.
	/// </summary>
	public class GenerateFastAccessAttribute : Attribute
	{
	}

	/// <summary>
	/// Asks for aspect information to be generated for the type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class GenerateAspectInformationAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property reached through fast access.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class FastPropertyAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a type that resolves its own fast access tokens.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class FastAccessTokenAttribute : Attribute
	{
	}
}

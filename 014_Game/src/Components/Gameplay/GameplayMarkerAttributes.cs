using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Marks a component the editor edits as one shared instance.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class EditableSingletonAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a component or member that the engine uses directly, without a proxy object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
	public class ProxyLessAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a member that is not kept in step between the peers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class UnsynchronizedAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a class whose instances the editor can edit in place.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class EditableClassAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a component shown with the extended inspector in the editor.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ExtendedInspectorAttribute : Attribute
	{
	}
}

namespace Ixtarex.Aspects
{
	/// <summary>
	/// Marks a type whose aspect instance is shared by all its objects.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SharedAttribute : Attribute
	{
	}

	/// <summary>
	/// Markers that steer the fast-access generation of a type.
	/// </summary>
	public static class FastAccessTypes
	{
		/// <summary>
		/// Marks a type that the fast-access generation leaves as it is.
		/// </summary>
		[AttributeUsage(AttributeTargets.Class)]
		public class IgnoreAttribute : Attribute
		{
		}
	}
}

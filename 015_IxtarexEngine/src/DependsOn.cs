/*
 * Two class attributes, each allowed several times on one class, that store the single Type given
 * to the constructor in a read-only field; both have the same shape and differ only in name.
 */
using System;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class DependsOnAttribute : Attribute
	{
		public readonly Type Dependency;

		public DependsOnAttribute(Type dependency)
		{
			Dependency = dependency;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class DependsOfAttribute : Attribute
	{
		public readonly Type Dependency;

		public DependsOfAttribute(Type dependency)
		{
			Dependency = dependency;
		}
	}
}

using System;

namespace Ixtarex.Templates
{
	/// <summary>
	/// Attribute for ignoring classes, enums, fields and properties intended to not be serialized in templates.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class |
	                AttributeTargets.Struct |
	                AttributeTargets.Enum |
	                AttributeTargets.Property |
	                AttributeTargets.Method |
	                AttributeTargets.Field, Inherited = true)]
	public class TemplateIgnoreAttribute : Attribute
	{
		/// <summary>
		/// Passing false marks the member as not ignored, which can undo an inherited ignore. The
		/// clone, localOnly and useProperty flags that some members pass are not read.
		/// </summary>
		public TemplateIgnoreAttribute(bool ignore = true, bool clone = true, bool localOnly = false, bool useProperty = false)
		{
			Ignore = ignore;
		}

		public bool Ignore { get; private set; }
	}

	/// <summary>
	/// Attribute for declaring property-level dependencies inside a temlate.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property |
					AttributeTargets.Field)]
	public class TemplatePropertyDependency : Attribute
	{
		/// <summary>
		/// propertyName names another property or field of the same template that this one depends
		/// on.
		/// </summary>
		public TemplatePropertyDependency(string propertyName)
		{
			PropertyName = propertyName;
		}

		public string PropertyName { get; private set; }
	}
}

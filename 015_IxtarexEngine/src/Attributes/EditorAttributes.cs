using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a string property shown as read-only information text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class InfoTextAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property that names an animation clip.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class AnimationClipAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property that names a texture.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class TextureAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a string property that holds a folder path.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class FolderAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a string property whose value is a localization id.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class LocalizationStringAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property that may be edited while its object is locked.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class AllowLockedEditAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a property as experimental, with the warning to show for it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ExperimentalAttribute : Attribute
	{
		public string Message { get; private set; }

		public ExperimentalAttribute(string message)
		{
			Message = message;
		}
	}

	/// <summary>
	/// The address of a type's documentation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class HelpURLAttribute : Attribute
	{
		public string URL { get; private set; }

		public HelpURLAttribute(string url)
		{
			URL = url;
		}
	}
}

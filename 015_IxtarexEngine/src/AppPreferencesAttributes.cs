/*
 * Attributes that describe a preferences screen declaratively. The class attribute marks a
 * preferences class, and each property attribute records which control shows a property, the key
 * it is stored under, and control-specific data such as titles, defaults, ranges and choices.
 * Every property attribute passes its control type up to the abstract base, so code reading them
 * can switch on ControlType and call GetDefaultValue without knowing the concrete attribute type.
 */
using System;
using System.Reflection;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Inherited=true lets subclasses of a marked class carry this attribute too; IsDevelopment is
	/// true when the attribute is written without an argument.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited=true)]
	public class AppPreferencesClassAttribute: Attribute
	{
		public AppPreferencesClassAttribute(bool isDevelopment = true)
		{
			IsDevelopment = isDevelopment;
		}
		
		public bool IsDevelopment { get; private set; }
	}

	/// <summary>
	/// Concrete subclasses fix ControlType in their own constructors, so users only supply the key
	/// and the control-specific values.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public abstract class AppPreferencesPropertyAttribute: Attribute
	{
		// constructor
		public AppPreferencesPropertyAttribute(AppPreferencesControlType controlType, string key)
		{
			ControlType = controlType;
			Key = key;
		}
		
		public AppPreferencesControlType ControlType { get; private set; }	
		public string Key { get; private set; }
	
		public
		object			GetDefaultValue	()
		{
			// Subclasses declare DefaultValue with different types (string, bool, float or
			// object), so the value is looked up by name on the runtime type instead of through a
			// shared typed member; for a checkbox attribute built with defaultValue true this
			// returns a boxed true.
			var field = MoreReflection.GetFieldOrProperty(this.GetType(), "DefaultValue", BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
			// A null lookup result yields null instead of failing; the group label attribute
			// declares no DefaultValue member.
			if (null == field) {
				return null;
			}
			return field.GetValue(this);
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesGroupLabelPropertyAttribute : AppPreferencesPropertyAttribute
	{
		/// <summary>
		/// A group label carries a title but no default value, so its key is empty.
		/// </summary>
		public AppPreferencesGroupLabelPropertyAttribute(string title):
			base(AppPreferencesControlType.GroupLabel, "")
		{
			Title = title;
		}
		
		public string Title { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesReadOnlyTextBoxPropertyAttribute: AppPreferencesPropertyAttribute
	{
		public AppPreferencesReadOnlyTextBoxPropertyAttribute(string key, string title, string defaultValue = ""):
			this(AppPreferencesControlType.ReadOnlyTextBox, key, title, defaultValue)
		{
		}

		/// <summary>
		/// The protected constructor lets the editable text box subclass reuse Title and
		/// DefaultValue while substituting its own control type.
		/// </summary>
		protected AppPreferencesReadOnlyTextBoxPropertyAttribute(AppPreferencesControlType controlType, string key, string title, string defaultValue = "") :
			base(controlType, key)
		{
			Title = title;
			DefaultValue = defaultValue;
		}
		
		public string Title { get; private set; }
		public string DefaultValue { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesTextBoxPropertyAttribute : AppPreferencesReadOnlyTextBoxPropertyAttribute
	{
		/// <summary>
		/// The short form gives a non-secure field with the alphabet keyboard, no
		/// auto-capitalization and auto-correction switched off.
		/// </summary>
		public AppPreferencesTextBoxPropertyAttribute(string key, string title, string defaultValue = ""):
			this(key, title, defaultValue, false, AppPreferencesKeyboardType.Alphabet, AppPreferencesAutoCapitalizationType.None, AppPreferencesAutoCorrectionType.No)
		{
		}
		
		public AppPreferencesTextBoxPropertyAttribute(string key, string title, string defaultValue, bool isSecure, AppPreferencesKeyboardType keyboardType, AppPreferencesAutoCapitalizationType autoCapitalizationType, AppPreferencesAutoCorrectionType autoCorrectionType) :
			base(AppPreferencesControlType.TextBox, key, title, defaultValue)
		{
			IsSecure = isSecure;
			KeyboardType = keyboardType;
			AutoCapitalizationType = autoCapitalizationType;
			AutoCorrectionType = autoCorrectionType;
		}
		
		public bool IsSecure { get; private set; }

		public AppPreferencesKeyboardType KeyboardType { get; private set; }
		public AppPreferencesAutoCapitalizationType AutoCapitalizationType { get; private set; }
		public AppPreferencesAutoCorrectionType AutoCorrectionType { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesCheckBoxPropertyAttribute : AppPreferencesPropertyAttribute
	{
		public AppPreferencesCheckBoxPropertyAttribute(string key, string title, bool defaultValue):
			base(AppPreferencesControlType.CheckBox, key)
		{
			Title = title;
			DefaultValue = defaultValue;
		}
		
		public string Title { get; private set; }
		public bool DefaultValue { get; private set; }
		public AppPreferencesKeyboardType KeyboardType { get; private set; }
		public AppPreferencesAutoCapitalizationType AutoCapitalizationType { get; private set; }
		public AppPreferencesAutoCorrectionType AutoCorrectionType { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesSliderPropertyAttribute : AppPreferencesPropertyAttribute
	{
		/// <summary>
		/// Minimum, maximum and default are stored as passed; the two image filenames are optional.
		/// </summary>
		public AppPreferencesSliderPropertyAttribute(string key, float defaultValue, float minimumValue, float maximumValue, string minimumValueImageFilename = "", string maximumValueImageFilename = ""):
			base(AppPreferencesControlType.Slider, key)
		{
			DefaultValue = defaultValue;
			MinimumValue = minimumValue;
			MaximumValue = maximumValue;
			MinimumValueImageFilename = minimumValueImageFilename;
			MaximumValueImageFilename = maximumValueImageFilename;
		}

		public float DefaultValue { get; private set; }
		public float MinimumValue { get; private set; }
		public float MaximumValue { get; private set; }
		public string MinimumValueImageFilename { get; private set; }
		public string MaximumValueImageFilename { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class AppPreferencesComboBoxPropertyAttribute : AppPreferencesPropertyAttribute
	{
		/// <summary>
		/// DefaultValue is typed object so that, unlike the other attributes, it can hold a value
		/// of any type.
		/// </summary>
		public AppPreferencesComboBoxPropertyAttribute(string key, string title, object defaultValue, string[] titles, object[] values):
			base(AppPreferencesControlType.ComboBox, key)
		{
			DefaultValue = defaultValue;
			Title = title;
			Titles = titles;
			Values = values;
		}
		
		public string Title { get; private set; }	
		public object DefaultValue { get; private set; }
		public string[] Titles { get; private set; }	
		public object[] Values { get; private set; }
	}
}

/*
 * Enumeration-like class of preference control kinds, each carrying a specifier name string. The
 * attribute classes assign these, and converting a string back yields the shared instance listed
 * in All or a newly created one.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ixtarex.Engine {
	public class	AppPreferencesControlType
	{
		private AppPreferencesControlType(string name){
			mName = name;
		}
		
		private readonly string	mName;
		public string		Name { get { return mName; } }

		public static		implicit operator string				(AppPreferencesControlType type)	{ return type.Name; }
		public static		implicit operator AppPreferencesControlType	(string type)					{ return All.SingleOrDefault(x => x.Name == type) ?? new AppPreferencesControlType(type); }

		public static readonly AppPreferencesControlType GroupLabel			= new AppPreferencesControlType("PSGroupSpecifier");
		public static readonly AppPreferencesControlType TextBox			= new AppPreferencesControlType("PSTextFieldSpecifier");
		public static readonly AppPreferencesControlType ReadOnlyTextBox	= new AppPreferencesControlType("PSTitleValueSpecifier");
		public static readonly AppPreferencesControlType CheckBox			= new AppPreferencesControlType("PSToggleSwitchSpecifier");
		public static readonly AppPreferencesControlType Slider				= new AppPreferencesControlType("PSSliderSpecifier");
		public static readonly AppPreferencesControlType ComboBox			= new AppPreferencesControlType("PSMultiValueSpecifier");

		/// <summary>
		/// Conversion from string searches only this list, and the list must stay below the static
		/// instances because static fields initialize in textual order.
		/// </summary>
		static List<AppPreferencesControlType> All = new List<AppPreferencesControlType>
		{
			GroupLabel,
			TextBox,
			CheckBox,
			Slider,
			ComboBox
		};
	}
}

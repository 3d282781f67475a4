/*
 * Enumeration-like class of auto-capitalization options, each identified by a display string.
 * Implicit conversions go to and from string, returning the shared instance for a known name and a
 * new instance otherwise. Equality is not overridden, so comparisons are by reference, and only
 * names found in All give the shared objects.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ixtarex.Engine {
	public class AppPreferencesAutoCapitalizationType
	{
		private AppPreferencesAutoCapitalizationType(string name)
		{
			mName = name;
		}

		private readonly string mName;
		public string Name { get { return mName; } }

		public static implicit operator string									(AppPreferencesAutoCapitalizationType type) { return type.Name; }
		public static implicit operator AppPreferencesAutoCapitalizationType	(string type) { return All.SingleOrDefault(x => x.Name == type) ?? new AppPreferencesAutoCapitalizationType(type); }

		public static readonly AppPreferencesAutoCapitalizationType None				= new AppPreferencesAutoCapitalizationType("None");
		public static readonly AppPreferencesAutoCapitalizationType Sentences			= new AppPreferencesAutoCapitalizationType("Sentences");
		public static readonly AppPreferencesAutoCapitalizationType Words				= new AppPreferencesAutoCapitalizationType("Words");
		public static readonly AppPreferencesAutoCapitalizationType AllCharacters		= new AppPreferencesAutoCapitalizationType("All Characters");

		/// <summary>
		/// Static fields initialize in textual order, so this list must stay below the instances it
		/// holds or it would contain nulls.
		/// </summary>
		static List<AppPreferencesAutoCapitalizationType> All = new List<AppPreferencesAutoCapitalizationType>
		{
			None,
			Sentences,
			Words,
			AllCharacters
		};
	}
}

/*
 * Enumeration-like class of auto-correction settings named by string; converting a string returns
 * the matching shared instance or, for an unknown name, a fresh one.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ixtarex.Engine {
	public class AppPreferencesAutoCorrectionType
	{
		private AppPreferencesAutoCorrectionType(string name)
		{
			mName = name;
		}

		private readonly string mName;
		public string Name { get { return mName; } }

		public static implicit operator string						(AppPreferencesAutoCorrectionType type) { return type.Name; }
		/// <summary>
		/// A null string matches no entry and so becomes a new instance with a null Name;
		/// SingleOrDefault would throw if two entries ever shared a name.
		/// </summary>
		public static implicit operator AppPreferencesAutoCorrectionType	(string type) { return All.SingleOrDefault(x => x.Name == type) ?? new AppPreferencesAutoCorrectionType(type); }

		public static readonly AppPreferencesAutoCorrectionType Default		= new AppPreferencesAutoCorrectionType("Default");
		public static readonly AppPreferencesAutoCorrectionType No			= new AppPreferencesAutoCorrectionType("No");
		public static readonly AppPreferencesAutoCorrectionType Yes			= new AppPreferencesAutoCorrectionType("Yes");

		static List<AppPreferencesAutoCorrectionType> All = new List<AppPreferencesAutoCorrectionType>
		{
			Default,
			No,
			Yes
		};
	}
}

/*
 * Enumeration-like class of keyboard types for text preferences, with a readable name per option;
 * the text box attribute stores one, and implicit conversions translate between instance and name.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ixtarex.Engine {
	public class AppPreferencesKeyboardType
	{
		private AppPreferencesKeyboardType(string name)
		{
			mName = name;
		}

		private readonly string mName;
		public string Name { get { return mName; } }

		/// <summary>
		/// Converting a null instance to string throws, since Name is read from it directly.
		/// </summary>
		public static implicit operator string						(AppPreferencesKeyboardType type) { return type.Name; }
		/// <summary>
		/// Lookup is an exact, case-sensitive match, so "url" does not find URL and returns a new
		/// instance named "url".
		/// </summary>
		public static implicit operator AppPreferencesKeyboardType	(string type) { return All.SingleOrDefault(x => x.Name == type) ?? new AppPreferencesKeyboardType(type); }

		public static readonly AppPreferencesKeyboardType Alphabet			= new AppPreferencesKeyboardType("Alphabet");
		public static readonly AppPreferencesKeyboardType NumbersAndPunctuation	= new AppPreferencesKeyboardType("Numbers and Punctuation");
		public static readonly AppPreferencesKeyboardType NumberPad			= new AppPreferencesKeyboardType("Number Pad");
		public static readonly AppPreferencesKeyboardType URL				= new AppPreferencesKeyboardType("URL");
		public static readonly AppPreferencesKeyboardType EmailAddress		= new AppPreferencesKeyboardType("Email Address");

		static List<AppPreferencesKeyboardType> All = new List<AppPreferencesKeyboardType>
		{
			Alphabet,
			NumbersAndPunctuation,
			NumberPad,
			URL,
			EmailAddress
		};
	}
}

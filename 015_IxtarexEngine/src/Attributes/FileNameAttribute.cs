using System;

namespace Ixtarex.Util
{
	/// <summary>
	/// Marks a string property that holds a file path, for a file picker: Title names the kind
	/// of file and Filter lists its patterns, separated by ';' (e.g. "*.png;*.tga").
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
	public class FileNameAttribute : Attribute
	{
		public string Title { get; private set; }
		public string Filter { get; private set; }

		/// <summary>
		/// Only an existing file may be picked.
		/// </summary>
		public bool MustExist { get; set; }

		/// <summary>
		/// Files outside Filter may be picked too.
		/// </summary>
		public bool AuthorizeAllFiles { get; set; }

		public FileNameAttribute(string filter)
			: this(null, filter)
		{
		}

		public FileNameAttribute(string title, string filter)
		{
			Title = title;
			Filter = filter;
		}
	}
}

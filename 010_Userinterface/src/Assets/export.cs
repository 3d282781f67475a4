using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class export
	{
		#pragma warning disable 1591

		/// <summary>
		/// This class holds a single entry, resolving under "export/".
		/// </summary>
		static public string bg_export
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "export/bg_export.png";
	}
}

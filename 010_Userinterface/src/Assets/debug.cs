/*
 * Holds static, publicly settable paths of the form "debug/<name>.png" for the images in the debug
 * asset folder; each value can be replaced process-wide through its setter.
 */
using System.Linq;

using System.Diagnostics.CodeAnalysis;

namespace UserInterface.Assets
{
	/// <summary>
	/// Class that contains an entry to each asset from assets folder.
	/// </summary>
	public class debug
	{
		#pragma warning disable 1591

		static public string next
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "debug/next.png";
		/// <summary>
		/// Only a path string; this class does not put it in place of any other image.
		/// </summary>
		static public string no_image
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "debug/no_image.png";
		static public string previous
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "debug/previous.png";
		static public string ProgressBar_Backg
        {
            get;
			[ExcludeFromCodeCoverage]
			set;
		} = "debug/ProgressBar_Backg.png";
	}
}

namespace Ixtarex.Engine.UI.Flash.Display {
	using System;

	/// <summary>
	/// Specifies that a field of a C# class type corresponds to a Flash MovieClip asset, so that its display members can be accessed via code
	/// </summary>
	public class UIAssetAttribute : Attribute {
		/// <summary>
		/// File that was used to import the Flash movie clip
		/// </summary>
		public string Filename { get; set; }

		/// <summary>
		/// The file name is stored as given.
		/// </summary>
		public UIAssetAttribute(string filename) {
			Filename = filename;
		}
	}
}

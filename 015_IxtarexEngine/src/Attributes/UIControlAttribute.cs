using System;

namespace Ixtarex.Engine.UI
{
	/// <summary>
	/// Names a UI control type for the control menus by its path, e.g. "Sprites/Circle".
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class UIControlAttribute : Attribute
	{
		public string Path { get; private set; }

		/// <summary>
		/// Listed in the menus.
		/// </summary>
		public bool Visible { get; private set; }

		public UIControlAttribute(string path, bool visible = true)
		{
			Path = path;
			Visible = visible;
		}
	}
}

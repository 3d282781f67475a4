/*
 * Describes a generic popup's button row, close behaviour and layout sizes; defaults give a
 * visible close button, footer height 140 and description font size 40.
 */
using System.Collections.Generic;

namespace UserInterface.Popups.Params
{
	class GenericPopupData
	{
		public struct ButtonData
		{
			public string name;
			public string img;
			public System.Action callback;
			public string labelSFX;
		}
		public List<ButtonData> buttons = new List<ButtonData>();
		public System.Action CloseCallBack;
		public bool showCloseButton = true;
		public float footerHeight = 140;
		public int descFontSize = 40;
	}
}

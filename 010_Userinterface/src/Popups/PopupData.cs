/*
 * Carries the settings for one popup: the type to show and its payload, title, image and
 * description text, and flags for buttons, back-button or touch closing, animation and overlay
 * mode. A TaskCompletionSource can report closing. PopupEventArgs pairs a payload with a type.
 */
using System;
using System.Threading.Tasks;

namespace UserInterface.Popups
{
	public class PopupData
	{
		public Type Type;
		public object Data;
		public string title = string.Empty;
		public string image = string.Empty;
		public string char3d = string.Empty;
		public string desc = string.Empty;
		public bool showButtons = true;
		public bool closeOnBackButton = true;
		public bool hasFollowup = false;
		public bool playInAnimation = true;
		public bool CloseOnTouchBegin = false;
		public bool IsOverlay = false;
		public bool IsDescLocalised = false;

		public Game.Data.Racing.DialogChapter.dialogTypeId DialogTypeID = new Game.Data.Racing.DialogChapter.dialogTypeId();

		public Ixtarex.Engine.UI.Flash.Display.Sprite layer;

		/// <summary>
		/// Stays null unless a caller assigns it, because the constructor does not create one.
		/// </summary>
		public TaskCompletionSource<bool> Closed;

		public bool HasTemplate = false;

		public bool HasButton = false;

		public string ButtonStringID = "menu.GO_TO_PRACTICE";

		public int AnimationTime = 50;

		public PopupData(Type type = null, object data = null)
		{
			this.Type = type;
			this.Data = data;
		}
	}

    public class PopupEventArgs
    {
        public object data;
        public Type type;
    }
}

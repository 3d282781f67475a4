// Stand-in for the Android host's Android.App.AlertDialog: a dialog keeps what it is given, and Show
// makes it the dialog on screen (Shown), which the host displays; pressing its button (Click) runs the
// button's handler and closes the dialog.
using System;
using Android.Content;

namespace Android.App
{
	public class AlertDialog
	{
		/// <summary>
		/// The dialog on screen, or null.
		/// </summary>
		public static AlertDialog Shown { get; private set; }

		private EventHandler<DialogClickEventArgs> buttonHandler;

		private AlertDialog()
		{
		}

		public string Title { get; private set; }
		public string Message { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public bool CanceledOnTouchOutside { get; private set; } = true;
		public string ButtonText { get; private set; }

		public void SetTitle(string title)
		{
			Title = title;
		}

		public void SetMessage(string message)
		{
			Message = message;
		}

		public void SetCancelable(bool flag)
		{
			Cancelable = flag;
		}

		public void SetCanceledOnTouchOutside(bool cancel)
		{
			CanceledOnTouchOutside = cancel;
		}

		/// <summary>
		/// The dialog's positive button.
		/// </summary>
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
		{
			ButtonText = text;
			buttonHandler = handler;
		}

		public void Show()
		{
			Shown = this;
		}

		/// <summary>
		/// The user presses the button: the dialog closes and the button's handler runs.
		/// </summary>
		public void Click()
		{
			if (Shown == this)
				Shown = null;
			buttonHandler?.Invoke(this, new DialogClickEventArgs(-1));
		}

		public class Builder
		{
			public Builder(Context context)
			{
			}

			public AlertDialog Create()
			{
				return new AlertDialog();
			}
		}
	}
}

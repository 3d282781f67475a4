// Stand-in for the Android host's window and views (Android.Views, Android.Graphics, Android.Widget,
// Android.OS.Bundle). There is no screen here: the activity's decor view is never laid out, so its
// size stays 0 and no layout pass calls a global layout listener.

namespace Android.OS
{
	/// <summary>
	/// An activity's saved state.
	/// </summary>
	public class Bundle
	{
	}
}

namespace Android.Graphics
{
	public class Rect
	{
		public int Top;
		public int Bottom;

		public int Height()
		{
			return Bottom - Top;
		}
	}
}

namespace Android.Views
{
	public class Window
	{
		public View DecorView { get; } = new View();
	}

	public class View
	{
		public int Width { get; }
		public int Height { get; }

		public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

		/// <summary>
		/// The part of the window that is visible: with nothing over it, the whole view.
		/// </summary>
		public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect)
		{
			outRect.Top = 0;
			outRect.Bottom = Height;
		}
	}

	public class ViewTreeObserver
	{
		public interface IOnGlobalLayoutListener
		{
			void OnGlobalLayout();
		}

		/// <summary>
		/// The window is never laid out here, so no listener is ever called.
		/// </summary>
		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
		{
		}
	}
}

// The launcher names this namespace in a using and uses none of its types.
namespace Android.Widget
{
}

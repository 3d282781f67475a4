/*
 * Builds a 96 by 96 tutorial arrow that bobs inside a started Bounce animation. Its anchor bounds
 * match the bitmap, and its children ignore the mouse.
 */
#region Using Statements

using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Newtonsoft.Json.Linq;
using UserInterface;
using UserInterface.Animations;
using UserInterface.Controls;
using UserInterface.Managers;

#endregion

namespace UserInterface.Menus.HUD.Controls
{
	internal class TutorialArrow : Control
	{
		/// <summary>
		/// The bounce's inner container that holds the arrow, exposed so callers can reach the
		/// moving part.
		/// </summary>
		public ContainerControl BounceContainer;

		public TutorialArrow()
		{
			BitmapBase arr = new BitmapBase("Menus/assets/png/" + Assets.tutorial.arrow);
			arr.Width = 96;
			arr.Height = 96;
			AnchorBounds=new Rectangle(0,0,arr.Width,arr.Height);
			MouseChildren=false;

			Bounce bounce = new Bounce(arr.Width, arr.Height, 2, arr.Height / 2);

			bounce.Start();
			AddChild(bounce);
			bounce.bouncyContainer.AddChild(arr);
			BounceContainer = bounce.bouncyContainer;
		}
	}
}

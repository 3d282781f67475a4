/*
 * Shows a modal "coming soon" popup over a half-transparent black backdrop, with a localized title
 * and message and a close button that pops it off the menu stack. Init builds the backdrop and
 * wires the close handler. OnPush replays a fade-and-slide intro each time the popup is pushed.
 * Destroy removes the handler.
 */
using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Assets;
using UserInterface.Controls;
using static UserInterface.Widgets.FancyButton;
using UserInterface.Widgets.FlatGrey;
//----------------------------
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Sprites;

#pragma warning disable 649

namespace UserInterface.Menus.CareerMenu
{
	[UIAsset("Menus/UITemplates/career_map/CareerComingSoonPopup.ui")]
	[UIDesigner(@"D:\projects\grease\local_game\UserInterface\Menus\CareerMenu\CareerComingSoonMenu.cs", "", 19)]
	internal class CareerComingSoonMenu : MenuBase
	{
		public CareerComingSoonMenu()
		{
			Name = "CareerComingSoonPopup";
		}

		protected override void Init()
		{
			base.Init();

			//----------------------------------------------------------------------
#pragma warning disable 169
			_stageBounds = this.LocalViewport;
#pragma warning restore 169
			// The backdrop spans the local viewport and goes in at child index 0, so it is drawn
			// beneath the window and covers the screen behind it.
			_blocker = new RectangleSprite(_stageBounds, Color32.Black, Color32.Black, 1, -1, -1);
			_blocker.Alpha = 0.5f;
			AddChildAt(_blocker, 0);

			_window.AnchorReference = AnchorReference.Viewport;
			_window.HAnchor = HorizontalAnchor.CENTER;
			_window.VAnchor = VerticalAnchor.CENTER;
			_window.UpdateLayout();
			_window.SetTitle("menu.COMING_SOON".LocString().ToLocalUpper());
#pragma warning disable 169
			_comingSoonLabel.Text = "menu.MORE_CHAPTERS_COMING_SOON".LocString();
#pragma warning restore 169

			// Paired with the unsubscribe in Destroy.
			_window.closeButton.onClick += OnClose;
			//----------------------------------------------------------------------
		}

		public override void OnPush(ViewsStackActionArgs<Menu> actionArgs, params object[] args)
		{
			base.OnPush(actionArgs, args);

			// Play intro animation
			_window.Alpha = 0f;
			_window.X = 0f;

			// Left edge that centres the window horizontally. For example, centre 640 and width
			// 400 give 440, so the tweens move it to 462, then 435.6, and finally settle at 440.
			var bcPos = _stageBounds.Center.X - (_window.WindowWidth * .5f);
			var animDuration = 166;

			var t = new TweenSequence();
			// The delays of 0, 332 and 498 match the durations before them (332, then 166), so the
			// three moves chain into an overshoot, a small recoil and a settle.
			t.Add(new Tween(_window, animDuration * 2, new TweenProperties(new { alpha = 1, x = (bcPos * 1.05f) }, 0.0f,
				Sine.EaseOut)));
			t.Add(new Tween(_window, animDuration, new TweenProperties(new { x = (bcPos * 0.99f) }, animDuration * 2,
				Sine.EaseInOut)));
			t.Add(new Tween(_window, animDuration, new TweenProperties(new { x = (bcPos * 1f) }, animDuration * 3,
				Sine.EaseInOut)));
			t.Play();
		}

		//----------------------------------------------------------------------
		private void OnClose()
		{
			MenuStack.Pop();
		}

		protected override void Destroy()
		{
			_window.closeButton.onClick -= OnClose;

			base.Destroy();
		}

		//----------------------------------------------------------------------
		private Rectangle _stageBounds;

		private RectangleSprite _blocker;

		/// <summary>
		/// Looked up by name on every access. It yields null if the child is missing or is not a
		/// TopBarWindow.
		/// </summary>
		private TopBarWindow _window => GetChildByName("TopBarWindow") as TopBarWindow;

		private TextBase _comingSoonLabel => _window.content.GetChildByName("TitleLabel") as TextBase;
		//----------------------------------------------------------------------
	}

#pragma warning restore 649
}

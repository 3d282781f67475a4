/*
 * Red 100x50 badge with a centred lock icon that can pop in, hide at once, or play a
 * shrink-and-fade unlock animation. Only one tween is kept in _anim, and each new animation stops
 * the previous one first.
 */
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Filters;
using UserInterface.Assets;
using UserInterface.Utilities;

namespace UserInterface.Menus.CareerMenu.Components
{
	public class RaceCareerLockDecoAsset : ContainerControl
	{
		public bool IsShown = false;
		
		public RaceCareerLockDecoAsset()
		{
			AnchorBounds = new Rectangle(0, 0, 100, 50);

			_bg = new RectangleSprite(AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
			AddChild(_bg);
			_bg.Tint(0xE31D3C);

			_ico = new BitmapBase {Img = "Menus/assets/png/" + common.icon_lock};
			AddChild(_ico);
			_ico.Tint(0xffffff);

			// The icon is 10 shorter than the badge (40 of 50), and ScaleX copies ScaleY to keep
			// its aspect ratio before it is centred.
			_ico.Height = AnchorBounds.Height - 10;
			_ico.ScaleX = _ico.ScaleY;
			_ico.X = AnchorBounds.Width * .5f - _ico.Width * .5f;
			_ico.Y = AnchorBounds.Height * .5f - _ico.Height * .5f;

			NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
		}

		public void KillAnim()
		{
			_anim?.Stop();
		}

		public void Show(int index)
		{
			if (IsShown)
				return;

			IsShown = true;
			Visible = true;
			Alpha = 0;
			ScaleX = ScaleY = 0.6f;
			_anim?.Stop();
			// The delay grows with index so several badges appear in a stagger: index 0 waits 200
			// and index 2 waits 500.
			_anim = Tween.To(this, 420, new TweenProperties(new { alpha = 1f, scaleX = 1f, scaleY = 1f }, (200 + index * 150), Back.EaseOut));
		}

		public void Hide()
		{
			_anim?.Stop();
			Visible = IsShown = false;
		}

		public void UnlockAnim()
		{
			IsShown = false;
			Visible = true;
			_anim?.Stop();
			// IsShown is cleared first so a later Show can run again. OnAnimComplete then hides
			// the badge and restores alpha and scale to 1.
			_anim = Tween.To(this, 720, new TweenProperties(new { alpha = 0f, scaleX = 0.2f, scaleY = 0.2f }, 0, Back.EaseIn)
				{ OnComplete = OnAnimComplete });
		}

		private void OnAnimComplete(object sender)
		{
			Visible = false;
			Alpha = 1;
			ScaleX = 1;
			ScaleY = 1;
		}

		private RectangleSprite _bg;
		private BitmapBase _ico;
		private Tween _anim;
	}
}

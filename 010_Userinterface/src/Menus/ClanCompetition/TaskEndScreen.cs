/*
 * Overlay that fades in a colored background and then a SUCCESS or FAIL label, and reports the end
 * of the fade through AnimationDone. Children are created only when the sprite is added to the
 * stage, so StartAmim must be called after that. The label text and color come from IsSuccess at
 * the moment the animation starts.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;

namespace UserInterface.Menus.ClanCompetition
{
	public class TaskEndScreen : Sprite
	{
		public delegate void OnAnimationDone();
		public OnAnimationDone AnimationDone;

		private bool _isSuccess;
		public bool IsSuccess {
			get { return _isSuccess; }
			set { _isSuccess = value; }
		}

		private Sprite mc_bg;

		private TextBase tf_label;

		private float _height;
		private float _width;

		public TaskEndScreen(float width, float height)
		{
			_width = width;
			_height = height;

			// Building is deferred to AddedToStage, and until then mc_bg and tf_label are null.
			AddedToStage += Init;
		}

		private void Init(object sender, EventArgs e)
		{
			mc_bg = new Sprite();
			mc_bg.Graphics.BeginFill(0x086585);
			mc_bg.Graphics.DrawRect(0,0,_width, _height);
			mc_bg.Graphics.EndFill();
			AddChild(mc_bg);
			// Near-zero alpha hides the background until the tween raises it to 1.
			mc_bg.Alpha=0.00001f;

			tf_label = new TextBase();
			tf_label.Name = "tf_label";
			tf_label.FontName = "rajdhani_semibold";
			tf_label.FontSize = 100;
			tf_label.Width = 500;
			tf_label.Align = TextFormatAlign.Center;
			tf_label.VAlign = TextFormatVAlign.Center;
			tf_label.Text = "I HAS TEXT";
			// Centers the 500-wide label horizontally, so a width of 800 gives X = 400 - 250 =
			// 150. It sits 20 above the vertical center.
			tf_label.X = mc_bg.X +mc_bg.Width * 0.5f - tf_label.Width * 0.5f;
			tf_label.Y = mc_bg.Y + mc_bg.Height * 0.5f - tf_label.TextHeight * 0.5f - 20;
			AddChild(tf_label);

			tf_label.Alpha = 0.00001f;
		}

		public void StartAmim()
		{
			tf_label.Text = _isSuccess ? "SUCCESS" : "FAIL";
			tf_label.TextColor = (uint)(_isSuccess ? 0x00FF7E : 0xFF0000);

			int animTime = 1000;
			Tween.To(mc_bg, animTime, new TweenProperties(new { Alpha = 1.0f }, 0.0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
			// The label's delay of animTime + 5 starts its fade just after the background's fade
			// ends. Its completion raises AnimationDone.
			Tween.To(tf_label, animTime, new TweenProperties(new { Alpha = 1.0f }, animTime + 5, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut) { OnComplete = new Action<object>(onAnimComplete) });
		}

		private void onAnimComplete(object sender)
		{
			if (AnimationDone != null)
				AnimationDone();
		}
	}
}

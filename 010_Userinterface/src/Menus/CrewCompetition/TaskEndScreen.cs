/*
 * Shows a full-size success or fail result panel whose background fades in first and whose label
 * fades in after it, then reports completion. The children are only built when AddedToStage fires,
 * so StartAmim needs the screen on stage first. IsSuccess must be set before StartAmim, which
 * reads it to choose the text and colour.
 */
using System;
using UserInterface.Bridges.Market;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Utils;
using Game.Engine;
using UserInterface.Menus.HUD;

namespace UserInterface.Menus.CrewCompetition
{
	public  class TaskEndScreen : Sprite
	{
		public delegate void OnAnimationDone() ;
		
		/// <summary>
		/// Called once the label fade finishes; it may be left null.
		/// </summary>
		public OnAnimationDone AnimationDone;
		
		bool _isSuccess;
		
		Sprite mc_bg;
		TextBase tf_label;
		
		
		float _height;
		float _width;
		
		public bool IsSuccess 
		{
			get { return _isSuccess; }
			set { _isSuccess = value; }
		}
		
		public TaskEndScreen(float width, float height)
		{
			_width = width;
			_height = height;
			
			// Building is deferred to AddedToStage, so mc_bg and tf_label stay null until then.
			AddedToStage += Init;
		}
		
		
		void Init (object sender, EventArgs e)
		{
			mc_bg = new Sprite();
			mc_bg.Graphics.BeginFill(0x086585);
			mc_bg.Graphics.DrawRect(0, 0, _width, _height);
			mc_bg.Graphics.EndFill();
			AddChild(mc_bg);
			// Starts almost fully transparent so the alpha tween in StartAmim fades it in.
			mc_bg.Alpha = 0.00001f;
			
			tf_label = new TextBase();
			tf_label.Name = "tf_label";
			tf_label.FontName = "rajdhani_semibold";
			tf_label.FontSize = 100;
			tf_label.Width = 500f;
			tf_label.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
			tf_label.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.CENTER;
			tf_label.Text = "I HAS TEXT"; 
			// Centres the 500-wide label: X = width / 2 - 250; Y is centred and then raised by 20.
			tf_label.X = mc_bg.X + mc_bg.Width * .5f - tf_label.Width * 0.5f;
			tf_label.Y = mc_bg.Y + mc_bg.Height * .5f - tf_label.TextHeight * 0.5f - 20;
			AddChild(tf_label);
			tf_label.Alpha = 0.00001f;
			
		}
		public void StartAmim()
		{
			tf_label.Text = _isSuccess ?"SUCCESS":"FAIL";
			tf_label.TextColor = (uint)(_isSuccess ?0x00FF7E:0xFF0000);


			
			int duration = 1000;
			
			Tween.To(mc_bg, duration, new TweenProperties(new { alpha = 1f }, 0, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
			
			// The delay of duration + 5 starts the label fade just after the background tween's
			// length has passed.
			Tween.To(tf_label, duration, new TweenProperties(new { alpha = 1f }, duration + 5, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut)
			         {
			         	OnComplete = this.onAnimComplete
			         });
		}
		
		
		void onAnimComplete(Object sender)
		{
			if(AnimationDone!=null)
			{
				AnimationDone();
			}
		}	

	}
}

/*
 * Shows one task as a 200 by 200 tile whose icons and text follow the state of a TaskVO. The
 * constructor builds the grey backing square first, and Init then creates and places every child
 * against it. Assigning Data calls SetContent, which resets tint and visibility and then picks one
 * of three looks: avatar, countdown or task image. UpdateTimer is public so the countdown text can
 * be refreshed between Data assignments; it only writes text while the task is unavailable.
 */
using System;
using UserInterface.Bridges.Market;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Utils;
using Game.Engine;
using UserInterface.Menus.HUD;

namespace UserInterface.Menus.CrewCompetition
{
	public  class TaskButton : Sprite
	{
		/// <summary>
		/// Backing field for Data; null leaves the tile as Init built it.
		/// </summary>
		TaskVO _data;
		
		BitmapBase mc_task_Image;
		BitmapBase mc_ico_clock;
		BitmapBase mc_ico_lock;
		TextBase tf_points;
		TextBase tf_locked;
		TextBase tf_quantity;
		TextBase tf_timer;
		TextBase tf_available_in;
		
		
		/// <summary>
		/// Grey square that fixes the tile's size; every child is sized and centred from its 200 by
		/// 200 extent.
		/// </summary>
		Sprite bounds;
		
		public TaskVO Data
		{
			get { return _data; }
			// Setting Data redraws the tile at once, so SlotIndex must be set beforehand for the
			// avatar check to see it.
			set {
				_data = value;
				SetContent();
			}

		}
		
		string _fedID = string.Empty;
		
		public string FedID {
			get { return _fedID; }
			set { _fedID = value; }
		}

		/// <summary>
		/// Only -1 lets SetContent show an avatar.
		/// </summary>
		public int SlotIndex = -1;
		
		public TaskButton()
		{
			// Built before Init because Init reads bounds.Width and bounds.Height to lay out the
			// children.
			bounds = new Sprite();
			bounds.Name = "bounds";
			bounds.Graphics.BeginFill(0x838383);
			bounds.Graphics.DrawRect(0, 0, 200, 200);
			bounds.Graphics.EndFill();
			bounds.Alpha = 0.5f;
			AddChild(bounds);
			
			Init();		
		}
		
		void Init()
		{
			mc_task_Image = new BitmapBase();
			AddChild(mc_task_Image);

			mc_ico_clock = new BitmapBase();
			mc_ico_clock.Img = Assets.common.icn_timer;
			AddChild(mc_ico_clock);
			// Setting Width to 200 and copying ScaleX into ScaleY keeps the icon's aspect ratio.
			mc_ico_clock.Width = bounds.Width;
			mc_ico_clock.ScaleY = mc_ico_clock.ScaleX;
			
			mc_ico_lock = new BitmapBase();
			mc_ico_lock.Alpha = 0.5f;
			mc_ico_lock.Img = Assets.common.icon_lock;
			AddChild(mc_ico_lock);
			mc_ico_lock.Width = bounds.Width;
			mc_ico_lock.ScaleY = mc_ico_lock.ScaleX;

			
			tf_quantity = new TextBase();
			tf_quantity.Name = "tf_quantity";
			tf_quantity.FontName = "rajdhani_semibold";
			tf_quantity.FontSize = 50;
			tf_quantity.TextColor = 0xEAECF6;
			tf_quantity.Width = bounds.Width;
			tf_quantity.Filters = new[]{new Ixtarex.Engine.UI.Flash.Filters.DropShadowFilter(4, (float) Math.PI / 4)};
			tf_quantity.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
			AddChild(tf_quantity);

			tf_timer = new TextBase();
			tf_timer.Name = "tf_timer";
			tf_timer.FontName = "rajdhani_semibold";
			tf_timer.FontSize = 50;
			tf_timer.TextColor = 0xEAECF6;
			tf_timer.Width = bounds.Width;
			tf_timer.Filters = new[]{new Ixtarex.Engine.UI.Flash.Filters.DropShadowFilter(4, (float) Math.PI / 4)};
			tf_timer.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
			tf_timer.Text = "test";
			AddChild(tf_timer);
			// Centres the timer vertically: Y = 100 - TextHeight / 2.
			tf_timer.Y =  bounds.Y + bounds.Height * 0.5f - tf_timer.TextHeight * 0.5f;
			
			tf_available_in = new TextBase();
			tf_available_in.Name = "tf_available_in";
			tf_available_in.FontName = "rajdhani_semibold";
			tf_available_in.FontSize = 50;
			tf_available_in.TextColor = 0xEAECF6;
			tf_available_in.Width = bounds.Width;
			tf_available_in.Filters = new[]{new Ixtarex.Engine.UI.Flash.Filters.DropShadowFilter(4, (float) Math.PI / 4)};
			tf_available_in.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
			tf_available_in.Text = "AVAILABLE IN:";
			AddChild(tf_available_in);
			// Places the label one text height plus 20 above the timer.
			tf_available_in.Y = tf_timer.Y - tf_available_in.TextHeight - 20;
			
			
			
			tf_points = new TextBase();
			tf_points.Name = "tf_points";
			tf_points.FontName = "rajdhani_semibold";
			tf_points.FontSize = 50;
			tf_points.TextColor = 0xEAECF6;
			tf_points.Width = bounds.Width;
			tf_points.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
			tf_points.Filters = new[]{new Ixtarex.Engine.UI.Flash.Filters.DropShadowFilter(4, (float) Math.PI / 4)};
			tf_points.Text = "test";
			AddChild(tf_points);
			// Aligns the points text to the bottom edge of the tile.
			tf_points.Y = bounds.Y + bounds.Height - tf_points.TextHeight;
			
			tf_locked = new TextBase();
			tf_locked.Name = "tf_locked";
			tf_locked.FontName = "rajdhani_semibold";
			tf_locked.FontSize = 50;
			tf_locked.TextColor = 0xff0000;
			tf_locked.Width = bounds.Width - 60;
			tf_locked.Filters = new[]{new Ixtarex.Engine.UI.Flash.Filters.DropShadowFilter(4, (float) Math.PI / 4)};
			tf_locked.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
			AddChild(tf_locked);
			// The label is 140 wide, so X = 100 - 70 = 30, which centres it.
			tf_locked.X = bounds.X + bounds.Width * 0.5f - tf_locked.Width * 0.5f;
			tf_locked.Y = bounds.Height * 0.5f - tf_locked.TextHeight * 0.5f;
		}
		
		void SetContent()
		{
			if(_data == null)
				return;

			
			// Resets to grey first so a tint from an earlier Data value does not carry over.
			UserInterface.Utilities.Colorize.Tint(bounds, (uint)0x838383, 1f);
			tf_quantity.Text = "X"+_data.Quantity;
			tf_points.Text = string.Format("{0} points",_data.Points);
			tf_locked.Text =string.Format("UNLOCK LVL {0}",_data.UnlockLevel);
			
			// Lock text appears only for a locked task that is available; an unavailable task
			// hides it, along with points and quantity.
			tf_locked.Visible = _data.IsLocked && _data.IsAvailable;
			tf_points.Visible = !_data.IsLocked && _data.IsAvailable;
			tf_quantity.Visible = !_data.IsLocked && _data.IsAvailable;
			tf_timer.Visible = false;
			mc_ico_clock.Visible = false;
			mc_ico_lock.Visible = false;
			tf_available_in.Visible = false;
			mc_task_Image.Visible = true;
			if(_data.IsMyActiveTask)
			{
				UserInterface.Utilities.Colorize.Tint(bounds, (uint)0x48974F, 1f);
			} 
			// The avatar branch is tested before availability, so an avatar hides the countdown
			// even for an unavailable task, and its blue tint replaces the green active tint.
			if(_data.Avatar != null && _data.Avatar != "" && SlotIndex == -1 ) 
			{
				UserInterface.Utilities.Colorize.Tint(bounds, (uint)0xA0C3FF, 1f);
				mc_task_Image.Img = _data.Avatar;
			}
			else if(!_data.IsAvailable)
			{
				mc_task_Image.Visible = false;
				mc_ico_clock.Visible = true;
				tf_timer.Visible = true;
				tf_available_in.Visible = true;

				UpdateTimer();
			}
			else 
			{
				if(_data.IsLocked)
				{
					mc_task_Image.Img = _data.Image;
					mc_ico_lock.Visible = true;
				}
				else
				{
					mc_task_Image.Img = _data.Image;
				}
			}
			
			// Runs after every branch, so the image is resized even when hidden.
			ScaleImage();
		}
		
		void ScaleImage()
		{
			// Fixes the width at 30 and scales height to match, then centres it: X = 100 - 15 =
			// 85.
			mc_task_Image.Width = 30;
			mc_task_Image.ScaleY = mc_task_Image.ScaleX;
			mc_task_Image.X = bounds.X + bounds.Width * 0.5f - mc_task_Image.Width * 0.5f;
			mc_task_Image.Y = bounds.Y + bounds.Height * 0.5f - mc_task_Image.Height * 0.5f;
		}
		
		public void UpdateTimer()
		{
			Time timePerRun;
			// Localised day, hour, minute and second abbreviations, in the order passed to
			// FormatTime.
			string [] timeStrings = {"menu.common_time_label_day_abbr".LocString(false), "menu.common_time_label_hour_abbr".LocString(false), "menu.common_time_label_minute_abbr".LocString(false), "menu.common_time_label_second_abbr".LocString(false)};

			if(_data != null && !_data.IsAvailable)
			{
				// Converts the TimeSpan to Time through milliseconds as a float.
				timePerRun = Time.FromMilliseconds((float)_data.TimeUntilAvailable.TotalMilliseconds);
				tf_timer.Text = TextUtilities.FormatTime(timePerRun, timeStrings, true);
			}
		}
	}
}

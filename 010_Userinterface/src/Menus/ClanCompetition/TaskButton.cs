/*
 * Shows one clan competition task as a 200 by 200 tile whose contents follow the state of the
 * TaskVO assigned to VO. The constructor and Init build every child once. Assigning VO then runs
 * SetContent, which tints the background and switches which icons and labels are visible for an
 * empty, active or inactive slot. UpdateTimer can be called again from outside to refresh only the
 * countdown text.
 */
using System;
using Game.Utils;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Bridges.ClanCompetition;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.ClanCompetition
{
	public class TaskButton : Sprite
	{
		private TaskVO _vo;
		/// <summary>
		/// Setting VO redraws the tile at once. Assigning null keeps whatever the tile showed
		/// before, because SetContent returns early.
		/// </summary>
		public TaskVO VO {
			get { return _vo; }
			set
			{
				_vo = value;
				SetContent();
			}
		}

		private BitmapBase mc_task_image;
		private BitmapBase mc_ico_clock;
		private BitmapBase mc_ico_lock;

		private TextBase tf_points;
		private TextBase tf_locked;
		private TextBase tf_quantity;
		private TextBase tf_timer;

		private Sprite bounds;

		public TaskButton()
		{
			// Gray, half-transparent 200 by 200 background. Init sizes and places the other
			// children from its width and height, so it must exist before Init runs.
			bounds = new Sprite();
			bounds.Name = "bounds";
			bounds.Graphics.BeginFill(0x838383);
			bounds.Graphics.DrawRect(0, 0, 200, 200);
			bounds.Graphics.EndFill();
			bounds.Alpha = 0.5f;
			AddChild(bounds);

			Init();

		}

		/// <summary>
		/// Children are added in this order, so the texts are drawn above the icons and the task
		/// image.
		/// </summary>
		private void Init()
		{
			mc_task_image = new BitmapBase();
			AddChild(mc_task_image);

			mc_ico_clock = new BitmapBase();
			mc_ico_clock.Img = common.icn_timer;
			AddChild(mc_ico_clock);
			// Setting Width and then copying ScaleX into ScaleY scales the icon to the tile width
			// while keeping its aspect ratio.
			mc_ico_clock.Width = bounds.Width;
			mc_ico_clock.ScaleY = mc_ico_clock.ScaleX;

			mc_ico_lock = new BitmapBase();
			mc_ico_lock.Alpha = 0.5f;
			mc_ico_lock.Img = common.icon_lock;
			AddChild(mc_ico_lock);
			mc_ico_lock.Width = bounds.Width;
			mc_ico_lock.ScaleY = mc_ico_lock.ScaleX;

			tf_quantity = new TextBase();
			tf_quantity.Name = "tf_quantity";
			tf_quantity.FontName = "rajdhani_semibold";
			tf_quantity.FontSize = 50;
			tf_quantity.TextColor = 0xEAECF6;
			tf_quantity.Width = bounds.Width;
			tf_quantity.Filters = new Filter[] { new DropShadowFilter(4, (float)Math.PI / 4, 1, false) };
			tf_quantity.Align = TextFormatAlign.Center;
			AddChild(tf_quantity);

			tf_timer = new TextBase();
			tf_timer.Name = "tf_timer";
			tf_timer.FontName = "rajdhani_semibold";
			tf_timer.FontSize = 50;
			tf_timer.TextColor = 0xEAECF6;
			tf_timer.Width = bounds.Width;
			tf_timer.Filters = new Filter[] { new DropShadowFilter(4, (float)Math.PI / 4, 1, false) };
			tf_timer.Align = TextFormatAlign.Center;
			tf_timer.Text = "test";
			AddChild(tf_timer);
			// Centers the timer vertically from the height of the text it holds now: 100 -
			// TextHeight * 0.5.
			tf_timer.Y = bounds.Y + bounds.Height * 0.5f - tf_timer.TextHeight * 0.5f;

			tf_points = new TextBase();
			tf_points.Name = "tf_points";
			tf_points.FontName = "rajdhani_semibold";
			tf_points.FontSize = 50;
			tf_points.TextColor = 0xEAECF6;
			tf_points.Width = bounds.Width;
			tf_points.Align = TextFormatAlign.Center;
			tf_points.Filters = new Filter[] { new DropShadowFilter(4, (float)Math.PI / 4, 1, false) };
			tf_points.Text = "test";
			AddChild(tf_points);
			// Places the points label flush with the bottom edge of the tile.
			tf_points.Y = bounds.Y + bounds.Height - tf_points.TextHeight;

			tf_locked = new TextBase();
			tf_locked.Name = "tf_locked";
			tf_locked.FontName = "rajdhani_semibold";
			tf_locked.FontSize = 50;
			tf_locked.TextColor = 0xFF0000;
			tf_locked.Width = bounds.Width - 60;
			tf_locked.Filters = new Filter[] { new DropShadowFilter(4, (float)Math.PI / 4, 1, false) };
			tf_locked.Align = TextFormatAlign.Center;
			AddChild(tf_locked);
			// The label is 60 narrower than the tile, so this centers it: 0 + 100 - 140 * 0.5 =
			// 30.
			tf_locked.X = bounds.X + bounds.Width * 0.5f - tf_locked.Width * 0.5f;
			tf_locked.Y = bounds.Height * 0.5f - tf_locked.TextHeight * 0.5f;
		}

		private void SetContent()
		{
			if (_vo == null)
			{
				return;
			}
			// The states are checked in this order, so an active task never shows the lock even if
			// IsLocked is also set.
			if (_vo.IsEmpty)
			{
				bounds.Tint(0x838383);
				// An empty slot shows only the clock icon and the countdown.
				mc_ico_clock.Visible = true;
				mc_ico_lock.Visible = false;
				mc_task_image.Visible = false;
				tf_timer.Visible = true;
				tf_quantity.Visible = false;
				tf_points.Visible = false;
				tf_locked.Visible = false;
				UpdateTimer();
			}else if (_vo.IsActive)
			{
				// Active tasks are green when IsMine is true and light blue otherwise.
				bounds.Tint(_vo.IsMine ? 0x48974Fu : 0xA0C3FFu);
				mc_ico_clock.Visible = false;
				mc_ico_lock.Visible = false;
				mc_task_image.Visible = true;
				tf_timer.Visible = true;
				tf_quantity.Visible = true;
				tf_points.Visible = true;
				tf_locked.Visible = false;
				mc_task_image.Img = _vo.Image;
				tf_quantity.Text = string.Format("x{0}", _vo.Quantity);
				tf_points.Text = LocStringExtensions.LocString("menu.NUM_POINTS", _vo.Points);
				UpdateTimer();
				ScaleImage();
			}else
			{
				// For an inactive task, a locked one shows the lock icon and unlock-level text
				// instead of quantity and points. The timer stays hidden either way.
				bounds.Tint(0x838383);
				mc_ico_clock.Visible = false;
				mc_ico_lock.Visible = _vo.IsLocked;
				mc_task_image.Visible = true;
				tf_timer.Visible = false;
				tf_quantity.Visible = !_vo.IsLocked;
				tf_points.Visible = !_vo.IsLocked;
				tf_locked.Visible = _vo.IsLocked;
				mc_task_image.Img = _vo.Image;
				tf_quantity.Text = string.Format("x{0}", _vo.Quantity);
				tf_points.Text = string.Format("{0} points", _vo.Points);
				tf_locked.Text = LocStringExtensions.LocString("menu.LOCK_LEVEL", _vo.UnlockLevel);
				ScaleImage();
			}
		}

		/// <summary>
		/// Fits the task image to 30 wide with its aspect ratio kept, then centers it in the tile.
		/// For example, a 60 by 40 image becomes 30 by 20 at X = 100 - 15 = 85 and Y = 100 - 10 =
		/// 90.
		/// </summary>
		private void ScaleImage()
		{
			mc_task_image.Width = 30;
			mc_task_image.ScaleY = mc_task_image.ScaleX;
			mc_task_image.X = bounds.X + bounds.Width * 0.5f - mc_task_image.Width * 0.5f;
			mc_task_image.Y = bounds.Y + bounds.Height * 0.5f - mc_task_image.Height * 0.5f;
		}

		/// <summary>
		/// Public so the countdown can be refreshed without rebuilding the tile. It does nothing
		/// until a VO is set.
		/// </summary>
		public void UpdateTimer()
		{
			if(_vo != null) {
				tf_timer.Text = TextUtilities.FormatTime(_vo.TimeLeft);
			}
		}
	}
}

/*
 * Renders one chat message row: a tinted background, a narrow side strip, a user-name line, an
 * elapsed-time line and a wrapping message body. RefreshDisplay reads ItemVO and lays the row out
 * according to the message type. Each row's height follows the height of its wrapped text.
 * UpdateTime is meant to be driven once per frame with elapsed milliseconds, so the "ago" label
 * gets rebuilt roughly every ten seconds.
 */
using EngineOnline;
using Game.Social;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using System.Linq;
using UserInterface.Bridges.Chat.VO;
using UserInterface.Controls;
using UserInterface.Menus.Chat;
using UserInterface.Utilities;

namespace UserInterface.Menus.Chat.Controls
{
	public class ChatItem : Sprite
	{
		private Sprite mc_background;
		private TextBase tf_chatTime;
		private TextBase tf_userName;
		private TextBase tf_chatText;
		/// <summary>
		/// Narrow strip at the left edge, shown only for social notices; RefreshDisplay stretches
		/// it to the background height.
		/// </summary>
		private Sprite mc_itemNameBg;

		public UserInterface.Bridges.Chat.VO.ChatMessageVO ItemVO { get; set; }

		private const int REFRESH_TIMEOUT_MS = 10000;
		/// <summary>
		/// Milliseconds accumulated since the last refresh; RefreshDisplay resets it only when
		/// ItemVO is set.
		/// </summary>
		private int refreshTimeout;

		public ChatItem()
		{
			mc_background = Draw.DrawRectangleWithOutline(0, 0, 1884, 85, 0x55445482, 0, 1, true, null);
			mc_background.Name = "mc_background";
			AddChild(mc_background);

			mc_itemNameBg = Draw.DrawRectangle(0, 0, 8, 85, 0x445482, null);
			Draw.DrawRectangle(0, 50, 8, 3, 0xA1BFFE, mc_itemNameBg);
			mc_itemNameBg.Name = "mc_highlight";
			AddChild(mc_itemNameBg);



			tf_userName = new TextBase();
			tf_userName.Name = "tf_userName";
			tf_userName.FontName = "Roboto";
			tf_userName.FontSize = 30;
			tf_userName.TextColor = 0x8892C8;
			tf_userName.X = 20;
			tf_userName.Y = 5;
			tf_userName.Width = 500;
			tf_userName.Align = TextFormatAlign.Left;
			AddChild(tf_userName);



			tf_chatTime = new TextBase();
			tf_chatTime.Name = "tf_chatTime";
			tf_chatTime.FontName = "Roboto";
			tf_chatTime.FontSize = 30;
			tf_chatTime.TextColor = 0x8892C8;
			tf_chatTime.X = 50;
			tf_chatTime.Y = 45;
			tf_chatTime.Width = 250;
			tf_chatTime.Align = TextFormatAlign.Left;
			AddChild(tf_chatTime);



			tf_chatText = new TextBase();
			tf_chatText.Name = "tf_chatText";
			tf_chatText.FontName = "Roboto";
			tf_chatText.FontSize = 30;
			tf_chatText.TextColor = 0xEAECF6;

			tf_chatText.Y = 2;
			tf_chatText.Width = 1640;
			tf_chatText.Align = TextFormatAlign.Left;
			tf_chatText.Multiline = true;
			tf_chatText.AntiSpillType = AntiSpillType.None;
			tf_chatText.Multiline = true;
			AddChild(tf_chatText);
		}

		/// <summary>
		/// With ItemVO still null the counter is never reset, so once past the limit every later
		/// call refreshes again.
		/// </summary>
		internal void UpdateTime(int dt)
		{
			refreshTimeout += dt;
			if (refreshTimeout > REFRESH_TIMEOUT_MS)
			{
				RefreshDisplay();
			}
		}

		/// <summary>
		/// Picks the two coarsest units: 90 minutes gives "1h 30mn", exactly 2 hours gives "2h", 12
		/// minutes 40 seconds gives "12mn", and 45 seconds gives "45s".
		/// </summary>
		private static string GetTimeDisplay(TimeSpan duration)
		{
			// TotalHours is truncated, so a gap of 25 hours reads "25h" rather than rolling into
			// days.
			int hours = (int)duration.TotalHours;
			if (hours > 0)
			{
				if (duration.Minutes > 0)
					return $"{hours}h {duration.Minutes}mn";
				else
					return $"{hours}h";
			}
			else
			{
				if (duration.Minutes > 0)
				{
					return $"{duration.Minutes}mn";
				}
				else
				{
					return $"{duration.Seconds}s";
				}
			}
		}

		/// <summary>
		/// The isDeveloper flag only affects the default branch.
		/// </summary>
		public void RefreshDisplay(bool isDeveloper = false)
		{
			if (ItemVO != null)
			{
				refreshTimeout = 0;
				TimeSpan timeElapsed = DateTime.UtcNow - ItemVO.network.DateSent.UtcDateTime;

				string dif = GetTimeDisplay(timeElapsed) + " ago...";
				// Resets the height first, so a SystemNotice, which does no layout of its own,
				// ends at 85 with the text fields unchanged from their last state.
				mc_background.Height = 85;

				switch ((ChatMessageType)ItemVO.Type)
				{
					case ChatMessageType.RegularChat:
						tf_chatTime.Text = dif;

						// The body starts 15 pixels past whichever header line ends further right.
						// For example, a name 200 wide at X 20 ends at 220, and a time 150 wide at
						// X 50 ends at 200, so the body sits at X 235.
						tf_chatText.X = Math.Max(tf_chatTime.X + tf_chatTime.TextWidth, tf_userName.X + tf_userName.TextWidth) + 15;
						tf_chatText.PlainText = ItemVO.Message;
						// Grows the background to hold the wrapped body plus the time line, with
						// 14 pixels of padding.
						mc_background.Height = tf_chatText.TextHeight + tf_chatTime.TextHeight + 14;

						mc_itemNameBg.Visible = false;
						tf_userName.Visible = true;
						tf_chatTime.Visible = true;
						tf_chatText.Visible = true;
						break;
					case ChatMessageType.SocialNotice:
						// Social notices put the elapsed time in the name field. The time field is
						// emptied so its zero width does not push the body right.
						tf_userName.Text = dif;
						tf_chatTime.Text = "";

						tf_chatText.X = Math.Max(tf_chatTime.X + tf_chatTime.TextWidth, tf_userName.X + tf_userName.TextWidth) + 15;
						tf_chatText.PlainText = ItemVO.Message;
						mc_background.Height = tf_chatText.TextHeight + tf_chatTime.TextHeight + 14;

						mc_itemNameBg.Visible = true;
						tf_userName.Visible = true;
						tf_chatTime.Visible = false;
						tf_chatText.Visible = true;
						break;
					case ChatMessageType.SystemNotice:
						break;
					default:
						// Writes the current message with a "!!-" prefix back into the network
						// message before it is shown.
						if(isDeveloper)
							ItemVO.network.Message = "!!-" + ItemVO.Message;

						tf_chatTime.Text = dif;
						tf_chatText.X = Math.Max(tf_chatTime.X + tf_chatTime.TextWidth, tf_userName.X + tf_userName.TextWidth) + 15;
						tf_chatText.PlainText = ItemVO.Message;
						mc_background.Height = tf_chatText.TextHeight + tf_chatTime.TextHeight + 14;

						mc_itemNameBg.Visible = false;
						tf_userName.Visible = true;
						tf_chatTime.Visible = true;
						tf_chatText.Visible = true;
						break;

				}
				// Keeps the side strip as tall as the resized row.
				mc_itemNameBg.Height = mc_background.Height;
				// The clickable area follows the background, so taps cover the whole row and not
				// just the text.
				HitRect = mc_background.GetBounds(this);
			}
		}
		public override Rectangle UpdateLocalBounds()
		{
			HitRect = mc_background.GetBounds(this);
			return HitRect;
		}
	}
}

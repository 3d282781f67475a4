/*
 * Builds a compact chat badge at the right edge: a frame, a tinted shadow copy of the chat icon,
 * the icon itself, and username and message text fields placed inside the hidden mc_content
 * container. Listeners are added and removed in matching pairs, and lifting a touch pushes the
 * full Chat menu onto the root menu stack. SetPosition either anchors the badge to the top of the
 * viewport or places it at a fixed height. A debug routine shows random sample lines and
 * reschedules itself through a tween for as long as the control stays visible.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;
namespace UserInterface.Menus.Social
{
	[GenerateReactiveProperties]
	public class MinimizedChat : ContainerBase
	{
		/// <summary>
		/// The setter replaces only the field; the bitmap that Init already added as a child stays
		/// on display.
		/// </summary>
		public BitmapBase ChatIconAsset
		{
			get
			{
				return mc_chatIcon;
			}
			set
			{
				mc_chatIcon = value;
			}
		}

		private TweenMax tween_chat;

		private TextBase tf_username;

		private TextBase tf_chat;

		private BitmapBase mc_chatFrame;

		private BitmapBase mc_chatIcon;

		private const int MINIMIZED_NAME_CHAT_MAX_CHARS = 16;

		private const int MINIMIZED_MSG_CHAT_MAX_CHARS = 24;

		protected override void Init()
		{
			base.Init();
			mc_chatFrame = new BitmapBase(Assets.chat.main_frame_chat);
			mc_chatFrame.Name = "mc_chatFrame";
			mc_chatFrame.MouseChildren = (mc_chatFrame.MouseEnabled = false);
			// Right-aligns the frame to the master's right edge, letting it overhang by 2 units.
			mc_chatFrame.X = Global.Master.Right - mc_chatFrame.Width + 2f;
			mc_chatFrame.Y = 0f;
			// The frame starts almost, but not fully, transparent.
			mc_chatFrame.Alpha = 1E-05f;
			AddChild(mc_chatFrame);
			// The shadow is the same icon at the same position, scaled about 7.5% wider and 10%
			// taller and then tinted; it is added before the real icon so it is drawn behind it.
			BitmapBase bitmapBase = new BitmapBase(Assets.chat.icon_chat);
			bitmapBase.Name = "icon_chatShadow";
			bitmapBase.Center();
			bitmapBase.X = Global.Master.Right - 90f;
			bitmapBase.Y = 54f;
			bitmapBase.ScaleX = 1.075f;
			bitmapBase.ScaleY = 1.10f;
			UserInterface.Utilities.Colorize.Tint(bitmapBase, 0, 100);
			AddChild(bitmapBase);
			mc_chatIcon = new BitmapBase(Assets.chat.icon_chat);
			mc_chatIcon.Name = "icon_chat";
			mc_chatIcon.Center();
			mc_chatIcon.X = Global.Master.Right - 90f;
			mc_chatIcon.Y = 54f;
			AddChild(mc_chatIcon);
			tf_chat = new TextBase();
			tf_chat.Name = "tf_chat";
			tf_chat.FontName = "Roboto";
			tf_chat.FontSize = 25;
			tf_chat.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
			tf_chat.TextColor = 15396086u;
			tf_chat.IsUpperCase = false;
			tf_chat.Width = 650f;
			tf_chat.X = 1224f;
			tf_chat.Y = 48f;
			// Both text fields go into mc_content, which is added and then hidden, so only the
			// frame and icons show at first.
			mc_content.AddChild(tf_chat);
			tf_username = new TextBase();
			tf_username.Name = "tf_username";
			tf_username.FontName = "Roboto";
			tf_username.FontSize = 25;
			tf_username.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
			tf_username.TextColor = 15396086u;
			tf_username.IsUpperCase = false;
			tf_username.Width = 200f;
			tf_username.X = 0f;
			tf_username.Y = 48f;
			mc_content.AddChild(tf_username);
			AddChild(mc_content);
			mc_content.Visible = false;
			SetPosition();
			// The hit area is set to the icon's bounds, measured in this control's own
			// coordinates.
			base.HitRect = mc_chatIcon.GetBounds(this);
			Alpha = 1f;
		}

		protected override void Destroy()
		{
			base.Destroy();
		}

		protected override void RegisterEventListeners()
		{
			base.RegisterEventListeners();
			base.TouchEnd += TouchEndHandler;
			Root.GlobalEventDispatcher.DebugChanged += DebugChangedHandler;
		}

		protected override void UnregisterEventListeners()
		{
			base.UnregisterEventListeners();
			base.TouchEnd -= TouchEndHandler;
			Root.GlobalEventDispatcher.DebugChanged -= DebugChangedHandler;
		}

		private void TouchEndHandler(object sender, TouchEventArgs touchEvent)
		{
			// Every touch end opens Chat, without checking where the touch ended.
			Root.MenuStack.Push(typeof(Chat));
		}

		private void DebugChangedHandler(Ixtarex.Engine.UI.Flash.Events.EventDispatcher sender, Ixtarex.Engine.UI.Flash.Events.Event e)
		{
		}

		public void SetPosition(bool anchorToViewport = false, float padding = 110f)
		{
			if (anchorToViewport)
			{
				Anchor(VerticalAnchor.Top, padding);
				return;
			}
			// Clearing the vertical anchor keeps a previous Anchor call from overriding the fixed
			// Y; for example, the default padding places the badge at Y = 110.
			VAnchor = VerticalAnchor.None;
			Y = padding;
		}

		private void DebugRefreshChatMessage()
		{
			List<string> list = new List<string>();
			// Each line wraps the speaker in a Font tag whose colour is written as six uppercase
			// hex digits.
			list.Add("<Font color='#" + (8950472u).ToString("X6") + "'>Game Master:</Font> Next patch will be on 23th");
			list.Add("<Font color='#" + (8950472u).ToString("X6") + "'>Jordan:</Font> Did you clear Scenario 6?");
			list.Add("<Font color='#" + (8950472u).ToString("X6") + "'>Morgan:</Font> No way! mushroom again?");
			list.Add("<Font color='#" + (8950472u).ToString("X6") + "'>Casey:</Font> How can I get a 6 star champion?");
			list.Add("<Font color='#" + (8950472u).ToString("X6") + "'>Taylor:</Font> Use cheat menu!");
			System.Random random = new System.Random();
			// Random.Next's upper bound is exclusive, so the index ranges from 0 to Count - 1.
			tf_chat.Text = list[random.Next(0, list.Count)];
			mc_chatFrame.Alpha = 1E-05f;
			tf_chat.Alpha = 1E-05f;
			tf_chat.Visible = true;
			// The handler calls the method again only while the control is visible, so the cycle
			// stops once it is hidden.
			TweenDelegate onCompleteHandler = delegate(ITween tween, object param)
			{
				if (base.Visible)
				{
					DebugRefreshChatMessage();
				}
			};
			// Fades the message from near zero to full opacity over 300, after a random delay of
			// 300 to 1499.
			TweenMax.To(tf_chat, 300, new
			{
				delay = random.Next(300, 1500),
				alpha = 1
			});
			// The previous timer is killed first so that at most one pending tween_chat exists.
			if (tween_chat != null)
			{
				tween_chat.Kill();
			}
			// This tween animates no property; it only waits a random 4000 to 19999 and then runs
			// the completion handler.
			tween_chat = TweenMax.To(this, random.Next(4000, 20000), new
			{
				onComplete = onCompleteHandler
			});
		}
	}
}

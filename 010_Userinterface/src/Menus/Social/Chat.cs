/*
 * A full-screen chat popup that draws its own framed background, an input box with a placeholder
 * label, send and close buttons, a scrolling message list and a scroll indicator. Base
 * registration looks up the signed-in user's social component, and focused registration wires the
 * UI events and attaches to the player's clan chat, so base registration has to run first. Chat
 * switching always leaves the old chat, unsubscribing and calling Exit, before it enters the new
 * one, replays its stored messages and subscribes for live ones. The IFastAccess members read and
 * write the fields by numeric token.
 */
using System;
using System.Collections.Generic;
using EngineOnline.Engine;
using Game.Data.Extensions;
using Game.Social;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using UserInterface.Controls;
using UserInterface.Menus.Chat.Controls;
using UserInterface.Menus.Inventory.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Social
{
	public class Chat : PopUpMenu, IFastAccess
	{
		/// <summary>
		/// Set in RegisterBaseListeners and cleared in UnregisterBaseListeners; the focused
		/// listener methods dereference it, so they depend on base registration having already run.
		/// </summary>
		private GameSocialComponent _social;
		/// <summary>
		/// The chat currently entered; only _SetChat assigns it, so at most one chat is entered at
		/// a time.
		/// </summary>
		private GameSocialComponent.ChatInfo _chat;
		private Sprite mc_background;
		private Sprite mc_inputBg;
		private SimpleScrollIndicator mc_scrollIndicator;
		private ChatItemList list_chatItems;
		private FancyButton btn_close;
		private FancyButton btn_channel;
		private FancyButton btn_send;
		private TextBase tf_title;
		private TextBase tf_inputLabel;
		private TextBase tf_input;

		/// <summary>
		/// Added to the Y of the input box, the label, the send button and the list viewport
		/// height; e.g. the input background sits at 900 + 118 = 1018. DeviceKeyboardWillHide
		/// recomputes the same sums, so both places must change together.
		/// </summary>
		private int bottomOffset = 118;
		public Chat()
		{
			Name = "menu_chat";
			TitleStrId = "menu.chat_title";
		}

		/// <summary>
		/// Builds the whole display tree under mc_content once; the event handlers are attached
		/// later, in RegisterFocusedListeners.
		/// </summary>
		protected override void Init()
		{
			base.Init();

			mc_background = new Sprite {Name = "mc_background"};
			Sprite mc_bg = new Sprite {Name = "mc_bg"};
			// The backdrop spans 1984 x 1080, the same extent the border lines and corner strips
			// below are laid out against.
			Draw.DrawRectangleWithOutline(0, 0, 1984, 1080, 3425252178, 0, 0, true, mc_bg);
			mc_background.AddChild(mc_bg);
			BitmapBase mc_bgTop = new BitmapBase(Assets.chat.chat_banner) {Name = "mc_bgTop", Height = 176};
			mc_background.AddChild(mc_bgTop);
			BitmapBase mc_bgBottom = new BitmapBase(Assets.chat.chat_bottom) {Name = "mc_bgBottom"};
			mc_bgBottom.Y = 974;
			mc_background.AddChild(mc_bgBottom);
			BitmapBase mc_separator = new BitmapBase(Assets.chat.chat_separator) {Name = "mc_separator"};
			mc_separator.X = 4;
			mc_separator.Y = 176;
			mc_background.AddChild(mc_separator);

			mc_background.AddChild(DrawLine(0, 0, 1984, 4, 4362928, "mc_lineTop"));
			mc_background.AddChild(DrawLine(0, 1080, 1984, 4, 4362928, "mc_lineTop"));

			// The 256 x 4 gradient strips are rotated 90 degrees at the top corners and 270 at the
			// bottom ones, so they run vertically along the side edges.
			mc_background.AddChild(DrawBitmapLine(4, 4, 256, 4, 90, 4362928, "mc_edgeLeftTop"));
			mc_background.AddChild(DrawBitmapLine(1984, 4, 256, 4, 90, 4362928, "mc_edgeRight"));

			mc_background.AddChild(DrawBitmapLine(0, 1080, 256, 4, 270, 4362928, "mc_edgeLeftBottom"));
			mc_background.AddChild(DrawBitmapLine(1980, 1080, 256, 4, 270, 4362928, "mc_edgeRightBottom"));

			mc_background.X = 32;
			mc_background.Y = 35;
			// The whole background layer ignores pointer input, so it never captures touches meant
			// for the controls added after it.
			mc_background.MouseChildren = false;
			mc_background.MouseEnabled = false;
			mc_content.AddChild(mc_background);

			mc_inputBg = Draw.DrawRectangle(0, 0, 1584, 90, 16777215);
			mc_inputBg.Name = "mc_inputBg";
			mc_inputBg.MouseChildren = false;
			mc_inputBg.MouseEnabled = false;
			mc_inputBg.X = 75;
			// The input background is 90 px tall; tf_input sits 25 px and the label 38 px below
			// its top.
			mc_inputBg.Y = 900 + bottomOffset;
			mc_content.AddChild(mc_inputBg);

			tf_title = new TextBase
			{
				Name = "tf_title",
				FontName = "rajdhani_semibold",
				FontSize = 50,
				TextColor = 8950472,
				Align = TextFormatAlign.LEFT,
				X = 95,
				Y = 120,
				Width = 400,
				Text = "Chat",
			};
			mc_content.AddChild(tf_title);

			// An editable field capped at 1000 characters; its text drives the placeholder and the
			// send button through the input handlers.
			tf_input = new TextBase
			{
				Name = "tf_input",
				FontName = "Roboto",
				FontSize = 30,
				TextColor = 3814706,
				TextfieldType = TextfieldType.Input,
				Align = TextFormatAlign.LEFT,
				X = 105,
				Y = 925 + bottomOffset,
				Width = 1500,
				Height = 39,
				MaxChars = 1000,
			};
			mc_content.AddChild(tf_input);

			// The placeholder drawn over tf_input. Mouse input is disabled so taps reach the input
			// field; MakeChatAvailable sets its text, and the input handlers toggle its
			// visibility.
			tf_inputLabel = new TextBase
			{
				Name = "tf_inputLabel",
				MouseEnabled = false,
				X = 105,
				Y = 938 + bottomOffset,
				Width = 1500,
				TextColor = 9474192,
				FontName = "Roboto",
				FontSize = 30,
				Align = TextFormatAlign.LEFT
			};
			mc_content.AddChild(tf_inputLabel);


			btn_send = MenuUtils.CreateDefaultNineSliceButton(300, 80, "menu.chat_send");
			btn_send.Name = "btn_send";
			btn_send.X = 1700;
			btn_send.Y = 903 + bottomOffset;
			mc_content.AddChild(btn_send);

			//chat list
			var maskRect = new Rectangle(0, 0, 1900, 664 + bottomOffset); //for the scroll list behavior
			list_chatItems = new ChatItemList(ListStrategies.TopAligned, typeof(ChatItem), maskRect, maskRect);
			list_chatItems.Name = "list_chatItems";
			list_chatItems.X = 75;
			list_chatItems.Y = 230;
			// The display mask starts 16 px above the list origin and is 676 + 118 = 794 tall, so
			// it covers Y from -16 to 778 in list coordinates.
			list_chatItems.AddMask(new Rectangle(0, -16, 1900, 676 + bottomOffset));
			mc_content.AddChild(list_chatItems);

			//scrollBar
			mc_scrollIndicator = new SimpleScrollIndicator(8, 9);
			mc_scrollIndicator.Name = "mc_scrollIndicator";
			// The track height follows maskRect, so the thumb's travel matches the list viewport.
			mc_scrollIndicator.Track = Draw.DrawRectangle(0, 0, 8, maskRect.Height - 2, 2172733);
			mc_scrollIndicator.Thumb = new BitmapBase(Assets.chat.scrolling01);
			mc_scrollIndicator.MouseChildren = false;
			mc_scrollIndicator.MouseEnabled = false;
			mc_scrollIndicator.X = 1976;
			mc_scrollIndicator.Y = 224;
			mc_scrollIndicator.FixesThumbHeight = true;
			mc_content.AddChild(mc_scrollIndicator);

			//Buttons
			btn_close = MenuUtils.CreateBitmapButton(100, 100, Assets.chat.button_close);
			btn_close.Name = "btn_close";
			btn_close.X = 1900;
			btn_close.Y = 95;

			mc_content.AddChild(btn_close);

			btn_channel = MenuUtils.CreateBitmapButton(300, 80, Assets.chat.btn_large_blue, "Channel 103");
			btn_channel.Name = "btn_channel";
			btn_channel.X = 1715;
			btn_channel.Y = 1065;

			// Turned off because OnPush runs its own fade-and-slide tween.
			UseDefaultAnimation = false;
		}


		protected override void RegisterBaseListeners()
		{
			base.RegisterBaseListeners();
			// The component is looked up by the authenticated FedId each time base listeners
			// register, and dropped again on unregister.
			_social = Root.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);
		}
		protected override void UnregisterBaseListeners()
		{
			_social = null;
			base.UnregisterBaseListeners();
		}
		/// <summary>
		/// _CheckChat runs once right away to attach to the current clan chat, and again on every
		/// clan refresh, so a change in clan switches the chat shown.
		/// </summary>
		protected override void RegisterFocusedListeners()
		{
			base.RegisterFocusedListeners();

			list_chatItems.ItemData += ChatItemDataHandler;
			list_chatItems.ItemTap += ChatItemTapHandler;
			list_chatItems.Scroll += ChatItemsScrollHandler;
			btn_send.TouchEnd += SendTouchEndHandler;
			btn_close.TouchEnd += CloseBtnTouchEnd;

			tf_input.FocusIn += InputTextFocusInHandler;
			tf_input.FocusOut += InputTextFocusOutHandler;
			tf_input.TextChanged += InputTextChangedHandler;

			_social.OnClansRefreshed += _CheckChat;
			_CheckChat();
		}
		protected override void UnregisterFocusedListeners()
		{
			// The refresh subscription is removed before _SetChat(null), so a late clan refresh
			// cannot re-enter the chat after it has been left.
			_social.OnClansRefreshed -= _CheckChat;
			_SetChat(null);
			
			list_chatItems.ItemData -= ChatItemDataHandler;
			list_chatItems.ItemTap -= ChatItemTapHandler;
			list_chatItems.Scroll -= ChatItemsScrollHandler;
			btn_send.TouchEnd -= SendTouchEndHandler;
			btn_close.TouchEnd -= CloseBtnTouchEnd;
			tf_input.FocusIn -= InputTextFocusInHandler;
			tf_input.FocusOut -= InputTextFocusOutHandler;
			tf_input.TextChanged -= InputTextChangedHandler;
			base.UnregisterFocusedListeners();
		}
		#region CHAT
		private void _CheckChat()
		{
			_SetChat(_social.PlayerClanChat);
		}
		/// <summary>
		/// The same chat, including null to null, is a no-op, so repeated clan refreshes never
		/// re-enter a chat or replay its history. _JoinChat contains no await, so the whole switch
		/// finishes before this method returns.
		/// </summary>
		private async void _SetChat(GameSocialComponent.ChatInfo chat)
		{
			if (_chat != chat)
			{
				_LeaveChat();
				_chat = chat;
				await _JoinChat();
			}
		}

		private void _LeaveChat()
		{
			if (_chat != null)
			{
				// The handler is detached before Exit, so no message from the old chat reaches
				// _OnNewMessage after the switch.
				_chat.OnNewMessage -= _OnNewMessage;
				_chat.Exit();
			}
		}
		/// <summary>
		/// Enter comes first, then the stored Messages are replayed, and only then is OnNewMessage
		/// subscribed, so the backlog prints before the live messages.
		/// </summary>
		private async System.Threading.Tasks.Task _JoinChat()
		{
			if (_chat != null)
			{
				_chat.Enter();
				_chat.Messages.ForEach(m => _OnNewMessage(m));
				_chat.OnNewMessage += _OnNewMessage;
			}

		}

		/// <summary>
		/// Writes each message to the console, tagged [CHAT] with its time. Text and emote messages
		/// print their text. A token request prints the sender's nickname, the amount and the token
		/// name, which is blank when the id does not resolve to a token. Event data prints its own
		/// text, and any other data prints data.Text. Message types outside these branches print
		/// nothing.
		/// </summary>
		private void _OnNewMessage(GameSocialComponent.BaseChatMessage message)
		{
			if (message is GameSocialComponent.TextChatMessage text)
			{
				Console.WriteLine($"[CHAT] {message.Time.ToDebug()} {text.Text}");
			}
			else if (message is GameSocialComponent.EmoteChatMessage emote)
			{
				Console.WriteLine($"[CHAT] {message.Time.ToDebug()} {emote.Text}");
			}
			else if (message is GameSocialComponent.DataChatMessage data)
			{
				if (data.Data is GameSocialComponent.ClanTokenRequestData tokenRequestData)
				{
					Console.WriteLine($"[CHAT] {message.Time.ToDebug()} {message.Message.Sender.Nickname} requests {tokenRequestData.amountRequested}x{tokenRequestData.tokenId.ToToken()?.Name}.");
				}
				else if (data.Data is GameSocialComponent.ChatEventData eventData)
				{
					Console.WriteLine($"[CHAT] {message.Time.ToDebug()} {eventData.Text}");
				}
				else
				{
					Console.WriteLine($"[CHAT] {message.Time.ToDebug()} {data.Text}");
				}
			}
			
		}
		#endregion
		/// <summary>
		/// Acts only when the enabled state actually changes. Send stays disabled while the input
		/// is empty even when enabling; e.g. enabling with no text leaves only the input and the
		/// label updated.
		/// </summary>
		private void MakeChatAvailable(bool enabled)
		{
			if (tf_input.MouseEnabled != enabled)
			{
				tf_input.MouseEnabled = enabled;
				tf_inputLabel.Text = enabled ? "Type your text here" : "Not connected !";
				btn_send.MouseEnabled = enabled && tf_input.PlainText != "";
				btn_send.MouseChildren = btn_send.MouseEnabled;
			}
		}

		private void Chats_RoomLeft(object sender, EventArgs e)
		{
			this.MakeChatAvailable(false);
		}

		/// <summary>
		/// The blocker is stretched full screen and starts almost transparent while the content
		/// starts 200 px up; both tweens share a duration of 300, so the fade-in and the slide-down
		/// finish together.
		/// </summary>
		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
			UserInterface.Utilities.PositionUtilities.SetFullScreen(mc_blocker, Stage, true);
			mc_blocker.Alpha = 0.00001f;

			mc_content.Y = -200;
			TweenMax.To(mc_blocker, 300, new {Alpha = 1});
			TweenMax.To(mc_content, 300, new {Y = 0});
		}

		protected override void OnFocusIn(object sender, EventArgs e)
		{
			// Returns before the base call until the stage, the root and the input controls exist.
			if (Stage == null || Root == null || btn_send == null || tf_input == null) return;
			base.OnFocusIn(sender, e);

			// The minimized chat is hidden while this popup has focus; OnFocusOut shows it again.
			MinimizedChat miniChat = Root?.GetControl<MinimizedChat>();
			if (miniChat != null)
			{
				miniChat.Visible = false;
			}

			// Both refreshes run only while IsDataUpToDate is false, and setting it afterwards
			// keeps later focus events from repeating them.
			if (!IsDataUpToDate)
			{
				RefreshDisplay();
				RefreshMessageData();
				IsDataUpToDate = true;
			}
		}

		protected override void OnFocusOut(object sender, EventArgs e)
		{
			if (Stage == null || Root == null) return;
			base.OnFocusOut(sender, e);
			MinimizedChat miniChat = Root?.GetControl<MinimizedChat>();
			if (miniChat != null)
			{
				miniChat.Visible = true;
			}
		}

		private void CloseBtnTouchEnd(object sender, TouchEventArgs touchEvent)
		{
			MenuStack.Pop();
		}
		
		/// <summary>
		/// Empties the input, shows the placeholder again and disables send until new non-blank
		/// text arrives.
		/// </summary>
		private void SendTouchEndHandler(object sender, TouchEventArgs touchEvent)
		{
			tf_input.PlainText = " ";
			tf_input.Text = "";
			tf_inputLabel.Visible = true;
			btn_send.MouseEnabled = false;
			btn_send.MouseChildren = false;
		}

		private void InputTextFocusInHandler(object sender, FocusEventArgs e)
		{
			tf_inputLabel.Visible = false;
		}
		/// <summary>
		/// Trimming makes whitespace-only input count as empty; e.g. "   " keeps the placeholder
		/// visible and send disabled. MouseChildren mirrors MouseEnabled so the button's children
		/// follow its state.
		/// </summary>
		private void InputTextChangedHandler(object sender, EventArgs args)
		{
			tf_inputLabel.Visible = tf_input.PlainText.Trim().Length == 0;
			btn_send.MouseEnabled = !tf_inputLabel.Visible;
			btn_send.MouseChildren = btn_send.MouseEnabled;
		}
		private void InputTextFocusOutHandler(object sender, FocusEventArgs e)
		{
			tf_inputLabel.Visible = tf_input.PlainText.Trim().Length == 0;
			btn_send.MouseEnabled = !tf_inputLabel.Visible;
			btn_send.MouseChildren = btn_send.MouseEnabled;
		}

		#region CHAT_LIST
		/// <summary>
		/// Each time the list binds data to a display item, that item redraws itself.
		/// </summary>
		private void ChatItemDataHandler(object sender, ListViewItemEventArgs e)
		{
			ChatItem chatItem = e.DisplayItem as ChatItem;
			chatItem.RefreshDisplay();
		}

		private void ChatItemTapHandler(object sender, ListViewItemEventArgs e)
		{
			ChatItem chatItem = e.DisplayItem as ChatItem;
		}

		private void ChatItemsScrollHandler(object sender, ScrollEventArgs e)
		{
			// The indicator is hidden when Percent reaches 1 or the list has no items.
			if (e.Percent >= 1 || list_chatItems.ItemCount == 0)
			{
				mc_scrollIndicator.Visible = false;
			}
			else
			{
				// At either end the thumb snaps to 0 or to MaxPosition, so small errors in the
				// step-by-step updates do not build up. In between it subtracts DeltaPos.Y; e.g.
				// content moving up by 10 (delta -10) moves the thumb down by 10.
				mc_scrollIndicator.SetProperties(0, e.MaxPosition, e.Percent);
				if (list_chatItems.AtBeginning)
					mc_scrollIndicator.SetPosition(0);
				else if (list_chatItems.AtEnd)
					mc_scrollIndicator.SetPosition(e.MaxPosition);
				else
					mc_scrollIndicator.SetPosition(mc_scrollIndicator.Position - e.DeltaPos.Y);

				mc_scrollIndicator.RefreshThumb();
				mc_scrollIndicator.Visible = true;
			}
		}
		#endregion

		/// <summary>
		/// With the device keyboard shown, the input box and label move near the top of the panel;
		/// DeviceKeyboardWillHide restores the positions set in Init.
		/// </summary>
		private void DeviceKeyboardWillShow(DeviceEventDispatcherComponent sender, KeyboardEventArgs e)
		{
			mc_inputBg.X = 230;
			mc_inputBg.Y = 0;

			tf_input.X = 260;
			tf_input.Y = 25;

			tf_inputLabel.X = 260;
			tf_inputLabel.Y = 38;
		}

		private void DeviceKeyboardWillHide(DeviceEventDispatcherComponent sender, KeyboardEventArgs e)
		{
			mc_inputBg.X = 75;
			mc_inputBg.Y = 900 + bottomOffset;

			tf_input.X = 105;
			tf_input.Y = 925 + bottomOffset;

			tf_inputLabel.X = 105;
			tf_inputLabel.Y = 938 + bottomOffset;
		}

		/// <summary>
		/// The back key behaves exactly like the close button and pops this menu off the stack.
		/// </summary>
		public override void OnBackKeyPress()
		{
			CloseBtnTouchEnd(null, null);
		}
		#region GAMEPLAY
		private void RefreshDisplay()
		{
		}

		/// <summary>
		/// Scrolls to the bottom in 10 px steps until AtEnd is true, so the newest messages are
		/// visible; an empty list is skipped.
		/// </summary>
		private void RefreshMessageData()
		{
			if (list_chatItems.ItemCount > 0)
			{
				while (!list_chatItems.AtEnd)
					list_chatItems.MoveItemsBy(new Vector2(0, -10));
			}
		}
		#endregion

		#region DRAW
		/// <summary>
		/// A solid rectangle drawn into its own named sprite, positioned at (x, y).
		/// </summary>
		private Sprite DrawLine(float x, float y, float width, float height, uint color, string name)
		{
			Sprite mc_side = new Sprite {Name = name};
			Draw.DrawRectangle(0, 0, width, height, color, mc_side);
			mc_side.X = x;
			mc_side.Y = y;
			return mc_side;
		}
		/// <summary>
		/// The gradient bitmap is tinted with color, stretched to width x height and rotated by
		/// rotation about its origin.
		/// </summary>
		private Sprite DrawBitmapLine(float x, float y, float width, float height, float rotation, uint color, string name)
		{
			Sprite mc_side = new BitmapBase(Assets.chat.gradientMap_alpha_50){Name = name};
			mc_side.Tint(color, 100);
			mc_side.Width = width;
			mc_side.Height = height;
			mc_side.RotationZ = rotation;
			mc_side.X = x;
			mc_side.Y = y;

			return mc_side;
		}
		#endregion

#region __GENERATED
        /// <summary>
        /// At level 0, tokens 1 to 13 assign the matching field with a cast, and any other token
        /// throws FastAccessException. A higher level is passed to the base class with the level
        /// reduced by one. The token numbers must match the map in bdf.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) {
            if(level != 0) SetFastValueAtLevel(token, level - 1, value); else switch(token) {
                case 1: _social = (Game.Social.GameSocialComponent)value; break;
                case 2: _chat = (Game.Social.GameSocialComponent.ChatInfo)value; break;
                case 3: bottomOffset = (int)value; break;
                case 4: mc_background = (Ixtarex.Engine.UI.Flash.Display.Sprite)value; break;
                case 5: mc_inputBg = (Ixtarex.Engine.UI.Flash.Display.Sprite)value; break;
                case 6: mc_scrollIndicator = (UserInterface.Menus.Inventory.Controls.SimpleScrollIndicator)value; break;
                case 7: list_chatItems = (UserInterface.Menus.Chat.Controls.ChatItemList)value; break;
                case 8: btn_close = (UserInterface.Widgets.FancyButton)value; break;
                case 9: btn_channel = (UserInterface.Widgets.FancyButton)value; break;
                case 10: btn_send = (UserInterface.Widgets.FancyButton)value; break;
                case 11: tf_title = (UserInterface.Controls.TextBase)value; break;
                case 12: tf_inputLabel = (UserInterface.Controls.TextBase)value; break;
                case 13: tf_input = (UserInterface.Controls.TextBase)value; break;
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }
        
        /// <summary>
        /// Mirrors SetFastValue with the same token numbers and level handling; bottomOffset is
        /// boxed on return.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) { object __result;
            if(level != 0) __result = GetFastValueAtLevel(token, level - 1); else switch(token) {
                case 1: __result = _social; break;
                case 2: __result = _chat; break;
                case 3: __result = (object)bottomOffset; break;
                case 4: __result = mc_background; break;
                case 5: __result = mc_inputBg; break;
                case 6: __result = mc_scrollIndicator; break;
                case 7: __result = list_chatItems; break;
                case 8: __result = btn_close; break;
                case 9: __result = btn_channel; break;
                case 10: __result = btn_send; break;
                case 11: __result = tf_title; break;
                case 12: __result = tf_inputLabel; break;
                case 13: __result = tf_input; break;
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            } return __result; }
        
        /// <summary>
        /// Built on the first bdf call and reused afterwards.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, System.Int32> __FastAccessMap;

        /// <summary>
        /// Synchronized, so two concurrent first calls cannot both build the map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new System.Int32 bdf(Ixtarex.Aspects.FastTokenKey fastTokenKey, System.Int32 level) { if(__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, System.Int32>() { { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "_social"), 1 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "_chat"), 2 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "bottomOffset"), 3 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "mc_background"), 4 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "mc_inputBg"), 5 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "mc_scrollIndicator"), 6 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "list_chatItems"), 7 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "btn_close"), 8 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "btn_channel"), 9 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "btn_send"), 10 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "tf_title"), 11 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "tf_inputLabel"), 12 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Chat", "tf_input"), 13 } };
            // A name found here returns its token with the level packed into bits 24 and up; e.g.
            // "_chat" at level 1 gives 2 | (1 << 24) = 16777218. A name not found here is passed
            // to PopUpMenu at level + 1.
            System.Int32 __result; if(!__FastAccessMap.TryGetValue(fastTokenKey, out __result)) __result = UserInterface.Controls.PopUpMenu.GetFastTokenAtLevel(fastTokenKey, level + 1); else __result |= (level << 24);
            return __result; }
        #endregion
    }
}

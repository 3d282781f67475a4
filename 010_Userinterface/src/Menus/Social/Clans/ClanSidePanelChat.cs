/*
 * Runs the clan chat tab of a side panel: a scrolling message list, a text input with a
 * placeholder, a send button and a request button. The social component is fetched on the first
 * add to the stage, and Init joins the player's clan chat only if that component is already set,
 * so Init should run after the add. SetChat keeps one chat entered and subscribed: it switches
 * chats on clan refreshes and leaves the chat on removal. On keyboard events the text is mirrored
 * into a separate full-width input and back. The IFastAccess members expose the fields by integer
 * token.
 */
#region

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using UserInterface.Bridges.Inventory;
using Game.Social;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using Game.Utils;
using EngineOnline.Engine;
using Ixtarex.Util;
using UserInterface.Utilities;
using UserInterface.Managers;
using UserInterface.Menus.Offer;
using UserInterface.Widgets;
using Ixtarex.Aspects;

#endregion

namespace UserInterface.Menus.Social.Clans
{
	[UIAsset("Menus/UITemplates/menu/clans/clans_side_panel_chat.ui")]
	public class ClanSidePanelChat : ContainerControl, IFastAccess
	{
		#region Private fields

		private ScrollingList _chatItemsList;

		private GameSocialComponent _social;
		private GameSocialComponent.ChatInfo _chat;
		private ClanSidePanel _menu;
		private FullWidthTextInput _fullWidthInput;
		/// <summary>
		/// Input.Text holds this string whenever the field is empty; the send, focus and keyboard
		/// handlers compare against it to tell the placeholder from typed text.
		/// </summary>
		private string _inputPlaceholderText = "menu.CHAT_MESSAGE_PLACEHOLDER".LocString();

		#endregion

		#region Public properties

		[Category("Sprites")]
		public Textfield Input { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated RequestButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated SendButton { get; set; }

		[Category("Sprites")]
		public ContainerControl NoMessageContainer { get; set; }

		/// <summary>
		/// Looked up on each read rather than stored, which is why fast access token 11 can be read
		/// but a write to it is ignored.
		/// </summary>
		private InputManager _inputManager => GameApplication.Instance.GetSystem<InputManager>();

		#endregion

		#region Constructor

		public ClanSidePanelChat()
		{
			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		#endregion

		#region Init

		/// <summary>
		/// Sizes the list from AnchorBounds: items start 14 down and get the height minus 132, so a
		/// 600-high panel gives a 468-high inner area, while the mask covers the whole panel.
		/// </summary>
		public void Init(ClanSidePanel menu, FullWidthTextInput fullWidthInput)
		{
			_menu = menu;
			_fullWidthInput = fullWidthInput;

			float width = AnchorBounds.Width;
			float height = AnchorBounds.Height;

			VerticalLayout layout = new VerticalLayout()
			{
				HAnchor = HorizontalAnchor.Center,
				VAnchor = VerticalAnchor.Top,
				VSpacing = 8
			};

			Rectangle layoutRectangle = new Rectangle(0, 14, width, height - 104 - 28);
			Rectangle maskRectangle = new Rectangle(0, 0, width, height);

			RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, width, height),
				Color32.Black, Color32.Black, 1f);
			mask.MouseEnabled = mask.MouseChildren = false;

			_chatItemsList = new ScrollingList(typeof(ClanSidePanelChatItem))
			{
				Layout = layout,
				InnerBounds = layoutRectangle,
				OuterBounds = maskRectangle,
				Mask = mask
			};

			_chatItemsList.ItemData += OnEntryData;
			AddChildAt(_chatItemsList, 0);

			// CheckChat is also hooked to every clan refresh, so joining or leaving a clan swaps
			// the chat shown here.
			if(_social != null)
			{
				_social.OnClansRefreshed += CheckChat;
				CheckChat();
			}

			if (Input != null)
			{
				Input.Text = _inputPlaceholderText;
				// Both fields get the same 120-character limit, so text copied between them on
				// keyboard events fits either one.
				Input.MaxChars = 120;
			}

			if(_fullWidthInput?.TextField != null)
				_fullWidthInput.TextField.MaxChars = 120;
		}

		#endregion

		#region Listeners

		private void OnAddedToStage(object sender, EventArgs e)
		{
			// The handler detaches itself, so this wiring runs only on the first add;
			// OnRemovedFromStage also detaches itself.
			AddedToStage -= OnAddedToStage;

			_social = PlayerUtils.Root?.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(Stage.World.GetAuthentication().FedId);

			if (Input != null)
			{
				Input.FocusIn += OnInputFocusIn;
				Input.FocusOut += OnInputFocusOut;

			}

			if (SendButton != null)
			{
				SendButton.onClick += SendMessage;

			}

			if (RequestButton != null)
			{
				RequestButton.Label.Text = "menu.REQUEST".LocString();
				RequestButton.onClick += OnRequestClicked;
			}

			if (_inputManager != null)
			{
				_inputManager.KeyboardWillShow += OnKeyboardWillShow;
				_inputManager.KeyboardWillHide += OnKeyboardWillHide;
			}
		}

		private void OnKeyboardWillHide(object sender, KeyboardEventArgs e)
		{
			if (Input == null || _fullWidthInput?.TextField == null) return;

			// An empty result becomes the placeholder again, so the rest of the code still reads
			// an empty field as showing the placeholder.
			Input.Text = _fullWidthInput.TextField.Text == "" ? _inputPlaceholderText : _fullWidthInput.TextField.Text;

			_fullWidthInput.Visible = false;
		}

		private void OnKeyboardWillShow(object sender, KeyboardEventArgs e)
		{
			if (Input == null || _fullWidthInput?.TextField == null) return;

			_fullWidthInput.UpdatePosition(e);
			// The placeholder is turned into an empty string in the full-width field before that
			// field is shown.
			_fullWidthInput.TextField.Text = Input.Text == _inputPlaceholderText ? "" : Input.Text;
			_fullWidthInput.Visible = true;
			_fullWidthInput.TextField.DispatchTouchTap(new TouchEventArgs(TouchEventArgs.TouchType.TAP, true, true, 0, false, default(Vector2), default(Vector2)));
		}

		private void OnRequestClicked()
		{
			// A cooldown later than the current server time blocks the request; the player gets
			// only a floating message, and no menu opens.
			var clanTokenCooldown = _social.GetCooldownForClanTokenRequest();
			if (clanTokenCooldown > ServerTime.Now)
			{
				(PlayerUtils.Root as RootAction).FloatingText.SendFloatingText("menu.REQUEST_COMING_BACK_SOON".LocString());
				return;
			}

			var productStorage = PlayerUtils.Root.GetBridge<InventoryBridge>().Inventory?.GetProductStorage();

			// Without a product storage in the inventory the click does nothing; otherwise the
			// offer menu opens in clan mode for that storage.
			if (productStorage != null)
			{
				OfferMenuArgs args = new OfferMenuArgs {isForClan = true, selectedBuilding = productStorage};
				PlayerUtils.Root.MenuStack.Push(typeof(OfferMenu), args);
			}
		}

		private async Task SendMessageAsync()
		{
			// Nothing is sent while the field shows the placeholder or while no chat is joined.
			if (Input == null || Input.Text == _inputPlaceholderText || _chat == null)
				return;
			
			// The side panel's DoLenghtyOperation gets the send task together with SendButton. The
			// field is reset to the placeholder only on success, so the text of a failed message
			// stays for another try.
			var result = await _menu.DoLenghtyOperation(_chat.SendText(Input.Text), SendButton);

			if (result.IsSuccess)
			{
				Input.Text = _inputPlaceholderText;
			}
		}

		private void SendMessage()
		{
			// The click handler is synchronous, so the async send is started and left running
			// through FireAndForgetTask.
			SendMessageAsync().FireAndForgetTask();
		}
		
		private void OnInputFocusOut(object sender, FocusEventArgs e)
		{
			if (Input.Text == string.Empty)
			{
				Input.Text = _inputPlaceholderText;
			}
		}

		private void OnInputFocusIn(object sender, FocusEventArgs e)
		{
			if (Input.Text == _inputPlaceholderText)
			{
				Input.Text = "";
			}
		}

		/// <summary>
		/// The chat is left through SetChat(null) before _social is cleared, because LeaveChat
		/// needs _social to detach OnClanRefreshed.
		/// </summary>
		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			RemovedFromStage -= OnRemovedFromStage;

			if (_chatItemsList != null)
			{
				_chatItemsList.ItemData -= OnEntryData;

			}

			if(_social != null)
			{
				_social.OnClansRefreshed -= CheckChat;
				SetChat(null);
			}

			_social = null;
			_menu = null;
			_fullWidthInput = null;

			if (Input != null)
			{
				Input.FocusIn -= OnInputFocusIn;
				Input.FocusOut -= OnInputFocusOut;
			}

			if (SendButton != null)
				SendButton.onClick -= SendMessage;

			if (RequestButton != null)
				RequestButton.onClick -= OnRequestClicked;

			if (_inputManager != null)
			{
				_inputManager.KeyboardWillShow -= OnKeyboardWillShow;
				_inputManager.KeyboardWillHide -= OnKeyboardWillHide;
			}
		}

		#endregion

		#region Chat

		public void CheckChat()
		{
			SetChat(_social.PlayerClanChat);
		}

		/// <summary>
		/// Compares by reference, so refreshes that return the same chat do not exit and re-enter
		/// it; a change leaves the old chat before entering the new one.
		/// </summary>
		private void SetChat(GameSocialComponent.ChatInfo chat)
		{
			if(_chat != chat)
			{
				LeaveChat();
				_chat = chat;
				JoinChat();
			}
		}

		private void LeaveChat()
		{
			if(_chat != null)
			{
				_chat.OnNewMessage -= OnNewMessage;
				_chat.Exit();
			}

			if(_social != null)
				_social.OnClanRefreshed -= OnClanRefreshed;
		}

		/// <summary>
		/// A null chat is skipped, so after SetChat(null) nothing stays subscribed. Otherwise the
		/// list is sized to the message count and scrolled to the last message: 5 messages scroll
		/// to index 4. The empty notice shows only for 0 messages.
		/// </summary>
		private void JoinChat()
		{
			if(_chat != null)
			{
				_chat.Enter();
				_chat.OnNewMessage += OnNewMessage;

				_chatItemsList.ItemCount = _chat.Messages.Count;

				if (_chatItemsList.ItemCount > 0)
				{
					_chatItemsList.ScrollTo(_chatItemsList.ItemCount - 1);
				}

				if (NoMessageContainer != null)
					NoMessageContainer.Visible = _chatItemsList.ItemCount == 0;

				if (_social != null)
					_social.OnClanRefreshed += OnClanRefreshed;
			}
		}

		/// <summary>
		/// Only recounts the items and does not scroll; a null message list gives 0.
		/// </summary>
		private void OnClanRefreshed(GameSocialComponent.ClanInfo clanInfo)
		{
			_chatItemsList.ItemCount = _chat.Messages?.Count ?? 0;
		}

		/// <summary>
		/// A new message always makes the list non-empty, so the empty notice is hidden and the
		/// view jumps to the newest entry.
		/// </summary>
		private void OnNewMessage(GameSocialComponent.BaseChatMessage message)
		{
			_chatItemsList.ItemCount = _chat.Messages.Count;
			_chatItemsList.ScrollTo(_chatItemsList.ItemCount - 1);

			if (NoMessageContainer != null)
				NoMessageContainer.Visible = false;
		}

		/// <summary>
		/// The list calls this for each row it displays, and the row index maps directly into
		/// _chat.Messages, which is why ItemCount has to follow that list's Count.
		/// </summary>
		private void OnEntryData(object sender, ListViewItemEventArgs e)
		{
			ClanSidePanelChatItem item = e.DisplayItem as ClanSidePanelChatItem;
			item.SetContent(_chat.Messages[e.ItemIndex], _social.PlayerClan, _menu);
		}

		#endregion

		#region IFastAccess

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// A nonzero level is passed on with one less. At level 0, tokens 1 to 10 set fields, and
		/// token 11 is accepted but changes nothing, because _inputManager is computed.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
				this .SetFastValueAtLevel(token, level - 1, value);
			else switch(token)
			{
				case 11:
					break;

				case 1:
					_chatItemsList = (ScrollingList)value;
					break;

				case 2:
					_social = (GameSocialComponent)value;
					break;

				case 3:
					_chat = (GameSocialComponent.ChatInfo)value;
					break;

				case 4:
					_menu = (ClanSidePanel)value;
					break;

				case 5:
					_fullWidthInput = (FullWidthTextInput)value;
					break;

				case 6:
					_inputPlaceholderText = (String)value;
					break;

				case 7:
					Input = (Textfield)value;
					break;

				case 8:
					RequestButton = (FancyButtonAnimated)value;
					break;

				case 9:
					SendButton = (FancyButtonAnimated)value;
					break;

				case 10:
					NoMessageContainer = (ContainerControl)value;
					break;

				default :
					throw new FastAccessException(token);
			}
		}
		object IFastAccess.GetFastValue(int token, int level)
		{
			object returnObject;
			if (level != 0)
				returnObject = this .GetFastValueAtLevel(token, level - 1);
			else switch(token)
			{
				case 1:
					returnObject = _chatItemsList;
					break;

				case 2:
					returnObject = _social;
					break;

				case 3:
					returnObject = _chat;
					break;

				case 4:
					returnObject = _menu;
					break;

				case 5:
					returnObject = _fullWidthInput;
					break;

				case 6:
					returnObject = _inputPlaceholderText;
					break;

				case 7:
					returnObject = Input;
					break;

				case 8:
					returnObject = RequestButton;
					break;

				case 9:
					returnObject = SendButton;
					break;

				case 10:
					returnObject = NoMessageContainer;
					break;

				case 11:
					returnObject = _inputManager;
					break;

				default :
					throw new FastAccessException(token);
			}

			return returnObject;
		}

		/// <summary>
		/// Synchronized takes a lock on the type, so callers running at the same time build the
		/// shared map only once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected new static int GetClanSidePanelChatFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (ClanSidePanelChat.__FastAccessMap == null)
				ClanSidePanelChat.__FastAccessMap = new Dictionary<FastTokenKey, int>(11)
				{
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "_chatItemsList")] = 1,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "_social")] = 2,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "_chat")] = 3,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "_menu")] = 4,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "_fullWidthInput")] = 5,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "_inputPlaceholderText")] = 6,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "Input")] = 7,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "RequestButton")] = 8,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "SendButton")] = 9,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "NoMessageContainer")] = 10,
					[new  FastTokenKey("[UserInterface.dll]UserInterface.Menus.Social.Clans.ClanSidePanelChat", "_inputManager")] = 11
				};

			int fastToken;
			// Found names come back with the level shifted into bits 24 and up, e.g. _menu at
			// level 1 gives 4 | (1 << 24) = 16777220; unknown names go to ContainerControl with
			// level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out fastToken))
				fastToken = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				fastToken |= (level << 24);

			return fastToken;
		}

		#endregion
	}
}

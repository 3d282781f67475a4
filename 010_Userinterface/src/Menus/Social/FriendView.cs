/*
 * Renders one card in a social menu, in one of five modes: an existing friend, a friend request
 * this player sent, a request this player received, an "invite friends" tile or a hint tile. The
 * constructor builds every shared widget and all four mode containers at once. Each Set*Content
 * method then switches containers on or off and fills the texts, avatar and crew line. Button and
 * tap handlers forward to callbacks that those setters store, so the card itself never acts on a
 * request. Static width and the height constant are read during construction, so width must be set
 * before any instance is created.
 */
using System;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.SocialApi;
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Game;
using Game.Components.PlayerProfile;
using Game.Utils;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Social
{
	/// <summary>
	/// Starts with MouseChildren false, so its children get no pointer input; only the two request
	/// setters turn it on, which is what lets the accept, ignore and cancel buttons be pressed.
	/// </summary>
	internal class FriendView : Control
	{
		// Content
		private Notification _new;
		private Textfield _friendName;
		private Textfield _level;
		private ContainerControl _levelContainer;
		private BitmapBase _friendAvatar;
		private BitmapBase _fbIcon;
		private Textfield _crewName;
		private BitmapBase _crewIcon;
		private Textfield _hint;
		private Textfield _hintButtonText; //pas utilisé
		private BitmapBase _bg;

		// Containers
		private ContainerControl _receivedRequest;
		private ContainerControl _sentRequest;
		private ContainerControl _hintContainer;
		private ContainerControl _findContainer;

		/// <summary>
		/// Callbacks stored by the request and hint setters and invoked with ?. by the handlers
		/// below, so a press before any setter has stored one does nothing.
		/// </summary>
		private Action<SocialRequestObject, SocialApi.RequestOperation> _onSendResponse;
		private Action<SocialRequestObject> _onCancel;
		private Action _onHint;

		//Buttons
		private FancyButton _cancelButton;
		private FancyButton _acceptButton;
		private FancyButton _ignoreButton;

		/// <summary>
		/// Card height; CreateReceiveRequestContainer and CreateSentRequestContainer derive button
		/// positions from it, e.g. the cancel button's Y of 350 * 0.5 - 41 = 134.
		/// </summary>
		private const float _height = 350f;
		private const float _topBarHeight = 50f;
		/// <summary>
		/// Shared by every instance and read only while a view is being built. Changing it later
		/// does not move children of views that already exist; with width 400 the Facebook icon
		/// lands at X 350.
		/// </summary>
		public static float width { get; set; }
		public static float height { get { return _height; } }
		public static float topBarHeight { get { return _topBarHeight; } }

		private const float _levelSize = 70f;
		
		private const float _buttonWidth = 108f;
		private const float _buttonHeight = 82f;
		private const float _buttonSpacing = 30f;
		private const float _buttonPadding = 20f;
		private const float _avatarHeight = 168f;
		private const float _avatarTopMargin = 50f;
		private const float _margins = 10f;
		private const float _hintButtonWidth = 355f;
		private const float _hintButtonHeight = 80f;

		public Game.Social.Player friend { get; private set; }
		public Game.Social.PlayerRequest request { get; private set; }
		public bool isHidden { get; private set; }
		/// <summary>
		/// Compares the federation id with a fixed marker string; it is false while no friend has
		/// been set.
		/// </summary>
		public bool isAi { get { return friend != null && friend.info.FedId == "none:AI_FRIEND"; } }
		/// <summary>
		/// True only after SetHintContent, because every other setter hides the hint container.
		/// </summary>
		public bool isHint => _hintContainer.Visible;
		/// <summary>
		/// Set to true only by SetInviteContent; every other setter clears it.
		/// </summary>
		public bool isfindFriend { get; private set; } = false;

		public FriendView()
		{
			Name = "FriendView";
			MouseChildren = false;

			// Must be set before the Create* calls at the end of the constructor, because the hint
			// and find containers centre their content on AnchorBounds.
			AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f,0f,width,_height);

			_bg = new BitmapBase();
			_bg.Img = UserInterface.Assets.friends.btn_friend_blue;
			_bg.Width = 384f;
			// Copying ScaleX into ScaleY keeps the background's aspect ratio after its width is
			// forced to 384.
			_bg.ScaleY = _bg.ScaleX;
			AddChild(_bg);

			_friendAvatar = new BitmapBase();
			_friendAvatar.Y = _avatarTopMargin;
			_friendAvatar.MouseChildren = _friendAvatar.MouseEnabled = false;
			AddChild(_friendAvatar);

			_fbIcon = new BitmapBase(UserInterface.Assets.friends.icon_facebook, false, 50f, 50f);
			_fbIcon.Width = 50f;
			_fbIcon.Height = 50f;
			// Puts the 50-pixel icon flush with the right edge of the card.
			_fbIcon.X = width - 50f;
			_fbIcon.MouseChildren = _fbIcon.MouseEnabled = false;
			AddChild(_fbIcon);

			_levelContainer = new ContainerControl();
			AddChild(_levelContainer);

			BitmapBase lDecor = new BitmapBase(UserInterface.Assets.Hud.icn_lvl);
			lDecor.Width = _levelSize;
			lDecor.ScaleY = lDecor.ScaleX;
			lDecor.MouseChildren = lDecor.MouseEnabled = false;
			_levelContainer.AddChild(lDecor);

			_level = new Textfield();
			_level.Width = _levelSize;
			_level.Height = lDecor.Height;
			_level.FontSize = 45;
			_level.FontName = "rajdhani_semibold";
			_level.TextColor = 15396086u;
			_level.AntiSpillType = AntiSpillType.None;
			_level.Align = TextFormatAlign.Center;
			_level.VAlign = TextFormatVAlign.Middle;
			_level.MouseEnabled = false;
			_levelContainer.AddChild(_level);
			
			_friendName = new Textfield();
			_friendName.Width = 282f;
			_friendName.Height = 50f;
			_friendName.FontSize = 40;
			_friendName.FontName = "rajdhani_semibold";
			_friendName.TextColor = 3032933u;
			_friendName.AntiSpillType = AntiSpillType.None;
			_friendName.Align = TextFormatAlign.Center;
			_friendName.VAlign = TextFormatVAlign.Middle;
			_friendName.MouseEnabled = false;
			_friendName.X = 35f;
			_friendName.Y = 238f;
			AddChild(_friendName);

			_crewIcon = new BitmapBase();
			_crewIcon.Width = 50f;
			_crewIcon.Height = 50f;
			_crewIcon.X = 360f;
			_crewIcon.Y = 60f;
			_crewIcon.MouseChildren = _crewIcon.MouseEnabled = false;
			AddChild(_crewIcon);

			_crewName = new Textfield();
			// Starts 10 pixels to the right of the crew icon, giving 360 + 50 + 10 = 420. Its
			// width and height fill the rest of the card, which is 350 - 60 = 290 high.
			_crewName.X = _crewIcon.X + _crewIcon.Width + _margins;
			_crewName.Y = _crewIcon.Y;
			_crewName.Width = width - _crewName.X;
			_crewName.Height = height - _crewName.Y;
			_crewName.FontSize = 40;
			_crewName.FontName = "rajdhani_semibold";
			_crewName.TextColor = 8422808;
			_crewName.AntiSpillType = AntiSpillType.None;
			_crewName.Align = TextFormatAlign.Left;
			_crewName.VAlign = TextFormatVAlign.Top;
			_crewName.MouseEnabled = false;
			AddChild(_crewName);

			// Sits on the top-right corner and is raised 15 pixels so it overlaps the card's edge.
			_new = new Notification(60f, -1, "rajdhani_semibold", false, 0, 0);
			_new.X = AnchorBounds.Width - _new.Width;
			_new.Y = -15f;
			_new.MouseChildren = _new.MouseEnabled = false;
			AddChild(_new);

			// Runs after the shared widgets are added, so the mode containers are later in the
			// display list and draw above them.
			CreateReceiveRequestContainer();
			CreateSentRequestContainer();
			CreateHintContainer();
			CreateFindContainer();
		}

		/// <summary>
		/// Reads request, which is set only by the request setters; the cancel button that calls
		/// this lives in the sent-request container.
		/// </summary>
		private void Cancel()
		{
			_onCancel?.Invoke(request.request);
		}

		/// <summary>
		/// Reports an accept and Ignore reports an ignore, both through the one callback stored by
		/// SetReceivedRequestContent, for the request the card currently shows.
		/// </summary>
		private void Accept()
		{
			_onSendResponse?.Invoke(request.request, SocialApi.RequestOperation.accept);
		}

		private void Ignore()
		{
			_onSendResponse?.Invoke(request.request, SocialApi.RequestOperation.ignore);
		}

		private void OnHint(object sender, TouchEventArgs touchEvent)
		{
			_onHint?.Invoke();
		}

		/// <summary>
		/// Shows the sent-request, received-request, hint and find containers as hidden and the
		/// level badge as shown. It leaves MouseChildren and the stored callbacks as they were.
		/// </summary>
		public void SetMyFriendContent(Game.Social.Player data, bool isNew, bool isHidden)
		{
			friend = data;
			isfindFriend = false;
			this.isHidden = isHidden;

			_findContainer.Visible = false;
			_levelContainer.Visible = true;
			_receivedRequest.Visible = false;
			_sentRequest.Visible = false;
			_hintContainer.Visible = false;
			_bg.Visible = true;

			// A hidden friend keeps its card but the avatar is drawn at half opacity.
			_friendAvatar.Alpha = isHidden ? 0.5f : 1f;
			_new.SetValue(isNew);


			string name = data.info.DisplayName;
			int level = data.info.Level;
			string avatar = data.info.Avatar;
			// For the local player, the empire name and level from the live profile replace the
			// ones in the social data. The avatar still comes from the social data.
			if (data.isMe)
			{
				PlayerProfileComponent localProfile = GameDll.World.GetPlayerProfile();
				name = localProfile.EmpireName;
				level = localProfile.Level;
			}
			var loc = Stage.World.GetGlobalComponent<LocalizationComponent>();
			// An empty or null name falls back to the localized default empire name before it is
			// assigned as HTML text.
			_friendName.HtmlText = loc.ApplyIdealFont(string.IsNullOrEmpty(name) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : name);
			// A level of 0 or less is shown as "1".
			_level.Text = level > 0 ? level.ToString() : "1";

			// An empty avatar string falls back to the generic friend image.
			_friendAvatar.Img= string.IsNullOrEmpty(avatar) ? UserInterface.Assets.friends.img_friend_generic : avatar;
			// Must run after Img is assigned, because it scales from the image's size and moves
			// the level badge with it.
			ScaleAndPlaceAvatar();

			// Shows the Facebook icon only when a connection exists and its credential type is
			// facebook; a null connection hides it.
			_fbIcon.Visible = data.connection != null && data.connection.Credential.CredentialType == CredentialType.facebook;

			// The crew icon is shown only when there is a crew name, and the text is cleared
			// otherwise so an earlier friend's crew does not remain.
			if (!string.IsNullOrEmpty(data.info.CrewName))
			{
				_crewName.Text = data.info.CrewName;
				_crewIcon.Visible = true;
			}
			else
			{
				_crewName.Text = "";
				_crewIcon.Visible = false;
			}
		}

		/// <summary>
		/// Like SetMyFriendContent, but the Facebook icon and the new-item badge are always hidden.
		/// It shows the cancel container and stores onCancel for Cancel.
		/// </summary>
		public void SetSentRequestContent(Game.Social.PlayerRequest data, Action<SocialRequestObject> onCancel)
		{
			request = data;
			_onCancel = onCancel;
			MouseChildren = true;
			isfindFriend = false;

			_findContainer.Visible = false;
			_receivedRequest.Visible = false;
			_sentRequest.Visible = true;
			_hintContainer.Visible = false;
			_new.Visible = false;
			_bg.Visible = true;

			string name = data.info.DisplayName;
			int level = data.info.Level;
			string avatar = data.info.Avatar;
			if (data.isMe)
			{
				PlayerProfileComponent localProfile = GameDll.World.GetPlayerProfile();
				name = localProfile.EmpireName;
				level = localProfile.Level;
			}
			var loc = Stage.World.GetGlobalComponent<LocalizationComponent>();
			_friendName.HtmlText = loc.ApplyIdealFont(string.IsNullOrEmpty(name) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : name);
			_level.Text = level > 0 ? level.ToString() : "1";
			_friendAvatar.Img = string.IsNullOrEmpty(avatar) ? UserInterface.Assets.friends.img_friend_generic : avatar;
			ScaleAndPlaceAvatar();

			_fbIcon.Visible = false;

			if (!string.IsNullOrEmpty(data.info.CrewName))
			{
				_crewName.Text = data.info.CrewName;
				_crewIcon.Visible = true;
			}
			else
			{
				_crewName.Text = "";
				_crewIcon.Visible = false;
			}
		}

		/// <summary>
		/// Has no local-player branch; every displayed value comes straight from data.info. Stores
		/// onSendResponse for Accept and Ignore, and enables child input so those buttons respond.
		/// </summary>
		public void SetReceivedRequestContent(Game.Social.PlayerRequest data, bool isNew, Action<SocialRequestObject, SocialApi.RequestOperation> onSendResponse)
		{
			request = data;
			MouseChildren = true;

			_findContainer.Visible = false;
			_levelContainer.Visible = true;
			_bg.Visible = true;
			_onSendResponse = onSendResponse;
			isfindFriend = false;

			_receivedRequest.Visible = true;
			_sentRequest.Visible = false;
			_hintContainer.Visible = false;

			_new.SetValue(isNew);

			var loc = Stage.World.GetGlobalComponent<LocalizationComponent>();
			_friendName.HtmlText = loc.ApplyIdealFont(string.IsNullOrEmpty(data.info.DisplayName) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : data.info.DisplayName);
			_level.Text = data.info.Level > 0 ? data.info.Level.ToString() : "1";

			_friendAvatar.Img = string.IsNullOrEmpty(data.info.Avatar) ? UserInterface.Assets.friends.img_friend_generic : data.info.Avatar;
			ScaleAndPlaceAvatar();

			_fbIcon.Visible = false;

			if (!string.IsNullOrEmpty(data.info.CrewName))
			{
				_crewName.Text = data.info.CrewName;
				_crewIcon.Visible = true;
			}
			else
			{
				_crewName.Text = "";
				_crewIcon.Visible = false;
			}
		}

		/// <summary>
		/// Renames the control and hides every container and badge except the find container. Name,
		/// level and avatar fields keep their old values underneath.
		/// </summary>
		public void SetInviteContent()
		{
			Name = "InviteFriendView";
			_fbIcon.Visible = false;
			isfindFriend = true;

			_findContainer.Visible = true;
			_receivedRequest.Visible = false;
			_levelContainer.Visible = false;
			_sentRequest.Visible = false;
			_hintContainer.Visible = false;
			_bg.Visible = false;
			_new.Visible = false;

			_crewIcon.Visible = false;
		}

		/// <summary>
		/// Renames the control, stores onHint for OnHint and places the given text under the fixed
		/// "connect" caption.
		/// </summary>
		public void SetHintContent(string hint, Action onHint)
		{
			Name = "ConnectToFBView";
			_onHint = onHint;
			_fbIcon.Visible = false;
			isfindFriend = false;

			_findContainer.Visible = false;
			_receivedRequest.Visible = false;
			_sentRequest.Visible = false;
			_levelContainer.Visible = false;
			_hintContainer.Visible = true;
			_bg.Visible = false;
			_new.Visible = false;

			_crewIcon.Visible = false;
			_hint.Text = hint;
			_hint.Visible = true;
		}
		/// <summary>
		/// Fixes the avatar's height at 168 and matches ScaleX to keep its aspect. It then centres
		/// the avatar and shifts it 20 to the right. Example: width 400 and a square image give X =
		/// 200 - 84 + 20 = 136. The level badge straddles the avatar's right edge, with X = 136 +
		/// 168 - 35 - 25 = 244 for a 70-wide badge, and its bottom is aligned with the avatar's
		/// bottom.
		/// </summary>
		private void ScaleAndPlaceAvatar()
		{
			_friendAvatar.Height = _avatarHeight;
			_friendAvatar.ScaleX = _friendAvatar.ScaleY;
			_friendAvatar.X = AnchorBounds.Width * 0.5f - _friendAvatar.Width * 0.5f + _buttonPadding;

			_levelContainer.X = _friendAvatar.X + _friendAvatar.Width - _levelContainer.Width * 0.5f - 25f;
			_levelContainer.Y = _friendAvatar.Y + _friendAvatar.Height - _levelContainer.Height;
		}

		private void CreateReceiveRequestContainer()
		{
			_receivedRequest = new ContainerControl();
			_receivedRequest.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width, height);
			AddChild(_receivedRequest);

			ContainerControl buttonContainer = new ContainerControl();
			// Holds the accept and ignore buttons in a column. It is moved down by the top bar and
			// later placed 85 pixels from the card's right edge.
			buttonContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width - height - _buttonPadding, height - topBarHeight - _buttonPadding);
			buttonContainer.Y = topBarHeight;
			_receivedRequest.AddChild(buttonContainer);

			_acceptButton = MenuUtils.CreateNineSliceButton(_buttonWidth, _buttonHeight, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "", 35, 0xFFFFFF, TextFormatAlign.Center, "Menus/assets/png/" + UserInterface.Assets.edit_mode.icon_confirm, 15, 0f, 20, false, true);
			_acceptButton.X = _buttonPadding;
			_acceptButton.onClick += Accept;
			buttonContainer.AddChild(_acceptButton);

			_ignoreButton = MenuUtils.CreateNineSliceButton(_buttonWidth, _buttonHeight, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_red, "", 35, 0xFFFFFF, TextFormatAlign.Center, "Menus/assets/png/" + UserInterface.Assets.edit_mode.icon_cancel, 15, 0f, 20, false, true);
			_ignoreButton.onClick += Ignore;
			// The ignore button goes under the accept button with a 5-pixel gap, at about Y = 82 +
			// 5 = 87.
			_ignoreButton.Y = _acceptButton.Height + 5f;
			buttonContainer.AddChild(_ignoreButton);

			buttonContainer.X = width - 85f;
		}

		private void CreateSentRequestContainer()
		{
			_sentRequest = new ContainerControl();
			_sentRequest.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width, height);
			AddChild(_sentRequest);

			_cancelButton = MenuUtils.CreateNineSliceButton(_buttonWidth, _buttonHeight, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_red, "", 35, 0xFFFFFF, TextFormatAlign.Center, "Menus/assets/png/" + UserInterface.Assets.edit_mode.icon_cancel, 15, 0f, 20, false, true);
			// Subtracting 41, half the 82-pixel button height, centres the cancel button
			// vertically on the card.
			_cancelButton.X = width - 81f;
			_cancelButton.Y = height * 0.5f - 41f;
			_cancelButton.onClick += Cancel;
			_sentRequest.AddChild(_cancelButton);

			// Localized label for the sent invitation, spanning the card's width and drawn 15
			// pixels above its top edge.
			var sentText = new Textfield();
			sentText.FontName = "Raleway_SemiBoldItalic";
			sentText.Width = width;
			sentText.TextColor = 0xB8F1FF;
			sentText.Align = TextFormatAlign.Center;
			sentText.VAlign = TextFormatVAlign.Middle;
			sentText.FontSize = 20;
			sentText.MouseEnabled = false;
			sentText.Filters = TextColors.BlueShadow;
			sentText.Text = "menu.INVITE_SENT".LocString();
			sentText.X = 45;
			sentText.Y = -15;
			_sentRequest.AddChild(sentText);
		}

		private void CreateHintContainer()
		{
			_hintContainer = new ContainerControl();
			_hintContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width, height);
			// Child input is disabled here, so the only input the hint container handles is its
			// own TouchTap, which OnHint forwards to the stored callback.
			_hintContainer.MouseChildren = _hintContainer.MouseEnabled = false;
			AddChild(_hintContainer);
			_hintContainer.TouchTap += new TouchEventHandler(OnHint);

			BitmapBase btn = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.friends.btn_fb, false, 50f, 50f);
			btn.Width = 299f;
			btn.ScaleY = btn.ScaleX;
			// Centres on the card's own AnchorBounds, which has the same size as the hint
			// container's, then shifts 15 pixels to the right.
			btn.X = AnchorBounds.Width * 0.5f - btn.Width * 0.5f +15f;
			btn.Y = AnchorBounds.Height*0.5f - btn.Height * 0.5f;
			btn.MouseChildren = btn.MouseEnabled = false;
			_hintContainer.AddChild(btn);

			BitmapBase fbIcon = new BitmapBase(UserInterface.Assets.friends.icon_facebook2, false, 50f, 50f);
			fbIcon.Height = 58;
			fbIcon.ScaleX = fbIcon.ScaleY;
			fbIcon.X = btn.X + btn.Width * 0.5f - fbIcon.Width * 0.5f +15f;
			fbIcon.Y = 35f;
			_hintContainer.AddChild(fbIcon);

			Textfield hintButtonText = new Textfield();
			hintButtonText.FontName = "Raleway_SemiBoldItalic";
			hintButtonText.TextColor = 0xFFFFFF;
			hintButtonText.Width = btn.Width-_levelSize;
			hintButtonText.AntiSpillType = AntiSpillType.None;
			hintButtonText.Align = TextFormatAlign.Center;
			hintButtonText.VAlign = TextFormatVAlign.Middle;
			hintButtonText.FontSize = 35;
			// Places the caption 40 pixels below the Facebook icon. Its text is set before _hint
			// is positioned, so _hint's Y can use the caption's measured TextHeight.
			hintButtonText.Y = fbIcon.Y + fbIcon.Height + 40f;
			hintButtonText.X = btn.X + btn.Width * 0.5f - hintButtonText.Width * 0.5f + 5f;
			hintButtonText.MouseEnabled = false;
			hintButtonText.Filters = TextColors.BlueShadow;
			hintButtonText.Text = "menu.CONNECT_TO_FB_HINT".LocString();
			_hintContainer.AddChild(hintButtonText);

			_hint = new Textfield();
			_hint.FontName = "rajdhani_semibold";
			_hint.TextColor = 14280946;
			_hint.Align = TextFormatAlign.Left;
			_hint.VAlign = TextFormatVAlign.Middle;
			_hint.FontSize = 27;
			_hint.X = btn.X + 50f;
			_hint.Y = hintButtonText.Y + hintButtonText.TextHeight + 2;
			_hint.Width = btn.Width-100;
			// Multiline with a 10-pixel height: the height acts as a minimum, and the actual
			// extent depends on the hint text assigned in SetHintContent.
			_hint.Height = 10;
			_hint.AntiSpillType = AntiSpillType.None;
			_hint.Multiline = true;
			_hint.MouseEnabled = false;
			_hintContainer.AddChild(_hint);
		}

		private void CreateFindContainer()
		{
			_findContainer = new ContainerControl();
			_findContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, width, height);
			_findContainer.MouseEnabled = _findContainer.MouseChildren = false;
			AddChild(_findContainer);

			// The green frame uses the same 299-wide, centred-plus-15 placement as the Facebook
			// button in the hint container, so the two tiles line up.
			BitmapBase btnFrame = new BitmapBase();
			btnFrame.Img = UserInterface.Assets.friends.btn_friend_green;
			btnFrame.Width = 299f;
			btnFrame.ScaleY = btnFrame.ScaleX;
			btnFrame.X = AnchorBounds.Width * 0.5f - btnFrame.Width * 0.5f +15f;
			btnFrame.Y = AnchorBounds.Height*0.5f - btnFrame.Height * 0.5f;
			_findContainer.AddChild(btnFrame);
			
			BitmapBase plus = new BitmapBase();
			plus.Img = UserInterface.Assets.friends.icon_add_friend;
			plus.X = AnchorBounds.Width * 0.5f - plus.Width*0.5f + _buttonSpacing;
			// Reuses the level size of 70 as the plus icon's top offset. The tint that follows
			// uses the same colour value as the label below.
			plus.Y = _levelSize;
			_findContainer.AddChild(plus);
			Colorize.Tint(plus, 2114169u, 100);

			Textfield sentText = new Textfield();
			sentText.FontName = "rajdhani_semibold";
			sentText.TextColor = 2114169u;
			sentText.Width = btnFrame.Width-90f;
			sentText.X = btnFrame.X + btnFrame.Width * 0.5f - sentText.Width * 0.5f;
			// The label sits 55 pixels under the plus icon, is narrowed by 90 pixels from the
			// frame's width and is centred on the frame.
			sentText.Y = plus.Y + plus.Height + 55f;
			sentText.Align = TextFormatAlign.Center;
			sentText.VAlign = TextFormatVAlign.Middle;
			sentText.FontSize = 35;
			sentText.MouseEnabled = false;
			sentText.Multiline = true;
			sentText.HtmlText = "menu.INVITE_FRIENDS".LocString();
			_findContainer.AddChild(sentText);
		}
	}
}

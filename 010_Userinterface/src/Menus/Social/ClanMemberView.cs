/*
 * Builds a fixed-layout card for one clan member with a background, an avatar with a level badge
 * at its lower right, a name, and a rank icon with the rank name beside it. The constructor
 * creates and styles every child once, but leaves them empty. SetContent then fills them from a
 * ClanMemberInfo and calls ScaleAndPlaceAvatar to size the new avatar image and move the badge
 * next to it. The static width is read in the constructor, so it must be set before any view is
 * created.
 */
using Game;
using Game.Components.PlayerProfile;
using Game.Social;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Controls;

namespace UserInterface.Menus.Social
{
    class ClanMemberView : Control
    {
        const float _height = 350f;
        const float _topBarHeight = 50f;
        const float _levelSize = 70f;
        const float _buttonWidth = 108f;
        const float _buttonHeight = 82f;
        const float _buttonSpacing = 30f;
        const float _buttonPadding = 20f;
        const float _avatarHeight = 168f;
        const float _avatarTopMargin = 50f;
        const float _margins = 10f;
        const float _hintButtonWidth = 355f;
        const float _hintButtonHeight = 80f;

		// children
		Textfield _name;
        Textfield _level;
        BitmapBase _rankIcon;
        Textfield _rankName;
        ContainerControl _levelContainer;
        BitmapBase _avatar;
        BitmapBase _bg;

        /// <summary>
        /// Shared by all instances and read during construction for AnchorBounds and the rank name
        /// width, so changing it later does not resize views that already exist.
        /// </summary>
        public static float width { get; set; }
        public static float height { get { return _height; } }
        public static float topBarHeight { get { return _topBarHeight; } }

        public GameSocialComponent.ClanMemberInfo Member { get; private set; }

        public ClanMemberView()
        {
            Name = "ClanMemberView";
            // Child elements get no mouse events, so clicks and hovers land on the card as a
            // whole.
            MouseChildren = false;

            AnchorBounds = new Rectangle(0, 0, width, _height);

            _bg = new BitmapBase()
            {
                Img = UserInterface.Assets.friends.btn_friend_blue,
                Width = 384f,
            };
            // Copying ScaleX after fixing Width keeps the background's aspect ratio.
            _bg.ScaleY = _bg.ScaleX;
            AddChild(_bg);

            _avatar = new BitmapBase();
            _avatar.Y = _avatarTopMargin;
            _avatar.MouseChildren = _avatar.MouseEnabled = false;
            AddChild(_avatar);

            _levelContainer = new ContainerControl();
            AddChild(_levelContainer);

            // The badge image is scaled to 70 wide, with its height following the same scale, and
            // the level number is centred over it inside one container that is positioned as a
            // unit.
            var level = new BitmapBase(UserInterface.Assets.Hud.icn_lvl, false, 50f, 50f);
            level.Width = _levelSize;
            level.ScaleY = level.ScaleX;
			level.MouseChildren = level.MouseEnabled = false;
			_levelContainer.AddChild(level);

            _level = new Textfield();
            _level.Width = _levelSize;
            _level.Height = level.Height;
            _level.FontSize = 45;
            _level.FontName = "rajdhani_semibold";
            _level.TextColor = 0xEAECF6;
            _level.AntiSpillType = AntiSpillType.None;
            _level.Align = TextFormatAlign.Center;
            _level.VAlign = TextFormatVAlign.Middle;
            _level.MouseEnabled = false;
            _levelContainer.AddChild(_level);

			_name = new Textfield();
            _name.Width = 282f;
            _name.Height = 50f;
            _name.FontSize = 40;
            _name.FontName = "rajdhani_semibold";
            _name.TextColor = 0x2E4765;
            _name.AntiSpillType = AntiSpillType.None;
            _name.Align = TextFormatAlign.Center;
            _name.VAlign = TextFormatVAlign.Middle;
            _name.MouseEnabled = false;
            _name.X = 35f;
            _name.Y = 238f;
            AddChild(_name);

            _rankIcon = new BitmapBase(UserInterface.Assets.clans.icon_crew_placeholder, false, 50f, 50f);
            _rankIcon.Width = 50f;
            _rankIcon.Height = 50f;
            _rankIcon.X = 360f;
            _rankIcon.Y = 60f;
            _rankIcon.MouseChildren = _rankIcon.MouseEnabled = false;
            AddChild(_rankIcon);

            _rankName = new Textfield();
            // The rank name starts 10 to the right of the icon: 360 + 50 + 10 = 420.
            _rankName.X = (_rankIcon.X + _rankIcon.Width + _margins);
            _rankName.Y = _rankIcon.Y;
            // Spans from x = 420 to the card's right edge, and from y = 60 down to the bottom,
            // giving a height of 350 - 60 = 290.
            _rankName.Width = (width - _rankName.X);
            _rankName.Height = (height - _rankName.Y);
            _rankName.FontSize = 40;
            _rankName.FontName = "rajdhani_semibold";
            _rankName.TextColor = 0x808598;
            _rankName.AntiSpillType = AntiSpillType.None;
            _rankName.Align = TextFormatAlign.Left;
            _rankName.VAlign = TextFormatVAlign.Top;
            _rankName.MouseEnabled = false;
            AddChild(_rankName);
        }

		public void SetContent(GameSocialComponent.ClanMemberInfo member)
		{
            Member = member;
            
          	_levelContainer.Visible = true;
            _bg.Visible = true;
            string memberName = Member.Player.info.DisplayName;
            int playerLevel = Member.Player.info.Level;
            string avatar = Member.Player.info.Avatar;

            // For the local player, the profile's empire name and level are shown instead of the
            // values in the member info.
            if(Member.Player.isMe)
            {
				var profile = GameDll.World.GetPlayerProfile();
				memberName = profile.EmpireName;
				playerLevel = profile.Level;
            }

            var loc = Stage.World.GetGlobalComponent<LocalizationComponent>();         

            _name.HtmlText = loc.ApplyIdealFont(
                 string.IsNullOrEmpty(memberName) ? "menu.DEFAULT_EMPIRE_NAME".LocString(false) : memberName);
            // A level of 0 or below is shown as "1".
            _level.Text = playerLevel > 0 ? playerLevel.ToString() : "1";
            _avatar.Img = string.IsNullOrEmpty(avatar) ? UserInterface.Assets.friends.img_friend_generic : avatar;
            // Must run after the image is assigned, because the avatar's width depends on the new
            // image's proportions.
            ScaleAndPlaceAvatar();
            _rankName.Text = Member.Data.Rank.RankName;
            _rankIcon.Visible = true;
		}

		private void ScaleAndPlaceAvatar()
        {
            _avatar.Height = _avatarHeight;
            // Setting the height to 168 and then copying ScaleY into ScaleX keeps the image's
            // aspect ratio, so its width varies with the image.
            _avatar.ScaleX = _avatar.ScaleY; 

            // The avatar is centred on the card and shifted 20 to the right; with a card width of
            // 400 and an avatar width of 168, X = 200 - 84 + 20 = 136.
            _avatar.X = AnchorBounds.Width * 0.5f - _avatar.Width * 0.5f + _buttonPadding;
            // The badge is centred 25 left of the avatar's right edge, and its bottom lines up
            // with the avatar's bottom.
            _levelContainer.X = _avatar.X + _avatar.Width - _levelContainer.Width * 0.5f - 25f;
            _levelContainer.Y = _avatar.Y + _avatar.Height - _levelContainer.Height;
        }
	}
}

/*
 * Builds a clickable friend tile: a square content area holding a circular avatar, an optional
 * Facebook marker, a level badge and a name strip, plus an arrow on one side. The constructor
 * fixes the whole layout from width and height. SetContent then fills it from a Player and redraws
 * the avatar. The flipped flag chooses which side the arrow sits on.
 */
namespace UserInterface.Menus.Market
{
    using EngineOnline.OnlinePlatform;
    using Game.Social;
    using Game.Utils;
    using Ixtarex.Aspects;
    using Ixtarex.Engine.UI;
    using Ixtarex.Engine.UI.Controls;
    using UserInterface.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;

    [Aspect]
    public class MarketFriendsButton : Control
    {
        private Sprite _friendAvatar;
        private BitmapBase _fbIcon;
        private Textfield _level;
        private Textfield _friendName;
        /// <summary>
        /// Side length of the drawn avatar: the button height minus the name strip.
        /// </summary>
        private float _avatarSize;
        private const float _nameHeight = 40f;
        private const float _levelSize = 50f;

        public MarketFriendsButton(float width, float height, bool flipped = false)
        {
            this.AnchorBounds = new Rectangle(0, 0, width, height);
            // For example, a height of 200 gives an avatar of 200 - 40 = 160.
            _avatarSize = height - _nameHeight;

            // Square content area as wide as the button is tall. It holds everything except the
            // arrow.
            var content = new ContainerControl();
            content.AnchorBounds = new Rectangle(0, 0, height, height);
            this.AddChild(content);

            _friendAvatar = new Sprite();
            _friendAvatar.X = 20;
            _friendAvatar.Y = 10;
            content.AddChild(_friendAvatar);

            // When Facebook is being removed, the icon is never created and _fbIcon stays null,
            // which SetContent checks.
            if (!GameUtils.IsRemovingFacebook)
            {
                _fbIcon = new UserInterface.Controls.BitmapBase(UserInterface.Assets.friends.icon_facebook, false, _levelSize, _levelSize);
                _fbIcon.Width = _nameHeight;
                _fbIcon.Height = _nameHeight;
                _fbIcon.X = height - _nameHeight;
                content.AddChild(_fbIcon);
            }

            _friendName = new Textfield()
            {
                Y = height - _nameHeight,
                Width = height,
                Height = _nameHeight,
                FontSize = 30,
                FontName = "rajdhani_semibold",
                TextColor = 0xeaecf6,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Baseline,
            };
            content.AddChild(_friendName);

            var lvlBg = new BitmapBase(UserInterface.Assets.Hud.icn_lvl, false, _levelSize, _levelSize);
            lvlBg.Width = _levelSize;
            lvlBg.ScaleY = lvlBg.ScaleX;
            lvlBg.X = height - _levelSize;
            // Places the badge just above the name strip, overlapping it by 5.
            lvlBg.Y = height - _friendName.Height - lvlBg.Height + 5;
            content.AddChild(lvlBg);

            _level = new Textfield()
            {
                X = height - _levelSize,
                Y = height - _friendName.Height - lvlBg.Height + 5,
                Width = _levelSize,
                Height = lvlBg.Height,
                FontSize = 30,
                FontName = "rajdhani_semibold",
                TextColor = 0xeaecf6,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Center,
            };
            content.AddChild(_level);

            var arrow = new BitmapBase(UserInterface.Assets.common.icon_arrow, false, _levelSize, _levelSize);
            // The arrow is 75% of the button height, scaled evenly and vertically centered.
            arrow.Height = height * 0.75f;
            arrow.ScaleX = arrow.ScaleY;
            arrow.Y = (height - arrow.Height) / 2;
            this.AddChild(arrow);

            // The flipped case mirrors the arrow with a negative X scale and anchors it at X =
            // width, so it draws leftward and ends at the right edge while the content stays at X
            // 0. Otherwise the arrow stays at the left edge and the content is shifted right past
            // it.
            if (flipped)
            {
                arrow.ScaleX *= -1;
                arrow.X = width;
            }
            else
            {
                content.X = arrow.Width;
            }
        }

        /// <summary>
        /// data and data.info must not be null, because both are dereferenced without checks.
        /// </summary>
        public void SetContent(Player data)
        {
            _friendName.Text = (!string.IsNullOrEmpty(data.info.DisplayName) ? data.info.DisplayName : "menu.DEFAULT_EMPIRE_NAME".LocString());
            // A level of zero or below is shown as 1.
            _level.Text = data.info.Level > 0 ? data.info.Level.ToString() : "1";
            // With no avatar set, the generic friend image is loaded from the menu asset folder.
            // Otherwise the avatar value is used as a file path.
            string avatar = string.IsNullOrEmpty(data.info.Avatar) ? "Menus/assets/png/" + UserInterface.Assets.friends.img_friend_generic : data.info.Avatar;
            var bmpData = BitmapData.FromFile(avatar);
            // Scale is reset to 1 so the circle is drawn at the bitmap's own pixel size before
            // being rescaled.
            _friendAvatar.ScaleX = _friendAvatar.ScaleY = 1f;
            _friendAvatar.Graphics.BeginBitmapFill(bmpData, new Rectangle(0f, 0f, bmpData.Width, bmpData.Height));
            // Draws a circle of the bitmap's width as its diameter, filled with the bitmap, which
            // crops the avatar to a round shape.
            _friendAvatar.Graphics.DrawCircle(bmpData.Width / 2f, bmpData.Width / 2f, bmpData.Width / 2f);
            _friendAvatar.Graphics.EndFill();
            // Rescales the drawn circle to _avatarSize on both axes, whatever the bitmap's
            // original size.
            _friendAvatar.Width = _friendAvatar.Height = _avatarSize;

            if (_fbIcon != null)
            {
                // The icon is shown only for players whose connection exists and uses a Facebook
                // credential.
                _fbIcon.Visible = data.connection != null && data.connection.Credential.CredentialType == CredentialType.facebook;
            }
        }
    }
}

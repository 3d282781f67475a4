/*
 * Builds one clan row for a social menu: a background, a square avatar area on the left whose side
 * equals the row height, a top bar holding the clan name, and right-aligned action buttons below
 * it. Init builds every child once. SetContent then swaps in a clan record and three callbacks,
 * shows the buttons that fit the player's membership, and re-runs the horizontal layout. Each
 * button click passes the stored record, plus the clicked button for join and leave, to the
 * callback SetContent last supplied. Until SetContent is called, all callbacks are null and clicks
 * do nothing.
 */
using System;
using Game.Utils;
using Game.Social;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Social
{
	internal class ClanView : Control
	{
		private Action<GameSocialComponent.ClanInfo, FancyButton> _onJoin;
		private Action<GameSocialComponent.ClanInfo, FancyButton> _onLeave;
		private Action<GameSocialComponent.ClanInfo> _onDetails;
	    private Textfield _clanName;
	    private Controls.BitmapBase _avatar;
	    private FancyButton _joinButton;
	    private FancyButton _leaveButton;
	    private FancyButton _detailsButton;
	    private HorizontalLayout _layout;
	    #region Static Variables

	    /// <summary>
	    /// Used only by the parameterless constructor; if it is never assigned, it stays 0f and
	    /// that row has zero width.
	    /// </summary>
	    public static float width { get; set; }

	    public static float height
	    {
	        get { return _height; }
	    }

	    #endregion

	    #region Constant Variables

	    private const float _height = 200f;
        private const float _topBarHeight = 50f;
        private const float _buttonWidth = 200f;
        private const float _buttonHeight = 70f;
        private const float _buttonSpacing = 30f;
        private const float _buttonPadding = 20f;
        private const string _assetsPath = "Menus/assets/png/";

        #endregion

        #region Properties

        public GameSocialComponent.ClanInfo data { get; private set; } = null;

        #endregion

        #region Initialization

        /// <summary>
        /// Takes its width from the static property and its height from the 200f constant.
        /// </summary>
        public ClanView()
	    {
		    Init(width, _height);
	    }
        public ClanView(float width, float height)
		{
		    Init(width, height);
		}
        private void Init(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            var bg =new NineSliceSprite(_assetsPath + Assets.common.grey_gradient_vertical, width, height, 1, 1, 1, 1)
            {
                Name                  = "Background",
                MouseChildren         = false,
                MouseEnabled          = false
            };
            AddChild(bg);
            // The left square of side height is kept for the avatar. The top bar starts one pixel
            // inside it and runs to the right edge: with width 1000 and height 200, X is 199 and
            // Width is 801, ending at 1000.
            var topBarBg = new Controls.BitmapBase(Assets.common.grey_gradient_horizontal, false, _topBarHeight, _topBarHeight);
            topBarBg.Name = "Top Bar BG";
            topBarBg.X = height - 1;
            topBarBg.Width = width - height + 1;
            topBarBg.Height = _topBarHeight;
            topBarBg.MouseChildren = false;
            topBarBg.MouseEnabled = false;
            AddChild(topBarBg);

            _avatar = new Controls.BitmapBase();
            _avatar.Name = "Clan Avatar";
            _avatar.MouseChildren = false;
            _avatar.MouseEnabled = false;
            AddChild(_avatar);

            _clanName = new Textfield();
            _clanName.Name = "Clan Name Text Field";
            _clanName.X = height;
            // The name starts where the avatar square ends and stops _topBarHeight short of the
            // right edge: with 1000 by 200 it sits at X 200 and is 750 wide.
            _clanName.Width = width - height - _topBarHeight;
            _clanName.Height = _topBarHeight;
            _clanName.FontSize = 40;
            _clanName.FontName = "rajdhani_semibold";
            _clanName.TextColor = 0xD0CECEu;
            _clanName.AntiSpillType = AntiSpillType.None;
            _clanName.Align = TextFormatAlign.LEFT;
            _clanName.VAlign = TextFormatVAlign.MIDDLE;
            _clanName.MouseEnabled = false;
            AddChild(_clanName);

            var buttonsContainer = new ContainerControl();
            buttonsContainer.Name = "Buttons Container";
            // The container fills the area right of the avatar and below the top bar, minus
            // padding on the right and bottom: with 1000 by 200 it is 780 by 130, placed at (200,
            // 50).
            buttonsContainer.AnchorBounds = new Rectangle(0, 0, width - height - _buttonPadding,
                height - _topBarHeight - _buttonPadding);
            buttonsContainer.X = height;
            buttonsContainer.Y = _topBarHeight;
            buttonsContainer.MouseEnabled = false;
            AddChild(buttonsContainer);

            _detailsButton = MenuUtils.CreateNineSliceButton(_buttonWidth, _buttonHeight, _assetsPath + Assets.common.btn_generique,
                "menu.SHOW_CLAN_DETAILS".LocString(), 35, 0u,
                TextFormatAlign.CENTER, font: "rajdhani_semibold", textMargins: 20);
            _detailsButton.Name = "Details Button";
            _detailsButton.onClick += ShowDetails;
            buttonsContainer.AddChild(_detailsButton);
            
            _joinButton = MenuUtils.CreateNineSliceButton(_buttonWidth, _buttonHeight, _assetsPath + Assets.common.btn_generique_blue,
                "menu.JOIN_CLAN".LocString(), 35, 0xFFFFFFu,
                TextFormatAlign.CENTER, font: "rajdhani_semibold", textMargins: 20);
            _joinButton.Name = "Join Button";
            _joinButton.interactable = true;
            _joinButton.onClick += Join;
            buttonsContainer.AddChild(_joinButton);

            _leaveButton = MenuUtils.CreateNineSliceButton(_buttonWidth, _buttonHeight, _assetsPath + Assets.common.btn_generique_red,
                "menu.LEAVE_CLAN".LocString(), 35, 0xFFFFFFu,
                TextFormatAlign.CENTER, font: "rajdhani_semibold", textMargins: 20);
            _leaveButton.Name = "Leave Button";
            _leaveButton.onClick += Leave;
            buttonsContainer.AddChild(_leaveButton);

            // Buttons are anchored to the right and vertically centred in the container, 30 apart,
            // in the order they were added: details, join, leave.
            _layout = new HorizontalLayout();
            _layout.HAnchor = HorizontalAnchor.RIGHT;
            _layout.VAnchor = VerticalAnchor.MIDDLE;
            _layout.HSpacing = _buttonSpacing;
            _layout.Container = buttonsContainer;
            _layout.UpdateLayout();
        }
        #endregion
        #region UI Event Listeners

        /// <summary>
        /// Sends the clicked button along so the callback can act on it directly.
        /// </summary>
        void Join()
        {
            _onJoin?.Invoke(data, _joinButton);
        }

        void Leave()
        {
            _onLeave?.Invoke(data, _leaveButton);
        }

        void ShowDetails()
        {
            _onDetails?.Invoke(data);
        }

        #endregion

        #region Public Methods

        public void SetContent(GameSocialComponent.ClanInfo data, Action<GameSocialComponent.ClanInfo, FancyButton> onJoin, 
            Action<GameSocialComponent.ClanInfo, FancyButton> onLeave, Action<GameSocialComponent.ClanInfo> onDetails)
        {
            // Replaces any record and callbacks from an earlier call, so one view can be reused
            // for different clans.
            this.data = data;
            _onJoin = onJoin;
            _onLeave = onLeave;
            _onDetails = onDetails;

            // An empty row hides all three buttons, shows a placeholder name and clears the avatar
            // image.
            if (data == null)
            {
                _joinButton.Visible = false;
                _leaveButton.Visible = false;
                _detailsButton.Visible = false;
                // Layout is re-run after visibility changes so the button arrangement follows the
                // new state.
                _layout.UpdateLayout();
                _clanName.Text = "---";
                _avatar.Img = null;
            }
            else
            {
                // Join shows only for non-members. Leave shows for members and owners. Any other
                // membership state shows neither button.
                _joinButton.Visible = data.PlayerMembership == EMembershipState.NonMember;
                _leaveButton.Visible = data.PlayerMembership == EMembershipState.Member ||
                                       data.PlayerMembership == EMembershipState.Owner;
                // Details shows only when a details callback was given, whatever the membership.
                _detailsButton.Visible = _onDetails != null;
                _layout.UpdateLayout();
                _clanName.Text = data.DisplayName;
                // A null or empty AvatarUrl falls back to a built-in badge.
                _avatar.Img = string.IsNullOrEmpty(data.Clan.AvatarUrl)? Assets.clans.badge_1 : data.Clan.AvatarUrl;
                // Uses the 200f constant, not the height passed to the constructor.
                _avatar.Height = _height;
                // Copies the vertical scale to the horizontal one so the image is scaled evenly
                // after its height is set.
                _avatar.ScaleX = _avatar.ScaleY;
            }
        }

        #endregion
	}
}

/*
 * Shows a popup for one friend: a faint full-viewport backdrop, then a centred window with a round
 * avatar, the friend's name, a description and one action button. Show builds every child from the
 * FriendPopupData carried in data.Data, so that payload and its friend must be set. The action
 * button passes the friend to the optional callback and then hides the popup. The close button and
 * a tap on the backdrop hide it without calling the callback.
 */
namespace UserInterface.Popups
{
    using Ixtarex.Aspects;
    using Game;
    using Game.Utils;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Filters;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Layout;
    using UserInterface.Utilities;
    using UserInterface.Widgets;
    using UserInterface.Widgets.FlatGrey;
    using UserInterface.Popups.Params;

    internal class FriendPopup : PopupBase
    {
        public FriendPopup()
        {
            Name = "FriendPopup";
        }

        /// <summary>
        /// Builds all children on each call. data.Data must be a FriendPopupData, because with any
        /// other type the cast yields null and the first member access throws.
        /// </summary>
        public override void Show(PopupData data)
        {
            base.Show(data);

            Rectangle localViewPort = LocalViewport;

            Sprite background = new Sprite();
            AddChild(background);

            //Draw background, to catch mouse clicks and prevent them from reaching the menu behind
            Draw.DrawRectangle(localViewPort, 0, background);
            // The low alpha keeps the menu behind visible while the rectangle is still there to
            // receive taps, and a tap hides the popup.
            background.Alpha = 0.05f;

            background.TouchTap += delegate (object sender, TouchEventArgs touchEvent)
            {
                Hide();
            };

            var popupData       = data.Data as FriendPopupData;

            // The footer height reserves the bottom bar that later holds the action button.
            _window             = new TopBarWindow(popupData.title, TopBarWindow.Style.Popup, _footerHeight);
            _window.HAnchor     = HorizontalAnchor.Center;
            _window.VAnchor     = VerticalAnchor.Center;
            _window.closeButton.Visible = true;
            _window.closeButton.onClick += Hide;
            AddChild(_window);

            var avatarLayout            = new ContainerControl();
            // A fixed 180x180 box, so the vertical layout reserves the avatar's space whatever
            // size the image has.
            avatarLayout.AnchorBounds   = new Rectangle(0, 0, _avatarSize, _avatarSize);
            _window.content.AddChild(avatarLayout);

            string assetPath;
            // A null or empty Avatar falls back to the generic friend image under the menu assets
            // folder.
            if(!string.IsNullOrEmpty(popupData.friend.Avatar))
            {
                assetPath = popupData.friend.Avatar;
            }
            else
            {
                assetPath = "Menus/assets/png/" + Assets.friends.img_friend_generic;
            }

            BitmapData bitmapData = BitmapData.FromFile(assetPath);
            Sprite rectangle = new Sprite
            {
                ScaleY = 1,
                ScaleX = 1,
            };
            rectangle.Graphics.BeginBitmapFill(bitmapData, new Rectangle(0, 0, bitmapData.Width, bitmapData.Height));
            // Centre and radius both come from the image width, so the circle spans the full width
            // from the top. A 200x300 image gives a circle at (100,100) with radius 100, and the
            // lower part of the image is left out.
            rectangle.Graphics.DrawCircle(bitmapData.Width / 2f, bitmapData.Width / 2f, bitmapData.Width / 2f);
            rectangle.Graphics.EndFill();
            // Setting both sides scales the circle's bounds to the avatar size. A 256-wide image,
            // for example, is scaled by 180/256.
            rectangle.Height    = _avatarSize;
            rectangle.Width     = _avatarSize;
            avatarLayout.AddChild(rectangle);

            var friendName                      = new Textfield();
            // Leaves _hMargins on each side. A content width of 800 gives 700.
            friendName.Width                    = _window.content.AnchorBounds.Width - _hMargins * 2;
            friendName.Height                   = 60;
            friendName.FontSize                 = 40;
            friendName.FontName                 = "rajdhani_semibold";
            friendName.TextColor                = 3424846;
            friendName.AntiSpillType            = AntiSpillType.ReduceFont;
            friendName.Align                    = TextFormatAlign.Center;
            friendName.VAlign                   = TextFormatVAlign.Middle;
            LocalizationComponent localization  = Stage.World.GetGlobalComponent<LocalizationComponent>();
            // A null or empty display name falls back to the localized default empire name. The
            // font-adjusted result goes through an as string cast, so a non-string result leaves
            // HtmlText null.
            friendName.HtmlText                 = localization.ApplyIdealFont(string.IsNullOrEmpty(popupData.friend.DisplayName) ?  "menu.DEFAULT_EMPIRE_NAME".LocString() : popupData.friend.DisplayName) as string;
            _window.content.AddChild(friendName);

            var description                     = new Textfield();
            description.FontName                = "rajdhani_semibold";
            description.TextColor               = 3424846;
            description.Width                   = _window.content.AnchorBounds.Width - _hMargins * 2;
            description.Height                  = 100;
            description.Align                   = TextFormatAlign.Center;
            description.VAlign                  = TextFormatVAlign.Top;
            description.AntiSpillType           = AntiSpillType.None;
            description.FontSize                = 40;
            description.Multiline               = true;
            description.Text                    = popupData.desc;
            _window.content.AddChild(description);

            var verticalLayout                  = new VerticalLayout();
            verticalLayout.HAnchor              = HorizontalAnchor.Center;
            verticalLayout.VAnchor              = VerticalAnchor.Center;
            verticalLayout.Container            = _window.content;
            // Runs only after the avatar, name and description have all been added to the content.
            verticalLayout.UpdateLayout();

            FancyButton button = MenuUtils.CreateNineSliceButton(
                320,
                80,
                "Menus/assets/png/" + Assets.common.btn_generique_green,
                popupData.buttonName,
                40,
                3814706,
                TextFormatAlign.Center
                );
            // The lambda captures this call's popupData, so each button reports the friend it was
            // built for.
            button.onClick += () => { Click(popupData); };
            _window.bottomBar.AddChild(button);

            var horizontalLayout                = new HorizontalLayout();
            horizontalLayout.HAnchor            = HorizontalAnchor.Center;
            horizontalLayout.VAnchor            = VerticalAnchor.Center;
            horizontalLayout.Container          = _window.bottomBar;
            // Centres the single button in the bottom bar, once it has been added.
            horizontalLayout.UpdateLayout();
        }

        /// <summary>
        /// Calls the callback, if one is set, before hiding, so the callback runs while the popup
        /// is still open.
        /// </summary>
        void Click(FriendPopupData popupData)
        {
            popupData.callback?.Invoke(popupData.friend);
            Hide();
        }

        /// <summary>
        /// Replaced on every Show.
        /// </summary>
        TopBarWindow                _window;

        const float                 _hMargins       = 50;
        const float                 _vMargins       = 50;
        const float                 _avatarSize     = 180;
        /// <summary>
        /// Passed to TopBarWindow as the height of its bottom bar.
        /// </summary>
        const float                 _footerHeight   = 140;
    }
}

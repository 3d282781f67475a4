/*
 * Builds a find-friends panel with three parts: a header row showing the player's own code on a
 * button next to a server name, a search row with a "#" label, a text input and a search button,
 * and a scrolling list of sent friend requests under a fading gradient. The owner pushes data in
 * through SetAlias, SetServerName and RefreshRequests. User actions go back out through the
 * findFriend and cancelFriendRequest delegates. RefreshRequests stores the list and sets the item
 * count, and the scrolling list then pulls each row through OnSentRequestData. The stored alias
 * decides whether a search is forwarded and whether copy and share do anything.
 */
using System.Collections.Generic;
using EngineOnline.OnlinePlatform;
using Game.Social;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Popups;
using UserInterface.Popups.Params;
using UserInterface.Prompts;
using UserInterface.Utilities;
using UserInterface.Widgets;
using static UserInterface.Utilities.MenuUtils;

namespace UserInterface.Menus.Social
{
    [FastAccess]
    internal class FindFriendsView : Control, IFastAccess
    {
        public delegate void CancelFriendRequest(SocialRequestObject request);

        /// <summary>
        /// Receives the input field's raw text; the "#" shown before the field is a separate label
        /// and is not part of that text.
        /// </summary>
        public delegate void FindFriend(string tag);

        public FindFriend findFriend;

        public CancelFriendRequest cancelFriendRequest;

        /// <summary>
        /// Held by reference and read by index in OnSentRequestData, so RefreshRequests must set it
        /// before the list asks for rows.
        /// </summary>
        List<PlayerRequest> _sentRequests;

        ScrollingList _sentRequestsView;

        FancyButton _alias;

        TextBase _serverName;

        TextInputField _findFriendField;

        FancyButton _findFriendButton;

        /// <summary>
        /// Alias without its "#" prefix. It stays null until SetAlias is called; while it is null
        /// or empty, copy and share do nothing and every non-empty search is forwarded.
        /// </summary>
        string _aliasStr;

        const int _columns = 2;
        const float _headerHeight = 184f;
        /// <summary>
        /// Besides the search button's width, this value also sets the header row height and the
        /// gradient height.
        /// </summary>
        const float _buttonWidth = 100f;
        const float _textfieldWidth = 1000f;
        const float _textfieldHeight = 80f;
        const float _vMargins = 25f;
        const float _hMargins = 25f;
        const float _textHMargin = 50f;
        const float _friendsSpacing = 30f;

        /// <summary>
        /// Lays out the children top to bottom: the header row at its default Y, the search row
        /// directly beneath it, then the list at Y 209 and the gradient at the bottom. The add
        /// order matters, because later children draw over earlier ones.
        /// </summary>
        public FindFriendsView(float width, float height)
        {
            AnchorBounds = new Rectangle(0f, 0f, width, height);
            
            // Your Code button & label
            var yourCodeButton = new Textfield
            {
                FontName = Constants.RAJDHANI_SEMIBOLD,
                TextColor = 0xEAECF6U,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Middle,
                FontSize = 45,
                X = 64f,
                Text = "menu.YOUR_CODE_BUTTON_LABEL".LocString(),
                Height = _buttonWidth,
                Width = 200f,
                AntiSpillType = AntiSpillType.None
            };
            AddChild(yourCodeButton);

            // The "Alias" text is only a placeholder until SetAlias rewrites the button's "Label"
            // child.
            _alias = CreateNineSliceButton(200f, _buttonWidth, "Menus/assets/png/" + common.btn_generique_blue,
                "Alias", 40, 0x3A3532U, TextFormatAlign.Center, null, 0, 0, 20);
            _alias.MouseChildren = false;
            _alias.Name = "AliasButton";
            // Header items chain horizontally: the label sits at 64 with width 200, so the alias
            // button starts at 264, and the server name follows after the button's anchor width.
            _alias.X = yourCodeButton.X + yourCodeButton.Width;
            _alias.onClick += OnCopyAlias;
            AddChild(_alias);

            // Server Name
            _serverName = new TextBase();
            _serverName.FontName = Constants.RAJDHANI_SEMIBOLD;
            _serverName.FontSize = 45;
            _serverName.TextColor = 0xFFC000U;
            _serverName.X = _alias.X + _alias.AnchorBounds.Width;
            _serverName.Height = _buttonWidth;
            _serverName.Align = TextFormatAlign.Left;
            _serverName.VAlign = TextFormatVAlign.Middle;
            AddChild(_serverName);

            // Find Friend field
            var findFriendField = CreateFindFriendField(AnchorBounds.Width - _buttonWidth, _textfieldHeight);
            findFriendField.X = _textHMargin;
            findFriendField.Y = yourCodeButton.Y + yourCodeButton.Height;
            AddChild(findFriendField);

            // List
            FriendView.width = 365f;
            var layout = new GridLayout();
            layout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            layout.CellWidth = FriendView.width;
            layout.CellHeight = 1f;
            layout.VSpacing = _friendsSpacing;
            layout.HSpacing = _friendsSpacing;
            layout.HAnchor = HorizontalAnchor.None;
            layout.VAnchor = VerticalAnchor.TOP;
            // Example with a height of 900: the inner bounds are 900 - 50 - 184 = 666 tall. The
            // outer bounds start one FriendView.height above zero and run past the inner bottom by
            // more than one row height.
            Rectangle innerBounds = new Rectangle(0f, 0f, width - _textHMargin - 4f, height - _textHMargin - _headerHeight);
            Rectangle outerBounds = new Rectangle(0f, -FriendView.height, width, height - _headerHeight + FriendView.height * 2f);
            RectangleSprite mask = new RectangleSprite(
                new Rectangle(0f, 0f, width, height), Color32.Black, Color32.Black);
            // The mask has input disabled so it never catches clicks meant for the rows it is both
            // parented to and used as a mask for.
            mask.MouseChildren = mask.MouseEnabled = false;
            _sentRequestsView = new ScrollingList(typeof(FriendView))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };
            _sentRequestsView.X = 29f;
            _sentRequestsView.Y = 209f;
            _sentRequestsView.AddChild(mask);
            // Rows are filled on demand when the list needs them, not all at once.
            _sentRequestsView.ItemData += OnSentRequestData;
            AddChild(_sentRequestsView);

            // Gradient
            var gradient = new BitmapBase(common.bottom_gradient, false, _textHMargin, _textHMargin);
            gradient.Tint(0x04161DU);
            gradient.Alpha = 0.7f;
            gradient.Width = width;
            gradient.Height = _buttonWidth;
            // The +2 pushes the gradient slightly past the bottom edge. Because it is added last
            // and ignores the mouse, it fades the list while the rows under it stay clickable.
            gradient.Y = height - gradient.Height + 2;
            gradient.MouseChildren = gradient.MouseEnabled = false;
            AddChild(gradient);
        }

        /// <summary>
        /// The stored value has no "#", but the displayed label and the copied text both add one.
        /// OnFindFriend compares the typed text against the stored value.
        /// </summary>
        public void SetAlias(string alias)
        {
            _aliasStr = alias;

            var label = _alias.additionalContent.GetChildByName("Label") as TextBase;
            label.Text = "#" + _aliasStr;
        }

        public void SetServerName(string name)
        {
            _serverName.Text = name.ToLocalUpper();
        }

        /// <summary>
        /// Setting ItemCount makes the scrolling list request rows again through OnSentRequestData.
        /// </summary>
        public void RefreshRequests(List<PlayerRequest> sentRequests)
        {
            _sentRequests = sentRequests;
            _sentRequestsView.ItemCount = _sentRequests.Count;
        }

        /// <summary>
        /// Each row gets OnCancelFriendRequest as its cancel callback, so cancellations pass
        /// through the null check before reaching the owner.
        /// </summary>
        void OnSentRequestData(object sender, ListViewItemEventArgs e)
        {
            PlayerRequest request = _sentRequests[e.ItemIndex];
            FriendView friendView = e.DisplayItem as FriendView;
            friendView.SetSentRequestContent(request, OnCancelFriendRequest);
        }

        void OnFindFriend()
        {
            // The comparison is exact and case-sensitive. With alias "ABC1", typing "ABC1" shows
            // the prompt, while "abc1" is passed to findFriend.
            if (!string.IsNullOrEmpty(_findFriendField.text))
            {
                if (_aliasStr == null || _findFriendField.text != _aliasStr)
                    findFriend?.Invoke(_findFriendField.text);
                else 
                    ShowSameAliasPrompt();
            }
        }

        void ShowSameAliasPrompt()
        {
            // If the view is not attached to a stage, no prompt is shown and the search is
            // silently dropped.
            if (Stage != null)
            {
                // Base localization key; the title, subtitle and description keys are built from
                // it by adding suffixes.
                string errorMessage = "menu.ERROR_CANT_BEFRIEND_YOURSELF";
                PromptData data = new PromptData
                {
                    title = (errorMessage + "_TITLE").LocString(),
                    subtitle = (errorMessage + "_SUBTITLE").LocString(),
                    desc = (errorMessage + "_DESC").LocString(),
                    promptType = PromptType.Alert
                };
                data.buttons.Add(new PromptData.ButtonData
                {
                    name = "menu.OK".LocString(),
                    img = "Menus/assets/png/" + common.btn_generique_green,
                    callback = null
                });
                DisplayObjectUtilities.GetRoot(Stage).PromptManager.ShowPrompt(data);
            }
        }

        /// <summary>
        /// Copies "#" plus the alias, then shows a popup with an OK button. A Share button is added
        /// only on iOS or Android, and only when the legal manager component exists and does not
        /// forbid social networks.
        /// </summary>
        void OnCopyAlias()
        {
            if (!string.IsNullOrEmpty(_aliasStr))
            {
                PlatformInfo.CopyTextToClipBoard("#" + _aliasStr);

                var data = new GenericPopupData();
                data.buttons.Add(new GenericPopupData.ButtonData { name = "menu.OK".LocString(), img = "Menus/assets/png/" + common.btn_generique_green });
                
                // The "?? true" treats a missing LegalManagerComponent as forbidden, so the Share
                // button is left out.
                if (!(Game.GameDll.World.GetGlobalComponent<Game.Components.Legal.LegalManagerComponent>()?.IsForbiddenSocialNetworks() ?? true) &&
                    (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS ||
                    PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android))
                    data.buttons.Add(new GenericPopupData.ButtonData { name = "menu.SHARE_CODE".LocString(), img = "Menus/assets/png/" + common.btn_generique_green, callback = OnShareAlias });

                var popupData = new PopupData(typeof(GenericPopup), data) { desc = "menu.COPIED_TO_CLIPBOARD".LocString() };
                DisplayObjectUtilities.GetRoot(Stage).PopupManager.ShowPopup(popupData);
            }
        }

        /// <summary>
        /// The share message formats the bare alias, without "#", into the localized template.
        /// </summary>
        void OnShareAlias()
        {
            if (!string.IsNullOrEmpty(_aliasStr))
            {
                PlatformInfo.ShareInfo("menu.SHARE_CODE_TITLE".LocString(),
                    string.Format("menu.SHARE_CODE_MESSAGE".LocString(), _aliasStr),
                    "menu.SHARE_CODE_VIA_TITLE".LocString());
            }
        }

        void OnCancelFriendRequest(SocialRequestObject request)
        {
            if (request != null)
                cancelFriendRequest?.Invoke(request);
        }

        /// <summary>
        /// Builds the search row inside a container whose size is passed in; the input, the button
        /// and the "#" label are all placed relative to it.
        /// </summary>
        ContainerControl CreateFindFriendField(float width, float height)
        {
            var container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0f, 0f, width, height);

            // The input is one button width narrower than the container and is inset 8 at top and
            // bottom, hence height - 16 and Y 8.
            _findFriendField = new TextInputField(width - _buttonWidth, height - 16f, 55, 20, "Menus/assets/png/" + common.img_skewed, new Borders(0f, 12f, 0f, 12f),
                Constants.RAJDHANI_SEMIBOLD, 0x2E4765U);
            _findFriendField.Y = 8;
            container.AddChild(_findFriendField);

            // The search button fills the container's height at its right edge and shows only an
            // icon, with no text.
            _findFriendButton = CreateNineSliceButton(_buttonWidth, container.AnchorBounds.Height,
                "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_blue, "", 40, 0,  
                TextFormatAlign.Center, "Menus/assets/png/" + common.icon_find, 10, 0, 20);
            _findFriendButton.MouseChildren = false;
            _findFriendButton.Name = "SearchFriendButton";
            _findFriendButton.onClick += OnFindFriend;
            _findFriendButton.X = container.AnchorBounds.Width - _buttonWidth;
            container.AddChild(_findFriendButton);

            // Added after the input so the "#" draws on top of it at X 20. Mouse input is disabled
            // so clicks reach the field underneath.
            var hash = new Textfield
            {
                FontName = Constants.RAJDHANI_SEMIBOLD,
                TextColor = 0x3A3532U,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                FontSize = 45,
                X = 20,
                Width = _textfieldHeight,
                Height = height,
                AntiSpillType = AntiSpillType.None,
                Text = "#",
                MouseEnabled = false
            };
            container.AddChild(hash);

            return container;
        }
    }
}

/*
 * Builds a panel for increasing inventory storage: a titled window with a description of the next
 * capacity, a recipe view of the cost, and a bottom strip holding a confirm button and a watch-ads
 * button. All content sits in one sliding container that starts shifted left by a sixth of its
 * width and nearly transparent. Open fills the recipe and tweens that container in, and Close
 * tweens it back out to the same offset. EnableExpandButton decides which of the two bottom
 * buttons is visible, and SetNextStorageAmount rewrites the description with the capacity the
 * upgrade would give.
 */
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Controls;
using UserInterface.Popups.Resolver;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Animation;
using Game.Components.PlayerProfile;
using Game.Components;
using Game.Utils;
using Game.Utils.Extensions;
using Game;
using Loc = Game.Utils.LocStringExtensions;

namespace UserInterface.Menus.Inventory
{
    internal class UpgradeStoragePanel : Control
    {
        public ResolverView recipe { get; private set; }
        public TopBarWindow window { get; private set; }
        public FancyButton confirmUpgradeButton { get; private set; }
        public FancyButton watchAdsButton { get; private set; }
        public GameAdsComponent gameAdsComponent { get; private set; }
        public bool hasAds { get; private set; } = false;
        private Textfield _buttonLabel;
        private Textfield _description;
        /// <summary>
        /// Holds all visible content so Open and Close only need to animate this one control.
        /// </summary>
        private ContainerControl _slidingPanel;
        /// <summary>
        /// Stops repeated Open or Close calls from restarting a tween that is already heading to
        /// the same state.
        /// </summary>
        private bool _isOpened;
        private Tween _animShow;
        private Tween _animHide;
        private float _animDuration = 400f;

        private const float _hMargins = 20f;
        private const float _vMargins = 25f;
        private const float _descriptionHeight = 135f;

        public UpgradeStoragePanel(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            gameAdsComponent = GameDll.World.GetGameAdsComponent();

            _slidingPanel = new ContainerControl();
            _slidingPanel.AnchorBounds = new Rectangle(0, 0, width, height);
            // Hidden position; for a width of 600 this is X = -100, matching the target Close
            // tweens back to.
            _slidingPanel.X = -width / 6f;

            //This fixes the issue where the topbar backarrow button does not recieve input.
            _slidingPanel.Alpha = 1e-05f;

            AddChild(_slidingPanel);

            window = new TopBarWindow(AnchorBounds.Width + _hMargins, AnchorBounds.Height, Loc.LocString("menu.INCREASE_STORAGE"), TopBarWindow.Style.MediumMenu, 0f, false, false);
            _slidingPanel.AddChild(window);

			// Bottom strip is 24% of the window height, black at 30% alpha, placed at the bottom
			// of the content and centered horizontally.
			var bottomPanel = UserInterface.Utilities.Draw.DrawRectangle(new Rectangle(0f, 0f, window.AnchorBounds.Width, window.AnchorBounds.Height * 0.24f), 0x000000);
			bottomPanel.Alpha = 0.3f;
			bottomPanel.Y = window.content.AnchorBounds.Height - bottomPanel.Height;
			bottomPanel.X = (window.content.AnchorBounds.Width - bottomPanel.Width) / 2;
			window.content.AddChild(bottomPanel);

			confirmUpgradeButton = MenuUtils.CreateNineSliceButton(660f, 88f,
				"Menus/assets/png/" + Assets.common.btn_generique_green, null,
				40, 0x3A3532, Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center, null, 0f, 0f);
			// Centered horizontally against the strip's width and vertically within the strip's
			// height.
			confirmUpgradeButton.X = (bottomPanel.AbsoluteBounds.Width - confirmUpgradeButton.Width) / 2;
			confirmUpgradeButton.Y = bottomPanel.Y + (bottomPanel.AbsoluteBounds.Height - confirmUpgradeButton.Height) / 2;
			confirmUpgradeButton.Name = "confirmUpgradeButton";
			// Stays hidden and inactive until EnableExpandButton(true) is called.
			confirmUpgradeButton.interactable = false;
			confirmUpgradeButton.Visible = false;
			window.content.AddChild(confirmUpgradeButton);

            _buttonLabel = new Textfield();
			_buttonLabel.FontName = "rajdhani_semibold";
			_buttonLabel.TextColor = 0x34424E;
			_buttonLabel.Align = TextFormatAlign.Center;
			_buttonLabel.VAlign = TextFormatVAlign.Center;
			_buttonLabel.AntiSpillType = AntiSpillType.None;
            _buttonLabel.FontSize = 40;
            _buttonLabel.Width = confirmUpgradeButton.AnchorBounds.Width;
            _buttonLabel.Height = confirmUpgradeButton.AnchorBounds.Height;
			_buttonLabel.Text = Loc.LocString("menu.INCREASE_STORAGE");
			_buttonLabel.Multiline = false;
			confirmUpgradeButton.additionalContent.AddChild(_buttonLabel);

			// Defines a "number_color" style (color 0x00F8F8, size 70) that the description's
			// styled text can use.
			StyleSheet sheet = new StyleSheet();
			var format = new TextFormat();
			format.Color = 0x00F8F8;
			format.FontSize = 70;
			sheet.SetStyle("number_color", format);

			_description = new TextBase();
			_description.StyleSheet = sheet;
			_description.FontName = "rajdhani_semibold";
			_description.TextColor = 0x89E3F3;
			_description.Align = TextFormatAlign.Center;
			_description.VAlign = TextFormatVAlign.Center;
			_description.AntiSpillType = AntiSpillType.None;
            _description.FontSize = 45;
            _description.Width = window.AnchorBounds.Width;
            _description.Height = window.AnchorBounds.Height * 0.145f;
			// Shows capacity 0 until SetNextStorageAmount supplies the real value.
			_description.Text = Loc.LocString("menu.EXPAND_STORAGE_DESC", 0);
			window.content.AddChild(_description);
            
			// Recipe fills the height left between the description and the bottom strip, inset by
			// _hMargins on each side.
			recipe = new ResolverView(window.content.AnchorBounds.Width - _hMargins * 2, window.content.AnchorBounds.Height - bottomPanel.Height - _description.Height );
			recipe.X = _hMargins;
			recipe.Y = _description.Y + _description.Height;
			window.content.AddChild(recipe);


			watchAdsButton = MenuUtils.CreateWatchAdsButton(435f, 105f, "Menus/assets/png/ads_menu/ads_button.png", new Borders(0f, 30f, 0f, 30f), Loc.LocString("menu.MENU_ADSSTORAGE"), false);
			// Same vertical centering as the confirm button, but shifted 30 to the right of
			// center.
			watchAdsButton.X = (bottomPanel.AbsoluteBounds.Width - watchAdsButton.Width) / 2 + 30f;
			watchAdsButton.Y = bottomPanel.Y + (bottomPanel.AbsoluteBounds.Height - watchAdsButton.Height) / 2;
			watchAdsButton.interactable = false;
			watchAdsButton.Visible = false;
			window.content.AddChild(watchAdsButton);
            // Only interactivity is set here: the button needs an available storage ad and a
            // player level at least WatchAdsLevel, or the debug toggle. A missing profile or
            // component counts as level 0. Visibility is left to EnableExpandButton.
            if (gameAdsComponent != null)
            {
                hasAds = gameAdsComponent.AdAvailable(GameAdsComponent.AdUse.ToolIncreaseStorage);
                bool hasSufficientLevel = (GameDll.World.GetPlayerProfile()?.Level ?? 0) >= (gameAdsComponent?.WatchAdsLevel ?? 0);
                if (hasAds && hasSufficientLevel ||
                    MenuUtils.s_dbgToggleShowAdsButton)
                {
                    watchAdsButton.interactable = true;
                }
            }
        }

        /// <summary>
        /// Confirm and ads buttons are kept mutually exclusive: the ads button can be visible only
        /// while the confirm button is hidden. The ad check is repeated here because the ad and the
        /// player level may change after construction. If there is no ads component, the ads
        /// button's visibility is not changed.
        /// </summary>
        public void EnableExpandButton(bool enabled)
        {
            confirmUpgradeButton.interactable = enabled;
            confirmUpgradeButton.Visible = enabled;
            // there are multiple status requirements, that depend on info not available at the construction of this panel
            if (gameAdsComponent != null)
            {
                hasAds = gameAdsComponent.AdAvailable(GameAdsComponent.AdUse.ToolIncreaseStorage);
                bool hasSufficientLevel = (GameDll.World.GetPlayerProfile()?.Level ?? 0) >= (gameAdsComponent?.WatchAdsLevel ?? 0);
                if (hasAds && hasSufficientLevel ||
                    MenuUtils.s_dbgToggleShowAdsButton)
                {
                    watchAdsButton.Visible = !enabled;
                }
                else
                {
                    watchAdsButton.Visible = false;
                }
            }
            // The label reads "expand" when the upgrade can be confirmed and "increase storage"
            // otherwise.
            _buttonLabel.Text = enabled ? Loc.LocString("menu.EXPAND") : Loc.LocString("menu.INCREASE_STORAGE");
        }

        public void SetNextStorageAmount(int nextMaxCapacity)
        {
            _description.Text = Loc.LocString("menu.EXPAND_STORAGE_DESC", nextMaxCapacity);
        }

        public void Open(InventoryComponent.IResolver resolver)
        {
            // The recipe is refreshed on every call, even when the panel is already open; only the
            // show animation is skipped.
            recipe.SetContent(resolver, resolver.GetMenuType());

            if (!_isOpened)
            {
                _isOpened = true;
                // Stops any running tween first so two tweens never drive X and Alpha at once.
                KillAnimations();
                _animShow = Tween.To(_slidingPanel, _animDuration, new TweenProperties(new
                {
                    X = 0,
                    Alpha = 1
                }, 0f, Easing.Quartic.EaseOut));
            }
        }

        public void Close()
        {
            if (_isOpened)
            {
                _isOpened = false;
                KillAnimations();
                // Returns to the constructor's hidden offset and fades to alpha 0.
                _animHide = Tween.To(_slidingPanel, _animDuration, new TweenProperties(new
                {
                    X = -_slidingPanel.AnchorBounds.Width / 6,
                    Alpha = 0
                }, 0f, Easing.Quartic.EaseOut));
            }
        }

        /// <summary>
        /// Null checks are needed because a tween exists only after the first Open or Close.
        /// </summary>
        private void KillAnimations()
        {
            if (_animShow != null)
            {
                _animShow.Kill(false);
            }
            if (_animHide != null)
            {
                _animHide.Kill(false);
            }
        }
    }
}

/*
 * Shows one storage building's inventory: a sorted list of its stored tokens, a side panel with a
 * fill gauge and an "in stock / capacity" counter, and a button that starts a storage upgrade.
 * OnPush takes the building from the push parameter, and OnAdded wires the inventory bridge
 * events. Both of these feed RefreshContent, which rebuilds the list or only the counter, gauge
 * and button. The upgrade button calls the building's UpgradeStorage. A withdrawal prompt with the
 * Building reason then opens an overlay panel whose recipe transaction is confirmed, cancelled, or
 * used to pick a reward for an incentive ad.
 */
using Game.Components.Cheats;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using UserInterface.Assets;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Generic;
using static Game.GameAdsComponent;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Popups.Resolver;
using UserInterface.Config;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.Inventory
{
    class InventoryMenu : MenuBase
    {
        InventoryBridge _bridge;

        /// <summary>
        /// Set in OnPush from the push parameter and read by nearly every method after it, so it
        /// must be set before focus, refresh or removal handlers run.
        /// </summary>
        StorageComponent _selectedBuilding;

        TokenList _tokens;
        FancyButton _upgradeButton;
        Textfield _upgradeButtonLabel;
        UpgradeStoragePanel _upgradeStoragePanel;
        Sprite _upgradeStoragePanelBlocker;
        TextASlashB _capacityText;
        /// <summary>
        /// Rotated around its pivot by SetGaugePointerRotation to show how full the storage is.
        /// </summary>
        BitmapBase _gaugePointer;
        ImageLoaderBase _buildingIcon;

        const uint _green = 0x00FF7D;
        const uint _yellow = 0xFFDF5C;
        const uint _orange = 0xEB6E4F;
        const uint _red = 0xEB4263;

        const float _sidePanelWidth = 655f;
        const float _mainButtonWidth = 412f;
        const float _mainButtonHeight = 71f;
        const float _sidePanelMargins = 40f;
        const float _closeButtonMargins = 25f;
        const float _upgradePanelTopMargin = 43f;
        const float _upgradePanelBottomMargin = 12f;

        const float _sellPopupWidth = 800;
        const float _sellPopupHeight = 800;
        const float _windowBottomShadow = 20f;
        const float _sidePanelRightShadow = 45f;
        /// <summary>
        /// Half of the pointer's 236-degree sweep, so the pointer runs from -118 (empty) to +118
        /// (full).
        /// </summary>
        const float _maxGaugePointerRotation = 118f;

        /// <summary>
        /// Reused scratch list, cleared at the start of each OnWatchAds call.
        /// </summary>
        List<TokenItemMissingInfo> _tokenItemMissingList = new List<TokenItemMissingInfo>();
        Sprite _blocker;
        Sprite _listBlocker;
        TopBarWindow _window;

        public InventoryMenu()
        {
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
            // Keeps the menus below this one visible behind it.
            IsKeepingBelowVisible = true;
        }

        protected override void Init()
        {
            base.Init();

            Rectangle viewPort = LocalViewport;
            _blocker = new Sprite();
            AddChild(_blocker);
            // Full-viewport rectangle behind the window; the TouchEnd handler at the end of Init
            // closes the menu when it is tapped.
            Draw.DrawRectangle(viewPort, 0x000000, _blocker);
            // A near-zero alpha keeps the rectangle visually hidden while it still covers the
            // whole viewport.
            _blocker.Alpha = 0.00001f;

            ContainerControl container = new ContainerControl();
            // The container fills the viewport minus the HUD top bar and is shifted down by that
            // height, so the window centers in the space below the bar.
            container.AnchorBounds = new Rectangle(0, 0, viewPort.Width, viewPort.Height - HUD.HUD.topBarHeight);
            container.X = viewPort.X;
            container.Y = viewPort.Y + HUD.HUD.topBarHeight;
            AddChild(container);

            var windowBounds = MenuUtils.GetMenuSize(viewPort);
            _window = new TopBarWindow(windowBounds.X, windowBounds.Y, "", TopBarWindow.Style.LargeMenu);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.MIDDLE;

            _window.closeButton.onClick += CloseWindow;

            container.AddChild(_window);

            // Width is the content width minus the side panel, plus the panel's right shadow.
            // CreateSidePanel places the list at sidePanelWidth - shadow, so the list tucks under
            // that shadow and fills the rest; the bottom shadow is trimmed from the height.
            _tokens = new TokenList(_window.content.AnchorBounds.Width - _sidePanelWidth + _sidePanelRightShadow, _window.content.AnchorBounds.Height - _windowBottomShadow);
            _window.content.AddChild(_tokens);

            // Same bounds as the token list; it is shown only while the upgrade panel is open and
            // hidden again in HideUpgradePanel.
            _listBlocker = Draw.DrawRectangle(_tokens.AnchorBounds, 0x000000);
            _listBlocker.Alpha = 0.00001f;
            _listBlocker.Visible = false;
            _window.content.AddChild(_listBlocker);

            // The panel takes 66% of the window width and 80% of its height. It is centered
            // horizontally, and vertically centered then pushed down by the bottom shadow; it
            // starts hidden until a Building withdrawal prompt arrives.
            _upgradeStoragePanel = new UpgradeStoragePanel(_window.AnchorBounds.Width * 0.66f, _window.AnchorBounds.Height * 0.8f);
            _upgradeStoragePanel.X = (_window.AnchorBounds.Width - _upgradeStoragePanel.Width)/2;
            _upgradeStoragePanel.Y = _windowBottomShadow + (_window.AnchorBounds.Height - _upgradeStoragePanel.Height) / 2;
            _upgradeStoragePanel.Visible = false;

            // Must run here: it creates _upgradeButton, which OnAdded registers, and sets
            // _tokens.X, so _tokens must already exist. It also adds the side panel before the
            // dimmer and upgrade panel, so those two come later in the window's child order.
            CreateSidePanel();

            // Half-transparent dimmer over the whole window, toggled together with the upgrade
            // panel.
            _upgradeStoragePanelBlocker = Draw.DrawRectangle(new Rectangle(0, 0, _window.AnchorBounds.Width, _window.AnchorBounds.Height), 0x34424E, null);
            _upgradeStoragePanelBlocker.Alpha = 0.5f;
            _upgradeStoragePanelBlocker.Visible = false;
            _window.AddChild(_upgradeStoragePanelBlocker);

            _window.AddChild(_upgradeStoragePanel);

            // Closing the panel cancels the pending transaction; a change in the recipe's resolver
            // re-checks whether the confirm button may be enabled.
            _upgradeStoragePanel.window.closeButton.onClick += HideUpgradePanelAndCancel;
            _upgradeStoragePanel.recipe.onResolverChanged += UpdateConfirmButton;
            _upgradeStoragePanel.confirmUpgradeButton.onClick += ConfirmUpgrade;
            _upgradeStoragePanel.watchAdsButton.onClick += OnWatchAds;

            _tokens.onTokenTap += OnItemInventoryTap;

            _blocker.TouchEnd += delegate (object sender, TouchEventArgs touchEvent)
            {
                CloseWindow();
            };
        } 

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            // Each time the menu regains focus, both the token list and the counter are rebuilt.
            RefreshContent(false);
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // The push parameter must be a StorageComponent; any other value leaves the field null
            // and the following lines fail.
            _selectedBuilding = e.Param as StorageComponent;
            // A stage change only refreshes the counter, gauge and button (RefreshTokenList passes
            // onlyCounter = true).
            _selectedBuilding.OnStageChanged += RefreshTokenList;
			_window.SetTitle(_selectedBuilding.Data.Name);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            // Popping the menu abandons any upgrade transaction left open in the panel.
            _upgradeStoragePanel.recipe.CancelTransaction();
        }

        private void OnAdded(object sender, System.EventArgs e)
        {
            _bridge = Root.GetBridge<InventoryBridge>();
            // Withdrawal prompts may open the upgrade panel, and token list changes trigger a
            // counter-only refresh; both are undone in OnRemoved.
            _bridge.Inventory.OnWithdrawalPrompt += ShowUpgradePanel;
            _bridge.Inventory.OnTokenListChanged += RefreshTokenList;

            // Needs Init to have created _upgradeButton; the registration is skipped when
            // Interactions is null.
            Interactions?.RegisterControl<FancyButton>(MenusTypes.SelectStorageUpgradeButton, _upgradeButton);
        }

        private void OnRemoved(object sender, System.EventArgs e)
        {
            _bridge.Inventory.OnWithdrawalPrompt -= ShowUpgradePanel;
            _bridge.Inventory.OnTokenListChanged -= RefreshTokenList;
            // Assumes OnPush has already set _selectedBuilding.
            _selectedBuilding.OnStageChanged -= RefreshTokenList;

            if (_upgradeStoragePanel.confirmUpgradeButton != null)
            {
                _upgradeStoragePanel.confirmUpgradeButton.onClick -= ConfirmUpgrade;
            }
            Interactions?.ClearRegisteredControl(MenusTypes.SelectStorageUpgradeButton);
        }

        private void GetUpgradeResolver()
        {
            // Starts the async upgrade without awaiting it, so the click handler returns at once.
            MoreAsync.FireAndForgetTask(GetUpgradeResolverAsync());
        }

        private async Task GetUpgradeResolverAsync()
        {
            // The button stays disabled while UpgradeStorage runs, which blocks a second tap from
            // starting another upgrade.
            _upgradeButton.interactable = false;
            await _selectedBuilding.UpgradeStorage(true);
            _upgradeButton.interactable = true;
        }

        private void RefreshTokenList(object sender, System.EventArgs e)
        {
            RefreshContent(true);
        }

        private void ShowUpgradePanel(InventoryComponent.IResolver resolver)
        {
            // Only prompts whose context reason is Building open the panel; a null resolver or
            // context makes the comparison false, so the prompt is ignored.
            if (resolver?.Context?.Reason == InventoryComponent.OperationContext.EReason.Building)
            {
                _upgradeStoragePanelBlocker.Visible = true;
                _upgradeStoragePanel.Visible = true;
                _listBlocker.Visible = true;

                _upgradeStoragePanel.Open(resolver);
                // Sets the confirm button state for the newly opened resolver straight away,
                // before any later onResolverChanged event arrives.
                UpdateConfirmButton(resolver);
            }
        }

        private void HideUpgradePanelAndCancel()
        {
            // Cancels first, then hides; ConfirmUpgrade instead hides after confirming, with no
            // cancel.
            _upgradeStoragePanel.recipe.CancelTransaction();
            HideUpgradePanel();
        }

        private void HideUpgradePanel()
        {
            _upgradeStoragePanelBlocker.Visible = false;
            _upgradeStoragePanel.Visible = false;
            _listBlocker.Visible = false;

            _upgradeStoragePanel.Close();
        }

        private void UpdateConfirmButton(InventoryComponent.IResolver resolver)
        {
            // The expand/confirm button is enabled only when the resolver reports the transaction
            // can be done.
            _upgradeStoragePanel.EnableExpandButton(resolver.CanDoTransaction());
        }

        private void ConfirmUpgrade()
        {
            _upgradeStoragePanel.recipe.ConfirmTransaction();
            HideUpgradePanel();
            // Full refresh, so the list and counter show the stock after the confirmed
            // transaction.
            RefreshContent();
        }

        private void OnWatchAds()
        {
            if (_upgradeStoragePanel.gameAdsComponent != null)
            {
                _tokenItemMissingList.Clear();
                // Collects every recipe entry where the missing quantity exceeds the token
                // quantity. For example, with three entries of which two are short, the list ends
                // with two items.
                for (int i = 0; i < _upgradeStoragePanel.recipe.Resolver.Count; i++)
                {
                    int missingQty;
                    int tokenQty;

                    Token inventoryToken = _upgradeStoragePanel.recipe.Resolver.GetOriginalToken(i, out missingQty, out tokenQty);

                    if (missingQty > tokenQty)
                    {
                        TokenItemMissingInfo newItem = new TokenItemMissingInfo();
                        newItem.index = i;
                        newItem.token = inventoryToken;

                        _tokenItemMissingList.Add(newItem);
                    }
                }

                if (_tokenItemMissingList.Count > 0)
                {
                    System.Random ran = new System.Random();
                    // Picks one short entry uniformly at random; with two items, Next(2) returns 0
                    // or 1.
                    int indexRan = ran.Next(_tokenItemMissingList.Count);
                    if (_upgradeStoragePanel.hasAds)
                    {
                        // The ad reward is one unit of the chosen missing token, and the ad plays
                        // only when the panel reports ads available.
                        _upgradeStoragePanel.gameAdsComponent.TokenReward = new TokenRewardInfo(_tokenItemMissingList[indexRan].token.Id, 1); 
                        _upgradeStoragePanel.gameAdsComponent.IncentiveAdPlay(AdUse.ToolIncreaseStorage);
                    }
                    // Runs whenever something was missing, even when no ad was played, and drops
                    // every menu stacked above the HUD, this one included.
                    MenuStack.PopAllAbove(typeof(HUD.HUD));
                }
            }
        }

        private void CloseWindow()
        {
            MenuStack.Pop();
        }

        private void RefreshContent(bool onlyCounter = false)
        {
            var building = _selectedBuilding.Data;
            int nbTokensInStock;
            int nbTokensMax;

            // A next level exists when StageLevel + 1 is still a valid StorageTable index. With 3
            // entries, level 1 checks index 2 (2 < 3, upgradable); level 2 checks 3 < 3, so the
            // button is disabled and shows the maxed-out label.
            if (_selectedBuilding.StageLevel + 1 < building.StorageTable.Count)
            { // Budynek może mieć więcej poziomów
                var nextLevel = building.StorageTable[_selectedBuilding.StageLevel + 1];
                _upgradeStoragePanel.SetNextStorageAmount(nextLevel.MaxItems);

                _upgradeButton.interactable = true;
                _upgradeButtonLabel.Text = "menu.INCREASE_STORAGE".LocString();
            }
            else
            {
                _upgradeButton.interactable = false;
                _upgradeButtonLabel.Text = "menu.STORAGE_MAXED_OUT".LocString();
            }

            // The icon depends only on the building ID: this one ID gets the product-storage icon,
            // and every other ID gets the raw-material icon.
            if (_selectedBuilding.BuildingID == "storage_products_storage")
            {
                _buildingIcon.FullImagePath = "Menus/assets/png/" + common.icon_product_storage;
            }
            else
            {
                _buildingIcon.FullImagePath = "Menus/assets/png/" + common.icon_raw_material;
            }

            // Counter-only refreshes skip rebuilding and re-sorting the list.
            if (!onlyCounter)
            {
                // Sort key 0 for non-event tokens and 1 for event tokens puts non-event tokens
                // first, then each group is ordered by amount from highest to lowest.
                var content = _selectedBuilding.StoredTokens
                    .OrderBy(t => t.Token.IsEventToken ? 1 : 0) // Tokeny nieeventowe mają być na pierwszym miejscu
                    .ThenByDescending(t => t.Amount) // Tokeny z dużą ilością mają być przed tokenami z małą ilością
                    .Select(t => new TokenAmount { token = t.Token, amount = t.Amount })
                    .ToList();
                _tokens.SetContent(content);
            }

            // Aktualizuj licznik pojemności
            nbTokensInStock = _selectedBuilding.TokenCount;
            nbTokensMax = _selectedBuilding.TokenCapacity;
            _capacityText.SetValues(nbTokensInStock.LocNumber(), nbTokensMax.LocNumber());
            SetGaugePointerRotation(nbTokensInStock, nbTokensMax);

            // Above 83% full the first counter color switches. For example, 84 / 100 = 0.84 uses
            // the alternate color, while 83 / 100 stays on the default.
            if (((float)nbTokensInStock / (float)nbTokensMax) > 0.83f)
            {
                _capacityText.SetColors(0xFC5775, 0x89E3F3, 0x89E3F3);
            }
            else
            {
                _capacityText.SetColors(0x00F8F8, 0x89E3F3, 0x89E3F3);
            }
        }

        private void SetGaugePointerRotation(float value, float maxValue) 
        {
            const float pointerTotalRotation = 236f;
            // Maps fill fraction onto the 236-degree sweep and shifts it so empty sits at -118.
            // For example, 50 of 100 gives 118 - 118 = 0 (pointer upright), and 0 of 100 gives
            // -118; readings at or beyond either end are clamped.
            float gaugePercentage = value / maxValue;
            float gaugeRotation = pointerTotalRotation * gaugePercentage;

            gaugeRotation -= _maxGaugePointerRotation;
            gaugeRotation = (gaugeRotation >= _maxGaugePointerRotation ? 116f : gaugeRotation);
            gaugeRotation = (gaugeRotation <= -_maxGaugePointerRotation ? -_maxGaugePointerRotation : gaugeRotation);

            _gaugePointer.RotationZ = gaugeRotation;
        }

        void OnItemInventoryTap(TokenAmount token)
        {
            // Tapping a token grants one more of it through the cheat component, and does nothing
            // when that component has no instance.
            GameplayCheatComponent.Inst?.GiveToken(token.token.Id, 1);
        }

        private void CreateSidePanel()
        {
            ContainerControl sidePanelContainer = new ContainerControl();
            // The side panel spans the window height below the top bar, minus the bottom shadow,
            // and starts right under the top bar.
            sidePanelContainer.AnchorBounds = new Rectangle(0, 0, _sidePanelWidth, _window.AnchorBounds.Height - (_window.topBar.AnchorBounds.Height + _windowBottomShadow));
            sidePanelContainer.Y = _window.topBar.AnchorBounds.Height;
            _window.AddChild(sidePanelContainer);

            BitmapBase background = new BitmapBase(common.bg_popup_side);
            background.Bitmap.ImageBounds = sidePanelContainer.AnchorBounds;
            background.Bitmap.ScaleMode = ScaleMode.NoBorder;
            sidePanelContainer.AddChild(background);

            BitmapBase gaugeBG = new BitmapBase(storage.img_storage_gauge);
            // The gauge takes 64% of the panel width, with ScaleY copied from ScaleX to keep its
            // aspect ratio, and sits 13.8% of the panel height from the top.
            gaugeBG.Width = sidePanelContainer.AnchorBounds.Width * 0.64f;
            gaugeBG.ScaleY = gaugeBG.ScaleX;
            gaugeBG.Y = sidePanelContainer.AnchorBounds.Height*0.138f;
            gaugeBG.X = 22.5f;
            sidePanelContainer.AddChild(gaugeBG);

            _buildingIcon = new ImageLoaderBase();
            _buildingIcon.Width = 80;
            _buildingIcon.Height = 80;
            // An 80x80 icon centered horizontally on the gauge, 80 units below the gauge's top
            // edge.
            _buildingIcon.X = gaugeBG.X + (gaugeBG.Width - _buildingIcon.Width) / 2;
            _buildingIcon.Y = gaugeBG.Y + 80;
			sidePanelContainer.AddChild(_buildingIcon);

			_upgradeButton = MenuUtils.CreateNineSliceButton(
                _mainButtonWidth, 
                _mainButtonHeight,
                "Menus/assets/png/"+common.btn_generique_green, 
                null, 
                40,
                0x3A3532,
                TextFormatAlign.CENTER,
                null, 
                0f, 
                0f, 
                20, 
                false, 
                true);
            _upgradeButton.X = gaugeBG.X;
            // The button's top sits one and a half button heights above the panel's bottom edge.
            _upgradeButton.Y = sidePanelContainer.AnchorBounds.Height - (_mainButtonHeight + _mainButtonHeight / 2);
            _upgradeButton.Name = "upgradeButton";
            sidePanelContainer.AddChild(_upgradeButton);
            _upgradeButton.onClick += GetUpgradeResolver;

            _upgradeButtonLabel = new Textfield();
            _upgradeButtonLabel.FontName = Constants.RAJDHANI_SEMIBOLD;
            _upgradeButtonLabel.TextColor = 0x34424E;
            _upgradeButtonLabel.Align = TextFormatAlign.CENTER;
            _upgradeButtonLabel.VAlign = TextFormatVAlign.MIDDLE;
            _upgradeButtonLabel.AntiSpillType = AntiSpillType.Expand;
            _upgradeButtonLabel.FontSize = 40;
            // The label is narrower than the button by the side-panel margin and offset by the
            // shadow width; RefreshContent later replaces its text with the increase or maxed-out
            // string.
            _upgradeButtonLabel.Width = _upgradeButton.AnchorBounds.Width - _sidePanelMargins;
            _upgradeButtonLabel.Height = _upgradeButton.AnchorBounds.Height;
            _upgradeButtonLabel.Text = "menu.INCREASE_STORAGE".LocString();
            _upgradeButtonLabel.Multiline = false;
            _upgradeButtonLabel.X = _windowBottomShadow;

            _upgradeButton.additionalContent.AddChild(_upgradeButtonLabel);

            _gaugePointer = new BitmapBase(storage.img_storage_pointer);
            _gaugePointer.Width = sidePanelContainer.AnchorBounds.Width * 0.14f;
            _gaugePointer.ScaleY = _gaugePointer.ScaleX;
            // The pivot sits at the horizontal center and 87.2% down the pointer's height, so
            // rotation swings the pointer around that point. Pivot values are computed from the
            // already scaled Width and Height.
            _gaugePointer.Pivot = new Ixtarex.Engine.Vector2(_gaugePointer.Width/2, _gaugePointer.Height * 0.872f);
            _gaugePointer.Y = gaugeBG.Y;
            // The pointer shares the gauge's top edge and is centered on it horizontally.
            _gaugePointer.X = gaugeBG.X + (gaugeBG.Width - _gaugePointer.Width) / 2;
            sidePanelContainer.AddChild(_gaugePointer);

            _capacityText = new TextASlashB(sidePanelContainer.AnchorBounds.Width * 0.7f, sidePanelContainer.AnchorBounds.Height * 0.1f, 30f);
            // The capacity counter starts right under the gauge, and the caption label below it is
            // offset by a further shadow-width gap.
            _capacityText.Y = gaugeBG.Y + gaugeBG.Height;
            _capacityText.SetColors(0x00F8F8, 0x89E3F3, 0x89E3F3);
            _capacityText.SetFontSize(120, 60);
            _capacityText.SetYOffset(_windowBottomShadow, 0);
            sidePanelContainer.AddChild(_capacityText);

            Textfield amountTextLabel = new Textfield();
            amountTextLabel.FontName = Constants.RAJDHANI_SEMIBOLD;
            amountTextLabel.TextColor = 0x89E3F3;
            amountTextLabel.Align = TextFormatAlign.CENTER;
            amountTextLabel.VAlign = TextFormatVAlign.MIDDLE;
            amountTextLabel.AntiSpillType = AntiSpillType.Expand;
            amountTextLabel.FontSize = 40;
            amountTextLabel.Width = sidePanelContainer.AnchorBounds.Width * 0.7f;
            amountTextLabel.Height = _sidePanelMargins;
            amountTextLabel.Y = _capacityText.Y + _capacityText.AnchorBounds.Height + _windowBottomShadow;
            amountTextLabel.Text = "menu.STORAGE_CAPACITY".LocString();

            sidePanelContainer.AddChild(amountTextLabel);

            // Places the token list to the right of the side panel, overlapping the panel's right
            // shadow, which matches the extra width given to the list in Init.
            _tokens.X = sidePanelContainer.AnchorBounds.Width- _sidePanelRightShadow;
        }
    }
}

/*
 * Fills a store tile for a car bundle from a bundle data record: the price on the purchase button,
 * the token grid, the rebate badge, the countdowns and the blueprint car's name, class, image and
 * progress hint. SetContent is the entry point; it stores the record and the buy and info
 * callbacks, builds the token container and then calls SetTime and UpdateCarInfo. Button taps,
 * added once the tile reaches the stage, hand the stored record to those callbacks. While any time
 * remains, the frame update re-runs SetTime, and it stops once the shown time reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Popups;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;

namespace UserInterface.Menus.Store
{
    [UIAsset("Menus/UITemplates/iap/car_bundle_template.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Store\\CarBundleItem.cs", "", 25)]
    public class CarBundleItem : BaseBundle
    {
        /// <summary>
        /// Changing this rebuilds the token grid at once through RefreshTokenDisplay, but only
        /// after SetContent has supplied data.
        /// </summary>
        public bool DisplayCurrencyInTokenBox
        {
            get => _displayCurrencyInTokenBox;
            set
            {
                _displayCurrencyInTokenBox = value;
                RefreshTokenDisplay();
            }
        }

        /// <summary>
        /// Also read by SetContent to choose between per-token quantities and the single "X" count
        /// label, so set it before SetContent for that choice to apply.
        /// </summary>
        public bool DisplayQuantityOnToken
        {
            get => _displayQuantityOnToken;
            set
            {
                _displayQuantityOnToken = value;
                RefreshTokenDisplay();
            }
        }

        private GameBundleItemData _data = null;
        private IAPTokenRowContainer _tokenContainer;
        /// <summary>
        /// Looks the button up by name on each access rather than caching it.
        /// </summary>
        private IAPButton _purchaseButton => this.GetChildByName("purchaseButton") as IAPButton;
        private List<BundleItem> _tokenList;
        /// <summary>
        /// These three look up children of the early-discount box by name on each access.
        /// </summary>
        private TextBase _earlyBuylabel => this.earlyDiscountBox.GetChildByName("label") as TextBase;
        private TextBase _timeValue => this.earlyDiscountBox.GetChildByName("timeValue") as TextBase;
        private BitmapBase _timeIco => this.earlyDiscountBox.GetChildByName("timeIco") as BitmapBase;
        private Action<GameItemData> _onBuy;
        private Action<GameBundleItemData> _onInfo;
        private bool _displayCurrencyInTokenBox = false;
        private bool _displayQuantityOnToken = true;

        private NineSliceSprite Bg;
        private BitmapBase promoBorder;
        private NineSliceSprite TokenBg;
        private TextBase CarMake;
        private BitmapBase CarImage;
        private BitmapBase ClassIco;
        private TextBase CarName;
        private TextBase CarUpgradeHint;
        private IAPButton InfoButton;
        private IAPResizableContainer TokenContainer;
        private TextBase TimeLeft;
        private TextBase GlobalQuantity;
        private IAPResizableContainer earlyDiscountBox;
        private BitmapBase rebateBg;
        private TextBase rebateLabel;
        private IAPButton purchaseButton;
        private IAPStarContainer StarContainer;

        public CarBundleItem()
        {
            this.AddedToStage += this.Init;
        }

        /// <summary>
        /// Handlers are attached on AddedToStage rather than in the constructor.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            this._purchaseButton.Button.TouchTap += OnTapPurchase;
            this.InfoButton.Button.TouchTap += OnTapInfo;
        }

        /// <summary>
        /// Before SetContent the callbacks are null, so taps do nothing.
        /// </summary>
        private void OnTapInfo(object sender, TouchEventArgs touchEvent)
        {
            _onInfo?.Invoke(_data);
        }

        private void OnTapPurchase(object sender, TouchEventArgs touchEvent)
        {
            _onBuy?.Invoke(_data);
        }

        /// <summary>
        /// Returns early when the data is not a bundle, leaving the previous content and callbacks
        /// in place.
        /// </summary>
        public override void SetContent(GameItemData data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
        {
            _data = data as GameBundleItemData;
            if(_data == null)
            {
                return;
            }

            this._onBuy = onBuy;
            this._onInfo = onInfo;

            this.promoBorder.Visible = _data.HasPromo();
            // The token list must be filled before CreateTokenContainer, which picks its template
            // from the list's count.
            this._tokenList = _data.Items.ToList();
            
            // With three items this shows "X3", visible only when quantities are not drawn on each
            // token.
            this.GlobalQuantity.Text = "X" + this._tokenList.Count;
            this.GlobalQuantity.Visible = !this.DisplayQuantityOnToken;
            this.SetPriceOnButton();
            this.CreateTokenContainer();
            this._tokenContainer.SetContent(_tokenList, DisplayQuantityOnToken);
            
            // Variation is nullable and counts as 0 when missing; 0.25 gives "25%", and 0.125
            // gives 12.5, which Math.Round rounds to even, showing "12%".
            this.rebateLabel.Text = Math.Round(_data.Pricing.Variation * 100 ?? 0).ToString() + "%";
            this.rebateLabel.Visible = this.rebateBg.Visible = _data.HasPricePromo();
            
            SetTime();
            UpdateCarInfo();
        }

        /// <summary>
        /// Uses the first blueprint item in the bundle to find the matching car by blueprint token
        /// id, then compares the player's current blueprints plus the bundle quantity against the
        /// first next-rank cost.
        /// </summary>
        private void UpdateCarInfo()
        {
            BundleItem carItem = this._data.Items.Where(item => item.Token.Type == Token.EType.Blueprint).FirstOrDefault();
            // Skips the car details when the chosen item has no token.
            if (carItem.Token == null)
            {
                return;
            }

            var car = Game.Data.Cars.Cars.Table.Where(c => c.BlueprintToken != null && c.BlueprintToken.Id == carItem.Token.Id).FirstOrDefault();

            ClassIco.Img = MenuUtils.GetClassImage(car.CarClass);
            CarImage.Img = car.ImagePreviewPath;
            CarName.Text = car.ShortName.LocString().ToLocalUpper();
            CarMake.Text = car.CarMake.Name.LocString().ToLocalUpper();

            var progression = GameExt.GetPlayerProgression(GameDll.World);
            PlayerProgressionComponent.ICarInfo carInfo = progression.GetCarInfo(car);

            var inventory = GameExt.GetInventory(GameDll.World);

            bool canUnlock = false;
            bool canUpgrade = false;

            String txtLabel = "menu.IAP_GET_BLUEPRINTS";
            int tokenCount = inventory.GetToken(carItem.Token);
            // For example, a cost of 50 with 30 in the bundle and 25 owned gives 55, which is
            // enough. An unlocked car then gets the rank-up hint and a locked car the unlock hint;
            // otherwise the hint stays "get blueprints".
            if (carInfo.IsUnlocked)
            {
                if (carInfo.NextRankCostTable.Count > 0 && carInfo.NextRankCostTable[0].Amount <= carItem.Quantity + tokenCount)
                {
                    canUpgrade = true;
                    txtLabel = "menu.IAP_BLUEPRINT_RANK_UP";
                }

            }
            else if (carInfo.NextRankCostTable.Count > 0 && carInfo.NextRankCostTable[0].Amount <= carItem.Quantity + tokenCount)
            {
                canUnlock = true;
                txtLabel = "menu.IAP_BLUEPRINT_UNLOCK";
            }

            this.CarUpgradeHint.Text = txtLabel.LocString();

            // The flag is false only when the car is already unlocked and the bundle covers the
            // next rank; in every other case it is true.
            StarContainer.SetContent(carInfo, canUnlock || !canUpgrade);
        }

        /// <summary>
        /// The main countdown normally shows the offer's remaining time. When a next-bundle time is
        /// running, the main countdown shows that time instead, and the early-buy box shows the
        /// offer's own remaining time. It is visible only while that time is above zero.
        /// </summary>
        private void SetTime()
        {
            var totalTime = _data.CRMData.RemainingTime?.TotalMilliseconds ?? 0;
            var earlyTime = _data.NextBundleRemainingTime();
            if (earlyTime == null || earlyTime.Value.TotalMilliseconds == 0)
            {
                this.earlyDiscountBox.Visible = false;
            }
            else if (earlyTime.HasValue && earlyTime.Value.TotalMilliseconds != 0)
            {
                totalTime = earlyTime.Value.TotalMilliseconds;
                this.earlyDiscountBox.Visible = (_data.CRMData.RemainingTime?.TotalMilliseconds ?? 0) > 0;
                this._earlyBuylabel.Text = "menu.EARLY_BUY_OFFER".LocString();
                this._timeValue.Text = TextUtilities.FormatTime(_data.CRMData.RemainingTime?.TotalMilliseconds ?? 0, false);
                AlignEarlyBuy();
            }

            this.TimeLeft.Text = TextUtilities.FormatTime(totalTime, false);
            // A positive time keeps frame updates coming; at zero or below the countdown label is
            // hidden.
            if (totalTime > 0)
            {
                this.NeedsAdvance = true;
            }
            else
            {
                this.TimeLeft.Visible = false;
            }
        }

        /// <summary>
        /// Each frame re-reads both timers and, while the shown time is positive, re-runs SetTime
        /// to refresh the labels and layout.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            this.NeedsAdvance = true;
            var totalTime = _data.CRMData.RemainingTime?.TotalMilliseconds ?? 0;
            var earlyTime = _data.NextBundleRemainingTime();
            if (earlyTime.HasValue && earlyTime.Value.TotalMilliseconds != 0)
            {
                totalTime = earlyTime.Value.TotalMilliseconds;
                var earlyTimer = _data.CRMData.RemainingTime?.TotalMilliseconds ?? 0;
                if (earlyTimer != 0)
                {
                    this._timeValue.Text = TextUtilities.FormatTime(_data.CRMData.RemainingTime?.TotalMilliseconds ?? 0, false);
                    AlignEarlyBuy();
                }
                else
                {
                    this.earlyDiscountBox.Visible = false;
                }
            }

            // Once the shown time reaches zero, updates stop and the labels keep their last text.
            if (totalTime > 0)
            {
                SetTime();
            }
            else
            {
                this.NeedsAdvance = false;
            }
        }

        /// <summary>
        /// Centers icon, a 10-unit gap and the time text as one group; a 200-wide box with a
        /// 20-wide icon and 60-wide text gives dif 90, icon X 55 and text X 85.
        /// </summary>
        private void AlignEarlyBuy()
        {
            float dif = _timeIco.Width + 10 + this._timeValue.TextWidth;
            this._timeIco.X = this.earlyDiscountBox.AnchorBounds.Width * 0.5f - dif * 0.5f;
            this._timeValue.X = this._timeIco.X + this._timeIco.Width + 10;
        }

        /// <summary>
        /// The old price and its strike line are hidden first, so a tile reused for a bundle
        /// without a price promo does not keep them.
        /// </summary>
        private void SetPriceOnButton()
        {
            TextBase oldPriceTF = this._purchaseButton.Button.additionalContent.GetChildByName("Old") as TextBase;
            RectangleSprite lineSprite = this._purchaseButton.Button.additionalContent.GetChildByName("Line") as RectangleSprite;

            lineSprite.Visible = oldPriceTF.Visible = false;

            var newPriceTF = this._purchaseButton.Button.additionalContent.GetChildByName("Label") as TextBase;
            var localizationComponent = GameDll.World.GetGlobalComponent<LocalizationComponent>();
            newPriceTF.Text = localizationComponent.ApplyIdealFont(_data.Pricing.DisplayPrice);
            // Without a promo the new price alone is centered on the button.
            newPriceTF.X = this._purchaseButton.Button.AnchorBounds.Width * 0.5f - newPriceTF.TextWidth * 0.5f;

            if (_data.HasPricePromo())
            {
                oldPriceTF.Visible = lineSprite.Visible = true;
                oldPriceTF.Text = _data.Pricing.OriginalDisplayPrice;

                // Example: a 300-wide button, 80-wide old price and 70-wide new price give a line
                // of 90 and a group of 170. The line then starts at 65, the old price at 70 and
                // the new price at 165.
                lineSprite.Width = oldPriceTF.TextWidth + 10;

                float dif = lineSprite.Width + 10 + newPriceTF.TextWidth;

                lineSprite.X = this._purchaseButton.Button.AnchorBounds.Width * 0.5f - dif * 0.5f;

                oldPriceTF.X = lineSprite.X + 5;

                newPriceTF.X = lineSprite.X + lineSprite.Width + 10;

                // Placing the line at the old price's vertical middle makes it strike through that
                // text.
                lineSprite.Y = oldPriceTF.Y + oldPriceTF.Height * 0.5f;
            }
        }

        /// <summary>
        /// Rebuilds the token grid from the stored bundle, but only after SetContent has stored
        /// one.
        /// </summary>
        private void RefreshTokenDisplay()
        {
            if (this._data == null)
            {
                return;
            }

            this._tokenList = _data.Items.ToList();
            CreateTokenContainer();

            // Passes false for the quantity flag here, while SetContent passes
            // DisplayQuantityOnToken.
            this._tokenContainer.SetContent(_tokenList, false);
        }

        /// <summary>
        /// Replaces the current token grid with a template sized to the item count: 1 and 2 get
        /// their own templates, 3–4 share the four-slot one, and 5, 6, any larger count and zero
        /// fall to the six-slot one.
        /// </summary>
        private void CreateTokenContainer()
        {
            string containerPath = "";
            // Clearing first keeps repeated calls from stacking grids.
            this.TokenContainer.RemoveAllChildren();
            switch (this._tokenList.Count)
            {
                case 1:
                    containerPath = "Menus/UITemplates/iap/storage_token_display/token_display_1.ui";
                    break;
                case 2:
                    containerPath = "Menus/UITemplates/iap/storage_token_display/token_display_2.ui";
                    break;
                case 3:
                case 4:
                    containerPath = "Menus/UITemplates/iap/storage_token_display/token_display_4.ui";
                    break;
                case 5:
                case 6:
                    containerPath = "Menus/UITemplates/iap/storage_token_display/token_display_6.ui";
                    break;
                default:
                    containerPath = "Menus/UITemplates/iap/storage_token_display/token_display_6.ui";
                    break;
            }

            this._tokenContainer = DisplayObject.CreateFromFile(containerPath) as IAPTokenRowContainer;
            this.TokenContainer.AddChild(this._tokenContainer);
            // The new grid takes the host container's anchored size, so it must be added after the
            // clear.
            this._tokenContainer.ContainerWidth = this.TokenContainer.AnchorBounds.Width;
            this._tokenContainer.ContainerHeight = this.TokenContainer.AnchorBounds.Height;
        }

        /// <summary>
        /// Fills the grid's token views row by row from the token list, using one counter that runs
        /// across all rows.
        /// </summary>
        private void SetTokens()
        {
            if (this._tokenContainer == null)
            {
                return;
            }

            int it = 0;
            int index = 0;
            List<DisplayObject> rows = this._tokenContainer.Children.Where(c => c is IAPTokenHorizontalLayout).ToList();

            for (int i = 0; i < rows.Count; i++)
            {
                index = 0;
                IAPTokenView tv = (rows[i] as IAPTokenHorizontalLayout).Children[index] as IAPTokenView;

                while (tv != null && index < (rows[i] as IAPTokenHorizontalLayout).NumChildren)
                {
                    // Extra slots are hidden; three tokens in two rows of two views leave the last
                    // view hidden.
                    if (it >= this._tokenList.Count)
                    {
                        tv.Visible = false;
                    }
                    else
                    {
                        tv.SetContent(this._tokenList[it], 0, "");
                        tv.ShowQuantity = DisplayQuantityOnToken;
                    }

                    it++;
                    index++;
                    // The next view is fetched only while the index is in range, and the loop ends
                    // when the row's views run out.
                    if (index < (rows[i] as IAPTokenHorizontalLayout).NumChildren)
                    {
                        tv = (rows[i] as IAPTokenHorizontalLayout).Children[index] as IAPTokenView;
                    }
                }

                (rows[i] as IAPTokenHorizontalLayout).Layout.UpdateLayout();
            }
        }

        private void InitializeEvents() { }
    }
}

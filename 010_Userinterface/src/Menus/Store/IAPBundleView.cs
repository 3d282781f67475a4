/*
 * Shows one purchasable bundle as a store tile. SetContent stores the bundle and the buy and info
 * callbacks, then fills the rebate label, the price button and the info button. It also swaps in a
 * token display whose template matches the bundle's item count. Button clicks are wired only while
 * the view is on stage, through the OnAdded/Destroy pair, and pass the stored bundle to the
 * callbacks from the last SetContent call.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game;
using Game.Components.CRM;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Menus.Store
{
    [UIAsset("Menus/UITemplates/iap/IAPBundleView.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Store\\IAPBundleView.cs", "", 17)]
    public class IAPBundleView : BaseBundle
    {
        public delegate void OnClick();
        private GameBundleItemData _data;
        private IAPTokensDisplay _tokensDisplay;
        private System.Action<GameItemData> _onBuy;
        private System.Action<GameBundleItemData> _onInfo;

        public OnClick onClick;

        /// <summary>
        /// Each child control is looked up by name in the loaded UI template on every access rather
        /// than cached.
        /// </summary>
        private TextBase _rebate
        {
            get
            {
                return GetChildByName("RebateLabel") as TextBase;
            }
        }

        private IAPButton _infoButton
        {
            get
            {
                return GetChildByName("InfoButton") as IAPButton;
            }
        }

        private IAPButton _purchaseButton
        {
            get
            {
                return GetChildByName("PurchaseButton") as IAPButton;
            }
        }

        private BitmapBase _rebateBg
        {
            get
            {
                return GetChildByName("RebateBg") as BitmapBase;
            }
        }

        /// <summary>
        /// Button handlers are attached on each stage add and detached on every removal. OnAdded
        /// unsubscribes itself and Destroy subscribes it again for the next add.
        /// </summary>
        public IAPBundleView()
        {
            AddedToStage += OnAdded;
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            _purchaseButton.onClick -= OnClickPurchase;
            _infoButton.Button.onClick -= OnClickInfo;
            // Removing before re-adding leaves exactly one OnAdded subscription, whether or not
            // OnAdded has already unsubscribed itself.
            AddedToStage -= OnAdded;
            AddedToStage += OnAdded;
        }

        private void OnAdded(object sender, EventArgs e)
        {
            // Unsubscribing here means a second AddedToStage before any removal cannot attach the
            // button handlers twice.
            AddedToStage -= OnAdded;
            _purchaseButton.onClick += OnClickPurchase;
            _infoButton.Button.onClick += OnClickInfo;
        }

        private void OnClickInfo()
        {
            _onInfo?.Invoke(_data);
        }

        private void OnClickPurchase()
        {
            _onBuy(_data);
        }

        public override void SetContent(GameItemData data, System.Action<GameItemData> onBuy, System.Action<GameBundleItemData> onInfo)
        {
            // The base signature accepts any GameItemData, but this view reads bundle-only
            // members, so it expects a GameBundleItemData.
            _data = data as GameBundleItemData;
            _onBuy = onBuy;
            _onInfo = onInfo;
            // Variation is a fraction turned into a whole percentage: 0.237 becomes 23.7, rounds
            // to 24 and shows as "24%".
            _rebate.Text = Math.Round((_data.Pricing.Variation * 100).Value).ToString() + "%";
            // The label and its background appear only when the bundle has a price promotion.
            _rebate.Visible = _rebateBg.Visible = _data.HasPricePromo();
            var localizationComponent = Game.GameDll.World.GetGlobalComponent<LocalizationComponent>();
            _purchaseButton.Label = localizationComponent.ApplyIdealFont(_data.Pricing.DisplayPrice);
            if (onInfo == null)
            {
                _infoButton.Visible = false;
            }
            //RemoveTokensDisplay
            if (_tokensDisplay != null)
            {
                // The previous bundle's token display is detached so that a reused view does not
                // stack displays.
                this.RemoveChild(_tokensDisplay);
            }
            //Add new tokenDisplay for this bundle
            if (_data.Items.Count <= 5)
            {
                _tokensDisplay = DisplayObject.CreateFromFile($"./Menus/UITemplates/iap/small_bundle_item/IAPTokensDisplay_{_data.Items.Count}.ui") as IAPTokensDisplay;
            }
            else
            {
                _tokensDisplay = DisplayObject.CreateFromFile($"./Menus/UITemplates/iap/small_bundle_item/IAPTokensDisplay_{5}.ui") as IAPTokensDisplay;
            }
            this.AddChild(_tokensDisplay);
            // Centres the display in this view: a 400-wide view and a 100-wide display give X =
            // 200 - 50 = 150.
            _tokensDisplay.X = this.AnchorBounds.Width * 0.5f - _tokensDisplay.AnchorBounds.Width * 0.5f;
            _tokensDisplay.Y = this.AnchorBounds.Height * 0.5f - _tokensDisplay.AnchorBounds.Height * 0.5f;
            //SetContent
            _tokensDisplay.SetContent(_data.Items);

        }
    }
}

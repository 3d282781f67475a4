/*
 * Fills a small hint with a currency icon, an amount, and a label that says whether the amount is
 * granted on purchase or per day. SetContent is the only entry point. It attaches a tooltip for
 * the token, picks the icon from the token's hardcoded type, sizes the icon, and then writes both
 * labels. The child controls are looked up by name on every property access.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Text;
using static Ixtarex.Log;
using Ixtarex.Util;
using Game.Data;
using Game.Utils;

using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;

namespace UserInterface.Menus.Store.PremiumPass
{
    /// <summary>
    /// Class <c>TokenCurrencyHintView</c>
    /// An element that shows a bitmap of a token and its value limited to it's time period and on purchase.
    /// </summary>
    [UIDesigner]
    [UIAsset("Menus/UITemplates/iap/premium_pass_bundles/components/TokenCurrencyHintView.ui")]
    class TokenCurrencyHintView : Ixtarex.Engine.UI.Controls.ContainerControl
    {
        /**
         * COMPULSORY TO DECLARE
         */
        private TextBase _hintLabel => GetChildByName("HintLabel") as TextBase;
        /// <summary>
        /// Each access searches the children again. The as cast yields null if the child is missing
        /// or has another type, and the member access that follows then throws.
        /// </summary>
        private BitmapBase _currencyBitmap => GetChildByName("CurrencyBitmap") as BitmapBase;
        private TextBase _valueLabel => GetChildByName("CurrencyValueLabel") as TextBase;
        private ToolTipHitZone _toolTipHitZone => GetChildByName("ToolTipHitZone") as ToolTipHitZone;

        #region Public accessors

        public void SetContent(Token token, int value, bool isOnPurchase = true)
        {
            // A new tooltip data object is created on each call. ShowDesc is set on that new
            // instance, so the flag does not depend on an earlier call.
            _toolTipHitZone.TooltipData = new TokenToolTipData(token);
            _toolTipHitZone.TooltipData.ShowDesc = true;

            // There is no default case. For any other token type the image is left as it was,
            // either the template's image or one set by an earlier call.
            switch (token.HardcodeType)
            {
                case Token.EHardcodeType.SoftCurrency:
                    _currencyBitmap.Img = "Menus/assets/png/" + Assets.currencies.icon_coin;
                    break;
                case Token.EHardcodeType.HardCurrency:
                    _currencyBitmap.Img = "Menus/assets/png/" + Assets.currencies.icon_gem;
                    break;
                case Token.EHardcodeType.BPCurrency:
                    _currencyBitmap.Img = "Menus/assets/png/" + Assets.tokens.token_currency_bpcurrency;
                    break;
                case Token.EHardcodeType.EH_RACE_TOKEN:
                    _currencyBitmap.Img = "Menus/assets/png/" + Assets.currencies.icon_race;
                    break;
            }

            // Height fixes the vertical size, and copying ScaleY into ScaleX keeps the icon's
            // proportions. For example, an image 108 pixels tall ends up at scale 0.5 on both
            // axes.
            _currencyBitmap.Height = 54;
            _currencyBitmap.ScaleX = _currencyBitmap.ScaleY;
            // The amount is shown as a multiplier, so a value of 5 reads "x5".
            _valueLabel.Text = "x" + value;
            // isOnPurchase defaults to true. Passing false switches the label to the per-day text.
            _hintLabel.Text = isOnPurchase ? "menu.ON_PURCHASE".LocString() : "menu.PER_DAY".LocString();
        }

        #endregion
    }
}

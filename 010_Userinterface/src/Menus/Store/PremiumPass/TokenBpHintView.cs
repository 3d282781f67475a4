/*
 * Shows one blueprint token reward as a quantity label, a blueprint preview and a tooltip.
 */
using Game;
using Game.Data;
using Game.Data.Extensions;
using Game.Utils;

using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Controls;

using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.Store.PremiumPass
{
    [UIAsset("Menus/UITemplates/iap/premium_pass_bundles/components/TokenBpHintView.ui")]
    class TokenBpHintView : ContainerControl
    {
        // Properties.
        TextBase _quantityLabel =>
            GetChildByName("QuantityLabel") as TextBase;
        /// <summary>
        /// These child lookups run on every access, so they always resolve against the current
        /// template children.
        /// </summary>
        MediumBlueprint _blueprint =>
            GetChildByName("MediumBlueprint") as MediumBlueprint;
        ToolTipHitZone _toolTipHitZone =>
            GetChildByName("ToolTipHitZone") as ToolTipHitZone;
        // Methods.
        /// <summary>
        /// Set content to the hint view based on token quantity and bp token id.
        /// </summary>
        public void SetContent(string bpTokenID, int value)
        {
            // The quantity is written even when the id does not resolve to a token.
            _quantityLabel.Text = $"x{value}";
            var token = bpTokenID.ToToken();
            // For an unknown id, the blueprint and tooltip are left untouched and keep whatever a
            // previous call set.
            if(token != null)
            {
                _blueprint.SetContent(token.ToCarBP());
                _toolTipHitZone.TooltipData = new TokenToolTipData(token);
            }
        }
    }
}

/*
 * Identifies the top bar currencies. The UIAsset attribute ties the enum to the top bar currency
 * template.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.HUD.Controls
{
    [UIAsset("Menus/UITemplates/top_bar/top_bar_currency.ui")]
    public enum CurrencyID
    {
        KEYS,
        COINS,
        CASH,
        BPTOKENS,
        BPCURRENCY,
    }
}

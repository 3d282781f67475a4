/*
 * Binds the 2x1 shop tile template to HcShopBaseItem and adds no behavior of its own.
 */
using Game.Components.CRM;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.Store.HcShop
{
    [UIAsset("Menus/UITemplates/hc_shop/hc_shop_2x1_item_template.ui")]
    [UIDesigner]
    internal class HcShop2x1Item : HcShopBaseItem
    {
    }
}

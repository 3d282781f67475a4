/*
 * Shop tile for the 1x2 template. Both SetContent overloads call InitYValueBeforeAnim before
 * handing their arguments to the base. The data overload also shows the promo and header
 * containers.
 */
using System;
using Game.Components.CRM;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.Store.HcShop
{
    [UIAsset("Menus/UITemplates/hc_shop/hc_shop_1x2_item_template.ui")]
    [UIDesigner]
    internal class HcShop1x2Item : HcShopBaseItem
    {
        public override void SetContent(string itemStringID, int slot)
        {
            InitYValueBeforeAnim();
            base.SetContent(itemStringID, slot);
        }

        public override void SetContent(GameItemData data, System.Action<GameItemData> onBuy, System.Action<GameBundleItemData> onInfo)
        {
            InitYValueBeforeAnim();
            base.SetContent(data, onBuy, onInfo);
            // These lines run after the base call, so they are the last visibility values this
            // method sets for the two containers.
            _promoContainer.Visible = true;
            _headerContainer.Visible = true;
        }
    }
}

/*
 * Shop tile for the 2x2 template. Each SetContent overload calls InitYValueBeforeAnim, then passes
 * the same arguments to the base implementation. Unlike the 1x2 tile, it changes no container
 * visibility.
 */
using System;
using Game.Components.CRM;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.Store.HcShop
{
    [UIAsset("Menus/UITemplates/hc_shop/hc_shop_2x2_item_template.ui")]
    [UIDesigner]
    internal class HcShop2x2Item : HcShopBaseItem
    {
        public override void SetContent(string itemStringID, int slot)
        {
            // This runs before the base call, so whatever it sets is already in place when the
            // base fills the tile.
            InitYValueBeforeAnim();
            base.SetContent(itemStringID, slot);
        }

        public override void SetContent(GameItemData data, System.Action<global::Game.Components.CRM.GameItemData> onBuy, System.Action<global::Game.Components.CRM.GameBundleItemData> onInfo)
        {
            InitYValueBeforeAnim();
            base.SetContent(data, onBuy, onInfo);
        }
    }
}

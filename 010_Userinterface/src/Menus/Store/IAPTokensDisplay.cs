/*
 * Fills a token-display template whose slots are children named item0, item1 and so on, giving
 * each slot one bundle item's token and quantity.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Utilities;
using Game.Components.CRM;
using UserInterface.Menus.Store;
using UserInterface.Popups.IAPBundlePopup.Component;

namespace UserInterface.Menus.Store
{
    
    public class IAPTokensDisplay : ContainerControl
    {
        private IReadOnlyList<BundleItem> _dataList;

        public void SetContent(IReadOnlyList<BundleItem> dataList)
        {
            // Walks every child index, but fills only children named item{i} that are
            // IAPTokenDisplay instances.
            for(int i = 0; i < NumChildren; i++)
            {
                string childName = $"item{i}";
                var child = this.GetChildByName(childName) as IAPTokenDisplay;
                if (child != null)
                {
                    // Slots past the end of the list reuse the first item: with 2 items, item2 and
                    // item3 show item 0.
                    if (i >= dataList.Count)
                    {
                        child.SetContent(dataList[0].Token, dataList[0].Quantity);
                    }
                    else
                    {
                        child.SetContent(dataList[i].Token, dataList[i].Quantity);
                    }
                }
            }
        }
    }
}

/*
 * Lays out a hard-currency and a soft-currency shop section from bundle data, placing each item in
 * a grid cell chosen by the numeric slot tag on its CRM data. Slot numbers whose first digit is 1
 * to 4 go to the hard-currency container, and 5 and up go to the soft-currency one. Multi-digit
 * slot numbers claim several cells. SetContent first clears stale purchases from the player
 * profile and places the remaining sold items, then places the offered items. _usedSlot records
 * claimed cells during one SetContent call, so a later item whose cells are already taken is not
 * added.
 */
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Collections.Generic;
using System.Linq;
using Math = System.Math;
using UserInterface.Menus.Store;
using static Game.Components.PlayerProfile.PlayerProfileComponent;
using static UserInterface.Menus.Store.HcShop.HcShopBaseItem;

namespace UserInterface.Menus.Store.HcShop
{
    [UIAsset("Menus/UITemplates/hc_shop/hc_shop_view_template.ui")]
    [UIDesigner]
    class HcShopView : BaseBundle
    {
        /// <summary>
        /// Returns the decimal digits with the most significant first, for example 58 gives 5 then
        /// 8. Zero gives an empty sequence.
        /// </summary>
        IEnumerable<int> GetDigits(int value)
        {
            return value != 0 ? GetDigits(value / 10).Append(value % 10) : new int[] { };
        }

        protected TextSeparatorView _HCTextSeparator { get { return GetChildByName("TextAndLineSeparatorHC") as TextSeparatorView; } }
        protected ContainerControl _HCShopContainer { get { return GetChildByName("HCShopContainer") as ContainerControl; } }
        protected TextSeparatorView _SCTextSeparator { get { return GetChildByName("TextAndLineSeparatorSC") as TextSeparatorView; } }
        protected ContainerControl _SCShopContainer { get { return GetChildByName("SCShopContainer") as ContainerControl; } }
        /// <summary>
        /// Four cells per section, laid out two by two.
        /// </summary>
        private Vector2[] _slotsPositions = new Vector2[4];
        private List<int> _usedSlot = new List<int>();

        public HcShopView() : base()
        {
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnDestroy;
            CreatePositions();
        }

        private void CreatePositions()
        {
            int row = 0;
            int col = 0;
            float slotW = 336;
            float slotH = 336;
            float dX = 40;
            float dY = 40;
            for (int i = 0; i < _slotsPositions.Length; i++)
            {
                // Even indices get the top row and odd indices the lower one, while i / 2 picks
                // the column. The cells come out as (0,0), (0,376), (376,0) and (376,376), so
                // cells fill top to bottom before moving right.
                col = i % 2;
                row = (int)Math.Floor((double)i / 2);
                _slotsPositions[i].X = (row * slotW) + (row * dX);
                _slotsPositions[i].Y = (col * slotH) + (col * dY);
            }
        }

        public override void SetContent(List<GameBundleItemData> data, Action<GameItemData> onBuy, Action<GameBundleItemData> onInfo)
        {
            // Entry i is the purchase record for slot index i, or null when nothing was bought
            // there.
            List<string> cleanedData = CleanExistingItemsFromSoldList(data);
            // Claims from an earlier call are dropped so each layout starts with every cell free.
            _usedSlot.Clear();

            for (int i = 0; i < cleanedData.Count; i++)
            {
                if (cleanedData[i] != null)
                {
                    Type itemType = GetItemTypeBySlot(i.ToString().ToList());
                    HcShopBaseItem item = DisplayObject.Create(itemType) as HcShopBaseItem;
                    // Sold items are placed before offered ones, so they claim their cells first.
                    // An offered item tagged for the same cell is then skipped by AddToSection.
                    item.SetContent(cleanedData[i], i);
                    AddToSection(item, i);
                }
            }

            foreach (GameBundleItemData itemData in data)
            {
                if (!itemData.CRMData.IsHCShop) continue;
                Type itemType = GetItemTypeBySlot(CRMStoreItemData.GetTagData(itemData.CRMData.Categories, GameItemData.TAG_SLOT).ToList());
                HcShopBaseItem item = DisplayObject.Create(itemType) as HcShopBaseItem;
                item.SetContent(itemData, onBuy, onInfo);
                // The slot tag is parsed with int.Parse, which throws if the tag is missing or not
                // numeric.
                AddToSection(item, int.Parse(itemData.CRMData?.GetTagData(GameItemData.TAG_SLOT)));
            }

            _HCTextSeparator.Text = "menu.TODAY_DEAL".LocString().ToUpper();
            _SCTextSeparator.Text = "tokens.TOKEN_CURRENCIES_SOFTCURRENCY".LocString().ToUpper();
        }

        private void AddToSection(HcShopBaseItem hcShopItem, int fullSlotNumber)
        {
            // An item whose cells are already claimed is simply not added.
            if (IsSlotUsed(fullSlotNumber)) return;

            // The first digit picks the cell. For example, slot 26 uses cell 2 in the
            // hard-currency section, which is position index 1 at (0,376).
            int slotNumber = GetDigits(fullSlotNumber).FirstOrDefault();
            ContainerControl container = slotNumber < 5 ? _HCShopContainer : _SCShopContainer;
            // Cell numbers above 4 are shifted back into 1 to 4 for the soft-currency grid, so 5
            // becomes 1 and 8 becomes 4.
            slotNumber = slotNumber <= _slotsPositions.Count() ? slotNumber : slotNumber - _slotsPositions.Count();

            hcShopItem.X = _slotsPositions[slotNumber - 1].X;
            hcShopItem.Y = _slotsPositions[slotNumber - 1].Y;

            container.AddChild(hcShopItem);
        }

        /// <summary>
        /// Multi-digit slot numbers name a span of cells by their first and last digits. When the
        /// two differ by more than two, every cell from the first through the last is checked;
        /// otherwise each digit is checked on its own.
        /// </summary>
        private bool IsSlotUsed(int fullSlotNumber)
        {
            if (fullSlotNumber < 10)
            {
                return CheckUsedSlot(fullSlotNumber);
            }
            else
            {
                List<int> digits = GetDigits(fullSlotNumber).ToList();
                // Only the first two digits are read. For 14, 4 - 1 = 3 > 2, so cells 1 through 4
                // are checked. For 12 the gap is 1, so cells 1 and 2 are checked one by one.
                if (digits[1] - digits[0] > 2)
                {
                    // Checking the whole range before claiming anything means a rejected item
                    // leaves no partial claims behind.
                    if (_usedSlot.Any(d => d >= digits[0] && d <= digits[1]))
                    {
                        return true;
                    }

                    for (int i = digits[0]; i <= digits[1]; i++)
                    {
                        if (CheckUsedSlot(i))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Same all-or-nothing check for the per-digit case, done before CheckUsedSlot
                    // starts claiming digits.
                    if (digits.Any(d => _usedSlot.Contains(d)))
                    {
                        return true;
                    }

                    foreach (int digit in digits)
                    {
                        if (CheckUsedSlot(digit))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the cell is already claimed. Otherwise it claims the cell as a side
        /// effect and returns false.
        /// </summary>
        private bool CheckUsedSlot(int slotNumber)
        {
            if (_usedSlot.Contains(slotNumber))
            {
                return true;
            }

            _usedSlot.Add(slotNumber);
            return false;
        }

        /// <summary>
        /// Clears purchase records that belong to expired items, then returns the purchase record
        /// of every index below HCShopSlotBoughCount. An hard-currency item counts as expired when
        /// its slot's first digit is above 4 or the profile reports a new item for that slot and
        /// its first token.
        /// </summary>
        private List<string> CleanExistingItemsFromSoldList(List<GameBundleItemData> data)
        {
            PlayerProfileComponent playerData = Game.GameDll.World.GetPlayerProfile();

            foreach (GameBundleItemData itemData in data)
            {
                if (!itemData.CRMData.IsHCShop) continue;
                int slot = int.Parse(itemData.CRMData?.GetTagData(GameItemData.TAG_SLOT));

                bool expiredItem = GetDigits(slot).ToList().FirstOrDefault() > 4 || playerData.IsNewHCSlotItem(slot, itemData.Items.FirstOrDefault().Token.ID);
                if (expiredItem)
                {
                    if (slot < playerData.HCShopSlotBoughCount)
                    {
                        playerData.SetHCSlotPurchase(slot, null);
                    }

                    List<int> digits = GetDigits(slot).ToList();
                    // The range runs from the first to the last digit. For example, slot 14 clears
                    // indices 1 to 4, plus every purchased index whose first digit is one of those
                    // cells.
                    for (int i = digits[0]; i <= digits[digits.Count - 1]; i++)
                    {
                        if (i < playerData.HCShopSlotBoughCount)
                            playerData.SetHCSlotPurchase(i, null);

                        for (int j = 0; j < playerData.HCShopSlotBoughCount; j++)
                        {
                            if (playerData.GetHCShopItemPurchased(j) != null)
                            {
                                int slotSold = GetDigits(j).ToList().FirstOrDefault();
                                if (slotSold == i)
                                {
                                    playerData.SetHCSlotPurchase(j, null);
                                }
                            }
                        }
                    }
                }
            }

            List<string> soldItemsData = new List<string>();

            // The returned list has exactly HCShopSlotBoughCount entries, with null where no
            // purchase remains.
            for (int i = 0; i < playerData.HCShopSlotBoughCount; i++)
            {
                soldItemsData.Add(playerData.GetHCShopItemPurchased(i));
            }

            return soldItemsData;
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            // The handler unsubscribes itself, so it runs at most once per subscription.
            AddedToStage -= OnAddedToStage;
        }

        private void OnDestroy(object sender, EventArgs e)
        {
            // Likewise detaches itself on the first removal from the stage.
            RemovedFromStage -= OnDestroy;
        }
    }
}

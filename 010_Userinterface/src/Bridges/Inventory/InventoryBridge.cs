/*
 * Gives the UI read access to the player's inventory. A lazily fetched InventoryComponent supplies
 * token counts. These become a price and stock detail for one token, or are filtered into currency
 * and part lists by looking each key up in the token table. Storage upgrades are passed through to
 * the given StorageComponent.
 */
using System;
using System.Collections.Generic;

using Ixtarex.Engine;
using Game.Data;
using Game.Data.Extensions;
using Game;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Utils;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;

using UserInterface.Managers;
using UserInterface.Bridges.Gameplay.VO;

namespace UserInterface.Bridges.Inventory
{
    class InventoryBridge : Bridge
    {
        private InventoryComponent _inventory;

        public InventoryComponent Inventory
        {
            get
            {
                // The component is cached after the first non-null result; while the world returns
                // null, the lookup is repeated on every access.
                if (_inventory == null)
                    _inventory = GameDll.World.GetInventoryProfile();

                return _inventory;
            }
        }

        public InventoryBridge(UserInterface.Managers.RootManager root) : base (root) { }

        public void Init()
        {
        }

        /// <summary>
        /// Copies the price range, icon and unlock level from the token definition and the held
        /// quantity from the inventory; Description is always empty and BuildingOwnerID always null
        /// here.
        /// </summary>
        public TokenDetailVO GetTokenDetail(Token token)
        {
            TokenDetailVO detailVO = new TokenDetailVO();

            detailVO.MinPrice = token.MinSellPrice;
            detailVO.MaxPrice = token.MaxSellPrice;
            detailVO.DefaultPrice = token.DefaultPrice;

            detailVO.Id = token.Id;
            detailVO.Icon = token.ProductionWheelIcon;
            detailVO.UnlockLevel = token.UnlockLevel;

            detailVO.QuantityAvailable = Inventory.GetToken(token);
            detailVO.Description = "";
            detailVO.BuildingOwnerID = null;

            return detailVO;
        }

        public List<KeyValuePair<Token, int>> GetInventoryTokenCurrencies()
        {
            List<KeyValuePair<Token, int>> ret = new List<KeyValuePair<Token, int>>();

            if (Inventory != null)
            {
                var tokens = Inventory.GetTokens();

                foreach (var elem in tokens)
                {
                    // Keys missing from the token table give null and are skipped.
                    var token = Tokens.Table.GetByKey(elem.Key)?.Data;

                    // Only active-scope currency tokens are kept, each paired with its held count;
                    // an inventory with none yields an empty list, as does a null inventory.
                    if (token != null
                        && token.Type == Token.EType.Currency
                        && token.IsDataScopeActive)
                        ret.Add(new KeyValuePair<Token, int>(token, elem.Value));
                }
            }

            return ret;
        }

        public List<KeyValuePair<Token, int>> GetInventoryTokenComponents()
        {
            List<KeyValuePair<Token, int>> ret = new List<KeyValuePair<Token, int>>();

            if (Inventory != null)
            {
                var tokens = Inventory.GetTokens();

                foreach (var elem in tokens)
                {
                    var token = Tokens.Table.GetByKey(elem.Key)?.Data;

                    // Same filter as the currency list, but for Part tokens.
                    if (token != null
                        && token.Type == Token.EType.Part
                        && token.IsDataScopeActive)
                        ret.Add(new KeyValuePair<Token, int>(token, elem.Value));
                }
            }

            return ret;
        }

        public void UpgradeStorage(StorageComponent storage)
        {
            storage.UpgradeStorage(true);
        }
    }
}

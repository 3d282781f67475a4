/*
 * Exposes player profile data to the UI: level and XP progress, currency counts taken from the
 * InventoryBridge found at construction, and lists of unlocked or upcoming buildings and tokens
 * ordered for display. Profile and customization are fetched from the world on every access rather
 * than cached. The save, load and reset calls go to ProfileDebug, and the inventory cheat goes to
 * the Cheats object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Ixtarex.Engine;
using Game.Utils.Extensions;
using Game.Data;
using Game.Data.Extensions;
using Game.Components.PlayerProfile;
using Game.Menus.Debug;
using Game.Components.Gameplay;

using Game.Components.Cheats;

using UserInterface.Managers;
using UserInterface.Bridges.PlayerProfile.VO;
using UserInterface.Bridges.Inventory;

namespace UserInterface.Bridges.PlayerProfile
{
    public class PlayerProfileBridge : Bridge
    {
        public PlayerProfileComponent PlayerProfile
        {
            get
            {
                return GameDll.World.GetPlayerProfile();
            }
        }

        public CustomizationComponent Customization
        {
            get
            {
                return GameDll.World.GetCustomizationProfile();
            }
        }

        private InventoryBridge _inventoryBridge;

        public PlayerProfileBridge(UserInterface.Managers.RootManager root) : base (root)
        {
            _inventoryBridge = Root.GetBridge<InventoryBridge>();
        }

        public void SaveOnline()
        {
            ProfileDebug.SaveGame();
        }

        public void LoadOnline()
        {
            ProfileDebug.LoadGame();
        }

        public void ResetOnline()
        {
            ProfileDebug.ResetGame();
        }

        /// <summary>
        /// Each field falls back when no profile exists: level 0, XP 0, MaxXP 0 and an empty name,
        /// with the percent computed as 0/1. With XP 250 and MaxXP 1000, the percent is 0.25,
        /// clamped to 0..1 by PlayerVO.
        /// </summary>
        public PlayerVO GetPlayerInfos()
        {
            PlayerVO ret = new PlayerVO();
            ret.PlayerLevel = PlayerProfile?.Level ?? 0;
            ret.PlayerLevelPercent = (float)(PlayerProfile?.XP ?? 0) / (float)(PlayerProfile?.MaxXP ?? 1);
            ret.EmpireName = PlayerProfile?.EmpireName ?? "";

            ret.CurrentXP = PlayerProfile?.XP ?? 0;
            ret.MaxXP = PlayerProfile?.MaxXP ?? 0;
            return ret;
        }

        /// <summary>
        /// Returns the count of the first active currency whose ID equals value, or 0 when none
        /// matches.
        /// </summary>
        public int GetCurrencyValue(string value)
        {
            var tokens = _inventoryBridge.GetInventoryTokenCurrencies();
            int ret = 0;
            foreach (var token in tokens)
            {
                if (token.Key.ID == value)
                {
                    ret = token.Value;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Display order is new non-market buildings, new tokens, new market buildings, then tokens
        /// and buildings that are not new. A new token whose HardcodeType is HardCurrency fits no
        /// group and is left out. Each source is enumerated once per filter plus once for Count, so
        /// it must yield the same items each time.
        /// </summary>
        private List<PlayerProfileComponent.ILevelUpInfo> _GetFeatures(IEnumerable<PlayerProfileComponent.BuildingInfo> buildings, IEnumerable<PlayerProfileComponent.TokenInfo> tokens)
        {
            List<PlayerProfileComponent.ILevelUpInfo> featuresList = new List<PlayerProfileComponent.ILevelUpInfo>(buildings.Count() + tokens.Count());

            // New
            // Buildings not of type Market
            featuresList.AddRange(buildings.Where(b => b.IsNew && b.Data.Type != Game.Data.Building.EType.Market));
            // Tokens not of type Gem
            featuresList.AddRange(tokens.Where(t => t.IsNew && t.Data.HardcodeType != Game.Data.Token.EHardcodeType.HardCurrency));
            // Buildings of type Market
            featuresList.AddRange(buildings.Where(b => b.IsNew && b.Data.Type == Game.Data.Building.EType.Market));

            // Not new
            // Tokens
            featuresList.AddRange(tokens.Where(t => !t.IsNew));
            // Buildings
            featuresList.AddRange(buildings.Where(b => !b.IsNew));

            return featuresList;
        }

        /// <summary>
        /// Wraps the just-unlocked currencies in the common ILevelUpInfo list, without the ordering
        /// of _GetFeatures.
        /// </summary>
        public List<PlayerProfileComponent.ILevelUpInfo> GetRewardCurrencies()
        {
            IEnumerable<PlayerProfileComponent.TokenInfo> tokens = GameDll.World.GetPlayerProfile().GetJustUnlockedCurrencies();
            List<PlayerProfileComponent.ILevelUpInfo> featuresList = new List<PlayerProfileComponent.ILevelUpInfo>(tokens.Count());

            featuresList.AddRange(tokens);
            return featuresList;
        }

        public List<PlayerProfileComponent.ILevelUpInfo> GetUpcomingFeatures()
        {
            var buildings = GameDll.World.GetPlayerProfile().GetNextUnlockedBuildings();
            var tokens = GameDll.World.GetPlayerProfile().GetNextUnlockedTokens();
            return _GetFeatures(buildings, tokens);
        }

        public List<PlayerProfileComponent.ILevelUpInfo> GetUnlockedFeatures()
        {
            var buildings = GameDll.World.GetPlayerProfile().GetJustUnlockedBuildings();
            var tokens = GameDll.World.GetPlayerProfile().GetJustUnlockedTokens();
            return _GetFeatures(buildings, tokens);
        }

        /// <summary>
        /// Uses the same ordering as the parameterless overload, over the from and to range as
        /// GetAllUnlockedBuildings and GetAllUnlockedTokens define it.
        /// </summary>
        public List<PlayerProfileComponent.ILevelUpInfo> GetUnlockedFeatures(int from, int to)
        {
            var buildings = GameDll.World.GetPlayerProfile().GetAllUnlockedBuildings(from, to);
            var tokens = GameDll.World.GetPlayerProfile().GetAllUnlockedTokens(from, to);
            return _GetFeatures(buildings, tokens);
        }

        /// <summary>
        /// Does nothing when no "Cheats" object exists under the world root or it lacks a
        /// ProfileCheatComponent.
        /// </summary>
        public void CheatAddToInventory(string tokenId, int quantity)
        {
            var cheat = Stage.World.Root.FindObject("Cheats");
            cheat?.GetComponent<ProfileCheatComponent>()?.AddToInventory(tokenId, quantity);
        }
    }
}
